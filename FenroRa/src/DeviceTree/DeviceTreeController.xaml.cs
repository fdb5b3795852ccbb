/*
 * Shows the manager's containers as a flat list and tracks the selected one. It follows the
 * manager's collection, building a row per container (a DeviceNode behind a status control and a
 * name control) and tearing the row and its subscriptions down when the container leaves or the
 * manager is replaced. Each DeviceNode listens to its container and to that container's current
 * device model and discovery unit, and re-raises Name and Protocol when they change. The ListBox
 * selection is mirrored into the selected container, written to the registry and announced; a
 * stored id is selected again when a matching row appears or once the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using libemnema;
using Microsoft.Win32;
using static FenroRa.TornetraDeviceManager;

namespace FenroRa.DeviceTree
{
    /// <summary>
    /// The device list: one row per container of the manager, with its name and protocol. The
    /// selection is handed on as SelectedItem (the device model), SelectedEmnemaDevice (the
    /// discovery unit) and SelectedTornetraDeviceContainer; the context menu adds the devices the
    /// network does not announce and removes the selected one. The selected container is kept in
    /// the registry and selected again when it reappears at the next start.
    /// </summary>
    public partial class DeviceTreeController : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// One row: the container with its device and discovery unit, named after what is known
        /// of them.
        /// </summary>
        private class DeviceNode : IDeviceTreeNameNode, IDeviceTreeStatusNode
        {
            /// <summary>
            /// Readonly because a row stays tied to one container for its whole life, while Device
            /// and Unit are swapped whenever the container reports a new one.
            /// </summary>
            public readonly TornetraDeviceContainer Container;
            private TornetraDeviceBase Device;
            private EmNeMaDevice Unit;

            public DeviceNode(TornetraDeviceContainer Container)
            {
                this.Container = Container;
                Container.PropertyChanged += Container_PropertyChanged;
                Attach();
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name
            {
                get
                {
                    // With sysName "Studio A" and model "BARNMINI-05" the row reads "Studio A
                    // (BARNMINI-05)"; without a sysName it reads model and serial joined by a
                    // space, trimmed so that a missing part leaves no stray space.
                    string SysName = (Device as IMIBII)?.sysName;
                    // The model falls back from the device's firmware model to the unit's model to
                    // the device's type name, and is empty when neither exists.
                    string Model = Device?.firmwareModel ?? Unit?.Model ?? Device?.GetType().Name ?? "";
                    string Serial = Device?.firmwareSerialNumber ?? Unit?.ToString() ?? "";
                    return string.IsNullOrEmpty(SysName) ? (Model + " " + Serial).Trim() : SysName + " (" + Model + ")";
                }
            }

            /// <summary>
            /// The device's protocol; a unit only discovery knows of shows as EmNeMa while online.
            /// Null shows as disconnected.
            /// </summary>
            public string Protocol
            {
                get
                {
                    // A device model decides the protocol even when discovery also knows the unit.
                    if (Device != null)
                        return Device.CurrentProtocol;
                    return Unit != null && Unit.Online ? "EmNeMa" : null;
                }
            }

            public bool isExpanded { get; set; }
            /// <summary>
            /// The list is flat, so every node reports no children and level 0.
            /// </summary>
            public bool hasChildren { get { return false; } }
            public int Level { get { return 0; } }

            private void Attach()
            {
                // Detaching first unhooks the previous device and unit; without it a replaced
                // object would keep raising into this row and stay referenced by it.
                Detach();
                Device = Container.TornetraDevice;
                Unit = Container.EmnemaDevice;
                if (Device != null)
                    Device.PropertyChanged += Item_PropertyChanged;
                if (Unit != null)
                    Unit.PropertyChanged += Item_PropertyChanged;
                // Raised after every attach, because the sources of both Name and Protocol may
                // have changed.
                Raise();
            }

            public void Detach()
            {
                if (Device != null)
                    Device.PropertyChanged -= Item_PropertyChanged;
                if (Unit != null)
                    Unit.PropertyChanged -= Item_PropertyChanged;
                Device = null;
                Unit = null;
            }

            private void Raise()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Protocol"));
            }

            private void Container_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only a swap of the device or the unit needs a new attach; other container
                // properties are ignored.
                if (e.PropertyName == "TornetraDevice" || e.PropertyName == "EmnemaDevice")
                {
                    Attach();
                }
            }

            private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only properties that feed Name or Protocol cause a refresh; everything else is
                // ignored.
                switch (e.PropertyName)
                {
                    case "sysName":
                    case "firmwareModel":
                    case "firmwareSerialNumber":
                    case "CurrentProtocol":
                    case "Online":
                        Raise();
                        break;
                }
            }

            public void Dispose()
            {
                Detach();
                // The container handler goes last, so no further change can attach the node again
                // after Detach.
                Container.PropertyChanged -= Container_PropertyChanged;
            }
        }

        /// <summary>
        /// Maps each container to its row; its keys are exactly the containers shown, and it guards
        /// against duplicates and finds rows for selection.
        /// </summary>
        private readonly Dictionary<TornetraDeviceContainer, ListBoxItem> Rows = new Dictionary<TornetraDeviceContainer, ListBoxItem>();

        public DeviceTreeController()
        {
            InitializeComponent();
            // The rows of the stored devices are made before the registry key is handed over,
            // and the main window listens only after that; so the stored selection is taken up
            // once the tree is shown.
            Loaded += delegate
            {
                string Stored = RegistryKeyBase?.GetValue("SelectedDevice") as string;
                // A selection already made in AddRow is not overridden; when no row matches,
                // FirstOrDefault yields a null row and nothing is selected.
                if (_SelectedTornetraDeviceContainer == null)
                    TheList.SelectedItem = Rows.FirstOrDefault(Row => Row.Key.Id?.ToString() == Stored).Value;
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The registry key the selection is kept under (value "SelectedDevice").
        /// </summary>
        public RegistryKey RegistryKeyBase { get; set; }

        /// <summary>
        /// The matrix control of the main window, handed over before the first selection pass.
        /// </summary>
        public CaldaDor.IntelligentMatrix IntelligentMatrix { get; set; }

        private TornetraDeviceManager _Manager;
        public TornetraDeviceManager Manager
        {
            get { return _Manager; }
            set
            {
                // The old manager's rows and handler go before the switch, so rows of two managers
                // never mix; ToList copies the keys because RemoveRow changes Rows while they are
                // walked.
                if (_Manager != null)
                {
                    ((INotifyCollectionChanged)_Manager.TornetraDeviceContainerCollection).CollectionChanged -= Containers_CollectionChanged;
                    foreach (TornetraDeviceContainer c in Rows.Keys.ToList())
                        RemoveRow(c);
                }
                _Manager = value;
                if (_Manager != null)
                {
                    ((INotifyCollectionChanged)_Manager.TornetraDeviceContainerCollection).CollectionChanged += Containers_CollectionChanged;
                    // Containers that already exist get rows here; later ones arrive through
                    // CollectionChanged.
                    foreach (TornetraDeviceContainer c in _Manager.TornetraDeviceContainerCollection)
                        AddRow(c);
                }
            }
        }

        private TornetraDeviceContainer _SelectedTornetraDeviceContainer;
        public TornetraDeviceContainer SelectedTornetraDeviceContainer
        {
            get { return _SelectedTornetraDeviceContainer; }
        }

        public TornetraDeviceBase SelectedItem
        {
            get { return _SelectedTornetraDeviceContainer?.TornetraDevice; }
            set
            {
                // Finds the container currently holding this device model; a device in no row
                // clears the selection.
                TornetraDeviceContainer c = value == null ? null : Rows.Keys.FirstOrDefault(k => k.TornetraDevice == value);
                TheList.SelectedItem = c == null ? null : Rows[c];
            }
        }

        public EmNeMaDevice SelectedEmnemaDevice
        {
            get { return _SelectedTornetraDeviceContainer?.EmnemaDevice; }
        }

        private void AddRow(TornetraDeviceContainer Container)
        {
            // Repeated adds of one container leave a single row.
            if (Rows.ContainsKey(Container))
                return;
            DeviceNode Node = new DeviceNode(Container);
            DockPanel Row = new DockPanel();
            // The status control is docked right and added first, so the name control, added last,
            // fills the remaining width.
            DeviceTreeStatusNode Status = new DeviceTreeStatusNode { Item = Node, Margin = new Thickness(8, 0, 0, 0) };
            DockPanel.SetDock(Status, Dock.Right);
            Row.Children.Add(Status);
            Row.Children.Add(new DeviceTreeNameNode { Item = Node });
            // The Tag carries the node, so a selected item leads back to its container.
            ListBoxItem Item = new ListBoxItem { Content = Row, Tag = Node };
            Rows[Container] = Item;
            TheList.Items.Add(Item);
            Container.PropertyChanged += Container_PropertyChanged;
            // Selects the row whose container id matches the stored one, provided the registry key
            // is already set and nothing is selected yet.
            if (_SelectedTornetraDeviceContainer == null && RegistryKeyBase?.GetValue("SelectedDevice") as string == Container.Id?.ToString())
                TheList.SelectedItem = Item;
        }

        private void RemoveRow(TornetraDeviceContainer Container)
        {
            ListBoxItem Item;
            if (!Rows.TryGetValue(Container, out Item))
                return;
            // The handler and the node's subscriptions are dropped before the row leaves, so a
            // removed container no longer reaches this control.
            Container.PropertyChanged -= Container_PropertyChanged;
            ((DeviceNode)Item.Tag).Dispose();
            Rows.Remove(Container);
            TheList.Items.Remove(Item);
        }

        private void Containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no old items, so every row is rebuilt from the collection as it
            // stands.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (TornetraDeviceContainer c in Rows.Keys.ToList())
                    RemoveRow(c);
                foreach (TornetraDeviceContainer c in _Manager.TornetraDeviceContainerCollection)
                    AddRow(c);
                return;
            }
            // Old items go before new ones, so a replace with the same container ends with one
            // fresh row.
            if (e.OldItems != null)
                foreach (TornetraDeviceContainer c in e.OldItems)
                    RemoveRow(c);
            if (e.NewItems != null)
                foreach (TornetraDeviceContainer c in e.NewItems)
                    AddRow(c);
        }

        /// <summary>
        /// A device model or discovery unit that joins or leaves the selected container changes
        /// what is selected.
        /// </summary>
        private void Container_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the selected container matters here; each row's node keeps its own text
            // current.
            if (sender != _SelectedTornetraDeviceContainer)
                return;
            if (e.PropertyName == "TornetraDevice")
                NotifyPropertyChanged("SelectedItem");
            else if (e.PropertyName == "EmnemaDevice")
                NotifyPropertyChanged("SelectedEmnemaDevice");
        }

        private void TheList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when the selection is cleared, which then clears the selected container too.
            TornetraDeviceContainer Container = ((TheList.SelectedItem as ListBoxItem)?.Tag as DeviceNode)?.Container;
            // Selecting the same container again raises nothing and leaves the registry alone.
            if (Container == _SelectedTornetraDeviceContainer)
                return;
            _SelectedTornetraDeviceContainer = Container;
            // A cleared selection leaves the stored id unchanged.
            if (Container != null && RegistryKeyBase != null)
                RegistryKeyBase.SetValue("SelectedDevice", Container.Id.ToString());
            // All three are announced, since each is read through the selected container.
            NotifyPropertyChanged("SelectedTornetraDeviceContainer");
            NotifyPropertyChanged("SelectedEmnemaDevice");
            NotifyPropertyChanged("SelectedItem");
        }

#pragma warning disable CS0618 // the manager's spawn calls are marked temporary
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (_Manager == null)
                return;
            TornetraDeviceContainer Container = null;
            // The menu item's Tag names the kind of device; an unknown tag leaves Container null
            // and selects nothing.
            switch ((string)((MenuItem)sender).Tag)
            {
                case "BTFxTelnet": Container = _Manager.SpawnNewEmptyBTFxDeviceTelnet(); break;
                case "BTFxSNMP": Container = _Manager.SpawnNewEmptyBTFxDeviceSNMP(); break;
                case "BarnMini05": Container = _Manager.SpawnNewEmptyBarnMini05(); break;
                case "BarnMini11": Container = _Manager.BarnMini11Client(); break;
                case "BarnMini22": Container = _Manager.SpawnNewEmptyBarnMini22(); break;
                case "BarnMini22SNMP": Container = _Manager.SpawnNewEmptyBarnMini22DeviceSNMP(); break;
                case "BarnColor_4x3G_SDI": Container = _Manager.SpawnNewBarnColor_4x3G_SDIClient(); break;
                case "BarnColor_4xEthPoE": Container = _Manager.SpawnNewBarnColor_4xEthPoEClient(); break;
                case "BarnColor_4xSFP_Flex": Container = _Manager.SpawnNewBarnColor_4xSFP_Flex(); break;
                case "TSLTallyClient": Container = _Manager.SpawnNewEmptyTSLTallyClient(); break;
                case "TSLTallyServer": Container = _Manager.SpawnNewEmptyTSLTallyServer(); break;
                case "AlarmDevice": Container = _Manager.SpawnNewEmptyAlarmDevice(); break;
            }
            ListBoxItem Item;
            // The new container is selected only if a row already exists for it, that is if the
            // manager's collection event has added it.
            if (Container != null && Rows.TryGetValue(Container, out Item))
                TheList.SelectedItem = Item;
        }
#pragma warning restore CS0618

        /// <summary>
        /// Disposing the container removes it from the manager and its registry key with it; a
        /// unit still on the network comes back through discovery.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            TornetraDeviceContainer Container = _SelectedTornetraDeviceContainer;
            if (Container == null)
                return;
            // The selection is cleared first, so listeners let go of the container before it is
            // disposed.
            TheList.SelectedItem = null;
            Container.Dispose();
        }

        public void Dispose()
        {
            // Clearing the manager removes every row and unhooks the collection handler and all
            // node subscriptions.
            TheList.SelectedItem = null;
            Manager = null;
        }
    }
}
