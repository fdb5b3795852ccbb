// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): the BER (ASN.1 basic encoding rules) tag-length-value reader and writer the value
// types, PDUs and packets below share.
using System;
using System.Collections.Generic;

namespace SnmpSharpNet
{
    internal static class Ber
    {
        public const byte Integer = 0x02, OctetString = 0x04, Null = 0x05, ObjectId = 0x06, Sequence = 0x30;
        public const byte IpAddress = 0x40, Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43;
        public const byte NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82;

        /// <summary>
        /// Tag, length (short form below 128, else 0x8n and n big-endian bytes), then the content.
        /// </summary>
        public static byte[] Tlv(byte tag, byte[] content)
        {
            List<byte> buffer = new List<byte> { tag };
            int length = content.Length;
            if (length < 0x80)
            {
                buffer.Add((byte)length);
            }
            else
            {
                List<byte> lengthBytes = new List<byte>();
                for (; length > 0; length >>= 8)
                {
                    lengthBytes.Insert(0, (byte)length);
                }
                buffer.Add((byte)(0x80 | lengthBytes.Count));
                buffer.AddRange(lengthBytes);
            }
            buffer.AddRange(content);
            return buffer.ToArray();
        }

        public static byte[] Tlv(byte tag, IEnumerable<byte[]> parts)
        {
            List<byte> content = new List<byte>();
            foreach (byte[] part in parts)
            {
                content.AddRange(part);
            }
            return Tlv(tag, content.ToArray());
        }

        /// <summary>
        /// Two's complement in as few bytes as keep the sign: 200 is 00 C8, -129 is FF 7F.
        /// </summary>
        public static byte[] IntegerContent(long value)
        {
            List<byte> content = new List<byte>();
            while (true)
            {
                content.Insert(0, (byte)value);
                if (value >= -128 && value <= 127)
                {
                    return content.ToArray();
                }
                value >>= 8;
            }
        }

        public static long IntegerValue(byte[] buffer, int offset, int length)
        {
            if (length < 1 || length > 8)
            {
                throw new FormatException("BER integer of " + length + " bytes");
            }
            long value = (sbyte)buffer[offset];
            for (int i = 1; i < length; i++)
            {
                value = (value << 8) | buffer[offset + i];
            }
            return value;
        }

        /// <summary>
        /// Reads a tag and length at pos, leaves pos at the content and returns the content length,
        /// which must end within end.
        /// </summary>
        public static int ReadHeader(byte[] buffer, ref int pos, int end, out byte tag)
        {
            if (pos + 2 > end)
            {
                throw new FormatException("BER header beyond the end of the data");
            }
            tag = buffer[pos++];
            int length = buffer[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                if (count < 1 || count > 3 || pos + count > end)
                {
                    throw new FormatException("BER length of " + count + " bytes");
                }
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[pos++];
                }
            }
            if (pos + length > end)
            {
                throw new FormatException("BER content beyond the end of the data");
            }
            return length;
        }

        public static int ReadHeader(byte[] buffer, ref int pos, int end, byte expectedTag)
        {
            int length = ReadHeader(buffer, ref pos, end, out byte tag);
            if (tag != expectedTag)
            {
                throw new FormatException("BER tag 0x" + tag.ToString("X2") + " where 0x" + expectedTag.ToString("X2") + " was expected");
            }
            return length;
        }

        public static long ReadInteger(byte[] buffer, ref int pos, int end)
        {
            int length = ReadHeader(buffer, ref pos, end, Integer);
            long value = IntegerValue(buffer, pos, length);
            pos += length;
            return value;
        }
    }
}
