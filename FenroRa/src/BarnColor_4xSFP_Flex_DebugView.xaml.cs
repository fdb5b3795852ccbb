using System.Collections.Generic;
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
            Editor.SelectedItemChanged(Register);
        }

        private void Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Chip.SelectedItem is int Unit)
                _Item?.DebugSubmit("12150", Unit, e.Key, e.Value);
        }

        /// <summary>
        /// The number in the box, or null with the box named in red below when it is not one.
        /// </summary>
        private int? NumberFrom(TextBox Box, string What)
        {
            if (int.TryParse(Box.Text, out int Value))
            {
                InputError.Text = "";
                return Value;
            }
            InputError.Text = What + " must be a whole number";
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
    }
}
