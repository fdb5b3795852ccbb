/*
 * Shows and edits the basic settings of one device object passed in through Item, and keeps the
 * controls and the device in step both ways. Item hands the object to one private setter per
 * capability: base device, SNMP, Telnet, TSL tally client and server, and the BarnColor and
 * BarnMini11 types. A setter that gets a match fills its panel and, in most cases, subscribes to
 * PropertyChanged; a setter that gets null clears or hides its panel. User edits become requests
 * or parameter sets on the device, and device notices come back through value_PropertyChanged and
 * DeviceBaseItem_PropertyChanged. Ignore flags are raised while the code itself writes into
 * controls, so those writes are not sent back.
 */
using libemnema;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace FenroRa
{
    public partial class BasicInfoView : UserControl
    {
        /// <summary>
        /// Sets the control states that hold before any device is assigned: the MIB-II boxes start
        /// disabled, the slider ranges are fixed, and both force-connect handlers run once by hand
        /// so each host box starts read-only or editable to match its check box.
        /// </summary>
        public BasicInfoView()
        {
            InitializeComponent();

            sysContact.IsEnabled = false;
            sysLocation.IsEnabled = false;
            sysName.IsEnabled = false;
            // Brightness runs from 0 to 100 and find-me from 0 to 86400; the slider values are
            // passed unchanged to the ILogo requests.
            logoBrightness.Minimum = 0;
            logoBrightness.Maximum = 100;
            logoFindMe.Minimum = 0;
            logoFindMe.Maximum = 86400;
            // Null event args are fine here because neither handler reads them. With no SNMP or
            // Telnet object set yet, the Send methods only reset the border brushes.
            SNMPForceConnect_Changed(SNMPForceConnect, null);
            TelnetForceConnect_Changed(TelnetForceConnect, null);
            // FirmwareDatabase is a static member of VersionChecker, so this view also reacts when
            // the shared database is reloaded or edited, not only when the device changes.
            VersionChecker.FirmwareDatabase.CollectionChanged += FirmwareDatabase_CollectionChanged;
            // Starts with the discovery header and panel hidden and the discovery dot at its
            // default value.
            SupportsEmnema = false;
            EmnemaDevice = null;
        }

        /// <summary>
        /// Recomputes the update banner only when a database change can affect the current device.
        /// A Reset always recomputes it. An Add or Remove recomputes it only when one of the
        /// changed entries has the device's firmwareModel as its key. Every other action is
        /// ignored.
        /// </summary>
        private void FirmwareDatabase_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no device there is no model to compare against.
            if (_DeviceBaseItem == null)
            { return; }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    UpdateNewVersion();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Entries are KeyValuePair<string, JSONPV> keyed by model. Removing the entry
                    // for the device's own model clears the banner through UpdateNewVersion, while
                    // removing another model's entry does nothing. One match is enough, so the
                    // loop stops there.
                    foreach (KeyValuePair<string, VersionChecker.JSONPV> item in e.OldItems)
                    {
                        if (item.Key == _DeviceBaseItem.firmwareModel)
                        {
                            UpdateNewVersion();
                            break;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<string, VersionChecker.JSONPV> item in e.NewItems)
                    {
                        if (item.Key == _DeviceBaseItem.firmwareModel)
                        {
                            UpdateNewVersion();
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when every character is at most 127; an empty string also returns true. For
        /// example "Büro" fails on 'ü' (252), and the caller then marks the box red and sends
        /// nothing.
        /// </summary>
        private bool PureASCII(string input)
        {
            foreach (char ch in input)
            {
                if (ch < 0)
                {
                    // Not ASCII, negative char
                    return false;
                }
                else if (ch > 127)
                {
                    // Not ASCII, no negative
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Holds the write requests still in flight for each MIB-II text field. While a list is
        /// non-empty, DeviceBaseItem_PropertyChanged leaves the matching box alone, so a device
        /// notice carrying an older value cannot overwrite text the user is typing.
        /// </summary>
        private readonly List<WriteQueueObject> sysNameRequests = new List<WriteQueueObject>();
        private readonly List<WriteQueueObject> sysLocationRequests = new List<WriteQueueObject>();
        private readonly List<WriteQueueObject> sysContactRequests = new List<WriteQueueObject>();

        /// <summary>
        /// Drops every pending request when the device changes. The handlers are detached first, so
        /// a late Deleted notice from an old request cannot touch the lists. The lists are then
        /// emptied, so sys* updates from the new device are not held back.
        /// </summary>
        private void ClearRequests()
        {
            foreach (WriteQueueObject wqo in sysNameRequests)
            { wqo.PropertyChanged -= sysName_Request_PropertyChanged; }
            foreach (WriteQueueObject wqo in sysLocationRequests)
            { wqo.PropertyChanged -= sysLocation_Request_PropertyChanged; }
            foreach (WriteQueueObject wqo in sysContactRequests)
            { wqo.PropertyChanged -= sysContact_Request_PropertyChanged; }
            sysNameRequests.Clear();
            sysLocationRequests.Clear();
            sysContactRequests.Clear();
        }

        /// <summary>
        /// Removes a sysName request once it raises PropertyChanged with the name "Deleted"; after
        /// the last one is removed, DeviceBaseItem_PropertyChanged again copies device values into
        /// the box. The Contains check makes a repeated Deleted notice, or one from a request
        /// already dropped by ClearRequests, do nothing.
        /// </summary>
        private void sysName_Request_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                WriteQueueObject wqo = (WriteQueueObject)sender;
                if (sysNameRequests.Contains(wqo))
                {
                    wqo.PropertyChanged -= sysName_Request_PropertyChanged;
                    sysNameRequests.Remove(wqo);
                }
            }
        }

        /// <summary>
        /// Same as sysName_Request_PropertyChanged, for the sysLocation list.
        /// </summary>
        private void sysLocation_Request_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                WriteQueueObject wqo = (WriteQueueObject)sender;
                if (sysLocationRequests.Contains(wqo))
                {
                    wqo.PropertyChanged -= sysLocation_Request_PropertyChanged;
                    sysLocationRequests.Remove(wqo);
                }
            }
        }

        /// <summary>
        /// Same as sysName_Request_PropertyChanged, for the sysContact list.
        /// </summary>
        private void sysContact_Request_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                WriteQueueObject wqo = (WriteQueueObject)sender;
                if (sysContactRequests.Contains(wqo))
                {
                    wqo.PropertyChanged -= sysContact_Request_PropertyChanged;
                    sysContactRequests.Remove(wqo);
                }
            }
        }

        /// <summary>
        /// Each change that leaves the text pure ASCII queues one sysName write, so typing five
        /// characters can create five requests, each tracked until it reports Deleted. While
        /// IgnoreItem is set, as when the code fills the box, only the border is reset. Text with
        /// any non-ASCII character gets a red border and is not sent.
        /// </summary>
        private void sysName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PureASCII(sysName.Text))
            {
                if (!IgnoreItem)
                {
                    IMIBII item = _DeviceBaseItem as IMIBII;
                    if (item != null)
                    {
                        // The handler goes along with the text. The returned queue object is kept
                        // so that its Deleted notice can remove it again.
                        sysNameRequests.Add(item.sysName_Request(sysName.Text, sysName_Request_PropertyChanged));
                    }
                }
                sysNameBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                sysNameBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Same rules as sysName_TextChanged, for sysLocation and its request list.
        /// </summary>
        private void sysLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PureASCII(sysLocation.Text))
            {
                if (!IgnoreItem)
                {
                    IMIBII item = _DeviceBaseItem as IMIBII;
                    if (item != null)
                    {
                        sysLocationRequests.Add(item.sysLocation_Request(sysLocation.Text, sysLocation_Request_PropertyChanged));
                    }
                }
                sysLocationBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                sysLocationBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Same rules as sysName_TextChanged, for sysContact and its request list.
        /// </summary>
        private void sysContact_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PureASCII(sysContact.Text))
            {
                if (!IgnoreItem)
                {
                    IMIBII item = _DeviceBaseItem as IMIBII;
                    if (item != null)
                    {
                        sysContactRequests.Add(item.sysContact_Request(sysContact.Text, sysContact_Request_PropertyChanged));
                    }
                }
                sysContactBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                sysContactBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Asks the device for high-frequency polling only while this view is visible, and falls
        /// back to None when it is hidden. The DeviceBaseItem setter applies the same rule when a
        /// MIB-II device is assigned.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_DeviceBaseItem != null)
            {
                ((ISubscription)_DeviceBaseItem).SetSubscription(this, (IsVisible ? SubscriptionFlags.FlagHighFrequencyPolling : SubscriptionFlags.None));
            }
        }

        /// <summary>
        /// A host, port or community edit resends the whole SNMP parameter set, not just one field.
        /// </summary>
        private void SNMPForceHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendSNMPParameters();
        }

        private void SNMPForcePort_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendSNMPParameters();
        }

        private void SNMPWriteCommunity_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendSNMPParameters();
        }

        /// <summary>
        /// Builds one WriteQueueObjectSNMPParameters from the force-connect box, host, port and
        /// write community, and hands it to _SNMPItem. A field that does not parse falls back to
        /// its default: no address, port 161 (the standard SNMP port), or community "private". With
        /// no SNMP object set, the borders are only reset.
        /// </summary>
        private void SendSNMPParameters()
        {
            if (_SNMPItem != null)
            {
                IPAddress ip = null;
                ushort port = 161;
                string community = "private";

                try
                {
                    // IPAddress.Parse throws on text such as "abc" or an empty box. While
                    // force-connect is checked, that shows as a red border. Otherwise the box is
                    // cleared, and in both cases ip stays null.
                    ip = IPAddress.Parse(SNMPForceHost.Text);
                    SNMPForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    if (SNMPForceConnect.IsChecked.Value)
                    {
                        SNMPForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        SNMPForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        SNMPForceHost.Text = "";
                    }
                }

                try
                {
                    // ushort.Parse only accepts 0 to 65535, so "70000" throws. While forced, the
                    // border turns red and the default 161 is still sent; while not forced, the
                    // box is reset to "161".
                    port = ushort.Parse(SNMPForcePort.Text);
                    SNMPForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    if (SNMPForceConnect.IsChecked.Value)
                    {
                        SNMPForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        SNMPForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        SNMPForcePort.Text = "161";
                    }
                }

                try
                {
                    // The community is taken exactly as typed, an empty string included.
                    community = SNMPWriteCommunity.Text;
                    SNMPWriteCommunityBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    SNMPWriteCommunityBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }

                // Validation and border colours still run while value_PropertyChanged is copying
                // device values into the boxes. Only the send is held back, so a device update is
                // not echoed as a new parameter set.
                if (!IgnoreSNMPParametersChanged)
                {
                    _SNMPItem.SNMPParametersSet(new SNMPObject.WriteQueueObjectSNMPParameters(SNMPForceConnect.IsChecked.Value, ip, port, community, _SNMPItem));
                }
            }
            else
            {
                SNMPForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                SNMPForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                SNMPWriteCommunityBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Puts the standard SNMP port 161 back into the box; nothing is sent from this handler
        /// directly.
        /// </summary>
        private void SNMPPortRestButton_Click(object sender, RoutedEventArgs e)
        {
            SNMPForcePort.Text = "161";
        }

        /// <summary>
        /// Checked makes the host box editable and enables the port border; unchecked makes the
        /// host read-only. The parameters are resent either way, so clearing the check also sends a
        /// set with force-connect off, and SendSNMPParameters resets any invalid host or port text.
        /// </summary>
        private void SNMPForceConnect_Changed(object sender, RoutedEventArgs e)
        {
            if (SNMPForceConnect.IsChecked.Value)
            {
                SNMPForceHost.ReadWrite();
            }
            else
            {
                SNMPForceHost.ReadOnly();
            }
            SNMPForcePortBorder.IsEnabled = SNMPForceConnect.IsChecked.Value;
            SendSNMPParameters();
        }

        /// <summary>
        /// Same as SNMPForceConnect_Changed, for the Telnet host, port border and
        /// SendTelnetParameters.
        /// </summary>
        private void TelnetForceConnect_Changed(object sender, RoutedEventArgs e)
        {
            if (TelnetForceConnect.IsChecked.Value)
            {
                TelnetForceHost.ReadWrite();
            }
            else
            {
                TelnetForceHost.ReadOnly();
            }
            TelnetForcePortBorder.IsEnabled = TelnetForceConnect.IsChecked.Value;
            SendTelnetParameters();
        }

        /// <summary>
        /// A host or port edit resends the whole Telnet parameter set.
        /// </summary>
        private void TelnetForceHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendTelnetParameters();
        }

        private void TelnetForcePort_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendTelnetParameters();
        }

        /// <summary>
        /// Username and password go through SendTelnetParameters2, a parameter set separate from
        /// host and port.
        /// </summary>
        private void TelnetUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendTelnetParameters2();
        }

        private void TelnetPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendTelnetParameters2();
        }

        /// <summary>
        /// Puts the standard Telnet port 23 back into the box; nothing is sent from this handler
        /// directly.
        /// </summary>
        private void TelnetPortRestButton_Click(object sender, RoutedEventArgs e)
        {
            TelnetForcePort.Text = "23";
        }

        /// <summary>
        /// Follows the same flow as SendSNMPParameters but has no community. The host falls back to
        /// no address and the port to 23 (the standard Telnet port), and red borders appear only
        /// while TelnetForceConnect is checked.
        /// </summary>
        private void SendTelnetParameters()
        {
            if (_TelnetItem != null)
            {
                IPAddress ip = null;
                ushort port = 23;

                try
                {
                    ip = IPAddress.Parse(TelnetForceHost.Text);
                    TelnetForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    if (TelnetForceConnect.IsChecked.Value)
                    {
                        TelnetForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        TelnetForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        TelnetForceHost.Text = "";
                    }
                }

                try
                {
                    port = ushort.Parse(TelnetForcePort.Text);
                    TelnetForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    if (TelnetForceConnect.IsChecked.Value)
                    {
                        TelnetForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        TelnetForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        TelnetForcePort.Text = "23";
                    }
                }

                // Held back while value_PropertyChanged is filling the boxes, so a device update
                // does not come back as a new request.
                if (!IgnoreTelnetParametersChanged)
                {
                    _TelnetItem.TelnetParametersSet(new TelnetObject.WriteQueueObjectTelnetParameters(TelnetForceConnect.IsChecked.Value, ip, port, _TelnetItem));
                }
            }
            else
            {
                TelnetForceHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                TelnetForcePortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Sends username and password without validation on every change. It sends only for a
        /// TelnetObjectBTF1x, and not while value_PropertyChanged is writing those boxes.
        /// </summary>
        private void SendTelnetParameters2()
        {
            if ((_TelnetItemBTF1x != null) && (IgnoreTelnetParametersChanged == false))
            {
                _TelnetItemBTF1x.TelnetParameters2Set(new TelnetObjectBTF1x.WriteQueueObjectTelnetParameters2(TelnetUsername.Text, TelnetPassword.Text, _TelnetItemBTF1x));
            }
        }

        /// <summary>
        /// Each slider change sends one brightness request. IgnoreItem keeps values set by the
        /// DeviceBaseItem setter or DeviceBaseItem_PropertyChanged from being sent back.
        /// </summary>
        private void logoBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((_DeviceBaseItem != null) && (!IgnoreItem) && (_DeviceBaseItem is ILogo))
            {
                (_DeviceBaseItem as ILogo).LogoBrightness_Request(logoBrightness.Value);
            }
        }

        /// <summary>
        /// Same as logoBrightness_ValueChanged, for the find-me value.
        /// </summary>
        private void logoFindMe_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((_DeviceBaseItem != null) && (!IgnoreItem) && (_DeviceBaseItem is ILogo))
            {
                (_DeviceBaseItem as ILogo).LogoFindMe_Request(logoFindMe.Value);
            }
        }

        /// <summary>
        /// Issues the reset straight from the click; this handler shows no further prompt.
        /// </summary>
        private void FactoryReset_Click(object sender, RoutedEventArgs e)
        {
            if ((_DeviceBaseItem != null) && (!IgnoreItem) && (_DeviceBaseItem is IFactoryReset))
            {
                (_DeviceBaseItem as IFactoryReset).FactoryReset();
            }
        }

        #region SNMPObject
        /// <summary>
        /// The current SNMP view of the device, or null; SendSNMPParameters, value_PropertyChanged
        /// and the CurrentProtocol status read it.
        /// </summary>
        internal SNMPObject _SNMPItem;
        /// <summary>
        /// Binds the SNMP panel. The field is set to null before the boxes are filled and assigned
        /// only afterwards. Filling the check box and text boxes fires their change handlers, and
        /// with _SNMPItem still null SendSNMPParameters only resets borders instead of sending the
        /// old values back as a new parameter set.
        /// </summary>
        private SNMPObject SNMPItem
        {
            set
            {
                // Assigning the same object again changes nothing, so it cannot be subscribed
                // twice.
                if (value == _SNMPItem) return;

                if (_SNMPItem != null)
                {
                    _SNMPItem.PropertyChanged -= value_PropertyChanged;
                }
                _SNMPItem = null;

                if (value != null)
                {
                    SNMPForceConnect.IsEnabled = true;
                    SNMPForcePort.IsEnabled = true;
                    SNMPWriteCommunity.IsEnabled = true;

                    SNMPForceConnect.IsChecked = value.SNMPForceConnect;
                    SNMPForceHost.Text = (value.SNMPHost != null) ? value.SNMPHost.ToString() : "";
                    SNMPForcePort.Text = value.SNMPPort.ToString();
                    SNMPWriteCommunity.Text = value.SNMPWriteCommunity;
                    SNMPDetectionStatus.Text = value.DetectionThread_LastLog;
                    _SNMPItem = value;
                    SNMPObjectParameters.Visibility = Visibility.Visible;
                    // Subscribed last, so notices arrive only once the panel already shows this
                    // object.
                    value.PropertyChanged += value_PropertyChanged;
                }
                else
                {
                    SNMPForceConnect.IsEnabled = false;
                    SNMPForcePort.IsEnabled = false;
                    SNMPWriteCommunity.IsEnabled = false;

                    SNMPForceConnect.IsChecked = false;
                    SNMPForceHost.Text = "";
                    SNMPForcePort.Text = "";
                    SNMPWriteCommunity.Text = "";

                    SNMPObjectParameters.Visibility = Visibility.Collapsed;
                }

                // Refreshes the SNMP and Telnet status lines for the new set of items. The
                // CurrentProtocol case reads only _SNMPItem and _TelnetItem, so a null
                // _DeviceBaseItem as sender is fine.
                DeviceBaseItem_PropertyChanged(_DeviceBaseItem, new System.ComponentModel.PropertyChangedEventArgs("CurrentProtocol"));
            }
        }
        #endregion

        #region TelnetObject
        /// <summary>
        /// The current Telnet view of the device, or null. value_PropertyChanged also uses it as
        /// the source for TelnetHost, the MCU fields and the host comparison.
        /// </summary>
        internal TelnetObject _TelnetItem;
        /// <summary>
        /// Uses the same pattern as the SNMPItem setter. _TelnetItem stays null while the boxes are
        /// filled, so TelnetForceConnect_Changed and the text handlers reach SendTelnetParameters
        /// with no target and send nothing. The panel collapses when no Telnet object is given.
        /// </summary>
        private TelnetObject TelnetItem
        {
            set
            {
                if (value == _TelnetItem) return;

                if (_TelnetItem != null)
                {
                    _TelnetItem.PropertyChanged -= value_PropertyChanged;
                }
                _TelnetItem = null;

                if (value != null)
                {
                    TelnetForceConnect.IsEnabled = true;
                    TelnetForcePort.IsEnabled = true;

                    TelnetForceConnect.IsChecked = value.TelnetForceConnect;
                    TelnetForceHost.Text = (value.TelnetHost != null) ? value.TelnetHost.ToString() : "";
                    TelnetForcePort.Text = value.TelnetPort.ToString();
                    TelnetDetectionStatus.Text = value.DetectionThread_LastLog;
                    _TelnetItem = value;
                    TelnetObjectParameters.Visibility = Visibility.Visible;
                    value.PropertyChanged += value_PropertyChanged;
                }
                else
                {
                    TelnetForceConnect.IsEnabled = false;
                    TelnetForcePort.IsEnabled = false;

                    TelnetForceConnect.IsChecked = false;
                    TelnetForceHost.Text = "";
                    TelnetForcePort.Text = "";
                    _TelnetItem = null;
                    TelnetObjectParameters.Visibility = Visibility.Collapsed;
                }

                DeviceBaseItem_PropertyChanged(_DeviceBaseItem, new System.ComponentModel.PropertyChangedEventArgs("CurrentProtocol"));
            }
        }
        #endregion

        #region TelnetObjectBTF1x
        /// <summary>
        /// Set only for objects of type TelnetObjectBTF1x; SendTelnetParameters2 sends nothing
        /// without it.
        /// </summary>
        internal TelnetObjectBTF1x _TelnetItemBTF1x;
        /// <summary>
        /// Fills username and password before assigning _TelnetItemBTF1x, so SendTelnetParameters2
        /// sees null during the fill and sends nothing. This setter subscribes to nothing itself.
        /// The TelnetUsername and TelnetPassword cases of value_PropertyChanged only run when the
        /// same object is subscribed through another setter.
        /// </summary>
        private TelnetObjectBTF1x TelnetItemBTF1x
        {
            set
            {
                if (value == _TelnetItemBTF1x) return;

                _TelnetItemBTF1x = null;

                if (value != null)
                {
                    TelnetUsername.IsEnabled = true;
                    TelnetPassword.IsEnabled = true;

                    TelnetUsername.Text = value.TelnetUsername;
                    TelnetPassword.Text = value.TelnetPassword;
                    _TelnetItemBTF1x = value;
                }
                else
                {
                    TelnetUsername.IsEnabled = false;
                    TelnetPassword.IsEnabled = false;

                    TelnetUsername.Text = "";
                    TelnetPassword.Text = "";
                    _TelnetItemBTF1x = null;
                }
            }
        }
        #endregion

        #region TSLTallyClient
        /// <summary>
        /// The current TSL tally client, or null; its text handlers send requests only while it is
        /// set.
        /// </summary>
        internal TSLTallyClient _TSLTallyClientItem;
        /// <summary>
        /// Binds the TSL tally client panel. Host, port and protocol are filled while
        /// _TSLTallyClientItem is still null, so their change handlers return without sending; the
        /// field and subscription are set afterwards. With null the panel becomes Hidden, which
        /// keeps its layout space, whereas the SNMP and Telnet panels use Collapsed.
        /// </summary>
        private TSLTallyClient TSLTallyClientItem
        {
            set
            {
                if (value == _TSLTallyClientItem) return;
                if (_TSLTallyClientItem != null)
                {
                    _TSLTallyClientItem.PropertyChanged -= value_PropertyChanged;
                }
                _TSLTallyClientItem = null;

                if (value != null)
                {
                    TSLTallyClientStatus.Text = value.TSLTallyStatus;
                    TSLTallyClientHost.Text = value.ConnectToHost;
                    TSLTallyClientPort.Text = value.ConnectToPort.ToString();
                    // Selects the combo item whose Content string equals the protocol name. If no
                    // item matches, the previous selection stays.
                    foreach (ComboBoxItem ii in TSLTallyClientProtocol.Items)
                    {
                        if ((string)ii.Content == value.ConnectToProtocol)
                        {
                            TSLTallyClientProtocol.SelectedItem = ii;
                            break;
                        }
                    }
                    TSLTallyClientDetectionLog.Text = value.DetectionThread_LastLog;
                    _TSLTallyClientItem = value;
                    _TSLTallyClientItem.PropertyChanged += value_PropertyChanged;
                    TSLTallyClientParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    TSLTallyClientStatus.Text = "";
                    TSLTallyClientHost.Text = "";
                    TSLTallyClientPort.Text = "";
                    TSLTallyClientDetectionLog.Text = "";
                    TSLTallyClientParameters.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Sends the host text as typed, with no parsing here. An exception from the request turns
        /// the border red, and the next edit tries again.
        /// </summary>
        private void TSLTallyClientHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_TSLTallyClientItem != null && !IgnoreItem)
            {
                try
                {
                    _TSLTallyClientItem?.ConnectToHost_Request(TSLTallyClientHost.Text);
                    TSLTallyClientHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    TSLTallyClientHostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// A parse failure (empty, non-numeric or above 65535) and a failing request both show as a
        /// red border.
        /// </summary>
        private void TSLTallyClientPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_TSLTallyClientItem != null && !IgnoreItem)
            {
                try
                {
                    _TSLTallyClientItem?.ConnectToPort_Request(ushort.Parse(TSLTallyClientPort.Text));
                    TSLTallyClientPortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    TSLTallyClientPortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Sends the selected item's Content as the protocol name. A selection that cannot be read
        /// that way, such as no selection at all, is dropped without a message.
        /// </summary>
        private void TSLTallyClientProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_TSLTallyClientItem != null && !IgnoreItem)
            {
                try
                {
                    _TSLTallyClientItem?.ConnectToProtocol_Request((string)((ComboBoxItem)TSLTallyClientProtocol.SelectedValue).Content);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region TSLTallyServer
        /// <summary>
        /// The current TSL tally server, or null; UpdateTSLServerConnectionsText reads its
        /// connection collections directly.
        /// </summary>
        internal TSLTallyServer _TSLTallyServerItem;
        /// <summary>
        /// Binds the TSL tally server panel and keeps a handler on every connection object, so a
        /// status change on any connection rebuilds the list. When switching away, it detaches from
        /// both collections and from each connection in them before dropping the reference, so old
        /// connections stop updating this view.
        /// </summary>
        private TSLTallyServer TSLTallyServerItem
        {
            set
            {
                if (value == _TSLTallyServerItem) return;
                if (_TSLTallyServerItem != null)
                {
                    _TSLTallyServerItem.IPv4Connections.CollectionChanged -= IPvXConnections_CollectionChanged;
                    _TSLTallyServerItem.IPv6Connections.CollectionChanged -= IPvXConnections_CollectionChanged;
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv4Connections)
                    {
                        ii.Value.PropertyChanged -= TSLTallyServerConnection_PropertyChanged;
                    }
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv6Connections)
                    {
                        ii.Value.PropertyChanged -= TSLTallyServerConnection_PropertyChanged;
                    }
                    _TSLTallyServerItem.PropertyChanged -= value_PropertyChanged;
                }
                _TSLTallyServerItem = null;

                if (value != null)
                {
                    TSLTallyServerStatus.Text = value.TSLTallyStatus;
                    TSLTallyServerPort.Text = value.BindToPort.ToString();
                    foreach (ComboBoxItem ii in TSLTallyServerProtocol.Items)
                    {
                        if ((string)ii.Content == value.BindToProtocol)
                        {
                            TSLTallyServerProtocol.SelectedItem = ii;
                            break;
                        }
                    }
                    // GPICount and GPOCount are cast to int and used as list indexes, so the combo
                    // items must follow the enum's order: a count whose underlying value is 2
                    // selects the third item. This runs while _TSLTallyServerItem is still null,
                    // so the selection handlers send nothing.
                    TSLTallyServerGPIs.SelectedItem = TSLTallyServerGPIs.Items[(int)value.GPICount];
                    TSLTallyServerGPOs.SelectedItem = TSLTallyServerGPOs.Items[(int)value.GPOCount];
                    TSLTallyServerDetectionLog.Text = value.DetectionThread_LastLog;
                    _TSLTallyServerItem = value;
                    _TSLTallyServerItem.PropertyChanged += value_PropertyChanged;
                    _TSLTallyServerItem.IPv4Connections.CollectionChanged += IPvXConnections_CollectionChanged;
                    _TSLTallyServerItem.IPv6Connections.CollectionChanged += IPvXConnections_CollectionChanged;
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv4Connections)
                    {
                        ii.Value.PropertyChanged += TSLTallyServerConnection_PropertyChanged;
                    }
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv6Connections)
                    {
                        ii.Value.PropertyChanged += TSLTallyServerConnection_PropertyChanged;
                    }
                    // Builds the initial list. Later changes come through
                    // IPvXConnections_CollectionChanged and
                    // TSLTallyServerConnection_PropertyChanged.
                    UpdateTSLServerConnectionsText();
                    TSLTallyServerParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    TSLTallyServerStatus.Text = "";
                    TSLTallyServerPort.Text = "";
                    TSLTallyServerDetectionLog.Text = "";
                    TSLTallyServerParameters.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Serves both the IPv4 and the IPv6 collection. The text is rebuilt first, then the
        /// handlers move with the items: Remove and Replace detach from OldItems, and Add and
        /// Replace attach to NewItems. The two switches are separate because Replace belongs in
        /// both, which leaves only the new connection subscribed.
        /// </summary>
        private void IPvXConnections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTSLServerConnectionsText();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in e.OldItems)
                    {
                        ii.Value.PropertyChanged -= TSLTallyServerConnection_PropertyChanged;
                    }
                    break;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in e.NewItems)
                    {
                        ii.Value.PropertyChanged += TSLTallyServerConnection_PropertyChanged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Any property change on any connection rebuilds the whole list, not just the changed
        /// line.
        /// </summary>
        private void TSLTallyServerConnection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateTSLServerConnectionsText();
        }

        /// <summary>
        /// Rebuilds the full text each time, one line per connection in the form endpoint, space,
        /// Status, CRLF, with IPv4 entries before IPv6. Two connections give two lines, and none
        /// give an empty string. It needs _TSLTallyServerItem to be set.
        /// </summary>
        private void UpdateTSLServerConnectionsText()
        {
            string list = "";
            foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv4Connections)
            {
                list += ii.Key.ToString() + " " + ii.Value.Status + "\r\n";
            }
            foreach (KeyValuePair<IPEndPoint, TSLTallyServer.TSLTallyServerConnection> ii in _TSLTallyServerItem.IPv6Connections)
            {
                list += ii.Key.ToString() + " " + ii.Value.Status + "\r\n";
            }
            TSLTallyServerConnections.Text = list;
        }

        /// <summary>
        /// Same rules as TSLTallyClientPort_TextChanged, sending the bind port instead.
        /// </summary>
        private void TSLTallyServerPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_TSLTallyServerItem != null && !IgnoreItem)
            {
                try
                {
                    _TSLTallyServerItem?.BindToPort_Request(ushort.Parse(TSLTallyServerPort.Text));
                    TSLTallyServerPortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                catch
                {
                    TSLTallyServerPortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Same as TSLTallyClientProtocol_SelectionChanged, sending the bind protocol instead.
        /// </summary>
        private void TSLTallyServerProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_TSLTallyServerItem != null && !IgnoreItem)
            {
                try
                {
                    _TSLTallyServerItem?.BindToProtocol_Request((string)((ComboBoxItem)TSLTallyServerProtocol.SelectedValue).Content);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// SelectedIndex is cast straight to EGPIOCount, the reverse of the indexing in the setter,
        /// so the third item sends the value 2.
        /// </summary>
        private void TSLTallyServerGPIs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((!IgnoreItem) && _TSLTallyServerItem != null)
            {
                _TSLTallyServerItem?.GPICount_Request((TSLTallyServer.EGPIOCount)TSLTallyServerGPIs.SelectedIndex);
            }
        }

        /// <summary>
        /// Same as TSLTallyServerGPIs_SelectionChanged, for the output count.
        /// </summary>
        private void TSLTallyServerGPOs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((!IgnoreItem) && _TSLTallyServerItem != null)
            {
                _TSLTallyServerItem?.GPOCount_Request((TSLTallyServer.EGPIOCount)TSLTallyServerGPOs.SelectedIndex);
            }
        }
        #endregion

        #region BarnColor_4xEthPoE
        /// <summary>
        /// The EthPoE Color 4x object, or null; BarnColor4x_Commit tries it first among the three
        /// Color 4x types.
        /// </summary>
        internal BarnColor_4xEthPoE _BarnColor4xEthPoEItem;
        /// <summary>
        /// Binds the Color 4x panel for the EthPoE type. IgnoreItem is raised and the field stays
        /// null while host and port are filled, so BarnColor4x_Commit is either not reached or,
        /// with IgnoreItem set, sends nothing. Three Color 4x types share this panel, so with null
        /// it is blanked and hidden only when none of the three is set.
        /// </summary>
        private BarnColor_4xEthPoE BarnColor4xEthPoEItem
        {
            set
            {
                if (value == _BarnColor4xEthPoEItem) return;
                if (_BarnColor4xEthPoEItem != null)
                {
                    _BarnColor4xEthPoEItem.PropertyChanged -= value_PropertyChanged;
                }
                _BarnColor4xEthPoEItem = null;

                if (value != null)
                {
                    IgnoreItem = true;

                    BarnColor4xHost.Text = (value.TelnetHost != null) ? value.TelnetHost.ToString() : "";
                    BarnColor4xPort.Text = value.TelnetPort.ToString();
                    BarnColor4xDetectionStatus.Text = value.DetectionThread_LastLog;
                    BarnColor4x_pcb_serialnumber.Text = value.BarnColor4x3EthPoE_pcb_serialnumber;
                    BarnColor4x_pcb_version.Text = value.BarnColor4x3EthPoE_pcb_version;
                    _BarnColor4xEthPoEItem = value;

                    IgnoreItem = false;

                    _BarnColor4xEthPoEItem.PropertyChanged += value_PropertyChanged;
                    BarnColor4xParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hiding here only when all three are null keeps the panel visible for another
                    // Color 4x object that is still set.
                    if ((_BarnColor4x3GSDIItem == null) && (_BarnColor4xEthPoEItem == null) && (_BarnColor4xSFPItem == null))
                    {
                        IgnoreItem = true;

                        BarnColor4xStatus.Text = "";
                        BarnColor4xHost.Text = "";
                        BarnColor4xPort.Text = "";

                        IgnoreItem = false;

                        BarnColor4xParameters.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        #endregion

        #region BarnColor_4x3G_SDI
        /// <summary>
        /// The 3G-SDI Color 4x object, or null; BarnColor4x_Commit tries it second.
        /// </summary>
        internal BarnColor_4x3G_SDI _BarnColor4x3GSDIItem;
        /// <summary>
        /// Same as the BarnColor4xEthPoEItem setter, for the 3G-SDI type and its own serial number
        /// and version properties.
        /// </summary>
        private BarnColor_4x3G_SDI BarnColor4x3GSDIItem
        {
            set
            {
                if (value == _BarnColor4x3GSDIItem) return;
                if (_BarnColor4x3GSDIItem != null)
                {
                    _BarnColor4x3GSDIItem.PropertyChanged -= value_PropertyChanged;
                }
                _BarnColor4x3GSDIItem = null;

                if (value != null)
                {
                    IgnoreItem = true;

                    BarnColor4xHost.Text = (value.TelnetHost != null) ? value.TelnetHost.ToString() : "";
                    BarnColor4xPort.Text = value.TelnetPort.ToString();
                    BarnColor4xDetectionStatus.Text = value.DetectionThread_LastLog;
                    BarnColor4x_pcb_serialnumber.Text = value.BarnColor4x3GSDI_pcb_serialnumber;
                    BarnColor4x_pcb_version.Text = value.BarnColor4x3GSDI_pcb_version;
                    _BarnColor4x3GSDIItem = value;

                    IgnoreItem = false;

                    _BarnColor4x3GSDIItem.PropertyChanged += value_PropertyChanged;
                    BarnColor4xParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    if ((_BarnColor4x3GSDIItem == null) && (_BarnColor4xEthPoEItem == null) && (_BarnColor4xSFPItem == null))
                    {
                        IgnoreItem = true;

                        BarnColor4xStatus.Text = "";
                        BarnColor4xHost.Text = "";
                        BarnColor4xPort.Text = "";

                        IgnoreItem = false;

                        BarnColor4xParameters.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        #endregion

        #region BarnColor_4xSFP_Flex
        /// <summary>
        /// The SFP Color 4x object, or null; BarnColor4x_Commit tries it last.
        /// </summary>
        internal BarnColor_4xSFP_Flex _BarnColor4xSFPItem;
        /// <summary>
        /// Same as the BarnColor4xEthPoEItem setter, for the SFP type and its own serial number and
        /// version properties.
        /// </summary>
        private BarnColor_4xSFP_Flex BarnColor4xSFPItem
        {
            set
            {
                if (value == _BarnColor4xSFPItem) return;
                if (_BarnColor4xSFPItem != null)
                {
                    _BarnColor4xSFPItem.PropertyChanged -= value_PropertyChanged;
                }
                _BarnColor4xSFPItem = null;

                if (value != null)
                {
                    IgnoreItem = true;

                    BarnColor4xHost.Text = (value.TelnetHost != null) ? value.TelnetHost.ToString() : "";
                    BarnColor4xPort.Text = value.TelnetPort.ToString();
                    BarnColor4xDetectionStatus.Text = value.DetectionThread_LastLog;
                    BarnColor4x_pcb_serialnumber.Text = value.BarnColor_4xSFP_Flex_pcb_serialnumber;
                    BarnColor4x_pcb_version.Text = value.BarnColor_4xSFP_Flex_pcb_version;
                    _BarnColor4xSFPItem = value;

                    IgnoreItem = false;

                    _BarnColor4xSFPItem.PropertyChanged += value_PropertyChanged;
                    BarnColor4xParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    if ((_BarnColor4x3GSDIItem == null) && (_BarnColor4xEthPoEItem == null) && (_BarnColor4xSFPItem == null))
                    {
                        IgnoreItem = true;

                        BarnColor4xStatus.Text = "";
                        BarnColor4xHost.Text = "";
                        BarnColor4xPort.Text = "";

                        IgnoreItem = false;

                        BarnColor4xParameters.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Parses host and port from the shared Color 4x boxes and sends a Telnet parameter set
        /// only if both parse. Force-connect is always true, and the target is the first Color 4x
        /// object that is set, in the order EthPoE, 3G-SDI, SFP. PortError covers a bad host as
        /// well as a bad port. Red borders show even while IgnoreItem is set; only the send is
        /// skipped.
        /// </summary>
        private void BarnColor4x_Commit()
        {
            bool PortError = false;
            IPAddress ip = null;
            ushort port = 0;

            try
            {
                ip = IPAddress.Parse(BarnColor4xHost.Text);
                BarnColor4xHostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            catch
            {
                PortError = true;
                BarnColor4xHostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }

            try
            {
                port = ushort.Parse(BarnColor4xPort.Text);
                BarnColor4xPortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            catch
            {
                PortError = true;
                BarnColor4xPortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }

            if (!PortError)
            {
                try
                {
                    if (!IgnoreItem)
                    {
                        if (_BarnColor4xEthPoEItem != null)
                        {
                            _BarnColor4xEthPoEItem.TelnetParametersSet(new TelnetObject.WriteQueueObjectTelnetParameters(true, ip, port, _BarnColor4xEthPoEItem));
                        }
                        else if (_BarnColor4x3GSDIItem != null)
                        {
                            _BarnColor4x3GSDIItem.TelnetParametersSet(new TelnetObject.WriteQueueObjectTelnetParameters(true, ip, port, _BarnColor4x3GSDIItem));
                        }
                        else if (_BarnColor4xSFPItem != null)
                        {
                            _BarnColor4xSFPItem.TelnetParametersSet(new TelnetObject.WriteQueueObjectTelnetParameters(true, ip, port, _BarnColor4xSFPItem));
                        }
                    }
                }
                catch
                {
                    // Any exception from the send is shown on the host border.
                    BarnColor4xHostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// An edit is acted on only while some Color 4x object is set; IgnoreItem is checked later,
        /// inside BarnColor4x_Commit.
        /// </summary>
        private void BarnColor4xHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_BarnColor4x3GSDIItem != null || _BarnColor4xSFPItem != null || _BarnColor4xEthPoEItem != null)
            {
                BarnColor4x_Commit();
            }
        }

        /// <summary>
        /// Same condition as BarnColor4xHost_TextChanged.
        /// </summary>
        private void BarnColor4xPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_BarnColor4x3GSDIItem != null || _BarnColor4xSFPItem != null || _BarnColor4xEthPoEItem != null)
            {
                BarnColor4x_Commit();
            }
        }

        #region BarnMini11
        /// <summary>
        /// The current BarnMini11 object, or null. value_PropertyChanged also checks it to route
        /// TelnetHost and TelnetPort updates to the Mini 11 boxes.
        /// </summary>
        internal BarnMini11 _BarnMini11Item;
        /// <summary>
        /// Unlike the Color 4x setters, _BarnMini11Item is assigned before the boxes are filled.
        /// IgnoreItem is raised while host and port are filled, so the fill does not reach
        /// BarnMini11_Commit.
        /// </summary>
        private BarnMini11 BarnMini11Item
        {
            set
            {
                if (value == _BarnMini11Item) return;
                if (_BarnMini11Item != null)
                {
                    _BarnMini11Item.PropertyChanged -= value_PropertyChanged;
                }
                _BarnMini11Item = null;

                if (value != null)
                {
                    _BarnMini11Item = value;
                    IgnoreItem = true;

                    BarnMini11Host.Text = (value.TelnetHost != null) ? value.TelnetHost.ToString() : "";
                    BarnMini11Port.Text = value.TelnetPort.ToString();
                    IgnoreItem = false;
                    BarnMini11DetectionStatus.Text = value.DetectionThread_LastLog;
                    BarnMini11_pcb_serialnumber.Text = value.BarnMini11_pcb_serialnumber;
                    BarnMini11_pcb_version.Text = value.BarnMini11_pcb_version;
                    // The MCU lines come from the ISTM32 interface of the same object, with device
                    // and revision joined as "<dev>, revision <code>".
                    BarnMini11_mcu_device.Text = ((ISTM32)_BarnMini11Item).MCU_Dev + ", revision " + ((ISTM32)_BarnMini11Item).MCU_RevCode;
                    BarnMini11_mcu_storage.Text = ((ISTM32)_BarnMini11Item).MCU_Storage;

                    _BarnMini11Item.PropertyChanged += value_PropertyChanged;
                    BarnMini11Parameters.Visibility = Visibility.Visible;
                }
                else
                {
                    // Only one type uses this panel, so it is cleared without checking any other
                    // item.
                    BarnMini11Status.Text = "";
                    BarnMini11Host.Text = "";
                    BarnMini11Port.Text = "";

                    BarnMini11Parameters.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion
        /// <summary>
        /// Uses the same parsing and red-border rules as BarnColor4x_Commit, but the force flag
        /// comes from the TelnetForceConnect check box instead of being fixed to true, and the
        /// target is always _BarnMini11Item. Callers make sure that item is set and that IgnoreItem
        /// is clear.
        /// </summary>
        private void BarnMini11_Commit()
        {
            bool PortError = false;
            IPAddress ip = null;
            ushort port = 0;

            try
            {
                ip = IPAddress.Parse(BarnMini11Host.Text);
                BarnMini11HostBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            catch
            {
                PortError = true;
                BarnMini11HostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }

            try
            {
                port = ushort.Parse(BarnMini11Port.Text);
                BarnMini11PortBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            catch
            {
                PortError = true;
                BarnMini11PortBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }

            if (!PortError)
            {
                try
                {
                    _BarnMini11Item.TelnetParametersSet(new TelnetObject.WriteQueueObjectTelnetParameters(TelnetForceConnect.IsChecked.Value, ip, port, _BarnMini11Item));
                }
                catch
                {
                    BarnMini11HostBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Commits only for user edits; the setter fills host and port with IgnoreItem raised.
        /// </summary>
        private void BarnMini11Host_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_BarnMini11Item != null && !IgnoreItem)
            {
                BarnMini11_Commit();
            }
        }

        private void BarnMini11Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_BarnMini11Item != null && !IgnoreItem)
            {
                BarnMini11_Commit();
            }
        }

        /// <summary>
        /// Raised only inside value_PropertyChanged. While it is set, SendSNMPParameters still
        /// validates but does not send.
        /// </summary>
        private bool IgnoreSNMPParametersChanged;
        /// <summary>
        /// Same as IgnoreSNMPParametersChanged, for SendTelnetParameters and SendTelnetParameters2.
        /// </summary>
        private bool IgnoreTelnetParametersChanged;
        /// <summary>
        /// Raised whenever the code itself writes device values into controls (in the setters,
        /// value_PropertyChanged and DeviceBaseItem_PropertyChanged). The edit handlers send
        /// requests only while it is false.
        /// </summary>
        private bool IgnoreItem;
        /// <summary>
        /// The shared PropertyChanged handler for the capability objects subscribed by the setters;
        /// it copies the changed property into its control. All three ignore flags are raised
        /// first, so the control writes do not loop back to the device, and the finally block
        /// lowers them even when a case throws. Exceptions are swallowed, so a failing case leaves
        /// its control as it was.
        /// </summary>
        private void value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IgnoreSNMPParametersChanged = true;
            IgnoreTelnetParametersChanged = true;
            try
            {
                IgnoreItem = true;
                switch (e.PropertyName)
                {
                    case "SNMPForceConnect":
                        SNMPForceConnect.IsChecked = _SNMPItem.SNMPForceConnect;
                        break;
                    // Rewrites the host box only when the device address differs from what the box
                    // shows. If both are empty, or both parse to the same address text, the box is
                    // left as it is. Otherwise it gets the device address, or "" when the device
                    // has none. Unparsable box text counts as empty.
                    case "SNMPHost":
                        {
                            IPAddress ownip = null;
                            try
                            {
                                ownip = IPAddress.Parse(SNMPForceHost.Text);
                            }
                            catch { }
                            if (ownip == null && _SNMPItem.SNMPHost == null)
                            {
                                break;
                            }
                            if (_SNMPItem.SNMPHost != null && ownip != null)
                            {
                                if (ownip.ToString() == _SNMPItem.SNMPHost.ToString())
                                {
                                    break;
                                }
                            }
                            SNMPForceHost.Text = (_SNMPItem.SNMPHost != null) ? _SNMPItem.SNMPHost.ToString() : "";
                            break;
                        }
                    case "SNMPPort":
                        SNMPForcePort.Text = _SNMPItem.SNMPPort.ToString();
                        break;
                    case "SNMPWriteCommunity":
                        SNMPWriteCommunity.Text = _SNMPItem.SNMPWriteCommunity;
                        break;

                    case "TelnetForceConnect":
                        TelnetForceConnect.IsChecked = _TelnetItem.TelnetForceConnect;
                        break;
                    // Uses the same comparison as SNMPHost, but on a different box: the Color 4x
                    // host if any Color 4x object is set, else the Mini 11 host if that is set,
                    // else the generic Telnet host. The reference value is always read from
                    // _TelnetItem, and the write below follows the same box priority.
                    case "TelnetHost":
                        {
                            IPAddress ownip = null;
                            try
                            {
                                ownip = IPAddress.Parse((_BarnColor4xEthPoEItem != null || _BarnColor4x3GSDIItem != null || _BarnColor4xSFPItem != null ? BarnColor4xHost : _BarnMini11Item != null ? BarnMini11Host : TelnetForceHost).Text);
                            }
                            catch { }
                            if (ownip == null && _TelnetItem.TelnetHost == null)
                            {
                                break;
                            }
                            if (_TelnetItem.TelnetHost != null && ownip != null)
                            {
                                if (ownip.ToString() == _TelnetItem.TelnetHost.ToString())
                                {
                                    break;
                                }
                            }
                            if (_BarnColor4xEthPoEItem != null)
                            {
                                BarnColor4xHost.Text = _BarnColor4xEthPoEItem.TelnetHost.ToString();
                            }
                            else if (_BarnColor4x3GSDIItem != null)
                            {
                                BarnColor4xHost.Text = _BarnColor4x3GSDIItem.TelnetHost.ToString();
                            }
                            else if (_BarnColor4xSFPItem != null)
                            {
                                BarnColor4xHost.Text = _BarnColor4xSFPItem.TelnetHost.ToString();
                            }
                            else if (_BarnMini11Item != null)
                            {
                                BarnMini11Host.Text = _BarnMini11Item.TelnetHost.ToString();
                            }
                            else
                            {
                                TelnetForceHost.Text = (_TelnetItem.TelnetHost != null) ? _TelnetItem.TelnetHost.ToString() : "";
                            }
                            break;
                        }
                    // Port updates follow the same box priority as TelnetHost, without the
                    // equality check.
                    case "TelnetPort":
                        if (_BarnColor4xEthPoEItem != null)
                        {
                            BarnColor4xPort.Text = _BarnColor4xEthPoEItem.TelnetPort.ToString();
                        }
                        else if (_BarnColor4x3GSDIItem != null)
                        {
                            BarnColor4xPort.Text = _BarnColor4x3GSDIItem.TelnetPort.ToString();
                        }
                        else if (_BarnColor4xSFPItem != null)
                        {
                            BarnColor4xPort.Text = _BarnColor4xSFPItem.TelnetPort.ToString();
                        }
                        else if (_BarnMini11Item != null)
                        {
                            BarnMini11Port.Text = _BarnMini11Item.TelnetPort.ToString();
                        }
                        else
                        {
                            TelnetForcePort.Text = _TelnetItem.TelnetPort.ToString();
                        }
                        break;
                    // Each panel whose object is set refreshes its detection log. The Color 4x
                    // panel is written by each of its three objects that is set, and the last one
                    // written wins.
                    case "DetectionThread_LastLog":
                        if (_SNMPItem != null)
                        {
                            SNMPDetectionStatus.Text = _SNMPItem.DetectionThread_LastLog;
                        }
                        if (_TelnetItem != null)
                        {
                            TelnetDetectionStatus.Text = _TelnetItem.DetectionThread_LastLog;
                        }
                        if (_TSLTallyClientItem != null)
                        {
                            TSLTallyClientDetectionLog.Text = _TSLTallyClientItem.DetectionThread_LastLog;
                        }
                        if (_TSLTallyServerItem != null)
                        {
                            TSLTallyServerDetectionLog.Text = _TSLTallyServerItem.DetectionThread_LastLog;
                        }
                        if (_BarnColor4xEthPoEItem != null)
                        {
                            BarnColor4xDetectionStatus.Text = _BarnColor4xEthPoEItem.DetectionThread_LastLog;
                        }
                        if (_BarnColor4x3GSDIItem != null)
                        {
                            BarnColor4xDetectionStatus.Text = _BarnColor4x3GSDIItem.DetectionThread_LastLog;
                        }
                        if (_BarnColor4xSFPItem != null)
                        {
                            BarnColor4xDetectionStatus.Text = _BarnColor4xSFPItem.DetectionThread_LastLog;
                        }
                        if (_BarnMini11Item != null)
                        {
                            BarnMini11DetectionStatus.Text = _BarnMini11Item.DetectionThread_LastLog;
                        }
                        if (_TSLTallyClientItem != null)
                        {
                            TSLTallyClientDetectionLog.Text = _TSLTallyClientItem.DetectionThread_LastLog;
                        }
                        break;
                    // Username and password are refreshed only for a TelnetObjectBTF1x.
                    case "TelnetUsername":
                        if (_TelnetItemBTF1x != null)
                        {
                            TelnetUsername.Text = _TelnetItemBTF1x.TelnetUsername;
                        }
                        break;
                    case "TelnetPassword":
                        if (_TelnetItemBTF1x != null)
                        {
                            TelnetPassword.Text = _TelnetItemBTF1x.TelnetPassword;
                        }
                        break;
                    case "ConnectToHost":
                        if (_TSLTallyClientItem != null)
                        {
                            TSLTallyClientHost.Text = _TSLTallyClientItem.ConnectToHost;
                        }
                        break;
                    case "ConnectToPort":
                        if (_TSLTallyClientItem != null)
                        {
                            TSLTallyClientPort.Text = _TSLTallyClientItem.ConnectToPort.ToString();
                        }
                        break;
                    // Uses the same Content lookup as the TSLTallyClientItem setter; a name with
                    // no matching item leaves the selection unchanged.
                    case "ConnectToProtocol":
                        if (_TSLTallyClientItem != null)
                        {
                            foreach (ComboBoxItem ii in TSLTallyClientProtocol.Items)
                            {
                                if ((string)ii.Content == _TSLTallyClientItem.ConnectToProtocol)
                                {
                                    TSLTallyClientProtocol.SelectedItem = ii;
                                    break;
                                }
                            }
                        }
                        break;
                    case "BindToPort":
                        if (_TSLTallyServerItem != null)
                        {
                            TSLTallyServerPort.Text = _TSLTallyServerItem.BindToPort.ToString();
                        }
                        break;
                    // Uses the same Content lookup for the server's bind protocol.
                    case "BindToProtocol":
                        if (_TSLTallyServerItem != null)
                        {
                            foreach (ComboBoxItem ii in TSLTallyServerProtocol.Items)
                            {
                                if ((string)ii.Content == _TSLTallyServerItem.BindToProtocol)
                                {
                                    TSLTallyServerProtocol.SelectedItem = ii;
                                    break;
                                }
                            }
                        }
                        break;
                    // Indexes the combo items by the enum value, as the TSLTallyServerItem setter
                    // does.
                    case "GPICount":
                        if (_TSLTallyServerItem != null)
                        {
                            TSLTallyServerGPIs.SelectedItem = TSLTallyServerGPIs.Items[(int)_TSLTallyServerItem.GPICount];
                        }
                        break;
                    case "GPOCount":
                        if (_TSLTallyServerItem != null)
                        {
                            TSLTallyServerGPOs.SelectedItem = TSLTallyServerGPOs.Items[(int)_TSLTallyServerItem.GPOCount];
                        }
                        break;
                    // Client and server share this property name, so each status box whose object
                    // is set is refreshed.
                    case "TSLTallyStatus":
                        if (_TSLTallyClientItem != null)
                        {
                            TSLTallyClientStatus.Text = _TSLTallyClientItem.TSLTallyStatus;
                        }
                        if (_TSLTallyServerItem != null)
                        {
                            TSLTallyServerStatus.Text = _TSLTallyServerItem.TSLTallyStatus;
                        }
                        break;
                    // Each pcb case writes into the shared Color 4x or Mini 11 boxes from the
                    // object type named in the property name.
                    case "BarnColor4x3EthPoE_pcb_serialnumber":
                        BarnColor4x_pcb_serialnumber.Text = _BarnColor4xEthPoEItem.BarnColor4x3EthPoE_pcb_serialnumber;
                        break;
                    case "BarnColor4x3EthPoE_pcb_version":
                        BarnColor4x_pcb_version.Text = _BarnColor4xEthPoEItem.BarnColor4x3EthPoE_pcb_version;
                        break;
                    case "BarnColor4x3GSDI_pcb_serialnumber":
                        BarnColor4x_pcb_serialnumber.Text = _BarnColor4x3GSDIItem.BarnColor4x3GSDI_pcb_serialnumber;
                        break;
                    case "BarnColor4x3GSDI_pcb_version":
                        BarnColor4x_pcb_version.Text = _BarnColor4x3GSDIItem.BarnColor4x3GSDI_pcb_version;
                        break;
                    case "BarnColor_4xSFP_Flex_pcb_serialnumber":
                        BarnColor4x_pcb_serialnumber.Text = _BarnColor4xSFPItem.BarnColor_4xSFP_Flex_pcb_serialnumber;
                        break;
                    case "BarnColor_4xSFP_Flex_pcb_version":
                        BarnColor4x_pcb_version.Text = _BarnColor4xSFPItem.BarnColor_4xSFP_Flex_pcb_version;
                        break;
                    case "BarnMini11_pcb_serialnumber":
                        BarnMini11_pcb_serialnumber.Text = _BarnMini11Item.BarnMini11_pcb_serialnumber;
                        break;
                    case "BarnMini11_pcb_version":
                        BarnMini11_pcb_version.Text = _BarnMini11Item.BarnMini11_pcb_version;
                        break;
                    // Both MCU parts are rebuilt together, in the same "<dev>, revision <code>"
                    // form as the BarnMini11Item setter, read through the ISTM32 interface of
                    // _TelnetItem.
                    case "MCU_Dev":
                    case "MCU_RevCode":
                        BarnMini11_mcu_device.Text = (_TelnetItem as ISTM32).MCU_Dev + ", revision " + (_TelnetItem as ISTM32).MCU_RevCode;
                        break;
                    case "MCU_Storage":
                        BarnMini11_mcu_storage.Text = (_TelnetItem as ISTM32).MCU_Storage;
                        break;
                }
            }
            catch { }
            finally
            {
                // Lowered in finally, so the flags drop even when a case throws.
                IgnoreItem = false;
                IgnoreTelnetParametersChanged = false;
                IgnoreSNMPParametersChanged = false;
            }
        }

        #region TornetraDeviceBase
        /// <summary>
        /// The current base device, shared by most handlers; null when no device is shown.
        /// </summary>
        internal TornetraDeviceBase _DeviceBaseItem;
        /// <summary>
        /// Binds the device-wide fields. Pending MIB-II requests are dropped, and the old device's
        /// polling subscription and handler are removed before the switch. The whole fill runs
        /// under IgnoreItem, so the sys* text, logo slider and other handlers see their controls
        /// change but send nothing. IgnoreItem is lowered only after UpdateNewVersion.
        /// </summary>
        private TornetraDeviceBase DeviceBaseItem
        {
            set
            {
                if (value == _DeviceBaseItem) return;

                // Cleared first, even when the new device is null, so requests of the old device
                // never hold back updates for the new one.
                ClearRequests();
                if (_DeviceBaseItem != null)
                {
                    ((ISubscription)_DeviceBaseItem).SetSubscription(this, SubscriptionFlags.None);
                    _DeviceBaseItem.PropertyChanged -= DeviceBaseItem_PropertyChanged;
                    // When a device was shown, the logo and factory-reset groups are collapsed
                    // here; they reopen below only if the new device has those capabilities.
                    LogoParameters.Visibility = Visibility.Collapsed;
                    GroupFactoryReset.Visibility = Visibility.Collapsed;
                }
                _DeviceBaseItem = value;

                IgnoreItem = true;

                if (_DeviceBaseItem != null)
                {
                    _DeviceBaseItem.PropertyChanged += DeviceBaseItem_PropertyChanged;
                    firmwareModel.Text = _DeviceBaseItem.firmwareModel;
                    firmwareSerialNumber.Text = _DeviceBaseItem.firmwareSerialNumber;
                    ValueHardwareUptime.Text = _DeviceBaseItem.sysUptime;
                    ValueSoftwareUptime.Text = _DeviceBaseItem.swUptime;
                    // A null uptime string hides both header and value, so a device that reports
                    // no uptime shows no row.
                    if (_DeviceBaseItem.sysUptime == null)
                    {
                        HeaderHardwareUptime.Visibility = Visibility.Collapsed;
                        ValueHardwareUptime.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        HeaderHardwareUptime.Visibility = Visibility.Visible;
                        ValueHardwareUptime.Visibility = Visibility.Visible;
                    }
                    if (_DeviceBaseItem.swUptime == null)
                    {
                        HeaderSoftwareUptime.Visibility = Visibility.Collapsed;
                        ValueSoftwareUptime.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        HeaderSoftwareUptime.Visibility = Visibility.Visible;
                        ValueSoftwareUptime.Visibility = Visibility.Visible;
                    }
                    emnemaid.Text = _DeviceBaseItem.EmnemaDevice_Id;
                    // The logo group needs both the ILogo interface and LogoPresent. A later
                    // LogoPresent change is handled in DeviceBaseItem_PropertyChanged.
                    if (_DeviceBaseItem is ILogo)
                    {
                        ILogo ii = (_DeviceBaseItem as ILogo);
                        if (ii.LogoPresent)
                        {
                            LogoParameters.Visibility = Visibility.Visible;
                            logoBrightness.Value = ii.LogoBrightness;
                            logoFindMe.Value = ii.LogoFindMe;
                        }
                    }
                    if (_DeviceBaseItem is IFactoryReset)
                    {
                        GroupFactoryReset.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    firmwareModel.Text = "";
                    firmwareSerialNumber.Text = "";
                    emnemaid.Text = "";
                    HeaderHardwareUptime.Visibility = Visibility.Collapsed;
                    HeaderSoftwareUptime.Visibility = Visibility.Collapsed;
                    ValueHardwareUptime.Visibility = Visibility.Collapsed;
                    ValueSoftwareUptime.Visibility = Visibility.Collapsed;
                }

                // The MIB-II boxes are filled and enabled only for IMIBII devices. Polling is
                // requested here too, at high frequency only while the view is visible.
                IMIBII value2 = _DeviceBaseItem as IMIBII;
                if (value2 != null)
                {
                    sysContact.Text = value2.sysContact;
                    sysLocation.Text = value2.sysLocation;
                    sysName.Text = value2.sysName;
                    sysContact.IsEnabled = true;
                    sysLocation.IsEnabled = true;
                    sysName.IsEnabled = true;
                    ((ISubscription)_DeviceBaseItem).SetSubscription(this, (IsVisible ? SubscriptionFlags.FlagHighFrequencyPolling : SubscriptionFlags.None));
                }
                else
                {
                    sysContact.Text = "";
                    sysLocation.Text = "";
                    sysName.Text = "";
                    sysContact.IsEnabled = false;
                    sysLocation.IsEnabled = false;
                    sysName.IsEnabled = false;
                }
                // The firmware version row appears only for devices that implement
                // IFirmwareVersion.
                if (_DeviceBaseItem is IFirmwareVersion)
                {
                    HeaderFirmwareVersion.Visibility = Visibility.Visible;
                    firmwareVersion.Visibility = Visibility.Visible;
                    firmwareVersion.Text = (_DeviceBaseItem as IFirmwareVersion).FirmwareVersion;
                }
                else
                {
                    HeaderFirmwareVersion.Visibility = Visibility.Collapsed;
                    firmwareVersion.Visibility = Visibility.Collapsed;
                }
                // Refreshes the banner for the new device's model and version.
                UpdateNewVersion();
                IgnoreItem = false;
            }
        }
        #endregion

        /// <summary>
        /// Shows "New version available: X" when the database has an entry for the device model and
        /// VersionsCompare(device version, database version) is negative; otherwise it clears the
        /// text. For example, with a device at 2.1 and an entry of 2.3, a negative result shows
        /// "New version available: 2.3". No entry, a non-negative result, or no IFirmwareVersion
        /// gives "".
        /// </summary>
        private void UpdateNewVersion()
        {
            // A unit not identified yet (a BTF1-x before its first probe) has no model to look up.
            if (_DeviceBaseItem is IFirmwareVersion && _DeviceBaseItem.firmwareModel != null)
            {
                if (VersionChecker.FirmwareDatabase.ContainsKey(_DeviceBaseItem.firmwareModel))
                {
                    VersionChecker.JSONPV jsonpv = VersionChecker.FirmwareDatabase[_DeviceBaseItem.firmwareModel];
                    if (VersionChecker.VersionsCompare((_DeviceBaseItem as IFirmwareVersion).FirmwareVersion, jsonpv.Version) < 0)
                    {
                        NewVersion.Text = "New version available: " + jsonpv.Version;
                        return;
                    }
                }
            }
            NewVersion.Text = "";
        }

        /// <summary>
        /// Copies base-device changes into the controls under IgnoreItem, so these writes are not
        /// sent back. The SNMPItem and TelnetItem setters also call it directly with
        /// "CurrentProtocol" to refresh the connection status lines.
        /// </summary>
        private void DeviceBaseItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TornetraDeviceBase bdb = (TornetraDeviceBase)sender;
            IgnoreItem = true;
            switch (e.PropertyName)
            {
                case "firmwareModel":
                    firmwareModel.Text = bdb.firmwareModel;
                    break;
                case "firmwareSerialNumber":
                    firmwareSerialNumber.Text = bdb.firmwareSerialNumber;
                    break;
                case "EmnemaDevice_Id":
                    emnemaid.Text = bdb.EmnemaDevice_Id;
                    break;
                // The device value is shown only when no sysContact write is pending; otherwise an
                // older device value could replace text the user has just typed. After the last
                // request reports Deleted, the next notice updates the box.
                case "sysContact":
                    if (sysContactRequests.Count == 0)
                    {
                        sysContact.Text = ((IMIBII)bdb).sysContact;
                    }
                    break;
                // Same pending-request rule as sysContact.
                case "sysLocation":
                    if (sysLocationRequests.Count == 0)
                    {
                        sysLocation.Text = ((IMIBII)bdb).sysLocation;
                    }
                    break;
                // Same pending-request rule as sysContact.
                case "sysName":
                    if (sysNameRequests.Count == 0)
                    {
                        sysName.Text = ((IMIBII)bdb).sysName;
                    }
                    break;
                // A non-null CurrentProtocol means online, and the line then reads "Device online
                // to host H port P" from the last host and port used. The host part is empty when
                // no last host is known.
                case "CurrentProtocol":
                    if (_SNMPItem != null)
                    {
                        if (_SNMPItem.CurrentProtocol != null)
                        {
                            SNMPConnectionStatus.Text = "Device online to host " + _SNMPItem.SNMPLastHost?.ToString() + " port " + _SNMPItem.SNMPLastPort.ToString();
                        }
                        else
                        {
                            SNMPConnectionStatus.Text = "Device offline";
                        }
                    }
                    if (_TelnetItem != null)
                    {
                        if (_TelnetItem.CurrentProtocol != null)
                        {
                            TelnetConnectionStatus.Text = "Device online to host " + _TelnetItem.TelnetLastHost?.ToString() + " port " + _TelnetItem.TelnetLastPort.ToString();
                        }
                        else
                        {
                            TelnetConnectionStatus.Text = "Device offline";
                        }
                    }
                    break;
                // Shows or collapses the logo group as the device reports the logo appearing or
                // going away.
                case "LogoPresent":
                    ILogo lpi = bdb as ILogo;
                    LogoParameters.Visibility = lpi.LogoPresent ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case "LogoBrightness":
                    ILogo lbi = bdb as ILogo;
                    logoBrightness.Value = lbi.LogoBrightness;
                    break;
                case "LogoFindMe":
                    ILogo lfi = bdb as ILogo;
                    logoFindMe.Value = lfi.LogoFindMe;
                    break;
                // A new firmware version can change whether an update is offered, so the banner is
                // recomputed too.
                case "FirmwareVersion":
                    if (_DeviceBaseItem is IFirmwareVersion)
                    {
                        firmwareVersion.Text = (_DeviceBaseItem as IFirmwareVersion).FirmwareVersion;
                    }
                    UpdateNewVersion();
                    break;
                // Shows or hides the uptime row with each change, just as the DeviceBaseItem
                // setter does.
                case "sysUptime":
                    ValueHardwareUptime.Text = _DeviceBaseItem.sysUptime;
                    if (_DeviceBaseItem.sysUptime == null)
                    {
                        HeaderHardwareUptime.Visibility = Visibility.Collapsed;
                        ValueHardwareUptime.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        HeaderHardwareUptime.Visibility = Visibility.Visible;
                        ValueHardwareUptime.Visibility = Visibility.Visible;
                    }
                    break;
                // Same as sysUptime, for the software uptime row.
                case "swUptime":
                    ValueSoftwareUptime.Text = _DeviceBaseItem.swUptime;
                    if (_DeviceBaseItem.swUptime == null)
                    {
                        HeaderSoftwareUptime.Visibility = Visibility.Collapsed;
                        ValueSoftwareUptime.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        HeaderSoftwareUptime.Visibility = Visibility.Visible;
                        ValueSoftwareUptime.Visibility = Visibility.Visible;
                    }
                    break;
            }
            IgnoreItem = false;
        }

        /// <summary>
        /// Entry point: passes one device object to every capability setter, and each cast gives
        /// null when the object lacks that type, which clears that panel. DeviceBaseItem is set
        /// first, so the old device's pending requests are dropped before any panel is refilled,
        /// and _DeviceBaseItem already holds the new device when the SNMP and Telnet setters
        /// refresh the status lines.
        /// </summary>
        public TornetraDeviceBase Item
        {
            set
            {
                DeviceBaseItem = value;
                SNMPItem = value as SNMPObject;
                TelnetItem = value as TelnetObject;
                TelnetItemBTF1x = value as TelnetObjectBTF1x;
                TSLTallyClientItem = value as TSLTallyClient;
                TSLTallyServerItem = value as TSLTallyServer;
                BarnColor4xEthPoEItem = value as BarnColor_4xEthPoE;
                BarnColor4x3GSDIItem = value as BarnColor_4x3G_SDI;
                BarnColor4xSFPItem = value as BarnColor_4xSFP_Flex;
                BarnMini11Item = value as BarnMini11;
            }
        }

        /// <summary>
        /// A write-only switch that shows or collapses the discovery header and panel together.
        /// </summary>
        public bool SupportsEmnema
        {
            set
            {
                HeaderDiscovery.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                PanelDiscovery.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The discovery record for the shown device, or null.
        /// </summary>
        private EmNeMaDevice _EmnemaDevice;
        /// <summary>
        /// Moves the handler from the old record to the new one, then replays an "Online" change at
        /// once so the dot and label match the record's current state. With null, the dot returns
        /// to its default and the label says the device has not been seen yet.
        /// </summary>
        public EmNeMaDevice EmnemaDevice
        {
            set
            {
                if (_EmnemaDevice != null)
                {
                    _EmnemaDevice.PropertyChanged -= EmnemaDevice_PropertyChanged;
                }
                _EmnemaDevice = value;
                if (_EmnemaDevice != null)
                {
                    _EmnemaDevice.PropertyChanged += EmnemaDevice_PropertyChanged;
                    EmnemaDevice_PropertyChanged(_EmnemaDevice, new System.ComponentModel.PropertyChangedEventArgs("Online"));
                }
                else
                {
                    DiscoveryOnlineDot.Online = default;
                    DiscoveryLabel.Text = "Device not seen yet on multicast search";
                }
            }
        }

        /// <summary>
        /// Handles only Online: the dot follows its value, and the label says whether the device is
        /// visible or has disappeared from the multicast search.
        /// </summary>
        private void EmnemaDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Online":
                    DiscoveryOnlineDot.Online = _EmnemaDevice.Online;
                    if (_EmnemaDevice.Online)
                    {
                        DiscoveryLabel.Text = "Device visible on multicast search";
                    }
                    else
                    {
                        DiscoveryLabel.Text = "Device disappeared from multicast search";
                    }
                    break;
            }
        }
    }
}
