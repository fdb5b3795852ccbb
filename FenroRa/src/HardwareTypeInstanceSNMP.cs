/*
 * Mirrors a hardware type instance's value to an SNMP agent. When an item in Parameters is
 * replaced, it sends the current Value, labelled with Name, to its Oid through the SetString
 * callback. ValueFromSNMP raises IgnoreChanges while it assigns Value, so collection changes
 * raised during that assignment are not sent back. Dispose detaches the collection handler once,
 * then defers to the base.
 */
using CaldaDor;
using libemnema;
using System.Collections.Specialized;
using static CaldaDor.Matrix;
using static FenroRa.SNMPObject;
using SnmpSharpNet;

namespace FenroRa
{
    internal class HardwareTypeInstanceSNMP : HardwareTypeInstance
    {
        public string Name { get; set; }
        public Oid Oid { get; set; }
        private SNMPRequestSetString SetString;
        /// <summary>
        /// Set only while ValueFromSNMP runs; while it is true, Parameters_CollectionChanged sends
        /// nothing.
        /// </summary>
        private bool IgnoreChanges;
        private bool disposed;

        public HardwareTypeInstanceSNMP(string Name, HardwareType InitialHardwareType, Oid OidValue, SNMPRequestSetString SetString) : base(InitialHardwareType)
        {
            this.Name = Name;
            this.Oid = OidValue;
            this.SetString = SetString;
            this.Parameters.CollectionChanged += Parameters_CollectionChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (Parameters != null)
                {
                    Parameters.CollectionChanged -= Parameters_CollectionChanged;
                }
                disposed = true;
            }
            base.Dispose(disposing);
        }

        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IgnoreChanges) return;

            // Only Replace sends a request; Add, Remove, Move and Reset are ignored. The whole
            // current Value is sent, not just the replaced item.
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                SetString("New parameters for " + Name, Oid, Value);
            }
        }

        /// <summary>
        /// Oid starts null here; InputPortSNMP assigns it right after construction.
        /// </summary>
        public HardwareTypeInstanceSNMP(string Name, HardwareType InitialHardwareType, SNMPRequestSetString SetString) : this(Name, InitialHardwareType, null, SetString)
        { }

        public void ValueFromSNMP(string value)
        {
            IgnoreChanges = true;
            Value=value;
            IgnoreChanges = false;
        }
    }
}
