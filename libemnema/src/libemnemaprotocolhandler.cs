/*
 * Builds and sends outgoing packets. SendBuffer stamps the common header and ClientId into a
 * buffer the caller has prepared. It sends the buffer to each static probe address and to the
 * groups selected by each interface's mask, and returns the number of sends that did not throw.
 * SendPing_NicStatusList_Locked builds identify requests per address family in the same way and is
 * called from the timer tick. Before sending on a NIC, both methods set the socket's multicast
 * interface to that NIC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace libemnema
{
	public partial class LibEmNeMa
	{
		#region Packet Building

		/// <summary>
		/// Six-byte marker at offset 0 of every packet; byte 6 holds the type and bytes 7–12 the
		/// ClientId.
		/// </summary>
		static readonly byte[] header = new byte[] { 0x45, 0x6d, 0x4e, 0x65, 0x4d, 0x61 };

		/// <summary>
		/// Send the prepared packet buffer
		/// </summary>
		internal int SendBuffer(byte[] buffer)
		{
			// Counts sends that did not throw, one per destination; one static IPv4 probe plus one
			// NIC masked IPv4_Local|IPv4_Site gives 3.
			int sent = 0;
			lock (this.NicStatusList)
			{
				// Overwrites bytes 0–5 and 7–12 of the caller's buffer, so the caller sets byte 6
				// and the payload from byte 13 on, and the buffer needs at least 13 bytes.
				header.CopyTo(buffer, 0);
				this.ClientId.CopyTo(buffer, 7);
				foreach (var ip in this.StaticProbeIPs)
				{
					try
					{
						// Static probes are sent to sendport on the socket for their family; a
						// failing send skips that address only.
						if (ip.AddressFamily == AddressFamily.InterNetwork)
						{
							this.socket_ipv4.SendTo(buffer, new IPEndPoint(ip, sendport));
							sent++;
						}
						else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
						{
							this.socket_ipv6.SendTo(buffer, new IPEndPoint(ip, sendport));
							sent++;
						}
					}
					catch (Exception)
					{
					}
				}
				foreach (var kvp in this.NicStatusList)
				{
					// Mask 0 means the interface is not searched.
					if (kvp.Value.mask == 0)
						continue;

					if (this.socket_ipv4 != null && (kvp.Value.mask & (InterfaceSearchMask.IPv4_Local | InterfaceSearchMask.IPv4_Site | InterfaceSearchMask.IPv4_Org)) != 0)
					{
						try
						{
							var v4p = kvp.Value.nif.GetIPProperties().GetIPv4Properties();
							// The IPv4 MulticastInterface option takes the interface index in
							// network byte order, while the IPv6 option takes the plain index.
							this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(v4p.Index));

							// One failed send skips the remaining groups of this family on this
							// NIC, because they share one try block.
							if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Local) != 0)
							{
								this.socket_ipv4.SendTo(buffer, new IPEndPoint(this.addr_ipv4_local, sendport));
								sent++;
							}
							if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Site) != 0)
							{
								this.socket_ipv4.SendTo(buffer, new IPEndPoint(this.addr_ipv4_site, sendport));
								sent++;
							}
							if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Org) != 0)
							{
								this.socket_ipv4.SendTo(buffer, new IPEndPoint(this.addr_ipv4_org, sendport));
								sent++;
							}
						}
						catch (Exception)
						{
						}
					}
					if (this.socket_ipv6 != null && (kvp.Value.mask & (InterfaceSearchMask.IPv6_Local | InterfaceSearchMask.IPv6_Site | InterfaceSearchMask.IPv6_Org)) != 0)
					{
						try
						{
							var v6p = kvp.Value.nif.GetIPProperties().GetIPv6Properties();
							this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, v6p.Index);

							if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Local) != 0)
							{
								this.socket_ipv6.SendTo(buffer, new IPEndPoint(this.addr_ipv6_local, sendport));
								sent++;
							}
							if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Site) != 0)
							{
								this.socket_ipv6.SendTo(buffer, new IPEndPoint(this.addr_ipv6_site, sendport));
								sent++;
							}
							if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Org) != 0)
							{
								this.socket_ipv6.SendTo(buffer, new IPEndPoint(this.addr_ipv6_org, sendport));
								sent++;
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			return sent;
		}

		/// <summary>
		/// Send ping packets
		/// </summary>
		/// <remarks>
		/// This function must be called inside a lock(NicStatusList)
		/// </remarks>
		void SendPing_NicStatusList_Locked()
		{
			// The IPv4 ping is 20 bytes: header 0–5, type 6, ClientId 7–12, family 13, address
			// 14–17 and port 18–19, big-endian. The IPv6 ping is 32 bytes, with a 16-byte address
			// at 14–29 and the port at 30–31.
			byte[] buffer_v4 = new byte[20];
			byte[] buffer_v6 = new byte[32];

			header.CopyTo(buffer_v4, 0);
			header.CopyTo(buffer_v6, 0);
			this.ClientId.CopyTo(buffer_v4, 7);
			this.ClientId.CopyTo(buffer_v6, 7);


			foreach (var ip in this.StaticProbeIPs)
			{
				try
				{
					// Do ipv4
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						// Presetup the buffers
						// Identify request
						buffer_v4[6] = (byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST;
						// ipv4
						buffer_v4[13] = (byte)EmNeMaNetworkFamily.AF_INET;
						// port number
						buffer_v4[18] = (byte)(this.port_ipv4 >> 8);
						// High byte first, so port 53230 (0xCFEE) is written as 0xCF, 0xEE.
						buffer_v4[19] = (byte)(this.port_ipv4);

						// Static probes carry the any address in the address field, while
						// multicast pings carry the group they are sent to.
						IPAddress.Any.GetAddressBytes().CopyTo(buffer_v4, 14);
						this.socket_ipv4.SendTo(buffer_v4, new IPEndPoint(ip, sendport));
					}
					else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
					{
						// ipv6
						buffer_v6[13] = (byte)EmNeMaNetworkFamily.AF_INET6;
						buffer_v6[6] = (byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST;
						buffer_v6[30] = (byte)(this.port_ipv6 >> 8);
						buffer_v6[31] = (byte)(this.port_ipv6);

						IPAddress.IPv6Any.GetAddressBytes().CopyTo(buffer_v6, 14);
						this.socket_ipv6.SendTo(buffer_v6, new IPEndPoint(ip, sendport));
					}
				}
				catch (Exception)
				{
				}
			}

			foreach (var kvp in this.NicStatusList)
			{
				if (kvp.Value.mask == 0)
					continue;

				if (this.socket_ipv4 != null && (kvp.Value.mask & (InterfaceSearchMask.IPv4_Local | InterfaceSearchMask.IPv4_Site | InterfaceSearchMask.IPv4_Org)) != 0)
				{
					try
					{
						// Presetup the buffers
						// Identify request
						buffer_v4[6] = (byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST;
						// ipv4
						buffer_v4[13] = (byte)EmNeMaNetworkFamily.AF_INET;
						// port number
						buffer_v4[18] = (byte)(this.port_ipv4 >> 8);
						buffer_v4[19] = (byte)(this.port_ipv4);

						var v4p = kvp.Value.nif.GetIPProperties().GetIPv4Properties();
						this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(v4p.Index));

						if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Local) != 0)
						{
							// The address field is rewritten before each send so each packet names
							// the group it targets.
							this.addr_ipv4_local.GetAddressBytes().CopyTo(buffer_v4, 14);
							this.socket_ipv4.SendTo(buffer_v4, new IPEndPoint(this.addr_ipv4_local, sendport));
						}
						if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Site) != 0)
						{
							this.addr_ipv4_site.GetAddressBytes().CopyTo(buffer_v4, 14);
							this.socket_ipv4.SendTo(buffer_v4, new IPEndPoint(this.addr_ipv4_site, sendport));
						}
						if ((kvp.Value.mask & InterfaceSearchMask.IPv4_Org) != 0)
						{
							this.addr_ipv4_org.GetAddressBytes().CopyTo(buffer_v4, 14);
							this.socket_ipv4.SendTo(buffer_v4, new IPEndPoint(this.addr_ipv4_org, sendport));
						}
					}
					catch (Exception)
					{
					}
				}
				if (this.socket_ipv6 != null && (kvp.Value.mask & (InterfaceSearchMask.IPv6_Local | InterfaceSearchMask.IPv6_Site | InterfaceSearchMask.IPv6_Org)) != 0)
				{
					try
					{
						// Presetup the buffers
						// ipv6
						buffer_v6[13] = (byte)EmNeMaNetworkFamily.AF_INET6;
						buffer_v6[6] = (byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST;
						buffer_v6[30] = (byte)(this.port_ipv6 >> 8);
						buffer_v6[31] = (byte)(this.port_ipv6);

						var v6p = kvp.Value.nif.GetIPProperties().GetIPv6Properties();
						this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, v6p.Index);

						if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Local) != 0)
						{
							this.addr_ipv6_local.GetAddressBytes().CopyTo(buffer_v6, 14);
							this.socket_ipv6.SendTo(buffer_v6, new IPEndPoint(this.addr_ipv6_local, sendport));
						}
						if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Site) != 0)
						{
							this.addr_ipv6_site.GetAddressBytes().CopyTo(buffer_v6, 14);
							this.socket_ipv6.SendTo(buffer_v6, new IPEndPoint(this.addr_ipv6_site, sendport));
						}
						if ((kvp.Value.mask & InterfaceSearchMask.IPv6_Org) != 0)
						{
							this.addr_ipv6_org.GetAddressBytes().CopyTo(buffer_v6, 14);
							this.socket_ipv6.SendTo(buffer_v6, new IPEndPoint(this.addr_ipv6_org, sendport));
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		#endregion
	}
}
