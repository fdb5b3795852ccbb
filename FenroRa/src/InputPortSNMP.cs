/*
 * Builds one matrix input port backed by SNMP. The constructor creates five SNMP hardware
 * instances and gives each its input-table column OID with the port id appended. It does the same
 * for the user-name OID. Setting Customname locally sends a label set request only when the label
 * differs from the last one seen. SetCustomName updates the label without a request. SetName
 * relabels the hardware instances so their requests carry readable names. ResetExtEqualizer swaps
 * in a fresh external equalizer at the same OID.
 */
using CaldaDor;
using static CaldaDor.Matrix;
using SnmpSharpNet;

namespace FenroRa
{
    using static FenroRa.SNMPObject;

    internal class InputPortSNMP : InputPort
    {
        public Oid NameUser_oid;
        private SNMPRequestSetString SetString;
        private HardwareType None;
        private uint id;

        public InputPortSNMP(uint id, HardwareType None, SNMPRequestSetString CallbackString) : base(
            id, "", "",
            new HardwareTypeInstanceSNMP("", None, CallbackString),
            new HardwareTypeInstanceSNMP("", None, CallbackString),
            new HardwareTypeInstanceSNMP("", None, CallbackString),
            new HardwareTypeInstanceSNMP("", None, CallbackString),
            new HardwareTypeInstanceSNMP("", None, CallbackString))
        {
            SetString = CallbackString;
            // Appending id to the column OID selects this port's row, so port 3 uses the user-name
            // column with 3 as the last sub-identifier.
            NameUser_oid = Oids.matrix.inputTable.NameUser_oid + id;
            this.None = None;
            // Kept so ResetExtEqualizer can rebuild the equalizer's OID later.
            this.id = Id;
            ((HardwareTypeInstanceSNMP)ExtEqualizer).Oid = Oids.matrix.inputTable.ExtEqualizerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)ExtReclocker).Oid = Oids.matrix.inputTable.ExtReclockerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)IntEqualizer).Oid = Oids.matrix.inputTable.IntEqualizerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)IntReclocker).Oid = Oids.matrix.inputTable.IntReclockerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)Analyzer).Oid = Oids.matrix.inputTable.AnalyzerParameters_oid + id;
        }

        /// <summary>
        /// HW is stored as given; its Oid and Name are not changed here.
        /// </summary>
        public void SetExtEqualizer(HardwareTypeInstance HW)
        {
            ExtEqualizer = HW; NotifyPropertyChanged("ExtEqualizer");
        }

        public void ResetExtEqualizer()
        {
            // The new instance is named with the bare port Name rather than the "Equalizer input
            // port" label. It keeps that name until SetName is called with a different value.
            ExtEqualizer = new HardwareTypeInstanceSNMP(Name, None, SetString); ((HardwareTypeInstanceSNMP)ExtEqualizer).Oid = Oids.matrix.inputTable.ExtEqualizerParameters_oid + this.id; NotifyPropertyChanged("ExtEqualizer");
        }

        /// <summary>
        /// Last label passed through the setter; the setter compares against it to decide whether
        /// to send.
        /// </summary>
        string _Customname = "";

        public override string Customname
        {
            get
            {
                return base.Customname;
            }
            set
            {
                // A request goes out only when the label changes, but base.Customname is updated
                // in every case.
                if (_Customname != value) SetString("Set the label for input port " + Name, NameUser_oid, value);
                _Customname = value;
                base.Customname = value;
            }
        }

        public void SetName(string value)
        {
            // An unchanged name returns early, so the hardware labels are left as they are.
            if (Name == value) return;
            Name = value;
            if (ExtEqualizer is HardwareTypeInstanceSNMP) ((HardwareTypeInstanceSNMP)ExtEqualizer).Name = "Equalizer input port " + Name;
            if (ExtReclocker is HardwareTypeInstanceSNMP) ((HardwareTypeInstanceSNMP)ExtReclocker).Name = "Reclocker input port " + Name;
            if (IntEqualizer is HardwareTypeInstanceSNMP) ((HardwareTypeInstanceSNMP)IntEqualizer).Name = "Internal Cable Driver input port " + Name;
            if (IntEqualizer is HardwareTypeInstanceSNMP) ((HardwareTypeInstanceSNMP)IntReclocker).Name = "Internal Reclocker input port " + Name;
            if (IntEqualizer is HardwareTypeInstanceSNMP) ((HardwareTypeInstanceSNMP)Analyzer).Name = "Analyzer input port " + Name;
        }

        public void SetCustomName(string value)
        {
            // Setting _Customname first makes the setter's comparison equal, so assigning
            // Customname sends no set request.
            _Customname = value;
            Customname = value;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the callback and OID here comes before the base disposal.
            SetString = null;
            NameUser_oid = null;
            base.Dispose(disposing);
        }

    }
}
