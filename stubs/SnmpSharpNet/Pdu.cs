// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): variable bindings (Vb, VbCollection), the PDU types and Pdu, the request, response
// or trap inside a packet, with its BER encoding and decoding.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SnmpSharpNet
{
    /// <summary>
    /// One variable binding: an Oid and its value (Null in a GET request).
    /// </summary>
    public class Vb
    {
        public Oid Oid { get; set; }
        public AsnType Value { get; set; }
        public Vb(Oid oid) : this(oid, new Null()) { }
        public Vb(Oid oid, AsnType value) { Oid = oid; Value = value; }
    }

    public class VbCollection : IEnumerable<Vb>
    {
        private readonly List<Vb> items = new List<Vb>();
        public int Count { get { return items.Count; } }
        public Vb this[int index] { get { return items[index]; } }
        public void Add(Vb vb) { items.Add(vb); }
        public void Add(Oid oid) { items.Add(new Vb(oid)); }
        public void Add(Oid oid, AsnType value) { items.Add(new Vb(oid, value)); }
        public IEnumerator<Vb> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public enum PduType : byte
    {
        Get = 0xA0,
        GetNext = 0xA1,
        Response = 0xA2,
        Set = 0xA3,
        V1Trap = 0xA4,
        GetBulk = 0xA5,
        Inform = 0xA6,
        V2Trap = 0xA7,
        Report = 0xA8,
    }

    public class Pdu
    {
        /// <summary>
        /// sysUpTime.0 and snmpTrapOID.0, the two bindings every SNMPv2 trap begins with.
        /// </summary>
        public static readonly Oid SysUpTimeOid = new Oid("1.3.6.1.2.1.1.3.0");
        public static readonly Oid TrapObjectIdOid = new Oid("1.3.6.1.6.3.1.1.4.1.0");

        /// <summary>
        /// The PduType as its tag byte.
        /// </summary>
        public byte Type { get; set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }

        /// <summary>
        /// For a trap, the bindings after sysUpTime.0 and snmpTrapOID.0, which are held in
        /// TrapSysUpTime and TrapObjectID.
        /// </summary>
        public VbCollection VbList { get; } = new VbCollection();

        /// <summary>
        /// SNMPv2 trap: the value of snmpTrapOID.0; SNMPv1 trap: the enterprise.
        /// </summary>
        public Oid TrapObjectID { get; set; }
        public TimeTicks TrapSysUpTime { get; set; }

        public Pdu() : this(PduType.Get) { }
        public Pdu(PduType type) { Type = (byte)type; }

        internal byte[] Encode()
        {
            List<byte[]> bindings = new List<byte[]>();
            if (Type == (byte)PduType.V2Trap || Type == (byte)PduType.Inform)
            {
                bindings.Add(EncodeVb(new Vb(SysUpTimeOid, TrapSysUpTime ?? new TimeTicks(0))));
                bindings.Add(EncodeVb(new Vb(TrapObjectIdOid, TrapObjectID)));
            }
            foreach (Vb vb in VbList)
            {
                bindings.Add(EncodeVb(vb));
            }
            return Ber.Tlv(Type, new[] {
                Ber.Tlv(Ber.Integer, Ber.IntegerContent(RequestId)),
                Ber.Tlv(Ber.Integer, Ber.IntegerContent(ErrorStatus)),
                Ber.Tlv(Ber.Integer, Ber.IntegerContent(ErrorIndex)),
                Ber.Tlv(Ber.Sequence, bindings) });
        }

        private static byte[] EncodeVb(Vb vb)
        {
            return Ber.Tlv(Ber.Sequence, new[] { vb.Oid.encode(), vb.Value.encode() });
        }

        /// <summary>
        /// Reads the PDU at pos. An SNMPv1 trap carries enterprise, agent address, generic and
        /// specific trap numbers and a time stamp where other PDUs carry request id and error.
        /// </summary>
        internal static Pdu Decode(byte[] buffer, ref int pos, int end)
        {
            int length = Ber.ReadHeader(buffer, ref pos, end, out byte tag);
            if (tag < (byte)PduType.Get || tag > (byte)PduType.Report)
            {
                throw new FormatException("Unknown PDU type 0x" + tag.ToString("X2"));
            }
            end = pos + length;
            Pdu pdu = new Pdu((PduType)tag);
            if (tag == (byte)PduType.V1Trap)
            {
                pdu.TrapObjectID = (Oid)AsnType.Decode(buffer, ref pos, end);
                AsnType.Decode(buffer, ref pos, end); // agent address
                Ber.ReadInteger(buffer, ref pos, end); // generic trap
                Ber.ReadInteger(buffer, ref pos, end); // specific trap
                pdu.TrapSysUpTime = (TimeTicks)AsnType.Decode(buffer, ref pos, end);
            }
            else
            {
                pdu.RequestId = (int)Ber.ReadInteger(buffer, ref pos, end);
                pdu.ErrorStatus = (int)Ber.ReadInteger(buffer, ref pos, end);
                pdu.ErrorIndex = (int)Ber.ReadInteger(buffer, ref pos, end);
            }
            int bindingsEnd = Ber.ReadHeader(buffer, ref pos, end, Ber.Sequence);
            bindingsEnd += pos;
            while (pos < bindingsEnd)
            {
                int vbEnd = Ber.ReadHeader(buffer, ref pos, bindingsEnd, Ber.Sequence);
                vbEnd += pos;
                AsnType oid = AsnType.Decode(buffer, ref pos, vbEnd);
                if (!(oid is Oid))
                {
                    throw new FormatException("A variable binding must begin with an object identifier");
                }
                Vb vb = new Vb((Oid)oid, AsnType.Decode(buffer, ref pos, vbEnd));
                if (tag == (byte)PduType.V2Trap || tag == (byte)PduType.Inform)
                {
                    if (pdu.VbList.Count == 0 && pdu.TrapSysUpTime == null && vb.Oid.Equals(SysUpTimeOid) && vb.Value is TimeTicks)
                    {
                        pdu.TrapSysUpTime = (TimeTicks)vb.Value;
                        continue;
                    }
                    if (pdu.VbList.Count == 0 && pdu.TrapObjectID == null && vb.Oid.Equals(TrapObjectIdOid) && vb.Value is Oid)
                    {
                        pdu.TrapObjectID = (Oid)vb.Value;
                        continue;
                    }
                }
                pdu.VbList.Add(vb);
            }
            return pdu;
        }
    }
}
