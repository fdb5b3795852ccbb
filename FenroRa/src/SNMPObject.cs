using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using CaldaDor;
using SnmpSharpNet;

namespace FenroRa
{
    /// <summary>
    /// A device reached over SNMP (v2c): an agent on UDP port 161 (SNMPPort) that answers GET and
    /// GETNEXT with the read community "public" and SET with SNMPWriteCommunity, and that sends
    /// traps to the SNMPTrapReceiver, which hands their values to SNMPValuesFromDevice. A detection
    /// thread finds the agent (the forced host, else the last host, else the addresses discovery
    /// reported), keeps asking it while online and reads everything while a view is subscribed.
    /// Every change a view asks for is a queued SET (WriteQueueObjectSNMPSet); the values the
    /// agent answers with come back through SNMPValuesFromDevice.
    /// </summary>
    public abstract class SNMPObject : TornetraDeviceBase, IWriteQueueDevice, IMIBII, ITrapsTargetList
    {
        /// <summary>
        /// Queue an SNMP SET of an OctetString / an Integer32 at Oid; Description names it in the
        /// write queue. Ports and hardware instances are handed these.
        /// </summary>
        public delegate WriteQueueObject SNMPRequestSetString(string Description, Oid Oid, string Value);
        public delegate WriteQueueObject SNMPRequestSetInteger(string Description, Oid Oid, int Value);

        /// <summary>
        /// The OIDs the program reads, sets and receives in traps. MIB-II values use the standard
        /// MIB-II OIDs (RFC 1213). The device's own tree is NOT taken from the device's
        /// documentation, which this source tree does not hold (it names no OID number): its arcs
        /// are defined here once, under Enterprise, the enterprise number IANA keeps for
        /// documentation (RFC 5612). For a real unit, set Enterprise and the arcs to its MIB.
        /// </summary>
        public static class Oids
        {
            public const string Enterprise = "1.3.6.1.4.1.32473";
            private static Oid MIB2(string Arcs) { return new Oid("1.3.6.1.2.1." + Arcs); }
            private static Oid Own(string Arcs) { return new Oid(Enterprise + "." + Arcs); }

            /// <summary>
            /// The root of the device's own tree, which polling walks.
            /// </summary>
            public static readonly Oid Device_oid = new Oid(Enterprise);

            /// <summary>
            /// The MIB-II system group, and the interfaces' hardware addresses.
            /// </summary>
            public static class mib2
            {
                public static readonly Oid system_oid = MIB2("1");
                public static readonly Oid sysUpTime_oid = MIB2("1.3.0");
                public static readonly Oid sysContact_oid = MIB2("1.4.0");
                public static readonly Oid sysName_oid = MIB2("1.5.0");
                public static readonly Oid sysLocation_oid = MIB2("1.6.0");
                /// <summary>
                /// The ifTable column of the interfaces' hardware addresses (ifIndex added).
                /// </summary>
                public static readonly Oid ifPhysAddress_oid = MIB2("2.2.1.6");
            }

            /// <summary>
            /// A trap's first binding is the serial number under one of these two OIDs; here the
            /// fixed one is the old one with the ".0" a scalar's instance takes.
            /// </summary>
            public static class firmware
            {
                public static readonly Oid SerialNumber_old_oid = Own("1.1");
                public static readonly Oid SerialNumber_fixed_oid = Own("1.1.0");
            }

