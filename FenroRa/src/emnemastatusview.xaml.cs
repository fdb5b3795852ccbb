/*
 * Shows a device's network status as three text properties, IPConfig, ResolvConf and Routes.
 * PropertyChanged is raised only when a text actually changes. The text comes either from an
 * EmNeMaDevice's three events or from a TornetraDeviceBase that implements INetworkConfig with
 * native support, through its PropertyChanged. Both sources feed the same three handlers. Each
 * setter detaches the old source, blanks the text if neither source remains, attaches the new one
 * and pushes its current values at once. The Tornetra device is subscribed with WindowsTab only
 * while the control is visible.
 */
using FenroRa.Properties;
using libemnema;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System;
using System.Net.Cache;

namespace FenroRa
{
    /// <summary>
    /// Lógica de interacción para EmNeMaStatusView.xaml
    /// </summary>
    public partial class EmNeMaStatusView : UserControl, INotifyPropertyChanged
    {
        internal EmNeMaDevice RealEmnema;
        internal TornetraDeviceBase RealTornetraDevice;
        /// <summary>
        /// Non-null only while the current Tornetra device implements INetworkConfig;
        /// RealTornetraDevice_PropertyChanged depends on it.
        /// </summary>
        internal INetworkConfig RealTornetraDeviceNetworkConfig;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public EmNeMaDevice Emnema
        {
            set
            {
                // Reassigning the same device returns here, so its handlers are never attached
                // twice.
                if (value == RealEmnema) return;
                if (RealEmnema != null)
                {
                    RealEmnema.DeviceIPConfig -= emnemaDevice_DeviceIPConfig;
                    RealEmnema.DeviceResolvConf -= emnemaDevice_DeviceResolvConf;
                    RealEmnema.DeviceRoute -= emnemaDevice_DeviceRoute;
                    RealEmnema = null; ;
                }
                // The texts are blanked with empty inputs only if no Tornetra device is also
                // shown. Otherwise its text stays until the new source overwrites it.
                if (RealEmnema == null && RealTornetraDevice == null)
                {
                    emnemaDevice_DeviceIPConfig(RealEmnema, new EmNeMaDevice.EventIPconfigArgs(new List<EmNeMaDeviceIPNetwork>()));
                    emnemaDevice_DeviceResolvConf(RealEmnema, new EmNeMaDevice.EventStringArgs(""));
                    emnemaDevice_DeviceRoute(RealEmnema, new EmNeMaDevice.EventRoutesArgs(new List<EmNeMaDeviceRoute>()));
                }
                RealEmnema = value;
                if (RealEmnema != null)
                {
                    RealEmnema.DeviceIPConfig += emnemaDevice_DeviceIPConfig;
                    RealEmnema.DeviceResolvConf += emnemaDevice_DeviceResolvConf;
                    RealEmnema.DeviceRoute += emnemaDevice_DeviceRoute;

                    // Current values are pushed now, so the view fills at once rather than waiting
                    // for the next event.
                    emnemaDevice_DeviceIPConfig(RealEmnema, new EmNeMaDevice.EventIPconfigArgs(RealEmnema.IPConfig));
                    emnemaDevice_DeviceResolvConf(RealEmnema, new EmNeMaDevice.EventStringArgs(RealEmnema.ResolvConf));
                    emnemaDevice_DeviceRoute(RealEmnema, new EmNeMaDevice.EventRoutesArgs(RealEmnema.Routes));
                }
            }
        }

