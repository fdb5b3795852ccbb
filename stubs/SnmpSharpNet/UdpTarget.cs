// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): UdpTarget, an SNMP agent at an address and UDP port to which a v2c request is sent
// and whose response, matched by request id, is returned; retried after each timeout.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SnmpSharpNet
{
    public class UdpTarget : IDisposable
    {
        private static int NextRequestId = new Random().Next(1, 0x10000);
        private readonly Socket socket;
        private readonly IPEndPoint agent;
        private readonly int Timeout;
        private readonly int Retry;

        /// <param name="timeout">milliseconds to wait for each response</param>
        /// <param name="retry">how often the request is sent again after a timeout</param>
        public UdpTarget(IPAddress peer, int port, int timeout, int retry)
        {
            agent = new IPEndPoint(peer, port);
            Timeout = timeout;
            Retry = retry;
            socket = new Socket(peer.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.ReceiveTimeout = timeout;
        }

        /// <summary>
        /// Sends pdu with the community and returns the agent's response; answers to other
        /// requests are skipped. Throws SocketException (TimedOut) when no response arrives.
        /// </summary>
        public SnmpV2Packet Request(Pdu pdu, string community)
        {
            pdu.RequestId = Interlocked.Increment(ref NextRequestId) & 0x7FFFFFFF;
            byte[] request = new SnmpV2Packet(community) { Pdu = pdu }.encode();
            byte[] buffer = new byte[0x10000];
            for (int attempt = 0; ; attempt++)
            {
                socket.SendTo(request, agent);
                DateTime until = DateTime.UtcNow.AddMilliseconds(Timeout);
                try
                {
                    while (true)
                    {
                        EndPoint from = new IPEndPoint(agent.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
                        int length = socket.ReceiveFrom(buffer, ref from);
                        SnmpV2Packet response = new SnmpV2Packet();
                        try
                        {
                            response.decode(buffer, length);
                        }
                        catch (FormatException)
                        {
                            continue;
                        }
                        if (response.Pdu.Type == (byte)PduType.Response && response.Pdu.RequestId == pdu.RequestId)
                        {
                            return response;
                        }
                        if (DateTime.UtcNow > until)
                        {
                            throw new SocketException((int)SocketError.TimedOut);
                        }
                    }
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock || ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    if (attempt >= Retry)
                    {
                        throw;
                    }
                }
            }
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
