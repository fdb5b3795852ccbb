/*
 * Mirrors a BarnMini-05's settings and live state as bindable properties and turns edits back into
 * queued writes. Setters and *_Request methods call RequestChange, and the setters do so only when
 * the value differs from what is shown. Backing fields change only when ValueDeserializer_BarnMini
 * routes a device report by section to the UART, GPIO, server, statistics or client handlers.
 * Those handlers raise property changes through Set, or update observable maps through SetEntry.
 * Client objects are created by the first report of their section and removed when their host is
 * cleared, and their cached sections are purged on reconnect.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The BarnMini-05 GPIO/tally interface over its telnet link: UART bridge, GPIOs, UMD and TSL
    /// servers, UMD, UMD v5.0, ping and TSL clients, and a statistics dump. Every setter and
    /// *_Request queues a write; what the properties show comes back from the device.
    /// The section and key names are inferred (see BarnMiniTelnetObject): "[BarnMini-05]"
    /// identity; "[uart]" baudrate, parity, stopbits, rs, client.host, client.port,
    /// client.status, server.port, server.client.N; "[gpio]" gpi.N, gpo.N, led; "[umdserver]"
    /// gpo.display.N, gpo.tally.N, tcp.port, udp.port, tcp.client.N, udp.client.N; "[tslserver]"
    /// gpo.tally.N, input.N and the same port and client keys; "[umdclient.N]",
    /// "[umdv50client.N]", "[pingclient.N]", "[tslclient.N]" one section per client, with the
    /// client's members in lower case (tally.N, output.N, input.N for its maps); "[stats]" any
    /// name=value, asked for with refresh=1. Enumerations travel as their int values.
    /// </summary>
    public class BarnMini05 : BarnMiniTelnetObject
    {
        protected override string DeviceSection => "BarnMini-05";

        public BarnMini05(Dispatcher eventInvoker, bool ForceConnect, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string SerialNumber)
            : base(eventInvoker, ForceConnect, ConnectToHost, TelnetPort, LastHost, LastPort, SerialNumber)
        {
            // Called last, once the base constructor has stored the host, port and serial number
            // it passes on.
            DetectionThread_Request_Restart();
        }

        /// <summary>
        /// A unit found by discovery: it is probed on the addresses discovery reports.
        /// </summary>
        public static BarnMini05 NewWithDefaults(TornetraDeviceManager Manager)
        {
            // Not forced to connect, with no host, no last host, the default port for both and an
            // empty serial number.
            return new BarnMini05(Manager.Dispatcher, false, null, DEFAULT_PORT, null, DEFAULT_PORT, "");
        }

        public static BarnMini05 Deserialize(TornetraDeviceManager Manager, string Input)
        {
            // The connection settings saved for a unit are read back from Input and passed to the
            // constructor unchanged.
            DeserializeTelnet(Input, out bool ForceConnect, out IPAddress Host, out ushort Port, out IPAddress LastHost, out ushort LastPort, out string SerialNumber);
            return new BarnMini05(Manager.Dispatcher, ForceConnect, Host, Port, LastHost, LastPort, SerialNumber);
        }

        #region enums
        public enum eParity { Even = 0, Odd = 1, None = 2 }
        /// <summary>
        /// Stop bits start at 1, so the default value 0 of this enum is not one of its members.
        /// </summary>
        public enum eStopBits { One = 1, Two = 2 }
        public enum eRS { RS422 = 0, RS485 = 1, RS485_NOECHO = 2, DMX512 = 3 }
        public enum eGPIO_State { open = 0, closed = 1 }
        #endregion

        #region UART
        private int _UARTBaudRate;
        private eParity _UARTParity;
        /// <summary>
        /// Starts at One rather than the default 0, which is no valid stop-bit setting, until the
        /// device reports its own.
        /// </summary>
        private eStopBits _UARTStopBits = eStopBits.One;
        private eRS _UARTRS;
        /// <summary>
        /// IPAddress.Any stands in until the device reports a client host.
        /// </summary>
        private IPAddress _UARTClientHost = IPAddress.Any;
        private ushort _UARTClientPort;
        private int _UARTServerPort;
        /// <summary>
        /// Each setter only queues a write and leaves its field alone: setting 9600 while 115200 is
        /// shown queues baudrate=9600, and the getter keeps returning 115200 until the device
        /// reports the new rate back.
        /// </summary>
        public int UARTBaudRate { get => _UARTBaudRate; set { if (value != _UARTBaudRate) RequestChange("uart", "baudrate", value); } }
        public eParity UARTParity { get => _UARTParity; set { if (value != _UARTParity) RequestChange("uart", "parity", (int)value); } }
        public eStopBits UARTStopBits { get => _UARTStopBits; set { if (value != _UARTStopBits) RequestChange("uart", "stopbits", (int)value); } }
        public eRS UARTRS { get => _UARTRS; set { if (value != _UARTRS) RequestChange("uart", "rs", (int)value); } }
        /// <summary>
        /// IPAddress is a class, so values are compared with Equals rather than by reference; the
        /// address goes out as its text form.
        /// </summary>
        public IPAddress UARTClientHost { get => _UARTClientHost; set { if (!value.Equals(_UARTClientHost)) RequestChange("uart", "client.host", value.ToString()); } }
        public ushort UARTClientPort { get => _UARTClientPort; set { if (value != _UARTClientPort) RequestChange("uart", "client.port", value); } }
        public string UARTClientStatus { get; private set; } = "";
        public int UARTServerPort => _UARTServerPort;
        /// <summary>
        /// A plain Dictionary raises no change events of its own, so the deserializer notifies
        /// "UARTServerClients" whenever PeerFromDevice reports a change.
        /// </summary>
        public Dictionary<int, IPEndPoint> UARTServerClients { get; } = new Dictionary<int, IPEndPoint>();

        private void ValueDeserializer_UART(string Name, object Value)
        {
            // Tested before the null check so that a cleared peer value still reaches
            // PeerFromDevice.
            if (Name.StartsWith("server.client."))
            {
                if (PeerFromDevice(UARTServerClients, Name, Value)) NotifyPropertyChanged("UARTServerClients");
                return;
            }
            // Every other UART key keeps its last shown value when the device clears it.
            if (Value == null) return;
            switch (Name)
            {
                case "baudrate": Set(ref _UARTBaudRate, (int)Value, "UARTBaudRate"); break;
                case "parity": Set(ref _UARTParity, (eParity)(int)Value, "UARTParity"); break;
                case "stopbits": Set(ref _UARTStopBits, (eStopBits)(int)Value, "UARTStopBits"); break;
                case "rs": Set(ref _UARTRS, (eRS)(int)Value, "UARTRS"); break;
                case "client.host": Set(ref _UARTClientHost, HostFromDevice(Value), "UARTClientHost"); break;
                case "client.port": Set(ref _UARTClientPort, (ushort)(int)Value, "UARTClientPort"); break;
                // An auto-property cannot be passed by ref to Set, so the comparison and the
                // notification are done by hand here.
                case "client.status": if (UARTClientStatus != (string)Value) { UARTClientStatus = (string)Value; NotifyPropertyChanged("UARTClientStatus"); } break;
                case "server.port": Set(ref _UARTServerPort, (int)Value, "UARTServerPort"); break;
            }
        }
        #endregion

        #region GPIO
        public ObservableDictionary<uint, eGPIO_State> GPI_State { get; } = new ObservableDictionary<uint, eGPIO_State>();
        public ObservableDictionary<uint, eGPIO_State> GPO_State { get; } = new ObservableDictionary<uint, eGPIO_State>();
        private string _GPIOLED = "";
        /// <summary>
        /// What the front LED follows: "GPO", "!GPO", "GPI" or "!GPI".
        /// </summary>
        public string GPIOLED { get => _GPIOLED; set { if (value != _GPIOLED) RequestChange("gpio", "led", value); } }
        public void GPO_Request_State(uint GPO, eGPIO_State State)
        {
            // For example GPO 2 set to closed queues gpo.2=1 in the gpio section.
            RequestChange("gpio", "gpo." + GPO.ToString(), (int)State);
        }

        private void ValueDeserializer_GPIO(string Name, object Value)
        {
            // IndexOf turns the key name into the map key; SetEntry removes the entry when the
            // value is cleared.
            if (Name.StartsWith("gpi."))
                SetEntry(GPI_State, IndexOf(Name), Value, v => (eGPIO_State)v);
            else if (Name.StartsWith("gpo."))
                SetEntry(GPO_State, IndexOf(Name), Value, v => (eGPIO_State)v);
            else if (Name == "led" && Value is string)
                Set(ref _GPIOLED, (string)Value, "GPIOLED");
        }
        #endregion

        #region UMD server
        /// <summary>
        /// GPO → display: -1 disabled, 0 to 126.
        /// </summary>
        public ObservableDictionary<uint, int> GPO_UMD_Server_Display { get; } = new ObservableDictionary<uint, int>();
        /// <summary>
        /// GPO → tally 1 to 4.
        /// </summary>
        public ObservableDictionary<uint, int> GPO_UMD_Server_Tally { get; } = new ObservableDictionary<uint, int>();
        public Dictionary<int, IPEndPoint> UMD_Server_TCP_Clients { get; } = new Dictionary<int, IPEndPoint>();
        public Dictionary<int, IPEndPoint> UMD_Server_UDP_Clients { get; } = new Dictionary<int, IPEndPoint>();
        private int _UMD_Server_TCP_port, _UMD_Server_UDP_port;
        public int UMD_Server_TCP_port => _UMD_Server_TCP_port;
        public int UMD_Server_UDP_port => _UMD_Server_UDP_port;
        public void GPO_UMD_Server_Request_Display(uint GPO, int Display)
        {
            // The display number goes out as given; the -1 to 126 range is not checked here.
            RequestChange("umdserver", "gpo.display." + GPO.ToString(), Display);
        }
        public void GPO_UMD_Server_Request_Tally(uint GPO, int Tally)
        {
            RequestChange("umdserver", "gpo.tally." + GPO.ToString(), Tally);
        }
        #endregion

        #region TSL server
        /// <summary>
        /// GPO → TSL tally: -1 disabled, 1 to 8.
        /// </summary>
        public ObservableDictionary<uint, int> GPO_TSL_Server_Tally { get; } = new ObservableDictionary<uint, int>();
        /// <summary>
        /// TSL tally 0 to 7 → input: -1 disabled, 0 to 3 for GPI.1 to GPI.4.
        /// </summary>
        public ObservableDictionary<uint, int> TSL_Tally_Inputs { get; } = new ObservableDictionary<uint, int>();
        public Dictionary<int, IPEndPoint> Tally_Server_TCP_Clients { get; } = new Dictionary<int, IPEndPoint>();
        public Dictionary<int, IPEndPoint> Tally_Server_UDP_Clients { get; } = new Dictionary<int, IPEndPoint>();
        private int _Tally_Server_TCP_port, _Tally_Server_UDP_port;
        public int Tally_Server_TCP_port => _Tally_Server_TCP_port;
        public int Tally_Server_UDP_port => _Tally_Server_UDP_port;
        public void GPO_TSL_Server_Request_Tally(uint GPO, int Tally)
        {
            RequestChange("tslserver", "gpo.tally." + GPO.ToString(), Tally);
        }
        public void TSL_Tally_Request_Input(uint Tally, int Input)
        {
            // The key carries the tally number, so tally 3 routed to GPI.2 queues input.3=1.
            RequestChange("tslserver", "input." + Tally.ToString(), Input);
        }
        #endregion

        /// <summary>
        /// The UMD and TSL servers share their layout: a GPO map, ports and the connected peers.
        /// </summary>
        private void ValueDeserializer_Server(string Prefix, string Name, object Value, ObservableDictionary<uint, int> GPOTally, Dictionary<int, IPEndPoint> TCP, Dictionary<int, IPEndPoint> UDP, ref int TCPPort, ref int UDPPort)
        {
            // The UMD tally map stores the device's int as it is, without conversion.
            if (Name.StartsWith("gpo.tally."))
                SetEntry(GPOTally, IndexOf(Name), Value, v => v);
            else if (Name.StartsWith("tcp.client."))
            {
                // Prefix builds the property name, so "UMD_Server" raises
                // "UMD_Server_TCP_Clients", which matches the dictionary property; the two
                // prefixes must stay in step with those names.
                if (PeerFromDevice(TCP, Name, Value)) NotifyPropertyChanged(Prefix + "_TCP_Clients");
            }
            else if (Name.StartsWith("udp.client."))
            {
                if (PeerFromDevice(UDP, Name, Value)) NotifyPropertyChanged(Prefix + "_UDP_Clients");
            }
            else if (Name == "tcp.port" && Value is int)
                Set(ref TCPPort, (int)Value, Prefix + "_TCP_port");
            else if (Name == "udp.port" && Value is int)
                Set(ref UDPPort, (int)Value, Prefix + "_UDP_port");
        }

        #region statistics
        /// <summary>
        /// Stays index-aligned with DebugMessages: each name sits at the same position as its
        /// "name: value" line.
        /// </summary>
        private readonly List<string> DebugNames = new List<string>();
        /// <summary>
        /// "name: value" per statistic the device reported, in the order first seen.
        /// </summary>
        public ObservableCollection<string> DebugMessages { get; } = new ObservableCollection<string>();
        public void RefreshDebugStats()
        {
            // Asks the device to send its statistics; the echoed refresh key is skipped when it
            // comes back.
            RequestChange("stats", "refresh", 1);
        }
        private void ValueDeserializer_Stats(string Name, object Value)
        {
            if (Name == "refresh") return;
            int i = DebugNames.IndexOf(Name);
            // A cleared statistic is removed from both lists at the same index, which keeps them
            // aligned: with names a, b and c, clearing b removes index 1 from each.
            if (Value == null)
            {
                if (i < 0) return;
                DebugNames.RemoveAt(i);
                DebugMessages.RemoveAt(i);
            }
            else if (i < 0)
            {
                DebugNames.Add(Name);
                // A new statistic goes to the end, so the display keeps the order in which names
                // were first seen.
                DebugMessages.Add(Name + ": " + Value.ToString());
            }
            else
                DebugMessages[i] = Name + ": " + Value.ToString();
        }
        #endregion

        #region clients
        /// <summary>
        /// Each map is keyed by the number in the client's section name.
        /// </summary>
        public ObservableDictionary<uint, UMDClient> UMDClients { get; } = new ObservableDictionary<uint, UMDClient>();
        public ObservableDictionary<uint, UMDv50Client> UMDv50Clients { get; } = new ObservableDictionary<uint, UMDv50Client>();
        public ObservableDictionary<uint, PingClient> PingClients { get; } = new ObservableDictionary<uint, PingClient>();
        public ObservableDictionary<uint, TallyClient> TSLClients { get; } = new ObservableDictionary<uint, TallyClient>();

        /// <summary>
        /// A client appears with the first value of its section and goes when the device clears
        /// its host.
        /// </summary>
        private void ValueDeserializer_Client<T>(ObservableDictionary<uint, T> Clients, string Section, string Name, object Value, Func<uint, T> Create, string PropertyName = null) where T : Client
        {
            // The client number comes from the section name, for example umdclient.3 gives 3.
            uint Id = IndexOf(Section);
            if (!Clients.TryGetValue(Id, out T C))
            {
                // A cleared value for an unknown client is dropped, so a removal report never
                // creates a client.
                if (Value == null) return;
                Clients.Add(Id, C = Create(Id));
                // Only the UMD v5.0 clients pass a property name, so only their map also raises a
                // change on this object.
                if (PropertyName != null) NotifyPropertyChanged(PropertyName);
            }
            // A cleared host removes the client, and the cleared value is not passed on to it.
            if (Name == "host" && Value == null)
            {
                Clients.Remove(Id);
                if (PropertyName != null) NotifyPropertyChanged(PropertyName);
            }
            else
                C.FromDevice(Name, Value);
        }

        /// <summary>
        /// What every client has: its number, the host it reaches and the device's status text.
        /// Its values live in the device section "&lt;kind&gt;.&lt;Id&gt;".
        /// </summary>
        public abstract class Client : INotifyPropertyChanged
        {
            /// <summary>
            /// Writes from a client go through its parent's queue.
            /// </summary>
            internal readonly BarnMini05 Parent;
            internal readonly string Section;
            public uint Id { get; private set; }
            protected Client(BarnMini05 Parent, string Kind, uint Id)
            {
                this.Parent = Parent;
                this.Id = Id;
                // For example Kind "pingclient" and Id 2 give the section "pingclient.2", which
                // keys every write this client makes.
                Section = Kind + "." + Id.ToString();
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            protected void Set<V>(ref V Field, V Value, string PropertyName)
            {
                // object.Equals compares boxed enums, strings and IPAddress values by value, so an
                // unchanged report raises no notification.
                if (Equals(Field, Value)) return;
                Field = Value;
                NotifyPropertyChanged(PropertyName);
            }
            protected void Request(string Name, int Value) => Parent.RequestChange(Section, Name, Value);
            protected void Request(string Name, string Value) => Parent.RequestChange(Section, Name, Value);

            private IPAddress _Host = IPAddress.Any;
            private string _Status = "";
            /// <summary>
            /// Only queues a write; Host changes when the device reports the new host.
            /// </summary>
            public IPAddress Host { get => _Host; set { if (!value.Equals(_Host)) Request("host", value.ToString()); } }
            public string Status => _Status;

            /// <summary>
            /// Runs on the dispatcher; a cleared value keeps the last one shown.
            /// </summary>
            internal virtual void FromDevice(string Name, object Value)
            {
                // Values that are not strings, including cleared ones, leave Host and Status as
                // last shown.
                if (Name == "host" && Value is string) Set(ref _Host, HostFromDevice(Value), "Host");
                else if (Name == "status" && Value is string) Set(ref _Status, (string)Value, "Status");
            }
        }

        /// <summary>
        /// A TSL UMD v3.1 display the BarnMini drives: tally outputs 0 to 3 follow GPIs, and the
        /// XData strings give each of the 16 GPI combinations a colour ("c0,...,c15", each 0 to
        /// 3, see eTallyColor).
        /// </summary>
        public class UMDClient : Client
        {
            public enum eTransport { tcp = 0, udp = 1 }
            public enum eBrightness { MIN = 0, V1Q = 1, V2Q = 2, MAX = 3 }
            public enum eTallyColor { Off = 0, Red = 1, Green = 2, Amber = 3 }

            public UMDClient(BarnMini05 Parent, uint Id) : base(Parent, "umdclient", Id) { }

            private ushort _Port, _Display;
            private eTransport _Transport;
            private eBrightness _Brightness;
            private bool _XData;
            /// <summary>
            /// All sixteen combinations off, until the device reports its colours.
            /// </summary>
            internal static readonly string NoColors = string.Join(",", Enumerable.Repeat("0", 16));
            /// <summary>
            /// One string per entry of XdataNames; the three arrays share an index, so _Xdata[i] is
            /// sent as XdataNames[i] and notified as XdataProperties[i].
            /// </summary>
            private readonly string[] _Xdata = Enumerable.Repeat(NoColors, 6).ToArray();
            private static readonly string[] XdataNames = new string[] { "xdata.left.lefttally", "xdata.left.text", "xdata.left.righttally", "xdata.right.lefttally", "xdata.right.text", "xdata.right.righttally" };
            private static readonly string[] XdataProperties = new string[] { "XdataLeftDisplayLeftTally", "XdataLeftDisplayText", "XdataLeftDisplayRightTally", "XdataRightDisplayLeftTally", "XdataRightDisplayText", "XdataRightDisplayRightTally" };

            public ushort Port { get => _Port; set { if (value != _Port) Request("port", value); } }
            public eTransport Transport { get => _Transport; set { if (value != _Transport) Request("transport", (int)value); } }
            public ushort Display { get => _Display; set { if (value != _Display) Request("display", value); } }
            public eBrightness Brightness { get => _Brightness; set { if (value != _Brightness) Request("brightness", (int)value); } }
            /// <summary>
            /// The flag travels as 1 or 0.
            /// </summary>
            public bool XData { get => _XData; set { if (value != _XData) Request("xdata", value ? 1 : 0); } }
            public ObservableDictionary<uint, TallyClient.eTallyOutput> TallyOutput { get; } = new ObservableDictionary<uint, TallyClient.eTallyOutput>();
            public void TallyOutput_Request_Value(uint Output, TallyClient.eTallyOutput Value)
            {
                Request("tally." + Output.ToString(), (int)Value);
            }

            public string XdataLeftDisplayLeftTally { get => _Xdata[0]; set => XdataRequest(0, value); }
            public string XdataLeftDisplayText { get => _Xdata[1]; set => XdataRequest(1, value); }
            public string XdataLeftDisplayRightTally { get => _Xdata[2]; set => XdataRequest(2, value); }
            public string XdataRightDisplayLeftTally { get => _Xdata[3]; set => XdataRequest(3, value); }
            public string XdataRightDisplayText { get => _Xdata[4]; set => XdataRequest(4, value); }
            public string XdataRightDisplayRightTally { get => _Xdata[5]; set => XdataRequest(5, value); }
            private void XdataRequest(int i, string Value)
            {
                // The colour check runs first, so a rejected text throws before anything is
                // queued.
                CheckColors(Value);
                if (Value != _Xdata[i]) Request(XdataNames[i], Value);
            }

            /// <summary>
            /// Throws unless Value is up to 16 comma-separated colours 0 to 3, as the colour
            /// selector writes them; the views mark a rejected text red.
            /// </summary>
            internal static void CheckColors(string Value)
            {
                // "0,1,3" splits into three valid colours and passes; an empty string yields one
                // empty part, which fails to parse and throws, as does "1,,2".
                string[] Colors = Value.Split(',');
                // Fewer than sixteen colours are accepted; seventeen parts throw.
                if (Colors.Length > 16 || Colors.Any(c => !int.TryParse(c, out int v) || v < 0 || v > 3))
                    throw new ArgumentException("Expected up to 16 colours 0 to 3, separated by commas");
            }

            internal override void FromDevice(string Name, object Value)
            {
                int i = Array.IndexOf(XdataNames, Name);
                // Tally keys and XData strings are matched first; any other non-int value, cleared
                // ones included, goes to the base for host and status.
                if (Name.StartsWith("tally."))
                    SetEntry(TallyOutput, IndexOf(Name), Value, v => (TallyClient.eTallyOutput)v);
                else if (i >= 0 && Value is string)
                    Set(ref _Xdata[i], (string)Value, XdataProperties[i]);
                else if (!(Value is int))
                    base.FromDevice(Name, Value);
                else if (Name == "port") Set(ref _Port, (ushort)(int)Value, "Port");
                else if (Name == "transport") Set(ref _Transport, (eTransport)(int)Value, "Transport");
                else if (Name == "display") Set(ref _Display, (ushort)(int)Value, "Display");
                else if (Name == "brightness") Set(ref _Brightness, (eBrightness)(int)Value, "Brightness");
                else if (Name == "xdata") Set(ref _XData, (int)Value != 0, "XData");
            }
        }

        /// <summary>
        /// A TSL UMD v5.0 display: screen and index address it, LH, TXT and RH give the colour
        /// per GPI combination in the same form as the v3.1 XData.
        /// </summary>
        public class UMDv50Client : Client
        {
            public UMDv50Client(BarnMini05 Parent, uint Id) : base(Parent, "umdv50client", Id) { }

            private ushort _Port, _Screen, _Index;
            private UMDClient.eTransport _Transport;
            private UMDClient.eBrightness _Brightness;
            /// <summary>
            /// The three colour strings start with all combinations off until the device reports
            /// them.
            /// </summary>
            private string _LH = UMDClient.NoColors, _TXT = UMDClient.NoColors, _RH = UMDClient.NoColors;
            public ushort Port { get => _Port; set { if (value != _Port) Request("port", value); } }
            public UMDClient.eTransport Transport { get => _Transport; set { if (value != _Transport) Request("transport", (int)value); } }
            public ushort Screen { get => _Screen; set { if (value != _Screen) Request("screen", value); } }
            public ushort Index { get => _Index; set { if (value != _Index) Request("index", value); } }
            public UMDClient.eBrightness Brightness { get => _Brightness; set { if (value != _Brightness) Request("brightness", (int)value); } }
            /// <summary>
            /// The colours are checked before the comparison, so invalid text throws and queues
            /// nothing.
            /// </summary>
            public string LH { get => _LH; set { UMDClient.CheckColors(value); if (value != _LH) Request("lh", value); } }
            public string TXT { get => _TXT; set { UMDClient.CheckColors(value); if (value != _TXT) Request("txt", value); } }
            public string RH { get => _RH; set { UMDClient.CheckColors(value); if (value != _RH) Request("rh", value); } }

            internal override void FromDevice(string Name, object Value)
            {
                // Numeric settings are taken only as ints; strings for lh, txt and rh are tested
                // next, and anything left goes to the base.
                if (Value is int)
                {
                    int v = (int)Value;
                    if (Name == "port") Set(ref _Port, (ushort)v, "Port");
                    else if (Name == "transport") Set(ref _Transport, (UMDClient.eTransport)v, "Transport");
                    else if (Name == "screen") Set(ref _Screen, (ushort)v, "Screen");
                    else if (Name == "index") Set(ref _Index, (ushort)v, "Index");
                    else if (Name == "brightness") Set(ref _Brightness, (UMDClient.eBrightness)v, "Brightness");
                }
                else if (Name == "lh" && Value is string) Set(ref _LH, (string)Value, "LH");
                else if (Name == "txt" && Value is string) Set(ref _TXT, (string)Value, "TXT");
                else if (Name == "rh" && Value is string) Set(ref _RH, (string)Value, "RH");
                else base.FromDevice(Name, Value);
            }
        }

        /// <summary>
        /// A host the BarnMini pings, driving a GPO from the result.
        /// </summary>
        public class PingClient : Client
        {
            /// <summary>
            /// 0 to 3 close GPO 1 to 4 while the host answers, 4 to 7 while it does not, 8 to 11
            /// toggle them while it does not.
            /// </summary>
            public enum eGPO
            {
                CLOSE_ON_ONLINE_GPO_1, CLOSE_ON_ONLINE_GPO_2, CLOSE_ON_ONLINE_GPO_3, CLOSE_ON_ONLINE_GPO_4,
                CLOSE_ON_OFFLINE_GPO_1, CLOSE_ON_OFFLINE_GPO_2, CLOSE_ON_OFFLINE_GPO_3, CLOSE_ON_OFFLINE_GPO_4,
                TOGGLE_GPO_1, TOGGLE_GPO_2, TOGGLE_GPO_3, TOGGLE_GPO_4,
            }

            public PingClient(BarnMini05 Parent, uint Id) : base(Parent, "pingclient", Id) { }

            /// <summary>
            /// Starts at ushort.MaxValue, the value that means no reply has arrived.
            /// </summary>
            private ushort _AverageReponse = ushort.MaxValue, _Interval, _Timeout, _ToggleCooldownInterval;
            private int _FailedPings;
            private eGPO _GPO;
            private byte _ErrorCountTrigger;
            /// <summary>
            /// Milliseconds; ushort.MaxValue while no reply came.
            /// </summary>
            public ushort AverageReponse => _AverageReponse;
            public int FailedPings => _FailedPings;
            public eGPO GPO { get => _GPO; set { if (value != _GPO) Request("gpo", (int)value); } }
            public ushort Interval { get => _Interval; set { if (value != _Interval) Request("interval", value); } }
            public ushort Timeout { get => _Timeout; set { if (value != _Timeout) Request("timeout", value); } }
            public byte ErrorCountTrigger { get => _ErrorCountTrigger; set { if (value != _ErrorCountTrigger) Request("errorcounttrigger", value); } }
            public ushort ToggleCooldownInterval { get => _ToggleCooldownInterval; set { if (value != _ToggleCooldownInterval) Request("togglecooldowninterval", value); } }

            internal override void FromDevice(string Name, object Value)
            {
                // Non-int values, cleared ones included, go to the base, so a cleared number keeps
                // its last shown value.
                if (!(Value is int)) { base.FromDevice(Name, Value); return; }
                int v = (int)Value;
                if (Name == "averageresponse") Set(ref _AverageReponse, (ushort)v, "AverageReponse");
                else if (Name == "failedpings") Set(ref _FailedPings, v, "FailedPings");
                else if (Name == "gpo") Set(ref _GPO, (eGPO)v, "GPO");
                else if (Name == "interval") Set(ref _Interval, (ushort)v, "Interval");
                else if (Name == "timeout") Set(ref _Timeout, (ushort)v, "Timeout");
                else if (Name == "errorcounttrigger") Set(ref _ErrorCountTrigger, (byte)v, "ErrorCountTrigger");
                else if (Name == "togglecooldowninterval") Set(ref _ToggleCooldownInterval, (ushort)v, "ToggleCooldownInterval");
            }
        }

        /// <summary>
        /// A TSL tally server the BarnMini connects to: tallies 0 to 7 are sent from GPIs, and
        /// GPOs 0 to 3 follow received tallies.
        /// </summary>
        public class TallyClient : Client
        {
            public enum eTransport { TCP = 0, UDP = 1 }
            public enum eTallyOutput { GPI_1 = 0, GPI_2 = 1, GPI_3 = 2, GPI_4 = 3, GPI_1_INVERSE = 4, GPI_2_INVERSE = 5, GPI_3_INVERSE = 6, GPI_4_INVERSE = 7, CLEAR = 8, SET = 9 }
            public enum eTallyInput { TALLY_1 = 0, TALLY_2 = 1, TALLY_3 = 2, TALLY_4 = 3, TALLY_5 = 4, TALLY_6 = 5, TALLY_7 = 6, TALLY_8 = 7, CLEAR = 8 }

            public TallyClient(BarnMini05 Parent, uint Id) : base(Parent, "tslclient", Id) { }

            private ushort _Port;
            private eTransport _Transport;
            public ushort Port { get => _Port; set { if (value != _Port) Request("port", value); } }
            public eTransport Transport { get => _Transport; set { if (value != _Transport) Request("transport", (int)value); } }
            /// <summary>
            /// Output keys come from output.N names and input keys from input.N names.
            /// </summary>
            public ObservableDictionary<uint, eTallyOutput> TallyOutput { get; } = new ObservableDictionary<uint, eTallyOutput>();
            public ObservableDictionary<uint, eTallyInput> TallyInput { get; } = new ObservableDictionary<uint, eTallyInput>();
            public void TallyOutput_Request_Value(uint Output, eTallyOutput Value)
            {
                Request("output." + Output.ToString(), (int)Value);
            }
            public void TallyInput_Request_Value(uint GPO, eTallyInput Value)
            {
                Request("input." + GPO.ToString(), (int)Value);
            }

            internal override void FromDevice(string Name, object Value)
            {
                // Map entries are removed when cleared; port and transport are taken only as ints,
                // and everything else goes to the base.
                if (Name.StartsWith("output."))
                    SetEntry(TallyOutput, IndexOf(Name), Value, v => (eTallyOutput)v);
                else if (Name.StartsWith("input."))
                    SetEntry(TallyInput, IndexOf(Name), Value, v => (eTallyInput)v);
                else if (Name == "port" && Value is int)
                    Set(ref _Port, (ushort)(int)Value, "Port");
                else if (Name == "transport" && Value is int)
                    Set(ref _Transport, (eTransport)(int)Value, "Transport");
                else
                    base.FromDevice(Name, Value);
            }
        }
        #endregion

        /// <summary>
        /// Clients of the last connection go; the new one reports those it still has.
        /// </summary>
        internal override void DetectionThread_PurgeSections_SectionCacheLocked()
        {
            // The keys are copied to a list first so that sections can be deleted while iterating;
            // device-wide sections such as uart and gpio are kept.
            foreach (string Key in Sections.Keys.ToList())
                if (Key.StartsWith("umdclient.") || Key.StartsWith("umdv50client.") || Key.StartsWith("pingclient.") || Key.StartsWith("tslclient."))
                    DeleteSectionCache_SectionCacheLocked(Key);
        }

        #region helpers
        private void Set<V>(ref V Field, V Value, string PropertyName)
        {
            // Same rule as Client.Set, for the properties of the device itself.
            if (Equals(Field, Value)) return;
            Field = Value;
            NotifyPropertyChanged(PropertyName);
        }

        /// <summary>
        /// An int from the device becomes the entry Key of a map; a cleared value removes it.
        /// </summary>
        internal static void SetEntry<V>(ObservableDictionary<uint, V> Map, uint Key, object Value, Func<int, V> Convert)
        {
            // Any value that is not an int, including null, removes the entry.
            if (!(Value is int))
                Map.Remove(Key);
            else if (!Map.TryGetValue(Key, out V Old) || !Equals(Old, Convert((int)Value)))
                Map[Key] = Convert((int)Value);
        }
        #endregion

        internal override void ValueDeserializer_BarnMini(string Section, string Name, object Value)
        {
            // Device-wide sections are matched by exact name and client sections by prefix.
            if (Section == "uart") ValueDeserializer_UART(Name, Value);
            else if (Section == "gpio") ValueDeserializer_GPIO(Name, Value);
            else if (Section == "umdserver")
            {
                // Display numbers exist only for the UMD server, so they are handled here before
                // the shared server handler.
                if (Name.StartsWith("gpo.display."))
                    SetEntry(GPO_UMD_Server_Display, IndexOf(Name), Value, v => v);
                else
                    ValueDeserializer_Server("UMD_Server", Name, Value, GPO_UMD_Server_Tally, UMD_Server_TCP_Clients, UMD_Server_UDP_Clients, ref _UMD_Server_TCP_port, ref _UMD_Server_UDP_port);
            }
            else if (Section == "tslserver")
            {
                // The TSL tally-to-input map exists only for this server and is handled before the
                // shared server handler.
                if (Name.StartsWith("input."))
                    SetEntry(TSL_Tally_Inputs, IndexOf(Name), Value, v => v);
                else
                    ValueDeserializer_Server("Tally_Server", Name, Value, GPO_TSL_Server_Tally, Tally_Server_TCP_Clients, Tally_Server_UDP_Clients, ref _Tally_Server_TCP_port, ref _Tally_Server_UDP_port);
            }
            else if (Section == "stats") ValueDeserializer_Stats(Name, Value);
            else if (Section.StartsWith("umdclient.")) ValueDeserializer_Client(UMDClients, Section, Name, Value, Id => new UMDClient(this, Id));
            else if (Section.StartsWith("umdv50client.")) ValueDeserializer_Client(UMDv50Clients, Section, Name, Value, Id => new UMDv50Client(this, Id), "UMDv50Clients");
            else if (Section.StartsWith("pingclient.")) ValueDeserializer_Client(PingClients, Section, Name, Value, Id => new PingClient(this, Id));
            else if (Section.StartsWith("tslclient.")) ValueDeserializer_Client(TSLClients, Section, Name, Value, Id => new TallyClient(this, Id));
        }
    }
}
