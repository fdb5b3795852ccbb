using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The device's diagnostics readings; the LED check box sets DiagnosticsEntry.Mask, which asks
    /// the device. The device is polled for diagnostics while the list is visible.
    /// </summary>
    public partial class DiagnosticsListView : UserControl
    {
        internal IDiagnostics __Item;

        public DiagnosticsListView()
        {
            InitializeComponent();
        }

        public IDiagnostics Item
        {
            set
            {
                if (value == __Item) return;
                __Item?.SetSubscription(this, SubscriptionFlags.None);
                __Item = value;
                TheList.ItemsSource = __Item?.Diagnostics;
                __Item?.SetSubscription(this, IsVisible ? SubscriptionFlags.Diagnostics : SubscriptionFlags.None);
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            __Item?.SetSubscription(this, IsVisible ? SubscriptionFlags.Diagnostics : SubscriptionFlags.None);
        }
    }
}
