// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): AsnType, the base of every SNMP value, and the value types a device sends or
// FenroRa sets: Integer32, OctetString, Null, IpAddress, Counter32, Gauge32, TimeTicks and the
// SNMPv2 exceptions noSuchObject, noSuchInstance and endOfMibView (V2Error). Oid is in Oid.cs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace SnmpSharpNet
{
    public abstract class AsnType
    {
        /// <summary>
        /// The BER tag of the value, e.g. 0x02 for an integer.
        /// </summary>
        public byte Type { get; protected set; }

        /// <summary>
        /// The content bytes, without tag and length.
        /// </summary>
        internal abstract byte[] EncodeContent();

        public byte[] encode()
        {
            return Ber.Tlv(Type, EncodeContent());
        }

        /// <summary>
        /// Reads one value at pos and leaves pos behind it.
        /// </summary>
        internal static AsnType Decode(byte[] buffer, ref int pos, int end)
        {
            int length = Ber.ReadHeader(buffer, ref pos, end, out byte tag);
            int start = pos;
            pos += length;
            switch (tag)
            {
                case Ber.Integer: return new Integer32((int)Ber.IntegerValue(buffer, start, length));
                case Ber.OctetString:
                    byte[] data = new byte[length];
                    Array.Copy(buffer, start, data, 0, length);
                    return new OctetString(data);
                case Ber.Null: return new Null();
                case Ber.ObjectId: return Oid.FromContent(buffer, start, length);
                case Ber.IpAddress:
                    if (length != 4)
                    {
                        throw new FormatException("IpAddress of " + length + " bytes");
                    }
                    byte[] address = new byte[4];
                    Array.Copy(buffer, start, address, 0, 4);
                    return new IpAddress(new IPAddress(address));
                case Ber.Counter32: return new Counter32((uint)Ber.IntegerValue(buffer, start, length));
                case Ber.Gauge32: return new Gauge32((uint)Ber.IntegerValue(buffer, start, length));
                case Ber.TimeTicks: return new TimeTicks((uint)Ber.IntegerValue(buffer, start, length));
                case Ber.NoSuchObject:
                case Ber.NoSuchInstance:
                case Ber.EndOfMibView: return new V2Error(tag);
                default: throw new FormatException("Unsupported SNMP value type 0x" + tag.ToString("X2"));
            }
        }
    }

    public class Integer32 : AsnType
    {
        public int Value { get; set; }
        public Integer32(int value) { Type = Ber.Integer; Value = value; }
        internal override byte[] EncodeContent() { return Ber.IntegerContent(Value); }
        public override string ToString() { return Value.ToString(); }
    }

    /// <summary>
    /// Bytes, shown and built as UTF-8 text.
    /// </summary>
    public class OctetString : AsnType
    {
        private readonly byte[] data;
        public OctetString(byte[] data) { Type = Ber.OctetString; this.data = (byte[])data.Clone(); }
        public OctetString(string value) : this(Encoding.UTF8.GetBytes(value ?? "")) { }
        public byte[] ToArray() { return (byte[])data.Clone(); }
        internal override byte[] EncodeContent() { return ToArray(); }
        public override string ToString() { return Encoding.UTF8.GetString(data); }
    }

    /// <summary>
    /// The value of a variable binding in a request (GET asks for values, so sends none).
    /// </summary>
    public class Null : AsnType
    {
        public Null() { Type = Ber.Null; }
        internal override byte[] EncodeContent() { return new byte[0]; }
        public override string ToString() { return "Null"; }
    }

    public class IpAddress : AsnType
    {
        public IPAddress Value { get; }
        public IpAddress(IPAddress value) { Type = Ber.IpAddress; Value = value; }
        internal override byte[] EncodeContent() { return Value.GetAddressBytes(); }
        public override string ToString() { return Value.ToString(); }
    }

    /// <summary>
    /// The unsigned 32-bit application types, encoded as integers.
    /// </summary>
    public abstract class UInteger32 : AsnType
    {
        public uint Value { get; set; }
        protected UInteger32(byte type, uint value) { Type = type; Value = value; }
        internal override byte[] EncodeContent() { return Ber.IntegerContent(Value); }
        public override string ToString() { return Value.ToString(); }
    }

    public class Counter32 : UInteger32 { public Counter32(uint value) : base(Ber.Counter32, value) { } }

    public class Gauge32 : UInteger32 { public Gauge32(uint value) : base(Ber.Gauge32, value) { } }

    /// <summary>
    /// Hundredths of a second, e.g. sysUpTime.
    /// </summary>
    public class TimeTicks : UInteger32
    {
        public TimeTicks(uint value) : base(Ber.TimeTicks, value) { }
        public TimeSpan ToTimeSpan() { return TimeSpan.FromMilliseconds(Value * 10.0); }
    }

    /// <summary>
    /// An SNMPv2 agent's answer for a variable it has no value for (noSuchObject, noSuchInstance,
    /// endOfMibView).
    /// </summary>
    public class V2Error : AsnType
    {
        public V2Error(byte type) { Type = type; }
        internal override byte[] EncodeContent() { return new byte[0]; }
        public override string ToString()
        {
            switch (Type)
            {
                case Ber.NoSuchObject: return "noSuchObject";
                case Ber.NoSuchInstance: return "noSuchInstance";
                default: return "endOfMibView";
            }
        }

        public static V2Error NoSuchObject() { return new V2Error(Ber.NoSuchObject); }
        public static V2Error EndOfMibView() { return new V2Error(Ber.EndOfMibView); }
    }
}
