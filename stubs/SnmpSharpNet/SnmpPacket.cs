// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): the SNMP message, SEQUENCE { version, community, PDU }, as SnmpV2Packet (v2c
// requests, responses and traps, encoded and decoded) and SnmpV1TrapPacket (decoded only, so a
// receiver can recognise and skip v1 traps), and SnmpVersion.
using System;

namespace SnmpSharpNet
{
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1,
        Ver3 = 3,
    }

    public abstract class SnmpPacket
    {
        public SnmpVersion Version { get; protected set; }
        public OctetString Community { get; set; } = new OctetString("public");
        public Pdu Pdu { get; set; } = new Pdu();

        /// <summary>
        /// The version field of an encoded message, without decoding the rest.
        /// </summary>
        public static int GetProtocolVersion(byte[] buffer, int length)
        {
            int pos = 0;
            Ber.ReadHeader(buffer, ref pos, length, Ber.Sequence);
            return (int)Ber.ReadInteger(buffer, ref pos, length);
        }

        public byte[] encode()
        {
            return Ber.Tlv(Ber.Sequence, new[] {
                Ber.Tlv(Ber.Integer, Ber.IntegerContent((int)Version)),
                Community.encode(),
                Pdu.Encode() });
        }

        /// <summary>
        /// Decodes the first length bytes of buffer; throws FormatException for a message that is
        /// not of this packet's version or not well formed. Returns the bytes read.
        /// </summary>
        public int decode(byte[] buffer, int length)
        {
            int pos = 0;
            int end = Ber.ReadHeader(buffer, ref pos, length, Ber.Sequence);
            end += pos;
            int version = (int)Ber.ReadInteger(buffer, ref pos, end);
            if (version != (int)Version)
            {
                throw new FormatException("SNMP version " + version + " where " + (int)Version + " was expected");
            }
            AsnType community = AsnType.Decode(buffer, ref pos, end);
            Community = community as OctetString ?? throw new FormatException("SNMP community is not an octet string");
            Pdu = Pdu.Decode(buffer, ref pos, end);
            return pos;
        }
    }

    public class SnmpV2Packet : SnmpPacket
    {
        public SnmpV2Packet() { Version = SnmpVersion.Ver2; }
        public SnmpV2Packet(string community) : this() { Community = new OctetString(community); }
    }

    public class SnmpV1TrapPacket : SnmpPacket
    {
        public SnmpV1TrapPacket() { Version = SnmpVersion.Ver1; Pdu = new Pdu(PduType.V1Trap); }
    }
}
