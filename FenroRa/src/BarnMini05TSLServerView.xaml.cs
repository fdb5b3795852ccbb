/*
 * A WPF user control that shows and edits tally routing for a BarnMini05 device. It has four GPO
 * combo boxes that each pick an output tally and eight GPI combo boxes that each pick an input
 * tally, and it also lists the device's TCP and UDP server clients and ports. Assigning Item
 * detaches from the previous device, copies the new device's current tally maps into the combo
 * boxes, then subscribes to its collection and property events so later device changes flow into
 * the controls. User selections flow the other way, through SelectionChanged handlers that call
 * the device's request methods. The shared IgnoreChanges flag keeps device-driven selections from
 * being sent back as requests.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05TSLServerView.xaml
    /// </summary>
    public partial class BarnMini05TSLServerView : UserControl
    {
        /// <summary>
        /// Both lookup tables are created here, and every combo box of a kind is bound to the same
        /// dictionary instance, so the same keys and labels appear everywhere.
        /// </summary>
        public BarnMini05TSLServerView()
        {
            TalliesOutput = new Dictionary<Int32, string>();
            TalliesInput = new Dictionary<Int32, string>();
            InitializeComponent();


            // Key -1 stands for the disabled choice in both tables, so a device value of -1
            // selects "Disabled".
            TalliesOutput[-1] = "Disabled";
            TalliesInput[-1] = "Disabled";

            // Output keys run 1 to 8 with matching labels, for example key 3 shows "Output 3"; the
            // output table has no key 0.
            for (Int32 i = 1; i < 9; i++)
            {
                TalliesOutput[i] = "Output " + i.ToString();
            }

            // Input keys are zero-based but labels are one-based: key 0 shows "GPI.1" and key 3
            // shows "GPI.4".
            for (Int32 i = 0; i < 4; i++)
            {
                TalliesInput[i] = "GPI." + (i + 1).ToString();
            }

            // Each item is a KeyValuePair, so a combo shows the label while its selected value is
            // the integer key, the same number exchanged with the device.
            GPO0Tally.ItemsSource = TalliesOutput;
            GPO0Tally.SelectedValuePath = "Key";
            GPO0Tally.DisplayMemberPath = "Value";
            GPO1Tally.ItemsSource = TalliesOutput;
            GPO1Tally.SelectedValuePath = "Key";
            GPO1Tally.DisplayMemberPath = "Value";
            GPO2Tally.ItemsSource = TalliesOutput;
            GPO2Tally.SelectedValuePath = "Key";
            GPO2Tally.DisplayMemberPath = "Value";
            GPO3Tally.ItemsSource = TalliesOutput;
            GPO3Tally.SelectedValuePath = "Key";
            GPO3Tally.DisplayMemberPath = "Value";
            
            // All eight GPI combo boxes offer the same four inputs plus "Disabled".
            GPITally1.ItemsSource = TalliesInput;
            GPITally1.SelectedValuePath = "Key";
            GPITally1.DisplayMemberPath = "Value";
            GPITally2.ItemsSource = TalliesInput;
            GPITally2.SelectedValuePath = "Key";
            GPITally2.DisplayMemberPath = "Value";
            GPITally3.ItemsSource = TalliesInput;
            GPITally3.SelectedValuePath = "Key";
            GPITally3.DisplayMemberPath = "Value";
            GPITally4.ItemsSource = TalliesInput;
            GPITally4.SelectedValuePath = "Key";
            GPITally4.DisplayMemberPath = "Value";
            GPITally5.ItemsSource = TalliesInput;
            GPITally5.SelectedValuePath = "Key";
            GPITally5.DisplayMemberPath = "Value";
            GPITally6.ItemsSource = TalliesInput;
            GPITally6.SelectedValuePath = "Key";
            GPITally6.DisplayMemberPath = "Value";
            GPITally7.ItemsSource = TalliesInput;
            GPITally7.SelectedValuePath = "Key";
            GPITally7.DisplayMemberPath = "Value";
            GPITally8.ItemsSource = TalliesInput;
            GPITally8.SelectedValuePath = "Key";
            GPITally8.DisplayMemberPath = "Value";
        }

        /// <summary>
        /// The device currently attached to the view, or null when none is attached.
        /// </summary>
        internal BarnMini05 __Item;

        /// <summary>
        /// True only while a device update is setting SelectedItem, so that the SelectionChanged
        /// handlers it triggers don't issue requests.
        /// </summary>
        private bool IgnoreChanges = false;

        /// <summary>
        /// Write-only property that attaches the view to a device; assigning null just detaches it.
        /// </summary>
        public BarnMini05 Item
        {
            set
            {
                // Reassigning the same instance returns early, which also avoids subscribing the
                // handlers twice.
                if (value == __Item)
                    return;

                if( __Item != null)
                {
                    __Item.GPO_TSL_Server_Tally.CollectionChanged -= GPO_TSL_Server_Tally_CollectionChanged;
                    __Item.TSL_Tally_Inputs.CollectionChanged -= TSL_Tally_Inputs_CollectionChanged;
                    __Item.PropertyChanged -= __Item_PropertyChanged;
                }

                // The field stays null while the combos are filled from the new device, so every
                // SelectionChanged handler skips its request during that fill.
                __Item = null;

                if (value == null)
                    return;

                // Only GPO keys 0 to 3 are read; a key the device lacks leaves that combo at its
                // previous selection.
                for (UInt32 i = 0; i < 4; i++)
                {
                    if (value.GPO_TSL_Server_Tally.ContainsKey(i))
                    {
                        GPO_TSL_Server_Tally_Changed(i, value.GPO_TSL_Server_Tally[i]);
                    }
                }

                // Input keys 0 to 7 map onto the eight GPI combo boxes; missing keys are skipped
                // the same way.
                for (UInt32 i = 0; i < 8; i++)
                {
                    if (value.TSL_Tally_Inputs.ContainsKey(i))
                    {
                        TSL_Tally_Inputs_Changed(i, value.TSL_Tally_Inputs[i]);
                    }
                }

            	// Handlers are attached only after the initial fill, so that fill is driven solely
            	// by the loops above.
            	__Item = value;

                __Item.GPO_TSL_Server_Tally.CollectionChanged += GPO_TSL_Server_Tally_CollectionChanged;
                __Item.TSL_Tally_Inputs.CollectionChanged += TSL_Tally_Inputs_CollectionChanged;
                __Item.PropertyChanged += __Item_PropertyChanged;

                // The client lists and port fields are loaded last, from the new device's current
                // values.
                UpdateTCPServerClientsList(value.Tally_Server_TCP_Clients);
                UpdateUDPServerClientsList(value.Tally_Server_UDP_Clients);

                controlTCPServerPort.Text = value.Tally_Server_TCP_port.ToString();
                controlUDPServerPort.Text = value.Tally_Server_UDP_port.ToString();
            }
        }

        /// <summary>
        /// Only Add and Replace are handled; Remove and Reset leave the combo boxes as they are.
        /// Each new pair carries the input index as key and the tally number as value.
        /// </summary>
        private void TSL_Tally_Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch( e.Action )
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<UInt32, Int32> item in e.NewItems)
                        TSL_Tally_Inputs_Changed(item.Key, item.Value);
                    break;
            }
        }

        /// <summary>
        /// Property names are matched as strings; any other property name is ignored.
        /// </summary>
        private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "Tally_Server_TCP_Clients":
                    UpdateTCPServerClientsList(__Item.Tally_Server_TCP_Clients);
                    break;
                case "Tally_Server_UDP_Clients":
                    UpdateUDPServerClientsList(__Item.Tally_Server_UDP_Clients);
                    break;
                case "Tally_Server_TCP_port":
                    controlTCPServerPort.Text = __Item.Tally_Server_TCP_port.ToString();
                    break;
                case "Tally_Server_UDP_port":
                    controlUDPServerPort.Text = __Item.Tally_Server_UDP_port.ToString();
                    break;
            }
        }

        /// <summary>
        /// Tally number to label tables shared by the combo boxes; filled once in the constructor.
        /// </summary>
        private Dictionary<Int32, String> TalliesOutput;
        private Dictionary<Int32, String> TalliesInput;


        /// <summary>
        /// Same pattern as the input handler: Add and Replace pairs of GPO index and tally number
        /// are pushed into the matching combo box.
        /// </summary>
        private void GPO_TSL_Server_Tally_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<UInt32, Int32> item in e.NewItems)
                        GPO_TSL_Server_Tally_Changed(item.Key, item.Value);
                    break;
            }
        }

        /// <summary>
        /// Key 0 to 3 selects GPO0Tally to GPO3Tally; any other key matches no case and changes
        /// nothing. The finally block clears IgnoreChanges even when the assignment throws.
        /// </summary>
        private void GPO_TSL_Server_Tally_Changed(UInt32 key, Int32 Value)
        {
            IgnoreChanges = true;
            try
            {
                switch(key)
                {
                    case 0:
                        // The selected item comes from the same TalliesOutput table the combo is
                        // bound to, looked up by the tally number with GetEntry.
                        this.GPO0Tally.SelectedItem = this.TalliesOutput.GetEntry(Value);
                        break;
                    case 1:
                        this.GPO1Tally.SelectedItem = this.TalliesOutput.GetEntry(Value);
                        break;
                    case 2:
                        this.GPO2Tally.SelectedItem = this.TalliesOutput.GetEntry(Value);
                        break;
                    case 3:
                        this.GPO3Tally.SelectedItem = this.TalliesOutput.GetEntry(Value);
                        break;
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
        /// Key 0 to 7 selects GPITally1 to GPITally8, so the combo names are one above the key; for
        /// example key 2 with value 0 makes GPITally3 show "GPI.1".
        /// </summary>
        private void TSL_Tally_Inputs_Changed(UInt32 key, Int32 Value)
        {
            IgnoreChanges = true;
            try
            {
                switch(key)
                {
                    case 0:
                        this.GPITally1.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 1:
                        this.GPITally2.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 2:
                        this.GPITally3.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 3:
                        this.GPITally4.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 4:
                        this.GPITally5.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 5:
                        this.GPITally6.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 6:
                        this.GPITally7.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
                    case 7:
                        this.GPITally8.SelectedItem = this.TalliesInput.GetEntry(Value);
                        break;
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
        /// Only the value blocks are kept, one per client row; the label blocks are left in the
        /// grid and never touched again.
        /// </summary>
        private List<TextBlock> TCPClientListEntries = new List<TextBlock>();
        private List<TextBlock> UDPClientListEntries = new List<TextBlock>();

        /// <summary>
        /// Grows the TCP grid until there is a value block per client, then rewrites all values.
        /// Rows are added but never removed, so the grid keeps its largest size.
        /// </summary>
        private void UpdateTCPServerClientsList(Dictionary<Int32, System.Net.IPEndPoint> Clients)
        {
            while (this.TCPClientListEntries.Count < Clients.Count)
            {
                RowDefinition rd = new RowDefinition();

                rd.Height = GridLength.Auto;

                this.controlTCPServerClientsGrid.RowDefinitions.Add(rd);

                TextBlock tb = new TextBlock();

                // With no entries yet, the first pass labels "Remote Host 1:" and places both
                // blocks in row 1, the second pass uses "Remote Host 2:" and row 2.
                tb.Text = "Remote Host " + (TCPClientListEntries.Count + 1).ToString() + ":";
                
                this.controlTCPServerClientsGrid.Children.Add(tb);

                Grid.SetRow(tb, TCPClientListEntries.Count + 1);

                tb = new TextBlock();
                
                this.controlTCPServerClientsGrid.Children.Add(tb);

                Grid.SetRow(tb, TCPClientListEntries.Count + 1);

                Grid.SetColumn(tb, 1);

                // The block is added only after both SetRow calls, so both blocks of a pass get
                // the same Count-based row index.
                TCPClientListEntries.Add(tb);
            }

            // Every value is blanked before refilling, so stale rows show empty; for example,
            // going from three clients to one leaves rows 2 and 3 with a label and no address.
            int pos = 0;

            foreach (TextBlock entry in TCPClientListEntries)
                entry.Text = "";

            foreach (KeyValuePair<Int32, System.Net.IPEndPoint> val in Clients)
            {
                TCPClientListEntries[pos].Text = "[" + val.Value.Address.ToString() + "]:" + val.Value.Port.ToString();
                pos++;
            }            
        }

        /// <summary>
        /// Same steps as the TCP version, using the UDP grid and its own entry list.
        /// </summary>
        private void UpdateUDPServerClientsList(Dictionary<Int32, System.Net.IPEndPoint> Clients)
        {
            while (this.UDPClientListEntries.Count < Clients.Count)
            {
                RowDefinition rd = new RowDefinition();

                rd.Height = GridLength.Auto;

                this.controlUDPServerClientsGrid.RowDefinitions.Add(rd);

                TextBlock tb = new TextBlock();

                tb.Text = "Remote Host " + (UDPClientListEntries.Count + 1).ToString() + ":";

                this.controlUDPServerClientsGrid.Children.Add(tb);

                Grid.SetRow(tb, UDPClientListEntries.Count + 1);

                tb = new TextBlock();

                this.controlUDPServerClientsGrid.Children.Add(tb);

                Grid.SetRow(tb, UDPClientListEntries.Count + 1);

                Grid.SetColumn(tb, 1);

                UDPClientListEntries.Add(tb);
            }

            int pos = 0;

            foreach (TextBlock entry in UDPClientListEntries)
                entry.Text = "";

            foreach (KeyValuePair<Int32, System.Net.IPEndPoint> val in Clients)
            {
                UDPClientListEntries[pos].Text = "[" + val.Value.Address.ToString() + "]:" + val.Value.Port.ToString();
                pos++;
            }
        }

        /// <summary>
        /// Sends a request only when a device is attached and the change came from the user.
        /// SelectedItem is cast to KeyValuePair because the items come from the bound dictionary,
        /// and its key is the tally number passed with GPO index 0.
        /// </summary>
        private void GPO0Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( __Item != null && !IgnoreChanges )
            {
                __Item.GPO_TSL_Server_Request_Tally(0, ((KeyValuePair<int, String>)this.GPO0Tally.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Same as the GPO0 handler, sending GPO index 1.
        /// </summary>
        private void GPO1Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_TSL_Server_Request_Tally(1, ((KeyValuePair<int, String>)this.GPO1Tally.SelectedItem).Key);
            }
        }

        private void GPO2Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_TSL_Server_Request_Tally(2, ((KeyValuePair<int, String>)this.GPO2Tally.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Same as the GPO0 handler, sending GPO index 3.
        /// </summary>
        private void GPO3Tally_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.GPO_TSL_Server_Request_Tally(3, ((KeyValuePair<int, String>)this.GPO3Tally.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Input handlers pass a zero-based index, so GPITally1 sends index 0, and the key sent is
        /// the input table key, where 0 means "GPI.1".
        /// </summary>
        private void GPITally1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(0, ((KeyValuePair<int, String>)this.GPITally1.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Same as GPITally1, sending input index 1.
        /// </summary>
        private void GPITally2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(1, ((KeyValuePair<int, String>)this.GPITally2.SelectedItem).Key);
            }
        }

        private void GPITally3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(2, ((KeyValuePair<int, String>)this.GPITally3.SelectedItem).Key);
            }
        }

        private void GPITally4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(3, ((KeyValuePair<int, String>)this.GPITally4.SelectedItem).Key);
            }
        }

        private void GPITally5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(4, ((KeyValuePair<int, String>)this.GPITally5.SelectedItem).Key);
            }
        }

        private void GPITally6_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(5, ((KeyValuePair<int, String>)this.GPITally6.SelectedItem).Key);
            }
        }

        private void GPITally7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(6, ((KeyValuePair<int, String>)this.GPITally7.SelectedItem).Key);
            }
        }

        /// <summary>
        /// The last input combo, GPITally8, sends index 7, which is the highest key the Item setter
        /// reads.
        /// </summary>
        private void GPITally8_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null && !IgnoreChanges)
            {
                __Item.TSL_Tally_Request_Input(7, ((KeyValuePair<int, String>)this.GPITally8.SelectedItem).Key);
            }
        }
    }
}
