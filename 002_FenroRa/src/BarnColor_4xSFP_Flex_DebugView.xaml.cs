using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The BarnColor 4xSFP-Flex debug tab: the LED and MADI settings, and the registers of the
    /// card's GS12150 chips, which it reports and DebugSubmit writes through the write queue.
    /// </summary>
    public partial class BarnColor_4xSFP_Flex_DebugView : UserControl
    {
        private BarnColor_4xSFP_Flex _Item;

        public BarnColor_4xSFP_Flex_DebugView()
        {
            InitializeComponent();
        }

        public BarnColor_4xSFP_Flex Item
        {
            set
            {
                _Item = value;
                DataContext = value;
                IsEnabled = value != null;
                Chip.ItemsSource = value?.GS12150s.Keys.ToList();
                Chip.SelectedIndex = value == null ? -1 : 0;
            }
        }

        private void Chip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Registers.Registers = Chip.SelectedItem is int Unit ? _Item.GS12150s[Unit] : null;
        }

        private void Registers_SelectedItemChanged(object sender, DebugRegistersView.Register Register)
        {
            if (Register == null) return;
            RegisterIndex.Text = "0x" + Register.RealIndex.ToString("x4");
            RegisterValue.Text = "0x" + Register.RealValue.ToString("x4");
        }

        /// <summary>
        /// A number as typed: decimal, or hexadecimal after "0x".
        /// </summary>
        private int? NumberFrom(TextBox Box, string What)
        {
            string Text = Box.Text.Trim();
            bool Hex = Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            if (int.TryParse(Hex ? Text.Substring(2) : Text, Hex ? NumberStyles.HexNumber : NumberStyles.Integer, CultureInfo.InvariantCulture, out int Value))
            {
                InputError.Text = "";
                return Value;
            }
            InputError.Text = What + " must be a number (decimal, or hexadecimal after 0x)";
            return null;
        }

        private void LED_Click(object sender, RoutedEventArgs e)
        {
            int? Value = NumberFrom(LEDValue, "The LED value");
            if (Value != null) _Item?.LED_Request(Value.Value);
        }

        private void MADI_Click(object sender, RoutedEventArgs e)
        {
            int? Value = NumberFrom(MADIValue, "The MADI value");
            if (Value != null) _Item?.MADI_Request(Value.Value);
        }

        private void WriteRegister_Click(object sender, RoutedEventArgs e)
        {
            int? Index = NumberFrom(RegisterIndex, "The register");
            int? Value = Index == null ? null : NumberFrom(RegisterValue, "The value");
            if (Value != null && Chip.SelectedItem is int Unit)
                _Item?.DebugSubmit("12150", Unit, Index.Value, Value.Value);
        }
    }
}