            /// <summary>
            /// Tables with one row per port: a cell is the column OID with the port id added, so
            /// column + 3 is port 3's value.
            /// </summary>
            public static class matrix
            {
                public static class inputTable
                {
                    public static readonly Oid Name_oid = Own("2.1.1.1");
                    public static readonly Oid NameUser_oid = Own("2.1.1.2");
                    public static readonly Oid ExtEqualizerParameters_oid = Own("2.1.1.3");
                    public static readonly Oid ExtReclockerParameters_oid = Own("2.1.1.4");
                    public static readonly Oid IntEqualizerParameters_oid = Own("2.1.1.5");
                    public static readonly Oid IntReclockerParameters_oid = Own("2.1.1.6");
                    public static readonly Oid AnalyzerParameters_oid = Own("2.1.1.7");
                    /// <summary>
                    /// The module's type: a row of hardwareTypeTable; 1 is "None", no module.
                    /// </summary>
                    public static readonly Oid ExtEqualizerType_oid = Own("2.1.1.8");
                    public static readonly Oid ExtReclockerType_oid = Own("2.1.1.9");
                    public static readonly Oid IntEqualizerType_oid = Own("2.1.1.10");
                    public static readonly Oid IntReclockerType_oid = Own("2.1.1.11");
                    public static readonly Oid AnalyzerType_oid = Own("2.1.1.12");
                }
                public static class outputTable
                {
                    public static readonly Oid Name_oid = Own("2.2.1.1");
                    public static readonly Oid NameUser_oid = Own("2.2.1.2");
                    /// <summary>
                    /// The id of the input routed to the output; 0 is no source.
                    /// </summary>
                    public static readonly Oid InputPort_oid = Own("2.2.1.3");
                    public static readonly Oid SyncSelection_oid = Own("2.2.1.4");
                    public static readonly Oid IntReclockerParameters_oid = Own("2.2.1.5");
                    public static readonly Oid IntCableDriverParameters_oid = Own("2.2.1.6");
                    public static readonly Oid ExtReclockerParameters_oid = Own("2.2.1.7");
                    public static readonly Oid ExtCableDriverParameters_oid = Own("2.2.1.8");
                    /// <summary>
                    /// "status;mode;timeout;switchback;sbtimeout;masks", see SNMPAutomaticChangeover.
                    /// </summary>
                    public static readonly Oid AutoSourceParameters_oid = Own("2.2.1.9");
                    public static readonly Oid IntReclockerType_oid = Own("2.2.1.10");
                    public static readonly Oid IntCableDriverType_oid = Own("2.2.1.11");
                    public static readonly Oid ExtReclockerType_oid = Own("2.2.1.12");
                    public static readonly Oid ExtCableDriverType_oid = Own("2.2.1.13");
                }
            }

            /// <summary>
            /// One row per target the unit sends its traps to, as the telnet unit's
            /// "trapstarget.N" sections: a cell is the column OID with the target's index added.
            /// </summary>
            public static class trapsTargetTable
            {
                internal static readonly Oid Entry = Own("3.1.1");
                public static readonly Oid Host_oid = Own("3.1.1.1");
                public static readonly Oid Port_oid = Own("3.1.1.2");
                /// <summary>
                /// The four masks are 1 (sent) or 0.
                /// </summary>
                public static readonly Oid MaskStatus_oid = Own("3.1.1.3");
                public static readonly Oid MaskConfig_oid = Own("3.1.1.4");
                public static readonly Oid MaskSFPDiag_oid = Own("3.1.1.5");
                public static readonly Oid MaskEmnema_oid = Own("3.1.1.6");
                /// <summary>
                /// A RowStatus (RFC 2579): set to 4 (createAndGo) creates the row, to 6 (destroy)
                /// removes it.
                /// </summary>
                public static readonly Oid Status_oid = Own("3.1.1.7");
            }

            /// <summary>
            /// The types of the port modules, as the telnet unit's "hardware.N" sections: Name_oid
            /// + id is a type's name; Parameter_oid + id + index is its parameter's specification,
            /// "name;syntax" (the syntax as HardwareType.ParameterSpecification reads it).
            /// </summary>
            public static class hardwareTypeTable
            {
                public static readonly Oid Name_oid = Own("4.1.1.1");
                public static readonly Oid Parameter_oid = Own("4.1.1.2");
            }
        }

        public const string ReadCommunity = "public";

        /// <summary>
        /// Input is what Serialize wrote ("" for the defaults: no forced host, port 161, write
        /// community "private"). The subclass starts detection at the end of its constructor.
        /// </summary>
        protected SNMPObject(Dispatcher eventInvoker, string Model, string Input)
            : base(eventInvoker)
        {
            firmwareModel = Model;
            foreach (string line in Input.Split(new char[] { '\n' }))
            {
                if (line == "") continue;
                int i = line.IndexOf('=');
                if (i < 0) throw new ArgumentException("Serialized input is not valid");
                string Name = line.Substring(0, i);
                string Value = line.Substring(i + 1);
                if (Name == "SerialNumber") firmwareSerialNumber = serialize_unescape(Value);
                else if (Name == "SNMPForceConnect") ___SNMPForceConnect = bool.Parse(Value);
                else if (Name == "SNMPHost") ___SNMPHost = (Value == "null") ? null : IPAddress.Parse(Value);
                else if (Name == "SNMPPort") ___SNMPPort = ushort.Parse(Value);
                else if (Name == "SNMPWriteCommunity") ___SNMPWriteCommunity = serialize_unescape(Value);
                else if (Name == "SNMPLastHost") ___SNMPLastHost = (Value == "null") ? null : IPAddress.Parse(Value);
                else if (Name == "SNMPLastPort") ___SNMPLastPort = ushort.Parse(Value);
            }
            SetString = (Description, Oid, Value) => RequestSet(Description, Oid, new OctetString(Value), null);
            SetInteger = (Description, Oid, Value) => RequestSet(Description, Oid, new Integer32(Value), null);
        }

