/*
 * Implements a WPF user control that shows and edits the state of one audio card through the IAPI1
 * interface. An item is attached through the Item dependency property, whose callback forwards to
 * the private _Item setter. That setter fills every control from the item, then subscribes to the
 * item's PropertyChanged and routing-collection events so later device changes flow back into the
 * view. User selections go the other way: the selection handlers write to the item, but only while
 * __Item is set and IgnoreChanges is false. IgnoreChanges is the shared guard that keeps
 * code-driven selection updates from being sent back to the device. The constructor builds the
 * 64-row MADI routing grids and the 8-row analog grid, whose combo boxes are tracked in per-block
 * dictionaries keyed by channel index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CaldaDor;
using Helpers;


namespace FenroRa
{
    /// <summary>
    /// Interaction logic for AA_MADI.xaml
    /// </summary>
    public partial class AA_MADI : UserControl
    {
        /// <summary>
        /// Groups two IAPI1 instances. Each one can be attached to a separate AA_MADI control
        /// through its Item property.
        /// </summary>
        public interface IAPI1_Cards
        {
            AA_MADI.IAPI1 AA_MADI_0 { get; }
            AA_MADI.IAPI1 AA_MADI_1 { get; }
        }

        /// <summary>
        /// The contract this control binds to. PropertyChanged is matched by literal property-name
        /// strings in __Item_PropertyChanged, so renaming a property here also means updating the
        /// matching string there, or the view silently stops refreshing that value.
        /// </summary>
        public interface IAPI1 : INotifyPropertyChanged
        {
            /// <summary>
            /// Called with this control as the source. It receives MATRIXSTATUS while the control
            /// is visible and NONE when the control is hidden or detached.
            /// </summary>
            void SetSubscription(object source, SubscriptionFlags what);
            /// <summary>
            /// The four Input_Port_* values are handed to the InputMADI1Source to InputMADI4Source
            /// controls when an item is attached.
            /// </summary>
            CaldaDor.Matrix.OutputPort Input_Port_MADI1 { get; }
            CaldaDor.Matrix.OutputPort Input_Port_MADI2 { get; }
            CaldaDor.Matrix.OutputPort Input_Port_MADI3 { get; }
            CaldaDor.Matrix.OutputPort Input_Port_MADI4 { get; }
            /// <summary>
            /// The four Output_Port_* values, together with OutputPorts, are passed to
            /// MatrixOutputMADI1 to MatrixOutputMADI4 through SetItems.
            /// </summary>
            CaldaDor.Matrix.InputPort Output_Port_MADI1 { get; }
            CaldaDor.Matrix.InputPort Output_Port_MADI2 { get; }
            CaldaDor.Matrix.InputPort Output_Port_MADI3 { get; }
            CaldaDor.Matrix.InputPort Output_Port_MADI4 { get; }
            ReadOnlyObservableCollection<CaldaDor.Matrix.OutputPort> OutputPorts { get; }
            /// <summary>
            /// The enum values of ClockRange, the output clocks and the channel counts are cast to
            /// int and used directly as keys into the constructor's lookup dictionaries, so those
            /// numeric values must stay in step with the keys.
            /// </summary>
            eAPI1_ClockRange ClockRange { get; set; }
            eAPI1_ClockSource ClockSource { get; set; }
            eAPI1_Clock Output_Clock_MADI1 { get; set; }
            eAPI1_Clock Output_Clock_MADI2 { get; set; }
            eAPI1_Clock Output_Clock_MADI3 { get; set; }
            eAPI1_Clock Output_Clock_MADI4 { get; set; }
            eAPI1_ChannelCount Output_ChannelCount_MADI1 { get; set; }
            eAPI1_ChannelCount Output_ChannelCount_MADI2 { get; set; }
            eAPI1_ChannelCount Output_ChannelCount_MADI3 { get; set; }
            eAPI1_ChannelCount Output_ChannelCount_MADI4 { get; set; }
            /// <summary>
            /// Maps a destination (block, channel) to its source (block, channel). A destination
            /// with no entry is shown as routed from itself. Add and Replace notifications from
            /// this collection update the matching pair of combo boxes.
            /// </summary>
            Helpers.ObservableDictionary<KeyValuePair<eAPI1_AudioBlock, uint>, KeyValuePair<eAPI1_AudioBlock, uint>> Output_Channel_Routing { get; }
            /// <summary>
            /// Called by the routing combo handlers with the destination taken from the combo's Tag
            /// and the source taken from the selected block and channel.
            /// </summary>
            void Output_Channel_SetSource(eAPI1_AudioBlock DestinationBlock, uint DestinationChannel, eAPI1_AudioBlock SourceBlock, uint SourceChannel);
            /// <summary>
            /// State and StateText are always shown together, formatted as "(State) StateText".
            /// </summary>
            uint State { get; }
            string StateText { get; }
            /// <summary>
            /// Rendered as a comma-separated hex list in UIFPGAStatus whenever it changes.
            /// </summary>
            byte[] StatusArray { get; }
            CaldaDor.HardwareTypeInstance.ESignalDetected Input_SignalDetected_MADI1 { get; }
            CaldaDor.HardwareTypeInstance.ESignalDetected Input_SignalDetected_MADI2 { get; }
            CaldaDor.HardwareTypeInstance.ESignalDetected Input_SignalDetected_MADI3 { get; }
            CaldaDor.HardwareTypeInstance.ESignalDetected Input_SignalDetected_MADI4 { get; }
            /// <summary>
            /// When an input is not locked, its channel count and clock are shown as "N/A", and
            /// their own change notifications are ignored until the lock state changes.
            /// </summary>
            bool Input_Locked_MADI1 { get; }
            bool Input_Locked_MADI2 { get; }
            bool Input_Locked_MADI3 { get; }
            bool Input_Locked_MADI4 { get; }
            bool Input_Synced_MADI1 { get; }
            bool Input_Synced_MADI2 { get; }
            bool Input_Synced_MADI3 { get; }
            bool Input_Synced_MADI4 { get; }
            eAPI1_Clock Input_Clock_MADI1 { get; }
            eAPI1_Clock Input_Clock_MADI2 { get; }
            eAPI1_Clock Input_Clock_MADI3 { get; }
            eAPI1_Clock Input_Clock_MADI4 { get; }
            eAPI1_ChannelCount Input_ChannelCount_MADI1 { get; }
            eAPI1_ChannelCount Input_ChannelCount_MADI2 { get; }
            eAPI1_ChannelCount Input_ChannelCount_MADI3 { get; }
            eAPI1_ChannelCount Input_ChannelCount_MADI4 { get; }
            /// <summary>
            /// Each level is read as dBFS. It is converted to a meter percentage by
            /// AudioLevelToProcent and also shown as text with a " dBFS" suffix.
            /// </summary>
            Int16 AudioLevel_Input1 { get; }
            Int16 AudioLevel_Input2 { get; }
            Int16 AudioLevel_Input3 { get; }
            Int16 AudioLevel_Input4 { get; }
            Int16 AudioLevel_Input5 { get; }
            Int16 AudioLevel_Input6 { get; }
            Int16 AudioLevel_Input7 { get; }
            Int16 AudioLevel_Input8 { get; }
            Int16 AudioLevel_Output1 { get; }
            Int16 AudioLevel_Output2 { get; }
            Int16 AudioLevel_Output3 { get; }
            Int16 AudioLevel_Output4 { get; }
            Int16 AudioLevel_Output5 { get; }
            Int16 AudioLevel_Output6 { get; }
            Int16 AudioLevel_Output7 { get; }
            Int16 AudioLevel_Output8 { get; }
            String FirmwareVersion { get; }
            void AudioCardReset();
            void AudioCardPurge();
            void AudioCardStartPull();
            void AudioCardStopPull();
            /// <summary>
            /// The port names replace the default MADI labels in the setup labels, the matrix tab
            /// headers, the clock-source list and every source-block combo box.
            /// </summary>
            String NamePort1 { get; }
            String NamePort2 { get; }
            String NamePort3 { get; }
            String NamePort4 { get; }
        }

        /// <summary>
        /// The numeric values double as item indices in the source-block combo boxes and as the
        /// block part of each combo box's Tag. For example, Analog = 4 is the fifth entry, "Analog
        /// Inputs".
        /// </summary>
        public enum eAPI1_AudioBlock
        {
            MADI_1 = 0,
            MADI_2 = 1,
            MADI_3 = 2,
            MADI_4 = 3,
            Analog = 4,
        }

        /// <summary>
        /// The values are the channel counts themselves (56 and 64), which are also the keys of
        /// UIOutputChannels_Source.
        /// </summary>
        public enum eAPI1_ChannelCount
        {
            _56Ch = 56,
            _64Ch = 64,
        }

        /// <summary>
        /// The values are the rates in kHz (48 and 96), which are also the keys of
        /// UIOutputClock_Source.
        /// </summary>
        public enum eAPI1_Clock
        {
            _48KHz = 48,
            _96KHz = 96,
        }

        /// <summary>
        /// The values 0 and 1 are the keys of UIClockRange_Source.
        /// </summary>
        public enum eAPI1_ClockRange
        {
            _1FS = 0,
            _2FS = 1,
        }

        /// <summary>
        /// The values 0 to 5 are used directly as the item index in UIClockSource, whose items are
        /// added in that same key order. MADI_1 to MADI_4 (indices 2 to 5) are the items that
        /// NamesChanged relabels.
        /// </summary>
        public enum eAPI1_ClockSource
        {
            Internal_44_1KHz = 0,
            Internal_48KHz = 1,
            MADI_1 = 2,
            MADI_2 = 3,
            MADI_3 = 4,
            MADI_4 = 5,
        }


        /// <summary>
        /// Registers Item so it can be set from XAML or bindings. Every change of the property
        /// value goes through ItemChangedCallback to the _Item setter.
        /// </summary>
        static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(IAPI1), typeof(AA_MADI), new UIPropertyMetadata(ItemChangedCallback));
        /// <summary>
        /// The "as" cast turns a value that is not an IAPI1 into null, so assigning one detaches
        /// the current item instead of throwing.
        /// </summary>
        static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AA_MADI)d)._Item = e.NewValue as IAPI1;
        }

        /// <summary>
        /// Copies the cached display name for one source block into the item at that index of every
        /// source-block combo box. This relies on the constructor having added the block items in
        /// key order to every one of these combo boxes.
        /// </summary>
        void NamesChanged_SourceBlock(int sourceblock)
        {
            // There are 64 destination rows per MADI grid, so this covers every MADI source-block
            // combo box.
            for (int c = 0; c < 64; c++)
            {
                ((System.Windows.Controls.ComboBoxItem)(MADI1OutputSourceBlock[c].Items[sourceblock])).Content = UIOutputBlocks_Source[sourceblock];
                ((System.Windows.Controls.ComboBoxItem)(MADI2OutputSourceBlock[c].Items[sourceblock])).Content = UIOutputBlocks_Source[sourceblock];
                ((System.Windows.Controls.ComboBoxItem)(MADI3OutputSourceBlock[c].Items[sourceblock])).Content = UIOutputBlocks_Source[sourceblock];
                ((System.Windows.Controls.ComboBoxItem)(MADI4OutputSourceBlock[c].Items[sourceblock])).Content = UIOutputBlocks_Source[sourceblock];
            }
            // The analog grid has only 8 rows, so its dictionary holds keys 0 to 7.
            for (int c = 0; c < 8; c++)
            {
                ((System.Windows.Controls.ComboBoxItem)(AnalogOutputSourceBlock[c].Items[sourceblock])).Content = UIOutputBlocks_Source[sourceblock];
            }
        }
        /// <summary>
        /// Re-reads the four port names and, for each one that differs from the cached value in
        /// UIOutputBlocks_Source, updates the cache and every place the name is shown. On the first
        /// call after attach, the cache still holds the constructor's defaults such as "(0) MADI
        /// Input #1", so any different name is applied.
        /// </summary>
        void NamesChanged()
        {
            // Port 1 corresponds to source-block index 0 and clock-source index 2. The other ports
            // follow the same offsets, up to index 3 and clock-source index 5.
            if (UIOutputBlocks_Source[0] != __Item.NamePort1)
            {
                UIOutputBlocks_Source[0] = __Item.NamePort1;
                this.SetupLabelInputMADI1.Content = __Item.NamePort1;
                // The return label, tab header and clock-source entry all derive from the same
                // name. For a port named "Stage", they show "Stage return", "Stage matrix" and
                // "Stage".
                this.SetupLabelOutputMADI1.Content = __Item.NamePort1 + " return";
                this.HeaderMADI1.Header = __Item.NamePort1 + " matrix";
                NamesChanged_SourceBlock(0);
                ((ComboBoxItem)this.UIClockSource.Items[2]).Content = __Item.NamePort1;
            }
            if (UIOutputBlocks_Source[1] != __Item.NamePort2)
            {
                UIOutputBlocks_Source[1] = __Item.NamePort2;
                this.SetupLabelInputMADI2.Content = __Item.NamePort2;
                this.SetupLabelOutputMADI2.Content = __Item.NamePort2 + " return";
                this.HeaderMADI2.Header = __Item.NamePort2 + " matrix";
                NamesChanged_SourceBlock(1);
                ((ComboBoxItem)this.UIClockSource.Items[3]).Content = __Item.NamePort2;
            }
            if (UIOutputBlocks_Source[2] != __Item.NamePort3)
            {
                UIOutputBlocks_Source[2] = __Item.NamePort3;
                this.SetupLabelInputMADI3.Content = __Item.NamePort3;
                this.SetupLabelOutputMADI3.Content = __Item.NamePort3 + " return";
                this.HeaderMADI3.Header = __Item.NamePort3 + " matrix";
                NamesChanged_SourceBlock(2);
                ((ComboBoxItem)this.UIClockSource.Items[4]).Content = __Item.NamePort3;
            }
            if (UIOutputBlocks_Source[3] != __Item.NamePort4)
            {
                UIOutputBlocks_Source[3] = __Item.NamePort4;
                this.SetupLabelInputMADI4.Content = __Item.NamePort4;
                this.SetupLabelOutputMADI4.Content = __Item.NamePort4 + " return";
                this.HeaderMADI4.Header = __Item.NamePort4 + " matrix";
                NamesChanged_SourceBlock(3);
                ((ComboBoxItem)this.UIClockSource.Items[5]).Content = __Item.NamePort4;
            }
            // Saves and restores IgnoreChanges rather than clearing it, because this method is
            // also called from __Item_PropertyChanged and from the attach path, where the caller's
            // guard must survive. While it is true, the selection changes below are not written
            // back to the device.
            bool ignoreChanges = IgnoreChanges;
            this.IgnoreChanges = true;
            // Re-applies the routing selections and the clock-source index after the item texts
            // may have been replaced.
            UpdateMatrixSelectItems();
            this.UIClockSource.SelectedIndex = (int)__Item.ClockSource;
            IgnoreChanges = ignoreChanges;
        }

        /// <summary>
        /// Pushes the whole routing table from the item into the combo boxes: 4 × 64 MADI
        /// destinations plus 8 analog ones. It relies on the caller holding IgnoreChanges true;
        /// otherwise every change would be sent back through Output_Channel_SetSource.
        /// </summary>
        void UpdateMatrixSelectItems()
        {
            // Increments the enum itself, visiting MADI_1 to MADI_4 (0 to 3) and stopping before
            // Analog, which is handled by the loop further down.
            for (eAPI1_AudioBlock c = 0; c < eAPI1_AudioBlock.Analog; c++)
            {
                for (uint n = 0; n < 64; n++)
                {
                    KeyValuePair<eAPI1_AudioBlock, uint> src = new KeyValuePair<eAPI1_AudioBlock, uint>(c, n);
                    KeyValuePair<eAPI1_AudioBlock, uint> ch;
                    // When no routing entry exists for a destination, it is shown as fed by the
                    // same block and channel. For example, MADI_2 channel 5 with no entry displays
                    // block index 1, "Channel 6".
                    if (__Item.Output_Channel_Routing.ContainsKey(src))
                        ch = __Item.Output_Channel_Routing[src];
                    else
                        ch = src;
                    switch (c)
                    {
                        case eAPI1_AudioBlock.MADI_1:
                            {
                                // The block is selected before the channel. A changed
                                // SelectedIndex raises cb_SourceBlock_Changed, which swaps the
                                // channel combo to the 8- or 64-entry list, so the channel entry
                                // chosen next belongs to the list the combo is now using.
                                this.MADI1OutputSourceBlock[(Int32)n].SelectedIndex = (int)ch.Key;
                                // Analog sources pick from the 8-entry list and MADI sources from
                                // the 64-entry list. An index is used as the key, so source
                                // channel 0 shows "Channel 1".
                                this.MADI1OutputSourceChannel[(Int32)n].SelectedItem = (ch.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)ch.Value) : UIOutputChannels_Source64.GetEntry((int)ch.Value);
                            }
                            break;
                        case eAPI1_AudioBlock.MADI_2:
                            {
                                this.MADI2OutputSourceBlock[(Int32)n].SelectedIndex = (int)ch.Key;
                                this.MADI2OutputSourceChannel[(Int32)n].SelectedItem = (ch.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)ch.Value) : UIOutputChannels_Source64.GetEntry((int)ch.Value);
                            }
                            break;
                        case eAPI1_AudioBlock.MADI_3:
                            {
                                this.MADI3OutputSourceBlock[(Int32)n].SelectedIndex = (int)ch.Key;
                                this.MADI3OutputSourceChannel[(Int32)n].SelectedItem = (ch.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)ch.Value) : UIOutputChannels_Source64.GetEntry((int)ch.Value);
                            }
                            break;
                        case eAPI1_AudioBlock.MADI_4:
                            {
                                this.MADI4OutputSourceBlock[(Int32)n].SelectedIndex = (int)ch.Key;
                                this.MADI4OutputSourceChannel[(Int32)n].SelectedItem = (ch.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)ch.Value) : UIOutputChannels_Source64.GetEntry((int)ch.Value);
                            }
                            break;
                    }
                }
            }
            // The analog destinations use the same lookup and identity default, but with channel
            // indices 0 to 7.
            for (uint n = 0; n < 8; n++)
            {
                KeyValuePair<eAPI1_AudioBlock, uint> src = new KeyValuePair<eAPI1_AudioBlock, uint>(eAPI1_AudioBlock.Analog, n);
                KeyValuePair<eAPI1_AudioBlock, uint> ch;
                if (__Item.Output_Channel_Routing.ContainsKey(src))
                    ch = __Item.Output_Channel_Routing[src];
                else
                    ch = src;
                // Same block-then-channel order as the MADI rows, for the same reason.
                this.AnalogOutputSourceBlock[(Int32)n].SelectedIndex = (int)ch.Key;
                this.AnalogOutputSourceChannel[(Int32)n].SelectedItem = (ch.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)ch.Value) : UIOutputChannels_Source64.GetEntry((int)ch.Value);
            }
        }

        /// <summary>
        /// Maps a dBFS level to a meter percentage. Levels at or below -120 give 0, levels from
        /// -119 to -70 give a floor of 2, and higher levels rise linearly from 2 at -70 to 100 at
        /// 0.
        /// </summary>
        double AudioLevelToProcent(int dbFS)
        {
            if (dbFS <= -120)
                return 0;
            if (dbFS <= -70)
                return 2;
            // The divisor 0.7 makes the division floating point. For -35: (35 / 0.7) = 50, 50 × 98
            // / 100 = 49, plus 2 gives 51. For 0: 100 × 0.98 + 2 = 100. Positive levels give more
            // than 100, for example +10 gives about 114.
            return ((dbFS + 70) / 0.7 * (100 - 2)/100) + 2;
        }



        /// <summary>
        /// Detaches the previous item, then attaches the new one. The order of the steps matters:
        /// selections are pushed into the controls while __Item is still null, and only afterwards
        /// is __Item set and the events hooked.
        /// </summary>
        IAPI1 _Item
        {
            set
            {
                // Assigning the item that is already attached does nothing, so there is no
                // re-subscription and no full refresh.
                if (value == __Item)
                    return;
                // Detaching clears the matrix views and the input-source views, unhooks both event
                // handlers so the old item no longer drives this control, and sets the old item's
                // subscription to NONE.
                if (__Item != null)
                {
                    this.MatrixOutputMADI1.SetItems(null, null);
                    this.MatrixOutputMADI2.SetItems(null, null);
                    this.MatrixOutputMADI3.SetItems(null, null);
                    this.MatrixOutputMADI4.SetItems(null, null);
                    InputMADI1Source.Item = null;
                    InputMADI2Source.Item = null;
                    InputMADI3Source.Item = null;
                    InputMADI4Source.Item = null;
                    __Item.Output_Channel_Routing.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Output_Channel_Routing_CollectionChanged);
                    __Item.PropertyChanged -= new PropertyChangedEventHandler(__Item_PropertyChanged);
                    __Item.SetSubscription(this, SubscriptionFlags.NONE);
                }
                // Clearing __Item before filling the controls makes every selection handler's
                // "__Item != null" check fail. As a result, the initial SelectedItem assignments
                // below are not written back to the new item.
                __Item = null;
                if (value != null)
                {
                    // The subscription level follows visibility, the same rule
                    // UserControl_IsVisibleChanged applies later.
                    value.SetSubscription(this, this.IsVisible ? SubscriptionFlags.MATRIXSTATUS : SubscriptionFlags.NONE);
                    InputMADI1Source.Item = value.Input_Port_MADI1;
                    InputMADI2Source.Item = value.Input_Port_MADI2;
                    InputMADI3Source.Item = value.Input_Port_MADI3;
                    InputMADI4Source.Item = value.Input_Port_MADI4;
                    // The enum value cast to int is the dictionary key. A ClockRange of _2FS gives
                    // key 1, which is "2 FS".
                    this.UIClockRange.SelectedItem = UIClockRange_Source.GetEntry((int)value.ClockRange);
                    this.UIOutputMADI1Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)value.Output_Clock_MADI1);
                    this.UIOutputMADI2Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)value.Output_Clock_MADI2);
                    this.UIOutputMADI3Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)value.Output_Clock_MADI3);
                    this.UIOutputMADI4Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)value.Output_Clock_MADI4);
                    // Channel counts use their numeric value as the key. _56Ch gives key 56, which
                    // is "56 Channels".
                    this.UIOutputMADI1Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)value.Output_ChannelCount_MADI1);
                    this.UIOutputMADI2Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)value.Output_ChannelCount_MADI2);
                    this.UIOutputMADI3Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)value.Output_ChannelCount_MADI3);
                    this.UIOutputMADI4Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)value.Output_ChannelCount_MADI4);
                    // Shows the numeric state in parentheses, followed by its text.
                    this.UIState.Content = "(" + value.State + ") " + value.StateText;
                    // A locked input shows its channel count and rate as numbers in the present
                    // brush. An unlocked one shows "N/A" in the missing brush. The rate is the
                    // enum's kHz value, for example 48.
                    if (value.Input_Locked_MADI1)
                    {
                        this.SetupInputMADI1Ch.Content = (int)value.Input_ChannelCount_MADI1;
                        this.SetupInputMADI1Ch.Foreground = SignalPresentBrush;
                        this.SetupInputMADI1Rate.Content = (int)value.Input_Clock_MADI1;
                        this.SetupInputMADI1Rate.Foreground = SignalPresentBrush;
                    }
                    else
                    {
                        this.SetupInputMADI1Ch.Content = "N/A";
                        this.SetupInputMADI1Ch.Foreground = SignalMissingBrush;
                        this.SetupInputMADI1Rate.Content = "N/A";
                        this.SetupInputMADI1Rate.Foreground = SignalMissingBrush;
                    }
                    if (value.Input_Locked_MADI2)
                    {
                        this.SetupInputMADI2Ch.Content = (int)value.Input_ChannelCount_MADI2;
                        this.SetupInputMADI2Ch.Foreground = SignalPresentBrush;
                        this.SetupInputMADI2Rate.Content = (int)value.Input_Clock_MADI2;
                        this.SetupInputMADI2Rate.Foreground = SignalPresentBrush;
                    }
                    else
                    {
                        this.SetupInputMADI2Ch.Content = "N/A";
                        this.SetupInputMADI2Ch.Foreground = SignalMissingBrush;
                        this.SetupInputMADI2Rate.Content = "N/A";
                        this.SetupInputMADI2Rate.Foreground = SignalMissingBrush;
                    }
                    if (value.Input_Locked_MADI3)
                    {
                        this.SetupInputMADI3Ch.Content = (int)value.Input_ChannelCount_MADI3;
                        this.SetupInputMADI3Ch.Foreground = SignalPresentBrush;
                        this.SetupInputMADI3Rate.Content = (int)value.Input_Clock_MADI3;
                        this.SetupInputMADI3Rate.Foreground = SignalPresentBrush;
                    }
                    else
                    {
                        this.SetupInputMADI3Ch.Content = "N/A";
                        this.SetupInputMADI3Ch.Foreground = SignalMissingBrush;
                        this.SetupInputMADI3Rate.Content = "N/A";
                        this.SetupInputMADI3Rate.Foreground = SignalMissingBrush;
                    }
                    if (value.Input_Locked_MADI4)
                    {
                        this.SetupInputMADI4Ch.Content = (int)value.Input_ChannelCount_MADI4;
                        this.SetupInputMADI4Ch.Foreground = SignalPresentBrush;
                        this.SetupInputMADI4Rate.Content = (int)value.Input_Clock_MADI4;
                        this.SetupInputMADI4Rate.Foreground = SignalPresentBrush;
                    }
                    else
                    {
                        this.SetupInputMADI4Ch.Content = "N/A";
                        this.SetupInputMADI4Ch.Foreground = SignalMissingBrush;
                        this.SetupInputMADI4Rate.Content = "N/A";
                        this.SetupInputMADI4Rate.Foreground = SignalMissingBrush;
                    }
                    // The first arrow reflects signal detection through SignalPresentToBrush,
                    // which has three outcomes, unlike the lock and sync arrows that have two.
                    this.SetupArrow1InputMADI1.Stroke = SignalPresentToBrush(value.Input_SignalDetected_MADI1);
                    this.SetupArrow1InputMADI2.Stroke = SignalPresentToBrush(value.Input_SignalDetected_MADI2);
                    this.SetupArrow1InputMADI3.Stroke = SignalPresentToBrush(value.Input_SignalDetected_MADI3);
                    this.SetupArrow1InputMADI4.Stroke = SignalPresentToBrush(value.Input_SignalDetected_MADI4);
                    this.SetupInputMADI1Locked.Content = value.Input_Locked_MADI1 ? "Locked" : "Unlocked";
                    this.SetupInputMADI2Locked.Content = value.Input_Locked_MADI2 ? "Locked" : "Unlocked";
                    this.SetupInputMADI3Locked.Content = value.Input_Locked_MADI3 ? "Locked" : "Unlocked";
                    this.SetupInputMADI4Locked.Content = value.Input_Locked_MADI4 ? "Locked" : "Unlocked";
                    // The chained assignment gives the second arrow and the "Locked"/"Unlocked"
                    // label the same brush.
                    this.SetupArrow2InputMADI1.Stroke = this.SetupInputMADI1Locked.Foreground = (value.Input_Locked_MADI1 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow2InputMADI2.Stroke = this.SetupInputMADI2Locked.Foreground = (value.Input_Locked_MADI2 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow2InputMADI3.Stroke = this.SetupInputMADI3Locked.Foreground = (value.Input_Locked_MADI3 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow2InputMADI4.Stroke = this.SetupInputMADI4Locked.Foreground = (value.Input_Locked_MADI4 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupInputMADI1Synced.Content = value.Input_Synced_MADI1 ? "Synced" : "Unsynced";
                    this.SetupInputMADI2Synced.Content = value.Input_Synced_MADI2 ? "Synced" : "Unsynced";
                    this.SetupInputMADI3Synced.Content = value.Input_Synced_MADI3 ? "Synced" : "Unsynced";
                    this.SetupInputMADI4Synced.Content = value.Input_Synced_MADI4 ? "Synced" : "Unsynced";
                    // The third arrow and the sync label share one brush in the same way, based on
                    // Input_Synced_*.
                    this.SetupArrow3InputMADI1.Stroke = this.SetupInputMADI1Synced.Foreground = (value.Input_Synced_MADI1 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow3InputMADI2.Stroke = this.SetupInputMADI2Synced.Foreground = (value.Input_Synced_MADI2 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow3InputMADI3.Stroke = this.SetupInputMADI3Synced.Foreground = (value.Input_Synced_MADI3 ? SignalPresentBrush : SignalMissingBrush);
                    this.SetupArrow3InputMADI4.Stroke = this.SetupInputMADI4Synced.Foreground = (value.Input_Synced_MADI4 ? SignalPresentBrush : SignalMissingBrush);
                    // Each meter gets the percentage from AudioLevelToProcent, while the matching
                    // label below shows the raw dBFS number. For example, -35 fills the meter to
                    // 51 and reads "-35 dBFS".
                    this.SetupPowerInputAnalog1.Value = AudioLevelToProcent(value.AudioLevel_Input1);
                    this.SetupPowerInputAnalog2.Value = AudioLevelToProcent(value.AudioLevel_Input2);
                    this.SetupPowerInputAnalog3.Value = AudioLevelToProcent(value.AudioLevel_Input3);
                    this.SetupPowerInputAnalog4.Value = AudioLevelToProcent(value.AudioLevel_Input4);
                    this.SetupPowerInputAnalog5.Value = AudioLevelToProcent(value.AudioLevel_Input5);
                    this.SetupPowerInputAnalog6.Value = AudioLevelToProcent(value.AudioLevel_Input6);
                    this.SetupPowerInputAnalog7.Value = AudioLevelToProcent(value.AudioLevel_Input7);
                    this.SetupPowerInputAnalog8.Value = AudioLevelToProcent(value.AudioLevel_Input8);
                    this.SetupLabelInputAnalog1Power.Content = value.AudioLevel_Input1.ToString() + " dBFS";
                    this.SetupLabelInputAnalog2Power.Content = value.AudioLevel_Input2.ToString() + " dBFS";
                    this.SetupLabelInputAnalog3Power.Content = value.AudioLevel_Input3.ToString() + " dBFS";
                    this.SetupLabelInputAnalog4Power.Content = value.AudioLevel_Input4.ToString() + " dBFS";
                    this.SetupLabelInputAnalog5Power.Content = value.AudioLevel_Input5.ToString() + " dBFS";
                    this.SetupLabelInputAnalog6Power.Content = value.AudioLevel_Input6.ToString() + " dBFS";
                    this.SetupLabelInputAnalog7Power.Content = value.AudioLevel_Input7.ToString() + " dBFS";
                    this.SetupLabelInputAnalog8Power.Content = value.AudioLevel_Input8.ToString() + " dBFS";
                    this.SetupPowerOutputAnalog1.Value = AudioLevelToProcent(value.AudioLevel_Output1);
                    this.SetupPowerOutputAnalog2.Value = AudioLevelToProcent(value.AudioLevel_Output2);
                    this.SetupPowerOutputAnalog3.Value = AudioLevelToProcent(value.AudioLevel_Output3);
                    this.SetupPowerOutputAnalog4.Value = AudioLevelToProcent(value.AudioLevel_Output4);
                    this.SetupPowerOutputAnalog5.Value = AudioLevelToProcent(value.AudioLevel_Output5);
                    this.SetupPowerOutputAnalog6.Value = AudioLevelToProcent(value.AudioLevel_Output6);
                    this.SetupPowerOutputAnalog7.Value = AudioLevelToProcent(value.AudioLevel_Output7);
                    this.SetupPowerOutputAnalog8.Value = AudioLevelToProcent(value.AudioLevel_Output8);
                    this.SetupLabelOutputAnalog1Power.Content = value.AudioLevel_Output1.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog2Power.Content = value.AudioLevel_Output2.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog3Power.Content = value.AudioLevel_Output3.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog4Power.Content = value.AudioLevel_Output4.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog5Power.Content = value.AudioLevel_Output5.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog6Power.Content = value.AudioLevel_Output6.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog7Power.Content = value.AudioLevel_Output7.ToString() + " dBFS";
                    this.SetupLabelOutputAnalog8Power.Content = value.AudioLevel_Output8.ToString() + " dBFS";
                    this.UIStatusFirmwareVersion.Content = value.FirmwareVersion;
                    // __Item is set only now, so the SetItems calls, NamesChanged and the status
                    // text below can read it. From this point on, user selections reach the
                    // device.
                    __Item = value;
                    // All four matrix views receive the same OutputPorts collection, each paired
                    // with its own output port.
                    this.MatrixOutputMADI1.SetItems(value.Output_Port_MADI1, value.OutputPorts);
                    this.MatrixOutputMADI2.SetItems(value.Output_Port_MADI2, value.OutputPorts);
                    this.MatrixOutputMADI3.SetItems(value.Output_Port_MADI3, value.OutputPorts);
                    this.MatrixOutputMADI4.SetItems(value.Output_Port_MADI4, value.OutputPorts);
                    // NamesChanged dereferences __Item, so it must run after the assignment above.
                    // It also applies the full routing table and the clock source under
                    // IgnoreChanges.
                    NamesChanged();
                    // The handlers are hooked only after the initial fill, so no notification can
                    // arrive while the view is still being populated.
                    __Item.Output_Channel_Routing.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Output_Channel_Routing_CollectionChanged);
                    __Item.PropertyChanged += new PropertyChangedEventHandler(__Item_PropertyChanged);
                    Item_StatusArray_Changed();
                }
            }
        }
        /// <summary>
        /// The brushes are looked up once per instance from the application resources. The "as"
        /// cast yields null when a key is missing or is not a Brush.
        /// </summary>
        System.Windows.Media.Brush SignalPresentBrush = (System.Windows.Application.Current.Resources["SignalPresentBrush"] as System.Windows.Media.Brush);
        System.Windows.Media.Brush SignalMissingBrush = (System.Windows.Application.Current.Resources["SignalMissingBrush"] as System.Windows.Media.Brush);
        System.Windows.Media.Brush SignalUnknownBrush = (System.Windows.Application.Current.Resources["SignalUnknownBrush"] as System.Windows.Media.Brush);
        /// <summary>
        /// Source-block combo boxes keyed by destination channel index. There are keys 0 to 63 for
        /// each MADI block and 0 to 7 for the analog block. They are filled in the constructor.
        /// </summary>
        Dictionary<int, System.Windows.Controls.ComboBox> MADI1OutputSourceBlock = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI2OutputSourceBlock = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI3OutputSourceBlock = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI4OutputSourceBlock = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> AnalogOutputSourceBlock = new Dictionary<int, ComboBox>();
        /// <summary>
        /// Source-channel combo boxes, keyed the same way as the block combo boxes they are paired
        /// with.
        /// </summary>
        Dictionary<int, System.Windows.Controls.ComboBox> MADI1OutputSourceChannel = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI2OutputSourceChannel = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI3OutputSourceChannel = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> MADI4OutputSourceChannel = new Dictionary<int, ComboBox>();
        Dictionary<int, System.Windows.Controls.ComboBox> AnalogOutputSourceChannel = new Dictionary<int, ComboBox>();

        /// <summary>
        /// The channel lists are keyed by 0-based index with 1-based text, so key 0 is "Channel 1".
        /// The 8-entry list is used when the source is Analog, and the 64-entry list for MADI
        /// sources.
        /// </summary>
        Dictionary<int, String> UIOutputChannels_Source8 = new Dictionary<int, string>();
        Dictionary<int, String> UIOutputChannels_Source64 = new Dictionary<int, string>();
        /// <summary>
        /// The block names. NamesChanged also uses this as its cache of the last applied port
        /// names, for indices 0 to 3, comparing against it before touching the UI.
        /// </summary>
        Dictionary<int, String> UIOutputBlocks_Source = new Dictionary<int, string>();
        Dictionary<int, String> UIClockRange_Source = new Dictionary<int, string>();
        Dictionary<int, String> UIClockSource_Source = new Dictionary<int, string>();
        Dictionary<int, String> UIOutputClock_Source = new Dictionary<int, string>();
        Dictionary<int, String> UIOutputChannels_Source = new Dictionary<int, string>();


        /// <summary>
        /// Only NotPresent and Present have their own brushes. Any other detection value falls to
        /// the unknown brush.
        /// </summary>
        System.Windows.Media.Brush SignalPresentToBrush(CaldaDor.HardwareTypeInstance.ESignalDetected value)
        {
            switch (value)
            {
                case HardwareTypeInstance.ESignalDetected.NotPresent:
                    return SignalMissingBrush;
                case HardwareTypeInstance.ESignalDetected.Present:
                    return SignalPresentBrush;
                default:
                    return SignalUnknownBrush;
            }
        }

        /// <summary>
        /// Refreshes only the part of the view tied to the named property. Anything not listed is
        /// ignored. IgnoreChanges is held true while the controls are updated, so the resulting
        /// SelectionChanged events are not written back to the item. On exit it is set to false
        /// whatever its value was on entry.
        /// </summary>
        void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These locals take the place of the same-named fields inside this method and are
            // looked up again from the resources on each notification.
            System.Windows.Media.Brush SignalPresentBrush = (System.Windows.Application.Current.Resources["SignalPresentBrush"] as System.Windows.Media.Brush);
            System.Windows.Media.Brush SignalMissingBrush = (System.Windows.Application.Current.Resources["SignalMissingBrush"] as System.Windows.Media.Brush);
            IgnoreChanges = true;
            // Any one of the four names triggers a full NamesChanged pass, which compares all four
            // ports and skips the ones that are unchanged.
            if ((e.PropertyName == "NamePort1") || (e.PropertyName == "NamePort2") || (e.PropertyName == "NamePort3") || (e.PropertyName == "NamePort4"))
                NamesChanged();
            else if (e.PropertyName == "ClockRange")
            {
                this.UIClockRange.SelectedItem = UIClockRange_Source.GetEntry((int)__Item.ClockRange);
            }
            else if (e.PropertyName == "ClockSource")
            {
                // This must be SelectedIndex, because UIClockSource holds ComboBoxItems added in
                // enum order, not dictionary entries.
                this.UIClockSource.SelectedIndex = (int)__Item.ClockSource;
            }
            else if ((e.PropertyName == "StateText") || (e.PropertyName == "State"))
            {
                // A change to either State or StateText rebuilds the same combined text.
                this.UIState.Content = "(" + __Item.State + ") " + __Item.StateText;
            }
            else if (e.PropertyName == "Output_Clock_MADI1")
            {
                this.UIOutputMADI1Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)__Item.Output_Clock_MADI1);
            }
            else if (e.PropertyName == "Output_Clock_MADI2")
            {
                this.UIOutputMADI2Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)__Item.Output_Clock_MADI2);
            }
            else if (e.PropertyName == "Output_Clock_MADI3")
            {
                this.UIOutputMADI3Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)__Item.Output_Clock_MADI3);
            }
            else if (e.PropertyName == "Output_Clock_MADI4")
            {
                this.UIOutputMADI4Clock.SelectedItem = UIOutputClock_Source.GetEntry((int)__Item.Output_Clock_MADI4);
            }
            else if (e.PropertyName == "Output_ChannelCount_MADI1")
            {
                this.UIOutputMADI1Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)__Item.Output_ChannelCount_MADI1);
            }
            else if (e.PropertyName == "Output_ChannelCount_MADI2")
            {
                this.UIOutputMADI2Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)__Item.Output_ChannelCount_MADI2);
            }
            else if (e.PropertyName == "Output_ChannelCount_MADI3")
            {
                this.UIOutputMADI3Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)__Item.Output_ChannelCount_MADI3);
            }
            else if (e.PropertyName == "Output_ChannelCount_MADI4")
            {
                this.UIOutputMADI4Channels.SelectedItem = UIOutputChannels_Source.GetEntry((int)__Item.Output_ChannelCount_MADI4);
            }
            else if (e.PropertyName == "StatusArray")
            {
                // The hex dump is rebuilt in full from the current array.
                Item_StatusArray_Changed();
            }
            else if (e.PropertyName == "Input_Locked_MADI1")
            {
                // When the lock state changes, the label, the second arrow, and the channel-count
                // and rate texts are all redone, since an unlocked input shows "N/A" for both.
                this.SetupInputMADI1Locked.Content = this.SetupInputMADI1Locked.Content = __Item.Input_Locked_MADI1 ? "Locked" : "Unlocked";
                this.SetupArrow2InputMADI1.Stroke = this.SetupInputMADI1Locked.Foreground = (__Item.Input_Locked_MADI1 ? SignalPresentBrush : SignalMissingBrush);
                if (__Item.Input_Locked_MADI1)
                {
                    this.SetupInputMADI1Ch.Content = (int)__Item.Input_ChannelCount_MADI1;
                    this.SetupInputMADI1Ch.Foreground = SignalPresentBrush;
                    this.SetupInputMADI1Rate.Content = (int)__Item.Input_Clock_MADI1;
                    this.SetupInputMADI1Rate.Foreground = SignalPresentBrush;
                }
                else
                {
                    this.SetupInputMADI1Ch.Content = "N/A";
                    this.SetupInputMADI1Ch.Foreground = SignalMissingBrush;
                    this.SetupInputMADI1Rate.Content = "N/A";
                    this.SetupInputMADI1Rate.Foreground = SignalMissingBrush;
                }
            }
            else if (e.PropertyName == "Input_Locked_MADI2")
            {
                this.SetupInputMADI2Locked.Content = this.SetupInputMADI2Locked.Content = __Item.Input_Locked_MADI2 ? "Locked" : "Unlocked";
                this.SetupArrow2InputMADI2.Stroke = this.SetupInputMADI2Locked.Foreground = (__Item.Input_Locked_MADI2 ? SignalPresentBrush : SignalMissingBrush);
                if (__Item.Input_Locked_MADI2)
                {
                    this.SetupInputMADI2Ch.Content = (int)__Item.Input_ChannelCount_MADI2;
                    this.SetupInputMADI2Ch.Foreground = SignalPresentBrush;
                    this.SetupInputMADI2Rate.Content = (int)__Item.Input_Clock_MADI2;
                    this.SetupInputMADI2Rate.Foreground = SignalPresentBrush;
                }
                else
                {
                    this.SetupInputMADI2Ch.Content = "N/A";
                    this.SetupInputMADI2Ch.Foreground = SignalMissingBrush;
                    this.SetupInputMADI2Rate.Content = "N/A";
                    this.SetupInputMADI2Rate.Foreground = SignalMissingBrush;
                }
            }
            else if (e.PropertyName == "Input_Locked_MADI3")
            {
                this.SetupInputMADI3Locked.Content = this.SetupInputMADI3Locked.Content = __Item.Input_Locked_MADI3 ? "Locked" : "Unlocked";
                this.SetupArrow2InputMADI3.Stroke = this.SetupInputMADI3Locked.Foreground = (__Item.Input_Locked_MADI3 ? SignalPresentBrush : SignalMissingBrush);
                if (__Item.Input_Locked_MADI3)
                {
                    this.SetupInputMADI3Ch.Content = (int)__Item.Input_ChannelCount_MADI3;
                    this.SetupInputMADI3Ch.Foreground = SignalPresentBrush;
                    this.SetupInputMADI3Rate.Content = (int)__Item.Input_Clock_MADI3;
                    this.SetupInputMADI3Rate.Foreground = SignalPresentBrush;
                }
                else
                {
                    this.SetupInputMADI3Ch.Content = "N/A";
                    this.SetupInputMADI3Ch.Foreground = SignalMissingBrush;
                    this.SetupInputMADI3Rate.Content = "N/A";
                    this.SetupInputMADI3Rate.Foreground = SignalMissingBrush;
                }

            }
            else if (e.PropertyName == "Input_Locked_MADI4")
            {
                // Same update as the other inputs, using the port 4 properties and controls.
                this.SetupInputMADI4Locked.Content = this.SetupInputMADI4Locked.Content = __Item.Input_Locked_MADI4 ? "Locked" : "Unlocked";
                this.SetupArrow2InputMADI4.Stroke = this.SetupInputMADI4Locked.Foreground = (__Item.Input_Locked_MADI4 ? SignalPresentBrush : SignalMissingBrush);
                if (__Item.Input_Locked_MADI4)
                {
                    this.SetupInputMADI4Ch.Content = (int)__Item.Input_ChannelCount_MADI4;
                    this.SetupInputMADI4Ch.Foreground = SignalPresentBrush;
                    this.SetupInputMADI4Rate.Content = (int)__Item.Input_Clock_MADI4;
                    this.SetupInputMADI4Rate.Foreground = SignalPresentBrush;
                }
                else
                {
                    this.SetupInputMADI4Ch.Content = "N/A";
                    this.SetupInputMADI4Ch.Foreground = SignalMissingBrush;
                    this.SetupInputMADI4Rate.Content = "N/A";
                    this.SetupInputMADI4Rate.Foreground = SignalMissingBrush;
                }
            }
            else if (e.PropertyName == "Input_Synced_MADI1")
            {
                // Sync changes only affect the sync label and the third arrow. They do not change
                // the channel or rate display.
                this.SetupInputMADI1Synced.Content = this.SetupInputMADI1Synced.Content = __Item.Input_Synced_MADI1 ? "Synced" : "Unsynced";
                this.SetupArrow3InputMADI1.Stroke = this.SetupInputMADI1Synced.Foreground = (__Item.Input_Synced_MADI1 ? SignalPresentBrush : SignalMissingBrush);
            }
            else if (e.PropertyName == "Input_Synced_MADI2")
            {
                this.SetupInputMADI2Synced.Content = this.SetupInputMADI2Synced.Content = __Item.Input_Synced_MADI2 ? "Synced" : "Unsynced";
                this.SetupArrow3InputMADI2.Stroke = this.SetupInputMADI2Synced.Foreground = (__Item.Input_Synced_MADI2 ? SignalPresentBrush : SignalMissingBrush);
            }
            else if (e.PropertyName == "Input_Synced_MADI3")
            {
                this.SetupInputMADI3Synced.Content = this.SetupInputMADI3Synced.Content = __Item.Input_Synced_MADI3 ? "Synced" : "Unsynced";
                this.SetupArrow3InputMADI3.Stroke = this.SetupInputMADI3Synced.Foreground = (__Item.Input_Synced_MADI3 ? SignalPresentBrush : SignalMissingBrush);
            }
            else if (e.PropertyName == "Input_Synced_MADI4")
            {
                this.SetupInputMADI4Synced.Content = this.SetupInputMADI4Synced.Content = __Item.Input_Synced_MADI4 ? "Synced" : "Unsynced";
                this.SetupArrow3InputMADI4.Stroke = this.SetupInputMADI4Synced.Foreground = (__Item.Input_Synced_MADI4 ? SignalPresentBrush : SignalMissingBrush);
            }
            else if (e.PropertyName == "Input_ChannelCount_MADI1")
            {
                // A new channel count is shown only while the input is locked. Otherwise the "N/A"
                // text stays until the lock state changes.
                if (__Item.Input_Locked_MADI1)
                    this.SetupInputMADI1Ch.Content = (int)__Item.Input_ChannelCount_MADI1;
            }
            else if (e.PropertyName == "Input_ChannelCount_MADI2")
            {
                if (__Item.Input_Locked_MADI2)
                    this.SetupInputMADI2Ch.Content = (int)__Item.Input_ChannelCount_MADI2;
            }
            else if (e.PropertyName == "Input_ChannelCount_MADI3")
            {
                if (__Item.Input_Locked_MADI3)
                    this.SetupInputMADI3Ch.Content = (int)__Item.Input_ChannelCount_MADI3;
            }
            else if (e.PropertyName == "Input_ChannelCount_MADI4")
            {
                if (__Item.Input_Locked_MADI4)
                    this.SetupInputMADI4Ch.Content = (int)__Item.Input_ChannelCount_MADI4;
            }
            else if (e.PropertyName == "Input_Clock_MADI1")
            {
                // Rate changes follow the same rule: they are shown only while the input is
                // locked.
                if (__Item.Input_Locked_MADI1)
                    this.SetupInputMADI1Rate.Content = (int)__Item.Input_Clock_MADI1;
            }
            else if (e.PropertyName == "Input_Clock_MADI2")
            {
                if (__Item.Input_Locked_MADI2)
                    this.SetupInputMADI2Rate.Content = (int)__Item.Input_Clock_MADI2;
            }
            else if (e.PropertyName == "Input_Clock_MADI3")
            {
                if (__Item.Input_Locked_MADI3)
                    this.SetupInputMADI3Rate.Content = (int)__Item.Input_Clock_MADI3;
            }
            else if (e.PropertyName == "Input_Clock_MADI4")
            {
                if (__Item.Input_Locked_MADI4)
                    this.SetupInputMADI4Rate.Content = (int)__Item.Input_Clock_MADI4;
            }
            else if (e.PropertyName == "AudioLevel_Input1")
            {
                // Input meters update the bar through AudioLevelToProcent and the label with the
                // raw dBFS value.
                this.SetupPowerInputAnalog1.Value = AudioLevelToProcent(__Item.AudioLevel_Input1);
                this.SetupLabelInputAnalog1Power.Content = __Item.AudioLevel_Input1.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input2")
            {
                this.SetupPowerInputAnalog2.Value = AudioLevelToProcent(__Item.AudioLevel_Input2);
                this.SetupLabelInputAnalog2Power.Content = __Item.AudioLevel_Input2.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input3")
            {
                this.SetupPowerInputAnalog3.Value = AudioLevelToProcent(__Item.AudioLevel_Input3);
                this.SetupLabelInputAnalog3Power.Content = __Item.AudioLevel_Input3.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input4")
            {
                this.SetupPowerInputAnalog4.Value = AudioLevelToProcent(__Item.AudioLevel_Input4);
                this.SetupLabelInputAnalog4Power.Content = __Item.AudioLevel_Input4.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input5")
            {
                this.SetupPowerInputAnalog5.Value = AudioLevelToProcent(__Item.AudioLevel_Input5);
                this.SetupLabelInputAnalog5Power.Content = __Item.AudioLevel_Input5.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input6")
            {
                this.SetupPowerInputAnalog6.Value = AudioLevelToProcent(__Item.AudioLevel_Input6);
                this.SetupLabelInputAnalog6Power.Content = __Item.AudioLevel_Input6.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input7")
            {
                this.SetupPowerInputAnalog7.Value = AudioLevelToProcent(__Item.AudioLevel_Input7);
                this.SetupLabelInputAnalog7Power.Content = __Item.AudioLevel_Input7.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Input8")
            {
                this.SetupPowerInputAnalog8.Value = AudioLevelToProcent(__Item.AudioLevel_Input8);
                this.SetupLabelInputAnalog8Power.Content = __Item.AudioLevel_Input8.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output1")
            {
                // Output meters follow the same conversion as the input meters.
                this.SetupPowerOutputAnalog1.Value = AudioLevelToProcent(__Item.AudioLevel_Output1);
                this.SetupLabelOutputAnalog1Power.Content = __Item.AudioLevel_Output1.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output2")
            {
                this.SetupPowerOutputAnalog2.Value = AudioLevelToProcent(__Item.AudioLevel_Output2);
                this.SetupLabelOutputAnalog2Power.Content = __Item.AudioLevel_Output2.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output3")
            {
                this.SetupPowerOutputAnalog3.Value = AudioLevelToProcent(__Item.AudioLevel_Output3);
                this.SetupLabelOutputAnalog3Power.Content = __Item.AudioLevel_Output3.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output4")
            {
                this.SetupPowerOutputAnalog4.Value = AudioLevelToProcent(__Item.AudioLevel_Output4);
                this.SetupLabelOutputAnalog4Power.Content = __Item.AudioLevel_Output4.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output5")
            {
                this.SetupPowerOutputAnalog5.Value = AudioLevelToProcent(__Item.AudioLevel_Output5);
                this.SetupLabelOutputAnalog5Power.Content = __Item.AudioLevel_Output5.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output6")
            {
                this.SetupPowerOutputAnalog6.Value = AudioLevelToProcent(__Item.AudioLevel_Output6);
                this.SetupLabelOutputAnalog6Power.Content = __Item.AudioLevel_Output6.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output7")
            {
                this.SetupPowerOutputAnalog7.Value = AudioLevelToProcent(__Item.AudioLevel_Output7);
                this.SetupLabelOutputAnalog7Power.Content = __Item.AudioLevel_Output7.ToString() + " dBFS";
            }
            else if (e.PropertyName == "AudioLevel_Output8")
            {
                this.SetupPowerOutputAnalog8.Value = AudioLevelToProcent(__Item.AudioLevel_Output8);
                this.SetupLabelOutputAnalog8Power.Content = __Item.AudioLevel_Output8.ToString() + " dBFS";
            }
            else if (e.PropertyName == "FirmwareVersion")
            {
                // Firmware text is shown exactly as the item provides it.
                this.UIStatusFirmwareVersion.Content = __Item.FirmwareVersion;
            }
            else if (e.PropertyName == "Input_SignalDetected_MADI1")
            {
                // Signal-detection changes recolor only the first arrow of the matching input.
                this.SetupArrow1InputMADI1.Stroke = SignalPresentToBrush(__Item.Input_SignalDetected_MADI1);
            }
            else if (e.PropertyName == "Input_SignalDetected_MADI2")
            {
                this.SetupArrow1InputMADI2.Stroke = SignalPresentToBrush(__Item.Input_SignalDetected_MADI2);
            }
            else if (e.PropertyName == "Input_SignalDetected_MADI3")
            {
                this.SetupArrow1InputMADI3.Stroke = SignalPresentToBrush(__Item.Input_SignalDetected_MADI3);
            }
            else if (e.PropertyName == "Input_SignalDetected_MADI4")
            {
                this.SetupArrow1InputMADI4.Stroke = SignalPresentToBrush(__Item.Input_SignalDetected_MADI4);
            }
            // This reset also applies when the property name matched no branch.
            IgnoreChanges = false;
        }

        /// <summary>
        /// Formats StatusArray as lowercase two-digit hex values separated by ", ". For example,
        /// bytes 10 and 255 become "0x0a, 0xff". An empty array gives an empty label, and a null
        /// array throws when foreach starts.
        /// </summary>
        void Item_StatusArray_Changed()
        {
            String t = "";
            foreach (byte b in __Item.StatusArray)
            {
                if (t != "")
                    t += ", ";
                t += "0x" + b.ToString("x2");
            }
            this.UIFPGAStatus.Content = t;
        }

        /// <summary>
        /// Keeps the routing combo boxes in step with single-entry changes to
        /// Output_Channel_Routing. Only Add and Replace are handled; other actions leave the view
        /// unchanged. IgnoreChanges is held so the combo box handlers do not send the same route
        /// back through Output_Channel_SetSource.
        /// </summary>
        void Output_Channel_Routing_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IgnoreChanges = true;
            switch (e.Action)
            {
                // Add falls through to Replace, because both carry the new destination-to-source
                // pairs in NewItems.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<KeyValuePair<eAPI1_AudioBlock, uint>, KeyValuePair<eAPI1_AudioBlock, uint>> item in e.NewItems)
                    {
                        ComboBox cbBlock = null;
                        ComboBox cbChannel = null;
                        // The entry's key is the destination. Its block selects which dictionary
                        // to use, and its channel is the dictionary key. A channel with no combo
                        // box, such as Analog 8 and above, throws KeyNotFoundException from the
                        // indexer.
                        switch (item.Key.Key)
                        {
                            case eAPI1_AudioBlock.MADI_1: cbBlock = this.MADI1OutputSourceBlock[(Int32)item.Key.Value]; cbChannel = this.MADI1OutputSourceChannel[(Int32)item.Key.Value]; break;
                            case eAPI1_AudioBlock.MADI_2: cbBlock = this.MADI2OutputSourceBlock[(Int32)item.Key.Value]; cbChannel = this.MADI2OutputSourceChannel[(Int32)item.Key.Value]; break;
                            case eAPI1_AudioBlock.MADI_3: cbBlock = this.MADI3OutputSourceBlock[(Int32)item.Key.Value]; cbChannel = this.MADI3OutputSourceChannel[(Int32)item.Key.Value]; break;
                            case eAPI1_AudioBlock.MADI_4: cbBlock = this.MADI4OutputSourceBlock[(Int32)item.Key.Value]; cbChannel = this.MADI4OutputSourceChannel[(Int32)item.Key.Value]; break;
                            case eAPI1_AudioBlock.Analog: cbBlock = this.AnalogOutputSourceBlock[(Int32)item.Key.Value]; cbChannel = this.AnalogOutputSourceChannel[(Int32)item.Key.Value]; break;
                        }
                        // Both combo boxes remain null only if the destination block is outside
                        // the five enum values, in which case the entry is skipped.
                        if ((cbBlock != null) && (cbChannel != null))
                        {
                            // The block is set first so that cb_SourceBlock_Changed can switch the
                            // channel list before the channel entry is chosen, the same ordering
                            // as in UpdateMatrixSelectItems.
                            cbBlock.SelectedIndex = (int)item.Value.Key;
                            cbChannel.SelectedItem = (item.Value.Key == eAPI1_AudioBlock.Analog) ? UIOutputChannels_Source8.GetEntry((int)item.Value.Value) : UIOutputChannels_Source64.GetEntry((int)item.Value.Value);
                        }
                    }
                    break;
            }
            IgnoreChanges = false;
        }

        /// <summary>
        /// The public way to attach or detach an item. Setting it goes through the dependency
        /// property and ItemChangedCallback, which invokes the _Item setter.
        /// </summary>
        public IAPI1 Item
        {
            get
            {
                return (IAPI1)GetValue(ItemProperty);
            }
            set
            {
                SetValue(ItemProperty, value);
            }
        }



        /// <summary>
        /// The currently attached item. It is null when nothing is attached and during the fill
        /// phase of attaching. Every handler that writes to the device checks it first.
        /// </summary>
        internal IAPI1 __Item;
        /// <summary>
        /// When true, the selection handlers skip writing to the item. It is set around any code
        /// that changes selections programmatically, so that only user-made selections reach the
        /// device.
        /// </summary>
        bool IgnoreChanges = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public AA_MADI()
        {
            // The lookup tables are filled before InitializeComponent. Their keys match the
            // numeric values of the corresponding enums, so an enum cast to int selects the right
            // entry.
            UIClockRange_Source.Add(0, "1 FS");
            UIClockRange_Source.Add(1, "2 FS");
            UIOutputClock_Source.Add(48, "48 KHz");
            UIOutputClock_Source.Add(96, "96 KHz");
            UIOutputChannels_Source.Add(56, "56 Channels");
            UIOutputChannels_Source.Add(64, "64 Channels");
            UIClockSource_Source.Add(0, "Internal 44.1 KHz");
            UIClockSource_Source.Add(1, "Internal 48 KHz");
            UIClockSource_Source.Add(2, "MADI Input #1");
            UIClockSource_Source.Add(3, "MADI Input #2");
            UIClockSource_Source.Add(4, "MADI Input #3");
            UIClockSource_Source.Add(5, "MADI Input #4");
            UIOutputBlocks_Source.Add(0, "(0) MADI Input #1");
            UIOutputBlocks_Source.Add(1, "(1) MADI Input #2");
            UIOutputBlocks_Source.Add(2, "(2) MADI Input #3");
            UIOutputBlocks_Source.Add(3, "(3) MADI Input #4");
            UIOutputBlocks_Source.Add(4, "Analog Inputs");
            // Builds the 1-based display names for 0-based channel keys, 8 for analog sources and
            // 64 for MADI sources.
            for (int n = 0; n < 8; n++)
                UIOutputChannels_Source8.Add(n, "Channel " + (n + 1));
            for (int n = 0; n < 64; n++)
                UIOutputChannels_Source64.Add(n, "Channel " + (n + 1));

            // Named controls from the XAML exist only after this call, so all control setup below
            // must follow it.
            this.InitializeComponent();

            // The clock range and the output clock and channel-count combo boxes are bound
            // directly to dictionaries. Their SelectedItem is therefore a KeyValuePair<int,
            // string>, which the selection handlers cast back to read Key.
            this.UIClockRange.ItemsSource = UIClockRange_Source;
            this.UIClockRange.DisplayMemberPath = "Value";

            // The clock source uses real ComboBoxItems, with the key in Tag, so that NamesChanged
            // can replace the Content of items 2 to 5 with port names. SelectedIndex then maps
            // straight onto eAPI1_ClockSource.
            foreach (KeyValuePair<int, string> kvp in UIClockSource_Source)
            {
                ComboBoxItem ci = new ComboBoxItem();
                ci.Tag = kvp.Key;
                ci.Content = kvp.Value;
                UIClockSource.Items.Add(ci);
            }

            this.UIOutputMADI1Clock.ItemsSource = UIOutputClock_Source;
            this.UIOutputMADI1Clock.DisplayMemberPath = "Value";

            this.UIOutputMADI2Clock.ItemsSource = UIOutputClock_Source;
            this.UIOutputMADI2Clock.DisplayMemberPath = "Value";

            this.UIOutputMADI3Clock.ItemsSource = UIOutputClock_Source;
            this.UIOutputMADI3Clock.DisplayMemberPath = "Value";

            this.UIOutputMADI4Clock.ItemsSource = UIOutputClock_Source;
            this.UIOutputMADI4Clock.DisplayMemberPath = "Value";

            this.UIOutputMADI1Channels.ItemsSource = UIOutputChannels_Source;
            this.UIOutputMADI1Channels.DisplayMemberPath = "Value";

            this.UIOutputMADI2Channels.ItemsSource = UIOutputChannels_Source;
            this.UIOutputMADI2Channels.DisplayMemberPath = "Value";

            this.UIOutputMADI3Channels.ItemsSource = UIOutputChannels_Source;
            this.UIOutputMADI3Channels.DisplayMemberPath = "Value";

            this.UIOutputMADI4Channels.ItemsSource = UIOutputChannels_Source;
            this.UIOutputMADI4Channels.DisplayMemberPath = "Value";

            // Each iteration adds one auto-height row to each MADI grid (and to the analog grid
            // for the first 8 rows). Each row gets a label in column 0, a source-block combo box
            // in column 1 and a source-channel combo box in column 2.
            for (int n = 0; n < 64; n++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                this.UIOutputMADI1Grid.RowDefinitions.Add(rd);
                rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                this.UIOutputMADI2Grid.RowDefinitions.Add(rd);
                rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                this.UIOutputMADI3Grid.RowDefinitions.Add(rd);
                rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                this.UIOutputMADI4Grid.RowDefinitions.Add(rd);
                if (n < 8)
                {
                    rd = new RowDefinition();
                    rd.Height = GridLength.Auto;
                    this.UIOutputAnalogGrid.RowDefinitions.Add(rd);
                }

                Label lbl;
                lbl = new Label();
                lbl.Content = "Output channel " + (n + 1).ToString() + ": ";
                this.UIOutputMADI1Grid.Children.Add(lbl);
                // Since exactly one row was just added to this grid, Count - 1 equals n. For
                // example, the third iteration places its controls in row 2.
                Grid.SetRow(lbl, this.UIOutputMADI1Grid.RowDefinitions.Count - 1);
                lbl = new Label();
                lbl.Content = "Output channel " + (n + 1).ToString() + ": ";
                this.UIOutputMADI2Grid.Children.Add(lbl);
                Grid.SetRow(lbl, this.UIOutputMADI2Grid.RowDefinitions.Count - 1);
                lbl = new Label();
                lbl.Content = "Output channel " + (n + 1).ToString() + ": ";
                this.UIOutputMADI3Grid.Children.Add(lbl);
                Grid.SetRow(lbl, this.UIOutputMADI3Grid.RowDefinitions.Count - 1);
                lbl = new Label();
                lbl.Content = "Output channel " + (n + 1).ToString() + ": ";
                this.UIOutputMADI4Grid.Children.Add(lbl);
                Grid.SetRow(lbl, this.UIOutputMADI4Grid.RowDefinitions.Count - 1);
                if (n < 8)
                {
                    lbl = new Label();
                    lbl.Content = "Output channel " + (n + 1).ToString() + ": ";
                    this.UIOutputAnalogGrid.Children.Add(lbl);
                    Grid.SetRow(lbl, this.UIOutputAnalogGrid.RowDefinitions.Count - 1);
                }

                // Each source-block combo box gets its own ComboBoxItems, in block-key order, with
                // the block number in Tag. Separate items are needed because an item can belong to
                // only one combo box, and NamesChanged_SourceBlock relabels them by index.
                ComboBox cb;
                cb = new ComboBox();
                foreach (KeyValuePair<int, string> kvp in UIOutputBlocks_Source)
                {
                    ComboBoxItem ci = new ComboBoxItem();
                    ci.Tag = kvp.Key;
                    ci.Content = kvp.Value;
                    cb.Items.Add(ci);
                }
                // The Tag pair (destination block, destination channel) is how both routing
                // handlers and the dictionaries identify a row. This one is MADI_1 row n.
                cb.Tag = new KeyValuePair<int, int>(0, n);
                cb.SelectionChanged += cb_SourceBlock_Changed;
                this.UIOutputMADI1Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI1Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 1);
                MADI1OutputSourceBlock[n] = cb;
                cb = new ComboBox();
                foreach (KeyValuePair<int, string> kvp in UIOutputBlocks_Source)
                {
                    ComboBoxItem ci = new ComboBoxItem();
                    ci.Tag = kvp.Key;
                    ci.Content = kvp.Value;
                    cb.Items.Add(ci);
                }
                cb.Tag = new KeyValuePair<int, int>(1, n);
                cb.SelectionChanged += cb_SourceBlock_Changed;
                this.UIOutputMADI2Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI2Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 1);
                MADI2OutputSourceBlock[n] = cb;
                cb = new ComboBox();
                foreach (KeyValuePair<int, string> kvp in UIOutputBlocks_Source)
                {
                    ComboBoxItem ci = new ComboBoxItem();
                    ci.Tag = kvp.Key;
                    ci.Content = kvp.Value;
                    cb.Items.Add(ci);
                }
                cb.Tag = new KeyValuePair<int, int>(2, n);
                cb.SelectionChanged += cb_SourceBlock_Changed;
                this.UIOutputMADI3Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI3Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 1);
                MADI3OutputSourceBlock[n] = cb;
                cb = new ComboBox();
                foreach (KeyValuePair<int, string> kvp in UIOutputBlocks_Source)
                {
                    ComboBoxItem ci = new ComboBoxItem();
                    ci.Tag = kvp.Key;
                    ci.Content = kvp.Value;
                    cb.Items.Add(ci);
                }
                cb.Tag = new KeyValuePair<int, int>(3, n);
                cb.SelectionChanged += cb_SourceBlock_Changed;
                this.UIOutputMADI4Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI4Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 1);
                MADI4OutputSourceBlock[n] = cb;
                if (n < 8)
                {
                    cb = new ComboBox();
                    foreach (KeyValuePair<int, string> kvp in UIOutputBlocks_Source)
                    {
                        ComboBoxItem ci = new ComboBoxItem();
                        ci.Tag = kvp.Key;
                        ci.Content = kvp.Value;
                        cb.Items.Add(ci);
                    }
                    // Analog rows use destination block 4 and exist only for n from 0 to 7.
                    cb.Tag = new KeyValuePair<int, int>(4, n);
                    cb.SelectionChanged += cb_SourceBlock_Changed;
                    this.UIOutputAnalogGrid.Children.Add(cb);
                    Grid.SetRow(cb, this.UIOutputAnalogGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(cb, 1);
                    AnalogOutputSourceBlock[n] = cb;
                }
                // Every channel combo box starts on the 64-entry list, including the analog ones.
                // cb_SourceBlock_Changed swaps in the 8-entry list when the row's source block
                // becomes Analog.
                cb = new ComboBox();
                cb.ItemsSource = UIOutputChannels_Source64;
                // With SelectedValuePath set to Key, the selected value is the 0-based channel
                // index, while the text shown is the dictionary value.
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Tag = new KeyValuePair<int, int>(0, n);
                cb.SelectionChanged += cb_SourceChannel_Changed;
                this.UIOutputMADI1Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI1Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 2);
                MADI1OutputSourceChannel[n] = cb;
                cb = new ComboBox();
                cb.ItemsSource = UIOutputChannels_Source64;
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Tag = new KeyValuePair<int, int>(1, n);
                cb.SelectionChanged += cb_SourceChannel_Changed;
                this.UIOutputMADI2Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI2Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 2);
                MADI2OutputSourceChannel[n] = cb;
                cb = new ComboBox();
                cb.ItemsSource = UIOutputChannels_Source64;
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Tag = new KeyValuePair<int, int>(2, n);
                cb.SelectionChanged += cb_SourceChannel_Changed;
                this.UIOutputMADI3Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI3Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 2);
                MADI3OutputSourceChannel[n] = cb;
                cb = new ComboBox();
                cb.ItemsSource = UIOutputChannels_Source64;
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Tag = new KeyValuePair<int, int>(3, n);
                cb.SelectionChanged += cb_SourceChannel_Changed;
                this.UIOutputMADI4Grid.Children.Add(cb);
                Grid.SetRow(cb, this.UIOutputMADI4Grid.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 2);
                MADI4OutputSourceChannel[n] = cb;
                if (n < 8)
                {
                    cb = new ComboBox();
                    cb.ItemsSource = UIOutputChannels_Source64;
                    cb.SelectedValuePath = "Key";
                    cb.DisplayMemberPath = "Value";
                    cb.Tag = new KeyValuePair<int, int>(4, n);
                    cb.SelectionChanged += cb_SourceChannel_Changed;
                    this.UIOutputAnalogGrid.Children.Add(cb);
                    Grid.SetRow(cb, this.UIOutputAnalogGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(cb, 2);
                    AnalogOutputSourceChannel[n] = cb;
                }
            }
        }

        /// <summary>
        /// Handles a change of source block on one routing row. It switches the paired channel
        /// combo box between the 64- and 8-entry lists, keeps the channel selection where possible,
        /// and sends the new route to the item unless changes are being ignored.
        /// </summary>
        void cb_SourceBlock_Changed(object _sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox _cb = _sender as ComboBox;
            ComboBoxItem _cbi = _cb.SelectedItem as ComboBoxItem;
            KeyValuePair<int, int> kvp = (KeyValuePair<int, int>)_cb.Tag;
            // The caller's guard value is captured before it is forced to true below, so a
            // code-driven change (for example from UpdateMatrixSelectItems) still does not call
            // Output_Channel_SetSource.
            bool ignoreChanges = IgnoreChanges;
            int oldSelectedValue;
            // The selected item's Tag holds the block number: 0 to 3 for MADI ports and 4 for
            // Analog.
            int newValue = (int)_cbi.Tag;
            ComboBox _cbChannel;
            // The first value of the row's Tag selects which dictionary holds the paired channel
            // combo box.
            switch (kvp.Key)
            {
                case 0: _cbChannel = this.MADI1OutputSourceChannel[kvp.Value]; break;
                case 1: _cbChannel = this.MADI2OutputSourceChannel[kvp.Value]; break;
                case 2: _cbChannel = this.MADI3OutputSourceChannel[kvp.Value]; break;
                case 3: _cbChannel = this.MADI4OutputSourceChannel[kvp.Value]; break;
                case 4: _cbChannel = this.AnalogOutputSourceChannel[kvp.Value]; break;
                default: throw new System.ArgumentException("Uknown tag ID in SourceBlock_cb");
            }
            // Forced true so that swapping the ItemsSource and resetting SelectedItem below does
            // not make cb_SourceChannel_Changed send a route of its own.
            this.IgnoreChanges = true;
            // A combo box with no selection keeps channel 0, which is "Channel 1".
            if (_cbChannel.SelectedItem == null)
                oldSelectedValue = 0;
            else
                oldSelectedValue = ((KeyValuePair<int, string>)_cbChannel.SelectedItem).Key;
            // Source blocks 0 to 3 use the 64-entry list, and 4 (Analog) uses the 8-entry list.
            _cbChannel.ItemsSource = (newValue < 4) ? UIOutputChannels_Source64 : UIOutputChannels_Source8;
            // For example, channel index 13 ("Channel 14") becomes 13 & 7 = 5, which is "Channel
            // 6". Going from Analog back to MADI keeps the index unchanged, since 0 to 7 exist in
            // both lists.
            if (newValue >= 4)
                oldSelectedValue = oldSelectedValue & 7; // Only 8 channels for Analog.
            // The entry is taken from whichever list is now the ItemsSource, so the selection
            // belongs to that list.
            _cbChannel.SelectedItem = (newValue < 4) ? UIOutputChannels_Source64.GetEntry(oldSelectedValue) : UIOutputChannels_Source8.GetEntry(oldSelectedValue);
            this.IgnoreChanges = ignoreChanges;
            // Only a user-driven change (guard false) with an attached item sends the route. The
            // source channel is read back from the combo box after the adjustment above.
            if ((__Item != null) && !IgnoreChanges)
            {
                __Item.Output_Channel_SetSource((eAPI1_AudioBlock)kvp.Key, (uint)kvp.Value, (eAPI1_AudioBlock)newValue, (uint)((KeyValuePair<int, string>)_cbChannel.SelectedItem).Key);
            }
        }

        /// <summary>
        /// Handles a change of source channel on one routing row. It sends the full route,
        /// combining the row's destination with the block currently chosen in the paired block
        /// combo box.
        /// </summary>
        void cb_SourceChannel_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if ((__Item != null) && !IgnoreChanges)
            {
                // The Tag identifies the destination: Key is the block (0 to 4) and Value is the
                // channel index.
                KeyValuePair<int, int> kvpSelf = (KeyValuePair<int, int>)cb.Tag;
                ComboBox cbBlock;
                switch (kvpSelf.Key)
                {
                    case 0: cbBlock = this.MADI1OutputSourceBlock[kvpSelf.Value]; break;
                    case 1: cbBlock = this.MADI2OutputSourceBlock[kvpSelf.Value]; break;
                    case 2: cbBlock = this.MADI3OutputSourceBlock[kvpSelf.Value]; break;
                    case 3: cbBlock = this.MADI4OutputSourceBlock[kvpSelf.Value]; break;
                    case 4: cbBlock = this.AnalogOutputSourceBlock[kvpSelf.Value]; break;
                    default: throw new System.ArgumentException("Uknown tag ID in SourceChannel_cb");
                }
                eAPI1_AudioBlock dstBlock = (eAPI1_AudioBlock)kvpSelf.Key;
                uint dstChannel = (uint)kvpSelf.Value;
                // The source block comes from the Tag of the paired combo box's selected
                // ComboBoxItem, not from its index.
                eAPI1_AudioBlock srcBlock = (eAPI1_AudioBlock)(((ComboBoxItem)cbBlock.SelectedItem).Tag);
                KeyValuePair<int, string> kvpSrc = (KeyValuePair<int, string>)cb.SelectedItem;
                // The source channel is the dictionary key, which is 0-based. For example, MADI_3
                // row 10 with "Analog Inputs" and "Channel 4" sends (MADI_3, 10, Analog, 3).
                uint srcChannel = (uint)kvpSrc.Key;
                __Item.Output_Channel_SetSource(dstBlock, dstChannel, srcBlock, srcChannel);
            }
        }


        /// <summary>
        /// Sends the selected range to the item. The dictionary key converts directly to the enum,
        /// so key 1 becomes _2FS.
        /// </summary>
        private void UIClockRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.ClockRange = (eAPI1_ClockRange)((KeyValuePair<int, string>)UIClockRange.SelectedItem).Key;
        }

        /// <summary>
        /// The ComboBoxItem Tag holds the clock-source key (0 to 5), which is cast to the enum.
        /// </summary>
        private void UIClockSource_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.ClockSource = (eAPI1_ClockSource)(((ComboBoxItem)UIClockSource.SelectedItem).Tag);
        }

        /// <summary>
        /// The selected key is the rate in kHz. Key 96 converts to _96KHz.
        /// </summary>
        private void UIOutputMADI1Clock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_Clock_MADI1 = (eAPI1_Clock)((KeyValuePair<int, string>)UIOutputMADI1Clock.SelectedItem).Key;
        }

        /// <summary>
        /// The selected key is the channel count. Key 56 converts to _56Ch.
        /// </summary>
        private void UIOutputMADI1Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_ChannelCount_MADI1 = (eAPI1_ChannelCount)((KeyValuePair<int, string>)UIOutputMADI1Channels.SelectedItem).Key;
        }

        private void UIOutputMADI2Clock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_Clock_MADI2 = (eAPI1_Clock)((KeyValuePair<int, string>)UIOutputMADI2Clock.SelectedItem).Key;
        }

        private void UIOutputMADI2Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_ChannelCount_MADI2 = (eAPI1_ChannelCount)((KeyValuePair<int, string>)UIOutputMADI2Channels.SelectedItem).Key;
        }

        private void UIOutputMADI3Clock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_Clock_MADI3 = (eAPI1_Clock)((KeyValuePair<int, string>)UIOutputMADI3Clock.SelectedItem).Key;
        }

        private void UIOutputMADI3Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_ChannelCount_MADI3 = (eAPI1_ChannelCount)((KeyValuePair<int, string>)UIOutputMADI3Channels.SelectedItem).Key;
        }

        private void UIOutputMADI4Clock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_Clock_MADI4 = (eAPI1_Clock)((KeyValuePair<int, string>)UIOutputMADI4Clock.SelectedItem).Key;
        }

        private void UIOutputMADI4Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((__Item != null) && !IgnoreChanges)
                __Item.Output_ChannelCount_MADI4 = (eAPI1_ChannelCount)((KeyValuePair<int, string>)UIOutputMADI4Channels.SelectedItem).Key;
        }

        /// <summary>
        /// The four debug buttons only forward to the item when one is attached. They are shown by
        /// EnableDebug.
        /// </summary>
        private void UIReset_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
                __Item.AudioCardReset();
        }

        private void UIPurge_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
                __Item.AudioCardPurge();
        }

        private void UIStopPull_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
                __Item.AudioCardStopPull();
        }

        private void UIStartPull_Click(object sender, RoutedEventArgs e)
        {
            if (__Item != null)
                __Item.AudioCardStartPull();
        }

        /// <summary>
        /// Makes the reset, pull and purge buttons and the status-byte display visible.
        /// </summary>
        public void EnableDebug()
        {
            UIReset.Visibility = System.Windows.Visibility.Visible;
            UIStartPull.Visibility = System.Windows.Visibility.Visible;
            UIStopPull.Visibility = System.Windows.Visibility.Visible;
            UIPurge.Visibility = System.Windows.Visibility.Visible;
            UIFPGAStatus.Visibility = System.Windows.Visibility.Visible;
            UIFPGAStatusLabel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Keeps the subscription tied to visibility: MATRIXSTATUS while shown and NONE while
        /// hidden, matching what the _Item setter requests on attach.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (__Item != null)
                __Item.SetSubscription(this, this.IsVisible ? SubscriptionFlags.MATRIXSTATUS : SubscriptionFlags.NONE);
        }
    }
}
