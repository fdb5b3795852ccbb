/*
 * Shows a BarnMini05's DebugMessages in a data grid and lets a button ask that object to refresh
 * its debug statistics. With no Item set, the grid is unbound and the button does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    public partial class BarnMini05Stats : UserControl
    {
        private BarnMini05 __Item;

        public BarnMini05 Item
        {
            set
            {
                if (value != __Item)
                {
                    if (__Item != null)
                    {
                        DataGridUI.ItemsSource = null;
                    }

                    // The field is cleared before the null check so that a null value leaves the
                    // grid unbound and drops the old object.
                    __Item = null;
                    if (value != null)
                    {
                        DataGridUI.ItemsSource =value.DebugMessages;
                        __Item = value;
                    }
                }
            }
        }

        public BarnMini05Stats()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(__Item != null)
                __Item.RefreshDebugStats();
        }
    }
}
