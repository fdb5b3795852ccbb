namespace libemnema
{
	/// <summary>
	/// memcmp/memchr on byte arrays, as the packet parser uses them.
	/// </summary>
	internal static class ByteArrayExtenders
	{
		/// <summary>
		/// Returns -1, 0 or 1 at the first differing byte. Both ranges must lie inside their arrays.
		/// </summary>
		public static int MemCmp(this byte[] buffer1, int offset1, byte[] buffer2, int offset2, int length)
		{
			for (int i = 0; i < length; i++)
			{
				int c = buffer1[offset1 + i] - buffer2[offset2 + i];
				if (c < 0) return -1;
				if (c > 0) return 1;
			}
			return 0;
		}

		/// <summary>
		/// Returns the position of data relative to offset, which is the length of a
		/// NUL-terminated field, or -1 if it is not within length bytes.
		/// </summary>
		public static int MemChr(this byte[] buffer, int offset, byte data, int length)
		{
			for (int i = 0; i < length; i++)
				if (buffer[offset + i] == data) return i;
			return -1;
		}
	}
}
