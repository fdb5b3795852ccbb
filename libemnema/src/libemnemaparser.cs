/*
 * Turns decoded reply fields into device state. Identify replies create or update devices in
 * DeviceList on the invoker thread. IP config, route, download, resolver, log and upload results
 * look the device up by hardware address and pass it the data. Replies for unknown devices are
 * dropped. RemoveClient removes a device after a short delay on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace libemnema
{
	public partial class LibEmNeMa
	{
		#region Packet Handling

		/// <summary>
		/// Requests are even and replies odd; ParsePacket accepts only types with the low bit set,
		/// which admits the replies and LOG (5).
		/// </summary>
		internal enum PacketTypes
		{
			PACKET_TYPE_IDENTIFY_REQUEST = 2,
			PACKET_TYPE_IDENTIFY_REPLY = 3,
			PACKET_TYPE_LOG = 5,
			PACKET_TYPE_IPCONFIG_REQUEST = 6,
			PACKET_TYPE_IPCONFIG_REPLY = 7,
			PACKET_TYPE_ROUTE_REQUEST = 8,
			PACKET_TYPE_ROUTE_REPLY = 9,
			PACKET_TYPE_UPLOAD_CONFIG_REQUEST = 10,
			PACKET_TYPE_UPLOAD_CONFIG_ACK = 11,
			PACKET_TYPE_DOWNLOAD_CONFIG_REQUEST = 12,
			PACKET_TYPE_DOWNLOAD_CONFIG_REPLY = 13,
			PACKET_TYPE_RESOLV_CONF_REQUEST = 14,
			PACKET_TYPE_RESOLV_CONF_REPLY = 15
		};

		/// <summary>
		/// Per-interface flags: values 1, 2 and 4 select IPv4 groups and 16, 32 and 64 select IPv6
		/// groups; 0 means the interface is not searched.
		/// </summary>
		[Flags]
		public enum InterfaceSearchMask : int
		{
			IPv4_Local = 1,
			IPv4_Site = 2,
			IPv4_Org = 4,

			IPv6_Local = 16,
			IPv6_Site = 32,
			IPv6_Org = 64,

			// The names the network selection uses
			IPv4Ext = IPv4_Local, IPv4Net = IPv4_Site, IPv4All = IPv4_Org,
			IPv6Ext = IPv6_Local, IPv6Net = IPv6_Site, IPv6All = IPv6_Org
		}

		/// <summary>
		/// Waits 500 ms on a named thread, then removes the device on the invoker under the
		/// DeviceList lock. Both removals are guarded, so a device that is already gone is left
		/// alone, and any exception, including a missing invoker, is swallowed.
		/// </summary>
		public void RemoveClient(EmNeMaDevice Device)
		{
			string key = BitConverter.ToString(Device.HWAddr);
			new Thread(new ThreadStart(() =>
				{
					Thread.Sleep(500);
					try
					{
						InvokeWhenNeeded(() =>
						{
							lock (this.DeviceList)
							{
								if (this.DeviceListLookup.ContainsKey(key))
									this.DeviceListLookup.Remove(key);
								if (this.DeviceList.Contains(Device))
									this.DeviceList.Remove(Device);
							}
						});
					}
					catch { }
				}))
			{ Name = "EmNeMa remove client " + key }.Start();
		}

		/// <summary>
		/// Runs wholly on the invoker. A device matched by its hardware address text gets its basic
		/// info updated; otherwise a new device is added to DeviceList under its lock, which also
		/// fills DeviceListLookup. Either way the device ends up Online.
		/// </summary>
		void OnClientAppeared(byte[] addr, byte c, byte f, byte d, byte r, byte major, byte minor, byte patch, string label)
		{
			InvokeWhenNeeded(() =>
			{
				EmNeMaDevice device;
				if (this.DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))
				{
					device = this.DeviceListLookup[BitConverter.ToString(addr)];
					device.InvokeBasicInfoUpdated(c, f, d, r, major, minor, patch, label);
				}
				else
				{
					device = new EmNeMaDevice(this, addr, c, f, d, r, major, minor, patch, label);
					lock (this.DeviceList)
					{
						this.DeviceList.Add(device);
					}
				}
				device.Online = true;
			});
		}
		/// <summary>
		/// Replies are handled on the socket threads while the invoker thread adds and removes
		/// devices under the DeviceList lock, so the lookup is read under that lock as well.
		/// </summary>
		EmNeMaDevice FindDevice(byte[] addr)
		{
			lock (this.DeviceList)
			{
				this.DeviceListLookup.TryGetValue(BitConverter.ToString(addr), out EmNeMaDevice device);
				return device;
			}
		}

		/// <summary>
		/// Splits entrydata into entrycount records of EmNeMaDeviceIPNetwork.Length bytes, with
		/// record i starting at byte i × Length, so 3 entries cover bytes 0 to 3 × Length − 1. The
		/// list is sorted before hand-off, and a record that fails to parse drops the whole reply.
		/// </summary>
		public void OnClientIPConfig(byte[] addr, byte entrycount, byte[] entrydata)
		{
			var device = FindDevice(addr);
			if (device == null)
				return;
			try
			{
				List<EmNeMaDeviceIPNetwork> newlist = new List<EmNeMaDeviceIPNetwork>();
				for (int i = 0; i < entrycount; i++)
					newlist.Add(new EmNeMaDeviceIPNetwork(entrydata.Skip(i * EmNeMaDeviceIPNetwork.Length).Take(EmNeMaDeviceIPNetwork.Length).ToArray()));
				newlist.Sort();
				device.InvokeDeviceIPConfig(newlist);
			}
			catch (Exception) { }
		}
		/// <summary>
		/// Same record splitting and sorting as for IP config, using EmNeMaDeviceRoute.Length per
		/// route.
		/// </summary>
		public void OnClientRoute(byte[] addr, byte entrycount, byte[] entrydata)
		{
			var device = FindDevice(addr);
			if (device == null)
				return;
			try
			{
				List<EmNeMaDeviceRoute> newlist = new List<EmNeMaDeviceRoute>();
				for (int i = 0; i < entrycount; i++)
					newlist.Add(new EmNeMaDeviceRoute(entrydata.Skip(i * EmNeMaDeviceRoute.Length).Take(EmNeMaDeviceRoute.Length).ToArray()));
				newlist.Sort();
				device.InvokeDeviceRoutes(newlist);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// format selects the config layout; each layout accepts its exact size or one byte more,
		/// and any other format or size is ignored.
		/// </summary>
		public void OnClientDownloadConfigResult(byte[] addr, byte format, byte[] data)
		{
			// for legacy format
			if (format == 0x00)
			{
				if ((data.Length != 684) && (data.Length != (684+1)))
					return;
				var device = FindDevice(addr);
				if (device == null)
					return;
				try
				{
					device.InvokeDeviceConfig(new EmNeMaDeviceConfig(data));
				}
				catch (Exception) { }
			}
			// for v1 format
			else if (format == 0x01)
			{
				if ((data.Length != 1004) && (data.Length != (1004+1)))
					return;
				var device = FindDevice(addr);
				if (device == null)
					return;
				try
				{
					device.InvokeDeviceConfig(new EmNeMaDeviceConfigV1(data));
				}
				catch (Exception) { }
			}
		}

		public void OnClientResolvConf(byte[] addr, string config)
		{
			var device = FindDevice(addr);
			if (device == null)
				return;
			device.InvokeDeviceResolvConf(config);
		}

		public void OnClientLog(byte[] addr, uint serial, string source, string channel, string message)
		{
			var device = FindDevice(addr);
			if (device == null)
				return;
			device.Log(serial, source, channel, message);
		}

		/// <summary>
		/// Reached only for acks whose ClientId bytes matched this instance in ParsePacket.
		/// </summary>
		public void OnClientUploadConfigResult(byte[] addr, byte code)
		{
			var device = FindDevice(addr);
			if (device == null)
				return;
			EmNeMaDevice.UploadResultCode parsed = EmNeMaDevice.UploadResultCode.UnknownError;
			try
			{
				parsed = (EmNeMaDevice.UploadResultCode)code;
			}
			catch { }
			device.InvokeDeviceUploadResult(parsed);
		}

		#endregion

	}
}
