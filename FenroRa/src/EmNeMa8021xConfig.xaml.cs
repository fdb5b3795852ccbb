using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The 802.1X part of the Network tab. INetworkConfig tells only whether the device supports
    /// 802.1X (EmNeMa8021xSupported) and offers no 802.1X settings, so that is what is shown.
    /// </summary>
    public partial class EmNeMa8021xConfig : UserControl
    {
        public EmNeMa8021xConfig()
        {
            InitializeComponent();
        }

        public INetworkConfig Item
        {
            set
            {
                if (value == null)
                    StatusUI.Text = "";
                else if (value.EmNeMa8021xSupported)
                    StatusUI.Text = "The device supports 802.1X authentication (EmNeMa " + value.EmnemaVersion + ").";
                else
                    StatusUI.Text = "The device does not support 802.1X authentication.";
            }
        }
    }
}
