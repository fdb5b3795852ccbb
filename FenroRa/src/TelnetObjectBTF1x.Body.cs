/*
 * Models one BTF1-x unit reached over telnet. The constructor builds the hardware type table, the
 * main-board and daughter-board STM32 identity holders, the SFP and matrix models and the register
 * tables, and then asks for detection. Connection settings and credentials persist as "key=value"
 * lines. ValueDeserializer sends each reported value to a handler by its section, and most
 * handlers apply it on the dispatcher through Invoke and skip the work once Disposed is set. After
 * a probe finds the unit, PostInstallProbe takes over its connection, clears cached diagnostics,
 * waits for the replay, applies the values held back meanwhile and starts the keepalive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The main body of the BTF1-x unit: construction and persistence, detection over telnet, the
    /// dispatch of every reported value to its section handler, and the unit's own "[btf1x]"
    /// section (identity, MIB-II, serial numbers, the daughter board and the debug logs).
    /// </summary>
    public partial class TelnetObjectBTF1x
    {
        /// <summary>
        /// Passed with DeviceSection to KeepAliveStart once the connection is installed, so its
        /// unit is whatever KeepAliveStart expects.
        /// </summary>
        private const int KEEPALIVE_TIMEOUT = 3000;
        /// <summary>
        /// One name serves as the routing key in ValueDeserializer, the section of every request
        /// this file makes on the unit itself, the section the probe looks for and the keepalive
        /// section.
        /// </summary>
        internal const string DeviceSection = "btf1x";

        /// <summary>
        /// Checked at the start of each delegate this file hands to Invoke, so a value that lands
        /// after disposal touches no field and raises no notification.
        /// </summary>
        private bool Disposed;

        #region Constructors, and destructor

        /// <summary>
        /// Hardware type 1 ("None") must exist before any port is created, because every module
        /// slot starts with it. Detection starts at the end.
        /// </summary>
        public TelnetObjectBTF1x(Dispatcher eventInvoker, bool ForceConnect, IPAddress ForceHost, ushort ForcePort, IPAddress LastHost, ushort LastPort, string TelnetUsername, string TelnetPassword)
            : base(eventInvoker, ForceConnect, ForceHost, ForcePort, LastHost, LastPort, eNeedHardwareTypes.Yes)
        {
            // An indexed assignment, so it replaces any entry already at key 1 instead of failing
            // on a duplicate.
            _HardwareTypes[1] = new CaldaDor.HardwareType(1, "None");
            // Null credentials become "", so the getters, Serialize and the probe never see null.
            ___TelnetUsername = TelnetUsername ?? "";
            ___TelnetPassword = TelnetPassword ?? "";

            ((ISTM32)this).MCU_Dev = "Unknown";
            ((ISTM32)this).MCU_RevCode = "Unknown";
            ((ISTM32)this).MCU_Storage = "Unknown";
            // RightSTM32 sets its own three MCU strings to "Unknown" as well, so both boards start
            // alike.
            right = new RightSTM32(this);

            _SFPs = new CaldaDor.SFPModules();
            _MatrixSwitch = new MatrixBTF1x(this);
            // The reclockers of the main board (ports 1 to 16) and of a daughter board (17 to 32)
            // are GS12150s; their register tables always exist.
            for (int i = 1; i <= 32; i++)
            {
                // Every port number from 1 to 32 gets a fresh collection that FillInRegisters
                // fills with the 12150 table, so a register value for any of these ports has a
                // table to land in.
                GS12150s[i] = new System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register>();
                SemtechDebug.FillInRegisters(GS12150s[i], 12150);
            }
            // The matrix has a single register table, so it is filled once rather than per port.
            MacomDebug.FillInRegistersMatrix(M21036, 21036);

            // Detection is requested last so that everything the value handlers touch (right,
            // _MatrixSwitch, GS12150s, M21036) exists before the first value can arrive.
            DetectionThread_Request_Restart();
        }

        /// <summary>
        /// A unit found by discovery: no forced host, so the addresses EmNeMa reports are probed.
        /// </summary>
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            // No forced connection and no hosts; both port arguments are the telnet default of 23,
            // and the credentials are empty, so no login is done.
            return new TelnetObjectBTF1x(Manager.Dispatcher, false, null, 23, null, 23, "", "");
        }

        /// <summary>
        /// Disposed is set after base.Dispose, so delegates already queued through Invoke skip
        /// their work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The base class is disposed first and only then is the flag raised.
                base.Dispose(disposing);
                Disposed = true;
                if (disposing)
                {
                    // BeginInvoke posts the card disposal to the dispatcher without waiting for
                    // it, so AA_MADI_Cards is walked on the dispatcher thread.
                    eventInvoker.BeginInvoke((Action)delegate
                    {
                        foreach (Telnet_AA_MADI Card in AA_MADI_Cards.Values)
                            Card.Dispose();
                    });
                }
            }
            catch
            {
                // Any exception during disposal is swallowed; it only breaks into a debugger that
                // is attached.
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        #endregion

        #region Serialize/Deserialize

        public override string Serialize()
        {
            // The base lines come first, and each credential line ends with "\n" because
            // Deserialize splits on it; serialize_unescape in Deserialize reverses
            // serialize_escape.
            return base.Serialize() +
                   "TelnetUsername=" + serialize_escape(___TelnetUsername) + "\n" +
                   "TelnetPassword=" + serialize_escape(___TelnetPassword) + "\n";
        }

        /// <summary>
        /// Reads the "key=value" lines Serialize writes. Empty lines and unknown keys are skipped;
        /// a line without '=' throws. "null" for a host means no address.
        /// </summary>
        public static TelnetObjectBTF1x Deserialize(TornetraDeviceManager Manager, string Input)
        {
            // These defaults hold for any key that is missing: no forced connection, no hosts,
            // port 23 and empty credentials.
            bool ForceConnect = false;
            IPAddress Host = null, LastHost = null;
            ushort Port = 23, LastPort = 23;
            string SerialNumber = null, Username = "", Password = "";
            foreach (string S in Input.Split('\n'))
            {
                // The final "\n" leaves an empty last piece after Split, which is skipped here.
                if (S == "") continue;
                // The split is at the first '=' only, so a value may itself contain '=':
                // "TelnetUsername=a=b" gives the name "TelnetUsername" and the raw value "a=b".
                int p = S.IndexOf('=');
                if (p < 0) throw new ArgumentException("Serialized input is not valid");
                string ParameterName = S.Substring(0, p);
                string Value = S.Substring(p + 1);
                // Names match case-sensitively, and a repeated key keeps its last value;
                // bool.Parse, ushort.Parse and IPAddress.Parse throw on bad text, and nothing here
                // catches that.
                if (ParameterName == "SerialNumber") SerialNumber = Value;
                else if (ParameterName == "TelnetForceConnect") ForceConnect = bool.Parse(Value);
                else if (ParameterName == "TelnetHost") Host = Value == "null" ? null : IPAddress.Parse(Value);
                else if (ParameterName == "TelnetPort") Port = ushort.Parse(Value);
                else if (ParameterName == "TelnetLastHost") LastHost = Value == "null" ? null : IPAddress.Parse(Value);
                else if (ParameterName == "TelnetLastPort") LastPort = ushort.Parse(Value);
                else if (ParameterName == "TelnetUsername") Username = serialize_unescape(Value);
                else if (ParameterName == "TelnetPassword") Password = serialize_unescape(Value);
            }
            // The serial is known before the unit is reached, so the manager can index it.
            return new TelnetObjectBTF1x(Manager.Dispatcher, ForceConnect, Host, Port, LastHost, LastPort, Username, Password) { firmwareSerialNumber = SerialNumber == "" ? null : SerialNumber };
        }

        #endregion

        #region Telnet login (TelnetUsername/TelnetPassword)

        /// <summary>
        /// The stored credentials. The probe reads these fields and not the public getters, so a
        /// change still waiting in the queue is not used for login until Execute stores it.
        /// </summary>
        string ___TelnetUsername, ___TelnetPassword;
        /// <summary>
        /// Non-null only while a credential change waits in the write queue; the getters show its
        /// values in the meantime.
        /// </summary>
        WriteQueueObjectTelnetParameters2 TelnetParameters2VirtualWrite;

        /// <summary>
        /// The credentials the probe logs in with. A queued change shows here until it runs.
        /// </summary>
        public string TelnetUsername { get { return TelnetParameters2VirtualWrite != null ? TelnetParameters2VirtualWrite.Username : ___TelnetUsername; } }
        public string TelnetPassword { get { return TelnetParameters2VirtualWrite != null ? TelnetParameters2VirtualWrite.Password : ___TelnetPassword; } }

        /// <summary>
        /// Like TelnetParametersSet: the credentials become a pending override in the write queue;
        /// null drops the pending one.
        /// </summary>
        public void TelnetParameters2Set(WriteQueueObjectTelnetParameters2 value)
        {
            // Invoke puts the swap and the notifications on the dispatcher thread. The old item
            // leaves the queue before listeners hear of the change, and the new one is added only
            // afterwards.
            eventInvoker.Invoke((Action)delegate
            {
                WriteQueueObjectTelnetParameters2 old = TelnetParameters2VirtualWrite;
                TelnetParameters2VirtualWrite = value;
                // A new request replaces the pending one, so the queue never holds two credential
                // changes for this unit.
                if (old != null)
                    RaiseWriteQueueRemove(old);
                NotifyPropertyChanged("TelnetUsername");
                NotifyPropertyChanged("TelnetPassword");
                if (value != null)
                    RaiseWriteQueueAdd(value);
            });
        }

        /// <summary>
        /// Applying new credentials stores them and reconnects, so the next probe logs in with
        /// them.
        /// </summary>
        public class WriteQueueObjectTelnetParameters2 : WriteQueueObject
        {
            /// <summary>
            /// Never null; the constructor turns null into "".
            /// </summary>
            internal readonly string Username, Password;

            public WriteQueueObjectTelnetParameters2(string Username, string Password, TelnetObjectBTF1x Target)
            {
                this.Username = Username ?? "";
                this.Password = Password ?? "";
                this.Target = Target;
                Description = "Change Telnet username and password";
            }

            public override string Serialize()
            {
                // Appends the username line after the fields the base class writes.
                return base.Serialize() + Username + "\n";
            }

            protected override void Execute()
            {
                TelnetObjectBTF1x T = (TelnetObjectBTF1x)Target;
                // Runs on the owner's dispatcher, so the fields change on the same thread as the
                // getters and notifications.
                T.eventInvoker.Invoke((Action)delegate
                {
                    T.___TelnetUsername = Username;
                    T.___TelnetPassword = Password;
                    // "Serialize" is raised because the persisted text now holds the new
                    // credentials.
                    T.NotifyPropertyChanged("Serialize");
                    // The restart comes after the fields are set, so the new probe reads the new
                    // values.
                    T.DetectionThread_Request_Restart();
                });
            }
        }

        #endregion

        #region Write queue

        /// <summary>
        /// A telnet write gives back its cached virtual change; the credentials drop their
        /// override; the rest goes to the base class.
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            // The as-cast is null for every other kind of write, which then falls through to the
            // checks below.
            WriteQueueObjectTelnetGeneric telnet = reference as WriteQueueObjectTelnetGeneric;
            if (telnet != null)
            {
                eventInvoker.Invoke((Action)delegate
                {
                    // Deleted on the dispatcher thread before the section cache is told.
                    reference.Delete();
                });
                // The write object is passed along with nulls so the cache can take back the
                // virtual value this write placed. If the section has left the cache meanwhile,
                // there is nothing to take back.
                lock (SectionCacheLock)
                {
                    if (Sections.ContainsKey(telnet.Section))
                        Sections[telnet.Section].RequestVirtualChange(telnet.Name, null, null, telnet);
                }
                return;
            }
            if (reference is WriteQueueObjectTelnetParameters2)
            {
                // Clearing the override also raises the queue removal for the pending item,
                // through TelnetParameters2Set.
                TelnetParameters2Set(null);
                return;
            }
            base.RemoveQueueObject(reference);
        }

        /// <summary>
        /// Sends one value at once, outside the write queue, on its own thread: for debug pokes
        /// that take effect when clicked. A failure is dropped.
        /// </summary>
        internal void SendDirect(WriteQueueObject Write)
        {
            // One new thread per call. A Thread is a foreground thread by default, so a slow write
            // keeps the process alive until it ends.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // ExecuteDirect, not the queue's Execute path; any exception is dropped by the
                    // empty catch.
                    Write.ExecuteDirect();
                }
                catch { }
            });
            // The description in the name tells these threads apart in a debugger.
            thread.Name = "Direct write: " + Write.Description;
            thread.Start();
        }

        internal void SendDirect(string Section, string Name, int Value)
        {
            // Wraps one integer value as a generic telnet write for the given section and name.
            SendDirect(new WriteQueueObjectTelnetGeneric(Name, Section, Value, this, null));
        }

        #endregion

        #region Value deserializer

        /// <summary>
        /// Routes a value by its section; sections nobody knows are ignored. A malformed value
        /// stops only its own handling.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            try
            {
                // The exact names and prefixes are tried in this order. For example, "m23554.22"
                // reaches debug_M23554(22), and any section starting with "tslserver" goes to the
                // tallies even without a dot.
                if (Section == DeviceSection) ValueDeserializer_BTF1x(Name, Value);
                else if (Section.StartsWith("port.")) ValueDeserializerPort(Section, Name, Value);
                else if (Section.StartsWith("hardware.")) ValueDeserializerHardware(Section, Name, Value);
                else if (Section.StartsWith("diag.")) ValueDeserializerDiag(Section, Name, Value);
                else if (Section == "fandiag") ValueDeserializer_FanDiag(Section, Name, Value);
                else if (Section == "m21036") Invoke("[" + Section + "] " + Name, () => ValueDeserializerDebugRegister(Section, Name, Value, M21036));
                else if (Section.StartsWith("m23145.")) Invoke("[" + Section + "] " + Name, () => ValueDeserializerDebugRegister(Section, Name, Value, debug_M23145(SectionIndex(Section))));
                else if (Section.StartsWith("m23428.")) Invoke("[" + Section + "] " + Name, () => ValueDeserializerDebugRegister(Section, Name, Value, debug_M23428(SectionIndex(Section))));
                else if (Section.StartsWith("m23554.")) Invoke("[" + Section + "] " + Name, () => ValueDeserializerDebugRegister(Section, Name, Value, debug_M23554(SectionIndex(Section))));
                else if (Section.StartsWith("eye.")) ValueDeserializerEye(Section, Name, Value);
                else if (Section.StartsWith("aamadi.")) ValueDeserializerAA_MADI(Section, Name, Value);
                else if (Section.StartsWith("service.")) ValueDeserializerService(Section, Name, Value);
                else if (Section.StartsWith("authdb.")) ValueDeserializerAuthDB(Section, Name, Value);
                else if (Section.StartsWith("trapstarget.")) ValueDeserializerTrapsTarget(Section, Name, Value);
                else if (Section == "firmware") ValueDeserializerFirmware(Name, Value);
                else if (Section == "upload") Invoke("[upload] " + Name, () => { if (!Disposed) ValueDeserializer_Upload(Name, Value); });
                else if (Section == "emnema") ValueDeserializerEmNeMa(Name, Value);
                else if (Section == "logo") ValueDeserializerLogo(Name, Value);
                else if (Section == "debuginfo") ValueDeserializerDebugInfo(Name, Value);
                else if (Section == "gpio" || Section.StartsWith("gpi.") || Section.StartsWith("gpo.") || Section.StartsWith("tslserver") || Section.StartsWith("tslclient.")) ValueDeserializerTallies(Section, Name, Value);
            }
            catch (Exception)
            {
                // A parse failure, such as SectionIndex on a section without a number, ends only
                // this value's handling; the debugger break happens only when a debugger is
                // attached.
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        /// <summary>
        /// The number after the first dot, e.g. 22 for "m23554.22".
        /// </summary>
        static int SectionIndex(string Section)
        {
            // Splits on SplitterCharsDot and parses the second piece. "m23554.22.x" also gives 22,
            // and a section without a dot throws, which ValueDeserializer catches.
            return int.Parse(Section.Split(SplitterCharsDot)[1]);
        }

        /// <summary>
        /// The unit's own section. A null value (cleared by the unit) resets the field to unknown.
        /// </summary>
        private void ValueDeserializer_BTF1x(string Name, object Value)
        {
            // The label reads like "[btf1x] model".
            Invoke("[" + DeviceSection + "] " + Name, delegate ()
            {
                if (Disposed) return;
                // Both are as-casts, so a value of the other type, or a null one, gives null.
                // String fields then reset to null and the PCB version fields to 0.
                string s = Value as string;
                int? i = Value as int?;
                switch (Name)
                {
                    // The model is upper-cased; a null model stays null through the ?. operator.
                    case "model": firmwareModel = s?.ToUpper(); break;
                    case "serialnumber": firmwareSerialNumber = s; break;
                    case "firmwareversion": Set(ref _FirmwareVersion, s, "FirmwareVersion"); break;
                    case "pcb_serialnumber": Set(ref _btf1x_pcb_serialnumber, s, "btf1x_pcb_serialnumber"); break;
                    case "pcb_version": Set(ref _btf1x_pcb_version, i ?? 0, "btf1x_pcb_version"); break;
                    case "right_model": Set(ref _btf1x_right_model, s, "btf1x_right_model"); break;
                    case "right_pcb_serialnumber": Set(ref _btf1x_right_pcb_serialnumber, s, "btf1x_right_pcb_serialnumber"); break;
                    case "right_pcb_version": Set(ref _btf1x_right_pcb_version, i ?? 0, "btf1x_right_pcb_version"); break;
                    case "debuglog_mainboard": Set(ref _btf1x_debuglog_mainboard, s, "btf1x_debuglog_mainboard"); break;
                    case "debuglog_right_daughterboard": Set(ref _btf1x_debuglog_right_daughterboard, s, "btf1x_debuglog_right_daughterboard"); break;
                    // These identity strings are parsed only when present, so a null keeps the
                    // values already decoded.
                    case "stmid": if (s != null) STM32.stmid_from_device(this, s); break;
                    case "jtagid": if (s != null) STM32.jtagid_from_device(this, s); break;
                    // The right_ keys feed the daughter board's holder, whose notifications reach
                    // listeners with the "right." prefix.
                    case "right_stmid": if (s != null) STM32.stmid_from_device(right, s); break;
                    case "right_jtagid": if (s != null) STM32.jtagid_from_device(right, s); break;
                    // MIB-II strings become "" instead of null, matching their initial values.
                    case "sysName": Set(ref _sysName, s ?? "", "sysName"); break;
                    case "sysContact": Set(ref _sysContact, s ?? "", "sysContact"); break;
                    case "sysLocation": Set(ref _sysLocation, s ?? "", "sysLocation"); break;
                    // For example, 3600 becomes the moment one hour ago; a null or -1 becomes
                    // null, meaning unknown.
                    case "sysUptime": sysUptime = UptimeToString(i); break;
                    case "swUptime": swUptime = UptimeToString(i); break;
                    case "hwaddr": if (s != null) HardwareAddressFromDevice(s); break; // key inferred: the tree names none
                    // The raw values, null included, go to the matrix, which handles the lock
                    // state itself.
                    case "lockdown": _MatrixSwitch.LockDownFromDevice(i); break;
                    case "lockdownmessage": _MatrixSwitch.LockDownMessageFromDevice(s); break;
                }
            });
        }

        /// <summary>
        /// Seconds since boot shown as the boot time; null or -1 is unknown.
        /// </summary>
        static string UptimeToString(int? uptime)
        {
            // For example, 90 read at 12:00 gives 11:58:30. It is shown as a short date and a
            // short time in local time, formatted for the current culture.
            if (uptime == null || uptime.Value == -1) return null;
            DateTime then = DateTime.Now.Subtract(new TimeSpan(0, 0, uptime.Value));
            return then.ToShortDateString() + " " + then.ToShortTimeString();
        }

        void Set<T>(ref T Field, T Value, string Name)
        {
            // An equal value raises no notification. The default comparer handles null strings, so
            // null to null is silent too.
            if (EqualityComparer<T>.Default.Equals(Field, Value)) return;
            Field = Value;
            // The notification uses the property's name, not the field's, e.g. "FirmwareVersion"
            // for _FirmwareVersion.
            NotifyPropertyChanged(Name);
        }

        #endregion

        #region Identity and the daughter board ([btf1x])

        string _FirmwareVersion;
        /// <summary>
        /// An explicit interface member, so the version is readable only through IFirmwareVersion.
        /// </summary>
        string IFirmwareVersion.FirmwareVersion { get { return _FirmwareVersion; } }

        string _btf1x_pcb_serialnumber, _btf1x_right_model, _btf1x_right_pcb_serialnumber, _btf1x_debuglog_mainboard, _btf1x_debuglog_right_daughterboard;
        int _btf1x_pcb_version, _btf1x_right_pcb_version;
        public string btf1x_pcb_serialnumber { get { return _btf1x_pcb_serialnumber; } }
        public int btf1x_pcb_version { get { return _btf1x_pcb_version; } }
        /// <summary>
        /// The daughter board in the right slot: "BNCTest", "HDBNCv1", "SFP16v0", or null.
        /// </summary>
        public string btf1x_right_model { get { return _btf1x_right_model; } }
        public string btf1x_right_pcb_serialnumber { get { return _btf1x_right_pcb_serialnumber; } }
        public int btf1x_right_pcb_version { get { return _btf1x_right_pcb_version; } }
        /// <summary>
        /// Boot logs; null while the unit has none.
        /// </summary>
        public string btf1x_debuglog_mainboard { get { return _btf1x_debuglog_mainboard; } }
        public string btf1x_debuglog_right_daughterboard { get { return _btf1x_debuglog_right_daughterboard; } }

        /// <summary>
        /// Asks the unit to store a new serial number; the password is part of the key, as on the
        /// BarnColor units.
        /// </summary>
        public void SerialNumber_Request(string Password, string SerialNumber)
        {
            // The password becomes part of the key, e.g. "set_serial_number_x" for the password
            // "x". LookupVariableNameBTF1x matches only the prefix, so the queue shows "Set serial
            // number" without it.
            RequestChange(DeviceSection, "set_serial_number_" + Password, SerialNumber);
        }

        public void PCBVersion_Request(string Password, int PCBVersion)
        {
            // Same keying as the serial number, with an integer value.
            RequestChange(DeviceSection, "set_pcb_version_" + Password, PCBVersion);
        }

        public override void UnlockDebug()
        {
            // Here 1 unlocks and the 0 in LockDebug locks; the lookup table picks its text by this
            // value.
            RequestChange(DeviceSection, "debug", 1);
        }

        public override void LockDebug()
        {
            RequestChange(DeviceSection, "debug", 0);
        }

        #endregion

        #region STM32 of the main board and of the daughter board

#pragma warning disable 0067
        /// <summary>
        /// Warning 0067, about an event that is never used, is silenced around these members. This
        /// forwards with no prefix, so main-board names reach listeners unchanged.
        /// </summary>
        void ISTM32.NotifyPropertyChanged(string propertyName) { NotifyPropertyChanged(propertyName); }
        /// <summary>
        /// Plain storage for the main board's decoded identity, filled by the STM32 helpers through
        /// the interface.
        /// </summary>
        ushort ISTM32.STM32_RevID { get; set; }
        ushort ISTM32.STM32_DevID { get; set; }
        UInt64 ISTM32.STM32_UIDw0 { get; set; }
        UInt64 ISTM32.STM32_UIDw1 { get; set; }
        UInt64 ISTM32.STM32_UIDw2 { get; set; }
        UInt64 ISTM32.STM32_FlashSize { get; set; }
        byte ISTM32.JTAG_4KB_count { get; set; }
        byte ISTM32.JTAG_Revision { get; set; }
        byte ISTM32.JTAG_RevMinor { get; set; }
        byte ISTM32.JTAG_CustomerModified { get; set; }
        byte ISTM32.JTAG_JEDEC_Assigned { get; set; }
        byte ISTM32.JTAG_JEP106 { get; set; }
        byte ISTM32.JTAG_JEP106_cont { get; set; }
        UInt16 ISTM32.JTAG_PartNumber { get; set; }
        byte ISTM32.JTAG_ComponentClass { get; set; }
        String ISTM32.MCU_Dev { get; set; }
        String ISTM32.MCU_RevCode { get; set; }
        String ISTM32.MCU_Storage { get; set; }
#pragma warning restore 0067

        /// <summary>
        /// The daughter board's controller. Its changes reach the unit's listeners as
        /// "right.&lt;name&gt;", e.g. "right.MCU_Dev".
        /// </summary>
        public RightSTM32 right { get; private set; }

        public class RightSTM32 : ISTM32
        {
            /// <summary>
            /// Used only to forward notifications to the unit.
            /// </summary>
            readonly TelnetObjectBTF1x Parent;
            internal RightSTM32(TelnetObjectBTF1x Parent)
            {
                this.Parent = Parent;
                // Matches the main board's starting values set in the unit's constructor.
                MCU_Dev = MCU_RevCode = MCU_Storage = "Unknown";
            }
            /// <summary>
            /// E.g. "MCU_Dev" reaches the unit's listeners as "right.MCU_Dev".
            /// </summary>
            public void NotifyPropertyChanged(string propertyName) { Parent.NotifyPropertyChanged("right." + propertyName); }
            public ushort STM32_RevID { get; set; }
            public ushort STM32_DevID { get; set; }
            public UInt64 STM32_UIDw0 { get; set; }
            public UInt64 STM32_UIDw1 { get; set; }
            public UInt64 STM32_UIDw2 { get; set; }
            public UInt64 STM32_FlashSize { get; set; }
            public byte JTAG_4KB_count { get; set; }
            public byte JTAG_Revision { get; set; }
            public byte JTAG_RevMinor { get; set; }
            public byte JTAG_CustomerModified { get; set; }
            public byte JTAG_JEDEC_Assigned { get; set; }
            public byte JTAG_JEP106 { get; set; }
            public byte JTAG_JEP106_cont { get; set; }
            public UInt16 JTAG_PartNumber { get; set; }
            public byte JTAG_ComponentClass { get; set; }
            public string MCU_Dev { get; set; }
            public string MCU_RevCode { get; set; }
            public string MCU_Storage { get; set; }
        }

        #endregion

        #region MIB-II, logo, factory reset

        /// <summary>
        /// These start as "", the same value a null from the unit resets them to.
        /// </summary>
        string _sysName = "", _sysContact = "", _sysLocation = "";
        /// <summary>
        /// A queued change shows here until it leaves the queue, as the section cache passes
        /// pending values through ValueDeserializer.
        /// </summary>
        string IMIBII.sysName { get { return _sysName; } }
        string IMIBII.sysContact { get { return _sysContact; } }
        string IMIBII.sysLocation { get { return _sysLocation; } }
        /// <summary>
        /// The write object from RequestChange is returned, and the callback is passed along with
        /// it.
        /// </summary>
        WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged) { return RequestChange(DeviceSection, "sysName", Value, PropertyChanged); }
        WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged) { return RequestChange(DeviceSection, "sysContact", Value, PropertyChanged); }
        WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged) { return RequestChange(DeviceSection, "sysLocation", Value, PropertyChanged); }

        /// <summary>
        /// Stays false until a brightness value arrives.
        /// </summary>
        bool _LogoPresent;
        int _LogoBrightness, _LogoFindMe;
        /// <summary>
        /// A unit has a logo once it reports its brightness.
        /// </summary>
        bool ILogo.LogoPresent { get { return _LogoPresent; } }
        int ILogo.LogoBrightness { get { return _LogoBrightness; } }
        int ILogo.LogoFindMe { get { return _LogoFindMe; } }
        void ILogo.LogoBrightness_Request(int value) { RequestChange("logo", "brightness", value); }
        void ILogo.LogoFindMe_Request(int value) { RequestChange("logo", "findme", value); }

        private void ValueDeserializerLogo(string Name, object Value)
        {
            Invoke("[logo] " + Name, delegate ()
            {
                if (Disposed) return;
                int? i = Value as int?;
                // A brightness of 50 gives brightness 50 and present true; a null gives 0 and
                // false. The brightness notification goes out before the presence one.
                if (Name == "brightness")
                {
                    Set(ref _LogoBrightness, i ?? 0, "LogoBrightness");
                    Set(ref _LogoPresent, i != null, "LogoPresent");
                }
                else if (Name == "findme")
                    Set(ref _LogoFindMe, i ?? 0, "LogoFindMe");
            });
        }

        void IFactoryReset.FactoryReset()
        {
            // Queued like other device writes; the lookup table shows it as "Factory reset".
            RequestChange(DeviceSection, "factoryreset", 1);
        }

        #endregion

        #region Debug info

        /// <summary>
        /// What the unit's SD card tells about it; the version checker sends it along.
        /// </summary>
        public string debuginfo_sdcard { get; private set; }

        private void ValueDeserializerDebugInfo(string Name, object Value)
        {
            // Other debuginfo names are dropped before any dispatcher call is made.
            if (Name != "sdcard") return;
            Invoke("[debuginfo] " + Name, delegate ()
            {
                if (Disposed) return;
                // A non-string value gives null. Unlike Set, this notifies even when the value has
                // not changed.
                debuginfo_sdcard = Value as string;
                NotifyPropertyChanged("debuginfo_sdcard");
            });
        }

        #endregion

        #region Lookup table for variable names

        public override string LookupVariableName(string Section, string Name, object Value)
        {
            // The static form can be used without an instance; this override only forwards to it.
            return LookupVariableNameBTF1x(Section, Name, Value);
        }

        /// <summary>
        /// The text a queued write shows for a section and name.
        /// </summary>
        internal static string LookupVariableNameBTF1x(string Section, string Name, object Value)
        {
            // The prefix sections are checked before the device section, and the device section
            // before the other fixed names.
            if (Section.StartsWith("port.")) return LookupVariableName_Port(Section, Name, Value);
            if (Section.StartsWith("aamadi.")) return Telnet_AA_MADI.LookupVariableName(Section, Name, Value);
            if (Section.StartsWith("hardware.")) return LookupVariableName_Hardware(Section, Name, Value);
            if (Section == DeviceSection)
            {
                // These keys end with the password, so they are matched by prefix before the
                // switch.
                if (Name.StartsWith("set_serial_number_")) return "Set serial number";
                if (Name.StartsWith("set_pcb_version_")) return "Set PCB version";
                switch (Name)
                {
                    case "sysName": return "System name";
                    case "sysContact": return "System contact";
                    case "sysLocation": return "System location";
                    case "factoryreset": return "Factory reset";
                    // Value 1 reads "Unlock debug"; any other value, null included, reads "Lock
                    // debug".
                    case "debug": return (Value as int?) == 1 ? "Unlock debug" : "Lock debug";
                    case "lockdown": return "Matrix lock";
                    case "lockdownmessage": return "Matrix lock message";
                    case "debugmatrix": return "Matrix tuning";
                    case "debugrc": return "Reclocker tuning";
                }
            }
            if (Section == "logo") return Name == "brightness" ? "Logo brightness" : "Logo find me";
            // Substring(5) drops "diag.", so "diag.3" reads "Diagnostics 3, send to LED".
            if (Section.StartsWith("diag.")) return "Diagnostics " + Section.Substring(5) + ", send to LED";
            // The 8 characters are "service.". For example, "service.x" with name "enabled" and
            // value 1 reads "Service x, enable"; other names are shown as they are.
            if (Section.StartsWith("service.")) return "Service " + Section.Substring(8) + ", " + (Name == "enabled" ? ((Value as int?) == 1 ? "enable" : "disable") : Name);
            // The 7 characters are "authdb.", and the 12 below are "trapstarget.".
            if (Section.StartsWith("authdb.")) return "User " + Section.Substring(7) + ", " + Name;
            if (Section.StartsWith("trapstarget.")) return "Traps target " + Section.Substring(12) + ", " + Name;
            // "check" reads "Check for firmware updates"; any other firmware name reads as an
            // upgrade.
            if (Section == "firmware") return Name == "check" ? "Check for firmware updates" : "Upgrade firmware";
            if (Section == "gpio" || Section.StartsWith("gpi.") || Section.StartsWith("gpo.") || Section.StartsWith("tslserver") || Section.StartsWith("tslclient."))
                return Section.Replace('.', ' ').ToUpper() + ", " + Name;
            // A section not matched above is shown as "section, name".
            return Section + ", " + Name;
        }

        #endregion

        #region Detection

        /// <summary>
        /// Probed as the device section units are: it is a BTF1-x when model, pcb_serialnumber,
        /// pcb_version and firmwareversion came after "[btf1x]"; it logs in first when a username
        /// is set.
        /// </summary>
        internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
        {
            // The raw credential fields are used, not the getters, so a pending queued change is
            // not used. Parent is cast to this class, so it must be a TelnetObjectBTF1x.
            return new TelnetDeviceSectionObject.DetectionThread_Probe_DeviceSection(Parent, DeviceSection, host, port, (Parent as TelnetObjectBTF1x).___TelnetUsername, (Parent as TelnetObjectBTF1x).___TelnetPassword);
        }

        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            DeviceSectionConnectionTCP Client = Probe.Client as DeviceSectionConnectionTCP;
            firmwareModel = Client.ModelDetected;
            // When the unit reports no serial number, the PCB serial stands in as its identity.
            firmwareSerialNumber = Client.SerialNumberDetected ?? Client.PCBSerialNumberDetected;
        }

        /// <summary>
        /// Takes the probe's connection. Cached SFP diagnostics are marked removed and unit
        /// diagnostics dropped, so the unit sends them again; ports wait for the whole replay
        /// before sources are resolved, and the values held back meanwhile are applied after it.
        /// </summary>
        internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
        {
            // Takes the connection out of the probe so it becomes this unit's, and installs it for
            // writes before the cache is adjusted.
            DeviceSectionConnectionTCP Client = Probe.StealClient() as DeviceSectionConnectionTCP;
            InstallWriteClient(Client);
            lock (SectionCacheLock)
            {
                // While this is false, values that must wait for every port are collected in
                // WaitingForAllPorts instead of being applied.
                AllPortsAvailable = false;
                foreach (var S in Sections.ToList())
                {
                    // A key like "port.5.SFP.diag.rx" splits into exactly five pieces and matches.
                    // Such a section is marked removed until the unit reports it again.
                    string[] split = S.Key.Split(SplitterCharsDot);
                    if ((split.Count() == 5) && (split[0] == "port") && (split[2] == "SFP") && (split[3] == "diag"))
                        S.Value.ValueFromDevice("remove", 1);
                }
                // The keys are copied first because deleting entries while enumerating the
                // dictionary would fail.
                foreach (string SectionName in Sections.Keys.ToArray())
                    if (SectionName.StartsWith("diag."))
                        DeleteSectionCache_SectionCacheLocked(SectionName);
            }
            // Registers the close and change handlers on the connection.
            Client.Install(ClientOnClose, ClientOnChange);
            lock (SectionCacheLock)
            {
                // Set once Install returns, so the values applied below are not held back a second
                // time.
                AllPortsAvailable = true;
                // The list is copied and cleared before replaying, so the loop does not walk a
                // collection that changes under it.
                List<DelayedCommand> Delayed = WaitingForAllPorts.ToList();
                WaitingForAllPorts.Clear();
                foreach (DelayedCommand C in Delayed)
                    ValueDeserializer(C.Section, C.Name, C.Value);
            }
            // The keepalive starts on the dispatcher only after the connection and the replay are
            // in place.
            eventInvoker.Invoke((Action)delegate { KeepAliveStart(DeviceSection, KEEPALIVE_TIMEOUT); });
        }

        #endregion
    }
}