        protected override void Dispose(bool disposing)
        {
            lock (DetectionLock)
            {
                DetectionShutdown = true;
                Monitor.PulseAll(DetectionLock);
            }
        }

        /// <summary>
        /// Always the applied parameters, never a pending override.
        /// </summary>
        public override string Serialize()
        {
            return
                "SerialNumber=" + serialize_escape(firmwareSerialNumber ?? "") + "\n" +
                "SNMPForceConnect=" + ___SNMPForceConnect.ToString() + "\n" +
                "SNMPHost=" + (___SNMPHost != null ? ___SNMPHost.ToString() : "null") + "\n" +
                "SNMPPort=" + ___SNMPPort.ToString() + "\n" +
                "SNMPWriteCommunity=" + serialize_escape(___SNMPWriteCommunity) + "\n" +
                "SNMPLastHost=" + (___SNMPLastHost != null ? ___SNMPLastHost.ToString() : "null") + "\n" +
                "SNMPLastPort=" + ___SNMPLastPort.ToString() + "\n";
        }

        #region Connection parameters
        bool ___SNMPForceConnect = false;
        IPAddress ___SNMPHost = null;
        ushort ___SNMPPort = 161;
        string ___SNMPWriteCommunity = "private";
        IPAddress ___SNMPLastHost = null;
        ushort ___SNMPLastPort = 161;
        WriteQueueObjectSNMPParameters SNMPParametersVirtualWrite;

        /// <summary>
        /// While a WriteQueueObjectSNMPParameters is pending, these four show its values; changing
        /// an applied one restarts detection and is stored.
        /// </summary>
        public bool SNMPForceConnect
        {
            get { return (SNMPParametersVirtualWrite != null) ? SNMPParametersVirtualWrite.ForceConnect : ___SNMPForceConnect; }
            private set { if (___SNMPForceConnect == value) return; ___SNMPForceConnect = value; DetectionThread_Request_Restart(); NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("SNMPForceConnect"); }
        }
        public IPAddress SNMPHost
        {
            get { return (SNMPParametersVirtualWrite != null) ? SNMPParametersVirtualWrite.Host : ___SNMPHost; }
            private set
            {
                if (___SNMPHost == null && value == null) return;
                if (value != null && ___SNMPHost != null && ___SNMPHost.ToString() == value.ToString()) return;
                ___SNMPHost = value;
                DetectionThread_Request_Restart();
                NotifyPropertyChanged("Serialize");
                NotifyPropertyChanged("SNMPHost");
            }
        }
        public ushort SNMPPort
        {
            get { return (SNMPParametersVirtualWrite != null) ? SNMPParametersVirtualWrite.Port : ___SNMPPort; }
            private set { if (___SNMPPort == value) return; ___SNMPPort = value; DetectionThread_Request_Restart(); NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("SNMPPort"); }
        }
        public string SNMPWriteCommunity
        {
            get { return (SNMPParametersVirtualWrite != null) ? SNMPParametersVirtualWrite.WriteCommunity : ___SNMPWriteCommunity; }
            private set { if (___SNMPWriteCommunity == value) return; ___SNMPWriteCommunity = value; NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("SNMPWriteCommunity"); }
        }
        /// <summary>
        /// Where the agent last answered.
        /// </summary>
        public IPAddress SNMPLastHost
        {
            get { return ___SNMPLastHost; }
            private set { if (___SNMPLastHost == value) return; ___SNMPLastHost = value; NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("SNMPLastHost"); }
        }
        public ushort SNMPLastPort
        {
            get { return ___SNMPLastPort; }
            private set { if (___SNMPLastPort == value) return; ___SNMPLastPort = value; NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("SNMPLastPort"); }
        }

        /// <summary>
        /// Makes value the pending override (null clears it) and tells the write queue; property
        /// changes are raised for the values that show differently.
        /// </summary>
        public void SNMPParametersSet(WriteQueueObjectSNMPParameters value)
        {
            Invoke("SNMP connection parameters", () =>
            {
                WriteQueueObjectSNMPParameters old = SNMPParametersVirtualWrite;
                bool ForceConnect = SNMPForceConnect;
                IPAddress Host = SNMPHost;
                ushort Port = SNMPPort;
                string WriteCommunity = SNMPWriteCommunity;
                SNMPParametersVirtualWrite = value;
                if (old != null)
                    RaiseWriteQueueRemove(old);
                if (ForceConnect != SNMPForceConnect)
                    NotifyPropertyChanged("SNMPForceConnect");
                if (Host != SNMPHost)
                    NotifyPropertyChanged("SNMPHost");
                if (Port != SNMPPort)
                    NotifyPropertyChanged("SNMPPort");
                if (WriteCommunity != SNMPWriteCommunity)
                    NotifyPropertyChanged("SNMPWriteCommunity");
                if (value != null)
                    WriteQueueAdd?.Invoke(this, new WriteQueueObjectEventArgs(value));
            });
        }

