using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// What the BarnMini units (BarnMiniTelnetObject) and the telnet cards (TelnetCardObject)
    /// share, written after BarnColor_4xSFP_Flex: a device reached over the telnet line protocol
    /// with one device section (DeviceSection). That section carries the identity the probe reads
    /// (model, pcb_serialnumber, pcb_version, firmwareversion) and sysUptime; the keep-alive sends
    /// it bare; a protected write names its password in its key there.
    /// </summary>
    public abstract class TelnetDeviceSectionObject : TelnetObject, IFirmwareVersion
    {
        private const int TCPCONNECT_TIMEOUT = 5000;
        private const int KEEPALIVE_TIMEOUT = 3000;

        /// <summary>
        /// The device section, e.g. "BarnMini-05": the probe reads it and the keep-alive sends
        /// it. A constant of the device, as detection may start inside the base constructor.
        /// </summary>
        protected abstract string DeviceSection { get; }
        protected bool Disposed;

        protected TelnetDeviceSectionObject(Dispatcher eventInvoker, bool ForceConnect, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort)
            : base(eventInvoker, ForceConnect, ConnectToHost, TelnetPort, LastHost, LastPort, eNeedHardwareTypes.No)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Disposed = true;
        }

        #region ValueDeserializer
        private string _FirmwareVersion = "";
        public string FirmwareVersion => _FirmwareVersion;

        /// <summary>
        /// Every change is applied on the dispatcher and dropped after disposal; a value that fails
        /// is dropped, so one bad line does not stop the stream. Of the identity keys of the device
        /// section, a null leaves the last identity in place (only the uptime is cleared);
        /// model, pcb_serialnumber and pcb_version go to ValueDeserializer_Identity, every other
        /// value to ValueDeserializer_Values.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            try
            {
                Invoke("[" + Section + "] " + Name, () =>
                {
                    if (Disposed) return;
                    if (Section != DeviceSection || !(Name == "model" || Name == "pcb_serialnumber" || Name == "pcb_version" || Name == "firmwareversion" || Name == "sysUptime"))
                        ValueDeserializer_Values(Section, Name, Value);
                    else if (Value == null)
                    {
                        if (Name == "sysUptime") sysUptime = null;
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
                    else
                        ValueDeserializer_Identity(Name, Value);
                });
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        /// <summary>
        /// Runs on the dispatcher: model, pcb_serialnumber or pcb_version of the device section
        /// (or firmwareversion or sysUptime of another type), never null.
        /// </summary>
        protected abstract void ValueDeserializer_Identity(string Name, object Value);

        /// <summary>
        /// Runs on the dispatcher; Value is an int, a string, or null when the device cleared it.
        /// </summary>
        protected abstract void ValueDeserializer_Values(string Section, string Name, object Value);
        #endregion

        public override string LookupVariableName(string Section, string Name, object Value)
        {
            return "[" + Section + "] " + Name;
        }

        #region protected writes
        /// <summary>
        /// Queues KeyPrefix + Password = Value in the device section: the device accepts the value
        /// only with its password, which is part of the key, e.g. "set_serial_number_secret".
        /// </summary>
        protected void RequestProtected(string KeyPrefix, string Password, object Value, string Description)
        {
            if (!eventInvoker.CheckAccess())
            {
                Debugger.Break();
                throw new ThreadStateException("Should be called from main thread directly");
            }
            RaiseWriteQueueAdd(new WriteQueueObjectSetProtected(KeyPrefix, Password, Value, this, Description));
        }

        /// <summary>
        /// A write to the device section whose key carries a password; the device answers both
        /// lines with ACK or NAK.
        /// </summary>
        public class WriteQueueObjectSetProtected : WriteQueueObjectCommonParametersWrite
        {
            internal string KeyPrefix;
            internal string Password;
            internal object Value;
            public override string Serialize()
            {
                return base.Serialize() + KeyPrefix + "\n" + Password + "\n" + Value.ToString() + "\n";
            }
            public WriteQueueObjectSetProtected(string KeyPrefix, string Password, object Value, TelnetDeviceSectionObject Target, string Description)
            {
                this.KeyPrefix = KeyPrefix;
                this.Password = Password;
                this.Value = Value;
                this.Target = Target;
                this.Description = Description;
            }
            protected override void Execute()
            {
                TelnetDeviceSectionObject T = (TelnetDeviceSectionObject)Target;
                ExecuteInit();
                try
                {
                    lock (T.SectionCacheLock)
                    {
                        T.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        T.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        T.WriteClient_Send_SectionCacheLocked(T.DeviceSection, KeyPrefix + Password, Value);
                    }
                    ExecuteWaitAcksOrThrow(2);
                }
                finally
                {
                    ExecuteFinalize();
                }
            }
        }

        /// <summary>
        /// Deletes the entry on the dispatcher, then undoes what it showed: a telnet write clears
        /// its pending value in the section cache, a protected write forgets the keys its echo
        /// cached, as they carry the password (a bare KeyPrefix stays).
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            eventInvoker.Invoke(() => reference.Delete());
            if (reference is WriteQueueObjectTelnetGeneric Generic)
            {
                lock (SectionCacheLock)
                    GetSectionForce(Generic.Section).RequestVirtualChange(Generic.Name, null, null, Generic);
            }
            else if (reference is WriteQueueObjectSetProtected Protected)
            {
                lock (SectionCacheLock)
                    GetSectionIfExists(DeviceSection)?.RemoveKeys(Name => Name.Length > Protected.KeyPrefix.Length && Name.StartsWith(Protected.KeyPrefix));
                eventInvoker.Invoke(() => RaiseWriteQueueRemove(reference));
            }
            else
                base.RemoveQueueObject(reference);
        }
        #endregion

        #region detection
        internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
            => new DetectionThread_Probe_DeviceSection(Parent, (Parent as TelnetDeviceSectionObject).DeviceSection, host, port);

        /// <summary>
        /// Lets a device drop cached sections the new connection will report afresh; runs under
        /// SectionCacheLock before the buffered dump is replayed.
        /// </summary>
        internal virtual void DetectionThread_PurgeSections_SectionCacheLocked()
        {
        }

        /// <summary>
        /// Takes the probe's connection as the live link, replays what it buffered, and starts
        /// the keep-alive.
        /// </summary>
        internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
        {
            var Client = Probe.StealClient() as DeviceSectionConnectionTCP;
            InstallWriteClient(Client);
            lock (SectionCacheLock)
            {
                DetectionThread_PurgeSections_SectionCacheLocked();
            }
            // Outside the lock: replaying the buffered dump goes through the deserializers.
            Client.Install(ClientOnClose, ClientOnChange);
            eventInvoker.Invoke(() => KeepAliveStart(DeviceSection, KEEPALIVE_TIMEOUT));
        }

        /// <summary>
        /// One detection attempt against one host and port; it ends through ProbeFinished when
        /// the connection reports a result or the timeout closes it. TelnetObjectBTF1x probes
        /// through it too, logging in with its user.
        /// </summary>
        public class DetectionThread_Probe_DeviceSection : DetectionThread_Probe
        {
            private TelnetObject Parent;
            private System.Timers.Timer DetectionTimeOut;
            public DetectionThread_Probe_DeviceSection(TelnetObject Parent, string DeviceSection, IPAddress host, ushort port, string Username = null, string Password = null)
            {
                this.Parent = Parent;
                try
                {
                    Client = new DeviceSectionConnectionTCP(DeviceSection, host, port, ProbeFinished, Parent.DetectionThread_DoLog, Username, Password);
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
                Successfull = obj != null && obj.Successfull;
                Parent.DetectionThread_Finished(this);
                Parent = null;
            }
        }
        #endregion

    }

    /// <summary>
    /// The client of the probe and then of the live link of a TelnetDeviceSectionObject or a
    /// TelnetObjectBTF1x. Until Install, what arrives is buffered and read for the identity,
    /// which only counts after the device section header; after Install it goes straight to the
    /// change callback. It stands
    /// outside the device classes, some of whose interfaces are nested in WPF controls, so it
    /// loads without WPF.
    /// </summary>
    public class DeviceSectionConnectionTCP : TelnetObject.TelnetClient
    {
        private readonly string DeviceSection, Username, Password;
        private Action<DeviceSectionConnectionTCP> OnCloseCallback;
        private Action<DeviceSectionConnectionTCP, Command> OnChangeCallback;
        private readonly object BufferLock = new();
        private int BackBufferAckNak = 0;
        private List<Command> BackBuffer = new();
        private bool InDeviceSection = false;
        private bool ProbeDone = false;

        public string ModelDetected { get; private set; }
        public string SerialNumberDetected { get; private set; }
        public string PCBSerialNumberDetected { get; private set; }
        public int? PCBVersionDetected { get; private set; }
        public string firmwareversionDetected { get; private set; }

        public DeviceSectionConnectionTCP(string DeviceSection, IPAddress Host, ushort Port, Action<TelnetObject.TelnetClient> ProbeFinished, Action<string> ProbeDoLog, string Username = null, string Password = null)
            : base(Host, Port, ProbeFinished, ProbeDoLog)
        {
            this.DeviceSection = DeviceSection;
            this.Username = Username;
            this.Password = Password;
            AcceptErrorsInFirstLine = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            OnChangeCallback = null;
        }

        /// <summary>
        /// Logs in first when a username is given, then asks for the identity with "[id]", and
        /// counts the ACK or NAK that answers each line sent.
        /// </summary>
        internal override void RaiseConnected()
        {
            try
            {
                string Request = "[id]\n";
                int Lines = 1;
                if (!string.IsNullOrEmpty(Username))
                {
                    Request = "[login]\nusername=\"" + TelnetObject.EscapeString(Username) + "\"\npassword=\"" + TelnetObject.EscapeString(Password ?? "") + "\"\n" + Request;
                    Lines += 3;
                }
                lock (BufferLock)
                    BackBufferAckNak += Lines;
                Client.Send(Encoding.ASCII.GetBytes(Request));
            }
            catch { }
            base.RaiseConnected();
        }

        /// <summary>
        /// When the answer to the last line ("[id]") arrives, the probe succeeds only if model,
        /// serial number, PCB version and firmware version have all been seen. BufferLock is released before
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
                    else if (Item.Type == Command.CommandType.ValueString && Item.Name == "serialnumber")
                        SerialNumberDetected = Item.ValueString;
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
        /// the lock, so what arrives meanwhile waits behind them; a link already down is reported
        /// as closed instead.
        /// </summary>
        public void Install(Action<DeviceSectionConnectionTCP> OnClose, Action<DeviceSectionConnectionTCP, Command> OnChange)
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
}
