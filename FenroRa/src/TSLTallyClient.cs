/*
 * Keeps one connection to a TSL tally server on a background thread and reports its state through
 * the shared base class. The constructor reads the stored settings and tallies, then starts
 * ConnectionThread. That thread loops: it copies the settings and Generation under Sync, calls
 * Connect, reports the outcome and waits before the next attempt. Connect resolves the host, opens
 * the socket, posts a send of every outbound tally and reads until the stream ends. Setting
 * requests and Dispose change state under the same lock, close the socket in use and wake the
 * waiting thread so it starts over at once. Outbound sends use Connected from any thread, while
 * received tallies are posted to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using TallyEditor;

namespace FenroRa
{
    /// <summary>
    /// The program's own TSL tally client: connects to a TSL tally server at ConnectToHost and
    /// ConnectToPort over ConnectToProtocol ("TCP" or "UDP"), sends its 64 outbound tallies on
    /// connecting and on every change, and takes the tallies the server sends as inbound ones. A
    /// lost or refused connection shows in TSLTallyStatus and is tried again every few seconds.
    /// </summary>
    public partial class TSLTallyClient : TSLTallyEndPoint
    {
        /// <summary>
        /// Sets both the number of outbound tallies (0..63) and the inbound addresses taken. The
        /// reader can yield addresses 0..127, so addresses 64 and up are dropped.
        /// </summary>
        internal const uint Tallies = 64;
        /// <summary>
        /// Milliseconds between attempts after a failure or a closed connection. A PulseAll from
        /// SetSetting or Dispose ends the wait early.
        /// </summary>
        const int RetryInterval = 3000;

        public TSLTallyClient(Dispatcher eventInvoker)
            : this(eventInvoker, "")
        {
        }

        /// <summary>
        /// Takes what Serialize wrote ("" for the defaults), then starts connecting.
        /// </summary>
        internal TSLTallyClient(Dispatcher eventInvoker, string Serialized)
            : base(eventInvoker)
        {
            firmwareModel = "TSL Tally Client";
            firmwareSerialNumber = "";
            // Outbound tallies 0..63 must exist before DeserializeTallies, which keeps stored
            // OutBound states and labels only for keys already present. Inbound tallies start
            // empty and appear as the server sends them.
            SetTallyCount(Tallies_OutBound_State, Tallies_OutBound_Label, Tallies);
            Dictionary<string, string> Values = ReadSerialized(Serialized);
            if (Values.TryGetValue("ConnectToHost", out string Host)) _ConnectToHost = Host;
            // A stored port that is not a number from 0 to 65535 makes ushort.Parse throw, so
            // construction fails.
            if (Values.TryGetValue("ConnectToPort", out string Port)) _ConnectToPort = ushort.Parse(Port);
            // Taken unchecked: any value other than "UDP" makes Connect use TCP.
            if (Values.TryGetValue("ConnectToProtocol", out string Protocol)) _ConnectToProtocol = Protocol;
            DeserializeTallies(Values);
            // Started last, so the first attempt already sees the stored settings. As a background
            // thread it does not keep the process alive.
            new Thread(ConnectionThread) { IsBackground = true, Name = "TSL tally client" }.Start();
        }

        public static TSLTallyClient Deserialize(TornetraDeviceManager Manager, string Input)
        {
            return new TSLTallyClient(Manager.Dispatcher, Input);
        }

        public override string Serialize()
        {
            return "ConnectToHost=" + serialize_escape(_ConnectToHost) + "\n"
                + "ConnectToPort=" + _ConnectToPort + "\n"
                + "ConnectToProtocol=" + _ConnectToProtocol + "\n"
                + SerializeTallies();
        }

        #region Settings
        /// <summary>
        /// Guards the settings, the sockets and Generation between the dispatcher and the
        /// connection thread.
        /// </summary>
        readonly object Sync = new object();
        string _ConnectToHost = "";
        ushort _ConnectToPort = 8900;
        string _ConnectToProtocol = "TCP";

        public string ConnectToHost { get { return _ConnectToHost; } }
        public ushort ConnectToPort { get { return _ConnectToPort; } }
        public string ConnectToProtocol { get { return _ConnectToProtocol; } }

        /// <summary>
        /// Takes a host name or an IPv4/IPv6 address; anything else throws and changes nothing.
        /// </summary>
        public void ConnectToHost_Request(string Host)
        {
            // Uri.CheckHostName gives Unknown for text that is neither a DNS name nor an IP
            // literal. An example is a string with spaces.
            if (Uri.CheckHostName(Host) == UriHostNameType.Unknown)
                throw new ArgumentException("Not a host name or address: " + Host);
            SetSetting(ref _ConnectToHost, Host, "ConnectToHost");
        }

        public void ConnectToPort_Request(ushort Port)
        {
            SetSetting(ref _ConnectToPort, Port, "ConnectToPort");
        }

        public void ConnectToProtocol_Request(string Protocol)
        {
            if (Protocol != "TCP" && Protocol != "UDP")
                throw new ArgumentException("Unknown protocol: " + Protocol);
            SetSetting(ref _ConnectToProtocol, Protocol, "ConnectToProtocol");
        }

        /// <summary>
        /// A changed setting drops the connection and connects again at once.
        /// </summary>
        void SetSetting<T>(ref T Field, T Value, string Name)
        {
            // Runs on the caller's thread but shares Sync with ConnectionThread, which reads these
            // fields under the same lock.
            lock (Sync)
            {
                // An unchanged value returns here, so the live connection is kept and no change is
                // notified.
                if (EqualityComparer<T>.Default.Equals(Field, Value))
                    return;
                Field = Value;
                // Marks the running attempt as stale. Connect and ConnectionThread compare their
                // copy with this counter and give up without reporting.
                Generation++;
                // Closing the socket makes a blocking Connect or Receive on the connection thread
                // throw, so the new settings apply at once instead of after the server closes.
                Connecting?.Close();
                // Wakes a thread waiting out RetryInterval.
                Monitor.PulseAll(Sync);
            }
            // Notified after leaving the lock, so handlers never run while Sync is held.
            NotifyPropertyChanged(Name);
            NotifyPropertyChanged("Serialize");
        }
        #endregion

        #region Connection
        /// <summary>
        /// Incremented on every setting change. Each attempt keeps the value it started with.
        /// </summary>
        int Generation = 0;
        bool Disposed = false;
        /// <summary>
        /// The socket of the current attempt, and the same socket once it is connected.
        /// </summary>
        Socket Connecting, Connected;

        /// <summary>
        /// Connected is copied under the lock and used outside it, so a slow send never holds Sync.
        /// While nothing is connected the copy is null and the message is dropped.
        /// </summary>
        protected override void Send(byte[] Message)
        {
            Socket s;
            lock (Sync)
                s = Connected;
            try
            {
                s?.Send(Message);
            }
            catch (Exception)
            {
            }
        }

        protected override bool InBoundAccepts(uint Address)
        {
            return Address < Tallies;
        }

        /// <summary>
        /// Each pass is one attempt. A stale attempt skips both the status report and the wait, so
        /// the next pass starts straight away with the new settings.
        /// </summary>
        void ConnectionThread()
        {
            while (true)
            {
                string Host, Protocol;
                ushort Port;
                int Attempt;
                lock (Sync)
                {
                    if (Disposed)
                        return;
                    Host = _ConnectToHost;
                    Port = _ConnectToPort;
                    Protocol = _ConnectToProtocol;
                    Attempt = Generation;
                }
                string Target = Host + ":" + Port + " (" + Protocol + ")";
                // With no host set, no socket is opened. The thread waits RetryInterval and looks
                // again, or wakes earlier when a host is requested.
                string Status = "No host set";
                if (Host != "")
                {
                    try
                    {
                        Connect(Host, Port, Protocol, Attempt, Target);
                        // Connect returns normally when Receive gives 0, meaning the server ended
                        // the stream. It also returns normally when the attempt went stale, and
                        // the Generation check below discards that case.
                        Status = "Not connected to " + Target + ": connection closed by the server";
                    }
                    catch (Exception ex)
                    {
                        Status = "Not connected to " + Target + ": " + ex.Message;
                    }
                }
                lock (Sync)
                {
                    if (Disposed)
                        return;
                    // continue inside the lock leaves it and starts the next pass.
                    if (Attempt != Generation)
                        continue;
                }
                Report(Status, null);
                lock (Sync)
                {
                    // Checked again because a setting may have changed after the check above. In
                    // that case the wait is skipped.
                    if (Attempt == Generation && !Disposed)
                        Monitor.Wait(Sync, RetryInterval);
                }
            }
        }

        /// <summary>
        /// Connects, sends every outbound tally and reads until the connection ends; returns
        /// quietly when a setting changed meanwhile.
        /// </summary>
        void Connect(string Host, ushort Port, string Protocol, int Attempt, string Target)
        {
            // Only the first resolved address is tried. A failed lookup throws, and
            // ConnectionThread shows the exception's message as the status.
            IPAddress Address = Dns.GetHostAddresses(Host)[0];
            bool Udp = Protocol == "UDP";
            // The socket's address family follows the resolved address, so IPv6 hosts work as
            // well.
            Socket s = Udp ? new Socket(Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp) : new Socket(Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                lock (Sync)
                {
                    // This check is needed because a setting changed during the DNS lookup could
                    // not close a socket that was not yet in Connecting.
                    if (Attempt != Generation || Disposed)
                        return;
                    Connecting = s;
                }
                // For UDP, Connect only fixes the peer that Send and Receive use. No handshake
                // takes place, hence "Sending to" below.
                s.Connect(Address, Port);
                lock (Sync)
                {
                    // Checked again in case the settings changed while connecting. Connected stays
                    // null, so Send never writes to a stale socket.
                    if (Attempt != Generation || Disposed)
                        return;
                    Connected = s;
                }
                Report((Udp ? "Sending to " : "Connected to ") + Target, "TSL " + Protocol);
                // Posted so AllOutBoundMessages reads the tally dictionaries on the dispatcher.
                Post(() =>
                {
                    foreach (byte[] m in AllOutBoundMessages())
                        Send(m);
                });
                MessageReader Reader = new MessageReader();
                byte[] Buffer = new byte[1024];
                int n;
                // One reader for the whole connection keeps a message that arrives split across
                // reads. For example, 10 bytes and then 8 bytes yield one tally on the second
                // read.
                while ((n = s.Receive(Buffer)) > 0)
                {
                    List<Tally> Received = Reader.Read(Buffer, n);
                    // Received is a new list each pass, so each posted action gets its own batch.
                    Post(() => InBound(Received));
                }
            }
            finally
            {
                lock (Sync)
                {
                    // The fields are cleared only while they still point at this socket.
                    if (Connected == s)
                        Connected = null;
                    if (Connecting == s)
                        Connecting = null;
                }
                // Reached on every path, including the stale early returns, so no socket outlives
                // its attempt.
                s.Close();
            }
        }

        /// <summary>
        /// Disposed is set under Sync and the socket is closed. The connection thread fails out of
        /// Connect or Receive or wakes from its wait, sees Disposed and ends.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (Sync)
            {
                Disposed = true;
                Connecting?.Close();
                Monitor.PulseAll(Sync);
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
