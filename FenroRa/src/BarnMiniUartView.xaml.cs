using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05UARTView.xaml
    /// </summary>
    public partial class BarnMini05UARTView
    {
        internal BarnMini05 __Item;
        private bool IgnoreChanges = false;

        public BarnMini05 Item
        {
            set
            {
                // Reassigning the same item does nothing. Assigning null detaches the old item and
                // leaves the controls showing its last values.
                if (value==__Item)
                    return;

                //Update callbacks
                if (__Item!=null)
                    __Item.PropertyChanged -= Item_PropertyChanged;
                // Cleared before the controls are filled, so the change handlers fired by those
                // assignments find no item and write nothing back to either the old or the new
                // one.
                __Item = null;

                if (value != null)
                {
                    //Associate object
                    controlBaudRate.Value = value.UARTBaudRate;
                    controlParity.SelectedItem = Parities.GetEntry(value.UARTParity);
                    controlStopBits.Value = (int)value.UARTStopBits;
                    controlOperationMode.SelectedItem = Modes.GetEntry(value.UARTRS);
                    controlClientHost.Text = value.UARTClientHost.ToString();
                    controlClientPort.Value = value.UARTClientPort;
                    controlClientStatus.Text = value.UARTClientStatus;
                    controlServerPort.Text = value.UARTServerPort.ToString();
                    UpdateUARTServerClientsList(value.UARTServerClients);

                    // Listen for changes
                    __Item = value;
                    __Item.PropertyChanged += Item_PropertyChanged;
                }
            }
        }

        void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is BarnMini05) || __Item==null)
                return;

            // Baud rate, stop bits and client port are set without IgnoreChanges, so their change
            // handlers write the same value back to the item.
            if(e.PropertyName=="UARTBaudRate")
            {
                controlBaudRate.Value = __Item.UARTBaudRate;
                return;
            }
            else if(e.PropertyName=="UARTParity")
            {
                IgnoreChanges = true;
                controlParity.SelectedItem = Parities.GetEntry(__Item.UARTParity);
                IgnoreChanges = false;
                return;
            }
            else if(e.PropertyName=="UARTStopBits")
            {
                controlStopBits.Value = (int)(__Item.UARTStopBits);
                return;
            }
            else if(e.PropertyName=="UARTRS")
            {
                IgnoreChanges = true;
                controlOperationMode.SelectedItem = Modes.GetEntry(__Item.UARTRS);
                IgnoreChanges = false;
                return;
            }
            else if(e.PropertyName=="UARTClientHost")
            {
                // The text is replaced only when it no longer parses to the item's address, so an
                // equal address typed in another form stays as typed. If the text does not parse,
                // Parse throws before the text is replaced, and the box keeps its invalid text.
                IPAddress address;
                try
                {
                    address = IPAddress.Parse(controlClientHost.Text);
                    if (address.Equals(__Item.UARTClientHost))
                        return;
                    controlClientHost.Text = __Item.UARTClientHost.ToString();
                }
                catch {}
                return;
            }
            else if(e.PropertyName=="UARTClientPort")
            {
                controlClientPort.Value = __Item.UARTClientPort;
                return;
            }
            else if(e.PropertyName=="UARTClientStatus")
            {
                controlClientStatus.Text = __Item.UARTClientStatus;
                return;
            }
            else if(e.PropertyName=="UARTServerPort")
            {
                controlServerPort.Text = __Item.UARTServerPort.ToString();
                return;
            }
            else if(e.PropertyName=="UARTServerClients")
            {
                UpdateUARTServerClientsList(__Item.UARTServerClients);
                return;
            }
        }

        private List<ClientListEntry_t> ClientListEntries = new List<ClientListEntry_t>();

        /// <summary>
        /// Both fields are references, so ClientListEntries[i].Host.Text changes the shared
        /// TextBlock even though indexing the list copies the struct.
        /// </summary>
        private struct ClientListEntry_t
        {
            public TextBlock Label;
            public TextBlock Host;
        }

        /// <summary>
        /// Keeps one label and host pair per client, then fills the hosts in the dictionary's
        /// enumeration order; the keys are never shown. Row 0 is left to the layout and entry n
        /// sits in row n+1, so three clients give rows 1 to 3, labelled "Remote Host 1:" to "Remote
        /// Host 3:". An empty dictionary removes every entry row.
        /// </summary>
        private void UpdateUARTServerClientsList(Dictionary<int, IPEndPoint> Clients)
        {
            while (ClientListEntries.Count < Clients.Count)
            {
                var listEntry = new ClientListEntry_t();

                RowDefinition newRow = new RowDefinition();
                newRow.Height = GridLength.Auto;
                this.controlUARTServerClientsGrid.RowDefinitions.Add(newRow);

                listEntry.Label = new TextBlock();
                // Count is read before the entry is added, so Count + 1 is this entry's 1-based
                // number and also its grid row.
                listEntry.Label.Text = "Remote Host " + (ClientListEntries.Count + 1).ToString() + ":";
                this.controlUARTServerClientsGrid.Children.Add(listEntry.Label);
                Grid.SetRow(listEntry.Label, ClientListEntries.Count + 1);

                listEntry.Host = new TextBlock();
                this.controlUARTServerClientsGrid.Children.Add(listEntry.Host);
                Grid.SetRow(listEntry.Host, ClientListEntries.Count + 1);
                Grid.SetColumn(listEntry.Host, 1);

                ClientListEntries.Add(listEntry);
            }
            while (ClientListEntries.Count > Clients.Count)
            {
                var listEntry = ClientListEntries[ClientListEntries.Count - 1];
                this.controlUARTServerClientsGrid.Children.Remove(listEntry.Label);
                this.controlUARTServerClientsGrid.Children.Remove(listEntry.Host);
                ClientListEntries.RemoveAt(ClientListEntries.Count - 1);
                // Drops the grid's last row definition, which matches this entry only while the
                // entry rows are the last rows of the grid.
                this.controlUARTServerClientsGrid.RowDefinitions.RemoveAt(this.controlUARTServerClientsGrid.RowDefinitions.Count - 1);
            }
                
            int i = 0;
            foreach (var item in Clients)
            {
                ClientListEntries[i].Host.Text = "[" + item.Value.Address.ToString() + "]:" + item.Value.Port.ToString();
                i++;
            }
        }

        private Dictionary<BarnMini05.eRS, string> Modes = new Dictionary<BarnMini05.eRS, string>();
        private Dictionary<BarnMini05.eParity, string> Parities = new Dictionary<BarnMini05.eParity, string>();

        public BarnMini05UARTView()
        {
            InitializeComponent();

            // Stop bits are converted to and from eStopBits by plain numeric cast. The client port
            // range keeps the value inside the ushort cast in ControlClientPort_ValueChanged.
            controlStopBits.Minimum = 1;
            controlStopBits.Maximum = 2;
            controlClientPort.Minimum = 1;
            controlClientPort.Maximum = 65534;
            controlBaudRate.Minimum = 1;
            controlBaudRate.Maximum = 500000;

            Modes.Add(BarnMini05.eRS.RS422,  "RS 422");
            Modes.Add(BarnMini05.eRS.RS485, "RS 485");
            Modes.Add(BarnMini05.eRS.RS485_NOECHO, "RS 485, no echo");
            Modes.Add(BarnMini05.eRS.DMX512, "DMX-512");
            // The source is a dictionary, so each item is a KeyValuePair; the selection handlers
            // unbox SelectedItem to that type.
            controlOperationMode.ItemsSource = Modes;
            controlOperationMode.SelectedValuePath = "Key";
            controlOperationMode.DisplayMemberPath = "Value";

            Parities.Add(BarnMini05.eParity.Even, "Even");
            Parities.Add(BarnMini05.eParity.Odd, "Odd");
            Parities.Add(BarnMini05.eParity.None, "None");
            controlParity.ItemsSource = Parities;
            controlParity.SelectedValuePath = "Key";
            controlParity.DisplayMemberPath = "Value";
        }

        private void controlBaudRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(__Item!=null)
                __Item.UARTBaudRate = controlBaudRate.Value;
        }

        private void controlParity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item!=null && !IgnoreChanges)
                __Item.UARTParity = ((KeyValuePair<BarnMini05.eParity, string>)controlParity.SelectedItem).Key;
        }

        private void controlStopBits_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (__Item!=null && !IgnoreChanges)
                __Item.UARTStopBits = (BarnMini05.eStopBits)controlStopBits.Value;
        }

        private void controlOperationMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(__Item!=null && !IgnoreChanges)
                __Item.UARTRS = ((KeyValuePair<BarnMini05.eRS, string>)controlOperationMode.SelectedItem).Key;
        }

        /// <summary>
        /// Runs even while no item is attached, so the border always shows whether the text parses.
        /// An address that does not parse is never written to the item.
        /// </summary>
        private void controlClientHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                IPAddress newVal = IPAddress.Any;
                newVal = IPAddress.Parse(controlClientHost.Text);
                controlClientHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
                if (__Item != null)
                    __Item.UARTClientHost = newVal;
            }
            catch
            {
                controlClientHost.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        private void ControlClientPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(__Item!=null)
                __Item.UARTClientPort = (ushort)controlClientPort.Value;
        }
    }
}
