// Stand-in for an EmNeMa device (stubs/, tests only; not the device's firmware).
// It listens on 127.0.0.1:4322 (UDP), where LibEmNeMa sends when 127.0.0.1 is a static probe
// address, and answers from its own state in the byte layouts LibEmNeMa's parser reads:
// identify, IP config, routes, resolv.conf, config download and upload. A config uploaded to it
// is what the next download returns; Log sends a LOG packet to the client that last probed it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using libemnema;

namespace FenroRa.Stubs
{
	public sealed class EmNeMaDeviceStandIn : IDisposable
	{
		public const int Port = 4322;

		// Identity: MAC, model codes c/f/d/r, version major/minor/patch, label.
		public byte[] Mac = new byte[6];
		public byte[] Codes = new byte[4];
		public byte[] Version = new byte[3];
		public string Label = "";

		// State the status and config requests are answered from.
		public List<(string Name, IPAddress Address, byte Prefix)> Interfaces = new List<(string, IPAddress, byte)>();
		public List<(string Dev, IPAddress Dst, byte DstPrefix, IPAddress Gw, ushort Priority)> Routes = new List<(string, IPAddress, byte, IPAddress, ushort)>();
		public string ResolvConf = "";
		public byte ConfigFormat;
		public byte[] Config = new byte[EmNeMaDeviceConfig.Length];

		private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		private EndPoint client;
		private uint logSerial;

		public EmNeMaDeviceStandIn()
		{
			this.socket.Bind(new IPEndPoint(IPAddress.Loopback, Port));
			new Thread(Run) { IsBackground = true, Name = "EmNeMa stand-in" }.Start();
		}

		public void Dispose()
		{
			this.socket.Close();
		}

		private void Run()
		{
			byte[] buffer = new byte[2048];
			try
			{
				for (; ; )
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int length = this.socket.ReceiveFrom(buffer, ref from);
					byte[] reply = Answer(buffer, length, ref from);
					if (reply != null)
						this.socket.SendTo(reply, from);
				}
			}
			catch (Exception) { } // closed
		}

		private byte[] Reply(int type, int length)
		{
			byte[] r = new byte[length];
			Encoding.ASCII.GetBytes("EmNeMa").CopyTo(r, 0);
			r[6] = (byte)type;
			this.Mac.CopyTo(r, 7);
			return r;
		}

		/// <summary>
		/// Requests: "EmNeMa", type, client id at 7..12; the probe carries the reply address and
		/// port, the others the target MAC at 13..18, the upload its format and block from 19.
		/// </summary>
		private byte[] Answer(byte[] b, int n, ref EndPoint from)
		{
			if (n < 13 || Encoding.ASCII.GetString(b, 0, 6) != "EmNeMa")
				return null;
			if (b[6] == 2)
			{
				if (n < 20 || b[13] != 2)
					return null;
				byte[] ra = b.Skip(14).Take(4).ToArray();
				from = this.client = new IPEndPoint(ra.All(x => x == 0) ? ((IPEndPoint)from).Address : new IPAddress(ra), b[18] << 8 | b[19]);
				byte[] label = Encoding.ASCII.GetBytes(this.Label);
				byte[] r = Reply(3, 21 + label.Length);
				this.Codes.CopyTo(r, 13);
				this.Version.CopyTo(r, 17);
				r[20] = (byte)label.Length;
				label.CopyTo(r, 21);
				return r;
			}
			if (n < 19 || !b.Skip(13).Take(6).SequenceEqual(this.Mac))
				return null;
			switch (b[6])
			{
				case 6:
					{
						byte[] r = Reply(7, 15 + 34 * this.Interfaces.Count);
						r[14] = (byte)this.Interfaces.Count;
						for (int i = 0, o = 15; i < this.Interfaces.Count; i++, o += 34)
						{
							var nic = this.Interfaces[i];
							Encoding.ASCII.GetBytes(nic.Name).CopyTo(r, o);
							r[o + 16] = Family(nic.Address);
							r[o + 17] = nic.Prefix;
							nic.Address.GetAddressBytes().CopyTo(r, o + 18);
						}
						return r;
					}
				case 8:
					{
						byte[] r = Reply(9, 15 + 70 * this.Routes.Count);
						r[14] = (byte)this.Routes.Count;
						for (int i = 0, o = 15; i < this.Routes.Count; i++, o += 70)
						{
							var rt = this.Routes[i];
							Encoding.ASCII.GetBytes(rt.Dev).CopyTo(r, o);
							rt.Dst.GetAddressBytes().CopyTo(r, o + 16);
							if (rt.Gw != null)
							{
								rt.Gw.GetAddressBytes().CopyTo(r, o + 48);
								r[o + 69] = 1;
							}
							r[o + 64] = rt.DstPrefix;
							r[o + 66] = (byte)(rt.Priority >> 8);
							r[o + 67] = (byte)rt.Priority;
							r[o + 68] = Family(rt.Dst);
						}
						return r;
					}
				case 14:
					{
						byte[] text = Encoding.ASCII.GetBytes(this.ResolvConf);
						byte[] r = Reply(15, 13 + text.Length);
						text.CopyTo(r, 13);
						return r;
					}
				case 12:
					{
						byte[] r = Reply(13, 20 + this.Config.Length);
						Array.Copy(b, 7, r, 13, 6);
						r[19] = this.ConfigFormat;
						this.Config.CopyTo(r, 20);
						return r;
					}
				case 10:
					{
						if (n < 20)
							return null;
						byte format = b[19];
						var code = format > 1 ? EmNeMaDevice.UploadResultCode.WrongFormat
							: n - 20 != (format == 0 ? EmNeMaDeviceConfig.Length : EmNeMaDeviceConfigV1.Length) ? EmNeMaDevice.UploadResultCode.InvalidData
							: EmNeMaDevice.UploadResultCode.Ok;
						if (code == EmNeMaDevice.UploadResultCode.Ok)
						{
							this.ConfigFormat = format;
							this.Config = b.Skip(20).Take(n - 20).ToArray();
						}
						byte[] r = Reply(11, 20);
						Array.Copy(b, 7, r, 13, 6);
						r[19] = (byte)code;
						return r;
					}
			}
			return null;
		}

		private static byte Family(IPAddress a)
		{
			return (byte)(a.AddressFamily == AddressFamily.InterNetwork ? EmNeMaNetworkFamily.AF_INET : EmNeMaNetworkFamily.AF_INET6);
		}

		/// <summary>
		/// Sends a LOG packet (serial counting from 1) to the client that last probed; source and
		/// channel hold at most 15 characters.
		/// </summary>
		public void Log(string source, string channel, string message)
		{
			byte[] m = Encoding.ASCII.GetBytes(message);
			byte[] r = Reply(5, 49 + m.Length);
			uint serial = ++this.logSerial;
			r[13] = (byte)(serial >> 24);
			r[14] = (byte)(serial >> 16);
			r[15] = (byte)(serial >> 8);
			r[16] = (byte)serial;
			Encoding.ASCII.GetBytes(source).CopyTo(r, 17);
			Encoding.ASCII.GetBytes(channel).CopyTo(r, 33);
			m.CopyTo(r, 49);
			this.socket.SendTo(r, this.client);
		}
	}
}