        public TornetraDeviceBase TornetraDevice
        {
            set
            {
                if (value == RealTornetraDevice) return;
                if (RealTornetraDeviceNetworkConfig != null)
                {
                    TornetraDeviceBase OldTornetraDevice = RealTornetraDevice;
                    RealTornetraDevice.PropertyChanged -= RealTornetraDevice_PropertyChanged;
                    ((ISubscription)OldTornetraDevice).SetSubscription(this, SubscriptionFlags.None);
                    RealTornetraDevice = null;
                }
                // Same blanking rule as in the Emnema setter, checked from the Tornetra side.
                if (RealEmnema == null && RealTornetraDevice == null)
                {
                    emnemaDevice_DeviceIPConfig(RealEmnema, new EmNeMaDevice.EventIPconfigArgs(new List<EmNeMaDeviceIPNetwork>()));
                    emnemaDevice_DeviceResolvConf(RealEmnema, new EmNeMaDevice.EventStringArgs(""));
                    emnemaDevice_DeviceRoute(RealEmnema, new EmNeMaDevice.EventRoutesArgs(new List<EmNeMaDeviceRoute>()));
                }
                RealTornetraDevice = value;
                // The cast is assigned inside the test. A device that is not INetworkConfig leaves
                // the config null and gets no handler and no subscription.
                if ((RealTornetraDeviceNetworkConfig = RealTornetraDevice as INetworkConfig) != null)
                {
                    RealTornetraDevice.PropertyChanged += RealTornetraDevice_PropertyChanged;

                    // Without native support no text is taken from this device. The subscription
                    // below is still set to WindowsTab or None depending on visibility.
                    if (RealTornetraDeviceNetworkConfig.EmnemaNativeSupport)
                    {
                        emnemaDevice_DeviceIPConfig(RealEmnema, new EmNeMaDevice.EventIPconfigArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusIP));
                        emnemaDevice_DeviceResolvConf(RealEmnema, new EmNeMaDevice.EventStringArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusResolveConf));
                        emnemaDevice_DeviceRoute(RealEmnema, new EmNeMaDevice.EventRoutesArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusRoute));
                    }
                    ((ISubscription)RealTornetraDevice).SetSubscription(this, this.IsVisible ? SubscriptionFlags.WindowsTab : SubscriptionFlags.None);
                }
            }
        }
        private void RealTornetraDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events unless the current device has native support. Property names other
            // than the three status ones fall through with no effect.
            if (RealTornetraDeviceNetworkConfig == null) return;
            if (!RealTornetraDeviceNetworkConfig.EmnemaNativeSupport) return;
            if (e.PropertyName == "EmnemaStatusIP")
            {
                emnemaDevice_DeviceIPConfig(RealEmnema, new EmNeMaDevice.EventIPconfigArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusIP));
            }
            else
            if (e.PropertyName == "EmnemaStatusResolveConf")
            {
                emnemaDevice_DeviceResolvConf(RealEmnema, new EmNeMaDevice.EventStringArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusResolveConf));
            }
            else
            if (e.PropertyName == "EmnemaStatusRoute")
            {
                emnemaDevice_DeviceRoute(RealEmnema, new EmNeMaDevice.EventRoutesArgs(RealTornetraDeviceNetworkConfig.EmnemaStatusRoute));
            }
        }

        public string Routes { get; internal set; }
        private void emnemaDevice_DeviceRoute(object sender, EmNeMaDevice.EventRoutesArgs e)
        {
            // One line per route, each ended with CRLF, so two routes give two lines and an empty
            // list gives "". The setters pass an empty list to clear the view.
            string NText = "";
            foreach (EmNeMaDeviceRoute route in e.Routes)
            {
                NText += route.ToString() + "\r\n";
            }

            // Comparing first avoids raising PropertyChanged when the route text is unchanged.
            if (Routes != NText)
            {
                Routes = NText;
                NotifyPropertyChanged("Routes");
            }
        }
        public string ResolvConf { get; internal set; }
        private void emnemaDevice_DeviceResolvConf(object sender, EmNeMaDevice.EventStringArgs e)
        {
            // Formatting is left to ResolvConfToString; the setters pass an empty string to clear
            // this text.
            string NewText = EmNeMaDevice.ResolvConfToString(e.String);

            if (ResolvConf != NewText)
            {
                ResolvConf = NewText;
                NotifyPropertyChanged("ResolvConf");
            }
        }
        public string IPConfig { get; internal set; }
        private void emnemaDevice_DeviceIPConfig(object sender, EmNeMaDevice.EventIPconfigArgs e)
        {
            // Built the same way as Routes: one CRLF-terminated line per network.
            string NText = "";
            foreach (EmNeMaDeviceIPNetwork Net in e.IPConfig)
            {
                NText += Net.ToString() + "\r\n";
            }
            if (IPConfig != NText)
            {
                IPConfig = NText;
                NotifyPropertyChanged("IPConfig");
            }
        }

        public EmNeMaStatusView()
        {
            // Starting at "" gives bindings empty text and lets the first handler compare against
            // a string.
            Routes = "";
            ResolvConf = "";
            IPConfig = "";
            InitializeComponent();
        }

        /// <summary>
        /// Switches the Tornetra subscription between WindowsTab and None as the control is shown
        /// or hidden; an Emnema source has no subscription to update.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RealTornetraDevice != null)
                ((ISubscription)RealTornetraDevice).SetSubscription(this, this.IsVisible? SubscriptionFlags.WindowsTab : SubscriptionFlags.None);
        }
    }

}