        public class WriteQueueObjectSNMPParameters : WriteQueueObject
        {
            internal readonly bool ForceConnect;
            internal readonly IPAddress Host;
            internal readonly ushort Port;
            internal readonly string WriteCommunity;

            public WriteQueueObjectSNMPParameters(bool ForceConnect, IPAddress Host, ushort Port, string WriteCommunity, SNMPObject Target)
            {
                this.ForceConnect = ForceConnect;
                this.Host = Host;
                this.Port = Port;
                this.WriteCommunity = WriteCommunity;
                this.Target = Target;
                Description = "Change SNMP connection parameters";
            }

            protected override void Execute()
            {
                SNMPObject Device = (SNMPObject)Target;
                Device.Invoke(Description, () =>
                {
                    Device.SNMPForceConnect = ForceConnect;
                    Device.SNMPHost = Host;
                    Device.SNMPPort = Port;
                    Device.SNMPWriteCommunity = WriteCommunity;
                });
            }
        }
        #endregion

        #region Write queue
        public event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdd;
        public event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemove;

        internal void RaiseWriteQueueRemove(WriteQueueObject reference)
        {
            WriteQueueRemove?.Invoke(this, new WriteQueueObjectEventArgs(reference));
        }

        /// <summary>
        /// A set leaves the queue by being deleted; a parameters object by clearing the override.
        /// </summary>
        public virtual void RemoveQueueObject(WriteQueueObject Object)
        {
            if (Object is WriteQueueObjectSNMPSet)
                Invoke("Remove " + Object.Description, Object.Delete);
            else if (Object is WriteQueueObjectSNMPParameters)
                SNMPParametersSet(null);
            else
                throw new Exception("Unknown WriteQueueObject type to remove!");
        }

        protected internal readonly SNMPRequestSetString SetString;
        protected internal readonly SNMPRequestSetInteger SetInteger;

        /// <summary>
        /// The newest set for each OID that has not left the queue; a newer one replaces (deletes)
        /// the older. Used on the dispatcher only.
        /// </summary>
        readonly Dictionary<Oid, WriteQueueObjectSNMPSet> PendingSets = new Dictionary<Oid, WriteQueueObjectSNMPSet>();

        internal WriteQueueObject RequestSet(string Description, Oid Oid, AsnType Value, PropertyChangedEventHandler Callback)
        {
            WriteQueueObjectSNMPSet Set = new WriteQueueObjectSNMPSet(Description, Oid, Value, this);
            if (Callback != null)
                Set.PropertyChanged += Callback;
            Invoke(Description, () =>
            {
                PendingSets.TryGetValue(Oid, out WriteQueueObjectSNMPSet Older);
                PendingSets[Oid] = Set;
                NotifyMIBII(Oid);
                WriteQueueAdd?.Invoke(this, new WriteQueueObjectEventArgs(Set));
                Older?.Delete();
            });
            return Set;
        }

        /// <summary>
        /// One SNMP SET. Executing sends it to the agent (the forced host, else where it last
        /// answered) and feeds the agent's answer back as values from the device; an agent error
        /// or no answer fails the run.
        /// </summary>
        public class WriteQueueObjectSNMPSet : WriteQueueObject
        {
            internal readonly Oid Oid;
            internal readonly AsnType Value;

            public WriteQueueObjectSNMPSet(string Description, Oid Oid, AsnType Value, SNMPObject Target)
            {
                this.Description = Description;
                this.Oid = Oid;
                this.Value = Value;
                this.Target = Target;
            }

