using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace libemnema
{
	public partial class LibEmNeMa
	{
		/// <summary>
		/// Join the multicast groups if nessecary on a
		/// specific nic
		/// </summary>
		/// <remarks>
		/// This function must be called inside a lock(NicStatusList)
		/// </remarks>
		void JoinMulticastGroups_ipv4(NetworkInterface nif)
		{
			IPv4InterfaceProperties p4;

			try
			{
				p4 = nif.GetIPProperties().GetIPv4Properties();
				if (p4 == null)
					return;
			}
			catch
			{
				return;
			}

			MulticastOption mcast_local = new MulticastOption(this.addr_ipv4_local, p4.Index);
			MulticastOption mcast_site = new MulticastOption(this.addr_ipv4_site, p4.Index);
			MulticastOption mcast_org = new MulticastOption(this.addr_ipv4_org, p4.Index);

			try
			{
				// remove if existing
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcast_local);
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcast_site);
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcast_org);
			}
			catch
			{
			}

			// Join site-local multicast groups
			try
			{
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcast_local);
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcast_site);
				this.socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcast_org);
			}
			catch (SocketException)
			{
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Join the multicast groups if nessecary on a
		/// specific nic
		/// </summary>
		/// <remarks>
		/// This function must be called inside a lock(NicStatusList)
		/// </remarks>
		void JoinMulticastGroups_ipv6(NetworkInterface nif)
		{
			IPv6InterfaceProperties p6;

			try
			{
				p6 = nif.GetIPProperties().GetIPv6Properties();
			}
			catch
			{
				return;
			}

			if (p6 == null)
				return;


			IPv6MulticastOption mcast_local = new IPv6MulticastOption(this.addr_ipv6_local, p6.Index);
			IPv6MulticastOption mcast_site = new IPv6MulticastOption(this.addr_ipv6_site, p6.Index);
			IPv6MulticastOption mcast_org = new IPv6MulticastOption(this.addr_ipv6_org, p6.Index);

			try
			{
				// remove if existing
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, mcast_local);
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, mcast_site);
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, mcast_org);
			}
			catch
			{
			}

			// Join site-local multicast groups
			try
			{
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, mcast_local);
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, mcast_site);
				this.socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, mcast_org);
			}
			catch (SocketException)
			{
			}
			catch (Exception)
			{
			}
		}
	}
}
