/*
 * A WPF user control that shows one IFirmwareStatus item's self-upgrade state and its last upgrade
 * log, and lets the user start an update check or an upgrade on it. Assigning Item moves the
 * property-change handler and the subscription from the old item to the new one, rebuilds the log
 * view and refreshes the status text. Only state changes from the item update the status line
 * after that. The log subscription is requested only while the control is visible, and each
 * visibility change applies it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

using SnmpSharpNet;




namespace FenroRa
{
    /// <summary>
    /// Interaction logic for SNMPFirmwareUpgradeView.xaml
    /// </summary>
    /// 
    public partial class SNMPFirmwareUpgradeView : UserControl, INotifyPropertyChanged
    {
        #region property changed notification
		
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String propertyName)
			{
		  		if (PropertyChanged != null)
		    			{
		     				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    			}
		  		}
				
		#endregion

        /// <summary>
        /// Any state not listed here, such as an enum value added later, is shown as "Unknown".
        /// </summary>
        private static string firmwareUpgradeStateString(efirmwareUpgradeState firmwareUpgradeState)
        {
            switch (firmwareUpgradeState)
            {
                case efirmwareUpgradeState.Idle:                    return "Idle";
                case efirmwareUpgradeState.IdleUpdatesAvailable:    return "Idle - Updates available for download and installation";
                case efirmwareUpgradeState.Init:                    return "Initializing";
                case efirmwareUpgradeState.Checking:                return "Checking if updates are available";
                case efirmwareUpgradeState.Upgrading:               return "Downloading and installing updates";
            
                default:
                                                                    return "Unknown";
            }

            // all code paths return
        }


        internal IFirmwareStatus __item = null;
        /// <summary>
        /// The property has a setter only, and assigning the item already held does nothing, so
        /// handlers and subscriptions are never attached twice.
        /// </summary>
        public IFirmwareStatus Item {
            set {
                if (value != __item)
					{
					if (__item != null)
						{
						// The old item's subscription and handler are removed first, so it stops
						// updating this control's status text.
						__item.SetSubscription(this, SubscriptionFlags.none);
                        __item.PropertyChanged -= Item_PropertyChanged;
                        MyView.ItemsSource = null;
						}
					
					__item = value;
					
					if (__item != null)
						{
                        __item.PropertyChanged += Item_PropertyChanged;
                        // The log subscription is requested only while the control is visible; a
                        // hidden control asks for none.
                        __item.SetSubscription(this, (this.IsVisible) ? SubscriptionFlags.firmwareUpgradeLastLog : SubscriptionFlags.none);

                        Status.Text = "Unit self-upgrade status: " + firmwareUpgradeStateString(__item.firmwareUpgradeState);

                        // The log is wrapped in a new view sorted ascending by its "index"
                        // property, so rows appear in index order whatever the order of the
                        // underlying collection.
                        ListCollectionView myview = new ListCollectionView(__item.firmwareUpgradeLastLog);
                        myview.SortDescriptions.Add(new SortDescription("index", ListSortDirection.Ascending));
                        MyView.ItemsSource = myview;

						}
					else
						Status.Text = "Unit self-upgrade status: ";
					}
                }
				}

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
				{
                // Other property names are ignored; only the upgrade state drives the status line.
                if (e.PropertyName == "firmwareUpgradeState")
				    { 
                    Status.Text = "Unit self-upgrade status: " + firmwareUpgradeStateString(__item.firmwareUpgradeState);
				    }
				}


        public SNMPFirmwareUpgradeView()
        {
            InitializeComponent();
        }

        // This resizes the last column automatically with the size of the component
        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var view = listView.View as GridView;
            // For example, a 500-wide list with a 17-wide scrollbar and a 120-wide first column
            // leaves 363 for the second column.
            var col1 = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth - view.Columns[0].ActualWidth;

            // Math.Max keeps the width at 0 when the list is narrower than the scrollbar plus the
            // first column.
            view.Columns[1].Width = Math.Max(0, col1);
        }


        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            // With no item assigned the button does nothing.
            if (__item != null)
            {
                __item.firmwareUpgradeTriggerCheck();
            }

        }


        private void ButtonUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (__item != null)
            {
                __item.firmwareUpgradeTriggerUpgrade();
            }

        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-applying the subscription here releases the log subscription while hidden and
            // requests it again once shown.
            if (__item != null)
            {
                __item.SetSubscription(this, (this.IsVisible) ? SubscriptionFlags.firmwareUpgradeLastLog : SubscriptionFlags.none);
            }
        }

    }
}
