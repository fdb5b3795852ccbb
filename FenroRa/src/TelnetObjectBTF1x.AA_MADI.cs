/*
 * Wraps one MADI-style audio card with four ports, keeping cached copies of its clock,
 * channel-count and routing settings. Property setters and the reset/purge/polling methods do not
 * change those caches; they pass a parameter name and value to Parent.RequestChange.
 * ValueDeserializer writes saved values straight into the caches using the same parameter names
 * ("clockrange", "output_clock.N", "output_source.B.C" and so on), and LookupVariableName turns
 * those names into readable labels. Port names and signal states are read from the MADI1 to MADI4
 * port objects, with fallbacks when those are null. Property changes on the cable drivers are
 * passed on as PropertyChanged notifications for the matching signal-detected property.
 */
using System;
using System.Collections.Generic;
using System.Net.Configuration;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.IO.Compression;
using Helpers;
using libemnema;
using CaldaDor;
using static FenroRa.AA_MADI;
using static FenroRa.TelnetObject;
using static CaldaDor.HardwareTypeInstance;
using System.Windows.Media.Animation;
using static FenroRa.FirmwareUpload;
using OutputPort = CaldaDor.Matrix.OutputPort;
using InputPort = CaldaDor.Matrix.InputPort;

namespace FenroRa
{
    public partial class TelnetObjectBTF1x : TelnetObject, IMIBII, INetworkConfig, IMatrixAvailable, IDiagnostics, ISubscription, IFirmwareStatus, INotifyPropertyChanged, IFirmwareUpload, IAuthDB, ILogo, ISFP, IFirmwareVersion, IFactoryReset, IAPI1_Cards, ISaveFileData, TallyEditor.IGPIOs, IInputPorts, IOutputPorts, ISTM32
    {
        #region AA_MADI
        private partial class Telnet_AA_MADI : AA_MADI.IAPI1, INotifyPropertyChanged, IDisposable
        {
            /// <summary>
            /// These are static so that each Split call below reuses the same separator array
            /// instead of allocating a new one.
            /// </summary>
            private static readonly char[] separator_dot = new char[] { '.' };
            private static readonly char[] seperator_comma = new char[] { ',' };
            private static readonly char[] seperator_comma_semicolon = new char[] { ',', ';' };

            /// <summary>
            /// Both arguments are ignored, so calling this has no effect on the card.
            /// </summary>
            public void SetSubscription(object source, SubscriptionFlags what)
            {
            }

