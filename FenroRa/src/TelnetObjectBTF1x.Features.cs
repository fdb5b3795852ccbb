/*
 * Turns the values the unit reports into observable lists and properties, and turns user changes
 * into change requests for the unit. Each ValueDeserializer method gets a section, a name and a
 * value, where a null value means the unit cleared it. Most of them run their work in a delegate
 * passed to Invoke, and that delegate returns at once when Disposed is set. Setters and request
 * methods change nothing locally: they call RequestChange, and the local state moves only when the
 * unit reports the new value. The network configuration download is the one blocking path: the
 * caller waits on EmnemaConfigLock until the "config" value arrives. Save files are built from the
 * section cache or parsed from bytes into SaveFileDataBTF1x, which files every value under a
 * labelled include.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using CaldaDor;
using Helpers;
using libemnema;
using static FenroRa.AA_MADI;

namespace FenroRa
{
    /// <summary>
    /// What the BTF1-x unit offers besides its matrix: diagnostics, services, users, traps
    /// targets, firmware, network setup, the AA-MADI cards, save files.
    /// </summary>
    public partial class TelnetObjectBTF1x : ITrapsTargetList
    {
        #region Diagnostics ("diag.N": name, value, syntax, sendToLed)

        /// <summary>
        /// Raised after each "name" update only; value, syntax and mask changes do not raise it.
        /// </summary>
        public event EventHandler DiagnosticsNameIndexChanged;
        /// <summary>
        /// Mirrors _Diagnostics by id so lookups need no scan; every add and remove below touches
        /// both collections together.
        /// </summary>
        private readonly Dictionary<uint, DiagnosticsEntry> DiagnosticsLookup = new Dictionary<uint, DiagnosticsEntry>();
        private readonly ObservableCollection<DiagnosticsEntry> _Diagnostics = new ObservableCollection<DiagnosticsEntry>();
        ObservableCollection<DiagnosticsEntry> IDiagnostics.Diagnostics { get { return _Diagnostics; } }

        /// <summary>
        /// Callback handed to each DiagnosticsEntryGeneric: it sends the entry's mask as 1 or 0 to
        /// "sendToLed" in the entry's "diag.N" section.
        /// </summary>
        private void DiagMaskChanged(DiagnosticsEntryGeneric obj)
        {
            RequestChange("diag." + obj.OptionIndex.ToString(), "sendToLed", obj.Mask ? 1 : 0);
        }

        /// <summary>
        /// An entry is made on its first value and dropped once the unit has cleared its name and
        /// value.
        /// </summary>
        private void ValueDeserializerDiag(string Section, string Name, object Value)
        {
            // The id is worked out before Invoke, and the delegate captures it.
            uint DiagId = (uint)SectionIndex(Section);
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                DiagnosticsEntry Diag;
                if (!DiagnosticsLookup.TryGetValue(DiagId, out Diag))
                {
                    // A cleared value for an entry not yet known is dropped, so a clear never
                    // creates an empty entry.
                    if (Value == null) return;
                    Diag = new DiagnosticsEntryGeneric(DiagId, DiagMaskChanged);
                    DiagnosticsLookup.Add(DiagId, Diag);
                    _Diagnostics.Add(Diag);
                }
                if (Name == "name")
                {
                    // A null name is stored as "", and the removal check below treats "" as
                    // cleared.
                    Diag.SetName_FromDevice((Value as string) ?? "");
                    DiagnosticsNameIndexChanged?.Invoke(this, EventArgs.Empty);
                }
                else if (Name == "value")
                    Diag.SetValueFromDevice(Value == null ? "" : Value.ToString());
                else if (Name == "syntax")
                    Diag.SetValueFormatFromDevice((Value as string) ?? "rS");
                else if (Name == "sendToLed" && Value is int?)
                    Diag.SetMask_FromDevice(((int?)Value).Value == 1);
                // Removal needs a null in this very message plus an empty name and value. For
                // example, if the name is cleared and then the value is cleared, the entry goes on
                // the second message. A null syntax on an entry whose name and value are already
                // empty also removes it.
                if (Value == null && Diag.Name == "" && Diag.Value == "")
                {
                    DiagnosticsLookup.Remove(DiagId);
                    _Diagnostics.Remove(Diag);
                }
            });
        }

        #endregion

        #region Services ("service.&lt;id&gt;")

        /// <summary>
        /// Stays null until the first non-null service value arrives. Once made, it is never set
        /// back to null, even when every service has left.
        /// </summary>
        private ObservableDictionary<string, Service> _Services;

        /// <summary>
        /// A network service of the unit. Clients are keyed by the unit's client id, with the
        /// value "host;status;auth;userid".
        /// </summary>
        public class Service : INotifyPropertyChanged
        {
            /// <summary>
            /// Each property starts null and is filled only from FromDevice; nothing outside this
            /// file sets it.
            /// </summary>
            public Service(string Id)
            {
                this.Id = Id;
            }
            public string Id { get; private set; }
            public string Description { get; private set; }
            public bool? Enabled { get; private set; }
            public string Status { get; private set; }
            public int? DynamicTCPPort { get; private set; }
            public int? FixedTCPPort { get; private set; }
            public int? FixedUDPPort { get; private set; }
            public ObservableDictionary<string, string> Clients { get; } = new ObservableDictionary<string, string>();

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Numeric fields take Value only when it is an int, so a cleared or non-int value sets
            /// them to null. Enabled follows the same rule: it is null when there is no int, and
            /// otherwise true for any non-zero number.
            /// </summary>
            internal void FromDevice(string Name, object Value)
            {
                int? i = Value as int?;
                switch (Name)
                {
                    case "description": Description = Value as string; break;
                    case "enabled": Enabled = i == null ? (bool?)null : i.Value != 0; break;
                    case "status": Status = Value as string; break;
                    case "DynamicTCPPort": DynamicTCPPort = i; break;
                    case "FixedTCPPort": FixedTCPPort = i; break;
                    case "FixedUDPPort": FixedUDPPort = i; break;
                    default:
                        // A "client.<id>" name sets the client's text when the value is a string,
                        // and removes that client for anything else, null included.
                        if (Name.StartsWith("client."))
                        {
                            string Key = Name.Substring(7);
                            if (Value is string s) Clients[Key] = s;
                            else Clients.Remove(Key);
                        }
                        // Client updates and unknown names return here, so no PropertyChanged is
                        // raised on the service for them.
                        return;
                }
                // The lowercase wire names are capitalised into property names, for example
                // "status" becomes "Status". The port names are passed on as they come, because
                // they already match the property names.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name == "description" || Name == "enabled" || Name == "status" ? char.ToUpper(Name[0]) + Name.Substring(1) : Name));
            }
        }

        /// <summary>
        /// The list exists once the unit reports a service; a service leaves when its description
        /// is cleared.
        /// </summary>
        private void ValueDeserializerService(string Section, string Name, object Value)
        {
            // Drops the 8-character "service." prefix, so "service.x" gives the id "x".
            string Id = Section.Substring(8);
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                if (_Services == null)
                {
                    if (Value == null) return;
                    _Services = new ObservableDictionary<string, Service>();
                    NotifyPropertyChanged("Services");
                }
                // A cleared value for a service not yet known is dropped, so clears never create
                // services.
                if (!_Services.TryGetValue(Id, out Service S))
                {
                    if (Value == null) return;
                    _Services[Id] = S = new Service(Id);
                }
                // The value is applied before removal, so a removed Service still holds a null
                // Description.
                S.FromDevice(Name, Value);
                // Only a cleared description removes a service; other nulls just clear one
                // property.
                if (Name == "description" && Value == null)
                    _Services.Remove(Id);
            });
        }

        #endregion

        #region Users ("authdb.N": username, realname, accesslevel; requests create, remove, password)

        /// <summary>
        /// AuthDBValues keeps the last raw text of each name for each id, even after the entry has
        /// left the list.
        /// </summary>
        private readonly ObservableCollection<AuthDBEntry> _AuthDB = new ObservableCollection<AuthDBEntry>();
        private readonly Dictionary<uint, string[]> AuthDBValues = new Dictionary<uint, string[]>();
        ObservableCollection<AuthDBEntry> IAuthDB.AuthDB_List { get { return _AuthDB; } }
        /// <summary>
        /// These only send requests; the list changes when the unit reports "create", "username"
        /// and the other names back.
        /// </summary>
        void IAuthDB.AuthDB_Request_Create(uint id) { RequestChange("authdb." + id.ToString(), "create", 1); }
        void IAuthDB.AuthDB_Request_Remove(uint id) { RequestChange("authdb." + id.ToString(), "remove", 1); }
        void IAuthDB.AuthDB_Request_Password(uint id, string Password) { RequestChange("authdb." + id.ToString(), "password", Password); }

        /// <summary>
        /// A user is listed while the unit reports a username or a create is pending; a pending
        /// remove marks it VirtualDelete.
        /// </summary>
        private void ValueDeserializerAuthDB(string Section, string Name, object Value)
        {
            uint Id = (uint)SectionIndex(Section);
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                if (!AuthDBValues.TryGetValue(Id, out string[] V))
                    AuthDBValues[Id] = V = new string[5];
                // Names outside those five, such as "password", stop here after the slot array
                // exists, and they change nothing else.
                int Slot = Array.IndexOf(new[] { "username", "realname", "create", "remove", "accesslevel" }, Name);
                if (Slot < 0) return;
                // Numbers are stored as their text, so a create of 1 is kept as "1", and a clear
                // stores null.
                V[Slot] = Value?.ToString();
                AuthDBEntry E = _AuthDB.FirstOrDefault(a => a.Id == Id);
                // An entry is listed while it has a username or a create of "1". For example, a
                // create reported before any username gives an entry whose UserName is "".
                if (V[0] == null && V[2] != "1")
                {
                    if (E != null) _AuthDB.Remove(E);
                    return;
                }
                if (E == null) _AuthDB.Add(E = new AuthDBEntry(Id));
                E.UserName = V[0] ?? "";
                E.RealName = V[1] ?? "";
                E.VirtualDelete = V[3] == "1";
                // The access level is parsed from its text, and a missing level counts as 0.
                E.AccessLevel = V[4] == null ? 0 : uint.Parse(V[4]);
            });
        }

        #endregion

        #region Traps targets ("trapstarget.N": host, port, maskstatus, maskconfig, masksfpdiag, maskemnema)

        /// <summary>
        /// This list holds only TrapsTargetEntry objects, which is what lets the Cast in the lookup
        /// below work.
        /// </summary>
        private readonly ObservableCollection<TrapsTargetEntryBase> _TrapsTargetEntries = new ObservableCollection<TrapsTargetEntryBase>();
        public ObservableCollection<TrapsTargetEntryBase> TrapsTargetEntries { get { return _TrapsTargetEntries; } }
        public event EventHandler<StringEventArgs> TrapsTargetOnLog;
        /// <summary>
        /// Both only send a request; entries appear and leave only when the unit reports their
        /// host.
        /// </summary>
        public void RequestAddTrapsTargetEntry(uint Index) { RequestChange("trapstarget." + Index.ToString(), "create", 1); }
        public void RequestRemoveTrapsTargetEntry(uint Index) { RequestChange("trapstarget." + Index.ToString(), "remove", 1); }

        /// <summary>
        /// One target the unit sends its traps to. A setter asks the unit; the entry changes when
        /// the unit reports it.
        /// </summary>
        public class TrapsTargetEntry : TrapsTargetEntryBase
        {
            /// <summary>
            /// Used only to send change requests for this entry's section.
            /// </summary>
            readonly TelnetObjectBTF1x Parent;
            readonly uint _Index;
            string _TargetHost = "";
            int _TargetPort;
            bool _MaskStatus, _MaskConfig, _MaskSFPDiag, _MaskEmnema;

            internal TrapsTargetEntry(TelnetObjectBTF1x Parent, uint Index)
            {
                this.Parent = Parent;
                _Index = Index;
            }

            public override event PropertyChangedEventHandler PropertyChanged;
            public override uint Index { get { return _Index; } }
            string Section { get { return "trapstarget." + _Index.ToString(); } }
            /// <summary>
            /// Each setter compares against the last reported value and sends a request only on a
            /// difference; the field itself is not changed. For example, setting the port to 162
            /// while 161 is reported sends "port" = 162, and the getter still returns 161 until the
            /// unit reports 162.
            /// </summary>
            public override string TargetHost { get { return _TargetHost; } set { if (value != _TargetHost) Parent.RequestChange(Section, "host", value ?? ""); } }
            public override int TargetPort { get { return _TargetPort; } set { if (value != _TargetPort) Parent.RequestChange(Section, "port", value); } }
            public override bool MaskStatus { get { return _MaskStatus; } set { if (value != _MaskStatus) Parent.RequestChange(Section, "maskstatus", value ? 1 : 0); } }
            public override bool MaskConfig { get { return _MaskConfig; } set { if (value != _MaskConfig) Parent.RequestChange(Section, "maskconfig", value ? 1 : 0); } }
            public override bool MaskSFPDiag { get { return _MaskSFPDiag; } set { if (value != _MaskSFPDiag) Parent.RequestChange(Section, "masksfpdiag", value ? 1 : 0); } }
            public override bool MaskEmnema { get { return _MaskEmnema; } set { if (value != _MaskEmnema) Parent.RequestChange(Section, "maskemnema", value ? 1 : 0); } }

            internal void FromDevice(string Name, object Value)
            {
                // A non-int value counts as 0, so a cleared port becomes 0 and a cleared mask
                // becomes false.
                int i = (Value as int?) ?? 0;
                switch (Name)
                {
                    // Each case also swaps the wire name for the property name, and that property
                    // name is what the event at the end carries.
                    case "host": _TargetHost = (Value as string) ?? ""; Name = "TargetHost"; break;
                    case "port": _TargetPort = i; Name = "TargetPort"; break;
                    case "maskstatus": _MaskStatus = i != 0; Name = "MaskStatus"; break;
                    case "maskconfig": _MaskConfig = i != 0; Name = "MaskConfig"; break;
                    case "masksfpdiag": _MaskSFPDiag = i != 0; Name = "MaskSFPDiag"; break;
                    case "maskemnema": _MaskEmnema = i != 0; Name = "MaskEmnema"; break;
                    // Unknown names, "create" and "remove" among them, change nothing and raise no
                    // event.
                    default: return;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name));
            }
        }

        /// <summary>
        /// A target is listed while the unit reports its host; "log" lines go to TrapsTargetOnLog.
        /// </summary>
        private void ValueDeserializerTrapsTarget(string Section, string Name, object Value)
        {
            uint Index = (uint)SectionIndex(Section);
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                // "log" is handled before any lookup, so a log line never creates or removes an
                // entry.
                if (Name == "log")
                {
                    if (Value is string s) TrapsTargetOnLog?.Invoke(this, new StringEventArgs(s));
                    return;
                }
                TrapsTargetEntry E = _TrapsTargetEntries.Cast<TrapsTargetEntry>().FirstOrDefault(t => t.Index == Index);
                // A cleared host is the one signal that removes a target.
                if (Name == "host" && Value == null)
                {
                    if (E != null) _TrapsTargetEntries.Remove(E);
                    return;
                }
                if (E == null)
                {
                    // Values for "create" and "remove" never make an entry. The first other
                    // non-null value does.
                    if (Value == null || Name == "create" || Name == "remove") return;
                    _TrapsTargetEntries.Add(E = new TrapsTargetEntry(this, Index));
                }
                // For a new entry this is the value that caused it to be created.
                E.FromDevice(Name, Value);
            });
        }

        #endregion

        #region Firmware status ("firmware": state, log.N; requests check, upgrade)

        /// <summary>
        /// Stays Unknown until the unit reports a state.
        /// </summary>
        private efirmwareUpgradeState _firmwareUpgradeState = efirmwareUpgradeState.Unknown;
        private readonly ObservableCollection<firmwareUpgradeLogLine> _firmwareUpgradeLastLog = new ObservableCollection<firmwareUpgradeLogLine>();
        public efirmwareUpgradeState firmwareUpgradeState { get { return _firmwareUpgradeState; } }
        public ObservableCollection<firmwareUpgradeLogLine> firmwareUpgradeLastLog { get { return _firmwareUpgradeLastLog; } }
        public void firmwareUpgradeTriggerCheck() { RequestChange("firmware", "check", 1); }
        public void firmwareUpgradeTriggerUpgrade() { RequestChange("firmware", "upgrade", 1); }

        private void ValueDeserializerFirmware(string Name, object Value)
        {
            Invoke("[firmware] " + Name, delegate ()
            {
                if (Disposed) return;
                if (Name == "state")
                    Set(ref _firmwareUpgradeState, Value is int? ? (efirmwareUpgradeState)((int?)Value).Value : efirmwareUpgradeState.Unknown, "firmwareUpgradeState");
                else if (Name.StartsWith("log."))
                {
                    // N in "log.N" is the line's index.
                    uint Index = uint.Parse(Name.Substring(4));
                    firmwareUpgradeLogLine Old = _firmwareUpgradeLastLog.FirstOrDefault(l => l.index == Index);
                    // Any line with this index is removed first, so a new text replaces it and a
                    // null value simply deletes it.
                    if (Old != null) _firmwareUpgradeLastLog.Remove(Old);
                    if (Value is string s)
                    {
                        // The line goes before the first line with a higher index, which keeps the
                        // list in ascending order. For example, with indexes 1, 2 and 5 present,
                        // index 3 is inserted at position 2.
                        int Pos = 0;
                        while (Pos < _firmwareUpgradeLastLog.Count && _firmwareUpgradeLastLog[Pos].index < Index) Pos++;
                        _firmwareUpgradeLastLog.Insert(Pos, new firmwareUpgradeLogLine(Index, s));
                    }
                }
            });
        }

        #endregion

        #region Network setup ("emnema": version, configv1, 8021x, ip.N, route.N, resolvconf, config)

        /// <summary>
        /// Null until the unit reports a version, and EmnemaNativeSupport is false while it is
        /// null.
        /// </summary>
        private string _EmnemaVersion;
        private bool _EmNeMaConfigCanSupportV1, _EmNeMa8021xSupported;
        private string _EmnemaStatusResolveConf;
        /// <summary>
        /// Both are keyed by N from "ip.N" and "route.N", so the status lists come out in index
        /// order. The getters lock them and return copies.
        /// </summary>
        private readonly SortedDictionary<int, EmNeMaDeviceIPNetwork> EmnemaIPs_ = new SortedDictionary<int, EmNeMaDeviceIPNetwork>();
        private readonly SortedDictionary<int, EmNeMaDeviceRoute> EmnemaRoutes = new SortedDictionary<int, EmNeMaDeviceRoute>();
        /// <summary>
        /// Guards EmnemaConfigReceived, which is shared by ValueDeserializerEmNeMa, which writes
        /// it, and DownloadEmNeMaConfig, which waits for it.
        /// </summary>
        private readonly object EmnemaConfigLock = new object();
        private string EmnemaConfigReceived;

        public bool EmnemaNativeSupport { get { return _EmnemaVersion != null; } }
        public string EmnemaVersion { get { return _EmnemaVersion; } }
        public bool EmNeMaConfigCanSupportV1 { get { return _EmNeMaConfigCanSupportV1; } }
        public bool EmNeMa8021xSupported { get { return _EmNeMa8021xSupported; } }
        public List<EmNeMaDeviceIPNetwork> EmnemaStatusIP { get { lock (EmnemaIPs_) return EmnemaIPs_.Values.ToList(); } }
        public string EmnemaStatusResolveConf { get { return _EmnemaStatusResolveConf; } }
        public List<EmNeMaDeviceRoute> EmnemaStatusRoute { get { lock (EmnemaRoutes) return EmnemaRoutes.Values.ToList(); } }

        /// <summary>
        /// Addresses and routes come as hex of the unit's EmNeMa records; "config" answers a
        /// download.
        /// </summary>
        private void ValueDeserializerEmNeMa(string Name, object Value)
        {
            string s = Value as string;
            // "config" is handled on the calling thread rather than through Invoke, so a blocked
            // DownloadEmNeMaConfig is woken directly. A null config also pulses, but it leaves the
            // field null, so the waiter goes on waiting.
            if (Name == "config")
            {
                lock (EmnemaConfigLock)
                {
                    EmnemaConfigReceived = s;
                    Monitor.PulseAll(EmnemaConfigLock);
                }
                return;
            }
            Invoke("[emnema] " + Name, delegate ()
            {
                if (Disposed) return;
                // Flag values are on for any non-zero int and off for null or any non-int.
                bool On = ((Value as int?) ?? 0) != 0;
                if (Name == "version")
                {
                    Set(ref _EmnemaVersion, s, "EmnemaVersion");
                    // EmnemaNativeSupport is derived from the version, so it is raised as well.
                    NotifyPropertyChanged("EmnemaNativeSupport");
                }
                else if (Name == "configv1") Set(ref _EmNeMaConfigCanSupportV1, On, "EmNeMaConfigCanSupportV1");
                else if (Name == "8021x") Set(ref _EmNeMa8021xSupported, On, "EmNeMa8021xSupported");
                else if (Name == "resolvconf") Set(ref _EmnemaStatusResolveConf, s, "EmnemaStatusResolveConf");
                else if (Name.StartsWith("ip."))
                {
                    lock (EmnemaIPs_)
                        if (s == null) EmnemaIPs_.Remove(int.Parse(Name.Substring(3)));
                        else EmnemaIPs_[int.Parse(Name.Substring(3))] = new EmNeMaDeviceIPNetwork(Unhex(s));
                    NotifyPropertyChanged("EmnemaStatusIP");
                }
                else if (Name.StartsWith("route."))
                {
                    lock (EmnemaRoutes)
                        if (s == null) EmnemaRoutes.Remove(int.Parse(Name.Substring(6)));
                        else EmnemaRoutes[int.Parse(Name.Substring(6))] = new EmNeMaDeviceRoute(Unhex(s));
                    NotifyPropertyChanged("EmnemaStatusRoute");
                }
            });
        }

        /// <summary>
        /// Upper-case hex with no separators, for example bytes 0x0A and 0xFF give "0AFF".
        /// </summary>
        static string Hex(byte[] Data)
        {
            return BitConverter.ToString(Data).Replace("-", "");
        }

        /// <summary>
        /// Two characters make one byte, the first one shifted into the high nibble. The length is
        /// halved, so an odd last character is ignored.
        /// </summary>
        static byte[] Unhex(string Hex)
        {
            byte[] ret = new byte[Hex.Length / 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = (byte)((((byte)Hex[i * 2]).Unhex() << 4) | ((byte)Hex[i * 2 + 1]).Unhex());
            return ret;
        }

        /// <summary>
        /// Asks for the configuration and waits up to 10 s for it. The cached copy is forgotten
        /// first, so an unchanged configuration is still delivered.
        /// </summary>
        public EmNeMaDeviceConfig DownloadEmNeMaConfig()
        {
            // SectionCacheLock guards Sections.
            lock (SectionCacheLock)
                if (Sections.ContainsKey("emnema")) Sections["emnema"].RemoveKey("config");
            // Cleared before the request goes out, so a value left from an earlier download cannot
            // be returned as this one's answer.
            lock (EmnemaConfigLock)
                EmnemaConfigReceived = null;
            new WriteQueueObjectTelnetGeneric("download", "emnema", 1, this, null).ExecuteDirect();
            string Hex;
            lock (EmnemaConfigLock)
            {
                // The deadline is fixed once. Each Wait gets only the time left, so wake-ups
                // without a configuration do not stretch the total past 10 s. The remaining time
                // is clamped at zero because Monitor.Wait rejects a negative timeout.
                DateTime Until = DateTime.Now.AddSeconds(10);
                while (EmnemaConfigReceived == null && DateTime.Now < Until)
                    Monitor.Wait(EmnemaConfigLock, Until - DateTime.Now > TimeSpan.Zero ? Until - DateTime.Now : TimeSpan.Zero);
                Hex = EmnemaConfigReceived;
            }
            if (Hex == null) throw new TimeoutException("The unit sent no network configuration");
            byte[] Data = Unhex(Hex);
            // The length chooses the type: at least EmNeMaDeviceConfigV1.Length bytes gives a V1
            // configuration, and anything shorter gives the base one.
            return Data.Length >= EmNeMaDeviceConfigV1.Length ? new EmNeMaDeviceConfigV1(Data) : new EmNeMaDeviceConfig(Data);
        }

        public void UploadEmNeMaConfig(EmNeMaDeviceConfig Config)
        {
            // The buffer size follows the runtime type, so a V1 configuration is sent at its
            // longer length.
            byte[] Data = new byte[Config is EmNeMaDeviceConfigV1 ? EmNeMaDeviceConfigV1.Length : EmNeMaDeviceConfig.Length];
            Config.CopyTo(Data, 0);
            // The bytes go out as one upper-case hex string in the "config" value of "emnema".
            new WriteQueueObjectTelnetGeneric("config", "emnema", Hex(Data), this, null).ExecuteDirect();
        }

        #endregion

        #region AA-MADI cards ("aamadi.0", "aamadi.1")

        /// <summary>
        /// Keyed by the full section name, "aamadi.0" or "aamadi.1".
        /// </summary>
        private readonly Dictionary<string, Telnet_AA_MADI> AA_MADI_Cards = new Dictionary<string, Telnet_AA_MADI>();
        /// <summary>
        /// A card that has not yet linked all four ports is returned as null, as if it were absent.
        /// </summary>
        AA_MADI.IAPI1 AA_MADI.IAPI1_Cards.AA_MADI_0 { get { return AA_MADI_Cards.TryGetValue("aamadi.0", out Telnet_AA_MADI C) && C.Linked ? C : null; } }
        AA_MADI.IAPI1 AA_MADI.IAPI1_Cards.AA_MADI_1 { get { return AA_MADI_Cards.TryGetValue("aamadi.1", out Telnet_AA_MADI C) && C.Linked ? C : null; } }

        /// <summary>
        /// A card is made with its first value and appears once it has named the matrix ports of
        /// its four MADI links ("AA_MADI_0" or "AA_MADI_1" is raised then): the card's view reads
        /// all four ports as it takes the card.
        /// </summary>
        private void ValueDeserializerAA_MADI(string Section, string Name, object Value)
        {
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                if (!AA_MADI_Cards.TryGetValue(Section, out Telnet_AA_MADI Card))
                {
                    if (Value == null) return;
                    // A card is created only by a non-null value, never by a clear.
                    AA_MADI_Cards[Section] = Card = new Telnet_AA_MADI(this, Section);
                }
                // Linked is read before the update, so the notification below fires only on the
                // change to linked. An example is the message that links the last of the four
                // ports.
                bool Linked = Card.Linked;
                Card.FromDevice(Name, Value);
                if (!Linked && Card.Linked)
                    NotifyPropertyChanged("AA_MADI_" + Section.Substring(7));
            });
        }

        private partial class Telnet_AA_MADI
        {
            readonly TelnetObjectBTF1x Parent;
            readonly string CardId;
            /// <summary>
            /// Hooked[k] is the cable driver whose PropertyChanged is subscribed for the MADI link
            /// at index k.
            /// </summary>
            Port MADI1, MADI2, MADI3, MADI4;
            readonly HardwareTypeInstance[] Hooked = new HardwareTypeInstance[4];
            eAPI1_ClockRange _ClockRange;
            eAPI1_ClockSource _ClockSource;
            /// <summary>
            /// These keep their 48 kHz and 64 channel starting values until the unit reports them.
            /// </summary>
            eAPI1_Clock _Output_Clock_MADI1 = eAPI1_Clock._48KHz, _Output_Clock_MADI2 = eAPI1_Clock._48KHz, _Output_Clock_MADI3 = eAPI1_Clock._48KHz, _Output_Clock_MADI4 = eAPI1_Clock._48KHz;
            eAPI1_ChannelCount _Output_ChannelCount_MADI1 = eAPI1_ChannelCount._64Ch, _Output_ChannelCount_MADI2 = eAPI1_ChannelCount._64Ch, _Output_ChannelCount_MADI3 = eAPI1_ChannelCount._64Ch, _Output_ChannelCount_MADI4 = eAPI1_ChannelCount._64Ch;
            byte[] _StatusArray = new byte[0];
            readonly ObservableDictionary<KeyValuePair<eAPI1_AudioBlock, uint>, KeyValuePair<eAPI1_AudioBlock, uint>> _Output_Channel_Routing = new ObservableDictionary<KeyValuePair<eAPI1_AudioBlock, uint>, KeyValuePair<eAPI1_AudioBlock, uint>>();

            /// <summary>
            /// True only once all four MADI links have a port.
            /// </summary>
            internal bool Linked { get { return MADI1 != null && MADI2 != null && MADI3 != null && MADI4 != null; } }

            internal Telnet_AA_MADI(TelnetObjectBTF1x Parent, string CardId)
            {
                this.Parent = Parent;
                this.CardId = CardId;
                Input_Clock_MADI1 = Input_Clock_MADI2 = Input_Clock_MADI3 = Input_Clock_MADI4 = eAPI1_Clock._48KHz;
                Input_ChannelCount_MADI1 = Input_ChannelCount_MADI2 = Input_ChannelCount_MADI3 = Input_ChannelCount_MADI4 = eAPI1_ChannelCount._64Ch;
            }

            /// <summary>
            /// Maps a status prefix to a property prefix, and the zero-based suffix is raised by
            /// one: "input_locked.0" sets Input_Locked_MADI1.
            /// </summary>
            static readonly Dictionary<string, string> StatusNames = new Dictionary<string, string>
            {
                { "input_locked", "Input_Locked_MADI" }, { "input_synced", "Input_Synced_MADI" }, { "input_clock", "Input_Clock_MADI" },
                { "input_channels", "Input_ChannelCount_MADI" }, { "audiolevel_input", "AudioLevel_Input" }, { "audiolevel_output", "AudioLevel_Output" },
            };

            /// <summary>
            /// A value from the card on the dispatcher: the clocks, the status, "port.k" (the matrix
            /// port of MADI k+1) and "&lt;status&gt;.k" values (k zero-based) here, the configuration
            /// through ValueDeserializer. Each raises its property's name.
            /// </summary>
            internal void FromDevice(string Name, object Value)
            {
                int? i = Value as int?;
                string[] Parts = Name.Split(separator_dot);
                // Each of these checks the full name, so the indexed forms further down are tried
                // only when none of these match.
                if (Name == "clockrange") { _ClockRange = (eAPI1_ClockRange)(i ?? 0); NotifyPropertyChanged("ClockRange"); }
                else if (Name == "clocksource") { _ClockSource = (eAPI1_ClockSource)(i ?? 0); NotifyPropertyChanged("ClockSource"); }
                else if (Name == "state") { State = (uint)(i ?? 0); NotifyPropertyChanged("State"); }
                else if (Name == "statetext") { StateText = Value as string; NotifyPropertyChanged("StateText"); }
                else if (Name == "firmwareversion") { FirmwareVersion = Value as string; NotifyPropertyChanged("FirmwareVersion"); }
                else if (Name == "statusarray") { _StatusArray = Unhex((Value as string) ?? ""); NotifyPropertyChanged("StatusArray"); }
                else if (Parts.Length == 2 && Parts[0] == "port" && i != null) Link(int.Parse(Parts[1]), (uint)i.Value);
                else if (Parts.Length == 2 && StatusNames.ContainsKey(Parts[0]) && i != null)
                {
                    string Property = StatusNames[Parts[0]] + (int.Parse(Parts[1]) + 1).ToString();
                    // The property is found by reflection, so its name must match the one composed
                    // above.
                    var Info = GetType().GetProperty(Property);
                    // A bool property is true for non-zero, an enum property gets the matching
                    // enum value, and any other property gets the int narrowed to short.
                    object Converted = Info.PropertyType == typeof(bool) ? i.Value != 0 : Info.PropertyType.IsEnum ? Enum.ToObject(Info.PropertyType, i.Value) : (object)(short)i.Value;
                    Info.SetValue(this, Converted);
                    NotifyPropertyChanged(Property);
                }
                else if (Value != null)
                {
                    // Other non-null values go to ValueDeserializer. For "output_clock.k" and
                    // "output_channels.k", the matching MADI k+1 property is raised afterwards.
                    // Cleared values under these other names are ignored.
                    ValueDeserializer(Name, Value);
                    if (Parts[0] == "output_clock") NotifyPropertyChanged("Output_Clock_MADI" + (int.Parse(Parts[1]) + 1).ToString());
                    else if (Parts[0] == "output_channels") NotifyPropertyChanged("Output_ChannelCount_MADI" + (int.Parse(Parts[1]) + 1).ToString());
                }
            }

            /// <summary>
            /// Puts MADI k+1 on a matrix port and follows that port's name and cable driver.
            /// </summary>
            void Link(int k, uint PortId)
            {
                // The port is created in the parent's table if the unit has not reported it yet,
                // so a link can come before the port's own values.
                if (!Parent.Ports.TryGetValue(PortId, out Port P))
                    Parent.Ports[PortId] = P = new Port(Parent, PortId);
                Port Old = GetMADI(k);
                // Relinking to the same port keeps the existing subscriptions and skips the
                // refresh.
                if (Old == P) return;
                if (Old != null) Old.PropertyChanged -= Port_PropertyChanged;
                // For k outside 0 to 3 nothing changes, since GetMADI already gave null and
                // nothing was unsubscribed.
                switch (k) { case 0: MADI1 = P; break; case 1: MADI2 = P; break; case 2: MADI3 = P; break; case 3: MADI4 = P; break; default: return; }
                P.PropertyChanged += Port_PropertyChanged;
                Follow(k);
            }

            Port GetMADI(int k)
            {
                switch (k) { case 0: return MADI1; case 1: return MADI2; case 2: return MADI3; case 3: return MADI4; default: return null; }
            }

            /// <summary>
            /// One port may back more than one link, so every matching k is refreshed.
            /// </summary>
            private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                for (int k = 0; k < 4; k++)
                    if (GetMADI(k) == sender) Follow(k);
            }

            void Follow(int k)
            {
                // Null when the link, its output port or the driver is missing; the hook is then
                // dropped.
                HardwareTypeInstance Driver = GetMADI(k)?.OutputPort?.ExtCableDriver;
                if (Hooked[k] != Driver)
                {
                    // Each link has its own driver handler, so the same handler is detached from
                    // the old driver and attached to the new one.
                    PropertyChangedEventHandler Handler = k == 0 ? MADI1_ExtCableDriver_PropertyChanged : k == 1 ? MADI2_ExtCableDriver_PropertyChanged : k == 2 ? (PropertyChangedEventHandler)MADI3_ExtCableDriver_PropertyChanged : MADI4_ExtCableDriver_PropertyChanged;
                    if (Hooked[k] != null) Hooked[k].PropertyChanged -= Handler;
                    Hooked[k] = Driver;
                    if (Driver != null) Driver.PropertyChanged += Handler;
                }
                // Raised on every call, even when the driver is unchanged, because a port change
                // may be a new name.
                NotifyPropertyChanged("NamePort" + (k + 1).ToString());
                NotifyPropertyChanged("Input_SignalDetected_MADI" + (k + 1).ToString());
            }

            public void Dispose()
            {
                // Unsubscribes from each linked port and forgets its hooked driver.
                for (int k = 0; k < 4; k++)
                {
                    if (GetMADI(k) != null) GetMADI(k).PropertyChanged -= Port_PropertyChanged;
                    Hooked[k] = null;
                }
                // With every link cleared, Linked is false afterwards.
                MADI1 = MADI2 = MADI3 = MADI4 = null;
            }
        }

        #endregion

        #region Save files

        /// <summary>
        /// What the unit reports now, one line per value, grouped into includes by what the value
        /// is.
        /// </summary>
        public SaveFileData GenerateSaveFileData()
        {
            // The whole cache is read under SectionCacheLock, so the snapshot is taken from one
            // consistent state.
            SaveFileDataBTF1x Data = new SaveFileDataBTF1x(SaveFileData.eSaveLoad.Save, this);
            lock (SectionCacheLock)
                foreach (var S in Sections)
                {
                    // SetSection must come before AddItem, because AddItem files values under the
                    // last section set.
                    Data.SetSection(S.Key);
                    foreach (var V in S.Value.DeviceValues())
                        Data.AddItem(V.Key, V.Value);
                }
            // Includes are refreshed before the lines are generated, in the same order as in
            // LoadFileData.
            Data.RefreshIncluded();
            Data.GenerateLines();
            return Data;
        }

        /// <summary>
        /// Reads a save file: "[section]" lines and "name=value" lines, a value being a number or
        /// a quoted escaped string as the unit writes them.
        /// </summary>
        public SaveFileData LoadFileData(byte[] data)
        {
            SaveFileDataBTF1x Data = new SaveFileDataBTF1x(SaveFileData.eSaveLoad.Load, this);
            int Number = 0;
            // Split on '\n', with '\r' trimmed next, so files with either line ending read the
            // same.
            foreach (string RawLine in Encoding.UTF8.GetString(data).Split('\n'))
            {
                Number++;
                string Line = RawLine.TrimEnd('\r');
                if (Line == "") continue;
                int p = Line.IndexOf('=');
                // A "[...]" line sets the section for the value lines after it.
                if (Line[0] == '[' && Line[Line.Length - 1] == ']')
                    Data.SetSection(Line.Substring(1, Line.Length - 2));
                else if (p < 1 || p == Line.Length - 1)
                    throw new FormatException("Line " + Number.ToString() + " is not a value: " + Line);
                else if (Line[p + 1] == '"' && Line.Length >= p + 3 && Line[Line.Length - 1] == '"')
                {
                    byte[] Bytes = Encoding.UTF8.GetBytes(Line);
                    // Start is the byte offset just after the opening quote, counted in UTF-8 so
                    // multibyte names still line up. For `x="ab"`, Start is 3 and the count is 6 -
                    // 3 - 1 = 2, giving "ab".
                    int Start = Encoding.UTF8.GetByteCount(Line.Substring(0, p + 2));
                    Data.AddItem(Line.Substring(0, p), Encoding.UTF8.GetString(Unescape(Bytes, Start, Bytes.Length - Start - 1)));
                }
                else
                    Data.AddItem(Line.Substring(0, p), int.Parse(Line.Substring(p + 1)));
            }
            Data.RefreshIncluded();
            Data.GenerateLines();
            return Data;
        }

        /// <summary>
        /// Queues the selected lines of a load file as one write; a newer load replaces the one
        /// still queued.
        /// </summary>
        public void SpawnAndQueueLoadFileData(SaveFileData Data)
        {
            // The selection is copied on the caller's thread; only the swap of the queued object
            // runs through eventInvoker.
            SaveFileDataBTF1x Selected = ((SaveFileDataBTF1x)Data).Selected();
            eventInvoker.Invoke((Action)delegate
            {
                // The new object is added before the old one is removed, so only one load stays
                // queued.
                WriteQueueObjectLoadFileData Old = LoadedLoadFileData;
                LoadedLoadFileData = new WriteQueueObjectLoadFileData(Selected, this);
                RaiseWriteQueueAdd(LoadedLoadFileData);
                if (Old != null) RaiseWriteQueueRemove(Old);
            });
        }

        internal partial class SaveFileDataBTF1x
        {
            internal readonly TelnetObjectBTF1x Target;
            /// <summary>
            /// Guards the counts and ExecuteFail, and each ExecuteDone method pulses it after its
            /// update.
            /// </summary>
            readonly object ExecuteLock = new object();
            Exception ExecuteFail;
            int ExecuteSuccessCount, ExecuteFailedCount;
            readonly Dictionary<string, Include> IncludesByLabel = new Dictionary<string, Include>();

            internal SaveFileDataBTF1x(eSaveLoad SaveLoad, TelnetObjectBTF1x Target) : base(SaveLoad)
            {
                this.Target = Target;
            }

            public override object Clone()
            {
                // Made with the same mode and target, then filled by ClonePopulate.
                SaveFileDataBTF1x New = new SaveFileDataBTF1x(SaveLoad, Target);
                ClonePopulate(New);
                return New;
            }

            /// <summary>
            /// A copy holding only the items the user has included.
            /// </summary>
            internal SaveFileDataBTF1x Selected()
            {
                // Only items the user included, plainly or as advanced, are copied, each with its
                // includes.
                SaveFileDataBTF1x New = new SaveFileDataBTF1x(SaveLoad, Target);
                foreach (var S in Sections)
                    foreach (ItemValue Item in S.Value.Items)
                        if (Item.IncludedByUser || Item.IncludedAdvancedByUser)
                        {
                            ItemValue Copy = new ItemValue(New.GetSection(S.Key), Item);
                            foreach (Include I in Item.GetIncludedInList())
                                Copy.AddToIncludedIn(New.IncludeForce((string)I.Label, I.Flags, I.Priority));
                        }
                New.RefreshIncluded();
                New.GenerateLines();
                return New;
            }

            void ExecuteDoneSuccess()
            {
                lock (ExecuteLock)
                {
                    ExecuteSuccessCount++;
                    Monitor.PulseAll(ExecuteLock);
                }
            }

            void ExecuteDoneFailed()
            {
                lock (ExecuteLock)
                {
                    ExecuteFailedCount++;
                    Monitor.PulseAll(ExecuteLock);
                }
            }

            void ExecuteDoneDisconnected()
            {
                lock (ExecuteLock)
                {
                    ExecuteFail = new ObjectDisposedException("Not connected");
                    Monitor.PulseAll(ExecuteLock);
                }
            }

            /// <summary>
            /// The first call for a label fixes its flags and priority; later calls with other
            /// flags or priorities return the existing include unchanged.
            /// </summary>
            Include IncludeForce(string Label, Include.eFlags Flags, int Priority)
            {
                if (!IncludesByLabel.TryGetValue(Label, out Include I))
                    IncludesByLabel[Label] = I = new Include(this, Label, Flags, Priority);
                return I;
            }

            /// <summary>
            /// Only these names are filed as "GPIO and tallies"; other values in those sections
            /// fall through to "Device information".
            /// </summary>
            static readonly string[] TallySettings = { "led", "label", "script", "scriptenabled", "scriptpolarity", "function", "toggletimeout", "porthostprotocol" };
            /// <summary>
            /// Included by default both when saving and when loading.
            /// </summary>
            const Include.eFlags Always = Include.eFlags.DefaultLoad | Include.eFlags.DefaultSave;

            /// <summary>
            /// Files each value under what it is. Values the unit only reports are read only and
            /// kept as "Device information"; SFP values may be read only on the unit, so they are
            /// maybe writable.
            /// </summary>
            public override void AddItem(string Name, object Value)
            {
                // Parts splits the last section set, for example "port.1" gives two parts, and a
                // five-part port section is an SFP one.
                string[] Parts = LastSection.Split(SplitterCharDot);
                string Label = null;
                Include.eFlags Flags = Always;
                int Priority = 0;
                eAccess Access = eAccess.ReadWrite;
                // SFP values are advanced and saved by default but not loaded by default.
                if (Parts[0] == "port" && Parts.Length == 5 && Name == "value") { Label = "SFP settings"; Flags = Include.eFlags.DefaultSave | Include.eFlags.Advanced; Priority = 1; Access = eAccess.MaybeReadWrite; }
                else if (Parts[0] == "port" && Parts.Length == 2 && (Name == "input.label" || Name == "output.label")) { Label = "Port labels"; Priority = 9; }
                else if (Parts[0] == "port" && Parts.Length == 2 && (Name == "output.source" || Name == "output.syncsource")) { Label = "Routing"; Priority = 8; }
                else if (Parts[0] == "port" && Parts.Length == 2 && Name.StartsWith("output.autosource.") && Name != "output.autosource.status") { Label = "Automatic changeover"; Priority = 7; }
                else if (Parts[0] == "port" && Parts.Length == 2 && (Name.EndsWith(".parameters") || Name == "input.analyzer.enabled")) { Label = "Module parameters"; Priority = 6; }
                else if (Parts[0] == "aamadi" && (Name == "clockrange" || Name == "clocksource" || Name.StartsWith("output_"))) { Label = "MADI cards"; Priority = 5; }
                else if ((LastSection == DeviceSection && (Name == "sysName" || Name == "sysContact" || Name == "sysLocation")) || (Parts[0] == "logo" && Name == "brightness")
                    || (Parts[0] == "diag" && Name == "sendToLed") || (Parts[0] == "service" && (Name == "enabled" || Name == "DynamicTCPPort"))
                    || (Parts[0] == "trapstarget" && (Name == "host" || Name == "port" || Name.StartsWith("mask"))))
                { Label = "System settings"; Flags = Include.eFlags.DefaultSave; Priority = 4; }
                else if ((Parts[0] == "gpio" || Parts[0] == "gpi" || Parts[0] == "gpo" || Parts[0].StartsWith("tsl")) && TallySettings.Contains(Name))
                { Label = "GPIO and tallies"; Priority = 3; }
                // A value matching no rule is read only and saved by default only.
                if (Label == null)
                {
                    Label = "Device information";
                    Flags = Include.eFlags.DefaultSave;
                    Access = eAccess.ReadOnly;
                }
                // Each item is filed in exactly one include, the one for its label.
                new ItemValue(GetSection(LastSection), Name, Value, 0, Access).AddToIncludedIn(IncludeForce(Label, Flags, Priority));
            }
        }

        #endregion
    }
}
