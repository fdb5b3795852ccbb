/*
 * Lets a user view and change how four GPO inputs of a BarnMini05 map to UMD server displays and
 * tallies, and lists the TCP and UDP client endpoints and ports the object reports for its UMD
 * server. Setting Item copies the object's current mappings into eight combo boxes. It then
 * subscribes to the object's two mapping collections and its PropertyChanged event so that later
 * changes update the view. When the user picks an entry in a combo box, the choice goes back to
 * the object as a GPO_UMD_Server_Request_Display or GPO_UMD_Server_Request_Tally call. The
 * IgnoreChanges flag keeps selections made by code from being sent back the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Helpers;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05UMDServerView.xaml
    /// </summary>
    public partial class BarnMini05UMDServerView : UserControl
    {
        /// <summary>
        /// Holds the value TextBlocks of the TCP client grid, one per row created so far. Entry n
        /// sits in grid row n+1, and entries are reused rather than removed.
        /// </summary>
        List<TextBlock> TCPClientListEntries = new List<TextBlock>();
        List<TextBlock> UDPClientListEntries = new List<TextBlock>();
        /// <summary>
        /// The object being shown. It is null while no object is set and also while the setter is
        /// filling the combo boxes.
        /// </summary>
        private BarnMini05 __Item;

        public BarnMini05 Item
        {
            set
            {
                // Assigning the same object again does nothing, so its handlers are never
                // subscribed twice.
                if (value != __Item)
                {
                    // Unhooks the previous object's events so that it no longer drives this view.
                    if (__Item != null)
                    {
                        __Item.GPO_UMD_Server_Display.CollectionChanged -= GPO_UMD_Server_Display_CollectionChanged;
                        __Item.GPO_UMD_Server_Tally.CollectionChanged -= GPO_UMD_Server_Tally_CollectionChanged;
                        __Item.PropertyChanged -= __Item_PropertyChanged;
                    }

                    __Item = null;
                    if (value != null)
                    {
                        // Only GPO keys 0 to 3 are read, one for each pair of combo boxes, and a
                        // missing key leaves that box's selection as it was. __Item is still null
                        // at this point, so the SelectionChanged events raised by these updates
                        // send no requests back to the object.
                        for (uint i = 0; i < 4; i++)
                        {
                            if (value.GPO_UMD_Server_Display.ContainsKey(i))
                            {
                                GPO_UMD_Server_Display_Changed(i, value.GPO_UMD_Server_Display[i]);
                            }
                            if (value.GPO_UMD_Server_Tally.ContainsKey(i))
                            {
                                GPO_UMD_Server_Tally_Changed(i, value.GPO_UMD_Server_Tally[i]);
                            }
                        }

                        __Item = value;

                        __Item.GPO_UMD_Server_Display.CollectionChanged += GPO_UMD_Server_Display_CollectionChanged;
                        __Item.GPO_UMD_Server_Tally.CollectionChanged += GPO_UMD_Server_Tally_CollectionChanged;
                        __Item.PropertyChanged += __Item_PropertyChanged;

                        UpdateTCPServerClientsList(value.UMD_Server_TCP_Clients);
                        UpdateUDPServerClientsList(value.UMD_Server_UDP_Clients);
                        controlTCPServerPort.Text = value.UMD_Server_TCP_port.ToString();
                        controlUDPServerPort.Text = value.UMD_Server_UDP_port.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Routes each change by property name and ignores all other names. The strings must match
        /// exactly the names the object raises.
        /// </summary>
        private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UMD_Server_TCP_Clients")
                UpdateTCPServerClientsList(__Item.UMD_Server_TCP_Clients);
            else if (e.PropertyName == "UMD_Server_UDP_Clients")
                UpdateUDPServerClientsList(__Item.UMD_Server_UDP_Clients);
            else if (e.PropertyName == "UMD_Server_TCP_port")
                controlTCPServerPort.Text = __Item.UMD_Server_TCP_port.ToString();
            else if (e.PropertyName == "UMD_Server_UDP_port")
                controlUDPServerPort.Text = __Item.UMD_Server_UDP_port.ToString();
        }

        /// <summary>
        /// Handles only Add and Replace, updating the tally box of each new key/value pair's GPO;
        /// Remove and Reset leave the boxes showing their last value. Every item in NewItems is
        /// cast to KeyValuePair&lt;uint, int&gt;.
        /// </summary>
        private void GPO_UMD_Server_Tally_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, int> kv in e.NewItems)
                    {
                        GPO_UMD_Server_Tally_Changed(kv.Key, kv.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles Add and Replace in the same way as the tally handler, updating the display boxes
        /// instead.
        /// </summary>
        private void GPO_UMD_Server_Display_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, int> kv in e.NewItems)
                    {
                        GPO_UMD_Server_Display_Changed(kv.Key, kv.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects the tally entry for one GPO, and keys above 3 select nothing. IgnoreChanges is
        /// raised around the assignment so that the resulting SelectionChanged event does not call
        /// GPO_UMD_Server_Request_Tally. The finally block clears the flag even if the lookup
        /// throws.
        /// </summary>
        private void GPO_UMD_Server_Tally_Changed(uint key, int Value)
        {
            IgnoreChanges = true;
            try
            {
                switch (key)
                {
                    case 0: GPO0Tally.SelectedItem = Tallies.GetEntry(Value); break;
                    case 1: GPO1Tally.SelectedItem = Tallies.GetEntry(Value); break;
                    case 2: GPO2Tally.SelectedItem = Tallies.GetEntry(Value); break;
                    case 3: GPO3Tally.SelectedItem = Tallies.GetEntry(Value); break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Display counterpart of GPO_UMD_Server_Tally_Changed, choosing the entry from Displays.
        /// </summary>
        private void GPO_UMD_Server_Display_Changed(uint key, int Value)
        {
            IgnoreChanges = true;
            try
            {
                switch (key)
                {
                    case 0: GPO0Display.SelectedItem = Displays.GetEntry(Value); break;
                    case 1: GPO1Display.SelectedItem = Displays.GetEntry(Value); break;
                    case 2: GPO2Display.SelectedItem = Displays.GetEntry(Value); break;
                    case 3: GPO3Display.SelectedItem = Displays.GetEntry(Value); break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                IgnoreChanges = false;
            }
        }
        /// <summary>
        /// Grows the grid until there is one value TextBlock per client, then fills the entries in
        /// the dictionary's enumeration order. The dictionary's int keys are never shown.
        /// </summary>
        private void UpdateTCPServerClientsList(Dictionary<int, IPEndPoint> Clients)
        {
            // create entries if we need them
            while (TCPClientListEntries.Count < Clients.Count)
            {
                // Each new row gets a label in column 0 and a value TextBlock in column 1, both
                // placed at Count+1 so that grid row 0 is left alone. For example, with no entries
                // and two clients, the loop creates "Remote Host 1:" in row 1 and "Remote Host 2:"
                // in row 2.
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                controlTCPServerClientsGrid.RowDefinitions.Add(row);

                TextBlock title = new TextBlock();
                title.Text = "Remote Host " + (TCPClientListEntries.Count + 1).ToString() + ":";
                controlTCPServerClientsGrid.Children.Add(title);
                Grid.SetRow(title, TCPClientListEntries.Count + 1);

                title = new TextBlock();
                controlTCPServerClientsGrid.Children.Add(title);
                Grid.SetRow(title, TCPClientListEntries.Count + 1);
                Grid.SetColumn(title, 1);
                TCPClientListEntries.Add(title);
            }

            // update all entries
            int i = 0;
            // If there are fewer clients than existing rows, the extra rows are cleared.
            foreach (var client in Clients)
            {
                // An endpoint with address A and port 9000 is shown as [A]:9000.
                TCPClientListEntries[i].Text = "[" + client.Value.Address.ToString() + "]:" + client.Value.Port.ToString();
                i++;
            }
            // Rows beyond the client count stay in the grid with their labels but blank values.
            for (; i < TCPClientListEntries.Count; i++)
                TCPClientListEntries[i].Text = "";
        }

        /// <summary>
        /// Works the same as UpdateTCPServerClientsList, using controlUDPServerClientsGrid and
        /// UDPClientListEntries.
        /// </summary>
        private void UpdateUDPServerClientsList(Dictionary<int, IPEndPoint> Clients)
        {
            // create entries if we need them
            while (UDPClientListEntries.Count < Clients.Count)
            {
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                controlUDPServerClientsGrid.RowDefinitions.Add(row);

                TextBlock title = new TextBlock();
                title.Text = "Remote Host " + (UDPClientListEntries.Count + 1).ToString() + ":";
                controlUDPServerClientsGrid.Children.Add(title);
                Grid.SetRow(title, UDPClientListEntries.Count + 1);

                title = new TextBlock();
                controlUDPServerClientsGrid.Children.Add(title);
                Grid.SetRow(title, UDPClientListEntries.Count + 1);
                Grid.SetColumn(title, 1);
                UDPClientListEntries.Add(title);
            }

            // update all entries
            int i = 0;
            foreach (var client in Clients)
            {
                UDPClientListEntries[i].Text = "[" + client.Value.Address.ToString() + "]:" + client.Value.Port.ToString();
                i++;
            }
            for (; i < UDPClientListEntries.Count; i++)
                UDPClientListEntries[i].Text = "";
        }

        /// <summary>
        /// True only while code is setting a combo box selection. The SelectionChanged handlers
        /// check it to tell those changes apart from user picks.
        /// </summary>
        private bool IgnoreChanges = false;
        /// <summary>
        /// The key is the number sent to the object and the value is the text shown. All four boxes
        /// of each kind share the same dictionary as their ItemsSource.
        /// </summary>
        private Dictionary<int, string> Displays;
        private Dictionary<int, string> Tallies;

        public BarnMini05UMDServerView()
        {
            Displays = new Dictionary<int, string>();
            Tallies = new Dictionary<int, string>();
            InitializeComponent();

            // Displays ends up with 128 entries: -1 for Disabled, then 0 to 126.
            Displays[-1] = "Disabled";
            for (int i = 0; i < 127; i++)
                Displays[i] = "Display " + i.ToString();

            GPO0Display.ItemsSource = Displays;
            GPO0Display.SelectedValuePath = "Key";
            GPO0Display.DisplayMemberPath = "Value";
            GPO1Display.ItemsSource = Displays;
            GPO1Display.SelectedValuePath = "Key";
            GPO1Display.DisplayMemberPath = "Value";
            GPO2Display.ItemsSource = Displays;
            GPO2Display.SelectedValuePath = "Key";
            GPO2Display.DisplayMemberPath = "Value";
            GPO3Display.ItemsSource = Displays;
            GPO3Display.SelectedValuePath = "Key";
            GPO3Display.DisplayMemberPath = "Value";

            // Tallies holds only keys 1 to 4 and has no Disabled entry, so a tally value outside 1
            // to 4 has no matching key here.
            for (int i = 1; i < 5; i++)
                Tallies[i] = "Tally " + i.ToString();

            GPO0Tally.ItemsSource = Tallies;
            GPO0Tally.SelectedValuePath = "Key";
            GPO0Tally.DisplayMemberPath = "Value";
            GPO1Tally.ItemsSource = Tallies;
            GPO1Tally.SelectedValuePath = "Key";
            GPO1Tally.DisplayMemberPath = "Value";
            GPO2Tally.ItemsSource = Tallies;
            GPO2Tally.SelectedValuePath = "Key";
            GPO2Tally.DisplayMemberPath = "Value";
            GPO3Tally.ItemsSource = Tallies;
            GPO3Tally.SelectedValuePath = "Key";
            GPO3Tally.DisplayMemberPath = "Value";
        }

        /// <summary>
        /// Sends the picked key for GPO 0: choosing "Display 5" sends 5 and "Disabled" sends -1.
        /// Nothing is sent when no object is set or while code is setting the selection.
        /// </summary>
        private void GPO0Display_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Display(0, ((KeyValuePair<int, string>)GPO0Display.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Works the same as the GPO 0 handler, for GPO 1.
        /// </summary>
        private void GPO1Display_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Display(1, ((KeyValuePair<int, string>)GPO1Display.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Works the same as the GPO 0 handler, for GPO 2.
        /// </summary>
        private void GPO2Display_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Display(2, ((KeyValuePair<int, string>)GPO2Display.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Works the same as the GPO 0 handler, for GPO 3.
        /// </summary>
        private void GPO3Display_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Display(3, ((KeyValuePair<int, string>)GPO3Display.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Tally counterpart of the display handlers: choosing "Tally 2" sends 2 for GPO 0.
        /// </summary>
        private void GPO0Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Tally(0, ((KeyValuePair<int, string>)GPO0Tally.SelectedItem).Key);
            }
        }

        private void GPO1Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Tally(1, ((KeyValuePair<int, string>)GPO1Tally.SelectedItem).Key);
            }
        }

        private void GPO2Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Tally(2, ((KeyValuePair<int, string>)GPO2Tally.SelectedItem).Key);
            }
        }

        /// <summary>
        /// The last of the four tally handlers, for GPO 3, with the same guards as the others.
        /// </summary>
        private void GPO3Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_UMD_Server_Request_Tally(3, ((KeyValuePair<int, string>)GPO3Tally.SelectedItem).Key);
            }
        }
    }
}
