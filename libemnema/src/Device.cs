/*
 * Converts a device's network settings, routes and interface addresses between fixed-size byte
 * records and objects. EmNeMaDeviceConfig reads a packed IPv4 block, then an IPv6 block, then two
 * mode bytes, and CopyTo writes fields back at the same offsets. EmNeMaDeviceRoute and
 * EmNeMaDeviceIPNetwork each parse one record that starts with a NUL-terminated 16-byte device
 * name. Both implement IComparable, so lists of them sort by family first and then by their own
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace libemnema {
	/// <summary>
	/// Holds up to four addresses, one gateway, three name servers and four search strings per
	/// family, plus one mode byte per family. The arrays are always allocated at these fixed counts
	/// so that slot i maps to a fixed offset in the byte record.
	/// </summary>
	public class EmNeMaDeviceConfig {
		public const int LIBEMNEMA_ENGINE_0_ADDR_COUNT = 4;
		public const int LIBEMNEMA_ENGINE_0_NS_COUNT = 3;
		public const int LIBEMNEMA_ENGINE_0_SEARCH_COUNT = 4;
		public const int LIBEMNEMA_ENGINE_0_SEARCH_LENGTH = 63;
		/// <summary>
		/// IPv4 mode is stored as one raw byte; casting an unknown byte keeps its number even if no
		/// name below matches it.
		/// </summary>
		public enum IPv4_Modes {
			Disabled = 0,
			DHCP = 1,
			Static = 2,
			LinkLocal = 8,
		};
		/// <summary>
		/// Each value is LinkLocal (8) combined with one of the low bits 1, 2 or 4.
		/// </summary>
		public enum IPv6_Modes {
			LinkLocal = 8,
			LinkLocal_StateFull = 9,
			LinkLocal_Static = 10,
			LinkLocal_StateLess = 12,
			// The names the config display uses
			LinkLocal_StateFul = LinkLocal_StateFull,
			LinkLocal_StateInfo = LinkLocal_StateLess,
		};
		/// <summary>
		/// Worked sizes: LengthV4 = 20 + 4 + 12 + 256 + 1 = 293 and LengthV6 = 68 + 16 + 48 + 256 +
		/// 1 = 389, so Length = 293 + 389 + 2 = 684.
		/// </summary>
		private const int LengthV4 = 20 + 4 + (3 * 4) + 4 * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1) + 1;
		private const int LengthV6 = (LIBEMNEMA_ENGINE_0_ADDR_COUNT * 17) + 16 + (LIBEMNEMA_ENGINE_0_NS_COUNT * 16)
			+ LIBEMNEMA_ENGINE_0_SEARCH_COUNT * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1) + 1;
		public const int Length = LengthV4 + LengthV6 + 2;

		//IPv4
		public IPAddress IPv4_Gateway;
		public IPAddress[] IPv4_Addresses;
		public byte[] IPv4_Prefixes;
		public IPAddress[] IPv4_NameServers;
		public string[] IPv4_NameSearches;
		public IPv4_Modes IPv4_Mode;

		//IPv6
		public IPAddress IPv6_Gateway;
		public IPAddress[] IPv6_Addresses;
		public byte[] IPv6_Prefixes;
		public IPAddress[] IPv6_NameServers;
		public string[] IPv6_NameSearches;
		public IPv6_Modes IPv6_Mode;

		/// <summary>
		/// The default config uses the unspecified address in every slot, DHCP for IPv4 and
		/// LinkLocal_StateLess for IPv6; the search strings stay null.
		/// </summary>
		public EmNeMaDeviceConfig() {
			IPv4_Addresses = new IPAddress[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			for (int i = 0; i < IPv4_Addresses.Count(); ++i) IPv4_Addresses[i] = IPAddress.Any;
			IPv4_Gateway = IPAddress.Any;
			IPv4_Prefixes = new byte[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv4_NameServers = new IPAddress[LIBEMNEMA_ENGINE_0_NS_COUNT];
			for (int i = 0; i < IPv4_NameServers.Count(); ++i) IPv4_NameServers[i] = IPAddress.Any;
			IPv4_NameSearches = new string[LIBEMNEMA_ENGINE_0_SEARCH_COUNT];

			IPv6_Addresses = new IPAddress[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			for (int i = 0; i < IPv6_Addresses.Count(); ++i) IPv6_Addresses[i] = IPAddress.IPv6Any;
			IPv6_Gateway = IPAddress.IPv6Any;
			IPv6_Prefixes = new byte[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv6_NameServers = new IPAddress[LIBEMNEMA_ENGINE_0_NS_COUNT];
			for (int i = 0; i < IPv6_NameServers.Count(); ++i) IPv6_NameServers[i] = IPAddress.IPv6Any;
			IPv6_NameSearches = new string[LIBEMNEMA_ENGINE_0_SEARCH_COUNT];

			IPv4_Mode = IPv4_Modes.DHCP;
			IPv6_Mode = IPv6_Modes.LinkLocal_StateLess;
		}

		/// <summary>
		/// Walks data with pos in the same order CopyTo writes. The IPv4 block is 16 address bytes,
		/// 4 prefix bytes, a 4-byte gateway, 12 name-server bytes and four 64-byte search slots;
		/// the IPv6 block mirrors it with 16-byte addresses.
		/// </summary>
		public EmNeMaDeviceConfig(byte[] data) {
			IPv4_Addresses = new IPAddress[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv4_Prefixes = new byte[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv4_NameServers = new IPAddress[LIBEMNEMA_ENGINE_0_NS_COUNT];
			IPv4_NameSearches = new string[LIBEMNEMA_ENGINE_0_SEARCH_COUNT];
			IPv6_Addresses = new IPAddress[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv6_Prefixes = new byte[LIBEMNEMA_ENGINE_0_ADDR_COUNT];
			IPv6_NameServers = new IPAddress[LIBEMNEMA_ENGINE_0_NS_COUNT];
			IPv6_NameSearches = new string[LIBEMNEMA_ENGINE_0_SEARCH_COUNT];

			int pos = 0;

			// The indices are absolute because pos is still 0 here. A slot counts only when its
			// prefix byte is 1–32. Otherwise the address becomes Any and the prefix stays 0.
			for (int i = 0; i < LIBEMNEMA_ENGINE_0_ADDR_COUNT; ++i) {
				if (data[16 + i] != 0 && data[16 + i] <= 32) {
					IPv4_Prefixes[i] = data[16 + i];
					IPv4_Addresses[i] = new IPAddress(data.Skip(i * 4).Take(4).ToArray());
				}
				else {
					IPv4_Addresses[i] = IPAddress.Any;
				}
			}
			pos += 20;

			IPv4_Gateway = new IPAddress(data.Skip(pos).Take(4).ToArray());
			pos += 4;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_NS_COUNT; ++i)
				IPv4_NameServers[i] = new IPAddress(data.Skip(pos + i * 4).Take(4).ToArray());
			pos += 12;

			// Each search slot is 64 bytes wide. Slot i starts at pos + i*64.
			for (int i = 0; i < LIBEMNEMA_ENGINE_0_SEARCH_COUNT; ++i) {
				int j = 0;
				// The scan stops at the first NUL, so "lan\0…" gives j = 3 and the string "lan". A
				// slot with no NUL yields all 64 bytes, since j runs to 63 inclusive.
				for (; j <= LIBEMNEMA_ENGINE_0_SEARCH_LENGTH; ++j)
					if (data[pos + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1) + j] == 0) {
						break;
					}
				IPv4_NameSearches[i] = new string(Encoding.ASCII.GetChars(data, pos + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1), j));
			}
			pos += LIBEMNEMA_ENGINE_0_SEARCH_COUNT * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1);

			// The IPv6 prefix bytes sit after the four 16-byte addresses, at pos + 64 + i. A slot
			// is taken only when its prefix is 1–128.
			for (int i = 0; i < LIBEMNEMA_ENGINE_0_ADDR_COUNT; ++i) {
				if (data[pos + LIBEMNEMA_ENGINE_0_ADDR_COUNT * 16 + i] != 0 && data[pos + LIBEMNEMA_ENGINE_0_ADDR_COUNT * 16 + i] <= 128) {
					IPv6_Prefixes[i] = data[pos + LIBEMNEMA_ENGINE_0_ADDR_COUNT * 16 + i];
					IPv6_Addresses[i] = new IPAddress(data.Skip(pos + i * 16).Take(16).ToArray());
				}
				else {
					IPv6_Addresses[i] = IPAddress.IPv6Any;
				}
			}
			// 68 = 64 address bytes plus the 4 prefix bytes.
			pos += LIBEMNEMA_ENGINE_0_ADDR_COUNT * 17;

			IPv6_Gateway = new IPAddress(data.Skip(pos).Take(16).ToArray());
			pos += 16;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_NS_COUNT; ++i)
				IPv6_NameServers[i] = new IPAddress(data.Skip(pos + i * 16).Take(16).ToArray());
			pos += LIBEMNEMA_ENGINE_0_NS_COUNT * 16;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_SEARCH_COUNT; ++i) {
				int j = 0;
				for (; j <= LIBEMNEMA_ENGINE_0_SEARCH_LENGTH; ++j)
					if (data[pos + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1) + j] == 0) {
						break;
					}
				IPv6_NameSearches[i] = new string(Encoding.ASCII.GetChars(data, pos + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1), j));
			}
			pos += LIBEMNEMA_ENGINE_0_SEARCH_COUNT * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1);

			// The mode bytes are cast without a range check.
			IPv4_Mode = (IPv4_Modes)data[pos++];
			IPv6_Mode = (IPv6_Modes)data[pos++];
		}

		/// <summary>
		/// Writes this config into data starting at offset. data must have room for the whole
		/// record after offset. Unset slots (unspecified address or zero prefix) and unspecified
		/// gateways or name servers are skipped, not zeroed, so the caller's buffer contents remain
		/// there.
		/// </summary>
		public virtual void CopyTo(byte[] data, int offset) {
			for (int i = 0; i < LIBEMNEMA_ENGINE_0_ADDR_COUNT; ++i)
				if (!IPv4_Addresses[i].Equals(IPAddress.Any) && IPv4_Prefixes[i] != 0) {
					IPv4_Addresses[i].GetAddressBytes().CopyTo(data, offset + i * 4);
					data[16 + i + offset] = IPv4_Prefixes[i];
				}
			offset += 20;

			if (!IPv4_Gateway.Equals(IPAddress.Any)) IPv4_Gateway.GetAddressBytes().CopyTo(data, offset);
			offset += 4;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_NS_COUNT; ++i)
				if (!IPv4_NameServers[i].Equals(IPAddress.Any)) IPv4_NameServers[i].GetAddressBytes().CopyTo(data, offset + i * 4);
			offset += 12;

			// A null search entry is written as empty; strings longer than 64 bytes overrun into the next
			// slot or field.
			for (int i = 0; i < LIBEMNEMA_ENGINE_0_SEARCH_COUNT; ++i)
				Encoding.ASCII.GetBytes(IPv4_NameSearches[i] ?? "").CopyTo(data, offset + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1));
			offset += LIBEMNEMA_ENGINE_0_SEARCH_COUNT * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1);

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_ADDR_COUNT; ++i)
				if (!IPv6_Addresses[i].Equals(IPAddress.IPv6Any) && IPv6_Prefixes[i] != 0) {
					IPv6_Addresses[i].GetAddressBytes().CopyTo(data, offset + i * 16);
					// The prefix byte for slot i goes after the 64 address bytes of the IPv6
					// block, mirroring how the parser reads it.
					data[64 + i + offset] = IPv6_Prefixes[i];
				}
			offset += LIBEMNEMA_ENGINE_0_ADDR_COUNT * 17;

			if (!IPv6_Gateway.Equals(IPAddress.IPv6Any)) IPv6_Gateway.GetAddressBytes().CopyTo(data, offset);
			offset += 16;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_NS_COUNT; ++i)
				if (!IPv6_NameServers[i].Equals(IPAddress.Any)) IPv6_NameServers[i].GetAddressBytes().CopyTo(data, offset + i * 16);
			offset += LIBEMNEMA_ENGINE_0_NS_COUNT * 16;

			for (int i = 0; i < LIBEMNEMA_ENGINE_0_SEARCH_COUNT; ++i)
				Encoding.ASCII.GetBytes(IPv6_NameSearches[i] ?? "").CopyTo(data, offset + i * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1));
			offset += LIBEMNEMA_ENGINE_0_SEARCH_COUNT * (LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1);

			// The two mode bytes close the record and must stay in this order to match the parsing
			// constructor.
			data[offset++] = (byte)IPv4_Mode;
			data[offset++] = (byte)IPv6_Mode;
		}
	}

	/// <summary>
	/// One routing entry with optional source, destination and gateway. Its wire record is 70
	/// bytes: name at 0, dst at 16, src at 32, gw at 48, then dst prefix, src prefix, a two-byte
	/// priority, family and a gateway flag at bytes 64–69.
	/// </summary>
	public class EmNeMaDeviceRoute : IComparable<EmNeMaDeviceRoute> {
		public const int Length = 16 + 16 + 16 + 16 + 2 + 2 + 2;
		public string DeviceName { get; set; }
		public byte srcprefix { get; set; }

		private IPAddress _gw;
		private IPAddress _src;
		private IPAddress _dst;

		/// <summary>
		/// Passing the IPAddress.Any or IPAddress.IPv6Any instance itself stores null. The same
		/// rule applies to dst and gw.
		/// </summary>
		public IPAddress src {
			get {
				return _src;
			}
			set {
				if (value != null && (value == IPAddress.Any || value == IPAddress.IPv6Any))
					value = null;

				_src = value;
			}
		}
		public byte dstprefix { get; set; }
		public IPAddress dst {
			get {
				return _dst;
			}
			set {
				if (value != null && (value == IPAddress.Any || value == IPAddress.IPv6Any))
					value = null;

				_dst = value;
			}
		}
		public ushort priority { get; set; }
		public IPAddress gw {
			get {
				return _gw;
			}
			set {
				if (value != null && (value == IPAddress.Any || value == IPAddress.IPv6Any))
					value = null;

				_gw = value;
			}
		}
		public EmNeMaNetworkFamily family { get; set; }


		public EmNeMaDeviceRoute(EmNeMaNetworkFamily family, string DeviceName, IPAddress src, byte srcprefix, IPAddress dst, byte dstprefix, UInt16 priority, IPAddress gw) {
			this.family = family;
			this.DeviceName = DeviceName;
			this.src = src;
			this.srcprefix = srcprefix;
			this.dst = dst;
			this.dstprefix = dstprefix;
			this.gw = gw;
			this.priority = priority;
		}

		/// <summary>
		/// Throws ArgumentException when the record is shorter than 70 bytes, the name has no NUL
		/// within 16 bytes, the family is neither AF_INET nor AF_INET6, or a prefix exceeds 32 or
		/// 128.
		/// </summary>
		public EmNeMaDeviceRoute(byte[] addr) {
			if (addr.Length < Length) throw new System.ArgumentException("Invalid length on route");

			int len = 0;
			for (; len < 16; ++len)
				if (addr[len] == 0) {
					break;
				}
			// A name must be 15 characters or fewer so that a NUL fits in the 16-byte field.
			if (len == 16) throw new System.ArgumentException("Invalid device name in route");
			this.DeviceName = Encoding.ASCII.GetString(addr, 0, len);

			// The family byte is read first because it decides whether 4 or 16 bytes are taken
			// from each address field.
			family = (EmNeMaNetworkFamily)addr[16 + 16 + 16 + 16 + 4];

			if (family == EmNeMaNetworkFamily.AF_INET) {
				dstprefix = addr[16 + 16 + 16 + 16];
				if (dstprefix != 0) dst = new IPAddress(addr.Skip(16).Take(4).ToArray());

				srcprefix = addr[16 + 16 + 16 + 16 + 1];
				if (srcprefix != 0) src = new IPAddress(addr.Skip(16 + 16).Take(4).ToArray());

				// Byte 69 is a presence flag for the gateway, since a zero prefix cannot mark it
				// as it does for dst and src.
				if (addr[16 + 16 + 16 + 16 + 5] != 0) gw = new IPAddress(addr.Skip(16 + 16 + 16).Take(4).ToArray());
			} else if (family == EmNeMaNetworkFamily.AF_INET6) {
				dstprefix = addr[16 + 16 + 16 + 16];
				if (dstprefix != 0) dst = new IPAddress(addr.Skip(16).Take(16).ToArray());

				srcprefix = addr[16 + 16 + 16 + 16 + 1];
				if (srcprefix != 0) src = new IPAddress(addr.Skip(16 + 16).Take(16).ToArray());

				if (addr[16 + 16 + 16 + 16 + 5] != 0) gw = new IPAddress(addr.Skip(16 + 16 + 16).Take(16).ToArray());
			} else throw new System.ArgumentException("Invalid address family");

			// Priority is big-endian; bytes 0x01 0x2C give 300.
			priority = (ushort)((addr[16 + 16 + 16 + 16 + 2] << 8) | addr[16 + 16 + 16 + 16 + 3]);

			// The prefix limits are checked only after the addresses are built, so a bad prefix
			// still throws but only after the parsing work is done.
			if (family == EmNeMaNetworkFamily.AF_INET) {
				if (srcprefix > 32) throw new System.ArgumentException("Invalid IPv4 srcprefix");
				if (dstprefix > 32) throw new System.ArgumentException("Invalid IPv4 dstprefix");
			} else if (family == EmNeMaNetworkFamily.AF_INET6) {
				if (srcprefix > 128) throw new System.ArgumentException("Invalid IPv6 srcprefix");
				if (dstprefix > 128) throw new System.ArgumentException("Invalid IPv6 dstprefix");
			}
		}

		/// <summary>
		/// Orders routes by family, then ascending destination prefix, then ascending source
		/// prefix, then descending priority. Ties are broken by destination bytes, source bytes and
		/// gateway.
		/// </summary>
		public int CompareTo(EmNeMaDeviceRoute other) {
			if (family > other.family) return 1;
			else if (family < other.family) return -1;

			if (dstprefix < other.dstprefix) return -1;
			else if (dstprefix > other.dstprefix) return 1;

			if (srcprefix < other.srcprefix) return -1;
			else if (srcprefix > other.srcprefix) return 1;

			// Higher priority sorts first: 200 vs 100 returns -1.
			if (priority > other.priority) return -1;
			else if (priority < other.priority) return 1;

			if (dstprefix != 0) {
				var srccmp = dst.GetAddressBytes();
				var srccmp2 = other.dst.GetAddressBytes();
				for (int i = 0; i < srccmp.Length; ++i) {
					if (srccmp[i] > srccmp2[i]) return 1;
					if (srccmp[i] < srccmp2[i]) return -1;
				}
			}

			if (srcprefix != 0) {
				var srccmp = src.GetAddressBytes();
				var srccmp2 = other.src.GetAddressBytes();
				for (int i = 0; i < srccmp.Length; ++i) {
					if (srccmp[i] > srccmp2[i]) return 1;
					if (srccmp[i] < srccmp2[i]) return -1;
				}
			}

			// A route without a gateway sorts before one with a gateway. Two routes without
			// gateways compare equal at this step.
			if (gw != null) {
				if (other.gw != null) {
					var gwcmp = gw.GetAddressBytes();
					var gwcmp2 = other.gw.GetAddressBytes();
					for (int i = 0; i < gwcmp.Length; ++i) {
						if (gwcmp[i] > gwcmp2[i]) return 1;
						if (gwcmp[i] < gwcmp2[i]) return -1;
					}
				} else return 1;
			} else {
				if (other.gw != null) return -1;
			}

			return 0;
		}

		public override String ToString() {
			String r = "";
			if (srcprefix != 0) r += " src " + src.ToString() + "/" + srcprefix;
			if (dstprefix != 0) r += " dst " + dst.ToString() + "/" + dstprefix;
			if (gw != null) r += " via " + gw.ToString();
			if (priority != 0) r += " priority " + priority;
			r += " dev " + DeviceName;
			return r;
		}
	}

	/// <summary>
	/// One address assigned to a device. Its 34-byte record is the 16-byte name, a family byte at
	/// 16, a prefix byte at 17 and the address from byte 18.
	/// </summary>
	public class EmNeMaDeviceIPNetwork : IComparable<EmNeMaDeviceIPNetwork> {
		public const int Length = 16 + 2 + 16;
		public EmNeMaNetworkFamily family { get; set; }
		public string DeviceName { get; set; }
		public byte Prefix { get; set; }
		public IPAddress ipaddress { get; set; }
		/// <summary>
		/// IPAddress and ipaddress read and write the same stored value.
		/// </summary>
		public IPAddress IPAddress { get { return ipaddress; } set { ipaddress = value; } }

		public EmNeMaDeviceIPNetwork(IPAddress ipaddress, byte Prefix, string DeviceName) {
			this.ipaddress = ipaddress;
			this.Prefix = Prefix;
			this.DeviceName = DeviceName;
		}

		/// <summary>
		/// Throws ArgumentException on a short buffer, a name with no NUL in 16 bytes, an unknown
		/// family, or a prefix over 32 or 128.
		/// </summary>
		public EmNeMaDeviceIPNetwork(byte[] addr) {
			if (addr.Length < Length) throw new System.ArgumentException("Invalid length on address");

			int len = 0;
			for (; len < 16; ++len)
				if (addr[len] == 0) {
					break;
				}
			if (len == 16) throw new System.ArgumentException("Invalid device name in IP-address");
			this.DeviceName = Encoding.ASCII.GetString(addr, 0, len);

			family = (EmNeMaNetworkFamily)addr[16];
			if (family == EmNeMaNetworkFamily.AF_INET)
				this.ipaddress = new IPAddress(addr.Skip(18).Take(4).ToArray());
			else if (family == EmNeMaNetworkFamily.AF_INET6)
				this.ipaddress = new IPAddress(addr.Skip(18).Take(16).ToArray());
			else throw new System.ArgumentException("Invalid address family");

			if (family == EmNeMaNetworkFamily.AF_INET) {
				if (addr[16 + 1] > 32) throw new System.ArgumentException("Invalid IPv4 prefix");
				Prefix = addr[16 + 1];
			} else if (family == EmNeMaNetworkFamily.AF_INET6) {
				if (addr[16 + 1] > 128) throw new System.ArgumentException("Invalid IPv6 prefix");
				Prefix = addr[16 + 1];
			}
		}

		/// <summary>
		/// Sorts by family, then by device name using string.CompareTo, then by address bytes.
		/// </summary>
		public int CompareTo(EmNeMaDeviceIPNetwork other) {
			if (family > other.family) return 1;
			else if (family < other.family) return -1;

			int cmp;
			if ((cmp = DeviceName.CompareTo(other.DeviceName)) != 0) return cmp;

			var cmparr = ipaddress.GetAddressBytes();
			var cmparr2 = other.ipaddress.GetAddressBytes();
			for (int i = 0; i < cmparr.Length; ++i) {
				if (cmparr[i] > cmparr2[i]) return 1;
				if (cmparr[i] < cmparr2[i]) return -1;
			}

			// A longer prefix sorts first: this.Prefix 24 against other.Prefix 16 gives 16 - 24 =
			// -8.
			return (other.Prefix - this.Prefix);
		}

		public override String ToString() {
			return ipaddress.ToString() + "/" + Prefix + " " + DeviceName;
		}
	}
}
