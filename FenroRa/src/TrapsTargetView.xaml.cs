using System.Windows;
using System.Windows.Controls;
using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// The device's SNMP trap targets. Host, port and masks are edited on the entries; Add and
    /// Remove go through the device's Request* calls, and the list changes when the device has
    /// done it. The device's log lines are shown below.
    /// </summary>
    public partial class TrapsTargetView : UserControl
    {
        internal ITrapsTargetList __Item;

        public TrapsTargetView()
        {
            InitializeComponent();
            IsEnabled = false;
        }

        public ITrapsTargetList Item
        {
            set
            {
                if (value == __Item) return;
                if (__Item != null)
                {
                    __Item.TrapsTargetOnLog -= Item_TrapsTargetOnLog;
                    __Item.SetSubscription(this, SubscriptionFlags.None);
                }
                __Item = value;
                LogUI.Text = "";
                TheList.ItemsSource = __Item?.TrapsTargetEntries;
                IsEnabled = __Item != null;
                if (__Item != null)
                {
                    __Item.TrapsTargetOnLog += Item_TrapsTargetOnLog;
                    __Item.SetSubscription(this, IsVisible ? SubscriptionFlags.TrapsTarget : SubscriptionFlags.None);
                }
            }
        }

        private void Item_TrapsTargetOnLog(object sender, StringEventArgs e)
        {
            LogUI.AppendText(e.String + "\r\n");
            LogUI.ScrollToEnd();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            __Item?.RequestAddTrapsTargetEntry((uint)AddIndexUI.Value);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (TheList.SelectedItem is TrapsTargetEntryBase Entry)
                __Item?.RequestRemoveTrapsTargetEntry(Entry.Index);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            __Item?.SetSubscription(this, IsVisible ? SubscriptionFlags.TrapsTarget : SubscriptionFlags.None);
        }
    }
}
