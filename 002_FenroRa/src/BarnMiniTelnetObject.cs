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
    /// What BarnMini05 and BarnMini22 share: the telnet link (probe, keep-alive, identity), the
    /// protected writes (serial number, PCB version), the .bin firmware upload (section "upload",
    /// as TelnetObjectBTF1x uploads) and the persistence of the connection parameters. Each
    /// BarnMini has one device section, named like its EmNeMa model ("BarnMini-05"), that carries
    /// model, pcb_serialnumber, pcb_version, firmwareversion and sysUptime as the BarnColor devices
    /// do.
    /// The section and key names of the BarnMini telnet protocol are inferred: nothing in the tree
    /// documents them, so they follow the member names the views use and the conventions of the
    /// BarnColor devices ("[section]", dotted lower-case keys, "prefix.N" for numbered entries).
    /// </summary>
    public abstract class BarnMiniTelnetObject : TelnetObject, IFirmwareVersion, FirmwareUpload.IFirmwareUpload
    {
        private const int TCPCONNECT_TIMEOUT = 5000;
        private const int KEEPALIVE_TIMEOUT = 3000;
        internal const ushort DEFAULT_PORT = 23;

        /// <summary>
        /// The device section, e.g. "BarnMini-05": the probe waits for it and the keep-alive sends
        /// it.
        /// </summary>
        internal readonly string DeviceSection;
        protected bool Disposed;

        protected BarnMiniTelnetObject(Dispatcher eventInvoker, string DeviceSection, bool ForceConnect, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string SerialNumber)
            : base(eventInvoker, ForceConnect, ConnectToHost, TelnetPort, LastHost, LastPort, eNeedHardwareTypes.No)
        {
            this.DeviceSection = DeviceSection;
            firmwareModel = DeviceSection.ToUpper();
            firmwareSerialNumber = SerialNumber;
        }

        #region identity
        private string _FirmwareVersion = "";
        public string FirmwareVersion => _FirmwareVersion;
        private int _PCBVersion;
        /// <summary>
        /// The board revision code the device reports as pcb_version; 0 while unknown.
        /// </summary>
        public int PCBVersion => _PCBVersion;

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
                firmwareModel = (Value as string).ToUpper();
            else if (Name == "pcb_serialnumber" && Value is string)
                firmwareSerialNumber = Value as string;
            else if (Name == "pcb_version" && Value is int)
            {
                if (_PCBVersion == (int)Value) return;
                _PCBVersion = (int)Value;
                NotifyPropertyChanged("PCBVersion");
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
        }
        #endregion

        #region ValueDeserializer
        /// <summary>
        /// Identity keys of the device section are handled here; every other value goes to the
        /// device's own deserializer, on the dispatcher. A value that fails to parse is dropped so
        /// one bad line does not stop the stream.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            try
            {
                Invoke("[" + Section + "] " + Name, () =>
                {
                    if (Disposed) return;
                    if (Section == "upload")
                        ValueDeserializer_Upload(Name, Value);
                    else if (Section == DeviceSection && (Name == "model" || Name == "pcb_serialnumber" || Name == "pcb_version" || Name == "firmwareversion" || Name == "sysUptime"))
                        ValueDeserializer_Device(Name, Value);
                    else
                        ValueDeserializer_BarnMini(Section, Name, Value);
                });
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        /// <summary>
        /// Runs on the dispatcher; Value is an int, a string, or null when the device cleared it.
        /// </summary>
        internal abstract void ValueDeserializer_BarnMini(string Section, string Name, object Value);

        public override string LookupVariableName(string Section, string Name, object Value)
        {
            return "[" + Section + "] " + Name;
        }

        /// <summary>
        /// The number after the last dot of a name such as "gpo.3" or "umdclient.12".
        /// </summary>
        internal static uint IndexOf(string Name)
        {
            return uint.Parse(Name.Substring(Name.LastIndexOf('.') + 1));
        }

        internal static IPAddress HostFromDevice(object Value)
        {
            IPAddress Host;
            return (Value is string && IPAddress.TryParse((string)Value, out Host)) ? Host : IPAddress.Any;
        }

        /// <summary>
        /// A remote peer as the device lists it: "address:port", an IPv6 address in brackets,
        /// e.g. "[fe80::1]:4000".
        /// </summary>
        internal static IPEndPoint EndPointFromDevice(string Value)
        {
            int i = Value.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(Value.Substring(0, i).Trim('[', ']')), ushort.Parse(Value.Substring(i + 1)));
        }

        /// <summary>
        /// Keeps a list of remote peers in step with "prefix.N" values; a cleared value drops the
        /// entry. Returns whether the list changed.
        /// </summary>
        internal static bool PeerFromDevice(Dictionary<int, IPEndPoint> Peers, string Name, object Value)
        {
            int Index = (int)IndexOf(Name);
            if (Value is string)
            {
                IPEndPoint Peer = EndPointFromDevice((string)Value);
                if (Peers.ContainsKey(Index) && Peers[Index].Equals(Peer)) return false;
                Peers[Index] = Peer;
                return true;
            }
            return Peers.Remove(Index);
        }
        #endregion

        #region Firmware upload ("upload": state, log; written: name, size, data, done, cancel, as TelnetObjectBTF1x)
        private int UploadDeviceState;
        private bool WeUpload, UploadCancel;
        private string _FirmwareUploadExecutionLog = "", _FirmwareUploadFileLog = "";
        private const int UploadChunk = 4096;

        /// <summary>
        /// Our own upload shows as WeUpload; otherwise the unit's state: 0 idle, 1 another client
        /// uploads, 2 executing the uploaded file.
        /// </summary>
        public FirmwareUpload.State FirmwareUploadState
        {
            get
            {
                if (WeUpload) return FirmwareUpload.State.WeUpload;
                return UploadDeviceState == 1 ? FirmwareUpload.State.NotUsUpload : UploadDeviceState == 2 ? FirmwareUpload.State.Executing : FirmwareUpload.State.Idle;
            }
        }
        public string FirmwareUploadExecutionLog => _FirmwareUploadExecutionLog;
        public string FirmwareUploadFileLog => _FirmwareUploadFileLog;

        /// <summary>
        /// Runs on the dispatcher.
        /// </summary>
        private void ValueDeserializer_Upload(string Name, object Value)
        {
            if (Name == "state")
            {
                UploadDeviceState = (Value as int?) ?? 0;
                NotifyPropertyChanged("FirmwareUploadState");
            }
            else if (Name == "log" && _FirmwareUploadExecutionLog != ((Value as string) ?? ""))
            {
                _FirmwareUploadExecutionLog = (Value as string) ?? "";
                NotifyPropertyChanged("FirmwareUploadExecutionLog");
            }
        }

        private void UploadLog(string Line)
        {
            Invoke("Firmware upload log", () =>
            {
                _FirmwareUploadFileLog += Line + "\n";
                NotifyPropertyChanged("FirmwareUploadFileLog");
            });
        }

        /// <summary>
        /// Sends the .bin at once, outside the write queue, as hex in chunks of UploadChunk bytes,
        /// each acknowledged before the next; "done" asks the unit to run it.
        /// </summary>
        public void FirmwareUploadFile(byte[] Content, string Filename)
        {
            if (WeUpload) return;
            WeUpload = true;
            UploadCancel = false;
            _FirmwareUploadFileLog = "";
            NotifyPropertyChanged("FirmwareUploadState");
            Thread thread = new Thread(() =>
            {
                try
                {
                    UploadLog("Uploading " + System.IO.Path.GetFileName(Filename) + " (" + Content.Length.ToString() + " bytes)");
                    new WriteQueueObjectTelnetGeneric("name", "upload", System.IO.Path.GetFileName(Filename), this, null).ExecuteDirect();
                    new WriteQueueObjectTelnetGeneric("size", "upload", Content.Length, this, null).ExecuteDirect();
                    for (int Offset = 0; Offset < Content.Length; Offset += UploadChunk)
                    {
                        if (UploadCancel)
                        {
                            new WriteQueueObjectTelnetGeneric("cancel", "upload", 1, this, null).ExecuteDirect();
                            UploadLog("Cancelled");
                            return;
                        }
                        string Hex = BitConverter.ToString(Content, Offset, Math.Min(UploadChunk, Content.Length - Offset)).Replace("-", "");
                        new WriteQueueObjectTelnetGeneric("data", "upload", Hex, this, null).ExecuteDirect();
                    }
                    new WriteQueueObjectTelnetGeneric("done", "upload", 1, this, null).ExecuteDirect();
                    UploadLog("Upload complete");
                }
                catch (Exception ex)
                {
                    UploadLog("Upload failed: " + ex.Message);
                }
                finally
                {
                    Invoke("Firmware upload done", () => { WeUpload = false; NotifyPropertyChanged("FirmwareUploadState"); });
                }
            });
            thread.Name = "Firmware upload";
            thread.Start();
        }

        public void FirmwareUploadCancel()
        {
            UploadCancel = true;
        }
        #endregion

        #region protected writes
        /// <summary>
        /// The serial number the device accepts only with its password, which is part of the key
        /// as with the BarnColor devices: "set_serial_number_&lt;password&gt;".
        /// </summary>
        public void SerialNumber_Request(string Password, string SerialNumber)
        {
            RaiseWriteQueueAdd(new WriteQueueObjectBarnMiniSetProtected("set_serial_number_", Password, SerialNumber, this, "Set " + DeviceSection + " Serial Number"));
        }

        /// <summary>
        /// A write to the device section whose key carries a password, e.g.
        /// "set_serial_number_secret=\"A123\"".
        /// </summary>
        public class WriteQueueObjectBarnMiniSetProtected : WriteQueueObjectCommonParametersWrite
        {
            internal string KeyPrefix;
            internal string Password;
            internal object Value;
            public override string Serialize()
            {
                return base.Serialize() + KeyPrefix + "\n" + Password + "\n" + Value.ToString() + "\n";
            }
            public WriteQueueObjectBarnMiniSetProtected(string KeyPrefix, string Password, object Value, BarnMiniTelnetObject Target, string Description)
            {
                this.KeyPrefix = KeyPrefix;
                this.Password = Password;
                this.Value = Value;
                this.Target = Target;
                this.Description = Description;
            }
            protected override void Execute()
            {
                BarnMiniTelnetObject T = (BarnMiniTelnetObject)Target;
                ExecuteInit();
                try
                {
                    // Two replies, one for the section line and one for the value line.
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
        /// Generic writes give the section back its device value; a protected write also drops
        /// the keys its echo may have cached, as they carry the password.
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            eventInvoker.Invoke(() =>
            {
                reference.Delete();
            });
            if (reference is WriteQueueObjectTelnetGeneric telnet)
            {
                lock (SectionCacheLock)
                {
                    GetSectionForce(telnet.Section).RequestVirtualChange(telnet.Name, null, null, telnet);
                }
            }
            else if (reference is WriteQueueObjectBarnMiniSetProtected protectedWrite)
            {
                lock (SectionCacheLock)
                {
                    GetSectionIfExists(DeviceSection)?.RemoveKeys(Name => Name.StartsWith(protectedWrite.KeyPrefix));
                }
                eventInvoker.Invoke(() =>
                {
                    RaiseWriteQueueRemove(reference);
                });
            }
            else
                base.RemoveQueueObject(reference);
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Reads "name=value" lines as TelnetObject.Serialize writes them; unknown names are
        /// skipped, a line without '=' throws, "null" is no host.
        /// </summary>
        internal static void DeserializeTelnet(string Input, out bool ForceConnect, out IPAddress Host, out ushort Port, out IPAddress LastHost, out ushort LastPort, out string SerialNumber)
        {
            ForceConnect = false;
            Host = null;
            Port = DEFAULT_PORT;
            LastHost = null;
            LastPort = DEFAULT_PORT;
            SerialNumber = "";
            foreach (string line in Input.Split('\n'))
            {
                if (line == "") continue;
                int i = line.IndexOf('=');
                if (i < 0) throw new ArgumentException("Serialized input is not valid");
                string Name = line.Substring(0, i);
                string Value = line.Substring(i + 1);
                if (Name == "TelnetForceConnect") ForceConnect = bool.Parse(Value);
                else if (Name == "TelnetHost") Host = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetPort") Port = ushort.Parse(Value);
                else if (Name == "TelnetLastHost") LastHost = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetLastPort") LastPort = ushort.Parse(Value);
                else if (Name == "SerialNumber") SerialNumber = Value;
            }
        }
        #endregion

        #region Detection
        internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
            => new DetectionThread_Probe_BarnMini(Parent as BarnMiniTelnetObject, host, port);

        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            BarnMiniConnectionTCP Client = Probe.Client as BarnMiniConnectionTCP;
            firmwareModel = Client.ModelDetected;
            firmwareSerialNumber = Client.PCBSerialNumberDetected;
        }

        /// <summary>
        /// Lets a device drop cached sections the new connection will report afresh; runs under
        /// SectionCacheLock before the buffered dump is replayed.
        /// </summary>
        internal virtual void DetectionThread_PurgeSections_SectionCacheLocked()
        {
        }

        internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
        {
            BarnMiniConnectionTCP Client = Probe.StealClient() as BarnMiniConnectionTCP;
            lock (SectionCacheLock)
            {
                eventInvoker.Invoke(() =>
                {
                    WriteClient = Client;
                    WriteBuffer_fill = 0;
                });
                DetectionThread_PurgeSections_SectionCacheLocked();
            }
            // Outside the lock: replaying the buffered dump goes through the deserializers.
            Client.Install(ClientOnClose, ClientOnChange);
            eventInvoker.Invoke(() =>
            {
                KeepAliveTimeout = new System.Timers.Timer(KEEPALIVE_TIMEOUT);
                KeepAliveTimeout.AutoReset = true;
                KeepAliveTimeout.Elapsed += KeepAliveTimeout_Elapsed;
                KeepAliveTimeout_AckNakTracker = new AckNakWaiter(KeepAliveTimeout_AckNakCallback, KeepAliveTimeout_AckNakCallback, KeepAliveTimeout_AckNakCallback);
                KeepAliveTimeout.Enabled = true;
            });
        }

        private readonly object KeepAliveTimeout_Lock = new object();
        private AckNakWaiter KeepAliveTimeout_AckNakTracker;
        private int KeepAliveTimeout_AckNakPending = 0;
        private void KeepAliveTimeout_AckNakCallback()
        {
            lock (KeepAliveTimeout_Lock)
                KeepAliveTimeout_AckNakPending--;
        }

        /// <summary>
        /// Every KEEPALIVE_TIMEOUT the bare device section is sent; a heartbeat still unanswered
        /// when the next is due closes the link.
        /// </summary>
        private void KeepAliveTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sender != KeepAliveTimeout) return;
            lock (KeepAliveTimeout_Lock)
            {
                if (KeepAliveTimeout_AckNakPending != 0)
                {
                    try { WriteClient.RaiseClose(); }
                    catch { }
                }
            }
            lock (SectionCacheLock)
            {
                AckNakQueue_SectionCacheLocked(KeepAliveTimeout_AckNakTracker);
                lock (KeepAliveTimeout_Lock)
                    KeepAliveTimeout_AckNakPending++;
                try { WriteClient_SendRaw_SectionCacheLocked("[" + DeviceSection + "]\n"); }
                catch { }
            }
        }

        /// <summary>
        /// One connection attempt; it ends through ProbeFinished when the client reports or the
        /// connect timeout closes it.
        /// </summary>
        public class DetectionThread_Probe_BarnMini : DetectionThread_Probe
        {
            private BarnMiniTelnetObject Parent;
            private System.Timers.Timer DetectionTimeOut;
            public DetectionThread_Probe_BarnMini(BarnMiniTelnetObject Parent, IPAddress host, ushort port)
            {
                this.Parent = Parent;
                try
                {
                    Client = new BarnMiniConnectionTCP(host, port, Parent.DeviceSection, ProbeFinished, Parent.DetectionThread_DoLog);
                }
                catch (Exception Ex)
                {
                    ThreadPool.QueueUserWorkItem(a =>
                    {
                        Parent.DetectionThread_DoLog("[" + host.ToString() + "]:" + port.ToString() + " " + Ex.Message);
                        ProbeFinished(null);
                    });
                    return;
                }
                ThreadPool.QueueUserWorkItem(a =>
                {
                    try
                    {
                        Client.Start();
                        DetectionTimeOut = new System.Timers.Timer(TCPCONNECT_TIMEOUT);
                        DetectionTimeOut.AutoReset = false;
                        DetectionTimeOut.Elapsed += (s, e) => Abort();
                        DetectionTimeOut.Enabled = true;
                    }
                    catch { }
                });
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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Disposed = true;
        }
    }

    /// <summary>
    /// The client for the probe and then the live link. It sends "[id]" on connect; the probe
    /// succeeds when the reply to it follows model, pcb_serialnumber, pcb_version and
    /// firmwareversion in the device section. Until Install every line is buffered, after it
    /// lines go straight to the owner. It stands outside BarnMiniTelnetObject, whose interfaces
    /// include one nested in a WPF control, so it loads without WPF.
    /// </summary>
    public class BarnMiniConnectionTCP : TelnetObject.TelnetClient
    {
        private readonly string DeviceSection;
        private Action<BarnMiniConnectionTCP> OnCloseCallback;
        private Action<BarnMiniConnectionTCP, Command> OnChangeCallback;
        private readonly object BufferLock = new object();
        private int BackBufferAckNak = 0;
        private List<Command> BackBuffer = new List<Command>();
        private bool InDeviceSection = false;
        private bool ProbeDone = false;

        public string ModelDetected { get; private set; }
        public string PCBSerialNumberDetected { get; private set; }
        public int? PCBVersionDetected { get; private set; }
        public string FirmwareVersionDetected { get; private set; }

        public BarnMiniConnectionTCP(IPAddress Host, ushort Port, string DeviceSection, Action<TelnetObject.TelnetClient> ProbeFinished, Action<string> ProbeDoLog)
            : base(Host, Port, ProbeFinished, ProbeDoLog)
        {
            this.DeviceSection = DeviceSection;
            AcceptErrorsInFirstLine = true;
        }

        internal override void RaiseConnected()
        {
            try
            {
                lock (BufferLock)
                    BackBufferAckNak++;
                Client.Send(Encoding.ASCII.GetBytes("[id]\n"));
            }
            catch { }
            base.RaiseConnected();
        }

        protected override void Queue(Command Item)
        {
            bool Finished = false;
            Action<BarnMiniConnectionTCP, Command> Forward = null;
            lock (BufferLock)
            {
                if (BackBuffer == null)
                    Forward = OnChangeCallback;
                else if (Item.Type == Command.CommandType.Ack || Item.Type == Command.CommandType.Nak)
                {
                    if (BackBufferAckNak > 0 && --BackBufferAckNak == 0 && !ProbeDone
                        && ModelDetected != null && PCBSerialNumberDetected != null && PCBVersionDetected != null && FirmwareVersionDetected != null)
                    {
                        Successfull = true;
                        ProbeDone = true;
                        Finished = true;
                    }
                }
                else
                {
                    BackBuffer.Add(Item);
                    if (Item.Type == Command.CommandType.Section)
                        InDeviceSection = Item.Name == DeviceSection;
                    else if (!ProbeDone && InDeviceSection)
                    {
                        if (Item.Type == Command.CommandType.ValueString && Item.Name == "model")
                            ModelDetected = Item.ValueString.ToUpper();
                        else if (Item.Type == Command.CommandType.ValueString && Item.Name == "pcb_serialnumber")
                            PCBSerialNumberDetected = Item.ValueString;
                        else if (Item.Type == Command.CommandType.ValueInt && Item.Name == "pcb_version")
                            PCBVersionDetected = Item.ValueInt;
                        else if (Item.Type == Command.CommandType.ValueString && Item.Name == "firmwareversion")
                            FirmwareVersionDetected = Item.ValueString;
                    }
                }
            }
            // Outside the lock, so the finish handler may call Install.
            if (Finished)
                RaiseProbeFinished();
            try
            {
                Forward?.Invoke(this, Item);
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        internal override void RaiseClose()
        {
            base.RaiseClose();
            lock (BufferLock)
                OnCloseCallback?.Invoke(this);
        }

        /// <summary>
        /// Hands the link to its owner and replays the buffered lines in arrival order; a link
        /// already down is reported as closed instead.
        /// </summary>
        public void Install(Action<BarnMiniConnectionTCP> OnClose, Action<BarnMiniConnectionTCP, Command> OnChange)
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
                foreach (Command Buffered in BackBuffer)
                    OnChange(this, Buffered);
                BackBuffer = null;
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
            finally
            {
                Monitor.Exit(BufferLock);
            }
        }
    }
}
