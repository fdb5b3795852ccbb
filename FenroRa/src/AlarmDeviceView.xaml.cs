/*
 * Mirrors the device's MIB-II sysName, sysContact and sysLocation in three text boxes and turns
 * user edits into change requests. Item_PropertyChanged copies the device values into the boxes
 * with IgnoreItem set, so the TextChanged events this raises send nothing back. Only edits made by
 * the user reach the _Request calls.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// What the alarms device offers: its MIB-II name, contact and location. An edit queues a
    /// write (AlarmDevice.VirtualRequestChange) and the text follows the device's value.
    /// </summary>
    public partial class AlarmDeviceView : UserControl
    {
        internal AlarmDevice __Item;
        bool IgnoreItem;

        public AlarmDeviceView()
        {
            InitializeComponent();
            // The control stays disabled until a device is assigned; the Item setter enables it
            // only for a non-null device.
            IsEnabled = false;
        }

        public AlarmDevice Item
        {
            set
            {
                if (value == __Item) return;
                if (__Item != null) __Item.PropertyChanged -= Item_PropertyChanged;
                __Item = value;
                IsEnabled = __Item != null;
                if (__Item != null) __Item.PropertyChanged += Item_PropertyChanged;
                // A null property name makes the handler refresh all three boxes, and with no
                // device they are emptied.
                Item_PropertyChanged(__Item, new PropertyChangedEventArgs(null));
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IMIBII mib = __Item;
            // IgnoreItem has to be set before the Text assignments, because setting Text raises
            // TextChanged while those lines run.
            IgnoreItem = true;
            if (e.PropertyName == null || e.PropertyName == "sysName") sysName.Text = mib?.sysName ?? "";
            if (e.PropertyName == null || e.PropertyName == "sysContact") sysContact.Text = mib?.sysContact ?? "";
            if (e.PropertyName == null || e.PropertyName == "sysLocation") sysLocation.Text = mib?.sysLocation ?? "";
            IgnoreItem = false;
        }

        private void sysName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreItem && __Item != null) ((IMIBII)__Item).sysName_Request(sysName.Text, null);
        }

        private void sysContact_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreItem && __Item != null) ((IMIBII)__Item).sysContact_Request(sysContact.Text, null);
        }

        private void sysLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreItem && __Item != null) ((IMIBII)__Item).sysLocation_Request(sysLocation.Text, null);
        }
    }
}
