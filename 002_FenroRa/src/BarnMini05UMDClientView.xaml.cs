using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FenroRa
{
    /// <summary>
    /// One UMD v3.1 client of a BarnMini05, as BarnMini05UMDClientsView lists them. Controls are
    /// filled from the client and every edit becomes a request to the device; a value shows again
    /// when the device reports it.
    /// </summary>
    public partial class BarnMini05UMDClientView : UserControl
    {
        /// <summary>
        /// Set while the controls follow the client, so their change handlers send nothing.
        /// </summary>
        bool IgnoreChanges = false;
        internal BarnMini05.UMDClient _Item;
        readonly TextBox[] XdataBoxes;
        readonly Dictionary<int, string> Transports = new Dictionary<int, string>();
        readonly Dictionary<int, string> Outputs = new Dictionary<int, string>();
        readonly Dictionary<int, string> Brightness = new Dictionary<int, string>();

        /// <summary>
        /// The controls are filled while _Item is still null, so the fill sends nothing back.
        /// </summary>
        public BarnMini05.UMDClient Item
        {
            set
            {
                if (value == _Item) return;
                if (_Item != null)
                {
                    _Item.PropertyChanged -= _Item_PropertyChanged;
                    _Item.TallyOutput.CollectionChanged -= TallyOutput_CollectionChanged;
                }
                _Item = null;
                if (value == null) return;
                UIGroupBox.Header = "Client " + (value.Id + 1);
                UIRemoteHost.Text = value.Host.ToString();
                UIRemotePort.Value = value.Port;
                UITransport.SelectedItem = Transports.GetEntry((int)value.Transport);
                UIConnectionStatus.Text = value.Status;
                for (uint i = 0; i < 4; i++)
                    TallyOutputChanged(i, value.TallyOutput.ContainsKey(i) ? value.TallyOutput[i] : BarnMini05.TallyClient.eTallyOutput.CLEAR);
                UIDisplay.Value = value.Display;
                UIBrightness.SelectedItem = Brightness.GetEntry((int)value.Brightness);
                UIXdata.IsChecked = value.XData;
                for (int i = 0; i < 6; i++)
                    XdataBoxes[i].Text = value.XdataValue(i);
                _Item = value;
                _Item.PropertyChanged += _Item_PropertyChanged;
                _Item.TallyOutput.CollectionChanged += TallyOutput_CollectionChanged;
            }
        }

        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IgnoreChanges = true;
            int x = Array.IndexOf(BarnMini05.UMDClient.XdataProperties, e.PropertyName);
            if (e.PropertyName == "Host")
            {
                // An address the user typed in another form but meaning the same stays as typed.
                try
                {
                    if (!IPAddress.Parse(UIRemoteHost.Text).Equals(_Item.Host))
                        UIRemoteHost.Text = _Item.Host.ToString();
                }
                catch
                {
                    UIRemoteHost.Text = _Item.Host.ToString();
                }
            }
            else if (e.PropertyName == "Port") UIRemotePort.Value = _Item.Port;
            else if (e.PropertyName == "Transport") UITransport.SelectedItem = Transports.GetEntry((int)_Item.Transport);
            else if (e.PropertyName == "Status") UIConnectionStatus.Text = _Item.Status;
            else if (e.PropertyName == "Display") UIDisplay.Value = _Item.Display;
            else if (e.PropertyName == "Brightness") UIBrightness.SelectedItem = Brightness.GetEntry((int)_Item.Brightness);
            else if (e.PropertyName == "XData") UIXdata.IsChecked = _Item.XData;
            else if (x >= 0) XdataBoxes[x].Text = _Item.XdataValue(x);
            IgnoreChanges = false;
        }

        private void TallyOutput_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add && e.Action != NotifyCollectionChangedAction.Replace) return;
            IgnoreChanges = true;
            foreach (KeyValuePair<uint, BarnMini05.TallyClient.eTallyOutput> item in e.NewItems)
                TallyOutputChanged(item.Key, item.Value);
            IgnoreChanges = false;
        }

        private void TallyOutputChanged(uint Output, BarnMini05.TallyClient.eTallyOutput Value)
        {
            ComboBox[] Boxes = { TallyOutput1GPI, TallyOutput2GPI, TallyOutput3GPI, TallyOutput4GPI };
            if (Output < Boxes.Length)
                Boxes[Output].SelectedItem = Outputs.GetEntry((int)Value);
        }

        public BarnMini05UMDClientView()
        {
            InitializeComponent();
            XdataBoxes = new TextBox[] { LeftDisplayLeftTally, LeftDisplayText, LeftDisplayRightTally, RightDisplayLeftTally, RightDisplayText, RightDisplayRightTally };

            Transports[(int)BarnMini05.UMDClient.eTransport.tcp] = "tcp";
            Transports[(int)BarnMini05.UMDClient.eTransport.udp] = "udp";
            Brightness[(int)BarnMini05.UMDClient.eBrightness.MIN] = "0";
            Brightness[(int)BarnMini05.UMDClient.eBrightness.V1Q] = "1/7";
            Brightness[(int)BarnMini05.UMDClient.eBrightness.V2Q] = "1/2";
            Brightness[(int)BarnMini05.UMDClient.eBrightness.MAX] = "1";
            for (int i = 0; i < 4; i++)
            {
                Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_1 + i] = "GPI." + (i + 1);
                Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_1_INVERSE + i] = "GPI." + (i + 1) + " (inverse)";
            }
            Outputs[(int)BarnMini05.TallyClient.eTallyOutput.CLEAR] = "Clear";
            Outputs[(int)BarnMini05.TallyClient.eTallyOutput.SET] = "Set";

            foreach (ComboBox cb in new ComboBox[] { UITransport, UIBrightness, TallyOutput1GPI, TallyOutput2GPI, TallyOutput3GPI, TallyOutput4GPI })
            {
                cb.ItemsSource = cb == UITransport ? Transports : cb == UIBrightness ? Brightness : Outputs;
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
            }
            // The output index each box requests for.
            TallyOutput1GPI.Tag = 0;
            TallyOutput2GPI.Tag = 1;
            TallyOutput3GPI.Tag = 2;
            TallyOutput4GPI.Tag = 3;
        }

        private void UIRemoteHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text stands for any address; text that does not parse is marked red and
                // sends nothing.
                IPAddress ip = UIRemoteHost.Text == "" ? IPAddress.Any : IPAddress.Parse(UIRemoteHost.Text);
                UIRemoteHostError.BorderBrush = Brushes.Transparent;
                if (_Item != null && !IgnoreChanges) _Item.Host = ip;
            }
            catch
            {
                UIRemoteHostError.BorderBrush = Brushes.Red;
            }
        }

        private void UIRemotePort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Port = (ushort)UIRemotePort.Value;
        }

        private void UITransport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Item != null && !IgnoreChanges)
                _Item.Transport = (BarnMini05.UMDClient.eTransport)((KeyValuePair<int, string>)UITransport.SelectedItem).Key;
        }

        private void TallyOutputXGPI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (_Item != null && !IgnoreChanges)
                _Item.TallyOutput_Request_Value((uint)(int)cb.Tag, (BarnMini05.TallyClient.eTallyOutput)((KeyValuePair<int, string>)cb.SelectedItem).Key);
        }

        private void UIDisplay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Display = (ushort)UIDisplay.Value;
        }

        private void UIBrightness_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Item != null && !IgnoreChanges)
                _Item.Brightness = (BarnMini05.UMDClient.eBrightness)((KeyValuePair<int, string>)UIBrightness.SelectedItem).Key;
        }

        /// <summary>
        /// Click comes from the user only, not from setting IsChecked.
        /// </summary>
        private void UIXdata_Click(object sender, RoutedEventArgs e)
        {
            if (_Item != null && !IgnoreChanges) _Item.XData = UIXdata.IsChecked.Value;
        }

        /// <summary>
        /// The box's Tag is the XData string it edits; a text the client rejects is marked red and
        /// stays in the box.
        /// </summary>
        private void Xdata_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            Border ErrorBorder = (Border)box.Parent;
            if (_Item == null) return;
            ErrorBorder.BorderBrush = Brushes.Transparent;
            if (IgnoreChanges) return;
            try
            {
                _Item.XdataRequest(int.Parse((string)box.Tag), box.Text);
            }
            catch
            {
                ErrorBorder.BorderBrush = Brushes.Red;
            }
        }

        /// <summary>
        /// Opens the colour selector for the XData string in the button's Tag; each change made
        /// there is requested at once.
        /// </summary>
        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            if (_Item == null) return;
            int Index = int.Parse((string)((Button)sender).Tag);
            BarnMini05UMDClientColorSelectorView Selector = new BarnMini05UMDClientColorSelectorView();
            Selector.Tag = Index;
            Selector.Value = _Item.XdataValue(Index);
            Selector.PropertyChanged += Selector_PropertyChanged;
            Popup Popup = new Popup
            {
                Child = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Yellow, Child = Selector },
                PlacementTarget = sender as UIElement,
                IsOpen = true,
                StaysOpen = false,
            };
            Popup.Closed += (s, a) =>
            {
                Selector.PropertyChanged -= Selector_PropertyChanged;
                Popup.Child = null;
            };
        }

        private void Selector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BarnMini05UMDClientColorSelectorView Selector = (BarnMini05UMDClientColorSelectorView)sender;
            if (e.PropertyName == "Value" && _Item != null)
                _Item.XdataRequest((int)Selector.Tag, Selector.Value);
        }
    }
}
