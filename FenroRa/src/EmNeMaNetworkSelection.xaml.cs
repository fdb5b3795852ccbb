/*
 * Shows a grid whose rows are search scopes and whose columns are network interfaces reported by a
 * LibEmNeMa instance, with one checkbox per scope and interface. Each checkbox reads and writes
 * one scope's bits of that interface's search mask in the library, and the choices are saved under
 * a "NetworkSelection" registry subkey when RegistryKeyBase is set. Interface columns are built
 * when the library raises InterfaceAppeared, recoloured on InterfaceStatusChanged and removed on
 * InterfaceDisappeared. Assigning emnema swaps these event subscriptions and clears the built
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using libemnema;
using Microsoft.Win32;

namespace FenroRa
{
    /// <summary>
    /// Interaktionslogik für EmNeMaNetworkSelection.xaml
    /// </summary>
    public partial class EmNeMaNetworkSelection : UserControl
    {
        /// <summary>
        /// One grid row: a named scope bound to a set of mask bits, holding one VirtualSelected per
        /// interface for the checkbox cells.
        /// </summary>
        public class EmNeMaNetworkScope
        {
            /// <summary>
            /// The mask bits this row toggles; the getter tests them and the setter passes them to
            /// SetInterfaceSearchScope.
            /// </summary>
            LibEmNeMa.InterfaceSearchMask Scope;
            EmNeMaNetworkSelection Parent;
            /// <summary>
            /// Shown as the row label and also used as the registry value name under which this
            /// scope's choice is saved for each interface.
            /// </summary>
            public string Name { get; internal set; }
            /// <summary>
            /// Checkbox cell model that keeps no state of its own: Selected is derived from, and
            /// written straight to, the library's search mask.
            /// </summary>
            public class VirtualSelected
            {
                EmNeMaNetworkScope Scope;
                public NetworkInterface nif { get; internal set; }
                /// <summary>
                /// Assigning Selected here writes def into the library at once, so a false default
                /// clears this scope's bits for the interface rather than leaving the library's
                /// mask unchanged.
                /// </summary>
                public VirtualSelected(NetworkInterface nif, EmNeMaNetworkScope Scope, bool def)
                {
                    this.nif = nif; this.Scope = Scope;
                    Selected = def;
                }
                public bool Selected
                {
                    get
                    {
                        // True when the interface's current mask shares any bit with this scope's
                        // bits.
                        return (Scope.Parent.emnema.InterfaceGetSearchMask(nif) & Scope.Scope) != 0;
                    }
                    set
                    {
                        Scope.Parent.SetInterfaceSearchScope(Scope.Scope, nif, value);
                    }
                }
            }
            /// <summary>
            /// Keyed by NetworkInterface.Id; each column's binding path indexes into this
            /// dictionary, so a key must exist before its column is added.
            /// </summary>
            public Dictionary<string, VirtualSelected> InterfaceEnabled { get; set; } = new Dictionary<string, VirtualSelected>();
            public EmNeMaNetworkScope(EmNeMaNetworkSelection Parent, LibEmNeMa.InterfaceSearchMask Scope, string Name)
            {
                this.Parent = Parent; this.Scope = Scope; this.Name = Name;
            }
        }
        /// <summary>
        /// Setting emnema goes through this property so XAML bindings can supply the library; the
        /// callback forwards the new value to _emnema.
        /// </summary>
        private static readonly DependencyProperty emnemaProperty = DependencyProperty.Register("emnema", typeof(LibEmNeMa), typeof(EmNeMaNetworkSelection),
    new UIPropertyMetadata(emnemaChangedCallback));
        private static void emnemaChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EmNeMaNetworkSelection)._emnema = e.NewValue as LibEmNeMa;
        }
        LibEmNeMa __emnema = null;
        /// <summary>
        /// Handlers are detached from the old library before it is replaced, so events from it no
        /// longer add or remove columns.
        /// </summary>
        LibEmNeMa _emnema
        {
            set
            {
                if (value == __emnema) return;
                if (__emnema != null)
                {
                    __emnema.InterfaceAppeared -= __emnema_InterfaceAppeared;
                    __emnema.InterfaceStatusChanged -= __emnema_InterfaceStatusChanged;
                    __emnema.InterfaceDisappeared -= __emnema_InterfaceDisappeared;
                }
                // remove all columns
                foreach(KeyValuePair<string, nifColumn> entry in Columns)
                {
                    entry.Value.ControllerColumn.Binding = null;
                    Grid1.Columns.Remove(entry.Value.ControllerColumn);
                }
                // Dropping the columns for the old library keeps stale entries out of Columns. The
                // per-scope InterfaceEnabled dictionaries are cleared as well.
                Columns.Clear();
                // Cleared so that VirtualSelected objects bound to the old library are not reused;
                // InterfaceAppeared would also fail on duplicate Ids otherwise.
                foreach (EmNeMaNetworkScope scope in Scopes) scope.InterfaceEnabled.Clear();
                __emnema = value;
                // With no library nothing is subscribed and the grid stays empty.
                if (__emnema == null) return;
                __emnema.InterfaceAppeared += __emnema_InterfaceAppeared;
                __emnema.InterfaceStatusChanged += __emnema_InterfaceStatusChanged;
                __emnema.InterfaceDisappeared += __emnema_InterfaceDisappeared;
            }
        }
        public LibEmNeMa emnema
        {
            get { return (LibEmNeMa)GetValue(emnemaProperty); }
            set { SetValue(emnemaProperty, value); }
        }
        private static readonly DependencyProperty RegistryKeyBaseProperty = DependencyProperty.Register("RegistryKeyBase", typeof(RegistryKey), typeof(EmNeMaNetworkSelection),
    new UIPropertyMetadata(RegistryKeyBaseChangedCallback));
        private static void RegistryKeyBaseChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EmNeMaNetworkSelection)._RegistryKeyBase = e.NewValue as RegistryKey;
        }
        /// <summary>
        /// Base key supplied by the host; the control only creates and uses a "NetworkSelection"
        /// subkey beneath it.
        /// </summary>
        RegistryKey __RegistryKeyBase = null;
        /// <summary>
        /// Null whenever no base key is set, which turns off all saving and loading of selections.
        /// </summary>
        internal RegistryKey __RegistryKeyNetworkSelection = null;
        private RegistryKey _RegistryKeyBase
        {
            set
            {
                if (value == __RegistryKeyBase) return;
                __RegistryKeyBase = value;
                if (__RegistryKeyBase != null)
                {
                    // CreateSubKey opens the subkey if it already exists, so earlier selections
                    // are kept.
                    __RegistryKeyNetworkSelection = __RegistryKeyBase.CreateSubKey("NetworkSelection");
                } else
                {
                    __RegistryKeyNetworkSelection = null;
                }
            }
        }
        public RegistryKey RegistryKeyBase
        {
            get { return (RegistryKey)GetValue(RegistryKeyBaseProperty); }
            set { SetValue(RegistryKeyBaseProperty, value); }
        }
        public ObservableCollection<EmNeMaNetworkScope> Scopes { get; private set; }
        /// <summary>
        /// Column header and column stored together per interface Id so status changes can recolour
        /// the header and removal can find the column.
        /// </summary>
        struct nifColumn
        {
            public TextBlock Header;
            public DataGridCheckBoxColumn ControllerColumn;
            public nifColumn(TextBlock Header, DataGridCheckBoxColumn ControllerColumn)
            {
                this.Header = Header;
                this.ControllerColumn = ControllerColumn;
            }
        }
        Dictionary<string, nifColumn> Columns = new Dictionary<string, nifColumn>();
        public EmNeMaNetworkSelection()
        {
            // Scopes are filled before InitializeComponent so the rows already exist when the XAML
            // bindings are set up.
            Scopes = new ObservableCollection<EmNeMaNetworkScope>();
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv4Ext, "IPv4 local"));
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv4Net, "IPv4 site"));
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv4All, "IPv4 org"));
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv6Ext, "IPv6 local"));
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv6Net, "IPv6 site"));
            Scopes.Add(new EmNeMaNetworkScope(this, LibEmNeMa.InterfaceSearchMask.IPv6All, "IPv6 org"));
            InitializeComponent();
        }
        /// <summary>
        /// Up gives a green header, any other status black; the Up result is also kept in Tag.
        /// </summary>
        void SetHeaderOperationStatus(TextBlock Header, OperationalStatus os)
        {
            bool b = (os == OperationalStatus.Up);
            if (b) Header.Background = Brushes.Green;
            else Header.Background = Brushes.Black;
            Header.Tag = b;
        }
        void __emnema_InterfaceStatusChanged(object sender, LibEmNeMa.EventNetworkInterfaceArgs e)
        {
            // Events for interfaces that never got a column are ignored.
            if (!Columns.ContainsKey(e.NIF.Id)) return;
            OperationalStatus os = e.NIF.OperationalStatus;
            nifColumn ptr = Columns[e.NIF.Id];
            SetHeaderOperationStatus(ptr.Header, e.NIF.OperationalStatus);
        }

        void __emnema_InterfaceDisappeared(object sender, LibEmNeMa.EventNetworkInterfaceArgs e)
        {
            // Runs before the Columns check, so addresses are unregistered even for an interface
            // that has no column.
            IPAddressEntry.UnregisterIPAddresses(e.NIF);
            if (!Columns.ContainsKey(e.NIF.Id)) return;
            foreach (EmNeMaNetworkScope entry in Scopes)
            {
                entry.InterfaceEnabled.Remove(e.NIF.Id);
            }
            Grid1.Columns.Remove(Columns[e.NIF.Id].ControllerColumn);
            Columns.Remove(e.NIF.Id);
        }
        /// <summary>
        /// Loads any saved choices, creates one VirtualSelected per scope, adds a rotated checkbox
        /// column for the interface, then registers its distinct unicast addresses.
        /// </summary>
        void __emnema_InterfaceAppeared(object sender, LibEmNeMa.EventNetworkInterfaceArgs e)
        {
            RegistryKey netifkey = null;
            if (__RegistryKeyNetworkSelection != null)
            {
                try
                {
                    // The per-interface subkey is named by the IPv4 interface index, not the Id;
                    // if the interface has no IPv4 properties the exception is swallowed, netifkey
                    // stays null and every scope defaults to false.
                    netifkey = __RegistryKeyNetworkSelection.CreateSubKey(e.NIF.GetIPProperties().GetIPv4Properties().Index.ToString());
                    netifkey.SetValue("Description", e.NIF.Description);
                    netifkey.SetValue("Id", e.NIF.Id);
                } catch { }
            }
            foreach(EmNeMaNetworkScope entry in Scopes)
            {
                bool def = false;
                if (netifkey != null)                {
                    try
                    {
                        // A value written earlier by SetInterfaceSearchScope holds a bool's text
                        // form, e.g. "True", which bool.Parse reads back; missing or unparsable
                        // values leave def false.
                        object d = netifkey.GetValue(entry.Name);
                        if (d != null) def = bool.Parse((string)d);
                    }
                    catch { }
                }
                // The VirtualSelected constructor already writes def to the library and the
                // registry before this Add, so that write only covers scopes added earlier in the
                // loop.
                entry.InterfaceEnabled.Add(e.NIF.Id, new EmNeMaNetworkScope.VirtualSelected(e.NIF, entry, def));
            }
            DataGridCheckBoxColumn col1 = new DataGridCheckBoxColumn();
            // Each row's data item is an EmNeMaNetworkScope, so this path reads that row's entry
            // for this interface's Id.
            Binding myBinding = new System.Windows.Data.Binding("InterfaceEnabled[" + e.NIF.Id + "].Selected");
            // Writes the checkbox value on every click instead of waiting for the cell edit to be
            // committed.
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            col1.Binding = myBinding;
            TextBlock tb1 = new TextBlock();
            tb1.Text = e.NIF.Name;
            tb1.Foreground = Brushes.White;
            // Rotated so long interface names fit in narrow columns.
            tb1.LayoutTransform = new RotateTransform(-90);
            tb1.VerticalAlignment = VerticalAlignment.Stretch;
            tb1.Padding = new Thickness(4, 0, 4, 0);
            SetHeaderOperationStatus(tb1, e.NIF.OperationalStatus);
            col1.Header = tb1;
            col1.HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader), (Style)FindResource("StyleTextStretch"));
            col1.CanUserSort = false;
            col1.CanUserResize = false;
            col1.CanUserReorder = false;
            col1.ElementStyle = (Style)this.FindResource("StyleCheckBoxCells");
            Grid1.Columns.Add(col1);
            Columns.Add(e.NIF.Id, new nifColumn(tb1, col1));
            // An address listed more than once among the unicast entries is passed only once.
            List<IPAddress> uniqueAddresses = new List<IPAddress>();
            foreach (UnicastIPAddressInformation info in e.NIF.GetIPProperties().UnicastAddresses)
            {
                if (!uniqueAddresses.Contains(info.Address)) uniqueAddresses.Add(info.Address);
            }
            IPAddressEntry.RegisterAndUpdateIPAddresses(e.NIF, uniqueAddresses);
        }
        /// <summary>
        /// Called by VirtualSelected.Selected; updates the library mask and then saves every
        /// scope's state for this interface.
        /// </summary>
        public void SetInterfaceSearchScope(LibEmNeMa.InterfaceSearchMask mask, NetworkInterface nif, bool value)
        {
            // Only the given scope's bits change: with mask1 = current mask, true ORs them in and
            // false ANDs with their complement, so other scopes' bits stay as they were.
            LibEmNeMa.InterfaceSearchMask mask1 = emnema.InterfaceGetSearchMask(nif);
            if (value)
            {
                mask1 |= mask;
            }
            else
            {
                mask1 &= ~mask;
            }
            emnema.InterfaceSetSearchMask(nif, mask1);
            RegistryKey netifkey = null;
            if (__RegistryKeyNetworkSelection != null)
            {
                try
                {
                    netifkey = __RegistryKeyNetworkSelection.CreateSubKey(nif.GetIPProperties().GetIPv4Properties().Index.ToString());
                    // Every scope is saved, not just the changed one; the Selected getter reads
                    // back the mask just set.
                    foreach (EmNeMaNetworkScope scope1 in Scopes)
                    {
                        foreach (KeyValuePair<string, EmNeMaNetworkScope.VirtualSelected> nif1 in scope1.InterfaceEnabled)
                        {
                            // Matches by reference, so only entries built from this same
                            // NetworkInterface object are saved.
                            if (nif1.Value.nif == nif)
                            {
                                netifkey.SetValue(scope1.Name, nif1.Value.Selected);
                            }
                        }
                    }
                } catch { }
            }
        }
    }
}
