/*
 * Keeps a local copy of the unit's GPIO and TSL tally values and sends change requests back to it.
 * ValueDeserializerTallies takes each reported section, name and value, and routes it. Per-point
 * values go to a TallyGroup for GPIs, GPOs, server in/out, or each client's in/out. Single values
 * go to fields that the GPIO and TSL properties read. The observable maps that these properties
 * expose are the same instances that the groups fill, so incoming values show up in them directly.
 * The request methods only build a section path and pass it to RequestChange. The local maps and
 * fields change only when the unit reports the new value back.
 */
using System;
using System.ComponentModel;
using Helpers;
using TallyEditor;

namespace FenroRa
{
    /// <summary>
    /// The unit's GPIOs and TSL tallies (TallyEditor.IGPIOs). Sections: "gpio" (led,
    /// scripttokens, functions), "gpi.N", "gpo.N", "tslserver" (tcpport, udpport, tcpstatus,
    /// udpstatus, clients, scripttokens), "tslserver.in.N", "tslserver.out.N", "tslclient.C" (id,
    /// porthostprotocol, status, scripttokens), "tslclient.C.in.N", "tslclient.C.out.N". A point
    /// has state (0 open, 1 closed), label, script, scriptenabled, scriptpolarity, and a GPO also
    /// function, toggletimeout and oneshotstatus; each is requested under the same name.
    /// </summary>
    public partial class TelnetObjectBTF1x
    {
        /// <summary>
        /// The values of one group of points, keyed by point number.
        /// </summary>
        internal class TallyGroup
        {
            /// <summary>
            /// Each map holds only the points the unit has reported for that field. A point leaves
            /// the map when its value arrives as null or as the wrong type.
            /// </summary>
            public readonly ObservableDictionary<uint, EGPIO_State> State = new ObservableDictionary<uint, EGPIO_State>();
            public readonly ObservableDictionary<uint, string> Label = new ObservableDictionary<uint, string>();
            public readonly ObservableDictionary<uint, string> Script = new ObservableDictionary<uint, string>();
            public readonly ObservableDictionary<uint, bool> ScriptEnabled = new ObservableDictionary<uint, bool>();
            public readonly ObservableDictionary<uint, EGPIO_Script_Polarity> ScriptPolarity = new ObservableDictionary<uint, EGPIO_Script_Polarity>();
            public readonly ObservableDictionary<uint, string> Function = new ObservableDictionary<uint, string>();
            public readonly ObservableDictionary<uint, uint> ToggleTimeOut = new ObservableDictionary<uint, uint>();
            public readonly ObservableDictionary<uint, uint> OneShotStatus = new ObservableDictionary<uint, uint>();

            /// <summary>
            /// A null Value removes the point rather than storing a default, so a map's Count
            /// counts only reported points. ValueDeserializerTallies relies on this for
            /// GPIO_Present.
            /// </summary>
            static void Put<V>(ObservableDictionary<uint, V> To, uint Point, object Value, Func<object, V> Convert)
            {
                if (Value == null) To.Remove(Point);
                else To[Point] = Convert(Value);
            }

            /// <summary>
            /// Names not in the switch, such as "oneshotreset", are ignored. The same method serves
            /// GPI, GPO and TSL groups, so a group simply never fills the fields its section does
            /// not send.
            /// </summary>
            internal void FromDevice(uint Point, string Name, object Value)
            {
                switch (Name)
                {
                    // Value as int? turns a non-int value into null, which Put treats as removal.
                    // For example, 1 is stored as EGPIO_State 1 (closed), while the string "1"
                    // removes the point.
                    case "state": Put(State, Point, Value as int?, v => (EGPIO_State)((int?)v).Value); break;
                    case "label": Put(Label, Point, Value as string, v => (string)v); break;
                    case "script": Put(Script, Point, Value as string, v => (string)v); break;
                    // 0 becomes false and any other int becomes true, so 2 also enables the
                    // script.
                    case "scriptenabled": Put(ScriptEnabled, Point, Value as int?, v => ((int?)v).Value != 0); break;
                    case "scriptpolarity": Put(ScriptPolarity, Point, Value as int?, v => (EGPIO_Script_Polarity)((int?)v).Value); break;
                    case "function": Put(Function, Point, Value as string, v => (string)v); break;
                    // The unit sends ints, which are cast to uint here. GPO_Request_Toggle_TimeOut
                    // casts the other way when sending.
                    case "toggletimeout": Put(ToggleTimeOut, Point, Value as int?, v => (uint)((int?)v).Value); break;
                    case "oneshotstatus": Put(OneShotStatus, Point, Value as int?, v => (uint)((int?)v).Value); break;
                }
            }
        }

