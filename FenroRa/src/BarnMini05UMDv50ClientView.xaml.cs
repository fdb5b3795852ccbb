/*
 * Binds one BarnMini05.UMDv50Client to editor controls in both directions. The Item setter copies
 * each shown property into its control and subscribes to the client's PropertyChanged, which then
 * copies later model changes into the matching control. The control change handlers write user
 * edits back to the client only when a client is attached and IgnoreChanges is false, so values
 * pushed from the model are not echoed back. The two combo boxes list dictionary entries keyed by
 * enum value. The three tally texts can also be set through a popup selector whose Tag decides
 * whether LH, TXT or RH is written.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace FenroRa
{
    /// <summary>
    /// Lógica de interacción para BarnMini05UMDv50ClientView.xaml
    /// </summary>
    public partial class BarnMini05UMDv50ClientView : UserControl
    {
        /// <summary>
        /// True only while _Item_PropertyChanged is copying a model value into a control; the
        /// change handlers check it so the control event this raises does not write the same value
        /// back to the client.
        /// </summary>
        private bool IgnoreChanges = false;

        internal BarnMini05.UMDv50Client _Item;
        /// <summary>
        /// Maps each transport enum value, cast to int, to its display text; it is the ItemsSource
        /// of UITransport, so its entries are the combo box's items.
        /// </summary>
        private Dictionary<int, string> Transports;
        /// <summary>
        /// Same scheme for brightness levels, shown in UIBrightness as fractions from 0 to 1.
        /// </summary>
        private Dictionary<int, string> Brightness;
        public BarnMini05.UMDv50Client Item { set
            {
                // Reassigning the same client does nothing, which keeps the handler from being
                // subscribed twice.
                if (value == _Item) return;
                if (_Item != null) _Item.PropertyChanged -= _Item_PropertyChanged;
                // _Item stays null while the controls are filled below, so the change handlers
                // they fire skip writing to the client; it is set and subscribed only afterwards.
                _Item = null;

                if (value!=null)
                {
                    UIGroupBox.Header = "Client " + (value.Id + 1);
                    UIRemoteHost.Text = value.Host.ToString();
                    UIRemotePort.Value = value.Port;
                    // The enum is cast to int so the lookup finds the same dictionary entry the
                    // combo box holds as an item.
                    UITransport.SelectedItem = Transports.GetEntry((int) value.Transport);
                    UIConnectionStatus.Text = value.Status;
                    UIScreen.Value = value.Screen;
                    UIIndex.Value = value.Index;
                    UIBrightness.SelectedItem = Brightness.GetEntry((int) value.Brightness);
                    LeftTally.Text = value.LH;
                    TextTally.Text = value.TXT;
                    RightTally.Text = value.RH;
                    _Item = value;
                    _Item.PropertyChanged += _Item_PropertyChanged;
                }
            } }

        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IgnoreChanges = true;
            if (e.PropertyName == "Host")
            {
                try
                {
                    // The text is replaced only when it does not already parse to the model's
                    // address, so an equivalent text the user typed is kept; if the text does not
                    // parse, the exception is swallowed and the box is left as it is.
                    if (!IPAddress.Parse(UIRemoteHost.Text).Equals(_Item.Host)) UIRemoteHost.Text = _Item.Host.ToString();
                }
                catch { }
            }
            else if (e.PropertyName == "Port") UIRemotePort.Value = _Item.Port;
            else if (e.PropertyName == "Transport") UITransport.SelectedItem = Transports.GetEntry((int) _Item.Transport);
            else if (e.PropertyName == "Status") UIConnectionStatus.Text = _Item.Status;
            else if (e.PropertyName == "Screen") UIScreen.Value = _Item.Screen;
            else if (e.PropertyName == "Index") UIIndex.Value = _Item.Index;
            else if (e.PropertyName == "Brightness") UIBrightness.SelectedItem = Brightness.GetEntry((int) _Item.Brightness);
            else if (e.PropertyName == "LH") LeftTally.Text = _Item.LH;
            else if (e.PropertyName == "TXT") TextTally.Text = _Item.TXT;
            else if (e.PropertyName == "RH") RightTally.Text = _Item.RH;
            // Cleared only after the assignment above, so the control event it raises still sees
            // the flag set.
            IgnoreChanges = false;
        }

        public BarnMini05UMDv50ClientView()
        {
            InitializeComponent();

            Transports = new Dictionary<int, string>();
            // The combo boxes show Value and select by Key, and each SelectedItem is a
            // KeyValuePair<int,string> that the selection handlers cast back to the enum.
            Transports[(int) BarnMini05.UMDClient.eTransport.tcp] = "tcp";
            Transports[(int) BarnMini05.UMDClient.eTransport.udp] = "udp";
            (UITransport as ComboBox).ItemsSource = Transports;
            (UITransport as ComboBox).SelectedValuePath = "Key";
            (UITransport as ComboBox).DisplayMemberPath = "Value";

            Brightness = new Dictionary<int, string>();
            Brightness[(int) BarnMini05.UMDClient.eBrightness.MIN] = "0";
            Brightness[(int) BarnMini05.UMDClient.eBrightness.V1Q] = "1/7";
            Brightness[(int) BarnMini05.UMDClient.eBrightness.V2Q] = "1/2";
            Brightness[(int) BarnMini05.UMDClient.eBrightness.MAX] = "1";
            (UIBrightness as ComboBox).ItemsSource = Brightness;
            (UIBrightness as ComboBox).SelectedValuePath = "Key";
            (UIBrightness as ComboBox).DisplayMemberPath = "Value";
        }

        private void UIRemoteHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text means IPAddress.Any; any other text must parse as an IP address, or
                // the catch paints the error border red and the client's host is not set.
                IPAddress Remote = IPAddress.Any;
                if (UIRemoteHost.Text != "") Remote = IPAddress.Parse(UIRemoteHost.Text);
                UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Transparent);
                if (_Item != null && !IgnoreChanges) _Item.Host = Remote;
            }
            catch
            {
                UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Pushes the spinner value to the client as a ushort; the screen, index, transport and
        /// brightness handlers below use the same guard.
        /// </summary>
        private void UIRemotePort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Port = (ushort) UIRemotePort.Value;
        }

        private void UITransport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Transport = (BarnMini05.UMDClient.eTransport) ((KeyValuePair<int, string>) UITransport.SelectedItem).Key;
        }

        private void UIScreen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Screen = (ushort) UIScreen.Value;
        }

        private void UIIndex_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_Item != null && !IgnoreChanges) _Item.Index = (ushort) UIIndex.Value;
        }

        private void UIBrightness_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the selection from sender; the entry's key is the enum value stored in the
            // constructor.
            if (_Item != null && !IgnoreChanges) _Item.Brightness = (BarnMini05.UMDClient.eBrightness) ((KeyValuePair<int, string>) (sender as ComboBox).SelectedItem).Key;
        }

        /// <summary>
        /// The client's LH setter may throw on text it rejects; that is caught and shown as a red
        /// border. When the text came from the model, the border is only cleared.
        /// </summary>
        private void LeftTally_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_Item != null)
            {
                if (!IgnoreChanges)
                {
                    try
                    {
                        _Item.LH = LeftTally.Text;
                        ErrorBorderLT.BorderBrush = Brushes.Transparent;
                    }
                    catch
                    {
                        ErrorBorderLT.BorderBrush = Brushes.Red;
                    }
                }
                else
                {
                    ErrorBorderLT.BorderBrush = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Same pattern as LeftTally_TextChanged, for the TXT tally.
        /// </summary>
        private void TextTally_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_Item != null)
            {
                if (!IgnoreChanges)
                {
                    try
                    {
                        _Item.TXT = TextTally.Text;
                        ErrorBorderTXT.BorderBrush = Brushes.Transparent;
                    }
                    catch
                    {
                        ErrorBorderTXT.BorderBrush = Brushes.Red;
                    }
                }
                else
                {
                    ErrorBorderTXT.BorderBrush = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Same pattern as LeftTally_TextChanged, for the RH tally.
        /// </summary>
        private void RightTally_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_Item != null)
            {
                if (!IgnoreChanges)
                {
                    try
                    {
                        _Item.RH = RightTally.Text;
                        ErrorBorderRT.BorderBrush = Brushes.Transparent;
                    }
                    catch
                    {
                        ErrorBorderRT.BorderBrush = Brushes.Red;
                    }
                }
                else
                {
                    ErrorBorderRT.BorderBrush = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Each button opens the popup editor with a position code (0 = LH, 1 = TXT, 2 = RH) and
        /// the current value; these dereference _Item, so a client must be attached.
        /// </summary>
        private void ButtonExpandLT_Click(object sender, RoutedEventArgs e) { ButtonExpand_Click(sender, 0, _Item.LH); }
        private void ButtonExpandTXT_Click(object sender, RoutedEventArgs e) { ButtonExpand_Click(sender, 1, _Item.TXT); }
        private void ButtonExpandRT_Click(object sender, RoutedEventArgs e) { ButtonExpand_Click(sender, 2, _Item.RH); }

        private void ButtonExpand_Click(object sender, int position, string initial_value)
        {
            // Builds a popup holding a yellow-bordered selector placed at the clicked button; with
            // StaysOpen false a click outside closes it, which runs Popup_Closed.
            Popup Popup = new Popup();
            Border Border = new Border();
            BarnMini05UMDClientColorSelectorView AC = new BarnMini05UMDClientColorSelectorView();
            // The Tag carries the position so AC_PropertyChanged knows which tally to write.
            AC.Tag = position;
            AC.Value = initial_value;
            AC.PropertyChanged += AC_PropertyChanged;

            Border.BorderThickness = new Thickness(1);
            Border.BorderBrush = Brushes.Yellow;

            Border.Child = AC;
            Popup.Child = Border;
            Popup.PlacementTarget = sender as UIElement;
            Popup.IsOpen = true;
            Popup.StaysOpen = false;
            Popup.Closed += Popup_Closed;
            Popup.Tag = AC;
        }
  
        private void AC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BarnMini05UMDClientColorSelectorView AC = (BarnMini05UMDClientColorSelectorView) sender;

            if (e.PropertyName == "Value")
            {
                // Writes the chosen value straight to the client; the text boxes change only if
                // the client then raises PropertyChanged for that property.
                switch ((int) AC.Tag)
                {
                    case 0: _Item.LH = (sender as BarnMini05UMDClientColorSelectorView).Value; break;
                    case 1: _Item.TXT = (sender as BarnMini05UMDClientColorSelectorView).Value; break;
                    case 2: _Item.RH = (sender as BarnMini05UMDClientColorSelectorView).Value; break;
                }
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // Detaches the border and selector and unhooks both handlers, so a closed selector can
            // no longer write to the client.
            Popup P = sender as Popup;
            Border B = P.Child as Border;
            BarnMini05UMDClientColorSelectorView AC = B.Child as BarnMini05UMDClientColorSelectorView;
            P.Child = null;
            B.Child = null;
            AC.PropertyChanged -= AC_PropertyChanged;
            P.Closed -= Popup_Closed;
        }
    }
}
