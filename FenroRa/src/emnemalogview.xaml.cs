/*
 * Shows the entries of an EmNeMaLog in a data grid. Assigning Item unbinds the old log's items and
 * binds the new one's. Assigning null just leaves the grid empty.
 */
using FenroRa.Properties;
using static FenroRa.TornetraDeviceBase;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Lógica de interacción para EmNeMaLogView.xaml
    /// </summary>
    public partial class EmNeMaLogView : UserControl
    {
        internal EmNeMaLog RealItem;

        public EmNeMaLog Item
        {
            set
            {
                // Reassigning the same log does nothing, so the grid is not rebound.
                if (value == RealItem) return;
                if (RealItem != null) DataGridUI.ItemsSource = null;
                RealItem = value;
                if (RealItem != null) DataGridUI.ItemsSource = RealItem.Items;
            }
        }
        public EmNeMaLogView()
        {
            InitializeComponent();
        }
    }
}
