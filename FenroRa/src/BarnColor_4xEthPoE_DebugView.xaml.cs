using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The BarnColor 4xEthPoE debug tab: the PHY and remote link status the card reports, and its
    /// PHY fetch, PHY reset and LED test requests, which go to the write queue.
    /// </summary>
    public partial class BarnColor_4xEthPoE_DebugView : UserControl
    {
        private BarnColor_4xEthPoE _Item;

        public BarnColor_4xEthPoE_DebugView()
        {
            InitializeComponent();
        }

        public BarnColor_4xEthPoE Item
        {
            set
            {
                _Item = value;
                DataContext = value;
                IsEnabled = value != null;
            }
        }

        /// <summary>
        /// The byte in the box, or null with the box named in red below when it is not one.
        /// </summary>
        private byte? ByteFrom(TextBox Box, string What)
        {
            if (byte.TryParse(Box.Text, out byte Value))
            {
                InputError.Text = "";
                return Value;
            }
            InputError.Text = What + " must be a number from 0 to 255";
            return null;
        }

        private void FetchPhyStatus_Click(object sender, RoutedEventArgs e)
        {
            _Item?._88E154xFetchPhyStatus();
        }

        private void PhyLED_Click(object sender, RoutedEventArgs e)
        {
            byte? Value = ByteFrom(PhyLEDValue, "The PHY LED test value");
            if (Value != null) _Item?._88E154xLEDTest_Request(Value.Value);
        }

        private void PhyReset_Click(object sender, RoutedEventArgs e)
        {
            byte? Value = ByteFrom(PhyReset, "The PHY");
            if (Value != null) _Item?._88E154xResetPhy(Value.Value);
        }

        private void SFPPowerLED_Click(object sender, RoutedEventArgs e)
        {
            byte? Value = ByteFrom(SFPPowerLEDValue, "The SFP power LED test value");
            if (Value != null) _Item?.SFPPowerLEDTest_Request(Value.Value);
        }
    }
}
