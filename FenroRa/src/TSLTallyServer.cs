/*
 * Runs a TSL tally server with one listening socket per address family, a thread per listener and
 * another per TCP client. Bind and Unbind run on the dispatcher and own Listeners and both
 * connection maps. Network threads never change these directly. They post their results tagged
 * with the Generation they started under, and a result from an older binding is dropped when it
 * runs. TCP clients are added on connecting and removed when their stream ends. UDP senders are
 * added on their first datagram and stay until the next rebind. Setting requests either resize the
 * tally groups, which needs no network change, or rebind, which drops every client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Helpers;
using TallyEditor;

namespace FenroRa
{
    /// <summary>
    /// The program's own TSL tally server: listens on BindToPort over BindToProtocol ("TCP" or
    /// "UDP") on every IPv4 and IPv6 address. Its GPICount inbound tallies are set by the clients'
    /// messages, and its GPOCount outbound tallies go to every client on connecting (for UDP: on
    /// its first message) and on every change.
    /// </summary>
    public partial class TSLTallyServer : TSLTallyEndPoint
    {
        /// <summary>
        /// The views list these in declaration order and index them by value: keep 0, 1, 2...
        /// </summary>
        public enum EGPIOCount
        {
            /// <summary>
            /// Count maps each member to 2 to the power of (value − 1), with None as 0, so
            /// renumbering would change the tally counts.
            /// </summary>
            None,
            One,
            Two,
            Four,
            Eight,
            Sixteen,
            ThirtyTwo,
            SixtyFour
        }

        static uint Count(EGPIOCount c)
        {
            // Examples: Four is 3, giving 1 << 2 = 4. SixtyFour is 7, giving 1 << 6 = 64. None
            // gives 0.
            return c == EGPIOCount.None ? 0u : 1u << ((int)c - 1);
        }

        public TSLTallyServer(Dispatcher eventInvoker)
            : this(eventInvoker, "")
        {
        }

        /// <summary>
        /// Takes what Serialize wrote ("" for the defaults), then starts listening.
        /// </summary>
        internal TSLTallyServer(Dispatcher eventInvoker, string Serialized)
            : base(eventInvoker)
        {
            firmwareModel = "TSL Tally Server";
            firmwareSerialNumber = "";
            Dictionary<string, string> Values = ReadSerialized(Serialized);
            // A stored port that is not a number from 0 to 65535 makes ushort.Parse throw, so
            // construction fails.
            if (Values.TryGetValue("BindToPort", out string Port)) _BindToPort = ushort.Parse(Port);
            if (Values.TryGetValue("BindToProtocol", out string Protocol)) _BindToProtocol = Protocol;
            // Serialize writes the member name, which Enum.Parse reads back. An unknown name
            // throws.
            if (Values.TryGetValue("GPICount", out string GPIs)) _GPICount = (EGPIOCount)Enum.Parse(typeof(EGPIOCount), GPIs);
            if (Values.TryGetValue("GPOCount", out string GPOs)) _GPOCount = (EGPIOCount)Enum.Parse(typeof(EGPIOCount), GPOs);
            // The counts are applied before DeserializeTallies, which keeps only stored tallies
            // inside them. For example, with GPOCount Four a stored "OutBound.6" is ignored.
            SetTallyCount(Tallies_InBound_State, Tallies_InBound_Label, Count(_GPICount));
            SetTallyCount(Tallies_OutBound_State, Tallies_OutBound_Label, Count(_GPOCount));
            DeserializeTallies(Values);
            // Bind comes last so it listens with the stored port and protocol and reports the
            // status.
            Bind();
        }

        public static TSLTallyServer Deserialize(TornetraDeviceManager Manager, string Input)
        {
            return new TSLTallyServer(Manager.Dispatcher, Input);
        }

        public override string Serialize()
        {
            return "BindToPort=" + _BindToPort + "\n"
                + "BindToProtocol=" + _BindToProtocol + "\n"
                + "GPICount=" + _GPICount + "\n"
                + "GPOCount=" + _GPOCount + "\n"
                + SerializeTallies();
        }

        #region Settings
        ushort _BindToPort = 8900;
        string _BindToProtocol = "TCP";
        EGPIOCount _GPICount = EGPIOCount.Eight;
        EGPIOCount _GPOCount = EGPIOCount.Eight;

        public ushort BindToPort { get { return _BindToPort; } }
        public string BindToProtocol { get { return _BindToProtocol; } }
        public EGPIOCount GPICount { get { return _GPICount; } }
        public EGPIOCount GPOCount { get { return _GPOCount; } }

        public void BindToPort_Request(ushort Port)
        {
            // An unchanged port returns before Bind, so connected clients are kept.
            if (Port == _BindToPort) return;
            _BindToPort = Port;
            Changed("BindToPort");
            // A rebind closes every client connection. TCP clients must connect again, and UDP
            // senders are added again on their next datagram.
            Bind();
        }

        public void BindToProtocol_Request(string Protocol)
        {
            if (Protocol != "TCP" && Protocol != "UDP")
                throw new ArgumentException("Unknown protocol: " + Protocol);
            // Same rule as the port: only a real change rebinds.
            if (Protocol == _BindToProtocol) return;
            _BindToProtocol = Protocol;
            Changed("BindToProtocol");
            Bind();
        }

        public void GPICount_Request(EGPIOCount Value)
        {
            if (Value == _GPICount) return;
            _GPICount = Value;
            // Shrinking removes the states and labels at and above the new count. Clients'
            // messages for those addresses then fail InBoundAccepts. No rebind is needed.
            SetTallyCount(Tallies_InBound_State, Tallies_InBound_Label, Count(Value));
            Changed("GPICount");
        }

        /// <summary>
        /// New outbound tallies start cleared and go out to the clients.
        /// </summary>
        public void GPOCount_Request(EGPIOCount Value)
        {
            if (Value == _GPOCount) return;
            // The old count is kept so only the added addresses go out. For example, Four to Eight
            // sends 4..7. When shrinking, the loop does not run.
            uint Old = Count(_GPOCount);
            _GPOCount = Value;
            SetTallyCount(Tallies_OutBound_State, Tallies_OutBound_Label, Count(Value));
            Changed("GPOCount");
            for (uint k = Old; k < Count(Value); k++)
                Send(OutBoundMessage(k));
        }

        void Changed(string Name)
        {
            NotifyPropertyChanged(Name);
            NotifyPropertyChanged("Serialize");
        }
        #endregion

        #region Connections
        /// <summary>
        /// One client: a TCP connection, or a UDP sender heard on the server's socket.
        /// </summary>
        public class TSLTallyServerConnection : INotifyPropertyChanged
        {
            /// <summary>
            /// For TCP this is the client's own socket. For UDP it is the shared listening socket,
            /// which Unbind closes as a listener rather than per client.
            /// </summary>
            internal readonly Socket Socket;
            internal readonly IPEndPoint EndPoint;
            readonly bool Udp;

            internal TSLTallyServerConnection(Socket Socket, IPEndPoint EndPoint, bool Udp)
            {
                this.Socket = Socket;
                this.EndPoint = EndPoint;
                this.Udp = Udp;
                _Status = Udp ? "UDP" : "Connected";
            }

            string _Status;
            public string Status
            {
                get { return _Status; }
                internal set
                {
                    if (_Status == value) return;
                    _Status = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Send errors are swallowed. A broken TCP client leaves the maps when its
            /// ClientThread's Receive fails.
            /// </summary>
            internal void Send(byte[] Message)
            {
                try
                {
                    if (Udp)
                        Socket.SendTo(Message, EndPoint);
                    else
                        Socket.Send(Message);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Keyed by the client's remote address and port. Each family has its own map.
        /// </summary>
        public ObservableDictionary<IPEndPoint, TSLTallyServerConnection> IPv4Connections { get; } = new ObservableDictionary<IPEndPoint, TSLTallyServerConnection>();
        public ObservableDictionary<IPEndPoint, TSLTallyServerConnection> IPv6Connections { get; } = new ObservableDictionary<IPEndPoint, TSLTallyServerConnection>();

        ObservableDictionary<IPEndPoint, TSLTallyServerConnection> Connections(IPEndPoint EndPoint)
        {
            return EndPoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPv6Connections : IPv4Connections;
        }

        /// <summary>
        /// Changes only on the dispatcher; a network thread's posted result from an older binding
        /// is dropped.
        /// </summary>
        int Generation = 0;
        /// <summary>
        /// Set only on the dispatcher and read by the posted actions, so results arriving after
        /// Dispose are dropped.
        /// </summary>
        bool Disposed = false;
        /// <summary>
        /// At most two sockets: one for IPv4 and one for IPv6.
        /// </summary>
        readonly List<Socket> Listeners = new List<Socket>();

        protected override void Send(byte[] Message)
        {
            // Goes to every registered client of both families. It enumerates the maps, so it must
            // run on the dispatcher.
            foreach (TSLTallyServerConnection c in IPv4Connections.Values.Concat(IPv6Connections.Values))
                c.Send(Message);
        }

        protected override bool InBoundAccepts(uint Address)
        {
            // Accepts exactly the inbound tallies 0..GPICount-1 that SetTallyCount created.
            return Tallies_InBound_State.ContainsKey(Address);
        }

        /// <summary>
        /// Drops every client and socket, then listens again with the current settings.
        /// </summary>
        void Bind()
        {
            // Bumped before closing anything, so every result the old threads still post is
            // already stale when it runs.
            Generation++;
            Unbind();
            bool Udp = _BindToProtocol == "UDP";
            int Attempt = Generation;
            List<string> Errors = new List<string>();
            foreach (IPAddress Any in new[] { IPAddress.Any, IPAddress.IPv6Any })
            {
                Socket s = null;
                try
                {
                    s = Udp ? new Socket(Any.AddressFamily, SocketType.Dgram, ProtocolType.Udp) : new Socket(Any.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // IPv6Only keeps the IPv6 socket off IPv4 traffic. Otherwise it could claim
                    // the same IPv4 port and make the IPv4 bind fail.
                    if (Any.AddressFamily == AddressFamily.InterNetworkV6)
                        s.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                    s.Bind(new IPEndPoint(Any, _BindToPort));
                    if (!Udp)
                        s.Listen(16);
                    Listeners.Add(s);
                    Socket Listener = s;
                    // One thread per bound socket, tagged with this binding's Generation. It ends
                    // when Unbind closes the socket.
                    new Thread(() => { if (Udp) ReceiveThread(Listener, Attempt); else AcceptThread(Listener, Attempt); }) { IsBackground = true, Name = "TSL tally server" }.Start();
                }
                catch (Exception ex)
                {
                    s?.Close();
                    Errors.Add(ex.Message);
                }
            }
            // One bound family is enough to count as listening. If both fail, the status lists
            // their errors, and an identical message from both appears once.
            if (Listeners.Count > 0)
                Report("Listening on " + _BindToProtocol + " port " + _BindToPort, "TSL " + _BindToProtocol);
            else
                Report("Not listening on " + _BindToProtocol + " port " + _BindToPort + ": " + string.Join("; ", Errors.Distinct()), null);
        }

        void Unbind()
        {
            foreach (Socket s in Listeners)
                s.Close();
            Listeners.Clear();
            // UDP entries share the listener closed above, so only TCP client sockets are closed
            // here.
            foreach (TSLTallyServerConnection c in IPv4Connections.Values.Concat(IPv6Connections.Values))
                if (c.Socket.SocketType == SocketType.Stream)
                    c.Socket.Close();
            IPv4Connections.Clear();
            IPv6Connections.Clear();
        }

        /// <summary>
        /// Each accepted client gets its own thread. When Unbind closes the listener, Accept throws
        /// and the loop ends.
        /// </summary>
        void AcceptThread(Socket Listener, int Attempt)
        {
            try
            {
                while (true)
                {
                    Socket Client = Listener.Accept();
                    new Thread(() => ClientThread(Client, Attempt)) { IsBackground = true, Name = "TSL tally server client" }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }

        /// <summary>
        /// The client is registered through a posted action that also sends it every outbound
        /// tally. Received batches are posted only while the binding is current. When the stream
        /// ends, removal is posted, and it takes effect only if the map still holds this same
        /// connection object.
        /// </summary>
        void ClientThread(Socket Client, int Attempt)
        {
            IPEndPoint EndPoint = null;
            TSLTallyServerConnection Connection = null;
            try
            {
                EndPoint = (IPEndPoint)Client.RemoteEndPoint;
                Connection = new TSLTallyServerConnection(Client, EndPoint, false);
                Post(() =>
                {
                    if (Attempt != Generation || Disposed)
                    {
                        // A client accepted just before a rebind or Dispose is closed, which makes
                        // its Receive below fail and ends this thread.
                        Client.Close();
                        return;
                    }
                    Connections(EndPoint)[EndPoint] = Connection;
                    foreach (byte[] m in AllOutBoundMessages())
                        Connection.Send(m);
                    DetectionThread_DoLog("Client " + EndPoint + " connected");
                });
                MessageReader Reader = new MessageReader();
                byte[] Buffer = new byte[1024];
                int n;
                while ((n = Client.Receive(Buffer)) > 0)
                {
                    List<Tally> Received = Reader.Read(Buffer, n);
                    Post(() => { if (Attempt == Generation) InBound(Received); });
                }
            }
            catch (Exception)
            {
            }
            Client.Close();
            // EndPoint is null only if reading RemoteEndPoint threw. Then nothing was posted, so
            // there is nothing to remove.
            if (EndPoint == null)
                return;
            Post(() =>
            {
                // The identity check leaves alone an entry that Unbind already cleared or that a
                // newer connection from the same endpoint replaced.
                if (Connections(EndPoint).TryGetValue(EndPoint, out TSLTallyServerConnection c) && c == Connection)
                {
                    Connections(EndPoint).Remove(EndPoint);
                    DetectionThread_DoLog("Client " + EndPoint + " disconnected");
                }
            });
        }

        /// <summary>
        /// A UDP sender becomes a client on its first message and gets every outbound tally then.
        /// </summary>
        void ReceiveThread(Socket Udp, int Attempt)
        {
            // Each datagram is parsed with a fresh reader, so bytes never carry over between
            // datagrams or senders. For example, 36 bytes yield two tallies, and 10 trailing bytes
            // of a 46-byte datagram are lost.
            byte[] Buffer = new byte[2048];
            while (true)
            {
                // ReceiveFrom needs an endpoint of the socket's own family to fill in.
                EndPoint From = new IPEndPoint(Udp.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int n;
                try
                {
                    n = Udp.ReceiveFrom(Buffer, ref From);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // Windows reports an earlier send to a closed port here
                    continue;
                }
                catch (Exception)
                {
                    // Any other failure, such as the socket being closed by Unbind, ends the
                    // thread.
                    return;
                }
                IPEndPoint EndPoint = (IPEndPoint)From;
                List<Tally> Received = new MessageReader().Read(Buffer, n);
                Post(() =>
                {
                    if (Attempt != Generation || Disposed)
                        return;
                    // An unknown sender is added and sent every outbound tally once. Later
                    // datagrams from it only update its status.
                    if (!Connections(EndPoint).TryGetValue(EndPoint, out TSLTallyServerConnection Connection))
                    {
                        Connection = new TSLTallyServerConnection(Udp, EndPoint, true);
                        Connections(EndPoint)[EndPoint] = Connection;
                        foreach (byte[] m in AllOutBoundMessages())
                            Connection.Send(m);
                    }
                    // Uses local time of day. The connection list shows it.
                    Connection.Status = "UDP, last message " + DateTime.Now.ToString("HH:mm:ss");
                    InBound(Received);
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The guard means a second Dispose does not unbind again. Disposed also makes the
            // posted actions of still-running threads do nothing.
            if (!Disposed)
            {
                Disposed = true;
                Unbind();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
