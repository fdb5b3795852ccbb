/*
 * Owns the two UDP sockets and their receive threads. CreateSockets binds the IPv4 and IPv6
 * sockets to the first free port from defaultPort upward and starts one blocking read thread per
 * socket. ParsePacket checks each datagram and hands replies to the handlers. DestroySockets
 * closes the sockets, which ends the read loops, and then joins the threads.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace libemnema
{
	/// <summary>
	/// Internal networking functions for socket management
	/// </summary>
	public partial class LibEmNeMa
	{

		/// <summary>
		/// Per-interface state kept by the refresh: refreshhit marks that the interface was seen
		/// this round, LastStatus is the status last recorded, and mask is set by the user and
		/// starts at 0.
		/// </summary>
		private class NicStatus
		{
			public NetworkInterface nif;
			public bool refreshhit;
			public InterfaceSearchMask mask;
			public OperationalStatus LastStatus;
		}

		/// <summary>
		/// First local port tried; when a bind fails the search moves up one port at a time.
		/// </summary>
		const int defaultPort = 53230;
		/// <summary>
		/// Destination port of every outgoing packet.
		/// </summary>
		const int sendport = 4322;

		/// <summary>
		/// Ports actually bound, written into the port field of ping packets.
		/// </summary>
		int port_ipv4;
		int port_ipv6;

		/// <summary>
		/// Group addresses joined on each interface and used as send targets, one per mask bit.
		/// </summary>
		readonly IPAddress addr_ipv4_local = IPAddress.Parse("239.255.10.11");
		readonly IPAddress addr_ipv4_org = IPAddress.Parse("239.192.10.11");
		readonly IPAddress addr_ipv4_site = IPAddress.Parse("239.195.10.11");
		// multicast ipv6 addresses
		readonly IPAddress addr_ipv6_local = IPAddress.Parse("ff03::1:203:405:607:809:a0b");
		readonly IPAddress addr_ipv6_org = IPAddress.Parse("ff05::1:203:405:607:809:a0b");
		readonly IPAddress addr_ipv6_site = IPAddress.Parse("ff08::1:203:405:607:809:a0b");

		Socket socket_ipv4;
		Socket socket_ipv6;
		Thread IPv4ReadThread;
		Thread IPv6ReadThread;

		public void CreateSockets()
		{
			// The send paths read the socket fields under this lock.
			Monitor.Enter(this.NicStatusList);

			this.CreateSocket_IPv4();
			this.CreateSocket_IPv6();

			Monitor.Exit(this.NicStatusList);

		}

		public void CreateSocket_IPv6()
		{
			if (this.socket_ipv6 != null) return;

			// Without IPv6 support socket_ipv6 stays null, and the multicast send paths check for
			// null before using it.
			if (!Socket.OSSupportsIPv6)
				return;

			// Socket initialization
			this.socket_ipv6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
			this.socket_ipv6.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			// udp dynamic port
			this.port_ipv6 = defaultPort;
			// Tries defaultPort, then each next port until a bind succeeds; if 53230 and 53231 are
			// taken, port_ipv6 ends at 53232. The loop has no upper limit.
			for (; ; )
			{
				try
				{
					this.socket_ipv6.Bind(new IPEndPoint(IPAddress.IPv6Any, this.port_ipv6));
					break;
				}
				catch (SocketException)
				{
				}
				this.port_ipv6++;
			}

			// Outgoing multicast datagrams may cross up to 50 hops.
			this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, 50);

			// Start the read threads
			this.IPv6ReadThread = new Thread(this.IPv6ReadThreadFunc) { Name = "IPv6 read thread" };
			this.IPv6ReadThread.Start();
		}

		public void CreateSocket_IPv4()
		{
			if (this.socket_ipv4 != null) return;

			if (!Socket.OSSupportsIPv4)
				return;

			// Socket initialization
			this.socket_ipv4 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			this.socket_ipv4.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			// udp dynamic port
			this.port_ipv4 = defaultPort;
			for (; ; )
			{
				try
				{
					this.socket_ipv4.Bind(new IPEndPoint(IPAddress.Any, this.port_ipv4));
					break;
				}
				catch (SocketException)
				{
				}
				this.port_ipv4++;
			}

			this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 50);

			// Start the read threads
			this.IPv4ReadThread = new Thread(this.IPv4ReadThreadFunc) { Name = "IPv4 read thread" };
			this.IPv4ReadThread.Start();

		}

		/// <summary>
		/// Checks the six-byte marker and an odd type byte, reads the sender's hardware address
		/// from bytes 7–12, and checks each reply's length before decoding it; anything malformed
		/// is dropped without notice.
		/// </summary>
		internal void ParsePacket(byte[] buffer, int length, EndPoint EP)
		{
			byte[] header = Encoding.ASCII.GetBytes("EmNeMa");
			if (length < 7)
				return;

			if (buffer.MemCmp(0, header, 0, 6) != 0)
				return;
			// Odd types are replies or logs; requests, including echoes of this host's own
			// multicast, are dropped here.
			if ((buffer[6] & 1) != 1)
				return;

			byte[] addr = buffer.Skip(7).Take(6).ToArray();
			PacketTypes type = (PacketTypes)buffer[6];
			switch (type)
			{
				case PacketTypes.PACKET_TYPE_IDENTIFY_REPLY:
					// Fixed fields sit at 13–19, the label length at 20 and the label at 21, so a
					// 5-byte label needs at least 26 bytes; the byte after the label is zeroed
					// when the buffer has room.
					if ((length < 21) || (length < buffer[20] + 21))
						return;

					if (buffer[20] + 21 < buffer.Length)
						buffer[buffer[20] + 21] = 0;
					OnClientAppeared(addr, buffer[13], buffer[14], buffer[15], buffer[16], buffer[17], buffer[18], buffer[19],
						new string(Encoding.ASCII.GetChars(buffer, 21, buffer[20])));
					break;

				case PacketTypes.PACKET_TYPE_IPCONFIG_REPLY:
					if (length < 15)
						return;
					if (buffer[13] != 0)
						return;
					// Byte 13 must be 0 and the length must be exactly 15 + count × record size,
					// with one trailing byte tolerated by trimming it; 2 records of size L need 15
					// + 2L bytes, or 16 + 2L.
					if (length == (buffer[14] * EmNeMaDeviceIPNetwork.Length + 15 + 1))
						length--;
					if (length != (buffer[14] * EmNeMaDeviceIPNetwork.Length + 15))
						return;
					OnClientIPConfig(
						addr,
						buffer[14],
						buffer.Skip(15).Take(length - 15).ToArray());
					break;

				case PacketTypes.PACKET_TYPE_ROUTE_REPLY:
					if (length < 15)
						return;
					if (buffer[13] != 0)
						return;
					if (length == (buffer[14] * EmNeMaDeviceRoute.Length + 15 + 1))
						length--;
					if (length != (buffer[14] * EmNeMaDeviceRoute.Length + 15))
						return;
					OnClientRoute(addr, buffer[14], buffer
						.Skip(15)
						.Take(buffer[14] * EmNeMaDeviceRoute.Length)
						.ToArray());
					break;

				// The serial is big-endian at 13–16. MemChr must find a zero in each 16-byte field
				// at 17 and 33, or the packet is dropped, and its result is used as the string
				// length. The message is everything from byte 49 on: at least 1 byte and at most
				// 255.
				case PacketTypes.PACKET_TYPE_LOG:
					if (length < 50)
						return;
					
					uint serial;
					serial = ((uint)buffer[13]) << 24;
					serial |= ((uint)buffer[14]) << 16;
					serial |= ((uint)buffer[15]) << 8;
					serial |= ((uint)buffer[16]);

					int sourceLength;
					int channelLength;
					if ((sourceLength = buffer.MemChr(17, 0, 16)) < 0)
						return;
					if ((channelLength = buffer.MemChr(33, 0, 16)) < 0)
						return;

					int infodatalen = length - 49;
					if (infodatalen > 255)
						return;

					OnClientLog(addr, serial,
						new string(Encoding.ASCII.GetChars(buffer, 17, sourceLength)),
						new string(Encoding.ASCII.GetChars(buffer, 33, channelLength)),
						new string(Encoding.ASCII.GetChars(buffer, 49, infodatalen)));
					break;
				case PacketTypes.PACKET_TYPE_RESOLV_CONF_REPLY:
					// The payload runs from byte 13 to the end, at most 1024 bytes, which is why
					// the length limit is 1036.
					if (length < 13)
						return;
					if (length > (1024+12))
						return;

					OnClientResolvConf(addr, new string(Encoding.ASCII.GetChars(buffer.
						Skip(13).Take(length-13).ToArray())));
					break;

				// Exactly 20 bytes, or 21 trimmed to 20. Bytes 13–18 must equal ClientId, and byte
				// 19 is the result code; ClientId is read under the NicStatusList lock.
				case PacketTypes.PACKET_TYPE_UPLOAD_CONFIG_ACK:
					{
						if (length == 21)
							length--;
						if (length != 20)
							return;

						bool match;
						lock (this.NicStatusList)
						{
							match = ByteArrayExtenders.MemCmp(this.ClientId, 0, buffer, 13, 6) == 0;
						}
						if (match)
						{
							this.OnClientUploadConfigResult(addr, buffer[19]);
						}
					}
					break;
				// Bytes 13–18 must match ClientId, byte 19 holds the format and the config data
				// starts at 20; the size is checked by the handler.
				case PacketTypes.PACKET_TYPE_DOWNLOAD_CONFIG_REPLY:
					{
						if (length < 20)
							return;

						bool match;
						lock (this.NicStatusList)
						{
							match = ByteArrayExtenders.MemCmp(this.ClientId, 0, buffer, 13, 6) == 0;
						}
						if (match)
						{
							this.OnClientDownloadConfigResult(addr, buffer[19], buffer.Skip(20).Take(length-20).ToArray());
						}
					}
					break;
			}
		}

		/// <summary>
		/// Reuses one 8192-byte buffer. Parse errors are swallowed per packet, and connection-reset
		/// and oversized-datagram errors restart the receive. Any other exception, such as the one
		/// raised when DestroySockets closes the socket, ends the thread.
		/// </summary>
		void IPv4ReadThreadFunc()
		{
			byte[] buffer = new byte[8192];
			for (; ; )
			{
				try
				{
					EndPoint EP = new IPEndPoint(IPAddress.Any, 0);
					for (; ; )
					{
						int length = this.socket_ipv4.ReceiveFrom(buffer, ref EP);
						try
						{
							ParsePacket(buffer, length, EP);
						}
						catch (Exception)
						{
						}
					}
				}
				catch (SocketException e)
				{
					if (e.ErrorCode == 10054)	// WSAECONNRESET
						continue;
					if (e.SocketErrorCode == SocketError.MessageSize)
						continue;
					break;
				}
				catch (Exception)
				{
					break;
				}
			}
		}
		/// <summary>
		/// Same loop as the IPv4 reader, on socket_ipv6.
		/// </summary>
		void IPv6ReadThreadFunc()
		{
			byte[] buffer = new byte[8192];
			for (; ; )
			{
				try
				{
					EndPoint EP = new IPEndPoint(IPAddress.IPv6Any, 0);
					for (; ; )
					{
						int length = this.socket_ipv6.ReceiveFrom(buffer, ref EP);
						try
						{
							ParsePacket(buffer, length, EP);
						}
						catch (Exception)
						{
						}
					}
				}
				catch (SocketException e)
				{
					if (e.ErrorCode == 10054)	// WSAECONNRESET
						continue;
					if (e.SocketErrorCode == SocketError.MessageSize)
						continue;
					break;
				}
				catch (Exception)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Closing first unblocks ReceiveFrom so Join can return; the fields are nulled afterwards
		/// so CreateSockets builds fresh sockets, since it skips non-null ones.
		/// </summary>
		void DestroySockets()
		{
			try
			{
				if (this.socket_ipv4 != null)
				{
					this.socket_ipv4.Close();
					this.socket_ipv4.Dispose();
					this.IPv4ReadThread.Join();
					this.IPv4ReadThread = null;
					this.socket_ipv4 = null;
				}
				if (this.socket_ipv6 != null)
				{
					this.socket_ipv6.Close();
					this.socket_ipv6.Dispose();
					this.IPv6ReadThread.Join();
					this.IPv6ReadThread = null;
					this.socket_ipv6 = null;
				}
			}
			catch
			{
				if (Debugger.IsAttached)
					Debugger.Break();
			}
		}
	}
}