        /// <summary>
        /// GPI, GPO and the server groups exist for the object's whole life. Client groups are
        /// created on demand by TSLClientForce.
        /// </summary>
        readonly TallyGroup GPI = new TallyGroup(), GPO = new TallyGroup(), TSLServerIn = new TallyGroup(), TSLServerOut = new TallyGroup();
        readonly System.Collections.Generic.Dictionary<uint, TallyGroup> TSLClientIn = new System.Collections.Generic.Dictionary<uint, TallyGroup>(), TSLClientOut = new System.Collections.Generic.Dictionary<uint, TallyGroup>();

        /// <summary>
        /// _GPIO_Functions starts as "" and is never set to null below, because the
        /// GPO_Function_Supports_* getters call Contains on it.
        /// </summary>
        string _GPIOLED, _GPIO_ScriptTokens, _GPIO_Functions = "", _TSLServer_ScriptTokens, _TSLClients_ScriptTokens;
        string _TSLTallyServer_TCPStatus, _TSLTallyServer_UDPStatus, _TSLTallyServer_Clients;
        int _TSLTallyServer_TCPPort, _TSLTallyServer_UDPPort;
        /// <summary>
        /// _TSLTallyServer_Present is only ever set to true here. The other three flags are
        /// recomputed from map counts after each value.
        /// </summary>
        bool _GPIO_Present, _GPIO_LabelsPresent, _TSLTallyServer_Present, _TSLTallyClients_Present;

