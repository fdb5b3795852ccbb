using System.Text;

namespace libemnema {
	/// <summary>
	/// Config format 1: the format 0 block (684 bytes), then four NTP server names and the
	/// hostname, each in a 64-byte NUL-terminated slot: 684 + 5 × 64 = 1004 bytes.
	/// </summary>
	public class EmNeMaDeviceConfigV1 : EmNeMaDeviceConfig {
		public const int NTP_COUNT = 4;
		private const int SlotLength = LIBEMNEMA_ENGINE_0_SEARCH_LENGTH + 1;
		public new const int Length = EmNeMaDeviceConfig.Length + (NTP_COUNT + 1) * SlotLength;

		public string[] NTPServers;
		public string Hostname;

		public EmNeMaDeviceConfigV1() {
			NTPServers = new string[NTP_COUNT];
			for (int i = 0; i < NTP_COUNT; ++i) NTPServers[i] = "";
			Hostname = "";
		}

		public EmNeMaDeviceConfigV1(byte[] data) : base(data) {
			NTPServers = new string[NTP_COUNT];
			for (int i = 0; i < NTP_COUNT; ++i) NTPServers[i] = ReadSlot(data, EmNeMaDeviceConfig.Length + i * SlotLength);
			Hostname = ReadSlot(data, EmNeMaDeviceConfig.Length + NTP_COUNT * SlotLength);
		}

		private static string ReadSlot(byte[] data, int pos) {
			int j = 0;
			while (j < SlotLength && data[pos + j] != 0) ++j;
			return Encoding.ASCII.GetString(data, pos, j);
		}

		/// <summary>
		/// Like the base, the caller passes a zeroed buffer of at least offset+Length bytes.
		/// </summary>
		public override void CopyTo(byte[] data, int offset) {
			base.CopyTo(data, offset);
			for (int i = 0; i < NTP_COUNT; ++i)
				Encoding.ASCII.GetBytes(NTPServers[i]).CopyTo(data, offset + EmNeMaDeviceConfig.Length + i * SlotLength);
			Encoding.ASCII.GetBytes(Hostname).CopyTo(data, offset + EmNeMaDeviceConfig.Length + NTP_COUNT * SlotLength);
		}
	}
}
