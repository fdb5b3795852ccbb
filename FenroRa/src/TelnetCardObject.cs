using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// What BarnColor_4x3G_SDI and BarnMini11 share, written after BarnColor_4xSFP_Flex: a card
    /// reached over the telnet line protocol with one device section (TelnetDeviceSectionObject:
    /// probe, keep-alive, identity, set-serial write). That section carries the identity the probe
    /// reads (model, pcb_serialnumber, pcb_version, firmwareversion), sysUptime, stmid/jtagid, and
    /// the registers of the card's Semtech chips as "&lt;chip&gt;.&lt;unit&gt;.&lt;register&gt;"
    /// (e.g. "3241.2.6"), which DebugSubmit writes the same way. The device section names are
    /// inferred: nothing in the tree documents them.
    /// </summary>
    public abstract class TelnetCardObject : TelnetDeviceSectionObject, IMIBII
    {
        /// <summary>
        /// The front of the card's own property names, e.g. "BarnMini11" raises
        /// "BarnMini11_pcb_serialnumber".
        /// </summary>
        protected abstract string PropertyPrefix { get; }

        protected TelnetCardObject(Dispatcher eventInvoker, string ClientModel, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker, true, ConnectToHost, TelnetPort, LastHost, LastPort)
        {
            firmwareModel = ClientModel;
            firmwareSerialNumber = "N/A";
            _sysName = sysName;
            _sysContact = sysContact;
            _sysLocation = sysLocation;
        }

        #region identity
        protected string PCBSerialNumber { get; private set; } = "";
        protected string PCBVersion { get; private set; } = "";

        /// <summary>
        /// The label of a PCB version code; 0 means the board did not report one.
        /// </summary>
        protected virtual string PCBVersionName(int Code) => Code == 0 ? "Unknown" : Code.ToString();

        protected override void ValueDeserializer_Identity(string Name, object Value)
        {
            if (Name == "model" && Value is string)
                firmwareModel = Value as string;
            else if (Name == "pcb_serialnumber" && Value is string)
            {
                if (PCBSerialNumber == (string)Value) return;
                PCBSerialNumber = (string)Value;
                NotifyPropertyChanged(PropertyPrefix + "_pcb_serialnumber");
                firmwareSerialNumber = PCBSerialNumber;
            }
            else if (Name == "pcb_version" && Value is int)
            {
                string Label = PCBVersionName((int)Value);
                if (PCBVersion == Label) return;
                PCBVersion = Label;
                NotifyPropertyChanged(PropertyPrefix + "_pcb_version");
            }
        }

        /// <summary>
        /// Only the device section is read.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            if (Section == DeviceSection)
                base.ValueDeserializer(Section, Name, Value);
        }

        /// <summary>
        /// The rest of the device section: the STM32 ids of a card that has one, and registers.
        /// </summary>
        protected override void ValueDeserializer_Values(string Section, string Name, object Value)
        {
            if (Name == "stmid" && Value is string && this is ISTM32)
                STM32.stmid_from_device((ISTM32)this, Value as string);
            else if (Name == "jtagid" && Value is string && this is ISTM32)
                STM32.jtagid_from_device((ISTM32)this, Value as string);
            else if (Value is int)
                ValueDeserializer_Register(Name, (int)Value);
        }
        #endregion

        #region registers
        /// <summary>
        /// Chip name ("3241") to unit (1, 2, ...) to that chip's registers.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, ObservableCollection<DebugRegistersView.Register>>> Chips = new();

        /// <summary>
        /// The register tables of Units chips of one Semtech model, keyed 1 to Units, as the
        /// debug tabs index them.
        /// </summary>
        protected Dictionary<int, ObservableCollection<DebugRegistersView.Register>> AddChips(int Model, int Units)
        {
            var Tables = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
            for (int Unit = 1; Unit <= Units; Unit++)
            {
                Tables[Unit] = new ObservableCollection<DebugRegistersView.Register>();
                SemtechDebug.FillInRegisters(Tables[Unit], Model);
            }
            Chips[Model.ToString()] = Tables;
            return Tables;
        }

        /// <summary>
        /// "3241.2.6" = value sets register 6 of GS3241 #2. A name of another shape, an unknown
        /// chip or unit, or a register the table lacks is dropped.
        /// </summary>
        private void ValueDeserializer_Register(string Name, int Value)
        {
            string[] Names = Name.Split(SplitterCharsDot);
            if (Names.Length != 3 || !Chips.ContainsKey(Names[0])) return;
            if (!int.TryParse(Names[1], out int Unit) || !int.TryParse(Names[2], out int Reg) || !Chips[Names[0]].ContainsKey(Unit)) return;
            foreach (DebugRegistersView.Register reg in Chips[Names[0]][Unit])
                if (reg.RealIndex == Reg)
                {
                    reg.RealValue = Value;
                    return;
                }
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// Writes register reg of unit id of the chip, e.g. ("3281", 1, 6, 0x10); the device
        /// reports the register back.
        /// </summary>
        public void DebugSubmit(string Chip, int id, int reg, int value)
        {
            RequestChange(DeviceSection, Chip + "." + id.ToString() + "." + reg.ToString(), value);
        }
        #endregion

        #region RemoveQueueObject
        /// <summary>
        /// A naming request is deleted on the dispatcher and leaves the queue; the rest as every
        /// device section object does.
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            if (reference is VirtualRequestChange)
            {
                eventInvoker.Invoke(() => reference.Delete());
                eventInvoker.Invoke(() => RaiseWriteQueueRemove(reference));
            }
            else
                base.RemoveQueueObject(reference);
        }
        #endregion

        #region IMIBII, kept in the application
        private string _sysName = "";
        private string _sysContact = "";
        private string _sysLocation = "";
        protected Dictionary<string, VirtualRequestChange> VirtualRequests = new();

        /// <summary>
        /// A pending, not yet executed request takes precedence over the stored value.
        /// </summary>
        string IMIBII.sysName => VirtualRequests.ContainsKey("sysName") ? VirtualRequests["sysName"].Value : _sysName;
        string IMIBII.sysContact => VirtualRequests.ContainsKey("sysContact") ? VirtualRequests["sysContact"].Value : _sysContact;
        string IMIBII.sysLocation => VirtualRequests.ContainsKey("sysLocation") ? VirtualRequests["sysLocation"].Value : _sysLocation;
        WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged) => VirtualRequest("sysName", Value, PropertyChanged);
        WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged) => VirtualRequest("sysContact", Value, PropertyChanged);
        WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged) => VirtualRequest("sysLocation", Value, PropertyChanged);

        internal WriteQueueObject VirtualRequest(string Name, string Value, PropertyChangedEventHandler PropertyChangedCallback)
        {
            WriteQueueObject WQO = new VirtualRequestChange(Name, Value, this, PropertyChangedCallback);
            RaiseWriteQueueAdd(WQO);
            return WQO;
        }

        /// <summary>
        /// A pending local change to a naming field; a new request for the same name replaces the
        /// older one.
        /// </summary>
        public class VirtualRequestChange : WriteQueueObject
        {
            public string Name, Value;

            public VirtualRequestChange(string Name, string Value, TelnetCardObject Owner, PropertyChangedEventHandler PropertyChangedCallback)
            {
                if (PropertyChangedCallback != null)
                    PropertyChanged += PropertyChangedCallback;
                this.Name = Name;
                this.Value = Value;
                this.Target = Owner;
                this.Description = Name;
                Owner.VirtualRequests.TryGetValue(Name, out VirtualRequestChange Old);
                Owner.VirtualRequests[Name] = this;
                Owner.NotifyPropertyChanged(Name);
                Old?.Delete();
            }
            public override void Delete()
            {
                TelnetCardObject P = (TelnetCardObject)Target;
                base.Delete();
                if (P.VirtualRequests.ContainsKey(Name) && P.VirtualRequests[Name] == this)
                {
                    P.VirtualRequests.Remove(Name);
                    P.NotifyPropertyChanged(Name);
                }
                P.RaiseWriteQueueRemove(this);
            }
            /// <summary>
            /// Stores the value on the dispatcher; "Serialize" makes the container save it.
            /// </summary>
            protected override void Execute()
            {
                Target.eventInvoker.Invoke(() =>
                {
                    TelnetCardObject P = (TelnetCardObject)Target;
                    if (Name == "sysName") P._sysName = Value;
                    else if (Name == "sysContact") P._sysContact = Value;
                    else if (Name == "sysLocation") P._sysLocation = Value;
                    P.NotifyPropertyChanged("Serialize");
                    P.VirtualRequests.Remove(Name);
                    P.NotifyPropertyChanged(Name);
                });
            }
        }
        #endregion

        #region Serialize Deserialize
        public override string Serialize()
        {
            return base.Serialize()
                + "sysName=" + serialize_escape(_sysName) + "\n"
                + "sysContact=" + serialize_escape(_sysContact) + "\n"
                + "sysLocation=" + serialize_escape(_sysLocation) + "\n";
        }

        /// <summary>
        /// Reads what Serialize wrote and builds the card with New (host, port, last host, last
        /// port, sysName, sysContact, sysLocation). Empty lines and unknown names are skipped, a
        /// line without '=' throws, and "null" is no host.
        /// </summary>
        protected static T DeserializeCard<T>(string Input, Func<IPAddress, ushort, IPAddress, ushort, string, string, string, T> New)
        {
            IPAddress TelnetHost = IPAddress.Parse("127.0.0.1");
            ushort TelnetPort = 2167;
            IPAddress TelnetLastHost = null;
            ushort TelnetLastPort = 2167;
            string sysName = "", sysContact = "", sysLocation = "";
            foreach (string line in Input.Split('\n'))
            {
                if (line == "") continue;
                int i = line.IndexOf('=');
                if (i < 0) throw new ArgumentException("Serialized input is not valid");
                string Name = line.Substring(0, i);
                string Value = line.Substring(i + 1);
                // TelnetForceConnect is only checked: these cards always connect to their host.
                if (Name == "TelnetForceConnect") bool.Parse(Value);
                else if (Name == "TelnetHost") TelnetHost = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetPort") TelnetPort = ushort.Parse(Value);
                else if (Name == "TelnetLastHost") TelnetLastHost = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetLastPort") TelnetLastPort = ushort.Parse(Value);
                else if (Name == "sysName") sysName = serialize_unescape(Value);
                else if (Name == "sysContact") sysContact = serialize_unescape(Value);
                else if (Name == "sysLocation") sysLocation = serialize_unescape(Value);
            }
            return New(TelnetHost, TelnetPort, TelnetLastHost, TelnetLastPort, sysName, sysContact, sysLocation);
        }
        #endregion

        /// <summary>
        /// Copies the detected identity before the client is installed, e.g. serial "1234 2".
        /// </summary>
        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            var Client = Probe.Client as DeviceSectionConnectionTCP;
            firmwareModel = Client.ModelDetected;
            firmwareSerialNumber = (Client.PCBSerialNumberDetected == "" ? "??" : Client.PCBSerialNumberDetected) + " " + Client.PCBVersionDetected.ToString();
        }
    }
}
