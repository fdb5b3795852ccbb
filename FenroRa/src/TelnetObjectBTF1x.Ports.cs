/*
 * Holds the matrix side of a BTF1-x unit, built up from the values the unit reports for its
 * "port.N" sections. Each Port makes its input, output and SFP parts the first time one of their
 * *Force methods is called. Those parts join the shared MatrixBTF1x and SFP lists at that moment,
 * and an SFP swaps in virtual modules on that port's input and output. Values the unit reports
 * arrive through *FromDevice methods, which change state without sending anything. User setters
 * only call RequestChange and leave the value alone until the unit reports it back. Register
 * tables are made and filled on first request, and eye buffers are kept in a dictionary that is
 * replaced whenever an eye with a new id arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CaldaDor;
using Helpers;
using static CaldaDor.Matrix;

namespace FenroRa
{
    /// <summary>
    /// The matrix of a BTF1-x unit: its "port.N" sections as ports, their modules and SFPs, the
    /// routing, the automatic changeover, and the register tables of the port ICs.
    /// </summary>
    public partial class TelnetObjectBTF1x
    {
        #region Ports and matrix

        /// <summary>
        /// Port objects keyed by their uint id. The same id builds the "port.N" section names used
        /// in the requests below.
        /// </summary>
        internal readonly Dictionary<uint, Port> Ports = new Dictionary<uint, Port>();
        readonly MatrixBTF1x _MatrixSwitch;
        readonly CaldaDor.SFPModules _SFPs;

        /// <summary>
        /// False from a new connection until the unit's whole first report is in; routing values
        /// that name other ports wait in WaitingForAllPorts until then.
        /// </summary>
        internal bool AllPortsAvailable = false;
        internal readonly List<DelayedCommand> WaitingForAllPorts = new List<DelayedCommand>();

        /// <summary>
        /// Keeps one reported value as it arrived (section, value name and raw value), so that it
        /// can be applied once AllPortsAvailable is set.
        /// </summary>
        internal class DelayedCommand
        {
            public readonly string Section, Name;
            public readonly object Value;
            public DelayedCommand(string Section, string Name, object Value)
            {
                this.Section = Section;
                this.Name = Name;
                this.Value = Value;
            }
        }

        /// <summary>
        /// The inputs a source or sync source id is looked up in.
        /// </summary>
        internal ReadOnlyObservableCollection<InputPort> SyncPorts { get { return _MatrixSwitch.InputPorts; } }

        public CaldaDor.Matrix MatrixSwitch { get { return _MatrixSwitch; } }
        /// <summary>
        /// Explicit ISFP implementation: the SFP list is reachable only through that interface,
        /// while the Port code below reaches it directly through _SFPs.
        /// </summary>
        CaldaDor.SFPModules ISFP.SFPs { get { return _SFPs; } }

        public ReadOnlyObservableCollection<InputPort> InputPorts { get { return _MatrixSwitch.InputPorts; } }
        public ReadOnlyObservableCollection<OutputPort> OutputPorts { get { return _MatrixSwitch.OutputPorts; } }
        public bool HaveMatrix { get { return true; } }
        /// <summary>
        /// The four input flags are the matrix's built-in properties, which the InputPortSet*
        /// methods OR into. The output, analyzer, changeover and sync flags are names in HaveFlags,
        /// set only through Have.
        /// </summary>
        public bool HaveInputExtEq { get { return _MatrixSwitch.HaveInputExtEq; } }
        public bool HaveInputExtRc { get { return _MatrixSwitch.HaveInputExtRc; } }
        public bool HaveInputIntEq { get { return _MatrixSwitch.HaveInputIntEq; } }
        public bool HaveInputIntRc { get { return _MatrixSwitch.HaveInputIntRc; } }
        public bool HaveInputAnalyzer { get { return _MatrixSwitch.Has("HaveInputAnalyzer"); } }
        /// <summary>
        /// The unit has no internal output reclocker or cable driver here, so these two are fixed
        /// at false, as HaveMatrix is fixed at true.
        /// </summary>
        public bool HaveOutputIntRc { get { return false; } }
        public bool HaveOutputIntCD { get { return false; } }
        public bool HaveOutputExtRc { get { return _MatrixSwitch.Has("HaveOutputExtRc"); } }
        public bool HaveOutputExtCD { get { return _MatrixSwitch.Has("HaveOutputExtCD"); } }
        public bool HaveAutomaticChangeover { get { return _MatrixSwitch.Has("HaveAutomaticChangeover"); } }
        public bool HaveOutputSyncSource { get { return _MatrixSwitch.Has("HaveOutputSyncSource"); } }

        /// <summary>
        /// The unit pushes every value, so showing ports only registers the viewer.
        /// </summary>
        public void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
        {
            // Folds the two booleans into subscription flags. Passing false for both gives
            // SubscriptionFlags.None.
            SetSubscription(owner, (SubScribeInputPorts ? SubscriptionFlags.InputPorts : SubscriptionFlags.None) | (SubScribeOutputPorts ? SubscriptionFlags.OutputPorts : SubscriptionFlags.None));
        }

        /// <summary>
        /// The routing matrix as the unit reports it. Module changes go through here so the Have*
        /// flags follow what the ports hold (a module is there when its type is not 1, "None").
        /// </summary>
        internal class MatrixBTF1x : CaldaDor.Matrix
        {
            /// <summary>
            /// The owning unit. Lock-down and subscription requests are sent through it.
            /// </summary>
            readonly TelnetObjectBTF1x Parent;
            /// <summary>
            /// Names of the string Have* flags that have been raised. Nothing here removes a name,
            /// so a flag stays true for the life of the matrix even after the module that raised it
            /// is gone.
            /// </summary>
            readonly HashSet<string> HaveFlags = new HashSet<string>();

            internal MatrixBTF1x(TelnetObjectBTF1x Parent)
            {
                this.Parent = Parent;
                // The views of IInputPorts/IOutputPorts listen to the unit for the Have* flags.
                PropertyChanged += (s, e) => { if (e.PropertyName.StartsWith("Have")) Parent.NotifyPropertyChanged(e.PropertyName); };
            }

            internal bool Has(string Flag) { return HaveFlags.Contains(Flag); }

            internal void Have(string Flag)
            {
                // HashSet.Add returns false for a name already present, so each flag is announced
                // only the first time it is raised.
                if (HaveFlags.Add(Flag)) NotifyPropertyChanged(Flag);
            }

            internal void AddInputPort(InputPort P) { RealInputPorts.Add(P); }
            internal void RemoveInputPort(InputPort P) { RealInputPorts.Remove(P); }
            internal void AddOutputPort(OutputPort P) { RealOutputPorts.Add(P); }
            internal void RemoveOutputPort(OutputPort P) { RealOutputPorts.Remove(P); }

            /// <summary>
            /// A null type and type id 1 both count as "no module". Every other id counts as a
            /// module.
            /// </summary>
            static bool IsModule(HardwareType Type) { return Type != null && Type.Id != 1; }

            /// <summary>
            /// Each setter stores the type on the port's module first, then ORs the flag. Example:
            /// port 2 reports an equalizer type 5 and port 3 then reports type 1; HaveInputExtEq
            /// stays true.
            /// </summary>
            internal void InputPortSetExtEqualizer(InputPort Port, HardwareType Type) { Port.ExtEqualizer.HardwareType = Type; HaveInputExtEq |= IsModule(Type); }
            internal void InputPortSetIntEqualizer(InputPort Port, HardwareType Type) { Port.IntEqualizer.HardwareType = Type; HaveInputIntEq |= IsModule(Type); }
            internal void InputPortSetExtReclocker(InputPort Port, HardwareType Type) { Port.ExtReclocker.HardwareType = Type; HaveInputExtRc |= IsModule(Type); }
            internal void OutputPortSetExtReclocker(OutputPort Port, HardwareType Type) { Port.ExtReclocker.HardwareType = Type; if (IsModule(Type)) Have("HaveOutputExtRc"); }
            internal void OutputPortSetExtCableDriver(OutputPort Port, HardwareType Type) { Port.ExtCableDriver.HardwareType = Type; if (IsModule(Type)) Have("HaveOutputExtCD"); }
            /// <summary>
            /// Used when a virtual SFP equalizer is attached. That module has no HardwareType to
            /// test, so the flag is set outright.
            /// </summary>
            internal void HaveModuleExtEqualizer() { HaveInputExtEq = true; }

            internal void LockDownFromDevice(int? Level)
            {
                // A null level from the unit means lock-down is not there at all; the level then
                // reads as 0.
                HaveLockDown = Level != null;
                LockDownLevel = Level ?? 0;
            }

            internal void LockDownMessageFromDevice(string Message)
            {
                // A null message is kept as an empty string, so LockDownMessage never holds null
                // from this path.
                LockDownMessage = Message ?? "";
            }

            public override void RequestLockDownLevel(int Level)
            {
                // Only asks the unit. LockDownLevel changes when the unit's answer comes back
                // through LockDownFromDevice.
                Parent.RequestChange(DeviceSection, "lockdown", Level);
            }

            public override void RequestLockDownMessage(string Message)
            {
                Parent.RequestChange(DeviceSection, "lockdownmessage", Message);
            }

            public override void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
            {
                // Subscriptions made on the matrix take the same path as those made on the unit.
                Parent.SetSubscription(owner, SubScribeInputPorts, SubScribeOutputPorts);
            }
        }

        /// <summary>
        /// One "port.N" section. The input, output and SFP parts are made on their first value
        /// and join the matrix and SFP lists then. An SFP turns the input's external equalizer and
        /// the output's cable driver into the virtual SFP modules, which read the SFP's values.
        /// </summary>
        internal class Port : TelnetPortBase, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            internal void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// The unit typed as TelnetObjectBTF1x, used to reach _MatrixSwitch, _SFPs,
            /// _HardwareTypes and the register tables. RequestChange goes through the base class's
            /// Parent instead.
            /// </summary>
            public readonly TelnetObjectBTF1x RealParent;

            private string _Name;
            public string Name { get { return _Name; } }

            /// <summary>
            /// The SFP list and the virtual modules find the SFP by port name, so they follow the
            /// new name.
            /// </summary>
            internal void NameFromDevice(string value)
            {
                // An unchanged name returns at once, so nothing is re-keyed and no event is
                // raised.
                if (_Name == value) return;
                string Old = _Name;
                _Name = value;
                if (_SFP != null)
                {
                    // Drops the old key before storing the new one; otherwise the SFP would be
                    // listed under both names. Example: "(port 5)" becomes "IN 5", and
                    // ModulesByName then holds the SFP only under "IN 5".
                    RealParent._SFPs.ModulesByName.Remove(Old);
                    _SFP.PortName = _Name;
                    RealParent._SFPs.ModulesByName[_Name] = _SFP;
                }
                // The virtual modules keep the port name to find their SFP, so they are pointed at
                // the new name as well.
                if (_InputPort?.ExtEqualizer is HardwareTypeInstanceVirtualSFPEqualizer VEq) VEq.PortName = _Name;
                if (_OutputPort?.ExtCableDriver is HardwareTypeInstanceVirtualSFPCableDriver VCd) VCd.PortName = _Name;
                NotifyPropertyChanged("Name");
            }

            public Port(TelnetObjectBTF1x Parent, uint Id) : base(Parent, Id)
            {
                RealParent = Parent;
                // Placeholder until the unit reports a name. Example: id 7 gives "(port 7)".
                _Name = "(port " + Id.ToString() + ")";
            }

            private TelnetInputPort _InputPort;
            public TelnetInputPort InputPort { get { return _InputPort; } }
            public TelnetInputPort InputPortForce()
            {
                if (_InputPort == null)
                {
                    // Type 1 is the "None" type (IsModule treats it as no module), and every
                    // module of the new input starts with it.
                    _InputPort = new TelnetInputPort(this, RealParent._HardwareTypes[1]);
                    // When the SFP came first, the external equalizer is replaced by the virtual
                    // SFP one right away. When the SFP comes later, SFPForce does the swap.
                    if (_SFP != null) _InputPort.SetExtEqualizer(new HardwareTypeInstanceVirtualSFPEqualizer(_Name, RealParent._SFPs));
                    // Added to the matrix only after the module swap, so the matrix never lists
                    // the port with the placeholder equalizer in the SFP case.
                    RealParent._MatrixSwitch.AddInputPort(_InputPort);
                    NotifyPropertyChanged("InputPort");
                }
                return _InputPort;
            }
            public void RemoveInputPort()
            {
                // Calling this again, or before the input exists, does nothing.
                if (_InputPort == null) return;
                // Removed from the matrix before disposal. Dispose also unhooks the input from
                // this Port's Name events.
                RealParent._MatrixSwitch.RemoveInputPort(_InputPort);
                _InputPort.Dispose();
                _InputPort = null;
                NotifyPropertyChanged("InputPort");
            }

            private TelnetOutputPort _OutputPort;
            public TelnetOutputPort OutputPort { get { return _OutputPort; } }
            public TelnetOutputPort OutputPortForce()
            {
                if (_OutputPort == null)
                {
                    // Mirrors InputPortForce. An existing SFP turns the external cable driver into
                    // the virtual SFP one before the output joins the matrix.
                    _OutputPort = new TelnetOutputPort(this, RealParent._HardwareTypes[1]);
                    if (_SFP != null) _OutputPort.SetExtCableDriver(new HardwareTypeInstanceVirtualSFPCableDriver(_Name, RealParent._SFPs));
                    RealParent._MatrixSwitch.AddOutputPort(_OutputPort);
                    NotifyPropertyChanged("OutputPort");
                }
                return _OutputPort;
            }
            public void RemoveOutputPort()
            {
                if (_OutputPort == null) return;
                RealParent._MatrixSwitch.RemoveOutputPort(_OutputPort);
                _OutputPort.Dispose();
                _OutputPort = null;
                NotifyPropertyChanged("OutputPort");
            }

            private SFPModules.SFPModule _SFP;
            public SFPModules.SFPModule SFP { get { return _SFP; } }
            public SFPModules.SFPModule SFPForce()
            {
                if (_SFP == null)
                {
                    // The new SFP takes the port's current name. NameFromDevice keeps it in step
                    // afterwards.
                    _SFP = new SFPModules.SFPModule(Id) { PortName = _Name };
                    _SFP.SFPModulePropertyChanged += SFP_SFPModulePropertyChanged;
                    // The SFP is registered in all three lists: by index, by name (indexer, so an
                    // existing name is overwritten) and in the sorted list. RemoveSFPModule takes
                    // it out of the same three.
                    RealParent._SFPs.ModulesByIndex.Add(_SFP.PortIndex, _SFP);
                    RealParent._SFPs.ModulesByName[_SFP.PortName] = _SFP;
                    RealParent._SFPs.SortedModules.Add(_SFP);
                    // The type checks keep an existing virtual module in place, since
                    // SetExtEqualizer and SetExtCableDriver dispose whatever they replace.
                    if (_InputPort != null && !(_InputPort.ExtEqualizer is HardwareTypeInstanceVirtualSFPEqualizer))
                        _InputPort.SetExtEqualizer(new HardwareTypeInstanceVirtualSFPEqualizer(_Name, RealParent._SFPs));
                    if (_OutputPort != null && !(_OutputPort.ExtCableDriver is HardwareTypeInstanceVirtualSFPCableDriver))
                        _OutputPort.SetExtCableDriver(new HardwareTypeInstanceVirtualSFPCableDriver(_Name, RealParent._SFPs));
                }
                return _SFP;
            }
            public void RemoveSFPModule()
            {
                if (_SFP == null) return;
                // Iterates over a copy, so the loop does not run over a collection that
                // ForgetProperty may change.
                foreach (SFPModules.SFPModule.SFPModuleProperty P in _SFP.Properties.ToArray())
                    _SFP.ForgetProperty(P.OptionIndex);
                // Unhooked before the lists are cleared, so later property changes on the old SFP
                // send no requests.
                _SFP.SFPModulePropertyChanged -= SFP_SFPModulePropertyChanged;
                RealParent._SFPs.ModulesByIndex.Remove(Id);
                RealParent._SFPs.ModulesByName.Remove(_SFP.PortName);
                RealParent._SFPs.SortedModules.Remove(_SFP);
                _SFP = null;
            }
            /// <summary>
            /// A property edited in the SFP view is sent as that port's SFP diag "value".
            /// </summary>
            private void SFP_SFPModulePropertyChanged(object sender, SFPModules.SFPModule.SFPModulePropertyEventArgs e)
            {
                // Sends the edited value to the unit. Example: port 4, option index 12 gives
                // section "port.4.SFP.diag.12" and value name "value".
                Parent.RequestChange("port." + Id.ToString() + ".SFP.diag." + e.property.OptionIndex.ToString(), "value", ((TorneTraProperty)e.property).Value);
            }
        }

        /// <summary>
        /// An input of the matrix. The label is the user's name for it; changing it asks the unit,
        /// and the label changes when the unit reports it.
        /// </summary>
        public class TelnetInputPort : InputPort
        {
            private readonly Port ParentPort;
            /// <summary>
            /// The name is the Port's, so it follows NameFromDevice. The Name event is relayed by
            /// ParentPort_PropertyChanged.
            /// </summary>
            public override string Name { get { return ParentPort.Name; } }

            /// <summary>
            /// Base arguments are the id, two empty strings and the five module instances, each
            /// tied to its own "input.*.parameters" name and each starting with the None type.
            /// </summary>
            internal TelnetInputPort(Port ParentPort, HardwareType None) : base(ParentPort.Id, "", "",
                new HardwareTypeInstanceTelnet(ParentPort, "input.exteq.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "input.extrc.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "input.inteq.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "input.intrc.parameters", None),
                new HardwareTypeInstanceTelnetAnalyzer(ParentPort, None))
            {
                this.ParentPort = ParentPort;
                // Hooked here and unhooked in Dispose, so a removed input stops listening to its
                // Port.
                ParentPort.PropertyChanged += ParentPort_PropertyChanged;
            }

            private void ParentPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Name") NotifyPropertyChanged("Name");
            }

            public override string Customname
            {
                get { return base.Customname; }
                // The setter stores nothing. An unchanged value sends no request, and null is sent
                // as an empty label. The visible label changes only through CustomNameFromDevice.
                set { if (value != base.Customname) ParentPort.Parent.RequestChange("port." + Id.ToString(), "input.label", value ?? ""); }
            }

            internal void CustomNameFromDevice(string value)
            {
                // Writes base.Customname directly, which skips the request in the overriding
                // setter.
                base.Customname = value;
            }

            internal void SetExtEqualizer(HardwareTypeInstance Module)
            {
                // The previous module is disposed before it is replaced. HaveModuleExtEqualizer
                // then sets HaveInputExtEq without a type check.
                ExtEqualizer?.Dispose();
                ExtEqualizer = Module;
                NotifyPropertyChanged("ExtEqualizer");
                ParentPort.RealParent._MatrixSwitch.HaveModuleExtEqualizer();
            }

            public ObservableCollection<DebugRegistersView.Register> debug_GS12341()
            {
                // The port id becomes the int key of the unit's GS12341 tables. The table is made
                // and filled on the first call.
                return ParentPort.RealParent.debug_GS12341((int)Id);
            }

            protected override void Dispose(bool disposing)
            {
                ParentPort.PropertyChanged -= ParentPort_PropertyChanged;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// An output of the matrix. Source, sync source, label and changeover requests go to the
        /// unit; the values change when it reports them.
        /// </summary>
        public class TelnetOutputPort : OutputPort
        {
            private readonly Port ParentPort;
            public override string Name { get { return ParentPort.Name; } }

            internal TelnetOutputPort(Port ParentPort, HardwareType None) : base(ParentPort.Id, "", "",
                new HardwareTypeInstanceTelnet(ParentPort, "output.intrc.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "output.intcd.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "output.extrc.parameters", None),
                new HardwareTypeInstanceTelnet(ParentPort, "output.extcd.parameters", None),
                ParentPort.RealParent.SyncPorts, null)
            {
                this.ParentPort = ParentPort;
                ParentPort.PropertyChanged += ParentPort_PropertyChanged;
            }

            private void ParentPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Name") NotifyPropertyChanged("Name");
            }

            /// <summary>
            /// Example: output id 12 gives "port.12", the section for every request from this
            /// output and its changeover.
            /// </summary>
            string Section { get { return "port." + Id.ToString(); } }

            public override string Customname
            {
                get { return base.Customname; }
                set { if (value != base.Customname) ParentPort.Parent.RequestChange(Section, "output.label", value ?? ""); }
            }

            internal void CustomNameFromDevice(string value)
            {
                base.Customname = value;
            }

            /// <summary>
            /// No source is sent as -1.
            /// </summary>
            public override void RequestNewSource(InputPort value)
            {
                // Null and the current source send nothing.
                if (value == null || value == Source) return;
                // The no-source entry is sent as -1; any other input as its id. Example: input 3
                // sends 3.
                ParentPort.Parent.RequestChange(Section, "output.source", value == InputPort.NoSourceInstance ? -1 : (int)value.Id);
            }

            internal void SetSourceFromDevice(InputPort value)
            {
                // A null source from the unit is stored as NoSourceInstance, so Source is not left
                // null by this path.
                Source = value ?? InputPort.NoSourceInstance;
            }

            public override void RequestNewSyncSelection(InputPort value)
            {
                if (value == null || value == SyncSelection) return;
                // Unlike the source, there is no -1 mapping here: a sync selection is always sent
                // as an input id.
                ParentPort.Parent.RequestChange(Section, "output.syncsource", (int)value.Id);
            }

            internal void SyncSelectionFromDevice(InputPort value)
            {
                SyncSelection = value;
                // The first sync value the unit reports raises HaveOutputSyncSource.
                ParentPort.RealParent._MatrixSwitch.Have("HaveOutputSyncSource");
            }

            internal void SetExtCableDriver(HardwareTypeInstance Module)
            {
                ExtCableDriver?.Dispose();
                ExtCableDriver = Module;
                NotifyPropertyChanged("ExtCableDriver");
                // Raises HaveOutputExtCD for any module passed in, with no type check.
                ParentPort.RealParent._MatrixSwitch.Have("HaveOutputExtCD");
                // The MADI cards follow the cable driver of their ports.
                ParentPort.NotifyPropertyChanged("OutputPort");
            }

            private TelnetAutomaticChangeover _AutomaticChangeover;
            public override AutomaticChangeover AutomaticChangeover { get { return _AutomaticChangeover; } }

            /// <summary>
            /// Made on the unit's first changeover value for this output.
            /// </summary>
            internal TelnetAutomaticChangeover AutomaticChangeoverTelnet
            {
                get
                {
                    // Made once. Creating it raises both the output's AutomaticChangeover change
                    // and the matrix's HaveAutomaticChangeover flag.
                    if (_AutomaticChangeover == null)
                    {
                        _AutomaticChangeover = new TelnetAutomaticChangeover(this);
                        NotifyPropertyChanged("AutomaticChangeover");
                        ParentPort.RealParent._MatrixSwitch.Have("HaveAutomaticChangeover");
                    }
                    return _AutomaticChangeover;
                }
            }

            public ObservableCollection<DebugRegistersView.Register> debug_GS12150()
            {
                return ParentPort.RealParent.debug_GS12150((int)Id);
            }

            public ObservableCollection<DebugRegistersView.Register> debug_GS12281()
            {
                return ParentPort.RealParent.debug_GS12281((int)Id);
            }

            protected override void Dispose(bool disposing)
            {
                ParentPort.PropertyChanged -= ParentPort_PropertyChanged;
                // The changeover is disposed together with its output, which also stops its
                // requests.
                _AutomaticChangeover?.Dispose();
                _AutomaticChangeover = null;
                base.Dispose(disposing);
            }

            /// <summary>
            /// The changeover of one output, one "output.autosource.*" value each. A setter asks
            /// the unit; the value changes when the unit reports it. The masks are
            /// "enabled-los-lock-errors", one character per input in id order (enabled: 0 not
            /// used, 1 backup, 2 main; the others 0 or 1).
            /// </summary>
            internal class TelnetAutomaticChangeover : AutomaticChangeover
            {
                /// <summary>
                /// Set to null in Dispose. Request checks for that and then sends nothing.
                /// </summary>
                TelnetOutputPort Parent;
                EOperationMode _OperationMode;
                EStatus _Status;
                /// <summary>
                /// Until the unit reports, the timeout reads 1 and the mode, status, switch-back
                /// flag and switch-back timeout read as their zero values.
                /// </summary>
                int _Timeout = 1, _SwitchBackTimeout;
                bool _SwitchBackEnabled;
                /// <summary>
                /// Empty until Masks_From_Device runs. Until then every Get* returns the default
                /// and every Set* sends nothing.
                /// </summary>
                EEnabled[] InputsEnabled = new EEnabled[0];
                bool[] InputsLOS = new bool[0], InputsAnalyzerLock = new bool[0], InputsAnalyzerErrors = new bool[0];

                internal TelnetAutomaticChangeover(TelnetOutputPort Parent)
                {
                    this.Parent = Parent;
                    InputPorts = Parent.SyncPorts;
                }

                protected override void Dispose(bool disposing)
                {
                    base.Dispose(disposing);
                    Parent = null;
                }

                void Request(string Name, object Value)
                {
                    if (Parent == null) return;
                    // Int values go out as numbers; any other value is cast to string. Callers
                    // here pass only an int or the mask string.
                    if (Value is int Int)
                        Parent.ParentPort.Parent.RequestChange(Parent.Section, "output.autosource." + Name, Int);
                    else
                        Parent.ParentPort.Parent.RequestChange(Parent.Section, "output.autosource." + Name, (string)Value);
                }

                /// <summary>
                /// Each setter only asks the unit, and only when the value differs. Enums are sent
                /// as their numbers, and the switch-back flag as 1 or 0.
                /// </summary>
                public override EOperationMode OperationMode { get { return _OperationMode; } set { if (value != _OperationMode) Request("enabled", (int)value); } }
                public override int Timeout { get { return _Timeout; } set { if (value != _Timeout) Request("timeout", value); } }
                public override EStatus Status { get { return _Status; } }
                public override bool SwitchBackEnabled { get { return _SwitchBackEnabled; } set { if (value != _SwitchBackEnabled) Request("switchbackenabled", value ? 1 : 0); } }
                public override int SwitchBackTimeout { get { return _SwitchBackTimeout; } set { if (value != _SwitchBackTimeout) Request("switchbacktimeout", value); } }

                /// <summary>
                /// An out-of-range index returns default(T), which is false for the three bool
                /// masks.
                /// </summary>
                static T Get<T>(T[] Array, int index) { return index >= 0 && index < Array.Length ? Array[index] : default(T); }

                /// <summary>
                /// Asks for the masks with one input changed; an input the unit has not reported
                /// is left alone.
                /// </summary>
                void RequestMasks(int index, Action Change)
                {
                    // The index is checked against the enabled mask only. The LOS, lock and errors
                    // setters also check their own array inside the change.
                    if (index < 0 || index >= InputsEnabled.Length) return;
                    // Saves copies, lets Change edit the live arrays, builds the string, then puts
                    // the copies back. The stored masks therefore stay as the unit last reported
                    // them. Two quick edits each start from that reported state, so the second
                    // request does not carry the first edit until the unit reports it.
                    EEnabled[] Enabled = (EEnabled[])InputsEnabled.Clone();
                    bool[] LOS = (bool[])InputsLOS.Clone(), Lock = (bool[])InputsAnalyzerLock.Clone(), Errors = (bool[])InputsAnalyzerErrors.Clone();
                    Change();
                    string Masks = MasksToString();
                    InputsEnabled = Enabled; InputsLOS = LOS; InputsAnalyzerLock = Lock; InputsAnalyzerErrors = Errors;
                    Request("mask", Masks);
                }

                /// <summary>
                /// Writes each enabled entry as its enum number and each flag as 1 or 0, joined by
                /// "-". Example: enabled entries numbered 2 and 1 with LOS on the first input give
                /// "21-10-00-00".
                /// </summary>
                string MasksToString()
                {
                    return string.Concat(InputsEnabled.Select(e => ((int)e).ToString())) + "-" +
                        string.Concat(InputsLOS.Select(b => b ? "1" : "0")) + "-" +
                        string.Concat(InputsAnalyzerLock.Select(b => b ? "1" : "0")) + "-" +
                        string.Concat(InputsAnalyzerErrors.Select(b => b ? "1" : "0"));
                }

                public override EEnabled GetInputEnabled(int index) { return Get(InputsEnabled, index); }
                public override void SetInputEnabled(int index, EEnabled Enabled) { if (Enabled != GetInputEnabled(index)) RequestMasks(index, () => InputsEnabled[index] = Enabled); }
                public override bool GetInputSensitiveLOS(int index) { return Get(InputsLOS, index); }
                public override void SetInputSensitiveLOS(int index, bool Active) { if (Active != GetInputSensitiveLOS(index)) RequestMasks(index, () => { if (index < InputsLOS.Length) InputsLOS[index] = Active; }); }
                public override bool GetInputSensitiveAnalyzerLock(int index) { return Get(InputsAnalyzerLock, index); }
                public override void SetInputSensitiveAnalyzerLock(int index, bool Active) { if (Active != GetInputSensitiveAnalyzerLock(index)) RequestMasks(index, () => { if (index < InputsAnalyzerLock.Length) InputsAnalyzerLock[index] = Active; }); }
                public override bool GetInputSensitiveAnalyzerErrors(int index) { return Get(InputsAnalyzerErrors, index); }
                public override void SetInputSensitiveAnalyzerErrors(int index, bool Active) { if (Active != GetInputSensitiveAnalyzerErrors(index)) RequestMasks(index, () => { if (index < InputsAnalyzerErrors.Length) InputsAnalyzerErrors[index] = Active; }); }

                /// <summary>
                /// Only modes 0 to 2 are taken.
                /// </summary>
                internal void Enabled_From_Device(int Value)
                {
                    // Modes outside 0 to 2 are dropped and the old mode stays. An unchanged mode
                    // raises no event.
                    if (Value < 0 || Value > 2 || (EOperationMode)Value == _OperationMode) return;
                    _OperationMode = (EOperationMode)Value;
                    NotifyPropertyChanged("OperationMode");
                }
                internal void Status_From_Device(int Value)
                {
                    // Same rule as the mode: only 0 to 2 are taken, and only a change is
                    // announced.
                    if (Value < 0 || Value > 2 || (EStatus)Value == _Status) return;
                    _Status = (EStatus)Value;
                    NotifyPropertyChanged("Status");
                }
                internal void Timeout_From_Device(int Value)
                {
                    if (Value == _Timeout) return;
                    _Timeout = Value;
                    NotifyPropertyChanged("Timeout");
                }
                internal void SwitchBackEnabled_From_Device(bool Value)
                {
                    if (Value == _SwitchBackEnabled) return;
                    _SwitchBackEnabled = Value;
                    NotifyPropertyChanged("SwitchBackEnabled");
                }
                internal void SwitchBackTimeout_From_Device(int Value)
                {
                    if (Value == _SwitchBackTimeout) return;
                    _SwitchBackTimeout = Value;
                    NotifyPropertyChanged("SwitchBackTimeout");
                }

                static readonly char[] MaskSplit = new char[] { '-' };

                /// <summary>
                /// The first mask gives the number of inputs; a missing mask or character reads as
                /// off, and characters other than '1' and '2' as "not used".
                /// </summary>
                internal void Masks_From_Device(string Value)
                {
                    // Example: "2100-1000-0" gives Count 4, enabled main, backup, not used, not
                    // used, and LOS on input 0 only. The lock mask has one '0' and the rest
                    // missing, so all lock flags are false, and the missing errors mask makes all
                    // errors flags false.
                    string[] Masks = Value.Split(MaskSplit);
                    // Later masks longer than the first are cut to this count. An empty value
                    // gives count 0 and empty arrays.
                    int Count = Masks[0].Length;
                    Func<int, int, char> At = (m, i) => m < Masks.Length && i < Masks[m].Length ? Masks[m][i] : '0';
                    InputsEnabled = Enumerable.Range(0, Count).Select(i => At(0, i) == '1' ? EEnabled.Selected : At(0, i) == '2' ? EEnabled.SelectedMain : EEnabled.Disabled).ToArray();
                    InputsLOS = Enumerable.Range(0, Count).Select(i => At(1, i) == '1').ToArray();
                    InputsAnalyzerLock = Enumerable.Range(0, Count).Select(i => At(2, i) == '1').ToArray();
                    InputsAnalyzerErrors = Enumerable.Range(0, Count).Select(i => At(3, i) == '1').ToArray();
                    // A single "Masks" event covers all four arrays, whether or not they changed.
                    NotifyPropertyChanged("Masks");
                }
            }
        }

        #endregion

        #region Analyzer

        /// <summary>
        /// The signal analyzer of an input. Its parameters, as its hardware type names them, are
        /// 0 the mode (0 off, 1 SDI, 3 ASI), 1 the raw format, 2 the standard format and 3 the
        /// errors; only the mode can be changed, and that goes to the unit as
        /// "input.analyzer.enabled".
        /// </summary>
        internal class HardwareTypeInstanceTelnetAnalyzer : HardwareTypeInstance
        {
            readonly Port Owner;
            /// <summary>
            /// True only while a device value is being written, so Parameters_CollectionChanged
            /// does not echo that value back to the unit.
            /// </summary>
            bool IgnoreChanges;

            internal HardwareTypeInstanceTelnetAnalyzer(Port Owner, HardwareType InitialHardwareType) : base(InitialHardwareType)
            {
                this.Owner = Owner;
                Parameters.CollectionChanged += Parameters_CollectionChanged;
            }

            public override HardwareType HardwareType
            {
                get { return base.HardwareType; }
                set
                {
                    base.HardwareType = value;
                    // A null type or type 1 leaves the flag as it is. Any other type raises
                    // HaveInputAnalyzer, which then stays raised.
                    if (value != null && value.Id != 1) Owner.RealParent._MatrixSwitch.Have("HaveInputAnalyzer");
                }
            }

            void FromDevice(uint Index, string Value)
            {
                IgnoreChanges = true;
                // A null value from the unit is stored as an empty string.
                Parameters[Index] = Value ?? "";
                IgnoreChanges = false;
            }

            internal void EnabledFromDevice(int Mode) { FromDevice(0, Mode.ToString()); }
            internal void RawFormatFromDevice(string Value) { FromDevice(1, Value); }
            internal void StandardFormatFromDevice(string Value) { FromDevice(2, Value); }
            internal void ErrorsFromDevice(string Value) { FromDevice(3, Value); }

            private void Parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Only Replace events from edits outside FromDevice lead to a request. Other
                // collection actions send nothing.
                if (IgnoreChanges || e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace) return;
                // Sends parameter 0, the mode, whichever parameter was replaced. A mode that does
                // not parse as an int sends nothing.
                if (Parameters.TryGetValue(0, out string Mode) && int.TryParse(Mode, out int m))
                    Owner.Parent.RequestChange("port." + Owner.Id.ToString(), "input.analyzer.enabled", m);
            }

            protected override void Dispose(bool disposing)
            {
                Parameters.CollectionChanged -= Parameters_CollectionChanged;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Register tables of the port ICs

        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12150s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12281s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12341s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> M23145s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> M23428s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> M23554s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        readonly ObservableCollection<DebugRegistersView.Register> M21036 = new ObservableCollection<DebugRegistersView.Register>();

        /// <summary>
        /// The table of the chip of a model on a port, made and filled with the chip's register
        /// map the first time it is asked for.
        /// </summary>
        static ObservableCollection<DebugRegistersView.Register> Force(Dictionary<int, ObservableCollection<DebugRegistersView.Register>> Tables, int Port, int Model, Action<ObservableCollection<DebugRegistersView.Register>, int> Fill)
        {
            // The first request for a port makes the table and fills it once with the model's
            // register map. Later calls return the same collection, so a view bound to it keeps
            // seeing the updates.
            if (!Tables.TryGetValue(Port, out var Table))
            {
                Tables[Port] = Table = new ObservableCollection<DebugRegistersView.Register>();
                Fill(Table, Model);
            }
            return Table;
        }

        /// <summary>
        /// GS12150 reclockers sit on ports 1 to 32 only; other ports have none (null).
        /// </summary>
        public ObservableCollection<DebugRegistersView.Register> debug_GS12150(int Port)
        {
            // Only looks the table up and never creates one, so a port with no stored table
            // returns null.
            return GS12150s.TryGetValue(Port, out var Table) ? Table : null;
        }
        /// <summary>
        /// GS12281 and GS12341 tables are filled by SemtechDebug, and the M23* tables by
        /// MacomDebug, each with its model number.
        /// </summary>
        internal ObservableCollection<DebugRegistersView.Register> force_debug_GS12281(int Port) { return Force(GS12281s, Port, 12281, SemtechDebug.FillInRegisters); }
        internal ObservableCollection<DebugRegistersView.Register> force_debug_GS12341(int Port) { return Force(GS12341s, Port, 12341, SemtechDebug.FillInRegisters); }
        public ObservableCollection<DebugRegistersView.Register> debug_GS12281(int Port) { return force_debug_GS12281(Port); }
        public ObservableCollection<DebugRegistersView.Register> debug_GS12341(int Port) { return force_debug_GS12341(Port); }
        public ObservableCollection<DebugRegistersView.Register> debug_M23145(int Port) { return Force(M23145s, Port, 23145, MacomDebug.FillInRegisters); }
        public ObservableCollection<DebugRegistersView.Register> debug_M23428(int Port) { return Force(M23428s, Port, 23428, MacomDebug.FillInRegisters); }
        public ObservableCollection<DebugRegistersView.Register> debug_M23554(int Port) { return Force(M23554s, Port, 23554, MacomDebug.FillInRegisters); }
        /// <summary>
        /// The M21036 table is a single table for the whole unit, not one per port.
        /// </summary>
        public ObservableCollection<DebugRegistersView.Register> debug_M21036() { return M21036; }

        /// <summary>
        /// Register writes from the register editor go straight to the unit's port section
        /// ("gs12150.&lt;reg&gt;" etc.); the unit reports the register back.
        /// </summary>
        public void BTF1_41_GS12150(int Port, ushort Register, ushort Value) { SendDirect("port." + Port.ToString(), "gs12150." + Register.ToString(), Value); }
        /// <summary>
        /// The register goes into the name in decimal. Example: port 3, register 31 gives section
        /// "port.3" and name "gs12281.31".
        /// </summary>
        public void BTF1_41_GS12281(int Port, ushort Register, ushort Value) { SendDirect("port." + Port.ToString(), "gs12281." + Register.ToString(), Value); }
        public void BTF1_41_GS12341(int Port, ushort Register, ushort Value) { SendDirect("port." + Port.ToString(), "gs12341." + Register.ToString(), Value); }
        /// <summary>
        /// This chip has its own "m21036" section, and the register goes into the name in hex.
        /// Example: register 31 gives "0x1F".
        /// </summary>
        public void BTF1_41_M21036(ushort Register, ushort Value) { SendDirect("m21036", "0x" + Register.ToString("X"), Value); }

        #endregion

        #region Fans

        public ObservableCollection<DebugRegistersView.Register> FanMainRegisters { get; private set; }
        public ObservableCollection<DebugRegistersView.Register> FanAuxRegisters { get; private set; }

        /// <summary>
        /// Turns the unit's fan diagnostics on or off ("[fandiag] enable").
        /// </summary>
        public class WriteQueueObjectFanDiag : WriteQueueObjectTelnetGeneric
        {
            /// <summary>
            /// Sends value 1 or 0 as "enable" in section "fandiag".
            /// </summary>
            public WriteQueueObjectFanDiag(TelnetObjectBTF1x Target, bool Enable)
                : base("enable", "fandiag", Enable ? 1 : 0, Target, null)
            {
            }
        }

        /// <summary>
        /// Writes one register of the main or auxiliary fan controller ("main.N" or "aux.N").
        /// </summary>
        public class WriteQueueObjectFanDiagReg : WriteQueueObjectTelnetGeneric
        {
            /// <summary>
            /// Example: main controller, register 5 gives name "main.5"; the auxiliary one gives
            /// "aux.5". Both go to section "fandiag".
            /// </summary>
            public WriteQueueObjectFanDiagReg(TelnetObjectBTF1x Target, bool Main, int Register, int Value)
                : base((Main ? "main." : "aux.") + Register.ToString(), "fandiag", Value, Target, null)
            {
            }
        }

        #endregion

        #region Eye diagrams

        ObservableDictionary<int, GS12eye.GS12eyeBuffer> _GS12eyeBuffers;
        /// <summary>
        /// Null until the unit reports an eye ("eye.N": title, then data slices as hex); Refresh
        /// asks it for a new one.
        /// </summary>
        public ObservableDictionary<int, GS12eye.GS12eyeBuffer> GS12eyeBuffers { get { return _GS12eyeBuffers; } }

        private void ValueDeserializerEye(string Section, string Name, object Value)
        {
            // Id is the index SectionIndex takes from the section name. It keys the eye's buffer.
            int Id = SectionIndex(Section);
            string s = Value as string;
            // Values that are not strings are dropped before any work is queued.
            if (s == null) return;
            // The work runs inside Invoke, labelled with the section and value name. It checks
            // Disposed first, because the unit may be gone by the time it runs.
            Invoke("[" + Section + "] " + Name, delegate ()
            {
                if (Disposed) return;
                if (_GS12eyeBuffers == null || !_GS12eyeBuffers.ContainsKey(Id))
                {
                    // The eye view lists the buffers it is handed, so a new eye comes in a new
                    // dictionary holding every eye so far.
                    var Buffers = new ObservableDictionary<int, GS12eye.GS12eyeBuffer>();
                    if (_GS12eyeBuffers != null)
                        foreach (var Eye in _GS12eyeBuffers) Buffers[Eye.Key] = Eye.Value;
                    // The buffer's title is the value if the first value for this eye is "title",
                    // and the section name otherwise. A title that comes after the buffer exists
                    // is not applied. The buffer's refresh action sends "refresh" = 1 to the eye's
                    // section.
                    Buffers[Id] = new GS12eye.GS12eyeBuffer(Name == "title" ? s : Section, () => SendDirect(Section, "refresh", 1));
                    _GS12eyeBuffers = Buffers;
                    NotifyPropertyChanged("GS12eyeBuffers");
                }
                // Data goes to the buffer for this Id, whether that buffer was just made or
                // already there.
                if (Name == "data")
                    _GS12eyeBuffers[Id].FeedData(s);
            });
        }

        #endregion
    }
}
