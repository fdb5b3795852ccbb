/*
 * Keeps a live model of one SNMP matrix unit's routing, ports and module types, built from the
 * values the device reports. Each reported value first goes to the base SNMPObject. It is then
 * matched by its column OID (all arcs but the last) against the Columns table, whose handler
 * applies it to the port or hardware type named by that last arc. Ports and hardware types are
 * created on their first value and kept sorted by id. Writes from the ports leave through the
 * device's SetString and SetInteger. The matrix's "Have" flags, raised once per module kind, are
 * forwarded as the device's own property changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using CaldaDor;
using SnmpSharpNet;
using static CaldaDor.Matrix;

namespace FenroRa
{
    /// <summary>
    /// A BTF1 unit with firmware older than 0.1, which the program reaches over SNMP: besides what
    /// every SNMPObject has, its routing matrix and ports, read from the input and output tables
    /// of SNMPObject.Oids.matrix and set through the write queue by the SNMP ports, and the types
    /// of their modules, read from Oids.hardwareTypeTable.
    /// </summary>
    public class SNMPObjectBTF1x : SNMPObject, IMatrixAvailable, IInputPorts, IOutputPorts
    {
        /// <summary>
        /// Built in the constructor before DetectionThread_Start, because ValueFromDevice and every
        /// port property dereference it.
        /// </summary>
        readonly SNMPMatrix _MatrixSwitch;

        public SNMPObjectBTF1x(Dispatcher eventInvoker, string Input)
            : base(eventInvoker, "BTF1", Input)
        {
            _MatrixSwitch = new SNMPMatrix(this);
            // The views of IInputPorts/IOutputPorts listen to the device for the Have* flags.
            _MatrixSwitch.PropertyChanged += (s, e) => { if (e.PropertyName.StartsWith("Have")) NotifyPropertyChanged(e.PropertyName); };
            DetectionThread_Start();
        }

        public static SNMPObjectBTF1x NewWithDefaults(TornetraDeviceManager Manager)
        {
            // NewWithDefaults and Deserialize differ only in the Input text handed to the base
            // constructor.
            return new SNMPObjectBTF1x(Manager.Dispatcher, "");
        }

        public static SNMPObjectBTF1x Deserialize(TornetraDeviceManager Manager, string Input)
        {
            return new SNMPObjectBTF1x(Manager.Dispatcher, Input);
        }

        /// <summary>
        /// Names every OID of SNMPObject.Oids by its place there, e.g. "matrix.inputTable.NameUser",
        /// so the trap receiver shows port 3's label as "matrix.inputTable.NameUser.3".
        /// </summary>
        public static void PopulateOidNames(SNMPTrapReceiver.OidDecoder Decoder)
        {
            // Starts the walk at Oids with an empty prefix, so top-level fields get bare names and
            // nested ones get dotted paths.
            PopulateOidNames(Decoder, typeof(Oids), "");
        }

        static void PopulateOidNames(SNMPTrapReceiver.OidDecoder Decoder, Type Group, string Prefix)
        {
            // Only public static fields whose value is an Oid are named; any other field is
            // skipped. Every "_oid" in the field name is removed, so NameUser_oid under
            // matrix.inputTable becomes "matrix.inputTable.NameUser".
            foreach (FieldInfo Field in Group.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (Field.GetValue(null) is Oid oid)
                    Decoder.Add(oid, Prefix + Field.Name.Replace("_oid", ""));
            // Recurses into nested types, adding "Nested." to the prefix at each level, so groups
            // of any depth are covered.
            foreach (Type Nested in Group.GetNestedTypes())
                PopulateOidNames(Decoder, Nested, Prefix + Nested.Name + ".");
        }

        #region Values from the device
        /// <summary>
        /// What a value in each table column does to the port of its row (the last arc).
        /// </summary>
        static readonly Dictionary<Oid, Action<SNMPMatrix, uint, AsnType>> Columns = new Dictionary<Oid, Action<SNMPMatrix, uint, AsnType>>
        {
            { Oids.matrix.inputTable.Name_oid, (m, id, v) => m.InputPortForce(id).SetName(v.ToString()) },
            { Oids.matrix.inputTable.NameUser_oid, (m, id, v) => m.InputPortForce(id).SetCustomName(v.ToString()) },
            { Oids.matrix.inputTable.ExtEqualizerParameters_oid, (m, id, v) => m.Module(m.InputPortForce(id).ExtEqualizer, v) },
            { Oids.matrix.inputTable.ExtEqualizerType_oid, (m, id, v) => m.ModuleType(m.InputPortForce(id).ExtEqualizer, v, "HaveInputExtEq", m.InputPortForce(id).ResetExtEqualizer) },
            { Oids.matrix.inputTable.ExtReclockerParameters_oid, (m, id, v) => m.Module(m.InputPortForce(id).ExtReclocker, v) },
            { Oids.matrix.inputTable.ExtReclockerType_oid, (m, id, v) => m.ModuleType(m.InputPortForce(id).ExtReclocker, v, "HaveInputExtRc") },
            { Oids.matrix.inputTable.IntEqualizerParameters_oid, (m, id, v) => m.Module(m.InputPortForce(id).IntEqualizer, v) },
            { Oids.matrix.inputTable.IntEqualizerType_oid, (m, id, v) => m.ModuleType(m.InputPortForce(id).IntEqualizer, v, "HaveInputIntEq") },
            { Oids.matrix.inputTable.IntReclockerParameters_oid, (m, id, v) => m.Module(m.InputPortForce(id).IntReclocker, v) },
            { Oids.matrix.inputTable.IntReclockerType_oid, (m, id, v) => m.ModuleType(m.InputPortForce(id).IntReclocker, v, "HaveInputIntRc") },
            { Oids.matrix.inputTable.AnalyzerParameters_oid, (m, id, v) => m.Module(m.InputPortForce(id).Analyzer, v) },
            { Oids.matrix.inputTable.AnalyzerType_oid, (m, id, v) => m.ModuleType(m.InputPortForce(id).Analyzer, v, "HaveInputAnalyzer") },
            { Oids.matrix.outputTable.Name_oid, (m, id, v) => m.OutputPortForce(id).SetName(v.ToString()) },
            { Oids.matrix.outputTable.NameUser_oid, (m, id, v) => m.OutputPortForce(id).SetCustomName(v.ToString()) },
            { Oids.matrix.outputTable.InputPort_oid, (m, id, v) => m.OutputPortForce(id).SetSourceFromSNMP(m.InputPortOrNull(v)) },
            { Oids.matrix.outputTable.SyncSelection_oid, (m, id, v) => { m.OutputPortForce(id).SetSyncSelectionFromSNMP(m.InputPortOrNull(v)); m.Have("HaveOutputSyncSource"); } },
            { Oids.matrix.outputTable.IntReclockerParameters_oid, (m, id, v) => m.Module(m.OutputPortForce(id).IntReclocker, v) },
            { Oids.matrix.outputTable.IntReclockerType_oid, (m, id, v) => m.ModuleType(m.OutputPortForce(id).IntReclocker, v, "HaveOutputIntRc") },
            { Oids.matrix.outputTable.IntCableDriverParameters_oid, (m, id, v) => m.Module(m.OutputPortForce(id).IntCableDriver, v) },
            { Oids.matrix.outputTable.IntCableDriverType_oid, (m, id, v) => m.ModuleType(m.OutputPortForce(id).IntCableDriver, v, "HaveOutputIntCD") },
            { Oids.matrix.outputTable.ExtReclockerParameters_oid, (m, id, v) => m.Module(m.OutputPortForce(id).ExtReclocker, v) },
            { Oids.matrix.outputTable.ExtReclockerType_oid, (m, id, v) => m.ModuleType(m.OutputPortForce(id).ExtReclocker, v, "HaveOutputExtRc") },
            { Oids.matrix.outputTable.ExtCableDriverParameters_oid, (m, id, v) => m.Module(m.OutputPortForce(id).ExtCableDriver, v) },
            { Oids.matrix.outputTable.ExtCableDriverType_oid, (m, id, v) => m.ModuleType(m.OutputPortForce(id).ExtCableDriver, v, "HaveOutputExtCD", m.OutputPortForce(id).ResetExtCableDriver) },
            { Oids.matrix.outputTable.AutoSourceParameters_oid, (m, id, v) => { m.OutputPortForce(id).SetAutoSourceParametersFromSNMP(v.ToString()); m.Have("HaveAutomaticChangeover"); } },
            { Oids.hardwareTypeTable.Name_oid, (m, id, v) => m.HardwareTypeForce(id).Name = v.ToString() },
        };

        /// <summary>
        /// Example: the OID inputTable.NameUser plus the arc 3 is stripped to inputTable.NameUser,
        /// found in Columns, and applied as matrix, id 3, value, which sets input port 3's custom
        /// name.
        /// </summary>
        protected override void ValueFromDevice(Oid oid, AsnType value)
        {
            // The base sees every value first, even those this class handles too.
            base.ValueFromDevice(oid, value);
            uint[] Arcs = oid.ToArray();
            // The length check keeps the stripped OID non-empty. The column lookup is tried before
            // the hardware parameter match.
            if (Arcs.Length > 1 && Columns.TryGetValue(new Oid(Arcs.Take(Arcs.Length - 1).ToArray()), out Action<SNMPMatrix, uint, AsnType> Apply))
                Apply(_MatrixSwitch, Arcs[Arcs.Length - 1], value);
            else if (Arcs.Length > 2 && Oids.hardwareTypeTable.Parameter_oid.Equals(new Oid(Arcs.Take(Arcs.Length - 2).ToArray())))
            {
                // A split limited to 2 keeps every later ';' in the second part. "a;b;c" gives "a"
                // and "b;c", and text with no ';' gives an empty second part.
                string[] Specification = value.ToString().Split(new char[] { ';' }, 2);
                _MatrixSwitch.HardwareTypeForce(Arcs[Arcs.Length - 2]).SetParameterSpecification(Arcs[Arcs.Length - 1], Specification[0], (Specification.Length > 1) ? Specification[1] : "");
            }
        }
        #endregion

        #region Matrix and ports
        public CaldaDor.Matrix MatrixSwitch { get { return _MatrixSwitch; } }
        public ReadOnlyObservableCollection<InputPort> InputPorts { get { return _MatrixSwitch.InputPorts; } }
        public ReadOnlyObservableCollection<OutputPort> OutputPorts { get { return _MatrixSwitch.OutputPorts; } }
        /// <summary>
        /// These four flags are Matrix properties that Have sets. The other Have flags exist only
        /// in the Haves set and are announced by name through NotifyPropertyChanged, which the
        /// constructor forwards.
        /// </summary>
        public bool HaveInputExtEq { get { return _MatrixSwitch.HaveInputExtEq; } }
        public bool HaveInputExtRc { get { return _MatrixSwitch.HaveInputExtRc; } }
        public bool HaveInputIntEq { get { return _MatrixSwitch.HaveInputIntEq; } }
        public bool HaveInputIntRc { get { return _MatrixSwitch.HaveInputIntRc; } }
        public bool HaveInputAnalyzer { get { return _MatrixSwitch.Has("HaveInputAnalyzer"); } }
        public bool HaveOutputIntRc { get { return _MatrixSwitch.Has("HaveOutputIntRc"); } }
        public bool HaveOutputIntCD { get { return _MatrixSwitch.Has("HaveOutputIntCD"); } }
        public bool HaveOutputExtRc { get { return _MatrixSwitch.Has("HaveOutputExtRc"); } }
        public bool HaveOutputExtCD { get { return _MatrixSwitch.Has("HaveOutputExtCD"); } }
        public bool HaveAutomaticChangeover { get { return _MatrixSwitch.Has("HaveAutomaticChangeover"); } }
        public bool HaveOutputSyncSource { get { return _MatrixSwitch.Has("HaveOutputSyncSource"); } }
        /// <summary>
        /// The unit always has a matrix, whether or not any port has been reported yet.
        /// </summary>
        public bool HaveMatrix { get { return true; } }

        /// <summary>
        /// A view showing ports subscribes like any other: the device then polls.
        /// </summary>
        public void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
        {
            // Maps the two booleans onto SubscriptionFlags. For example, true and false give
            // InputPorts | None, which is InputPorts alone.
            SetSubscription(owner, (SubScribeInputPorts ? SubscriptionFlags.InputPorts : SubscriptionFlags.None) | (SubScribeOutputPorts ? SubscriptionFlags.OutputPorts : SubscriptionFlags.None));
        }

        /// <summary>
        /// The matrix as the device reports it: a port exists from the first value of its row, and
        /// a kind of module from the first value of its column.
        /// </summary>
        internal class SNMPMatrix : CaldaDor.Matrix, IMatrixSources
        {
            readonly SNMPObjectBTF1x Parent;
            /// <summary>
            /// Id 1 is the "None" type. Every new port starts with it, and IsModule treats it as no
            /// module.
            /// </summary>
            readonly HardwareType None = new HardwareType(1, "None");
            /// <summary>
            /// Registering None under its id in the constructor makes HardwareTypeForce(1) return
            /// that same instance rather than a second "None".
            /// </summary>
            readonly Dictionary<uint, HardwareType> HardwareTypes = new Dictionary<uint, HardwareType>();
            /// <summary>
            /// Names of Have flags already raised, so each flag is announced at most once and never
            /// withdrawn.
            /// </summary>
            readonly HashSet<string> Haves = new HashSet<string>();

            public SNMPMatrix(SNMPObjectBTF1x Parent)
            {
                this.Parent = Parent;
                HardwareTypes[None.Id] = None;
            }

            /// <summary>
            /// The type with this id, made empty on first use; the hardware type table fills in its
            /// name and parameters (as TelnetObject.HardwareTypeForce).
            /// </summary>
            internal HardwareType HardwareTypeForce(uint id)
            {
                if (!HardwareTypes.TryGetValue(id, out HardwareType Type))
                    HardwareTypes[id] = Type = new HardwareType(id);
                return Type;
            }

            internal InputPortSNMP InputPortForce(uint id)
            {
                InputPort port = RealInputPorts.FirstOrDefault(p => p.Id == id);
                if (port == null)
                {
                    port = new InputPortSNMP(id, None, Parent.SetString);
                    // The number of ports with a smaller id is the insert index, which keeps the
                    // list sorted. With ids 1, 2 and 5 present, id 4 has two smaller ids and goes
                    // in at index 2, between 2 and 5.
                    RealInputPorts.Insert(RealInputPorts.Count(p => p.Id < id), port);
                }
                return (InputPortSNMP)port;
            }

            internal OutputPortSNMP OutputPortForce(uint id)
            {
                OutputPort port = RealOutputPorts.FirstOrDefault(p => p.Id == id);
                if (port == null)
                {
                    // Output ports also get the input list and this matrix as sources, so a source
                    // or sync selection can name any known input.
                    port = new OutputPortSNMP(id, None, Parent.SetString, Parent.SetInteger, InputPorts, this);
                    RealOutputPorts.Insert(RealOutputPorts.Count(p => p.Id < id), port);
                }
                return (OutputPortSNMP)port;
            }

            /// <summary>
            /// The input whose id the value holds; 0 is none.
            /// </summary>
            internal InputPort InputPortOrNull(AsnType Value)
            {
                // The value's text must parse as an unsigned integer. Any other id forces that
                // input into existence, so an output can point at an input whose own row has not
                // arrived yet.
                uint id = uint.Parse(Value.ToString());
                return (id == 0) ? null : InputPortForce(id);
            }

            internal void Module(HardwareTypeInstance Module, AsnType Value)
            {
                (Module as HardwareTypeInstanceSNMP)?.ValueFromSNMP(Value.ToString());
            }

            /// <summary>
            /// A null type also counts as no module.
            /// </summary>
            static bool IsModule(HardwareType Type) { return Type != null && Type.Id != 1; }

            /// <summary>
            /// A module's type from its type column: as on the telnet unit, a module is there when
            /// its type is not 1 ("None"), which raises its Have flag. A pluggable module that is
            /// taken out (Reset given) leaves a fresh "None" instance, so its parameters go too.
            /// </summary>
            internal void ModuleType(HardwareTypeInstance Module, AsnType Value, string HaveName, Action Reset = null)
            {
                // Example with Reset given: the module is type 7 and "1" arrives. Type is None, so
                // Reset runs and HardwareType is not assigned here. If the module was already
                // None, the else branch assigns None again.
                HardwareType Type = HardwareTypeForce(uint.Parse(Value.ToString()));
                if (Reset != null && !IsModule(Type) && IsModule(Module.HardwareType))
                    Reset();
                else
                    Module.HardwareType = Type;
                // Only a real module raises the flag. Removing a module never clears it, because
                // Have only ever adds.
                if (IsModule(Type))
                    Have(HaveName);
            }

            internal bool Has(string HaveName)
            {
                return Haves.Contains(HaveName);
            }

            internal void Have(string HaveName)
            {
                // HashSet.Add returns false for a name already present, so a repeated flag is
                // dropped before any notification.
                if (!Haves.Add(HaveName))
                    return;
                switch (HaveName)
                {
                    case "HaveInputExtEq": HaveInputExtEq = true; break;
                    case "HaveInputExtRc": HaveInputExtRc = true; break;
                    case "HaveInputIntEq": HaveInputIntEq = true; break;
                    case "HaveInputIntRc": HaveInputIntRc = true; break;
                    // Any other name is announced as-is. The constructor's "Have" prefix filter
                    // passes it on as a property change of the device.
                    default: NotifyPropertyChanged(HaveName); break;
                }
            }

            /// <summary>
            /// This firmware has no lockdown (HaveLockDown stays false), so there is nothing to send.
            /// </summary>
            public override void RequestLockDownLevel(int Level)
            {
            }

            public override void RequestLockDownMessage(string Message)
            {
            }

            public override void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
            {
                // Subscriptions made on the matrix go to the device, which turns them into
                // SubscriptionFlags and polls the port tables.
                Parent.SetSubscription(owner, SubScribeInputPorts, SubScribeOutputPorts);
            }
        }
        #endregion
    }
}
