/*
 * Shows one ping client's settings and live status and writes user edits back to it. Setting Item
 * goes through a dependency property whose callback feeds the private _Item setter, which fills
 * every control from the client and then subscribes to its PropertyChanged. After that,
 * __Item_PropertyChanged copies client changes into the controls, while the control handlers copy
 * edits into the client. The IgnoreChanges flag and the late assignment of __Item stop each
 * direction from feeding the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Helpers;
using System.Net;

namespace FenroRa
{
    public partial class BarnMini05PingClientView : UserControl
    {
        /// <summary>
        /// True only while __Item_PropertyChanged is copying client values into controls, so the
        /// control handlers don't write those programmatic updates back.
        /// </summary>
        bool IgnoreChanges = false;
        /// <summary>
        /// The client shown and subscribed to; the control handlers skip writing while it is null.
        /// </summary>
        internal BarnMini05.PingClient __Item = null;
        private Dictionary<int, string> GPOs = null;

        private static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            ((BarnMini05PingClientView)d)._Item = e.NewValue as BarnMini05.PingClient;

        }

        private BarnMini05.PingClient _Item
        {
            set
            {
                if (value == __Item)
                {
                    return;
                }

                if (__Item != null)
                {
                    __Item.PropertyChanged -= __Item_PropertyChanged;



                }

                // Cleared before the controls are filled, so the change handlers fired by the
                // assignments below see null and don't push the same values back.
                __Item = null;

                if (value != null)
                {
                    // Ids are zero-based; an Id of 0 gives the header "Client 1".
                    UIGroupBox.Header = "Client " + (value.Id + 1).ToString();

                    UIRemoteHost.Text = value.Host.ToString();
                    UIConnectionStatus.Text = value.Status;

                    // ushort.MaxValue marks a missing reply and is shown as "no reply"; any other
                    // value, such as 42, is shown as "42 ms".
                    UIAverageResponseTime.Text = (value.AverageReponse == ushort.MaxValue) ? "no reply" : value.AverageReponse.ToString() + " ms";
                    UIErrorCountStatus.Text = value.FailedPings.ToString();

                    UIGPO.SelectedItem = GPOs.GetEntry((int)value.GPO);
                    UIInterval.Value = value.Interval;
                    UITimeout.Value = value.Timeout;
                    UIErrorCount.Value = value.ErrorCountTrigger;
                    UIToggleCooldown.Value = value.ToggleCooldownInterval;

                    // Assigned only after every control holds the client's values, then
                    // subscribed, so later changes arrive through __Item_PropertyChanged.
                    __Item = value;

                    __Item.PropertyChanged += __Item_PropertyChanged;

                }

            }
        }

        /// <summary>
        /// Copies the one changed property, picked by name, into its control; unlisted names are
        /// ignored, and IgnoreChanges is raised around the update.
        /// </summary>
        private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IgnoreChanges = true;

            if (e.PropertyName == "Host")
            {
                IPAddress newAddr = IPAddress.Any;

                try
                {
                    // The box is rewritten only when its parsed text differs from the client's
                    // host, so a box already showing that address is left alone; if the text
                    // doesn't parse, the exception is caught and the box stays as it is.
                    newAddr = IPAddress.Parse(UIRemoteHost.Text);

                    if (!newAddr.Equals(__Item.Host))
                    {
                        UIRemoteHost.Text = __Item.Host.ToString();
                    }
                }
                catch
                {
                }

            }

            else if (e.PropertyName == "Status")
            {
                UIConnectionStatus.Text = __Item.Status;
            }

            else if (e.PropertyName == "GPO")
            {
                UIGPO.SelectedItem = GPOs.GetEntry((int)__Item.GPO);
            }

            else if (e.PropertyName == "Interval")
            {
                UIInterval.Value = __Item.Interval;
            }

            else if (e.PropertyName == "Timeout")
            {
                UITimeout.Value = __Item.Timeout;
            }

            else if (e.PropertyName == "ErrorCountTrigger")
            {
                UIErrorCount.Value = __Item.ErrorCountTrigger;
            }

            else if (e.PropertyName == "ToggleCooldownInterval")
            {
                UIToggleCooldown.Value = __Item.ToggleCooldownInterval;
            }

            else if (e.PropertyName == "AverageReponse")
            {
                UIAverageResponseTime.Text = (__Item.AverageReponse == ushort.MaxValue) ? "no reply" : __Item.AverageReponse.ToString() + " ms";
            }

            else if (e.PropertyName == "FailedPings")
            {
                UIErrorCountStatus.Text = __Item.FailedPings.ToString();

            }
            IgnoreChanges = false;

        }

        public BarnMini05.PingClient Item
        {
            get { return (BarnMini05.PingClient)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Item.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(BarnMini05.PingClient), typeof(BarnMini05PingClientView),
                new UIPropertyMetadata(ItemChangedCallback));
        public BarnMini05PingClientView()
        {
            InitializeComponent();

            // Keys 0–3 close a GPO while the host is online, 4–7 close one while it is offline,
            // and 8–11 toggle one while offline is detected.
            GPOs = new Dictionary<int, string>();
            GPOs[0] = "GPO 1 (close on online)";
            GPOs[1] = "GPO 2 (close on online)";
            GPOs[2] = "GPO 3 (close on online)";
            GPOs[3] = "GPO 4 (close on online)";
            GPOs[4] = "!GPO 1 (close on offline)";
            GPOs[5] = "!GPO 2 (close on offline)";
            GPOs[6] = "!GPO 3 (close on offline)";
            GPOs[7] = "!GPO 4 (close on offline)";
            GPOs[8] = "toggle GPO 1 (toggles while offline detected)";
            GPOs[9] = "toggle GPO 2 (toggles while offline detected)";
            GPOs[10] = "toggle GPO 3 (toggles while offline detected)";
            GPOs[11] = "toggle GPO 4 (toggles while offline detected)";
            // Each item is a KeyValuePair<int, string>: Key is the selected value and Value is the
            // shown text.
            UIGPO.ItemsSource = GPOs;
            UIGPO.SelectedValuePath = "Key";
            UIGPO.DisplayMemberPath = "Value";

        }

        /// <summary>
        /// Writes the spinner value into the client only when a client is shown and the change came
        /// from the user; the timeout, error count and cooldown handlers below follow the same
        /// pattern.
        /// </summary>
        private void UIInterval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    __Item.Interval = (ushort)UIInterval.Value;
                }
            }

        }

        private void UITimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    __Item.Timeout = (ushort)UITimeout.Value;
                }
            }
        }



        private void UIErrorCount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    // The error count trigger is stored as a byte, while the other spinners write
                    // ushort fields.
                    __Item.ErrorCountTrigger = (byte)UIErrorCount.Value;
                }
            }

        }

        private void UIToggleCooldown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    __Item.ToggleCooldownInterval = (ushort)UIToggleCooldown.Value;
                }
            }
        }

        /// <summary>
        /// Empty text stands for IPAddress.Any; text that parses clears the red border and goes to
        /// the client, while text that throws turns the border red and leaves the client unchanged.
        /// The border is updated even while IgnoreChanges is set.
        /// </summary>
        private void UIRemoteHost_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                IPAddress address = IPAddress.Any;

                if (UIRemoteHost.Text != "")
                {
                    address = IPAddress.Parse(UIRemoteHost.Text);
                }

                UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Transparent);

                if (__Item != null)
                {
                    if (!IgnoreChanges)
                    {
                        __Item.Host = address;
                    }
                }
            }
            catch (Exception)
            {
                UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Red);

            }
        }

        private void UIGPO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__Item != null)
            {
                if (!IgnoreChanges)
                {
                    // The selected item is one of the GPOs entries, so its int key converts
                    // directly to the mode; picking "!GPO 2 (close on offline)" stores key 5.
                    __Item.GPO = (BarnMini05.PingClient.eGPO)((KeyValuePair<int, string>)UIGPO.SelectedItem).Key;
                }
            }
        }
    }
}
