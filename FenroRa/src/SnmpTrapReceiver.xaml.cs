using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using SnmpSharpNet;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using static FenroRa.SNMPObject.Oids;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for SNMPTrapReceiver.xaml
    /// </summary>
    public partial class SNMPTrapReceiver : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// keeping track of additional events
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _Status = "Disabled";
        /// <summary>
        /// The operations status of the SNMP Trap Receiver.
        /// </summary>
        /// <remarks>
        /// This property supports the TorneTra Studio. It is not intended to be used as is for other purposes.
        /// </remarks>
        public string Status {
            get { return _Status; } 
            internal set {
                // PropertyChanged fires only when the value actually changes.
                if (value == _Status) {
                    return;
                }
                _Status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public class SimpleTrap {
            /// <summary>
            /// The IP source address of the trap
            /// </summary>
            public IPAddress IPsource { get; internal set; }

            /// <summary>
            /// The device serial number as given in the trap
            /// </summary>
            public string DeviceSerialNumber { get; internal set; }

            /// <summary>
            /// The trap ID as major.minor.trapnumber
            /// </summary>
            public String TrapID { get; internal set; }

            /// <summary>
            /// The values provided by the device with the trap dependent on the trap type
            /// </summary>
            public string Values { get; internal set; }

            /// <summary>
            ///  The trap values as provided by the device
            ///  </summary>
            public List<Tuple<Oid, AsnType>> ValuePairs { get; internal set; }

            /// <summary>
            /// Builds SimpleTrap object based on supplied paramenters.
            /// </summary>
            /// <param name="IPsource">source of the trap</param>
            /// <param name="DeviceSerialNumber">serial number reported by the device</param>
            /// <param name="TrapID">trap identifier</param>
            /// <param name="Values">string with values</param>
            public SimpleTrap(IPAddress IPsource, string DeviceSerialNumber, string TrapID, string Values) {
                this.IPsource = IPsource;
                this.DeviceSerialNumber = DeviceSerialNumber;
                this.TrapID = TrapID;
                this.Values = Values;
                ValuePairs = new List<Tuple<Oid, AsnType>>();
            }
            /// <summary>
            /// Builds a simple trap object.
            /// </summary>
            /// <param name="IPsource">source of the trap</param>
            /// <param name="pdu">the Pdu of the trap itself</param>
            /// <param name="oiddecoder">an object to convert the OIDs into strings for easier display</param>
            /// <remarks>
            /// The known traps are processed in a certain way, others are just decoded to make up the trap values string. If the information has been obtained from a proprietary trap the sender has only been identified by its ip address.
            /// </remarks>
            public SimpleTrap(IPAddress IPsource, Pdu pdu, OidDecoder oiddecoder) {
                this.IPsource = IPsource;
                TrapID = pdu.TrapObjectID.ToString();
                string Values = "";
                ValuePairs = new List<Tuple<Oid, AsnType>>();
                // The next element is the serial number of the device
                if ( (pdu.VbList[0].Oid.Equals(SNMPObject.Oids.firmware.SerialNumber_old_oid)) || (pdu.VbList[0].Oid.Equals(SNMPObject.Oids.firmware.SerialNumber_fixed_oid))) {
                    DeviceSerialNumber = pdu.VbList[0].Value.ToString();
                    for (int i = 1; i < pdu.VbList.Count; i++) {
                        Values = Values + ((i == 0) ? "" : " ") + oiddecoder.OidToString(pdu.VbList[i].Oid) + "=" + pdu.VbList[i].Value.ToString();
                        ValuePairs.Add(new Tuple<Oid, AsnType>(pdu.VbList[i].Oid, pdu.VbList[i].Value));
                    }
                } else { // proprietary trap. We'll just decode without attempting to identify the device.
                        DeviceSerialNumber = "This is not an TorneTra device";
                    for (int i = 0; i < pdu.VbList.Count; i++) {
                        Values = Values + ((i == 0) ? "" : " ") + pdu.VbList[i].Oid.ToString() + "=" + pdu.VbList[i].Value.ToString();
                    }
                }
                this.Values = Values;
            }
        }

        /// <summary>
        /// OID decoder object to a) decode OIDs into their names, b) extract information from the OIDs and c) translate the OIDs into strings
        /// </summary>
        /// <remarks>
        /// Not all traps and values are automatically devoded as the supported OIDS actually differ somewhat in variables between firmware versions individualy supported.
        /// Thus only generic firmware standard OIDs are supported in addition to certain OIDs that are conclusive with the types of devices supported.
        /// 
        /// This class is implemented as an independent object understanding OIDS and their relationship based on root OID trees. Extract information where possible.
        /// </remarks>
        public class OidDecoder {
            /// <summary>
            /// Add an OID + a Name to the Decoder.
            /// </summary>
            /// <param name="oid"></param>
            /// <param name="Name"></param>
            public void Add(Oid oid, string Name) {
                TableEntry tableentry;
                tableentry.Name = Name;
                // SortedDictionary.Add throws on a duplicate OID, so each OID can be registered
                // only once.
                Names.Add(oid, tableentry);
            }
            internal struct TableEntry {
                public string Name;
            }
            private readonly SortedDictionary<Oid, TableEntry> Names = new SortedDictionary<Oid, TableEntry>();
            /// <summary>
            /// Translates an OID into a string name.
            /// </summary>
            /// <param name="oid"></param>
            /// <returns></returns>
            public string OidToString(Oid oid) {
                // Every entry is scanned and the last root match in key order wins. For nested
                // roots registered together, the one enumerated last names the OID.
                KeyValuePair<Oid, TableEntry>? lastmatch = null;
                foreach (KeyValuePair<Oid, TableEntry> item in Names) {
                    if (item.Key.IsRootOf(oid)) {
                        lastmatch = item;
                    }
                }
                // OIDs under no registered root come back in dotted form.
                if (!lastmatch.HasValue) {
                    return oid.ToString();
                }
                // If the oids match in length, then it is the value of the root oid we sent
                if (oid.Length == lastmatch.Value.Key.Length) {
                    return lastmatch.Value.Value.Name;
                }
                // If not, we are having a prolonged oid. The value is then the name of the complete oid + the extra part of the oid.
                return lastmatch.Value.Value.Name + "." + Oid.ToString(oid.ToArray(), lastmatch.Value.Key.Length);
            }
        }

        private static readonly TraceSwitch traceSNMPTraps = new TraceSwitch("TornetraSNMPTraps", "Trace the incomming traps");

        private Thread ReaderThreadv4;
        private Thread ReaderThreadv6;
        private Socket socket_ipv4;
        private Socket socket_ipv6;
        private int ActivePort;

        internal TornetraDeviceManager _Manager;
        /// <summary>
        /// RegistryKeyBase
        /// </summary>
        internal RegistryKey _RegistryKeyBase;

        /// <summary>
        /// Registry key holding the settings of the SNMP Trap Receiver
        /// </summary>
        internal RegistryKey _RegistryKeySNMPTrapReceiver;

        /// <summary>
        /// Supplies a diagnostic list of the SNMP traps received with BarnStudio.
        /// </summary>
        /// <remarks>
        /// While the diagnostic list is normally listining on all IP addresses of the computer we assume tha an SNMP Station only serves one TorneTra device which is identified based on the serial number argument of the SNMP Trap.
        /// </remarks>
        public TrapsDiagnosticList DiagnosticList { get; internal set; }

        /// <summary>
        /// Assigns the TornetraDeviceManager used with the SNMP Trap Receiver.
        /// </summary>
        /// <remarks>
        /// This property supports the TorneTra Studio. It is not intended to be used as is for other purposes.
        /// </remarks>
        public TornetraDeviceManager Manager {
            set {
                if (value == _Manager) {
                    return;
                }
                _Manager = value;
            }
        }

        /// <summary>
        /// RegistryKeyBase, which is the key that we are supposed to save our settings under
        /// </summary>
        /// <remarks>
        /// This property supports the TorneTra Studio. It is not intended to be used as is for other purposes.
        /// </remarks>
        public RegistryKey RegistryKeyBase {
            set {
                if (value == _RegistryKeyBase) {
                    return;
                }
                _RegistryKeyBase = value;
                if (_RegistryKeyBase != null) {
                    // The subkey is assigned before NumPort is set, so the resulting ValueChanged
                    // writes the port back to this same key.
                    _RegistryKeySNMPTrapReceiver = _RegistryKeyBase.CreateSubKey("SNMPTrapReceiver");
                    try {
                        // A stored value that is not a DWORD fails the int cast. The catch then
                        // leaves the port and the open state unchanged.
                        NumPort.Value = (int)_RegistryKeySNMPTrapReceiver.GetValue("Port", 162);
                        if ((int)_RegistryKeySNMPTrapReceiver.GetValue("Enabled", 0) != 0) { // data type on second .GetValue() determines expected variable type from registry. Otherwise RegistryKey.GetValue() will throw an exception for being the wrong data type.
                            // Opens the sockets immediately, so assigning this property can start
                            // listening.
                            ButtonOpen_Click(ButtonOpen, new RoutedEventArgs());
                        }
                    }
                    catch { }
                }
                else {
                    _RegistryKeySNMPTrapReceiver = null;
                }
            }
        }

        private readonly OidDecoder decoder = new OidDecoder();

        /// <summary>
        /// Construct a new SNMPTrapReceiver object
        /// </summary>
        public SNMPTrapReceiver() {
            // The decoder is filled once here, before any socket can deliver a trap to it.
            SNMPObjectBTF1x.PopulateOidNames(decoder);
            DiagnosticList = new TrapsDiagnosticList();
            InitializeComponent();
        }

        /// <summary>
        /// Finalize method for the finalize pattern
        /// </summary>
        ~SNMPTrapReceiver() {
            Dispose(false);
        }

        /// <summary>
        /// Open a socket for Ipv4
        /// </summary>
        /// <param name="Port">Port to open or zero if generated</param>
        private void OpenSocket_ipv4(int Port) {
            if (socket_ipv4 != null) {
                throw new Exception("Socket already running");
            }
            try {
                socket_ipv4 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                EndPoint ep = new IPEndPoint(IPAddress.Any, Port);
                socket_ipv4.Bind(ep);
                // A receive timeout of zero makes ReceiveFrom block indefinitely. The reader
                // thread leaves only when the socket is closed.
                socket_ipv4.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 0);
                // Only the IPv4 open records ActivePort. It holds the requested value, so a zero
                // request stays zero.
                ActivePort = Port;
                // New threads are foreground by default, so an open socket keeps the process alive
                // until CloseSockets runs.
                ReaderThreadv4 = new Thread(ThreadHelper_ipv4);
                ReaderThreadv4.Name = "SNMPv4 trap reader thread";
                ReaderThreadv4.Start();
            }
            catch (Exception exc) {
                // Clearing the field lets the guard above accept a later open attempt.
                socket_ipv4 = null;
                throw exc;
            }
        }
        /// <summary>
        /// Open a socket for Ipv6
        /// </summary>
        /// <param name="Port">Port to open or zero if generated</param>
        private void OpenSocket_ipv6(int Port) {
            if (socket_ipv6 != null) {
                throw new Exception("Socket already running");
            }
            try {
                socket_ipv6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                EndPoint ep = new IPEndPoint(IPAddress.IPv6Any, Port);
                socket_ipv6.Bind(ep);
                socket_ipv6.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 0);
                ReaderThreadv6 = new Thread(ThreadHelper_ipv6);
                ReaderThreadv6.Name = "SNMPv6 trap reader thread";
                ReaderThreadv6.Start();
            }
            catch (Exception exc) {
                socket_ipv6 = null;
                throw exc;
            }
        }

        /// <summary>
        /// Close all sockets
        /// </summary>
        private void CloseSockets() {
            // Closing makes the blocked ReceiveFrom throw ObjectDisposedException, which ends the
            // reader loop. The fields are cleared by the readers, not here.
            try {
                if (socket_ipv4 != null) {
                    socket_ipv4.Close();
                }
            }
            catch { }
            try {
                if (socket_ipv6 != null) {
                    socket_ipv6.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// convert the received data into the Diagnostic Queue
        /// </summary>
        /// <param name="inep">the endpoint this connection is from</param>
        /// <param name="indata">the data received</param>
        /// <param name="inlen">the amount of bytes of data received</param>
        private void ThreadHelper_Common(EndPoint inep, byte[] indata, int inlen) {
            // Version 1 traps are decoded but never dispatched or listed.
            if (SnmpPacket.GetProtocolVersion(indata, inlen) == (int)SnmpVersion.Ver1) {
                SnmpV1TrapPacket TrapPacket = new SnmpV1TrapPacket();
                TrapPacket.decode(indata, inlen);
                if (traceSNMPTraps.TraceVerbose) {
                    foreach (SnmpSharpNet.Vb vb in TrapPacket.Pdu.VbList) {
                    }
                }
                return;
            }
            SnmpV2Packet TrapPacket2 = new SnmpV2Packet();
            TrapPacket2.decode(indata, inlen);
            // Only SNMPv2 trap PDUs are processed. Every other PDU type received on the port is
            // dropped.
            if (TrapPacket2.Pdu.Type != (byte)PduType.V2Trap) {
                return;
            }

            // We pre-aggregate the trap diagnostics so in case of a potential exception from the Dispatcher the trap diagnostic is still available.
            SimpleTrap TrapDiag = new SimpleTrap(((IPEndPoint)inep).Address, TrapPacket2.Pdu, decoder);
            SNMPObject Device = null;
            // Invoke is synchronous, so Device is assigned on the UI thread before it is read
            // below. DiagnosticList and the device's list are collections that may be bound to the
            // UI, so they are only changed from here. If _Manager is null, the exception escapes
            // after the trap is already enqueued and is logged by the reader loop.
            this.Dispatcher.Invoke(() => {
                DiagnosticList.Enqueue(TrapDiag);
                var DeviceContainer =  _Manager.GetTornetraDeviceBySerialNumber(TrapDiag.DeviceSerialNumber);
                Device = DeviceContainer?.TornetraDevice as SNMPObject;
                if (Device != null) {
                    Device.TrapsDiagnosticList.Enqueue(TrapDiag);
                }
            });
            if (Device != null) {
                // ValuePairs stays empty for traps without a recognised serial number, so only
                // recognised traps update a device. Each pair is applied on the reader thread, and
                // a failing pair is skipped so that the rest are still applied.
                foreach (var item in TrapDiag.ValuePairs) {
                    try {
                        Device.SNMPValuesFromDevice(item.Item1, item.Item2);
                    }
                    catch (Exception) {

                    }
                }
            }
            if (traceSNMPTraps.TraceVerbose) {
                foreach (SnmpSharpNet.Vb vb in TrapPacket2.Pdu.VbList) {
                }
            }
        }

        /// <summary>
        /// The helper to process data received on ipv4
        /// </summary>
        private void ThreadHelper_ipv4() {
            // 0x10000 bytes (65536) is at least the largest possible UDP payload, so no datagram
            // is truncated.
            const int MAX_UDP_SIZE = 0x10000;
            byte[] indata = new byte[MAX_UDP_SIZE];
            int inlen = 0;
            EndPoint inep = new IPEndPoint(IPAddress.Any, 0);
            while (true) {
                try {
                    inlen = socket_ipv4.ReceiveFrom(indata, ref inep); // blocks
                    ThreadHelper_Common(inep, indata, inlen);
                }
                catch (ObjectDisposedException) {
                    break;
                }
                catch (Exception exc) {
                    Console.WriteLine("Exception " + exc.Message);
                }
            }
            try {
                // Resetting the fields and controls on the UI thread re-enables the open controls
                // and lets OpenSocket_ipv4 pass its guard again.
                this.Dispatcher.Invoke(
                    () => {
                        ActivePort = -1;
                        socket_ipv4 = null;
                        ButtonClose.IsEnabled = false;
                        NumPort.IsEnabled = true;
                        ButtonResetPort.IsEnabled = true;
                        ButtonOpen.IsEnabled = true;
                        TextStatus.Text = "Not listening\r\n";
                        Status = "Disabled";
                    }
                );
            }
            catch { }
        }

        /// <summary>
        /// The helper to process data received on ipv6
        /// </summary>
        private void ThreadHelper_ipv6() {
            const int MAX_UDP_SIZE = 0x10000;
            byte[] indata = new byte[MAX_UDP_SIZE];
            int inlen = 0;
            EndPoint inep = new IPEndPoint(IPAddress.IPv6Any, 0);
            while (true) {
                try {
                    inlen = socket_ipv6.ReceiveFrom(indata, ref inep); // blocks
                    ThreadHelper_Common(inep, indata, inlen);
                }
                catch (ObjectDisposedException) {
                    break;
                }
                catch (Exception exc) {
                    Console.WriteLine("Exception " + exc.Message);
                }
            }
            try {
                this.Dispatcher.Invoke(
                    () => {
                        // Clearing the field allows a later IPv6 open to pass its guard.
                        socket_ipv6 = null;
                    }
                );
            }
            catch { }
        }

        /// <summary>
        /// The capture queue for diagnostics
        /// </summary>
        public class TrapsDiagnosticList {
            /// <summary>
            /// The queue for processing
            /// </summary>
            public ReadOnlyObservableCollection<SimpleTrap> Queue { get; internal set; }
            /// <summary>
            /// The length of the queries queue in (synthetic) steps.
            /// </summary>
            public int QueueLength { get; internal set; }
            /// <summary>
            /// The real queue for processing
            /// </summary>
            private readonly ObservableCollection<SimpleTrap> RealQueue = new ObservableCollection<SimpleTrap>();
            /// <summary>
            /// Construct a capture queue
            /// </summary>
            /// <param name="QueueLength">the length of the capture queue before the oldest entries are discarded.</param>
            public TrapsDiagnosticList(int QueueLength) {
                Queue = new ReadOnlyObservableCollection<SimpleTrap>(RealQueue);
                this.QueueLength = QueueLength;
            }
            /// <summary>
            /// Construct a capture queue 
            /// </summary>
            public TrapsDiagnosticList() : this(100) {
            }

            public void Enqueue( SimpleTrap trap ) {
                // Trimming happens only once the count reaches QueueLength. Callers see the list
                // through the read-only Queue, so Enqueue is the only way in.
                if (RealQueue.Count >= QueueLength) {
                    RealQueue.RemoveAt(0); // remove the oldest entry
                    RealQueue.RemoveAt(0); // remove the pending entry
                }
                RealQueue.Add(trap);
            }
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Real dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            try {
                if (_RegistryKeyBase != null) {
                    _RegistryKeyBase.Dispose();
                    // Assigning through the property also clears _RegistryKeySNMPTrapReceiver, so
                    // the button and port handlers stop writing settings afterwards.
                    RegistryKeyBase = null;
                }
                // Runs from both Dispose and the finalizer. Any failure is discarded, breaking
                // into an attached debugger first.
                CloseSockets();
            }
            catch {
                if (Debugger.IsAttached) {
                    Debugger.Break();
                }
                // discard exception
            }
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e) {
            try {
                bool ipv6ok = true;
                // An IPv4 failure skips to the outer catch with nothing opened. An IPv6 failure is
                // ignored.
                OpenSocket_ipv4(NumPort.Value);
                try {
                    OpenSocket_ipv6(NumPort.Value);
                    // The flag stays true only when IPv6 could not be opened, which selects the
                    // IPv4-only status text below.
                    ipv6ok = false; // things are great: Obviously this means we can listen on both ip versions.
                } catch {
                    // Luckily it doesn't matter.
                }
                ButtonClose.IsEnabled = true;
                ButtonOpen.IsEnabled = false;
                NumPort.IsEnabled = false;
                ButtonResetPort.IsEnabled = false;
                if (ipv6ok) {
                    TextStatus.Text = "Listening on IPv4 port " + ActivePort.ToString() + "\r\n";
                } else {
                    TextStatus.Text = "Listening on IPv4 and IPv6 port " + ActivePort.ToString() + "\r\n";
                }
                Status = "Enabled";
                // Enabled is stored only after a successful open, so the receiver reopens
                // automatically when RegistryKeyBase is next assigned.
                if (_RegistryKeySNMPTrapReceiver != null) {
                    _RegistryKeySNMPTrapReceiver.SetValue("Enabled", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception exc) {
                Status = "Disabled";
                TextStatus.Text = "Not listening:\r\n" + exc.Message;
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e) {
            if (_RegistryKeySNMPTrapReceiver != null) {
                // The setting is cleared before closing. The controls are reset later by the IPv4
                // reader thread when it exits.
                _RegistryKeySNMPTrapReceiver.SetValue("Enabled", 0, RegistryValueKind.DWord);
            }
            CloseSockets();
        }

        private void ButtonResetPort_Click(object sender, RoutedEventArgs e) {
            // 162 is the standard SNMP trap port.
            NumPort.Value = 162;
        }

        private void NumPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            try {
                if (_RegistryKeySNMPTrapReceiver != null) {
                    // Every change is persisted at once, including the value loaded from the
                    // registry. Write failures are ignored.
                    _RegistryKeySNMPTrapReceiver.SetValue("Port", NumPort.Value, RegistryValueKind.DWord);
                }
            }
            catch { }
        }
    }
}
