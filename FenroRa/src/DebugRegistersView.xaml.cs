using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// A list of a chip's registers with their last read values; the selected register is handed
    /// on through SelectedItemChanged, to a DebugRegisterEditor.
    /// </summary>
    public partial class DebugRegistersView : UserControl
    {
        public DebugRegistersView()
        {
            InitializeComponent();
        }

        public ObservableCollection<Register> Registers
        {
            get { return TheList.ItemsSource as ObservableCollection<Register>; }
            set { TheList.ItemsSource = value; }
        }

        public Register SelectedItem
        {
            get { return TheList.SelectedItem as Register; }
        }

        public event EventHandler<Register> SelectedItemChanged;

        private void TheList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItemChanged?.Invoke(this, SelectedItem);
        }
    }
}
