/*
 * Shows and controls the four input and four output lines and the LED mode of a BarnMini05 device
 * through a WPF user control. Assigning the Item dependency property runs a callback that feeds
 * the private _Item setter. That setter moves event subscriptions from the old device to the new
 * one and copies the new device's current state into the indicators and the LED combo box.
 * Afterwards, collection and property change events keep the view in step, while button clicks and
 * combo box selections send requests back to the device.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Helpers;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05GPIOView.xaml
    /// </summary>
    public partial class BarnMini05GPIOView : UserControl
    {
        /// <summary>
        /// Registered with the base device type, so any TornetraDeviceBase can be bound here, but
        /// only a BarnMini05 is actually shown.
        /// </summary>
        static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
    "Item", typeof(TornetraDeviceBase), typeof(BarnMini05GPIOView),
    new UIPropertyMetadata(ItemChangedCallback));

        /// <summary>
        /// The "as" cast turns any non-BarnMini05 value into null, so binding another device type
        /// detaches the view rather than throwing.
        /// </summary>
        static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = (BarnMini05GPIOView)d;
            v._Item = e.NewValue as BarnMini05;
        }

        /// <summary>
        /// Maps each device GPIOLED value (the key) to its combo box text (the value); the same
        /// keys are written back to the device.
        /// </summary>
        Dictionary<string, string> UILedModes;

        /// <summary>
        /// Null whenever no device is attached; every click and selection handler checks this field
        /// before touching the device.
        /// </summary>
        internal BarnMini05 __Item = null;
        /// <summary>
        /// Reassigning the same device returns early, so handlers are never subscribed twice.
        /// </summary>
        BarnMini05 _Item
        {
            set
            {
                if (value == __Item) return;
                if (__Item != null)
                {
                    __Item.GPI_State.CollectionChanged -= GPI_State_CollectionChanged;
                    __Item.GPO_State.CollectionChanged -= GPO_State_CollectionChanged;
                    __Item.PropertyChanged -= __Item_PropertyChanged;
                }
                // Cleared before the UI is filled so that UILED_SelectionChanged, which fires when
                // SelectedItem is set below, sees no device and does not echo the current mode
                // back to it.
                __Item = null;
                if (value != null)
                {

                    // Only indices 0 to 3 are copied; missing keys leave those indicators as they
                    // were.
                    for (uint i = 0; i < 4; i++)
                    {
                        if (value.GPI_State.ContainsKey(i))
                        {
                            GPI_State_Changed(i, value.GPI_State[i]);
                        }
                        if (value.GPO_State.ContainsKey(i))
                        {
                            GPO_State_Changed(i, value.GPO_State[i]);
                        }
                    }


                    UILED.SelectedItem = UILedModes.GetEntry(value.GPIOLED);

                    // Assigned and subscribed only after the initial state has been pushed, so
                    // events raised during that push cannot reach these handlers.
                    __Item = value;
                    __Item.GPI_State.CollectionChanged += GPI_State_CollectionChanged;
                    __Item.GPO_State.CollectionChanged += GPO_State_CollectionChanged;
                    __Item.PropertyChanged += __Item_PropertyChanged;

                }
            }
        }

        /// <summary>
        /// Set while the view mirrors a device-side change, so that the resulting SelectionChanged
        /// does not write the same value back.
        /// </summary>
        bool IgnoreChanges = false;
        private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reset in the same call, so only selection changes raised synchronously inside this
            // handler are suppressed.
            IgnoreChanges = true;
            if (e.PropertyName == "GPIOLED")
            {
                UILED.SelectedItem = UILedModes.GetEntry(__Item.GPIOLED);
            }
            IgnoreChanges = false;
        }

        /// <summary>
        /// Remove and Reset actions are not handled and leave the indicators showing their last
        /// state.
        /// </summary>
        private void GPI_State_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // NewItems holds the added or replaced key/value pairs; each one is applied
                // separately.
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, BarnMini05.eGPIO_State> item in e.NewItems)
                    {
                        GPI_State_Changed(item.Key, item.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each line has two "closed" and two "open" elements. For key 2 and state closed,
        /// GPI2closed_1 and _2 become visible and GPI2open_1 and _2 hidden. A state that is neither
        /// closed nor open hides all four, and keys above 3 are ignored.
        /// </summary>
        private void GPI_State_Changed(uint key, BarnMini05.eGPIO_State state)
        {
            switch (key)
            {
                case 0:
                    GPI0closed_1.Visibility = GPI0closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPI0open_1.Visibility = GPI0open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 1:
                    GPI1closed_1.Visibility = GPI1closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPI1open_1.Visibility = GPI1open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 2:
                    GPI2closed_1.Visibility = GPI2closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPI2open_1.Visibility = GPI2open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 3:
                    GPI3closed_1.Visibility = GPI3closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPI3open_1.Visibility = GPI3open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
            }

        }

        /// <summary>
        /// Mirrors the GPI handler for the output collection, handling only Add and Replace.
        /// </summary>
        private void GPO_State_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, BarnMini05.eGPIO_State> item in e.NewItems)
                    {
                        GPO_State_Changed(item.Key, item.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same visibility rule as GPI_State_Changed, applied to the GPO indicator
        /// elements.
        /// </summary>
        private void GPO_State_Changed(uint key, BarnMini05.eGPIO_State state)
        {
            switch (key)
            {
                case 0:
                    GPO0closed_1.Visibility = GPO0closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPO0open_1.Visibility = GPO0open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 1:
                    GPO1closed_1.Visibility = GPO1closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPO1open_1.Visibility = GPO1open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 2:
                    GPO2closed_1.Visibility = GPO2closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPO2open_1.Visibility = GPO2open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
                case 3:
                    GPO3closed_1.Visibility = GPO3closed_2.Visibility = (state == BarnMini05.eGPIO_State.closed) ? Visibility.Visible : Visibility.Hidden;
                    GPO3open_1.Visibility = GPO3open_2.Visibility = (state == BarnMini05.eGPIO_State.open) ? Visibility.Visible : Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// The getter casts to BarnMini05, so reading it after a different TornetraDeviceBase has
        /// been bound throws an InvalidCastException.
        /// </summary>
        public BarnMini05 Item
        {
            get
            {
                return (BarnMini05)GetValue(ItemProperty);
            }
            set
            {
                SetValue(ItemProperty, value);
            }
        }

        /// <summary>
        /// UILedModes is filled before InitializeComponent, and the combo box is wired after it,
        /// because UILED exists only once the XAML has been loaded.
        /// </summary>
        public BarnMini05GPIOView()
        {

            UILedModes = new Dictionary<string, string>();
            UILedModes.Add("GPO", "GPO");
            UILedModes.Add("!GPO", "GPO inverse");
            UILedModes.Add("GPI", "GPI");
            UILedModes.Add("!GPI", "GPI inverse");

            InitializeComponent();

            // Items are KeyValuePair entries: SelectedValue yields the device key and the display
            // text comes from Value.
            UILED.ItemsSource = UILedModes;
            UILED.SelectedValuePath = "Key";
            UILED.DisplayMemberPath = "Value";
        }

        /// <summary>
        /// Only requests the new output state; the indicators change when the device reports it
        /// through GPO_State.
        /// </summary>
        private void GPO0_Close_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(0, BarnMini05.eGPIO_State.closed);
            }
        }

        /// <summary>
        /// Button handlers each pass a fixed line index 0 to 3 and one state, and do nothing while
        /// no device is attached.
        /// </summary>
        private void GPO0_Open_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(0, BarnMini05.eGPIO_State.open);
            }
        }

        private void GPO1_Close_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(1, BarnMini05.eGPIO_State.closed);
            }
        }

        private void GPO1_Open_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(1, BarnMini05.eGPIO_State.open);
            }
        }

        private void GPO2_Close_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(2, BarnMini05.eGPIO_State.closed);
            }
        }

        private void GPO2_Open_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(2, BarnMini05.eGPIO_State.open);
            }
        }

        private void GPO3_Close_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(3, BarnMini05.eGPIO_State.closed);
            }
        }

        private void GPO3_Open_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
            {
                __Item.GPO_Request_State(3, BarnMini05.eGPIO_State.open);
            }
        }



        /// <summary>
        /// Runs for both user choices and programmatic selections; the null check and IgnoreChanges
        /// keep the programmatic ones from being written back.
        /// </summary>
        private void UILED_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    // The SelectedItem cast assumes the item comes from UILedModes, and only its
                    // key is written to GPIOLED.
                    __Item.GPIOLED = ((KeyValuePair<string, string>)UILED.SelectedItem).Key;
                }
            }
        }
    }
}
