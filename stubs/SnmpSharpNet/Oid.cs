// Replacement for the outside library SnmpSharpNet (stubs/, own code written from FenroRa's
// callers): Oid, an SNMP object identifier. It is parsed from dotted text, grows by one arc with
// +, compares arc by arc (so it can key a SortedDictionary), tells whether it is the root of
// another, and is also a value type (a trap's snmpTrapOID.0 carries one).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SnmpSharpNet
{
    public class Oid : AsnType, IComparable
    {
        private readonly uint[] arcs;

        public Oid(uint[] arcs)
        {
            Type = Ber.ObjectId;
            this.arcs = (uint[])arcs.Clone();
        }

        /// <summary>
        /// "1.3.6.1.2.1.1.5.0"; a leading dot is allowed.
        /// </summary>
        public Oid(string value)
            : this(value.Trim().TrimStart('.').Split('.').Select(uint.Parse).ToArray())
        {
        }

        public int Length { get { return arcs.Length; } }

        public uint[] ToArray() { return (uint[])arcs.Clone(); }

        /// <summary>
        /// A new Oid with one more arc: a table column plus a row index addresses one cell.
        /// </summary>
        public static Oid operator +(Oid oid, uint arc)
        {
            uint[] longer = new uint[oid.arcs.Length + 1];
            oid.arcs.CopyTo(longer, 0);
            longer[oid.arcs.Length] = arc;
            return new Oid(longer);
        }

        /// <summary>
        /// True when this Oid is leaf or begins leaf.
        /// </summary>
        public bool IsRootOf(Oid leaf)
        {
            if (leaf == null || leaf.arcs.Length < arcs.Length)
            {
                return false;
            }
            for (int i = 0; i < arcs.Length; i++)
            {
                if (arcs[i] != leaf.arcs[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Arc by arc; an Oid comes before the longer ones it is the root of.
        /// </summary>
        public int CompareTo(object obj)
        {
            Oid other = (Oid)obj;
            for (int i = 0; i < Math.Min(arcs.Length, other.arcs.Length); i++)
            {
                if (arcs[i] != other.arcs[i])
                {
                    return arcs[i].CompareTo(other.arcs[i]);
                }
            }
            return arcs.Length.CompareTo(other.arcs.Length);
        }

        public override bool Equals(object obj)
        {
            return obj is Oid other && other.arcs.SequenceEqual(arcs);
        }

        public override int GetHashCode()
        {
            int hash = arcs.Length;
            foreach (uint arc in arcs)
            {
                hash = hash * 31 + (int)arc;
            }
            return hash;
        }

        public override string ToString()
        {
            return ToString(arcs, 0);
        }

        /// <summary>
        /// The arcs from startIndex on, dotted: ({1,3,6,1}, 2) is "6.1".
        /// </summary>
        public static string ToString(uint[] arcs, int startIndex)
        {
            return string.Join(".", arcs.Skip(startIndex));
        }

        /// <summary>
        /// The first two arcs share one subidentifier (40 * a + b); each subidentifier is base 128,
        /// high bit set on all but its last byte.
        /// </summary>
        internal override byte[] EncodeContent()
        {
            if (arcs.Length < 2)
            {
                throw new FormatException("An object identifier needs at least two arcs");
            }
            List<byte> content = new List<byte>();
            List<uint> subidentifiers = new List<uint> { arcs[0] * 40 + arcs[1] };
            subidentifiers.AddRange(arcs.Skip(2));
            foreach (uint subidentifier in subidentifiers)
            {
                int at = content.Count;
                uint rest = subidentifier;
                content.Insert(at, (byte)(rest & 0x7F));
                for (rest >>= 7; rest != 0; rest >>= 7)
                {
                    content.Insert(at, (byte)(0x80 | (rest & 0x7F)));
                }
            }
            return content.ToArray();
        }

        internal static Oid FromContent(byte[] buffer, int offset, int length)
        {
            List<uint> arcs = new List<uint>();
            uint subidentifier = 0;
            for (int i = offset; i < offset + length; i++)
            {
                subidentifier = (subidentifier << 7) | (uint)(buffer[i] & 0x7F);
                if ((buffer[i] & 0x80) == 0)
                {
                    if (arcs.Count == 0)
                    {
                        uint first = Math.Min(subidentifier / 40, 2);
                        arcs.Add(first);
                        arcs.Add(subidentifier - first * 40);
                    }
                    else
                    {
                        arcs.Add(subidentifier);
                    }
                    subidentifier = 0;
                }
            }
            return new Oid(arcs.ToArray());
        }
    }
}
