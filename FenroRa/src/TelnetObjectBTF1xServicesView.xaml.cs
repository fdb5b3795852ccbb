/*
 * Shows one collapsible panel per service of a TelnetObjectBTF1x item and keeps the panels in step
 * with the item's observable service dictionary, each service's properties and client list, and
 * the item's auth database. Setting Item wires up the Services dictionary and, when the item has
 * one, a read-only view of its AuthDB list. Change notifications then add, rebind or remove
 * ServiceUI panels inside mainGrid. Each ServiceUI builds its own Expander with a status row,
 * three port rows and a clients grid, and creates or removes the optional rows as model values
 * turn non-null or null. User edits to the on/off checkbox or the dynamic port box go back through
 * RequestChange on the item, with an IgnoreChanges flag holding back the echo while the panel
 * itself writes model values into those controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Helpers;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TelnetObjectBTF1xServicesView.xaml
    /// </summary>
    public partial class TelnetObjectBTF1xServicesView : UserControl
    {
        /// <summary>
        /// Panels keyed by service Id. The sorted order of this dictionary decides the row order in
        /// mainGrid, because AddService renumbers every panel's row by enumerating it.
        /// </summary>
        readonly SortedDictionary<string, ServiceUI> Services = new SortedDictionary<string, ServiceUI>();

        private ObservableDictionary<string, TelnetObjectBTF1x.Service> _ItemServices;
        /// <summary>
        /// Write-only. Assigning the same reference does nothing. Otherwise the old dictionary is
        /// unhooked and all its panels are removed before the new one is read. Existing entries are
        /// added before subscribing, so each entry is built once by this setter and later ones
        /// arrive through the handler.
        /// </summary>
        private ObservableDictionary<string, TelnetObjectBTF1x.Service> ItemServices
        {
            set
            {
                if (_ItemServices == value) return;
                if (_ItemServices != null)
                {
                    _ItemServices.CollectionChanged -= ItemServices_CollectionChanged;
                    ClearAllServices();
                }
                _ItemServices = value;
                if (_ItemServices != null)
                {
                    AddAllServices();
                    _ItemServices.CollectionChanged += ItemServices_CollectionChanged;
                }
            }
        }
        /// <summary>
        /// Turns dictionary notifications into panel changes. Each entry in NewItems or OldItems is
        /// cast to KeyValuePair&lt;string, Service&gt; by the foreach. Replace removes the old keys
        /// and then adds the new values, so a replaced Id gets a fresh panel. Reset clears every
        /// panel without re-reading the dictionary. Any other action is ignored.
        /// </summary>
        private void ItemServices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<string, TelnetObjectBTF1x.Service> item in e.NewItems)
                        AddService(item.Value);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<string, TelnetObjectBTF1x.Service> item in e.OldItems)
                        RemoveService(item.Key);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<string, TelnetObjectBTF1x.Service> item in e.OldItems)
                        RemoveService(item.Key);
                    foreach (KeyValuePair<string, TelnetObjectBTF1x.Service> item in e.NewItems)
                        AddService(item.Value);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    ClearAllServices();
                    break;
                default: return;
            }
        }

        private ReadOnlyObservableCollection<AuthDBEntry> _AuthDB;
        /// <summary>
        /// Write-only. When the list is detached, a synthetic Remove event carrying all of its
        /// current entries unhooks each entry and resets matching client user labels to the bare
        /// id. When a list is attached, a synthetic Add event carrying all of its entries hooks
        /// them and pushes their names into every panel.
        /// </summary>
        private ReadOnlyObservableCollection<AuthDBEntry> AuthDB
        {
            set
            {
                if (_AuthDB == value) return;
                if (_AuthDB != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)_AuthDB).CollectionChanged -= _AuthDB_CollectionChanged;
                    _AuthDB_CollectionChanged(_AuthDB, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, _AuthDB.ToList()));
                }
                _AuthDB = value;
                if (_AuthDB != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)_AuthDB).CollectionChanged += _AuthDB_CollectionChanged;
                    _AuthDB_CollectionChanged(_AuthDB, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _AuthDB.ToList()));
                }
            }
        }

        /// <summary>
        /// OldItems are handled before NewItems, so an event that carries both first clears the old
        /// names and then applies the new ones. Each entry's PropertyChanged is hooked on add and
        /// unhooked on remove, so later edits to an entry reach C_PropertyChanged.
        /// </summary>
        private void _AuthDB_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object newItem in e.OldItems)
                {
                    AuthDBEntry authDBEntry = newItem as AuthDBEntry;
                    authDBEntry.PropertyChanged -= C_PropertyChanged;
                    AuthRemoved(authDBEntry.Id);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    AuthDBEntry authDBEntry = newItem as AuthDBEntry;
                    authDBEntry.PropertyChanged += C_PropertyChanged;
                    AuthAdded(authDBEntry.Id, authDBEntry.UserName, authDBEntry.RealName);
                }
            }
        }
        /// <summary>
        /// Any property change on an entry resends its id and both names, whichever property
        /// changed.
        /// </summary>
        private void C_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AuthDBEntry authDBEntry = sender as AuthDBEntry;
            AuthAdded(authDBEntry.Id, authDBEntry.UserName, authDBEntry.RealName);
        }

        /// <summary>
        /// Sends the names to every service panel. Each panel updates only the clients whose UserId
        /// string equals id.
        /// </summary>
        private void AuthAdded(UInt32 id, string UserName, string RealName)
        {
            if (Services is null) return;

            foreach (KeyValuePair<string, ServiceUI> pair in Services)
            {
                pair.Value.SetAuth(id, UserName, RealName);
            }
        }
        /// <summary>
        /// Passing null names makes matching clients fall back to showing only their user id.
        /// </summary>
        private void AuthRemoved(UInt32 id)
        {
            if (Services is null) return;

            foreach (KeyValuePair<string, ServiceUI> pair in Services)
            {
                pair.Value.SetAuth(id, null, null);
            }
        }


        private TelnetObjectBTF1x _Item;

        /// <summary>
        /// Write-only. Changing the item unhooks the old item and removes its panels, then binds
        /// the new item's Services. The new item is read through IAuthDB, and a fresh
        /// ReadOnlyObservableCollection wrapper is made each time, so the AuthDB setter always sees
        /// a new reference and replays the whole list. When AuthDB_List is null, the AuthDB
        /// property is left as it was.
        /// </summary>
        public TelnetObjectBTF1x Item
        {
            set
            {
                if (_Item == value) return;
                if (_Item != null)
                {
                    _Item.PropertyChanged -= Item_PropertyChanged;
                    ItemServices = null;
                }
                _Item = value;
                if (_Item != null)
                {
                    _Item.PropertyChanged += Item_PropertyChanged;
                    ItemServices = _Item.Services;
                    ObservableCollection<AuthDBEntry> localAuthDB = (_Item as IAuthDB).AuthDB_List;
                    if(localAuthDB != null)
                        AuthDB = new ReadOnlyObservableCollection<AuthDBEntry>(localAuthDB);
                }
            }
        }

        /// <summary>
        /// Only a replacement of the whole Services dictionary is followed here. Per-service
        /// changes arrive through the dictionary and through each Service's own PropertyChanged.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Services") ItemServices = _Item.Services;
        }

        /// <summary>
        /// Removes the first key again and again, because RemoveService changes Services and the
        /// dictionary cannot be enumerated while it is being changed.
        /// </summary>
        void ClearAllServices()
        {
            while (Services.Count() > 0) RemoveService(Services.First().Key);
        }
        /// <summary>
        /// Relies on _ItemServices being non-null, which the ItemServices setter checks before
        /// calling this.
        /// </summary>
        void AddAllServices()
        {
            foreach (KeyValuePair<string, TelnetObjectBTF1x.Service> pair in _ItemServices)
            {
                AddService(pair.Value);
            }
        }
        /// <summary>
        /// When a panel for service.Id already exists, only its Service binding is replaced.
        /// Otherwise a panel is created, mainGrid gains Auto rows until there is at least one row
        /// per panel (rows are never taken away), and every panel is renumbered in key order. For
        /// example, with keys "b" and "d" at rows 0 and 1, adding "c" gives b=0, c=1, d=2.
        /// </summary>
        void AddService(TelnetObjectBTF1x.Service service)
        {
            ServiceUI UI;
            if (!Services.ContainsKey(service.Id))
            {
                UI = new ServiceUI(service.Id, this);
                Services[service.Id] = UI;
                while (mainGrid.RowDefinitions.Count() < Services.Count())
                {
                    mainGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
                }
                mainGrid.Children.Add(UI.MainExpander);
                int row = 0;
                foreach (KeyValuePair<string, ServiceUI> c in Services)
                {
                    System.Windows.Controls.Grid.SetRow(c.Value.MainExpander, row++);
                }
            } else
            {
                UI = Services[service.Id];
            }
            UI.Service = service;
        }
        /// <summary>
        /// Unknown keys are ignored. The expander is taken out of mainGrid, then disposed, which
        /// unhooks its service and clients, and only then dropped from the dictionary. The other
        /// panels keep their row numbers; the row left empty is Auto-sized, so it takes no height.
        /// </summary>
        void RemoveService(string index)
        {
            if (!Services.ContainsKey(index)) return;
            mainGrid.Children.Remove(Services[index].MainExpander);
            Services[index].Dispose();
            Services.Remove(index);
        }

        public TelnetObjectBTF1xServicesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owns the visual tree for one service. Optional rows are created on the first non-null
        /// value and removed when the value becomes null, so the fields for those rows are null
        /// whenever their row is hidden.
        /// </summary>
        class ServiceUI : IDisposable
        {
            readonly string Id;
            readonly TelnetObjectBTF1xServicesView Owner;

            /// <summary>
            /// Set to true around code that writes the checkbox or the numeric box, so their event
            /// handlers do not send the value back through RequestChange.
            /// </summary>
            private bool IgnoreChanges = false;
            
            /// <summary>
            /// Internal so the owning view can place it in mainGrid and remove it again.
            /// </summary>
            internal System.Windows.Controls.Expander MainExpander;
            private StackPanel H_StackPanel;
            private CheckBox H_EnableToggleButton;
            private Label H_DescriptionLabel;
            private Grid MainGrid;
            private Label S_LabelLabel, S_StatusLabel;
            private Label DT_LabelLabel;
            private StackPanel DT_StackPanel;
            private CaldaDor.NumericTextbox DT_ValueNumerixTextbox;
            private Label FT_LabelLabel, FT_PortLabel;
            private Label FU_LabelLabel, FU_PortLabel;
            private Expander ClientsExpander;
            private Grid ClientsGrid;

            /// <summary>
            /// Row numbers inside MainGrid. The constructor creates exactly five Auto rows to match
            /// them.
            /// </summary>
            const int ROW_STATUS = 0;
            const int ROW_DYNAMIC_TCP_PORT = 1;
            const int ROW_FIXED_TCP_PORT = 2;
            const int ROW_FIXED_UDP_PORT = 3;
            const int ROW_CLIENTS = 4;

            /// <summary>
            /// ClientIndex maps a client key from ClientsSource to its row in ClientsGrid, and
            /// Clients maps that row to its labels. Both are updated together in SetClient.
            /// </summary>
            readonly Dictionary<string, int> ClientIndex = new Dictionary<string, int>();
            readonly Dictionary<int, Client> Clients = new Dictionary<int, Client>();

            /// <summary>
            /// The header holds the on/off checkbox, styled from the owner's "CheckBoxStyleOnOff"
            /// resource, and a label that shows Id until a description arrives. MainGrid has a
            /// fixed 70 px caption column and a star-sized value column.
            /// </summary>
            internal ServiceUI(string Id, TelnetObjectBTF1xServicesView Owner)
            {
                this.Id = Id;
                this.Owner = Owner;

                MainExpander = new Expander();

                H_StackPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                MainExpander.Header = H_StackPanel;
                MainExpander.BorderBrush = System.Windows.Media.Brushes.DarkOrchid;
                MainExpander.BorderThickness = new Thickness(0, 2, 0, 2);

                H_DescriptionLabel = new Label() { Content = Id };
                H_EnableToggleButton = new CheckBox()
                {
                    Style = Owner.Resources["CheckBoxStyleOnOff"] as Style,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                H_EnableToggleButton.Checked += S_EnableToggleButton_Checked;
                H_EnableToggleButton.Unchecked += S_EnableToggleButton_Unchecked;
                H_StackPanel.Children.Add(H_EnableToggleButton);
                H_StackPanel.Children.Add(H_DescriptionLabel);

                MainGrid = new Grid();
                MainExpander.Content = MainGrid;

                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());

                MainGrid.ColumnDefinitions[0].Width = new GridLength(70, GridUnitType.Pixel);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                MainGrid.RowDefinitions.Add(new RowDefinition());
                MainGrid.RowDefinitions.Add(new RowDefinition());
                MainGrid.RowDefinitions.Add(new RowDefinition());
                MainGrid.RowDefinitions.Add(new RowDefinition());
                MainGrid.RowDefinitions.Add(new RowDefinition());

                MainGrid.RowDefinitions[0].Height = System.Windows.GridLength.Auto;
                MainGrid.RowDefinitions[1].Height = System.Windows.GridLength.Auto;
                MainGrid.RowDefinitions[2].Height = System.Windows.GridLength.Auto;
                MainGrid.RowDefinitions[3].Height = System.Windows.GridLength.Auto;
                MainGrid.RowDefinitions[4].Height = System.Windows.GridLength.Auto;

                // Created up front in the value column of the dynamic-port row, so
                // SetDynamicTCPPort only has to add or remove the numeric box inside it.
                DT_StackPanel = new StackPanel();
                MainGrid.Children.Add(DT_StackPanel);
                Grid.SetRow(DT_StackPanel, ROW_DYNAMIC_TCP_PORT);
                Grid.SetColumn(DT_StackPanel, 1);
                DT_StackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

                // Spans both columns so the client table can use the full width.
                ClientsExpander = new Expander()
                {
                    Header = "Clients",
                    IsExpanded = true
                };
                MainGrid.Children.Add(ClientsExpander);
                Grid.SetColumnSpan(ClientsExpander, 2);
                Grid.SetRow(ClientsExpander, ROW_CLIENTS);

                ClientsGrid = new Grid();
                // Four Auto columns for host, status, auth and user, plus a star column that takes
                // up the remaining width.
                for (int i = 0; i < 5; i++) ClientsGrid.ColumnDefinitions.Add(new ColumnDefinition());
                ClientsGrid.ColumnDefinitions[0].Width = System.Windows.GridLength.Auto;
                ClientsGrid.ColumnDefinitions[1].Width = System.Windows.GridLength.Auto;
                ClientsGrid.ColumnDefinitions[2].Width = System.Windows.GridLength.Auto;
                ClientsGrid.ColumnDefinitions[3].Width = System.Windows.GridLength.Auto;
                ClientsGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
                ClientsExpander.Content = ClientsGrid;
            }

            /// <summary>
            /// The four labels of one client row. UserId keeps the raw fourth field so SetAuth can
            /// match it against auth entry ids.
            /// </summary>
            class Client
            {
                internal Label Host, Status, Auth, User;
                internal string UserId;

                public Client()
                {
                    Host = new Label();
                    Status = new Label();
                    Auth = new Label();
                    User = new Label();
                }
            }

            /// <summary>
            /// Separator between the fields of a client value: host, status, auth and user id, in
            /// that order.
            /// </summary>
            static readonly char[] strsplitter = new char[] {';'};

            /// <summary>
            /// A null description falls back to the service Id.
            /// </summary>
            internal void SetDescription(string Description)
            {
                if(Description is null)
                {
                    H_DescriptionLabel.Content = Id;
                } else
                {
                    H_DescriptionLabel.Content = Description;
                }
            }

            /// <summary>
            /// A null status removes both the caption and the value label. Otherwise each is
            /// created once and placed in the status row, and then the text is updated. The caption
            /// field is shared with SetEnabled, which may already have created it.
            /// </summary>
            internal void SetStatus(string Status)
            {
                if(Status is null)
                {
                    if(!(S_StatusLabel is null))
                    {
                        MainGrid.Children.Remove(S_StatusLabel);
                        S_StatusLabel = null;
                    }
                    if(!(S_LabelLabel is null))
                    {
                        MainGrid.Children.Remove(S_LabelLabel);
                        S_LabelLabel = null;
                    }
                    return;
                }
                if (S_LabelLabel is null)
                {
                    S_LabelLabel = new Label() { Content = "Status:" };
                    MainGrid.Children.Add(S_LabelLabel);
                    Grid.SetRow(S_LabelLabel, ROW_STATUS);
                }
                if (S_StatusLabel is null)
                {
                    S_StatusLabel = new Label();
                    MainGrid.Children.Add(S_StatusLabel);
                    Grid.SetRow(S_StatusLabel, ROW_STATUS);
                    Grid.SetColumn(S_StatusLabel, 1);
                }
                S_StatusLabel.Content = Status;
            }

            /// <summary>
            /// A null value leaves the checkbox checked but disabled, so the user cannot toggle it.
            /// A non-null value enables the checkbox, mirrors the state into it, and also makes
            /// sure the "Status:" caption exists. Writes are wrapped in IgnoreChanges so the
            /// Checked and Unchecked handlers do not call RequestChange.
            /// </summary>
            internal void SetEnabled(bool? Enabled)
            {
                if (!Enabled.HasValue)
                {
                    if (!(H_EnableToggleButton is null))
                    {
                        IgnoreChanges = true;
                        H_EnableToggleButton.IsEnabled = false;
                        H_EnableToggleButton.IsChecked = true;
                        IgnoreChanges = false;
                    }
                    return;
                }
                if (S_LabelLabel is null)
                {
                    S_LabelLabel = new Label() { Content = "Status:" };
                    MainGrid.Children.Add(S_LabelLabel);
                    Grid.SetRow(S_LabelLabel, ROW_STATUS);
                }
                if (!(H_EnableToggleButton is null))
                {
                    IgnoreChanges = true;
                    H_EnableToggleButton.IsEnabled = true;
                    H_EnableToggleButton.IsChecked = Enabled;
                    IgnoreChanges = false;
                }
            }

            /// <summary>
            /// A user uncheck asks the item to set "enabled" to 0 in section "service.&lt;Id&gt;".
            /// </summary>
            private void S_EnableToggleButton_Unchecked(object sender, RoutedEventArgs e)
            {
                if (!IgnoreChanges) Owner._Item.RequestChange("service." + Id, "enabled", 0);
            }

            /// <summary>
            /// A user check asks the item to set "enabled" to 1 in section "service.&lt;Id&gt;".
            /// </summary>
            private void S_EnableToggleButton_Checked(object sender, RoutedEventArgs e)
            {
                if (!IgnoreChanges) Owner._Item.RequestChange("service." + Id, "enabled", 1);
            }

            /// <summary>
            /// The dynamic port is editable. The numeric box is limited to 1..65535 and placed
            /// inside DT_StackPanel. A null value removes the caption and the box but keeps
            /// DT_StackPanel.
            /// </summary>
            internal void SetDynamicTCPPort(int? Port)
            {
                if (!Port.HasValue)
                {
                    if(!(DT_LabelLabel is null))
                    {
                        MainGrid.Children.Remove(DT_LabelLabel);
                        DT_LabelLabel = null;
                    }
                    if(!(DT_ValueNumerixTextbox is null))
                    {
                        DT_StackPanel.Children.Remove(DT_ValueNumerixTextbox);
                        DT_ValueNumerixTextbox = null;
                    }
                    return;
                }
                if (DT_LabelLabel is null)
                {
                    DT_LabelLabel = new Label() { Content = "TCP Port:" };
                    MainGrid.Children.Add(DT_LabelLabel);
                    Grid.SetRow(DT_LabelLabel, ROW_DYNAMIC_TCP_PORT);
                }
                if (DT_ValueNumerixTextbox is null)
                {
                    DT_ValueNumerixTextbox = new CaldaDor.NumericTextbox();
                    DT_ValueNumerixTextbox.ValueChanged += DT_ValueNumerixTextbox_ValueChanged;
                    DT_ValueNumerixTextbox.Minimum = 1;
                    DT_ValueNumerixTextbox.Maximum = 65535;
                    DT_ValueNumerixTextbox.MinWidth = 70;
                    DT_StackPanel.Children.Add(DT_ValueNumerixTextbox);
                }
                // Keeps the model-driven value from being sent back through
                // DT_ValueNumerixTextbox_ValueChanged.
                IgnoreChanges = true;
                DT_ValueNumerixTextbox.Value = Port.Value;
                IgnoreChanges = false;
            }

            /// <summary>
            /// Sends the box's current Value as "DynamicTCPPort" whenever the user changes it.
            /// </summary>
            private void DT_ValueNumerixTextbox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
            {
                if (IgnoreChanges) return;
                Owner._Item.RequestChange("service." + Id, "DynamicTCPPort", DT_ValueNumerixTextbox.Value);
            }

            /// <summary>
            /// The fixed TCP port is shown read-only as text in its own row. Its caption reads the
            /// same as the dynamic port's caption, and the two sit in different rows.
            /// </summary>
            internal void SetFixedTCPPort(int? Port)
            {
                if (!Port.HasValue)
                {
                    if (!(FT_LabelLabel is null))
                    {
                        MainGrid.Children.Remove(FT_LabelLabel);
                        FT_LabelLabel = null;
                    }
                    if(!(FT_PortLabel is null))
                    {
                        MainGrid.Children.Remove(FT_PortLabel);
                        FT_PortLabel = null;
                    }
                    return;
                }
                if (FT_LabelLabel is null)
                {
                    FT_LabelLabel = new Label() { Content = "TCP Port:" };
                    MainGrid.Children.Add(FT_LabelLabel);
                    Grid.SetRow(FT_LabelLabel, ROW_FIXED_TCP_PORT);
                }
                if (FT_PortLabel is null)
                {
                    FT_PortLabel = new Label();
                    MainGrid.Children.Add(FT_PortLabel);
                    Grid.SetRow(FT_PortLabel, ROW_FIXED_TCP_PORT);
                    Grid.SetColumn(FT_PortLabel, 1);
                }
                FT_PortLabel.Content = Port.Value.ToString();
            }

            /// <summary>
            /// Same pattern as SetFixedTCPPort, for the UDP port row.
            /// </summary>
            internal void SetFixedUDPPort(int? Port)
            {
                if (!Port.HasValue)
                {
                    if (!(FU_LabelLabel is null))
                    {
                        MainGrid.Children.Remove(FU_LabelLabel);
                        FU_LabelLabel = null;
                    }
                    if (!(FU_PortLabel is null))
                    {
                        MainGrid.Children.Remove(FU_PortLabel);
                        FU_PortLabel = null;
                    }
                    return;
                }
                if (FU_LabelLabel is null)
                {
                    FU_LabelLabel = new Label() { Content = "UDP Port:" };
                    MainGrid.Children.Add(FU_LabelLabel);
                    Grid.SetRow(FU_LabelLabel, ROW_FIXED_UDP_PORT);
                }
                if (FU_PortLabel is null)
                {
                    FU_PortLabel = new Label();
                    MainGrid.Children.Add(FU_PortLabel);
                    Grid.SetRow(FU_PortLabel, ROW_FIXED_UDP_PORT);
                    Grid.SetColumn(FU_PortLabel, 1);
                }
                FU_PortLabel.Content = Port.Value.ToString();
            }

            /// <summary>
            /// A null value removes the client's four labels and both index entries. A non-null
            /// value for a known key reuses that key's row. A new key takes the lowest row number
            /// not in Clients. For example, with rows 0, 1 and 2 in use and row 1 removed, the next
            /// new client gets row 1. ClientsGrid rows are added as needed and never removed.
            /// </summary>
            private void SetClient(string index, string value)
            {
                int row;
                if (ClientIndex.ContainsKey(index))
                {
                    row = ClientIndex[index];
                    if(value is null)
                    {
                        ClientsGrid.Children.Remove(Clients[row].Host);
                        ClientsGrid.Children.Remove(Clients[row].Status);
                        ClientsGrid.Children.Remove(Clients[row].Auth);
                        ClientsGrid.Children.Remove(Clients[row].User);
                        Clients[row].Host = null;
                        Clients[row].Status = null;
                        Clients[row].Auth = null;
                        Clients[row].User = null;
                        Clients.Remove(row);
                        ClientIndex.Remove(index);
                        return;
                    }
                }
                else
                {
                    // Removing a key that was never shown does nothing.
                    if (value is null) return;
                    row = 0;
                    while(true)
                    {
                        if(!Clients.ContainsKey(row))
                        {
                            ClientIndex[index] = row;
                            Client client = new Client();
                            Clients[row] = client;
                            while (ClientsGrid.RowDefinitions.Count() <= row)
                            {
                                ClientsGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
                            }
                            ClientsGrid.Children.Add(client.Host);
                            ClientsGrid.Children.Add(client.Status);
                            ClientsGrid.Children.Add(client.Auth);
                            ClientsGrid.Children.Add(client.User);
                            Grid.SetColumn(client.Status, 1);
                            Grid.SetColumn(client.Auth, 2);
                            Grid.SetColumn(client.User, 3);
                            Grid.SetRow(client.Host, row);
                            Grid.SetRow(client.Status, row);
                            Grid.SetRow(client.Auth, row);
                            Grid.SetRow(client.User, row);
                            break;
                        }
                        row++;
                    }
                }
                // Missing fields are shown as empty and fields after the fourth are ignored. For
                // example, "hostA;up;ok;7" gives host "hostA", status "up", auth "ok" and user id
                // "7".
                string[] parts = value.Split(strsplitter);
                Clients[row].Host.Content = parts.Count() >= 1 ? parts[0] : "";
                Clients[row].Status.Content = parts.Count() >= 2 ? parts[1] : "";
                Clients[row].Auth.Content = parts.Count() >= 3 ? parts[2] : "";
                if (parts.Count() >= 4)
                {
                    string UserName = null, RealName = null;
                    Clients[row].UserId = parts[3];

                    // Finds the first auth entry whose Id, as a string, equals the fourth field.
                    // The names are shown as "7 - name - real name" only when both are non-null;
                    // otherwise only the id is shown.
                    if (Owner._AuthDB != null)
                    {
                        foreach (AuthDBEntry item in Owner._AuthDB)
                        {
                            if (item.Id.ToString() == parts[3])
                            {
                                UserName = item.UserName;
                                RealName = item.RealName;
                                break;
                            }
                        }
                    }
                    if (UserName != null && RealName != null)
                        Clients[row].User.Content = $"{parts[3]} - {UserName} - {RealName}";
                    else
                        Clients[row].User.Content = parts[3];
                } else
                {
                    // Without a fourth field the UserId is cleared, so SetAuth matches no auth id
                    // for this client.
                    Clients[row].UserId = null;
                    Clients[row].User.Content = "";
                }
            }

            /// <summary>
            /// Matching compares strings, so id 7 matches a UserId of "7" but not "07". Clients
            /// with a null UserId are never matched.
            /// </summary>
            internal void SetAuth(UInt32 id, string UserName, string RealName)
            {
                foreach (KeyValuePair<int, Client> pair in Clients)
                {
                    if (pair.Value.UserId == id.ToString())
                    {
                        if (UserName != null && RealName != null)
                            pair.Value.User.Content = $"{pair.Value.UserId} - {UserName} - {RealName}";
                        else
                            pair.Value.User.Content = pair.Value.UserId;
                    }
                }
            }

            private ObservableDictionary<string, string> _ClientsSource;

            /// <summary>
            /// Assigning the same dictionary does nothing. Otherwise the old client rows are
            /// removed and the new entries are added in enumeration order, which fills rows 0, 1, 2
            /// and so on from an empty grid.
            /// </summary>
            public ObservableDictionary<string, string> ClientsSource
            {
                get { return _ClientsSource; }
                internal set
                {
                    if (_ClientsSource == value) return;
                    if (_ClientsSource != null)
                    {
                        _ClientsSource.CollectionChanged -= ClientsSource_CollectionChanged;
                        RemoveAllClients();
                    }
                    _ClientsSource = value;
                    if (_ClientsSource != null)
                    {
                        _ClientsSource.CollectionChanged += ClientsSource_CollectionChanged;
                        foreach (KeyValuePair<string, string> pair in _ClientsSource)
                        {
                            SetClient(pair.Key, pair.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// Takes the first key each time, because SetClient with null removes that key from
            /// ClientIndex and the dictionary cannot be enumerated while it shrinks.
            /// </summary>
            void RemoveAllClients()
            {
                while (ClientIndex.Count() > 0)
                {
                    KeyValuePair<string, int> pair = ClientIndex.First();
                    SetClient(pair.Key, null);
                }
            }

            private TelnetObjectBTF1x.Service _Service;

            /// <summary>
            /// Write-only. Attaching pushes every property once so the rows match the service, and
            /// then listens for changes. Setting null only unhooks the handler and leaves the rows
            /// as they are.
            /// </summary>
            public TelnetObjectBTF1x.Service Service
            {
                set
                {
                    if (_Service == value) return;
                    if (_Service != null)
                    {
                        _Service.PropertyChanged -= Service_PropertyChanged;
                    }
                    _Service = value;
                    if (_Service != null)
                    {
                        _Service.PropertyChanged += Service_PropertyChanged;

                        SetDescription(_Service.Description);
                        SetEnabled(_Service.Enabled);
                        SetStatus(_Service.Status);
                        SetDynamicTCPPort(_Service.DynamicTCPPort);
                        SetFixedTCPPort(_Service.FixedTCPPort);
                        SetFixedUDPPort(_Service.FixedUDPPort);
                        ClientsSource = _Service.Clients;
                    }
                }
            }

            /// <summary>
            /// Each known property name goes to its setter; other names are ignored.
            /// </summary>
            private void Service_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Description": SetDescription(_Service.Description); break;
                    case "Enabled": SetEnabled(_Service.Enabled); break;
                    case "Status": SetStatus(_Service.Status); break;
                    case "DynamicTCPPort": SetDynamicTCPPort(_Service.DynamicTCPPort); break;
                    case "FixedTCPPort": SetFixedTCPPort(_Service.FixedTCPPort); break;
                    case "FixedUDPPort": SetFixedUDPPort(_Service.FixedUDPPort); break;
                    case "Clients": ClientsSource = _Service.Clients; break;
                }
            }

            /// <summary>
            /// Replace is handled like Add because SetClient updates a known key in place. Reset
            /// removes every row without re-reading the source, and Move is ignored.
            /// </summary>
            private void ClientsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        foreach (KeyValuePair<string, string> item in e.NewItems)
                            SetClient(item.Key, item.Value);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (KeyValuePair<string, string> item in e.OldItems)
                            SetClient(item.Key, null);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        RemoveAllClients();
                        break;
                    default: return;
                }
            }

            #region IDisposable Support
            private bool disposedValue = false; // To detect redundant calls

            /// <summary>
            /// ClientsSource is cleared first, which removes the client rows and unhooks that
            /// dictionary, and then Service, which unhooks property changes. After that all
            /// children are cleared and all references dropped. The disposedValue flag makes any
            /// later call do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        ClientsSource = null;
                        Service = null;

                        if (!(MainExpander is null))
                            MainExpander.Content = null;
                        if (!(MainGrid is null))
                            MainGrid.Children.Clear();
                        if (!(H_StackPanel is null))
                            H_StackPanel.Children.Clear();
                        if (!(DT_StackPanel is null))
                            DT_StackPanel.Children.Clear();
                        ClientsExpander.Content = null;
                        ClientsGrid.Children.Clear();
                        MainExpander = null;
                        MainGrid = null;
                        S_LabelLabel = null;
                        H_DescriptionLabel = null;
                        H_StackPanel = null;
                        H_EnableToggleButton = null;
                        S_StatusLabel = null;
                        DT_LabelLabel = null;
                        DT_StackPanel = null;
                        DT_ValueNumerixTextbox = null;
                        FT_LabelLabel = null;
                        FT_PortLabel = null;
                        FU_LabelLabel = null;
                        FU_PortLabel = null;
                        ClientsExpander = null;
                        ClientsGrid = null;
                    }

                    disposedValue = true;
                }
            }

            // This code added to correctly implement the disposable pattern.
            public void Dispose()
            {
                // No finalizer is declared, so this is the only path into Dispose(bool), always
                // with disposing set to true.
                Dispose(true);
            }
            #endregion
        }
    }
}