            protected override void Execute()
            {
                SNMPObject Device = (SNMPObject)Target;
                IPAddress Host = Device.___SNMPForceConnect ? Device.___SNMPHost : Device.___SNMPLastHost;
                ushort Port = Device.___SNMPForceConnect ? Device.___SNMPPort : Device.___SNMPLastPort;
                if (Host == null)
                    throw new Exception("The device has not been found yet");
                using (UdpTarget Agent = new UdpTarget(Host, Port, 2000, 1))
                {
                    Pdu Request = new Pdu(PduType.Set);
                    Request.VbList.Add(Oid, Value);
                    Pdu Response = Agent.Request(Request, Device.___SNMPWriteCommunity).Pdu;
                    if (Response.ErrorStatus != 0)
                        throw new Exception("The device refused " + Description + " (SNMP error status " + Response.ErrorStatus + ")");
                    foreach (Vb vb in Response.VbList)
                        Device.SNMPValuesFromDevice(vb.Oid, vb.Value);
                }
            }

            public override void Delete()
            {
                SNMPObject Device = (SNMPObject)Target;
                base.Delete();
                if (Device.PendingSets.TryGetValue(Oid, out WriteQueueObjectSNMPSet Current) && Current == this)
                {
                    Device.PendingSets.Remove(Oid);
                    Device.NotifyMIBII(Oid);
                }
                Device.RaiseWriteQueueRemove(this);
            }
        }
        #endregion

        #region Values from the device
        string _sysName = "", _sysContact = "", _sysLocation = "";

        /// <summary>
        /// Called from any thread (trap receiver, detection thread, write queue): the value is
        /// applied on the dispatcher by ValueFromDevice.
        /// </summary>
        public void SNMPValuesFromDevice(Oid oid, AsnType value)
        {
            if (value is V2Error || value is Null)
                return;
            Invoke("[" + oid + "]", () => ValueFromDevice(oid, value));
        }

        /// <summary>
        /// Applies one value on the dispatcher; subclasses add their own OIDs and call this.
        /// </summary>
        protected virtual void ValueFromDevice(Oid oid, AsnType value)
        {
            if (oid.Equals(Oids.firmware.SerialNumber_fixed_oid) || oid.Equals(Oids.firmware.SerialNumber_old_oid))
            {
                if (firmwareSerialNumber != value.ToString())
                {
                    firmwareSerialNumber = value.ToString();
                    NotifyPropertyChanged("Serialize");
                }
            }
            else if (oid.Equals(Oids.mib2.sysUpTime_oid) && value is TimeTicks Ticks)
            {
                DateTime Boot = DateTime.Now.Subtract(Ticks.ToTimeSpan());
                sysUptime = Boot.ToShortDateString() + " " + Boot.ToShortTimeString();
            }
            else if (oid.Equals(Oids.mib2.sysName_oid))
                SetMIBII(ref _sysName, value.ToString(), "sysName");
            else if (oid.Equals(Oids.mib2.sysContact_oid))
                SetMIBII(ref _sysContact, value.ToString(), "sysContact");
            else if (oid.Equals(Oids.mib2.sysLocation_oid))
                SetMIBII(ref _sysLocation, value.ToString(), "sysLocation");
            else if (Oids.mib2.ifPhysAddress_oid.IsRootOf(oid) && value is OctetString Address && Address.ToArray().Length > 0)
                HardwareAddressFromDevice(BitConverter.ToString(Address.ToArray()));
            else if (Oids.trapsTargetTable.Entry.IsRootOf(oid) && oid.Length == Oids.trapsTargetTable.Entry.Length + 2)
                TrapsTargetFromDevice(oid, value);
        }

        void SetMIBII(ref string Field, string Value, string Name)
        {
            if (Field == Value) return;
            Field = Value;
            NotifyPropertyChanged(Name);
        }
        #endregion

        #region IMIBII
        /// <summary>
        /// A pending set shows instead of the device's value until it leaves the queue.
        /// </summary>
        string MIBII(Oid oid, string Stored)
        {
            return PendingSets.TryGetValue(oid, out WriteQueueObjectSNMPSet Set) ? Set.Value.ToString() : Stored;
        }

        void NotifyMIBII(Oid oid)
        {
            if (oid.Equals(Oids.mib2.sysName_oid)) NotifyPropertyChanged("sysName");
            else if (oid.Equals(Oids.mib2.sysContact_oid)) NotifyPropertyChanged("sysContact");
            else if (oid.Equals(Oids.mib2.sysLocation_oid)) NotifyPropertyChanged("sysLocation");
        }

        string IMIBII.sysName { get { return MIBII(Oids.mib2.sysName_oid, _sysName); } }
        string IMIBII.sysContact { get { return MIBII(Oids.mib2.sysContact_oid, _sysContact); } }
        string IMIBII.sysLocation { get { return MIBII(Oids.mib2.sysLocation_oid, _sysLocation); } }

        WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return RequestSet("Set the name (sysName)", Oids.mib2.sysName_oid, new OctetString(Value), PropertyChanged);
        }
        WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return RequestSet("Set the contact (sysContact)", Oids.mib2.sysContact_oid, new OctetString(Value), PropertyChanged);
        }
        WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return RequestSet("Set the location (sysLocation)", Oids.mib2.sysLocation_oid, new OctetString(Value), PropertyChanged);
        }
        #endregion

        #region Traps
        /// <summary>
        /// Held as object and made on first use (on the dispatcher): the list's type is nested in
        /// the receiver control, and a field of that type keeps SNMPObject from loading where
        /// the control's WPF assemblies are missing (the tests under Mono).
        /// </summary>
        object _TrapsDiagnosticList;

        /// <summary>
        /// The traps the receiver routed to this device.
        /// </summary>
        public SNMPTrapReceiver.TrapsDiagnosticList TrapsDiagnosticList
        {
            get
            {
                if (_TrapsDiagnosticList == null)
                    _TrapsDiagnosticList = new SNMPTrapReceiver.TrapsDiagnosticList();
                return (SNMPTrapReceiver.TrapsDiagnosticList)_TrapsDiagnosticList;
            }
        }
        #endregion

        #region Trap targets (Oids.trapsTargetTable)
        readonly ObservableCollection<TrapsTargetEntryBase> _TrapsTargetEntries = new ObservableCollection<TrapsTargetEntryBase>();
        public ObservableCollection<TrapsTargetEntryBase> TrapsTargetEntries { get { return _TrapsTargetEntries; } }
        public event EventHandler<StringEventArgs> TrapsTargetOnLog;
        public void RequestAddTrapsTargetEntry(uint Index) { RequestTrapsTargetStatus("Create", Index, 4); }
        public void RequestRemoveTrapsTargetEntry(uint Index) { RequestTrapsTargetStatus("Remove", Index, 6); }

        /// <summary>
        /// Sets the row's status (createAndGo, destroy); whether the agent took it goes to
        /// TrapsTargetOnLog.
        /// </summary>
        void RequestTrapsTargetStatus(string What, uint Index, int Status)
        {
            string Description = What + " trap target " + Index;
            RequestSet(Description, Oids.trapsTargetTable.Status_oid + Index, new Integer32(Status), (s, e) =>
            {
                string Error = ((WriteQueueObject)s).Error;
                if ((e.PropertyName == "Error" && Error != null) || (e.PropertyName == "Deleted" && Error == null))
                    Invoke(Description, () => TrapsTargetOnLog?.Invoke(this, new StringEventArgs(Description + ": " + (Error ?? "done"))));
            });
        }

        /// <summary>
        /// One target the unit sends its traps to. A setter queues a SET; the entry changes when
        /// the agent reports the value.
        /// </summary>
        public class TrapsTargetEntry : TrapsTargetEntryBase
        {
            readonly SNMPObject Parent;
            readonly uint _Index;
            string _TargetHost = "";
            int _TargetPort;
            bool _MaskStatus, _MaskConfig, _MaskSFPDiag, _MaskEmnema;

            internal TrapsTargetEntry(SNMPObject Parent, uint Index)
            {
                this.Parent = Parent;
                _Index = Index;
            }

            public override event PropertyChangedEventHandler PropertyChanged;
            public override uint Index { get { return _Index; } }
            void Set(Oid Column, string What, int Value) { Parent.SetInteger("Set the " + What + " of trap target " + _Index, Column + _Index, Value); }
            public override string TargetHost { get { return _TargetHost; } set { if (value != _TargetHost) Parent.SetString("Set the host of trap target " + _Index, Oids.trapsTargetTable.Host_oid + _Index, value ?? ""); } }
            public override int TargetPort { get { return _TargetPort; } set { if (value != _TargetPort) Set(Oids.trapsTargetTable.Port_oid, "port", value); } }
            public override bool MaskStatus { get { return _MaskStatus; } set { if (value != _MaskStatus) Set(Oids.trapsTargetTable.MaskStatus_oid, "status mask", value ? 1 : 0); } }
            public override bool MaskConfig { get { return _MaskConfig; } set { if (value != _MaskConfig) Set(Oids.trapsTargetTable.MaskConfig_oid, "config mask", value ? 1 : 0); } }
            public override bool MaskSFPDiag { get { return _MaskSFPDiag; } set { if (value != _MaskSFPDiag) Set(Oids.trapsTargetTable.MaskSFPDiag_oid, "SFP diagnostics mask", value ? 1 : 0); } }
            public override bool MaskEmnema { get { return _MaskEmnema; } set { if (value != _MaskEmnema) Set(Oids.trapsTargetTable.MaskEmnema_oid, "EmNeMa mask", value ? 1 : 0); } }

            internal void FromDevice(Oid Column, AsnType Value)
            {
                string Name;
                bool On = Value.ToString() != "0";
                if (Column.Equals(Oids.trapsTargetTable.Host_oid)) { _TargetHost = Value.ToString(); Name = "TargetHost"; }
                else if (Column.Equals(Oids.trapsTargetTable.Port_oid)) { _TargetPort = int.Parse(Value.ToString()); Name = "TargetPort"; }
                else if (Column.Equals(Oids.trapsTargetTable.MaskStatus_oid)) { _MaskStatus = On; Name = "MaskStatus"; }
                else if (Column.Equals(Oids.trapsTargetTable.MaskConfig_oid)) { _MaskConfig = On; Name = "MaskConfig"; }
                else if (Column.Equals(Oids.trapsTargetTable.MaskSFPDiag_oid)) { _MaskSFPDiag = On; Name = "MaskSFPDiag"; }
                else if (Column.Equals(Oids.trapsTargetTable.MaskEmnema_oid)) { _MaskEmnema = On; Name = "MaskEmnema"; }
                else return;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name));
            }
        }

        /// <summary>
        /// A target is listed from the first value of its row and dropped when its status is
        /// reported as destroy (6).
        /// </summary>
        void TrapsTargetFromDevice(Oid oid, AsnType Value)
        {
            uint[] Arcs = oid.ToArray();
            uint Index = Arcs[Arcs.Length - 1];
            Oid Column = new Oid(Arcs.Take(Arcs.Length - 1).ToArray());
            TrapsTargetEntry E = _TrapsTargetEntries.Cast<TrapsTargetEntry>().FirstOrDefault(t => t.Index == Index);
            if (Column.Equals(Oids.trapsTargetTable.Status_oid) && Value.ToString() == "6")
            {
                if (E != null) _TrapsTargetEntries.Remove(E);
                return;
            }
            if (E == null)
                _TrapsTargetEntries.Add(E = new TrapsTargetEntry(this, Index));
            E.FromDevice(Column, Value);
        }
        #endregion

        #region Subscriptions
        /// <summary>
        /// Wakes the detection thread, so polling starts or slows down at once.
        /// </summary>
        public override void SetSubscription(object source, SubscriptionFlags what)
        {
            base.SetSubscription(source, what);
            lock (DetectionLock)
                Monitor.PulseAll(DetectionLock);
        }
        #endregion

        #region Detection and polling
        readonly object DetectionLock = new object();
        bool DetectionShutdown = false;
        bool DetectionRestart = false;
        Thread DetectionThread;

        protected void DetectionThread_Start()
        {
            DetectionThread = new Thread(DetectionThreadHelper);
            DetectionThread.IsBackground = true;
            DetectionThread.Name = "SNMP detection " + firmwareModel;
            DetectionThread.Start();
        }

        void DetectionThread_Request_Restart()
        {
            lock (DetectionLock)
            {
                DetectionRestart = true;
                Monitor.PulseAll(DetectionLock);
            }
        }

        /// <summary>
        /// Waits up to Milliseconds or until woken; true when detection is to restart or stop.
        /// </summary>
        bool DetectionThread_Wait(int Milliseconds)
        {
            lock (DetectionLock)
            {
                if (!DetectionRestart && !DetectionShutdown)
                    Monitor.Wait(DetectionLock, Milliseconds);
                return DetectionRestart || DetectionShutdown;
            }
        }

        /// <summary>
        /// The forced host alone, else the last host that answered and then every address
        /// discovery reported, all on SNMPPort.
        /// </summary>
        List<IPEndPoint> DetectionThread_Candidates()
        {
            List<IPEndPoint> Candidates = new List<IPEndPoint>();
            if (___SNMPForceConnect)
            {
                if (___SNMPHost != null)
                    Candidates.Add(new IPEndPoint(___SNMPHost, ___SNMPPort));
                return Candidates;
            }
            if (___SNMPLastHost != null)
                Candidates.Add(new IPEndPoint(___SNMPLastHost, ___SNMPLastPort));
            List<IPAddress> adds = EmnemaIPs;
            if (adds != null)
            {
                lock (adds)
                {
                    foreach (IPAddress EmnemaIp in adds)
                        Candidates.Add(new IPEndPoint(EmnemaIp, ___SNMPPort));
                }
            }
            return Candidates;
        }

        /// <summary>
        /// Looks for the agent every 500 ms until one answers, then asks it every 5 s (every
        /// second, reading everything, while a view is subscribed) until it stops answering or
        /// the parameters change.
        /// </summary>
        private void DetectionThreadHelper()
        {
            try
            {
                while (true)
                {
                    lock (DetectionLock)
                    {
                        if (DetectionShutdown)
                            break;
                        DetectionRestart = false;
                    }
                    IPEndPoint Found = null;
                    foreach (IPEndPoint Candidate in DetectionThread_Candidates())
                    {
                        DetectionThread_DoLog("Initiate detection to [" + Candidate.Address.ToString() + "]:" + Candidate.Port.ToString());
                        if (DetectionThread_Poll(Candidate, false))
                        {
                            Found = Candidate;
                            break;
                        }
                    }
                    if (Found == null)
                    {
                        if (___SNMPForceConnect && ___SNMPHost == null)
                            DetectionThread_DoLog("Initiate detection to (forced host) [null]:" + ___SNMPPort.ToString());
                        DetectionThread_Wait(500);
                        continue;
                    }
                    DetectionThread_DoLog("Detection successfull. Installing [" + Found.Address.ToString() + "]:" + Found.Port.ToString());
                    Invoke("SNMP device found", () =>
                    {
                        SNMPLastHost = Found.Address;
                        SNMPLastPort = (ushort)Found.Port;
                        CurrentProtocol = (Found.AddressFamily == AddressFamily.InterNetwork) ? "SNMP IPv4" : "SNMP IPv6";
                    });
                    DetectionThread_DoLog("Installation complete");
                    bool Full = true;
                    while (DetectionThread_Poll(Found, Full))
                    {
                        if (DetectionThread_Wait((Subscribed != SubscriptionFlags.None) ? 1000 : 5000))
                            break;
                        Full = Subscribed != SubscriptionFlags.None;
                    }
                    if (DetectionShutdown)
                        break;
                    DetectionThread_DoLog(DetectionRestart ? "Restart detection" : "Device at [" + Found.Address.ToString() + "]:" + Found.Port.ToString() + " lost");
                    Invoke("SNMP device lost", () => CurrentProtocol = null);
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        /// <summary>
        /// Asks the agent for the serial number and uptime and, if Full, walks the MIB-II system
        /// group, the interfaces' hardware addresses and the device's own tree; every value goes to SNMPValuesFromDevice. False when
        /// the agent does not answer or answers without a serial number.
        /// </summary>
        internal bool DetectionThread_Poll(IPEndPoint Agent, bool Full)
        {
            try
            {
                using (UdpTarget Target = new UdpTarget(Agent.Address, Agent.Port, 1000, 1))
                {
                    Pdu Get = new Pdu(PduType.Get);
                    Get.VbList.Add(Oids.firmware.SerialNumber_fixed_oid);
                    Get.VbList.Add(Oids.firmware.SerialNumber_old_oid);
                    Get.VbList.Add(Oids.mib2.sysUpTime_oid);
                    VbCollection Answer = Target.Request(Get, ReadCommunity).Pdu.VbList;
                    bool HasSerial = false;
                    foreach (Vb vb in Answer)
                        HasSerial |= vb.Value is OctetString && !vb.Oid.Equals(Oids.mib2.sysUpTime_oid);
                    if (!HasSerial)
                        return false;
                    DetectionThread_Values(Answer);
                    if (Full)
                    {
                        DetectionThread_Walk(Target, Oids.mib2.system_oid);
                        DetectionThread_Walk(Target, Oids.mib2.ifPhysAddress_oid);
                        DetectionThread_Walk(Target, Oids.Device_oid);
                    }
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// GETNEXT from Root on until the agent answers with an OID outside Root.
        /// </summary>
        void DetectionThread_Walk(UdpTarget Target, Oid Root)
        {
            Oid Next = Root;
            while (!DetectionShutdown)
            {
                Pdu GetNext = new Pdu(PduType.GetNext);
                GetNext.VbList.Add(Next);
                VbCollection Answer = Target.Request(GetNext, ReadCommunity).Pdu.VbList;
                if (Answer.Count == 0 || !Root.IsRootOf(Answer[0].Oid) || Answer[0].Oid.CompareTo(Next) <= 0)
                    return;
                DetectionThread_Values(Answer);
                Next = Answer[0].Oid;
            }
        }

        void DetectionThread_Values(VbCollection Values)
        {
            foreach (Vb vb in Values)
            {
                try
                {
                    SNMPValuesFromDevice(vb.Oid, vb.Value);
                }
                catch (Exception ex)
                {
                    DetectionThread_DoLog(ex.Message);
                }
            }
        }
        #endregion
    }
}