        /// <summary>
        /// Section forms handled: "gpio", "gpi.N", "gpo.N", "tslserver", "tslserver.in.N" or
        /// "tslserver.out.N", "tslclient.C" and "tslclient.C.in.N" or "tslclient.C.out.N". Other
        /// sections only lead to the presence recomputation at the end.
        /// </summary>
        private void ValueDeserializerTallies(string Section, string Name, object Value)
        {
            // The split is done before Invoke, and the delegate captures the parts. For example,
            // "tslclient.2.in.5" gives four parts: client 2, direction "in", point 5.
            string[] Parts = Section.Split(SplitterCharsDot);
            // The whole update runs inside the delegate handed to Invoke, labelled with the
            // section and name.
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                // Once Disposed is set, the delegate changes nothing, including the presence
                // flags.
                if (Disposed) return;
                string s = Value as string;
                // A null or non-int value gives 0, so a cleared port reads as port 0.
                int i = (Value as int?) ?? 0;
                if (Section == "gpio")
                {
                    // Set is given a single property name each time. Properties derived from the
                    // same field, such as GPIOLEDPresent and the three Supports flags, are
                    // notified explicitly after it.
                    if (Name == "led") { Set(ref _GPIOLED, s, "GPIOLED"); NotifyPropertyChanged("GPIOLEDPresent"); }
                    else if (Name == "scripttokens") { Set(ref _GPIO_ScriptTokens, s, "GPIO_GPOScriptSupportedTokens"); NotifyPropertyChanged("GPIO_GPOSupportsScripts"); }
                    else if (Name == "functions") { Set(ref _GPIO_Functions, s ?? "", "GPO_Function_Supports_Normal"); NotifyPropertyChanged("GPO_Function_Supports_OneShot"); NotifyPropertyChanged("GPO_Function_Supports_Toggle"); }
                }
                else if (Parts[0] == "gpi" && Parts.Length == 2) GPI.FromDevice(uint.Parse(Parts[1]), Name, Value);
                else if (Parts[0] == "gpo" && Parts.Length == 2) GPO.FromDevice(uint.Parse(Parts[1]), Name, Value);
                else if (Section == "tslserver")
                {
                    // Names outside this list change no field here, but still count towards
                    // presence below.
                    if (Name == "tcpport") Set(ref _TSLTallyServer_TCPPort, i, "TSLTallyServer_TCPPort");
                    else if (Name == "udpport") Set(ref _TSLTallyServer_UDPPort, i, "TSLTallyServer_UDPPort");
                    else if (Name == "tcpstatus") Set(ref _TSLTallyServer_TCPStatus, s, "TSLTallyServer_TCPStatus");
                    else if (Name == "udpstatus") Set(ref _TSLTallyServer_UDPStatus, s, "TSLTallyServer_UDPStatus");
                    else if (Name == "clients") Set(ref _TSLTallyServer_Clients, s, "TSLTallyServer_Clients");
                    else if (Name == "scripttokens") Set(ref _TSLServer_ScriptTokens, s, "TSLTallyServer_ScriptSupportedTokens");
                    // Any non-null value in this section marks the server present, and nothing
                    // here clears the flag again.
                    if (Value != null) Set(ref _TSLTallyServer_Present, true, "TSLTallyServer_Present");
                }
                else if (Parts[0] == "tslserver" && Parts.Length == 3) (Parts[1] == "in" ? TSLServerIn : TSLServerOut).FromDevice(uint.Parse(Parts[2]), Name, Value);
                else if (Parts[0] == "tslclient")
                {
                    // A client section with no number after the dot cannot take this path, since
                    // Parts[1] is read unconditionally.
                    uint Client = uint.Parse(Parts[1]);
                    // This is true only when the client gains or loses its id, not when an
                    // existing id changes text.
                    bool ClientsChanged = false;
                    if (Parts.Length == 2)
                    {
                        if (Name == "id")
                        {
                            // Runs before the id is stored, so a client's point maps exist by the
                            // time it appears in TSLTallyClients_ID.
                            TSLClientForce(Client);
                            // For example, with no id yet for client 3 and s = "Cam", ContainsKey
                            // is false and s != null is true, so ClientsChanged is true. A second
                            // "Cam2" for the same client gives true versus true, so it is false.
                            ClientsChanged = TSLTallyClients_ID.ContainsKey(Client) != (s != null);
                            // Removing the id does not remove the client's point maps, host or
                            // status entries.
                            if (s == null) TSLTallyClients_ID.Remove(Client);
                            else
                            {
                                // A client's view reads its host and status as soon as it shows.
                                if (!TSLTallyClients_Port_Host_Protocol.ContainsKey(Client)) TSLTallyClients_Port_Host_Protocol[Client] = "";
                                // Existing values are kept; only a client seen for the first time
                                // gets empty strings.
                                if (!TSLTallyClients_Status.ContainsKey(Client)) TSLTallyClients_Status[Client] = "";
                                // The id is written last, so anything reacting to the new key
                                // finds the host and status entries already filled.
                                TSLTallyClients_ID[Client] = s;
                            }
                        }
                        else if (Name == "porthostprotocol") { if (s == null) TSLTallyClients_Port_Host_Protocol.Remove(Client); else TSLTallyClients_Port_Host_Protocol[Client] = s; }
                        else if (Name == "status") { if (s == null) TSLTallyClients_Status.Remove(Client); else TSLTallyClients_Status[Client] = s; }
                        else if (Name == "scripttokens") Set(ref _TSLClients_ScriptTokens, s, "TSLTallyClients_ScriptSupportedTokens");
                    }
                    else if (Parts.Length == 4)
                    {
                        // The indexer on the next line would throw for an unknown client. This
                        // call lets point values arriving before the id still create the maps.
                        TSLClientForce(Client);
                        (Parts[2] == "in" ? TSLClientIn : TSLClientOut)[Client].FromDevice(uint.Parse(Parts[3]), Name, Value);
                    }
                    // Captured before Set so that the next check can tell whether the flag was
                    // already true.
                    bool WasPresent = _TSLTallyClients_Present;
                    // Clients count as present only while some client has an id; point maps alone
                    // do not count.
                    Set(ref _TSLTallyClients_Present, TSLTallyClients_ID.Count > 0, "TSLTallyClients_Present");
                    // The main window makes a tab per client when this is raised, so a client that
                    // comes or goes while others stay raises it too.
                    if (ClientsChanged && WasPresent && _TSLTallyClients_Present) NotifyPropertyChanged("TSLTallyClients_Present");
                }
                // Recomputed after every value, whatever its section. Only reported GPI/GPO states
                // decide GPIO presence; labels, scripts and functions do not.
                Set(ref _GPIO_Present, GPI.State.Count + GPO.State.Count > 0, "GPIO_Present");
                Set(ref _GPIO_LabelsPresent, GPI.Label.Count + GPO.Label.Count > 0, "GPIO_LabelsPresent");
            });
        }

        /// <summary>
        /// The maps of a client, made with its first value.
        /// </summary>
        void TSLClientForce(uint Client)
        {
            // TSLClientIn and TSLClientOut are always filled together here, so checking one tells
            // whether the client has both.
            if (TSLClientIn.ContainsKey(Client)) return;
            TallyGroup In = TSLClientIn[Client] = new TallyGroup(), Out = TSLClientOut[Client] = new TallyGroup();
            // The public per-client maps receive the group's own dictionaries, not copies, so
            // FromDevice updates appear in them without further work. Only the fields listed here
            // are exposed per client.
            TSLTallyClients_InBound_State[Client] = In.State;
            TSLTallyClients_InBound_Label[Client] = In.Label;
            TSLTallyClients_OutBound_State[Client] = Out.State;
            TSLTallyClients_OutBound_ScriptEnabled[Client] = Out.ScriptEnabled;
            TSLTallyClients_OutBound_Script[Client] = Out.Script;
            TSLTallyClients_OutBound_Label[Client] = Out.Label;
            TSLTallyClients_OutBound_ScriptPolarity[Client] = Out.ScriptPolarity;
        }

        /// <summary>
        /// A null string is sent as "", so clearing a label or script is requested as an empty
        /// value.
        /// </summary>
        IDeleted Request(string Section, string Name, string Value, PropertyChangedEventHandler Callback) { return RequestChange(Section, Name, Value ?? "", Callback); }
        IDeleted Request(string Section, string Name, int Value, PropertyChangedEventHandler Callback) { return RequestChange(Section, Name, Value, Callback); }
        /// <summary>
        /// For example, Point("gpo", 3) gives "gpo.3", the same form that ValueDeserializerTallies
        /// parses.
        /// </summary>
        static string Point(string Group, uint Port) { return Group + "." + Port.ToString(); }
        /// <summary>
        /// For example, ClientPoint(2, "out", 5) gives "tslclient.2.out.5".
        /// </summary>
        static string ClientPoint(uint Client, string Way, uint Port) { return "tslclient." + Client.ToString() + "." + Way + "." + Port.ToString(); }

        #region GPIO

        public bool GPIO_Present { get { return _GPIO_Present; } }
        public bool GPIO_LabelsPresent { get { return _GPIO_LabelsPresent; } }
        /// <summary>
        /// Scripts count as supported once the unit reports any tokens value, even an empty one.
        /// Only null means unsupported.
        /// </summary>
        public bool GPIO_GPOSupportsScripts { get { return _GPIO_ScriptTokens != null; } }
        public string GPIO_GPOScriptSupportedTokens { get { return _GPIO_ScriptTokens; } }
        public ObservableDictionary<uint, EGPIO_State> GPIO_GPI_State { get { return GPI.State; } }
        public ObservableDictionary<uint, EGPIO_State> GPIO_GPO_State { get { return GPO.State; } }
        public ObservableDictionary<uint, bool> GPIO_GPO_ScriptEnabled { get { return GPO.ScriptEnabled; } }
        public ObservableDictionary<uint, string> GPIO_GPO_Script { get { return GPO.Script; } }
        public ObservableDictionary<uint, string> GPIO_GPI_Label { get { return GPI.Label; } }
        public ObservableDictionary<uint, string> GPIO_GPO_Label { get { return GPO.Label; } }
        public ObservableDictionary<uint, EGPIO_Script_Polarity> GPIO_GPO_ScriptPolarity { get { return GPO.ScriptPolarity; } }
        public bool GPIOLEDPresent { get { return _GPIOLED != null; } }
        /// <summary>
        /// The setter only sends a request; _GPIOLED changes when the unit reports "led" back.
        /// Setting the current value sends nothing.
        /// </summary>
        public string GPIOLED { get { return _GPIOLED; } set { if (value != _GPIOLED) RequestChange("gpio", "led", value ?? ""); } }

        public IDeleted GPIO_GPI_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("gpi", port), "label", Label, PropertyChangedCallback); }
        /// <summary>
        /// Fire-and-forget: no callback and no local update. GPIO_GPO_State changes only when the
        /// unit reports the state.
        /// </summary>
        public void GPIO_GPO_Request_State(uint port, EGPIO_State state) { RequestChange(Point("gpo", port), "state", (int)state); }
        public void GPIO_GPO_Request_ScriptEnabled(uint port, bool Enabled) { RequestChange(Point("gpo", port), "scriptenabled", Enabled ? 1 : 0); }
        public void GPIO_GPO_Request_ScriptPolarity(uint port, EGPIO_Script_Polarity Polarity) { RequestChange(Point("gpo", port), "scriptpolarity", (int)Polarity); }
        public IDeleted GPIO_GPO_Request_Script(uint port, string Script, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("gpo", port), "script", Script, PropertyChangedCallback); }
        public IDeleted GPIO_GPO_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("gpo", port), "label", Label, PropertyChangedCallback); }

        /// <summary>
        /// The functions the unit lists in "functions", e.g. "normal;toggle;oneshot".
        /// </summary>
        public bool GPO_Function_Supports_Normal { get { return _GPIO_Functions.Contains("normal"); } }
        /// <summary>
        /// Contains matches substrings, so with functions "normal;toggle", Normal and Toggle are
        /// true and OneShot is false.
        /// </summary>
        public bool GPO_Function_Supports_OneShot { get { return _GPIO_Functions.Contains("oneshot"); } }
        public bool GPO_Function_Supports_Toggle { get { return _GPIO_Functions.Contains("toggle"); } }
        public ObservableDictionary<uint, uint> GPO_OneShot_Status { get { return GPO.OneShotStatus; } }
        /// <summary>
        /// Always sends 1; the reply side has no matching "oneshotreset" name, so progress shows
        /// through GPO_OneShot_Status instead.
        /// </summary>
        public void GPO_Function_OneShot_Reset(uint port) { RequestChange(Point("gpo", port), "oneshotreset", 1); }
        public ObservableDictionary<uint, string> GPO_Function { get { return GPO.Function; } }
        public IDeleted GPO_Request_Function(uint port, string function, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("gpo", port), "function", function, PropertyChangedCallback); }
        public ObservableDictionary<uint, uint> GPO_Toggle_TimeOut { get { return GPO.ToggleTimeOut; } }
        /// <summary>
        /// A timeout above int.MaxValue is sent through the int cast, so it is not sent as its uint
        /// value.
        /// </summary>
        public IDeleted GPO_Request_Toggle_TimeOut(uint port, uint Timeout, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("gpo", port), "toggletimeout", (int)Timeout, PropertyChangedCallback); }

        #endregion

        #region TSL tally server

        public bool TSLTallyServer_Present { get { return _TSLTallyServer_Present; } }
        /// <summary>
        /// Unlike GPIO_GPOScriptSupportedTokens, a missing value is returned as "" rather than
        /// null.
        /// </summary>
        public string TSLTallyServer_ScriptSupportedTokens { get { return _TSLServer_ScriptTokens ?? ""; } }
        public ObservableDictionary<uint, EGPIO_State> TSLTallyServer_InBound_State { get { return TSLServerIn.State; } }
        public ObservableDictionary<uint, string> TSLTallyServer_InBound_Label { get { return TSLServerIn.Label; } }
        public ObservableDictionary<uint, EGPIO_State> TSLTallyServer_OutBound_State { get { return TSLServerOut.State; } }
        public ObservableDictionary<uint, bool> TSLTallyServer_OutBound_ScriptEnabled { get { return TSLServerOut.ScriptEnabled; } }
        public ObservableDictionary<uint, string> TSLTallyServer_OutBound_Script { get { return TSLServerOut.Script; } }
        public ObservableDictionary<uint, string> TSLTallyServer_OutBound_Label { get { return TSLServerOut.Label; } }
        public ObservableDictionary<uint, EGPIO_Script_Polarity> TSLTallyServer_OutBound_ScriptPolarity { get { return TSLServerOut.ScriptPolarity; } }
        public int TSLTallyServer_TCPPort { get { return _TSLTallyServer_TCPPort; } }
        public int TSLTallyServer_UDPPort { get { return _TSLTallyServer_UDPPort; } }
        public string TSLTallyServer_TCPStatus { get { return _TSLTallyServer_TCPStatus; } }
        public string TSLTallyServer_UDPStatus { get { return _TSLTallyServer_UDPStatus; } }
        public string TSLTallyServer_Clients { get { return _TSLTallyServer_Clients; } }

        /// <summary>
        /// Server in-bound points use the section "tslserver.in.N". Any direction other than "in"
        /// is filed under out-bound when values come back.
        /// </summary>
        public IDeleted TSLTallyServer_InBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("tslserver.in", port), "label", Label, PropertyChangedCallback); }
        public void TSLTallyServer_InBound_Request_State(uint port, EGPIO_State state) { RequestChange(Point("tslserver.in", port), "state", (int)state); }
        public void TSLTallyServer_OutBound_Request_State(uint port, EGPIO_State state) { RequestChange(Point("tslserver.out", port), "state", (int)state); }
        public void TSLTallyServer_OutBound_Request_ScriptEnabled(uint port, bool Enabled) { RequestChange(Point("tslserver.out", port), "scriptenabled", Enabled ? 1 : 0); }
        public void TSLTallyServer_OutBound_Request_ScriptPolarity(uint port, EGPIO_Script_Polarity Polarity) { RequestChange(Point("tslserver.out", port), "scriptpolarity", (int)Polarity); }
        public IDeleted TSLTallyServer_OutBound_Request_Script(uint port, string Script, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("tslserver.out", port), "script", Script, PropertyChangedCallback); }
        public IDeleted TSLTallyServer_OutBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(Point("tslserver.out", port), "label", Label, PropertyChangedCallback); }

        #endregion

        #region TSL tally clients

        public bool TSLTallyClients_Present { get { return _TSLTallyClients_Present; } }
        public string TSLTallyClients_ScriptSupportedTokens { get { return _TSLClients_ScriptTokens ?? ""; } }
        /// <summary>
        /// This map alone decides TSLTallyClients_Present. The nested maps below are keyed by the
        /// same client number but are filled by TSLClientForce.
        /// </summary>
        public ObservableDictionary<uint, string> TSLTallyClients_ID { get; } = new ObservableDictionary<uint, string>();
        public ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_State>> TSLTallyClients_InBound_State { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_State>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, string>> TSLTallyClients_InBound_Label { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, string>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_State>> TSLTallyClients_OutBound_State { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_State>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, bool>> TSLTallyClients_OutBound_ScriptEnabled { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, bool>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, string>> TSLTallyClients_OutBound_Script { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, string>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, string>> TSLTallyClients_OutBound_Label { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, string>>();
        public ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_Script_Polarity>> TSLTallyClients_OutBound_ScriptPolarity { get; } = new ObservableDictionary<uint, ObservableDictionary<uint, EGPIO_Script_Polarity>>();
        public ObservableDictionary<uint, string> TSLTallyClients_Port_Host_Protocol { get; } = new ObservableDictionary<uint, string>();
        public ObservableDictionary<uint, string> TSLTallyClients_Status { get; } = new ObservableDictionary<uint, string>();

        public IDeleted TSLTallyClients_InBound_Request_Label(uint Client, uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(ClientPoint(Client, "in", port), "label", Label, PropertyChangedCallback); }
        public void TSLTallyClients_InBound_Request_State(uint Client, uint port, EGPIO_State state) { RequestChange(ClientPoint(Client, "in", port), "state", (int)state); }
        public void TSLTallyClients_OutBound_Request_State(uint Client, uint port, EGPIO_State state) { RequestChange(ClientPoint(Client, "out", port), "state", (int)state); }
        public void TSLTallyClients_OutBound_Request_ScriptEnabled(uint Client, uint port, bool Enabled) { RequestChange(ClientPoint(Client, "out", port), "scriptenabled", Enabled ? 1 : 0); }
        public void TSLTallyClients_OutBound_Request_ScriptPolarity(uint Client, uint port, EGPIO_Script_Polarity Polarity) { RequestChange(ClientPoint(Client, "out", port), "scriptpolarity", (int)Polarity); }
        public IDeleted TSLTallyClients_OutBound_Request_Script(uint Client, uint port, string Script, PropertyChangedEventHandler PropertyChangedCallback) { return Request(ClientPoint(Client, "out", port), "script", Script, PropertyChangedCallback); }
        public IDeleted TSLTallyClients_OutBound_Request_Label(uint Client, uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback) { return Request(ClientPoint(Client, "out", port), "label", Label, PropertyChangedCallback); }
        /// <summary>
        /// Targets the client section itself ("tslclient.C"), the one whose "porthostprotocol"
        /// value fills TSLTallyClients_Port_Host_Protocol.
        /// </summary>
        public IDeleted TSLTallyClients_Request_Port_Host_Protocol(uint Client, string PHP, PropertyChangedEventHandler PropertyChangedCallback) { return Request("tslclient." + Client.ToString(), "porthostprotocol", PHP, PropertyChangedCallback); }

        #endregion
    }
}