            /// <summary>
            /// Any property change on the sender is passed on, because e.PropertyName is not
            /// checked. Raising Input_SignalDetected_MADI1 makes bindings read the getter again,
            /// and the getter fetches the current SignalDetected from the cable driver.
            /// </summary>
            void MADI1_ExtCableDriver_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                NotifyPropertyChanged("Input_SignalDetected_MADI1");
            }
            void MADI2_ExtCableDriver_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                NotifyPropertyChanged("Input_SignalDetected_MADI2");
            }
            void MADI3_ExtCableDriver_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                NotifyPropertyChanged("Input_SignalDetected_MADI3");
            }
            void MADI4_ExtCableDriver_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                NotifyPropertyChanged("Input_SignalDetected_MADI4");
            }
            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// PropertyChanged is copied once by the null-conditional call, so a handler removed at
            /// the same moment cannot cause a null dereference between the check and the call.
            /// </summary>
            protected void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion

            #region IInputPorts
            /// <summary>
            /// Falls back to the fixed text "MADI.1" while MADI1 is unassigned, so a name is always
            /// returned. NamePort2 to NamePort4 follow the same pattern with their own index.
            /// </summary>
            public string NamePort1
            {
                get
                {
                    if (MADI1 == null)
                        return "MADI.1";
                    return MADI1.Name;
                }
            }
            public string NamePort2
            {
                get
                {
                    if (MADI2 == null)
                        return "MADI.2";
                    return MADI2.Name;
                }
            }
            public string NamePort3
            {
                get
                {
                    if (MADI3 == null)
                        return "MADI.3";
                    return MADI3.Name;
                }
            }
            public string NamePort4
            {
                get
                {
                    if (MADI4 == null)
                        return "MADI.4";
                    return MADI4.Name;
                }
            }

            /// <summary>
            /// Returns Not_Connected when the MADI object or its OutputPort is null, and otherwise
            /// the cable driver's live SignalDetected value. No value is cached here. Input-side
            /// properties read the matrix OutputPort, and the output-side properties further down
            /// read the InputPort.
            /// </summary>
            public ESignalDetected Input_SignalDetected_MADI1
            {
                get
                {
                    if (MADI1 == null || MADI1.OutputPort == null)
                        return ESignalDetected.Not_Connected;
                    return MADI1.OutputPort.ExtCableDriver.SignalDetected;
                }
            }
            public ESignalDetected Input_SignalDetected_MADI2
            {
                get
                {
                    if (MADI2 == null || MADI2.OutputPort == null)
                        return ESignalDetected.Not_Connected;
                    return MADI2.OutputPort.ExtCableDriver.SignalDetected;
                }
            }
            public ESignalDetected Input_SignalDetected_MADI3
            {
                get
                {
                    if (MADI3 == null || MADI3.OutputPort == null)
                        return ESignalDetected.Not_Connected;
                    return MADI3.OutputPort.ExtCableDriver.SignalDetected;
                }
            }
            public ESignalDetected Input_SignalDetected_MADI4
            {
                get
                {
                    if (MADI4 == null || MADI4.OutputPort == null)
                        return ESignalDetected.Not_Connected;
                    return MADI4.OutputPort.ExtCableDriver.SignalDetected;
                }
            }

            /// <summary>
            /// Unlike the signal-detected getters, these getters read MADI1 to MADI4 without a null
            /// check, so the port object must already be assigned before they are read.
            /// </summary>
            public OutputPort Input_Port_MADI1
            {
                get
                {
                    return MADI1.OutputPort;
                }
            }
            public OutputPort Input_Port_MADI2
            {
                get
                {
                    return MADI2.OutputPort;
                }
            }
            public OutputPort Input_Port_MADI3
            {
                get
                {
                    return MADI3.OutputPort;
                }
            }
            public OutputPort Input_Port_MADI4
            {
                get
                {
                    return MADI4.OutputPort;
                }
            }
            #endregion

            #region IOutputPorts
            /// <summary>
            /// Passes the parent's collection through, so every card on the same parent sees the
            /// same OutputPorts list.
            /// </summary>
            public ReadOnlyObservableCollection<OutputPort> OutputPorts { get { return Parent.OutputPorts; } }
            /// <summary>
            /// Each output property returns the matrix InputPort of the matching MADI object and
            /// needs that object to be non-null.
            /// </summary>
            public InputPort Output_Port_MADI1 { get { return MADI1.InputPort; } }
            public InputPort Output_Port_MADI2 { get { return MADI2.InputPort; } }
            public InputPort Output_Port_MADI3 { get { return MADI3.InputPort; } }
            public InputPort Output_Port_MADI4 { get { return MADI4.InputPort; } }
            #endregion

            #region Parameters
            /// <summary>
            /// The getter returns the cached _ClockRange. The setter only sends a request and never
            /// writes _ClockRange, so reading the property right after a set still gives the old
            /// value. The new value appears only when the cache is updated, for example through
            /// ValueDeserializer.
            /// </summary>
            public eAPI1_ClockRange ClockRange
            {
                get
                {
                    return _ClockRange;
                }
                set
                {
                    // If the value equals the cached one, nothing is sent, so setting the property
                    // again to the same value does not create traffic to the card.
                    if (value != _ClockRange)
                        Parent.RequestChange(CardId, "clockrange", (int)value);
                }
            }

            public eAPI1_ClockSource ClockSource
            {
                get
                {
                    return _ClockSource;
                }
                set
                {
                    if (value != _ClockSource)
                        Parent.RequestChange(CardId, "clocksource", (int)value);
                }
            }

            /// <summary>
            /// MADI ports 1 to 4 map to zero-based parameter names "output_clock.0" to
            /// "output_clock.3". ValueDeserializer and LookupVariableName match on these same
            /// strings, so all three places must change together.
            /// </summary>
            public eAPI1_Clock Output_Clock_MADI1
            {
                get
                {
                    return _Output_Clock_MADI1;
                }
                set
                {
                    if (value != _Output_Clock_MADI1)
                        Parent.RequestChange(CardId, "output_clock.0", (int)value);
                }
            }
            public eAPI1_Clock Output_Clock_MADI2
            {
                get
                {
                    return _Output_Clock_MADI2;
                }
                set
                {
                    if (value != _Output_Clock_MADI2)
                        Parent.RequestChange(CardId, "output_clock.1", (int)value);
                }
            }
            public eAPI1_Clock Output_Clock_MADI3
            {
                get
                {
                    return _Output_Clock_MADI3;
                }
                set
                {
                    if (value != _Output_Clock_MADI3)
                        Parent.RequestChange(CardId, "output_clock.2", (int)value);
                }
            }
            public eAPI1_Clock Output_Clock_MADI4
            {
                get
                {
                    return _Output_Clock_MADI4;
                }
                set
                {
                    if (value != _Output_Clock_MADI4)
                        Parent.RequestChange(CardId, "output_clock.3", (int)value);
                }
            }

            /// <summary>
            /// As with the clocks, MADI1 to MADI4 use "output_channels.0" to "output_channels.3".
            /// The enum value is sent as its integer.
            /// </summary>
            public eAPI1_ChannelCount Output_ChannelCount_MADI1
            {
                get
                {
                    return _Output_ChannelCount_MADI1;
                }
                set
                {
                    if (value != _Output_ChannelCount_MADI1)
                        Parent.RequestChange(CardId, "output_channels.0", (int)value);
                }
            }
            public eAPI1_ChannelCount Output_ChannelCount_MADI2
            {
                get
                {
                    return _Output_ChannelCount_MADI2;
                }
                set
                {
                    if (value != _Output_ChannelCount_MADI2)
                        Parent.RequestChange(CardId, "output_channels.1", (int)value);
                }
            }
            public eAPI1_ChannelCount Output_ChannelCount_MADI3
            {
                get
                {
                    return _Output_ChannelCount_MADI3;
                }
                set
                {
                    if (value != _Output_ChannelCount_MADI3)
                        Parent.RequestChange(CardId, "output_channels.2", (int)value);
                }
            }
            public eAPI1_ChannelCount Output_ChannelCount_MADI4
            {
                get
                {
                    return _Output_ChannelCount_MADI4;
                }
                set
                {
                    if (value != _Output_ChannelCount_MADI4)
                        Parent.RequestChange(CardId, "output_channels.3", (int)value);
                }
            }

            /// <summary>
            /// Returns the field's array reference itself, not a copy.
            /// </summary>
            public byte[] StatusArray
            {
                get
                {
                    return _StatusArray;
                }
            }
            #endregion

            #region Routing
            /// <summary>
            /// Maps a destination (audio block, channel) pair to the source (audio block, channel)
            /// pair that feeds it. Entries are written by ValueDeserializer;
            /// Output_Channel_SetSource only reads the map.
            /// </summary>
            public ObservableDictionary<KeyValuePair<eAPI1_AudioBlock, uint>, KeyValuePair<eAPI1_AudioBlock, uint>> Output_Channel_Routing
            {
                get
                {
                    return _Output_Channel_Routing;
                }
            }
            /// <summary>
            /// Sends a routing request for one destination channel. The local map is left
            /// unchanged, so Output_Channel_Routing shows the new source only after it is applied
            /// through ValueDeserializer or another writer of the cache.
            /// </summary>
            public void Output_Channel_SetSource(eAPI1_AudioBlock DestinationBlock, uint DestinationChannel, eAPI1_AudioBlock SourceBlock, uint SourceChannel)
            {
                KeyValuePair<eAPI1_AudioBlock, uint> destination = new KeyValuePair<eAPI1_AudioBlock, uint>(DestinationBlock, DestinationChannel);
                KeyValuePair<eAPI1_AudioBlock, uint> source = new KeyValuePair<eAPI1_AudioBlock, uint>(SourceBlock, SourceChannel);
                // If the destination already has exactly this source, the method returns early and
                // sends nothing. A destination with no entry always sends a request.
                if (_Output_Channel_Routing.ContainsKey(destination))
                {
                    if (_Output_Channel_Routing[destination].Equals(source))
                        return;
                }

                // The enum values are sent as integers. Destination block 1 channel 7 with source
                // block 0 channel 3 gives name "output_source.1.7" and value "0,3", which is the
                // same format that ValueDeserializer parses back.
                Parent.RequestChange(CardId, "output_source." + ((int)DestinationBlock).ToString() + "." + DestinationChannel.ToString(), ((int)SourceBlock).ToString() + "," + SourceChannel.ToString());
            }
            #endregion

            #region NON CONFIGURABLE
            //Status

            public UInt32 State { get; internal set; }


            /// <summary>
            /// All of these status values use internal auto-property setters. Assigning them raises
            /// no PropertyChanged, so any code that writes them must send its own notification if
            /// bindings need to update.
            /// </summary>
            public string StateText { get; internal set; }

            //The following fields are set by the Telnet code.

            public bool Input_Locked_MADI1 { get; internal set; }
            public bool Input_Locked_MADI2 { get; internal set; }
            public bool Input_Locked_MADI3 { get; internal set; }
            public bool Input_Locked_MADI4 { get; internal set; }

            public bool Input_Synced_MADI1 { get; internal set; }
            public bool Input_Synced_MADI2 { get; internal set; }
            public bool Input_Synced_MADI3 { get; internal set; }
            public bool Input_Synced_MADI4 { get; internal set; }

            public eAPI1_Clock Input_Clock_MADI1 { get; internal set; }
            public eAPI1_Clock Input_Clock_MADI2 { get; internal set; }
            public eAPI1_Clock Input_Clock_MADI3 { get; internal set; }
            public eAPI1_Clock Input_Clock_MADI4 { get; internal set; }

            public eAPI1_ChannelCount Input_ChannelCount_MADI1 { get; internal set; }
            public eAPI1_ChannelCount Input_ChannelCount_MADI2 { get; internal set; }
            public eAPI1_ChannelCount Input_ChannelCount_MADI3 { get; internal set; }
            public eAPI1_ChannelCount Input_ChannelCount_MADI4 { get; internal set; }

            public short AudioLevel_Input1 { get; internal set; }
            public short AudioLevel_Input2 { get; internal set; }
            public short AudioLevel_Input3 { get; internal set; }
            public short AudioLevel_Input4 { get; internal set; }
            public short AudioLevel_Input5 { get; internal set; }
            public short AudioLevel_Input6 { get; internal set; }
            public short AudioLevel_Input7 { get; internal set; }
            public short AudioLevel_Input8 { get; internal set; }

            public short AudioLevel_Output1 { get; internal set; }
            public short AudioLevel_Output2 { get; internal set; }
            public short AudioLevel_Output3 { get; internal set; }
            public short AudioLevel_Output4 { get; internal set; }
            public short AudioLevel_Output5 { get; internal set; }
            public short AudioLevel_Output6 { get; internal set; }
            public short AudioLevel_Output7 { get; internal set; }
            public short AudioLevel_Output8 { get; internal set; }

            public string FirmwareVersion { get; internal set; }

            /// <summary>
            /// Reset and purge each send the value 1 for their parameter name.
            /// </summary>
            public void AudioCardReset() { Parent.RequestChange(CardId, "reset", 1); }
            public void AudioCardPurge() { Parent.RequestChange(CardId, "purge", 1); }
            /// <summary>
            /// Polling is controlled by a disable flag, so starting the pull sends 0 and stopping
            /// it sends 1.
            /// </summary>
            public void AudioCardStartPull() { Parent.RequestChange(CardId, "disable_polling", 0); }
            public void AudioCardStopPull() { Parent.RequestChange(CardId, "disable_polling", 1); }

            /// <summary>
            /// Applies one saved setting to the cached fields directly and sends nothing to the
            /// card. A name that is not handled here is ignored.
            /// </summary>
            public void ValueDeserializer(string Name, object Value)
            {
                // Exceptions thrown inside the delegate are caught there and stored in this
                // variable, then rethrown after Invoke returns.
                Exception invokeexception = null;
                // The label passed to Invoke is the card id in square brackets followed by the
                // parameter name.
                Parent.Invoke("[" + CardId + "] " + Name, delegate ()
                {
                    try
                    {
                        if (Name == "clockrange")
                        {
                            // `is int?` is true only for a boxed int. A null Value or a value of
                            // any other type throws, and the catch below wraps that exception.
                            if (Value is int?)
                                this._ClockRange = (eAPI1_ClockRange)(((int?)Value).Value);
                            else
                                throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "clocksource")
                        {
                            if (Value is int?)
                                this._ClockSource = (eAPI1_ClockSource)(((int?)Value).Value);
                            else
                                throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_clock.0")
                        {
                                // The four "output_clock.N" branches write the cache for MADI N+1
                                // directly. This is how the getters come to show a new value,
                                // since the property setters never write these fields.
                                if (Value is int?)
                                    this._Output_Clock_MADI1 = (eAPI1_Clock)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_clock.1")
                        {
                                if (Value is int?)
                                    this._Output_Clock_MADI2 = (eAPI1_Clock)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_clock.2")
                        {
                                if (Value is int?)
                                    this._Output_Clock_MADI3 = (eAPI1_Clock)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_clock.3")
                        {
                            if (Value is int?)
                                this._Output_Clock_MADI4 = (eAPI1_Clock)(((int?)Value).Value);
                            else
                                throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }

                        else if (Name == "output_channels.0")
                        {
                                if (Value is int?)
                                    this._Output_ChannelCount_MADI1 = (eAPI1_ChannelCount)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_channels.1")
                        {
                                if (Value is int?)
                                    this._Output_ChannelCount_MADI2 = (eAPI1_ChannelCount)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_channels.2")
                        {
                                if (Value is int?)
                                    this._Output_ChannelCount_MADI3 = (eAPI1_ChannelCount)(((int?)Value).Value);
                                else
                                    throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }
                        else if (Name == "output_channels.3")
                        {
                            if (Value is int?)
                                this._Output_ChannelCount_MADI4 = (eAPI1_ChannelCount)(((int?)Value).Value);
                            else
                                throw new Exception("DeserializeConfiguration: Inconsistent current value for " + Name + ".");
                        }

                        else if (Name.Length >= 17 && Name.Substring(0, 14) == "output_source." && Value is string)
                        {
                            // The guard requires at least 17 characters, the length of the
                            // shortest form "output_source.B.C". A value that is not a string
                            // skips this branch and is reported as an unknown parameter.
                            string[] pieces = Name.Split(separator_dot);
                            // For "output_source.2.15", pieces gives block 2 and channel 15. Input
                            // that is not a number, or a missing piece, throws, and the catch
                            // below wraps the error.
                            AA_MADI.eAPI1_AudioBlock destination_block = (eAPI1_AudioBlock)int.Parse(pieces[1]);
                            uint destination_index = uint.Parse(pieces[2]);
                            // The value must be "block,channel". For example, "0,3" gives source
                            // block 0 and channel 3.
                            pieces = ((string)Value).Split(seperator_comma);
                            int source_block = int.Parse(pieces[0]);
                            uint source_index = uint.Parse(pieces[1]);
                            // The indexer adds a new destination or overwrites the existing one,
                            // so loading the same destination twice keeps the last source.
                            this._Output_Channel_Routing[new KeyValuePair<eAPI1_AudioBlock, uint>(destination_block, destination_index)] = new KeyValuePair<eAPI1_AudioBlock, uint>((eAPI1_AudioBlock)source_block, source_index);
                        }
                        else
                        {
                            // A name that matches none of the branches throws, and the catch below
                            // turns that into a wrapped exception.
                            throw new Exception("DeserializeConfiguration: Unknown parameter " + Name + ".");
                        }

                    }
                    catch (Exception e)
                    {
                        // Only the inner message is kept. The new exception carries a prefix and
                        // does not keep the original exception or its type.
                        invokeexception = new Exception("DeserializeConfiguration: Inconsistent trigger settings in file. " + e.Message);
                    }
                });
                // After Invoke returns, any failure from the delegate is raised here on the
                // caller's side.
                if (invokeexception != null)
                    throw invokeexception;
            }
            #endregion
            /// <summary>
            /// Builds a readable label for a saved parameter, using the same names that
            /// ValueDeserializer accepts. A known name with a value of the wrong type falls through
            /// to the "unknown parameter" text instead of throwing.
            /// </summary>
            internal static string LookupVariableName(string Section, string Name, object Value)
            {
                if (Name == "clockrange")
                {
                    // When Value is not a boxed int, this branch returns nothing and control
                    // reaches the fallback at the end.
                    if (Value is int?)
                        return Section + " clock range";
                }
                else if (Name == "clocksource")
                {
                    if (Value is int?)
                        return Section + " clock source";
                }
                else if (Name == "output_clock.0")
                {
                    if (Value is int?)
                        return Section + " clock rate MADI-1";
                }
                else if (Name == "output_clock.1")
                {
                    if (Value is int?)
                        return Section + " clock rate MADI-2";
                }
                else if (Name == "output_clock.2")
                {
                    if (Value is int?)
                        return Section + " clock rate MADI-3";
                }
                else if (Name == "output_clock.3")
                {
                    if (Value is int?)
                        return Section + " clock rate MADI-4";
                }
                else if (Name == "output_channels.0")
                {
                    if (Value is int?)
                        return Section + " channel count MADI-1";
                }
                else if (Name == "output_channels.1")
                {
                    if (Value is int?)
                        return Section + " channel count MADI-2";
                }
                else if (Name == "output_channels.2")
                {
                    if (Value is int?)
                        return Section + " channel count MADI-3";
                }
                else if (Name == "output_channels.3")
                {
                    if (Value is int?)
                        return Section + " channel count MADI-4";
                }
                else if (Name.Length >= 17 && Name.Substring(0, 14) == "output_source." && Value is string)
                {
                    // Unlike ValueDeserializer, this method catches nothing, so a number that
                    // cannot be parsed or a missing piece in the name throws to the caller.
                    string[] pieces = Name.Split(separator_dot);
                    eAPI1_AudioBlock destination_block = (eAPI1_AudioBlock)int.Parse(pieces[1]);
                    uint destination_index = uint.Parse(pieces[2]);
                    // Only the four MADI blocks and Analog get a label. Any other block value
                    // leaves the switch and falls through to the "unknown parameter" text.
                    switch (destination_block)
                    {
                        case eAPI1_AudioBlock.MADI_1:
                            // Channels are zero-based in the name and one-based in the label. For
                            // example, "output_source.<MADI_1>.0" gives "source MADI-1 channel 1".
                            return Section + " source MADI-1 channel " + (destination_index + 1).ToString();
                        case eAPI1_AudioBlock.MADI_2:
                            return Section + " source MADI-2 channel " + (destination_index + 1).ToString();
                        case eAPI1_AudioBlock.MADI_3:
                            return Section + " source MADI-3 channel " + (destination_index + 1).ToString();
                        case eAPI1_AudioBlock.MADI_4:
                            return Section + " source MADI-4 channel " + (destination_index + 1).ToString();
                        case eAPI1_AudioBlock.Analog:
                            return Section + " source analog output channel " + (destination_index + 1).ToString();
                    }
                }
                // This is reached for unknown names, for values of the wrong type, and for routing
                // destinations in blocks not listed above.
                return Section + " unknown parameter " + Name;
            }
        }

        #endregion


    }
}
