using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// What BarnColor_4x3G_SDI and BarnMini11 share, written after BarnColor_4xSFP_Flex: a card
    /// reached over the telnet line protocol with one device section (DeviceSection). That section
    /// carries the identity the probe reads (model, pcb_serialnumber, pcb_version, firmwareversion),
    /// sysUptime, stmid/jtagid, and the registers of the card's Semtech chips as
    /// "&lt;chip&gt;.&lt;unit&gt;.&lt;register&gt;" (e.g. "3241.2.6"), which DebugSubmit writes the
    /// same way. The device section names are inferred: nothing in the tree documents them.
    /// </summary>
    public abstract class TelnetCardObject : TelnetObject, IMIBII, IFirmwareVersion
    {
        private const int TCPCONNECT_TIMEOUT = 5000;
        private const int KEEPALIVE_TIMEOUT = 3000;

        /// <summary>
        /// The device section, e.g. "BarnColor-4x3GSDI": the probe reads it and the keep-alive
        /// sends it. A constant of the card, as detection may start inside the base constructor.
        /// </summary>
        protected abstract string DeviceSection { get; }
        /// <summary>
        /// The front of the card's own property names, e.g. "BarnMini11" raises
        /// "BarnMini11_pcb_serialnumber".
        /// </summary>
        protected abstract string PropertyPrefix { get; }
        protected bool Disposed;

        protected TelnetCardObject(Dispatcher eventInvoker, string ClientModel, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker, true, ConnectToHost, TelnetPort, LastHost, LastPort, eNeedHardwareTypes.No)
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
        private string _FirmwareVersion = "";
        string IFirmwareVersion.FirmwareVersion => _FirmwareVersion;

        /// <summary>
        /// The label of a PCB version code; 0 means the board did not report one.
        /// </summary>
        protected virtual string PCBVersionName(int Code) => Code == 0 ? "Unknown" : Code.ToString();

        /// <summary>
        /// Runs on the dispatcher. A null leaves the last identity in place; only the uptime is
        /// cleared.
        /// </summary>
        private void ValueDeserializer_Device(string Name, object Value)
        {
            if (Value == null)
            {
                if (Name == "sysUptime") sysUptime = null;
            }
            else if (Name == "model" && Value is string)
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
            else if (Name == "firmwareversion" && Value is string)
            {
                if (_FirmwareVersion == (string)Value) return;
                _FirmwareVersion = (string)Value;
                NotifyPropertyChanged("FirmwareVersion");
            }
            else if (Name == "sysUptime" && Value is int)
            {
                // Seconds since boot, shown as the boot time; -1 means unknown.
                int uptime = (int)Value;
                if (uptime == -1) { sysUptime = null; return; }
                DateTime Boot = DateTime.Now.Subtract(new TimeSpan(0, 0, uptime));
                sysUptime = Boot.ToShortDateString() + " " + Boot.ToShortTimeString();
            }
            else if (Name == "stmid" && Value is string && this is ISTM32)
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

        /// <summary>
        /// Only the device section is read; every change is applied on the dispatcher and dropped
        /// after disposal. A value that fails is dropped, so one bad line does not stop the stream.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            try
            {
                if (Section == DeviceSection)
                    Invoke("[" + Section + "] " + Name, () =>
                    {
                        if (Disposed) return;
                        ValueDeserializer_Device(Name, Value);
                    });
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        #region set serial number
        /// <summary>
        /// Queues "set_serial_number_&lt;password&gt;" = Value in the device section.
        /// </summary>
        protected void RequestSetSerial(string Password, string Value, string Description)
        {
            if (!eventInvoker.CheckAccess())
            {
                Debugger.Break();
                throw new ThreadStateException("Should be called from main thread directly");
            }
            RaiseWriteQueueAdd(new WriteQueueObjectCardSetSerial(Password, Value, Description, this));
        }

        /// <summary>
        /// The write that sets the card's serial number; the password is part of the name, and
        /// the device answers both lines with ACK or NAK.
        /// </summary>
        public class WriteQueueObjectCardSetSerial : WriteQueueObjectCommonParametersWrite
        {
            internal string Password;
            internal string SerialNumber;
            public override string Serialize()
            {
                return base.Serialize() + Password + "\n" + SerialNumber + "\n";
            }
            public WriteQueueObjectCardSetSerial(string Password, string SerialNumber, string Description, TelnetCardObject Target)
            {
                this.Password = Password;
                this.SerialNumber = SerialNumber;
                this.Description = Description;
                this.Target = Target;
            }
            protected override void Execute()
            {
                TelnetCardObject Card = (TelnetCardObject)Target;
                ExecuteInit();
                try
                {
                    lock (Card.SectionCacheLock)
                    {
                        Card.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        Card.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        Card.WriteClient_Send_SectionCacheLocked(Card.DeviceSection, "set_serial_number_" + Password, SerialNumber);
                    }
                    ExecuteWaitAcksOrThrow(2);
                }
                finally
                {
                    ExecuteFinalize();
                }
            }
        }
        #endregion

        #region RemoveQueueObject
        /// <summary>
        /// Deletes the entry on the dispatcher, then undoes what it showed: a telnet write clears
        /// its pending value in the section cache, a set-serial write forgets the cached
        /// "set_serial_number_…" keys.
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            eventInvoker.Invoke(() => reference.Delete());
            if (reference is WriteQueueObjectTelnetGeneric Generic)
            {
                lock (SectionCacheLock)
                    Sections[Generic.Section].RequestVirtualChange(Generic.Name, null, null, Generic);
            }
            else if (reference is VirtualRequestChange || reference is WriteQueueObjectCardSetSerial)
            {
                if (reference is WriteQueueObjectCardSetSerial)
                    lock (SectionCacheLock)
                        GetSectionIfExists(DeviceSection)?.RemoveKeys(Name => Name.Length > "set_serial_number_".Length && Name.StartsWith("set_serial_number_"));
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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Disposed = true;
        }

        #region detection
        internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
            => new DetectionThread_Probe_Card(Parent as TelnetCardObject, host, port);

        /// <summary>
        /// Copies the detected identity before the client is installed, e.g. serial "1234 2".
        /// </summary>
        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            var Client = Probe.Client as CardConnectionTCP;
            firmwareModel = Client.ModelDetected;
            firmwareSerialNumber = (Client.PCBSerialNumberDetected == "" ? "??" : Client.PCBSerialNumberDetected) + " " + Client.PCBVersionDetected.ToString();
        }

        /// <summary>
        /// Takes the probe's connection as the live link, replays what it buffered, and starts
        /// the keep-alive.
        /// </summary>
        internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
        {
            var Client = Probe.StealClient() as CardConnectionTCP;
            lock (SectionCacheLock)
            {
                eventInvoker.Invoke(() =>
                {
                    WriteClient = Client;
                    WriteBuffer_fill = 0;
                });
            }
            Client.Install(ClientOnClose, ClientOnChange);
            eventInvoker.Invoke(() =>
            {
                KeepAliveTimeout = new System.Timers.Timer(KEEPALIVE_TIMEOUT);
                KeepAliveTimeout.AutoReset = true;
                KeepAliveTimeout.Elapsed += KeepAliveTimeout_Elapsed;
                KeepAliveTimeout_Elapsed_AckNakTracker = new AckNakWaiter(KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback);
                KeepAliveTimeout.Enabled = true;
            });
        }

        /// <summary>
        /// One detection attempt against one host and port; it ends through ProbeFinished when
        /// the connection reports a result or the timeout closes it.
        /// </summary>
        public class DetectionThread_Probe_Card : DetectionThread_Probe
        {
            private TelnetCardObject Parent;
            private System.Timers.Timer DetectionTimeOut;
            public DetectionThread_Probe_Card(TelnetCardObject Parent, IPAddress host, ushort port)
            {
                this.Parent = Parent;
                try
                {
                    Client = new CardConnectionTCP(Parent.DeviceSection, host, port, ProbeFinished, Parent.DetectionThread_DoLog);
                }
                catch (Exception Ex)
                {
                    // Reported from the pool, so the caller is never called back inside this
                    // constructor.
                    ThreadPool.QueueUserWorkItem(a =>
                    {
                        Parent.DetectionThread_DoLog("[" + host.ToString() + "]:" + port.ToString() + " " + Ex.Message);
                        ProbeFinished(null);
                    });
                    return;
                }
                if (!ThreadPool.QueueUserWorkItem(Helper))
                {
                    Parent.DetectionThread_Finished(this);
                    this.Parent = null;
                }
            }
            private void Helper(object state)
            {
                try
                {
                    Client.Start();
                    // The timeout starts after Start; Abort closes the client, which ends the probe.
                    DetectionTimeOut = new(TCPCONNECT_TIMEOUT);
                    DetectionTimeOut.AutoReset = false;
                    DetectionTimeOut.Elapsed += (s, e) => Abort();
                    DetectionTimeOut.Enabled = true;
                }
                catch { }
            }
            public override void Abort()
            {
                try { Client.Close(); }
                catch { }
            }
            private void ProbeFinished(TelnetClient obj)
            {
                try
                {
                    DetectionTimeOut.Stop();
                    DetectionTimeOut.Dispose();
                    DetectionTimeOut = null;
                }
                catch { }
                Successfull = obj != null && (obj as CardConnectionTCP).Successfull;
                Parent.DetectionThread_Finished(this);
                Parent = null;
            }
        }

        /// <summary>
        /// The client of the probe and then of the live link. Until Install, what arrives is
        /// buffered and read for the identity, which only counts after the device section header;
        /// after Install it goes straight to the change callback.
        /// </summary>
        public class CardConnectionTCP : TelnetClient, IDisposable
        {
            private readonly string DeviceSection;
            private Action<CardConnectionTCP> OnCloseCallback;
            private Action<CardConnectionTCP, Command> OnChangeCallback;
            private readonly object BufferLock = new();
            private int BackBufferAckNak = 0;
            private List<Command> BackBuffer = new();
            private bool InDeviceSection = false;
            private bool ProbeDone = false;

            public string ModelDetected { get; internal set; } = null;
            public string PCBSerialNumberDetected { get; internal set; } = null;
            public int? PCBVersionDetected { get; internal set; } = null;
            public string firmwareversionDetected { get; internal set; } = null;

            public CardConnectionTCP(string DeviceSection, IPAddress Host, ushort Port, Action<TelnetClient> ProbeFinished, Action<string> ProbeDoLog)
                : base(Host, Port, ProbeFinished, ProbeDoLog)
            {
                this.DeviceSection = DeviceSection;
                AcceptErrorsInFirstLine = true;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                OnChangeCallback = null;
            }

            /// <summary>
            /// Asks for the identity with "[id]" and counts the one ACK or NAK that answers it.
            /// </summary>
            internal override void RaiseConnected()
            {
                try
                {
                    BackBufferAckNak++;
                    Client.Send(Encoding.ASCII.GetBytes("[id]\n"));
                }
                catch { }
                base.RaiseConnected();
            }

            /// <summary>
            /// When the answer to "[id]" arrives, the probe succeeds only if model, serial number,
            /// PCB version and firmware version have all been seen. BufferLock is released before
            /// RaiseProbeFinished, so the finish handler may call Install.
            /// </summary>
            protected override void Queue(Command Item)
            {
                bool Finished = false;
                lock (BufferLock)
                {
                    if (BackBuffer == null)
                    {
                        try { OnChangeCallback?.Invoke(this, Item); }
                        catch { if (Debugger.IsAttached) Debugger.Break(); }
                        return;
                    }
                    if (Item.Type == Command.CommandType.Ack || Item.Type == Command.CommandType.Nak)
                    {
                        if (BackBufferAckNak > 0 && --BackBufferAckNak == 0
                            && ModelDetected != null && PCBSerialNumberDetected != null && PCBVersionDetected != null && firmwareversionDetected != null)
                            Finished = Successfull = ProbeDone = true;
                    }
                    else
                    {
                        BackBuffer.Add(Item);
                        if (ProbeDone) { }
                        else if (Item.Type == Command.CommandType.Section)
                            InDeviceSection = Item.Name == DeviceSection;
                        else if (!InDeviceSection) { }
                        else if (Item.Type == Command.CommandType.ValueString && Item.Name == "model")
                            ModelDetected = Item.ValueString.ToUpper();
                        else if (Item.Type == Command.CommandType.ValueString && Item.Name == "pcb_serialnumber")
                            PCBSerialNumberDetected = Item.ValueString;
                        else if (Item.Type == Command.CommandType.ValueInt && Item.Name == "pcb_version")
                            PCBVersionDetected = Item.ValueInt;
                        else if (Item.Type == Command.CommandType.ValueString && Item.Name == "firmwareversion")
                            firmwareversionDetected = Item.ValueString;
                    }
                }
                if (Finished)
                    RaiseProbeFinished();
            }

            internal override void RaiseClose()
            {
                try
                {
                    base.RaiseClose();
                    lock (BufferLock)
                        OnCloseCallback?.Invoke(this);
                }
                catch
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            /// <summary>
            /// Hands the connection to its owner: the buffered commands are replayed in order under
            /// the lock, so what arrives meanwhile waits behind them.
            /// </summary>
            public void Install(Action<CardConnectionTCP> OnClose, Action<CardConnectionTCP, Command> OnChange)
            {
                Monitor.Enter(BufferLock);
                OnCloseCallback = OnClose;
                if (Client == null || !Client.Connected)
                {
                    Monitor.Exit(BufferLock);
                    RaiseClose();
                    return;
                }
                OnChangeCallback = OnChange;
                try
                {
                    foreach (Command Item in BackBuffer)
                        OnChange(this, Item);
                }
                catch
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
                finally
                {
                    BackBuffer = null;
                    Monitor.Exit(BufferLock);
                }
            }
        }
        #endregion

        #region KeepAliveTimeout
        private readonly object KeepAliveTimeout_Elapsed_Lock = new();
        private AckNakWaiter KeepAliveTimeout_Elapsed_AckNakTracker;
        private int KeepAliveTimeout_Elapsed_AckNakPending = 0;
        private void KeepAliveTimeout_Elapsed_AckNakCallback()
        {
            lock (KeepAliveTimeout_Elapsed_Lock)
                KeepAliveTimeout_Elapsed_AckNakPending--;
        }
        /// <summary>
        /// Every KEEPALIVE_TIMEOUT (3000 ms) the bare device section header is sent; when the
        /// previous one is still unanswered the connection is closed.
        /// </summary>
        private void KeepAliveTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sender != KeepAliveTimeout) return;
            lock (KeepAliveTimeout_Elapsed_Lock)
                if (KeepAliveTimeout_Elapsed_AckNakPending != 0)
                {
                    try { WriteClient.RaiseClose(); }
                    catch { }
                }
            lock (SectionCacheLock)
            {
                AckNakQueue_SectionCacheLocked(KeepAliveTimeout_Elapsed_AckNakTracker);
                lock (KeepAliveTimeout_Elapsed_Lock)
                    KeepAliveTimeout_Elapsed_AckNakPending++;
                try { WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes("[" + DeviceSection + "]\n")); }
                catch { }
            }
        }
        #endregion
    }
}
