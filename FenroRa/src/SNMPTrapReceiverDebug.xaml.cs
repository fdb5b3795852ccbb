using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The traps last received, from the receiver's list (all devices) or one device's list.
    /// </summary>
    public partial class SNMPTrapReceiverDebug : UserControl
    {
        public SNMPTrapReceiverDebug()
        {
            InitializeComponent();
        }

        public SNMPTrapReceiver.TrapsDiagnosticList DiagnosticList
        {
            set { TheList.ItemsSource = value?.Queue; }
        }
    }
}
