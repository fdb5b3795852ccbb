/*
 * Models one networked device reached over a line-based telnet protocol. It probes a host, takes
 * over the probe's connection, and turns incoming section/name/value commands into ports, SFP
 * modules, diagnostics entries, identity values and register values held in observable
 * collections. ValueDeserializer routes each command by section name or prefix to a handler, which
 * changes state inside Invoke and first checks Disposed. Edits made in views go back out through
 * RequestChange, while sysName, sysContact and sysLocation are kept only locally as virtual
 * requests. The probe's connection buffers commands until Install replays them, and a keep-alive
 * timer closes the link when a heartbeat stays unanswered.
 */
using CaldaDor;
using static CaldaDor.Matrix;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// Most capability members are implemented explicitly, so they are reachable only through an
    /// interface reference. Members used here but not declared here, such as Sections,
    /// SectionCacheLock and RequestChange, come from the base class.
    /// </summary>
    public class BarnColor_4xSFP_Flex : TelnetObject, IMIBII, ISFP, IFirmwareVersion, IInputPorts, INotifyPropertyChanged, IOutputPorts, IDiagnostics, ISubscription, ISTM32
    {
        /// <summary>
        /// Holds every SFP module created by Port.SFPForce in three collections: by port index, by
        /// port name, and a sorted list. The constructor replaces it with a fresh instance.
        /// </summary>
        private SFPModules _SFPs = new();
        SFPModules ISFP.SFPs { get => _SFPs; }
        
        /// <summary>
        /// Port objects keyed by the number in a "port.N" section. ValueDeserializerPort creates
        /// one on the first non-null value for that number, and no code here removes them.
        /// </summary>
        private readonly Dictionary<uint, Port> Ports = new();
        /// <summary>
        /// Input ports appear here when a port first receives an input.* value. Views see them
        /// through the read-only wrapper built in the constructor, so additions made by
        /// Port.InputPortForce show up there.
        /// </summary>
        private ObservableCollection<InputPort> InputPorts = new();
        private ReadOnlyObservableCollection<InputPort> InputPortsReadOnly;
        private ObservableCollection<OutputPort> OutputPorts = new();
        private ReadOnlyObservableCollection<OutputPort> OutputPortsReadOnly;

        /// <summary>
        /// Milliseconds the probe waits after starting its client before its one-shot timer calls
        /// Abort.
        /// </summary>
        private const int TCPCONNECT_TIMEOUT = 5000;
        /// <summary>
        /// Heartbeat period in milliseconds; a heartbeat still unanswered at the next tick makes
        /// the connection close.
        /// </summary>
        private const int KEEPALIVE_TIMEOUT = 3000;

        /// <summary>
        /// Set at the end of Dispose. The deserializer lambdas check it first and return, so work
        /// queued before disposal does nothing once the object is disposed.
        /// </summary>
        private bool Disposed;

        /// <summary>
        /// Diagnostics entries keyed by the number after "diag."; kept in step with _Diagnostics,
        /// which is the collection views see.
        /// </summary>
        private readonly Dictionary<uint, DiagnosticsEntry> DiagnosticsLookup = new();
        private readonly ObservableCollection<DiagnosticsEntry> _Diagnostics = new();
        #region ISTM32
        /// <summary>
        /// Written only through the ISTM32 interface; the constructor sets the three MCU strings to
        /// "Unknown" until the device reports values.
        /// </summary>
        ushort ISTM32.STM32_RevID { get; set; }
        ushort ISTM32.STM32_DevID { get; set; }
        ulong ISTM32.STM32_UIDw0 { get; set; }
        ulong ISTM32.STM32_UIDw1 { get; set; }
        ulong ISTM32.STM32_UIDw2 { get; set; }
        ulong ISTM32.STM32_FlashSize { get; set; }
        byte ISTM32.JTAG_4KB_count { get; set; }
        byte ISTM32.JTAG_Revision { get; set; }
        byte ISTM32.JTAG_RevMinor { get; set; }
        byte ISTM32.JTAG_CustomerModified { get; set; }
        byte ISTM32.JTAG_JEDEC_Assigned { get; set; }
        byte ISTM32.JTAG_JEP106 { get; set; }
        byte ISTM32.JTAG_JEP106_cont { get; set; }
        ushort ISTM32.JTAG_PartNumber { get; set; }
        byte ISTM32.JTAG_ComponentClass { get; set; }
        string ISTM32.MCU_Dev { get; set; }
        string ISTM32.MCU_RevCode { get; set; }
        string ISTM32.MCU_Storage { get; set; }
        /// <summary>
        /// Lets the STM32 helpers, which receive this object, raise change notifications through
        /// its own NotifyPropertyChanged.
        /// </summary>
        void ISTM32.NotifyPropertyChanged(string propertyName) => NotifyPropertyChanged(propertyName);
        #endregion
        #region IInputPorts
        /// <summary>
        /// Inputs report only the external equalizer and external reclocker, matching the
        /// input.exteq and input.extrc keys that ValueDeserializerPort handles.
        /// </summary>
        ReadOnlyObservableCollection<InputPort> IInputPorts.InputPorts => InputPortsReadOnly;
        bool IInputPorts.HaveInputExtEq => true;
        bool IInputPorts.HaveInputExtRc => true;
        bool IInputPorts.HaveInputIntEq => false;
        bool IInputPorts.HaveInputIntRc => false;
        bool IInputPorts.HaveInputAnalyzer => false;
        bool IInputPorts.HaveMatrix => false;
        /// <summary>
        /// Outputs are exposed through IOutputPorts; this interface returns null for them.
        /// </summary>
        ReadOnlyObservableCollection<OutputPort> IInputPorts.OutputPorts => null;
        void IInputPorts.SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
        {
            // no messages of these types coming from this type, no other action needed
        }
        #endregion
        #region IOutputPorts
        /// <summary>
        /// Outputs report only the external reclocker and external cable driver, matching the
        /// output.extrc and output.extcd keys the deserializer accepts.
        /// </summary>
        ReadOnlyObservableCollection<OutputPort> IOutputPorts.OutputPorts => OutputPortsReadOnly;
        bool IOutputPorts.HaveOutputIntRc => false;
        bool IOutputPorts.HaveOutputIntCD => false;
        bool IOutputPorts.HaveOutputExtRc => true;
        bool IOutputPorts.HaveOutputExtCD => true;
        bool IOutputPorts.HaveAutomaticChangeover => false;
        bool IOutputPorts.HaveOutputSyncSource => false;
        bool IOutputPorts.HaveMatrix => false;
        void IOutputPorts.SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts)
        {
            // no messages of these types coming from this type, no other action needed
        }
        #endregion
        #region IDiagnostics
        /// <summary>
        /// Raised each time a diagnostics entry takes a name from the device.
        /// </summary>
        public event EventHandler DiagnosticsNameIndexChanged;
        ObservableCollection<DiagnosticsEntry> IDiagnostics.Diagnostics => _Diagnostics;
        /// <summary>
        /// Called by a DiagnosticsEntryGeneric when its mask changes. The flag goes to the device
        /// as 1 or 0 under sendToLed in that entry's own section; for example, entry 4 becoming
        /// masked sends sendToLed=1 in diag.4.
        /// </summary>
        private void DiagMaskChanged(DiagnosticsEntryGeneric obj)
        {
            RequestChange("diag." + obj.OptionIndex.ToString(), "sendToLed", obj.Mask ? 1 : 0);
        }
        /// <summary>
        /// Handles diag.N sections. Only a non-null value creates an entry. Null values clear
        /// single fields, and an entry left fully empty is removed.
        /// </summary>
        private void ValueDeserializerDiag(string Section, string Name, object Value)
        {
            // Collects the characters after "diag." up to the next dot: "diag.12.x" gives "12",
            // "diag.7" gives "7". uint.Parse throws on an empty or non-numeric result before
            // anything is queued, and ValueDeserializer catches that.
            string DiagSection = "";
            for (int i = "diag.".Length; i < Section.Length; i++)
            {
                if (Section[i] == '.') break;
                DiagSection += Section[i];
            }
            uint DiagId = uint.Parse(DiagSection);
            // Lookup and collection changes all run inside Invoke, labelled "[section] name".
            Invoke("[" + Section + "] " + Name, () =>
            {
                if (Disposed) return;
                DiagnosticsEntry Entry;
                // A null for an unknown entry is dropped, so no empty entry is created.
                if (DiagnosticsLookup.ContainsKey(DiagId))
                    Entry = DiagnosticsLookup[DiagId];
                else if (Value == null)
                    return;
                else
                {
                    Entry = new DiagnosticsEntryGeneric(DiagId, DiagMaskChanged);
                    DiagnosticsLookup.Add(DiagId, Entry);
                    _Diagnostics.Add(Entry);
                }
                // Each key needs its matching value type. A non-null value of the wrong type
                // matches none of these branches and skips the null branch too, so it is ignored.
                if (Name == "name" && Value is string)
                {
                    Entry.SetName_FromDevice(Value as string);
                    DiagnosticsNameIndexChanged?.Invoke(this, EventArgs.Empty);
                }
                else if (Name == "value" && Value is int)
                    Entry.SetValueFromDevice((Value as int?).Value.ToString());
                else if (Name == "sendToLed" && Value is int)
                    Entry.SetMask_FromDevice((Value as int?).Value == 1);
                else if (Name == "syntax" && Value is string)
                    Entry.SetValueFormatFromDevice(Value as string);
                else if (Value == null)
                {
                    // Null resets the named field. sendToLed has no reset but still reaches the
                    // removal check below.
                    if (Name == "name") Entry.SetName_FromDevice("");
                    else if (Name == "value") Entry.SetValueFromDevice("");
                    else if (Name == "syntax") Entry.SetValueFormatFromDevice("rS");
                    else if (Name == "sendToLed") { }
                    // Removal needs all four conditions at once. An entry whose fields are cleared
                    // one by one disappears only when the last one is cleared, and the lookup and
                    // the view collection lose it together.
                    if (Entry.Name == "" && Entry.Value == "" && Entry.ValueFormat == "S" && !Entry.Writable)
                    {
                        DiagnosticsLookup.Remove(DiagId);
                        _Diagnostics.Remove(Entry);
                    }
                }
            });
        }
        #endregion
        #region ValueDeserializerPort
        /// <summary>
        /// Handles port.N sections. "port.3.SFP.diag.7" gives PortId 3, PortSec2 "SFP", PortSec3
        /// "diag" and PortSec4 "7". "port.3" leaves all three subsections empty and reaches the
        /// port-level keys below.
        /// </summary>
        private void ValueDeserializerPort(string Section, string Name, object Value)
        {
            #region find the right port and input and subsections
            // Sections[1] must exist and be numeric. "port." alone or "port.x" throws here, before
            // any Invoke, and ValueDeserializer catches it.
            string[] Sections = Section.Split(SplitterCharsDot);
            uint PortId = uint.Parse(Sections[1]);
            string PortSec2 = Sections.Length > 2 ? Sections[2] : "";
            string PortSec3 = Sections.Length > 3 ? Sections[3] : "";
            string PortSec4 = Sections.Length > 4 ? Sections[4] : "";
            Port P;
            // The port object is created on the calling thread, outside Invoke. A null value for
            // an unknown port creates nothing.
            if (Ports.ContainsKey(PortId)) P = Ports[PortId];
            else
            {
                // create new port
                if (Value == null) return;
                P = new Port(this, PortId);
                Ports[PortId] = P;
            }
            #endregion
            #region dispatch to subsection handlers
            {
                // Every section with a subsection returns at the end of this block, so only a bare
                // "port.N" reaches the port-level keys. Subsections other than SFP.diag are
                // dropped.
                if (PortSec2 != "")
                {
                    #region switch(PortSec2)
                    switch (PortSec2)
                    {
                        case "SFP":
                            {
                                if (PortSec3 == "diag")
                                {
                                    // Each SFP diagnostic is addressed by its own number. SFPForce
                                    // creates the module on demand, inside the queued lambda.
                                    uint DiagId = uint.Parse(PortSec4);
                                    if (Name == "name" && Value is string)
                                    {
                                        Invoke("[" + Section + "] " + Name, () =>
                                        {
                                            if (Disposed) return;
                                            P.SFPForce().SetPropertyNameFromSource(DiagId, Value as string);
                                        });
                                        return;
                                    }
                                    else if (Name == "value" && Value is string)
                                    {
                                        Invoke("[" + Section + "] " + Name, () =>
                                        {
                                            if (Disposed) return;
                                            P.SFPForce().SetPropertyValueFromSource(DiagId, Value as string);
                                        });
                                        return;
                                    }
                                    else if (Name == "syntax" && Value is string)
                                    {
                                        Invoke("[" + Section + "] " + Name, () =>
                                        {
                                            if (Disposed) return;
                                            P.SFPForce().SetPropertyValueFormatFromSource(DiagId, Value as string);
                                        });
                                        return;
                                    }
                                    else if (Name == "remove" && Value is int)
                                    {
                                        // remove=1 queues ForgetProperty and deletes the section
                                        // from the cache at once, outside Invoke. Any other remove
                                        // value is ignored. PostInstallProbe sends remove=1 to
                                        // each cached SFP diag section.
                                        if ((Value as int?).Value == 1)
                                        {
                                            Invoke("[" + Section + "] " + Name, () =>
                                            {
                                                if (Disposed) return;
                                                P.SFPForce().ForgetProperty(DiagId);
                                            });
                                            DeleteSectionCache_SectionCacheLocked(Section);
                                        }
                                        return;
                                    }
                                }
                                break;
                            }
                    }
                    #endregion
                    return;
                }
            }
            #endregion
            #region lower section, layer 1 variable assignments
            // All port-level changes are queued through Invoke and skipped after disposal.
            Invoke("[" + Section + "] " + Name, () =>
            {
                if (Disposed) return;
                // A null clears a setting. Hardware types go back to type 1, the "None" type the
                // constructor registers, and labels become empty. Only an input or output side
                // that already exists is touched. Other null keys fall through to branches that
                // all need a typed value, so they do nothing.
                if (Value == null)
                {
                    #region check wipe values
                    if (Name == "input.extrc.type")
                    {
                        if (P.InputPort != null) P.InputPort.ExtReclocker.HardwareType = HardwareTypeForce(1);
                        return;
                    }
                    else if (Name == "input.exteq.type")
                    {
                        if (P.InputPort != null) P.InputPort.ExtEqualizer.HardwareType = HardwareTypeForce(1);
                        return;
                    }
                    else if (Name == "output.extrc.type")
                    {
                        if (P.OutputPort != null) P.OutputPort.ExtReclocker.HardwareType = HardwareTypeForce(1);
                        return;
                    }
                    else if (Name == "output.extcd.type")
                    {
                        if (P.OutputPort != null) P.OutputPort.ExtCableDriver.HardwareType = HardwareTypeForce(1);
                        return;
                    }
                    else if (Name == "input.label")
                    {
                        P.InputPort?.CustomNameFromDevice("");
                        return;
                    }
                    else if (Name == "output.label")
                    {
                        P.OutputPort?.CustomNameFromDevice("");
                        return;
                    }
                    #endregion
                }
                #region PortSec2 == "" - handle port level parameters
                // Each branch matches the key and the value type together. InputPortForce and
                // OutputPortForce create that side on first use and add it to its collection.
                // Hardware type numbers are cast from int to uint, so -1 would become 4294967295.
                // Parameters strings go to the HardwareTypeInstanceTelnet bound to that key.
                // Signal-detected ints are cast directly to ESignalDetected, and SFPForce creates
                // and registers the module on first use.
                if (Name == "name" && Value is string)
                    P.NameFromDevice(Value as string);
                else if (Name == "input.label" && Value is string)
                    P.InputPortForce().CustomNameFromDevice(Value as string);
                else if (Name == "output.label" && Value is string)
                    P.OutputPortForce().CustomNameFromDevice(Value as string);
                else if (Name == "input.exteq.type" && Value is int)
                    P.InputPortForce().ExtEqualizer.HardwareType = HardwareTypeForce((uint)(Value as int?).Value);
                else if (Name == "input.exteq.parameters" && Value is string)
                    (P.InputPortForce().ExtEqualizer as HardwareTypeInstanceTelnet).ValueFromDevice(Value as string);
                else if (Name == "input.extrc.type" && Value is int)
                    P.InputPortForce().ExtReclocker.HardwareType = HardwareTypeForce((uint)(Value as int?).Value);
                else if (Name == "input.extrc.locked" && Value is int)
                    P.InputPortForce().ExtReclocker.SetReclockerLocked((Value as int?).Value == 1);
                else if (Name == "input.extrc.lockedat" && Value is int)
                {
                    // The reported number is multiplied by 1000 before it is stored; 2970 becomes
                    // 2970000. The int-to-ulong cast means a negative value wraps to a very large
                    // number.
                    ulong freqHz = (ulong)((Value as int?).Value);
                    P.InputPortForce().ExtReclocker.SetReclockerLockedAt(freqHz * 1000);
                }
                else if (Name == "input.extrc.parameters" && Value is string)
                    (P.InputPortForce().ExtReclocker as HardwareTypeInstanceTelnet).ValueFromDevice(Value as string);
                else if (Name == "input.extrc.signaldetected" && Value is int)
                    P.InputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)(Value as int?).Value;
                else if (Name == "input.exteq.signaldetected" && Value is int)
                    P.InputPortForce().ExtEqualizer.SignalDetected = (HardwareTypeInstance.ESignalDetected)(Value as int?).Value;
                else if (Name == "output.extrc.type" && Value is int)
                    P.OutputPortForce().ExtReclocker.HardwareType = HardwareTypeForce((uint)(Value as int?).Value);
                else if (Name == "output.extrc.locked" && Value is int)
                    P.OutputPortForce().ExtReclocker.SetReclockerLocked((Value as int?).Value == 1);
                else if (Name == "output.extrc.lockedat" && Value is int)
                {
                    ulong freqHz = (ulong)((Value as int?).Value);
                    P.OutputPortForce().ExtReclocker.SetReclockerLockedAt(freqHz * 1000);
                }
                else if (Name == "output.extrc.parameters" && Value is string)
                    (P.OutputPortForce().ExtReclocker as HardwareTypeInstanceTelnet).ValueFromDevice(Value as string);
                else if (Name == "output.extrc.signaldetected" && Value is int)
                    P.OutputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)(Value as int?).Value;
                else if (Name == "output.extcd.type" && Value is int)
                    P.OutputPortForce().ExtCableDriver.HardwareType = HardwareTypeForce((uint)(Value as int?).Value);
                else if (Name == "output.extcd.parameters" && Value is string)
                    (P.OutputPortForce().ExtCableDriver as HardwareTypeInstanceTelnet).ValueFromDevice(Value as string);
                else if (Name == "output.extcd.signaldetected" && Value is int)
                    P.OutputPortForce().ExtCableDriver.SignalDetected = (HardwareTypeInstance.ESignalDetected)(Value as int?).Value;
                else if (Name == "SFP.present" && Value is int)
                    P.SFPForce().Present = (Value as int?).Value == 1;
                else if (Name == "SFP.connector" && Value is string)
                    P.SFPForce().Connector = Value as string;
                else if (Name == "SFP.lengths" && Value is string)
                {
                    // Needs at least five fields split on SplitterChars, in order: single-mode,
                    // OM1, OM2, OM3 and copper lengths. Fewer fields make the indexing throw. A
                    // sixth field, if present, sets the OM4 length.
                    string[] lengths = (Value as string).Split(SplitterChars);
                    SFPModules.SFPModule P2 = P.SFPForce();
                    P2.LengthSingleModeFiber = int.Parse(lengths[0]);
                    P2.LengthMultiModeOM1Fiber = int.Parse(lengths[1]);
                    P2.LengthMultiModeOM2Fiber = int.Parse(lengths[2]);
                    P2.LengthMultiModeOM3Fiber = int.Parse(lengths[3]);
                    P2.LengthCopper = int.Parse(lengths[4]);
                    if (lengths.Count() >= 6)
                        P2.LengthMultiModeOM4Fiber = int.Parse(lengths[5]);
                }
                else if (Name == "SFP.vendorname" && Value is string)
                    P.SFPForce().Vendor = Value as string;
                else if (Name == "SFP.partnumber" && Value is string)
                    P.SFPForce().PartNumber = Value as string;
                else if (Name == "SFP.serialnumber" && Value is string)
                    P.SFPForce().SerialNumber = Value as string;
                else if (Name == "SFP.productiondate" && Value is int)
                {
                    // Splits the number as v/10000, then the next two digits, then the last two. 0
                    // clears the date. A combination that DateTime rejects also clears it: 123
                    // gives year 0, month 1, day 23, and year 0 throws.
                    int v = (Value as int?).Value;
                    if (v == 0)
                        P.SFPForce().ProductionDate = null;
                    else
                    {
                        int YY = v / 10000; v = v - YY * 10000;
                        int MM = v / 100; v = v - MM * 100;
                        int DD = v;
                        try
                        {
                            P.SFPForce().ProductionDate = new DateTime(YY, MM, DD);
                        }
                        catch (Exception)
                        {
                            P.SFPForce().ProductionDate = null;
                        }
                    }
                }
                else if (Name == "SFP.productionlot" && Value is string)
                    P.SFPForce().ProductionLot = Value as string;
                else if (Name == "SFP.revision" && Value is string)
                    P.SFPForce().Revision = Value as string;
                else if (Name == "SFP.wavelengthnm" && Value is int)
                    P.SFPForce().WaveLength = (Value as int?).Value;
                else if (Name == "SFP.bitrate" && Value is string)
                {
                    // Up to three fields give the nominal, minimum and maximum rates, each
                    // multiplied by 1000. A missing or empty field gives 0. Fields "1000", "" and
                    // "2000" give 1000000, 0 and 2000000. A parse failure is swallowed, and fields
                    // set before it keep their new values.
                    string[] bitrates = (Value as string).Split(SplitterChars);
                    SFPModules.SFPModule SP = P.SFPForce();
                    try
                    {
                        if (bitrates.Length < 1 || bitrates[0] == "")
                            SP.NominalBitRate = 0;
                        else
                            SP.NominalBitRate = ulong.Parse(bitrates[0]) * 1000;
                        if (bitrates.Length < 2 || bitrates[1] == "")
                            SP.MinimumBitRate = 0;
                        else
                            SP.MinimumBitRate = ulong.Parse(bitrates[1]) * 1000;
                        if (bitrates.Length < 3 || bitrates[2] == "")
                            SP.MaximumBitRate = 0;
                        else
                            SP.MaximumBitRate = ulong.Parse(bitrates[2]) * 1000;
                    }
                    catch
                    { }
                }
                #endregion
            });
            #endregion
        }
        /// <summary>
        /// Builds the label for a queued port write using the same section split as
        /// ValueDeserializerPort. Unlike that method, subsections other than SFP fall through to
        /// the port-level names. Inside SFP only diag values get a specific label:
        /// "port.2.SFP.diag.5" with a string value gives "Port 2, SFP parameter 5".
        /// </summary>
        private static string LookupVariableName_Port(string Section, string Name, object Value)
        {
            #region find the right port and input and subsections
            string[] Sections = Section.Split(SplitterCharsDot);
            uint PortId = uint.Parse(Sections[1]);
            string PortSec2 = Sections.Length > 2 ? Sections[2] : "";
            string PortSec3 = Sections.Length > 3 ? Sections[3] : "";
            string PortSec4 = Sections.Length > 4 ? Sections[4] : "";
            #endregion
            #region dispatch to subsection handlers
            {
                if (PortSec2 != "")
                {
                    #region switch(PortSec2)
                    switch (PortSec2)
                    {
                        case "SFP":
                            {
                                if (PortSec3 == "diag")
                                {
                                    uint DiagId = uint.Parse(PortSec4);
                                    if (Name == "value" && Value is string)
                                        return "Port " + PortId.ToString() + ", SFP parameter " + DiagId.ToString();
                                }
                                return "Unknown SFP parameter on port " + PortId.ToString();
                            }
                    }
                    #endregion
                }
            }
            #endregion
            #region lower section, layer 1 variable assignments
            // Only settable string keys get names here; every other key, and every null value,
            // ends in the generic text.
            if (Name == "input.label" && Value is string)
                return "Port " + PortId.ToString() + " input, label";
            else if (Name == "input.exteq.parameters" && Value is string)
                return "Port " + PortId.ToString() + " input, equalizer parameters";
            else if (Name == "input.extrc.parameters" && Value is string)
                return "Port " + PortId.ToString() + " input, reclocker parameters";
            else if (Name == "output.label" && Value is string)
                return "Port " + PortId.ToString() + " output, label";
            else if (Name == "output.extrc.parameters" && Value is string)
                return "Port " + PortId.ToString() + " output, reclocker parameters";
            else if (Name == "output.extcd.parameters" && Value is string)
                return "Port " + PortId.ToString() + " output, cable driver parameters";
            #endregion
            return "Unknown port " + PortId.ToString() + " property";
        }
        /// <summary>
        /// Names a queued write for the queue view; port keys get their own label.
        /// </summary>
        public override string LookupVariableName(string Section, string Name, object Value)
            => Section.StartsWith("port.") ? LookupVariableName_Port(Section, Name, Value) : base.LookupVariableName(Section, Name, Value);
        #endregion
        #region BarnColor_4xSFP variables
        /// <summary>
        /// Stays "" from the constructor; the model the device reports is stored in firmwareModel
        /// by the method below.
        /// </summary>
        public string BarnColor_4xSFP_Flex_model { get; private set; } = "";
        /// <summary>
        /// Compares with the current firmwareModel, so an unchanged model raises no notification.
        /// </summary>
        private void BarnColor_4xSFP_Flex_model_from_device(string Value) { if (firmwareModel == Value) return; firmwareModel = Value; NotifyPropertyChanged("firmwareModel"); }
        public string BarnColor_4xSFP_Flex_pcb_serialnumber { get; private set; } = "";
        /// <summary>
        /// The serial number is stored twice, in its own property and in firmwareSerialNumber, each
        /// with its own notification.
        /// </summary>
        private void BarnColor_4xSFP_Flex_pcb_serialnumber_from_device(string Value) { if (BarnColor_4xSFP_Flex_pcb_serialnumber == Value) return; BarnColor_4xSFP_Flex_pcb_serialnumber = Value; NotifyPropertyChanged("BarnColor_4xSFP_Flex_pcb_serialnumber"); firmwareSerialNumber = Value; NotifyPropertyChanged("firmwareSerialNumber"); }
        public string BarnColor_4xSFP_Flex_pcb_version { get; private set; } = "";
        /// <summary>
        /// Maps the board code: 0 is "Unknown", 1 and 2 have named strings, and every other value
        /// is "Undefined". No notification is raised when the mapped text is unchanged.
        /// </summary>
        private void BarnColor_4xSFP_Flex_pcb_version_from_device(int _Value) {
            string Value;
            switch (_Value) {
                default: Value = "Undefined"; break;
                case 0: Value = "Unknown"; break;
                case 1: Value = "4xSFP v1.0_202306"; break;
                case 2: Value = "4xSFP v1.1_202309"; break;
            }
            if (BarnColor_4xSFP_Flex_pcb_version == Value) return; BarnColor_4xSFP_Flex_pcb_version = Value; NotifyPropertyChanged("BarnColor_4xSFP_Flex_pcb_version"); }
        string IFirmwareVersion.FirmwareVersion => BarnColor_4xSFP_Flex_firmwareversion;
        private string BarnColor_4xSFP_Flex_firmwareversion = "";
        /// <summary>
        /// Raises "FirmwareVersion", the interface property name, rather than the field's name.
        /// </summary>
        private void BarnColor_4xSFP_Flex_firmwareversion_from_device(string Value) { if (BarnColor_4xSFP_Flex_firmwareversion == Value) return; BarnColor_4xSFP_Flex_firmwareversion = Value; NotifyPropertyChanged("FirmwareVersion"); }
        /// <summary>
        /// Turns an uptime in seconds into the local time the device started. 3600 gives the moment
        /// one hour before now, formatted as short date and short time. -1, used for a null from
        /// the device, clears sysUptime.
        /// </summary>
        private void BarnColor_4xSFP_Flex_sysUptime_from_device(int uptime) {
			if (uptime == -1)
			{
                sysUptime = null;
				return;
			}
            DateTime Value = DateTime.Now.Subtract(new TimeSpan(0, 0, uptime));
            sysUptime = Value.ToShortDateString() + " " + Value.ToShortTimeString(); 
        }
        public int BarnColor_4xSFP_Flex_LED { get; private set; }
        private void BarnColor_4xSFP_Flex_LED_from_device(int Value) { if (BarnColor_4xSFP_Flex_LED == Value) return; BarnColor_4xSFP_Flex_LED = Value; NotifyPropertyChanged("BarnColor_4xSFP_Flex_LED"); }
        /// <summary>
        /// -1 until the device reports a value, and again after a null.
        /// </summary>
        public int BarnColor_4xSFP_Flex_MADI { get; private set; } = -1;
        private void BarnColor_4xSFP_Flex_MADI_from_device(int Value) { if (BarnColor_4xSFP_Flex_MADI == Value) return; BarnColor_4xSFP_Flex_MADI = Value; NotifyPropertyChanged("BarnColor_4xSFP_Flex_MADI"); }
        /// <summary>
        /// Register lists keyed 1 to 8, all filled in the constructor. Incoming
        /// "12150.&lt;id&gt;.&lt;reg&gt;" keys update them, and DebugSubmit writes to the device
        /// with the same key form.
        /// </summary>
        public readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12150s = new Dictionary<int, ObservableCollection<DebugRegistersView.Register>>();
        /// <summary>
        /// Searches the list in order by RealIndex. A register number not in the list is dropped,
        /// after a break into an attached debugger.
        /// </summary>
        private void Parse(ObservableCollection<DebugRegistersView.Register> Registers, int Reg, int Value)
        {
            foreach (DebugRegistersView.Register reg in Registers)
            {
                if (reg.RealIndex == Reg)
                {
                    reg.RealValue = Value;
                    return;
                }
            }
            if (Debugger.IsAttached)
                Debugger.Break();
        }
        #endregion
        /// <summary>
        /// Handles the device-level BarnColor4xSFP section inside Invoke. Nulls reset only uptime
        /// and MADI; other nulls are ignored, as are typed values that fit no key.
        /// </summary>
        private void ValueDeserializer_BarnColor4xSFP(string Name, object Value)
        {
            Invoke("[BarnColor4xSFP] " + Name, () =>
            {
                if (Disposed) return;
                if (Value == null)
                {
                    // Nulls
                    if (Name == "model") { }
                    else if (Name == "pcb_serialnumber") { }
                    else if (Name == "pcb_version") { }
                    else if (Name == "firmwareversion") { }
                    else if (Name == "sysUptime") BarnColor_4xSFP_Flex_sysUptime_from_device(-1);
                    else if (Name == "MADI") BarnColor_4xSFP_Flex_MADI_from_device(-1);
                    return;
                }
                else if (Name == "model" && Value is string)
                    BarnColor_4xSFP_Flex_model_from_device(Value as string);
                else if (Name == "pcb_serialnumber" && Value is string)
                    BarnColor_4xSFP_Flex_pcb_serialnumber_from_device(Value as string);
                else if (Name == "pcb_version" && Value is int)
                    BarnColor_4xSFP_Flex_pcb_version_from_device((Value as int?).Value);
                else if (Name == "firmwareversion" && Value is string)
                    BarnColor_4xSFP_Flex_firmwareversion_from_device(Value as string);
                else if (Name == "LED" && Value is int)
                    BarnColor_4xSFP_Flex_LED_from_device((Value as int?).Value);
                else if (Name == "sysUptime" && Value is int)
                    BarnColor_4xSFP_Flex_sysUptime_from_device((Value as int?).Value);
                else if (Name == "stmid" && Value is string)
                    STM32.stmid_from_device(this, Value as string);
                else if (Name == "jtagid" && Value is string)
                    STM32.jtagid_from_device(this, Value as string);
                else if (Name == "MADI" && Value is int)
                    BarnColor_4xSFP_Flex_MADI_from_device((Value as int?).Value);
                else
                {
                    // Any other key with three dot-separated parts and an int value is a register
                    // report: "12150.3.16" sets register 16 of list 3. A list number outside 1 to
                    // 8, or a non-numeric part, throws and is swallowed.
                    string[] Names = Name.Split(SplitterCharsDot);
                    if (Names.Count() == 3 && Value is int)
                    {
                        try
                        {
                            if (Names[0] == "12150")
                                Parse(GS12150s[int.Parse(Names[1])], int.Parse(Names[2]), (Value as int?).Value);
                        }
                        catch
                        {
                            if (Debugger.IsAttached)
                                Debugger.Break();
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Entry point for every decoded command, routed by section name or prefix. Exceptions
        /// thrown while routing, such as parse errors before a handler reaches Invoke, are
        /// swallowed after a break into an attached debugger. Unknown sections are ignored.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            try
            {
                #region switch (Section)
                if (Section == "BarnColor4xSFP")
                    ValueDeserializer_BarnColor4xSFP(Name, Value);
                else if (Section.Length >= 9 && Section.Substring(0, 9) == "hardware.")
                    ValueDeserializerHardware(Section, Name, Value);
                else if (Section.Length >= 5 && Section.Substring(0, 5) == "port.")
                    ValueDeserializerPort(Section, Name, Value);
                else if (Section.Length >= 5 && Section.Substring(0, 5) == "diag.")
                    ValueDeserializerDiag(Section, Name, Value);
                #endregion
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }
        /// <summary>
        /// Each detection attempt gets a probe of this device's own type, which opens its own
        /// connection.
        /// </summary>
        internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
            => new DetectionThread_Probe_BarnColor_4xSFP_Flex(Parent as BarnColor_4xSFP_Flex, host, port);
        /// <summary>
        /// Writes a register through the BarnColor4xSFP section, using the same "chip.id.reg" key
        /// form the device reports: ("12150", 2, 16, v) sends key 12150.2.16 with value v.
        /// </summary>
        public void DebugSubmit(string Chip, int id, int reg, int value)
        {
            RequestChange("BarnColor4xSFP", Chip + "." + id.ToString() + "." + reg.ToString(), value);
        }
        /// <summary>
        /// Joins the serial number and board version with a comma, so "AB12" and 2 give "AB12,2".
        /// They are queued as a dedicated write object, not as a cached section value.
        /// </summary>
        public void SerialNumber_Request(string Password, string SerialNumber, byte PcbVersion)
        {
            RequestChange(new WriteQueueObjectBarnColor_4xSFP_Flex_SetSerial(Password, SerialNumber + "," + PcbVersion.ToString(), this));
        }
        /// <summary>
        /// Queued like any other setting in the BarnColor4xSFP section; MADI_Request works the same
        /// way.
        /// </summary>
        public void LED_Request(int LED)
        {
            RequestChange("BarnColor4xSFP", "LED", LED);
        }
        public void MADI_Request(int MADI)
        {
            RequestChange("BarnColor4xSFP", "MADI", MADI);
        }
        /// <summary>
        /// Probes one host and port. It opens a connection, waits up to TCPCONNECT_TIMEOUT for the
        /// identification exchange, and reports the outcome to the parent through
        /// DetectionThread_Finished.
        /// </summary>
        public class DetectionThread_Probe_BarnColor_4xSFP_Flex : DetectionThread_Probe
        {
            private BarnColor_4xSFP_Flex Parent;
            private System.Timers.Timer DetectionTimeOut;
            public DetectionThread_Probe_BarnColor_4xSFP_Flex(BarnColor_4xSFP_Flex Parent, IPAddress host, ushort port)
            {
                this.Parent = Parent;
                try
                {
                    // ProbeFinished is given to the client as its finish callback, and the
                    // parent's log method as its logger.
                    Client = new BarnColor_4xSFP_Flex_SDIConnectionTCP(host, port, ProbeFinished, Parent.DetectionThread_DoLog);
                }
                catch (Exception Ex)
                {
                    // If the client cannot be created, the log and the finish call run on the
                    // thread pool, so the parent learns of the failure after this constructor has
                    // returned.
                    ThreadPool.QueueUserWorkItem((object? a) => {
                        Parent.DetectionThread_DoLog("[" + host.ToString() + "]:" + port.ToString() + " " + Ex.Message);
                        ProbeFinished(null);
                    });
                    return;
                }
                try
                {
                    // Client.Start and the timer set-up run on a pool thread, so the constructor
                    // does not wait for them.
                    if (!ThreadPool.QueueUserWorkItem(Helper))
                    {
                        throw new Exception("Should not happen");
                    }
                }
                catch
                {
                    // If queuing fails, the parent is told at once and the reference is dropped.
                    if (Debugger.IsAttached) Debugger.Break();
                    Parent.DetectionThread_Finished(this);
                    Parent = null;
                    return;
                }
            }
            private void Helper(object? state)
            {
                try
                {
                    Client.Start();
                    // One-shot timer: with AutoReset false, Elapsed fires once after
                    // TCPCONNECT_TIMEOUT milliseconds unless ProbeFinished stops it first; Elapsed
                    // calls Abort.
                    DetectionTimeOut = new(TCPCONNECT_TIMEOUT);
                    DetectionTimeOut.AutoReset = false;
                    DetectionTimeOut.Elapsed += DetectionTimeOut_Elapsed;
                    DetectionTimeOut.Enabled = true;
                }
                catch{}
            }

            private void DetectionTimeOut_Elapsed(object? sender, ElapsedEventArgs e)
            {
                Abort();
            }

            ~DetectionThread_Probe_BarnColor_4xSFP_Flex()
            {
            }

            /// <summary>
            /// Close errors are swallowed, so Abort on a client that is already closed or never
            /// started throws nothing.
            /// </summary>
            public override void Abort()
            {
                try
                {
                    Client.Close();
                }
                catch
                { }
            }

            /// <summary>
            /// Runs when the connection attempt ends. The timer clean-up is wrapped in try because
            /// the timer does not exist yet if the client finishes before Helper creates it.
            /// Success is read from the client, and a null client counts as failure. Parent is
            /// cleared after reporting.
            /// </summary>
            private void ProbeFinished(TelnetClient? obj)
            {
                try
                {
                    DetectionTimeOut.Stop();
                    DetectionTimeOut.Dispose();
                    DetectionTimeOut = null;
                }
                catch { }
                if (obj != null)
                    Successfull = (obj as BarnColor_4xSFP_Flex_SDIConnectionTCP).Successfull;
                else
                    Successfull = false;
                Parent.DetectionThread_Finished(this);
                Parent = null;
            }
        }
        /// <summary>
        /// Telnet client used first for probing and, once installed, as the live connection. Before
        /// Install it records identification values and buffers every command except acks and naks.
        /// Install replays that buffer and switches to forwarding.
        /// </summary>
        public class BarnColor_4xSFP_Flex_SDIConnectionTCP : TelnetClient, IDisposable
        {
            private Action<BarnColor_4xSFP_Flex_SDIConnectionTCP> OnCloseCallback;
            private Action<BarnColor_4xSFP_Flex_SDIConnectionTCP, Command> OnChangeCallback;

            /// <summary>
            /// Becomes 1 when the BarnColor4xSFP section header arrives and stays 1, so identity
            /// keys count only from that section onward.
            /// </summary>
            int ProbeSection = 0;
            /// <summary>
            /// Set when identification succeeds; after that, incoming commands are still buffered
            /// but no longer inspected for identity keys.
            /// </summary>
            bool ProbeDone = false;

            /// <summary>
            /// Asks the device to identify itself by sending "[id]" and counts one pending ack or
            /// nak. The probe can succeed only when that count returns to zero.
            /// </summary>
            internal override void RaiseConnected()
            {
                try
                {
                    byte[] Out = Encoding.ASCII.GetBytes("[id]\n");
                    BackBufferAckNak++;
                    Client.Send(Out);
                }
                catch
                {}
                base.RaiseConnected();
            }

            private readonly object BufferLock = new();
            /// <summary>
            /// Number of acks or naks still expected for requests sent during probing.
            /// </summary>
            private int BackBufferAckNak = 0;
            /// <summary>
            /// Commands received before Install. Install sets it to null, which switches Queue to
            /// forwarding.
            /// </summary>
            private List<Command> BackBuffer = new();
            public BarnColor_4xSFP_Flex_SDIConnectionTCP(IPAddress Host, ushort Port, Action<TelnetClient> ProbeFinished, Action<string> ProbeDoLog)
                : base(Host, Port, ProbeFinished, ProbeDoLog)
            {
                AcceptErrorsInFirstLine = true;
            }


            /// <summary>
            /// After the base dispose, the change callback is dropped, so commands that would be
            /// forwarded later go nowhere.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                OnChangeCallback = null;

            }

            /// <summary>
            /// Identity values captured during probing. All four must be non-null for the probe to
            /// succeed, and PreInstallProbe reads the model, serial number and board version.
            /// </summary>
            public string ModelDetected { get; internal set; } = null;
            public string PCBSerialNumberDetected { get; internal set; } = null;
            public int? PCBVersionDetected { get; internal set; } = null;
            public string firmwareversionDetected { get; internal set; } = null;

            /// <summary>
            /// Called for each decoded command. BufferLock is taken and released by hand, so each
            /// return path exits it first. While BackBuffer exists, an ack or nak lowers the
            /// pending count, and reaching zero with all four identity values set ends the probe.
            /// Other commands are buffered and checked for identity keys. After Install, commands
            /// go straight to OnChangeCallback.
            /// </summary>
            protected override void Queue(Command Item)
            {
                try
                {
                    Monitor.Enter(BufferLock);
                    if (BackBuffer != null)
                    {
                        if (Item.Type == Command.CommandType.Ack || Item.Type == Command.CommandType.Nak)
                        {
                            // Waiting for response to firware version request
                            if (BackBufferAckNak > 0)
                            {
                                BackBufferAckNak--;
                                if (BackBufferAckNak == 0)
                                {
                                    if (ModelDetected != null && PCBSerialNumberDetected != null && PCBVersionDetected != null && firmwareversionDetected != null)
                                    {
                                        Successfull = true;
                                        ProbeDone = true;
                                        Monitor.Exit(BufferLock);
                                        RaiseProbeFinished();
                                        return;
                                    }
                                }
                            }
                        }
                        else
                            BackBuffer.Add(Item);
                        if (!ProbeDone)
                        {
                            if (Item.Type == Command.CommandType.Section && Item.Name == "BarnColor4xSFP")
                                ProbeSection = 1;
                            else if (Item.Type == Command.CommandType.ValueString && ProbeSection == 1 && Item.Name == "model")
                                ModelDetected = Item.ValueString.ToUpper();
                            else if (Item.Type == Command.CommandType.ValueString && ProbeSection == 1 && Item.Name == "pcb_serialnumber")
                                PCBSerialNumberDetected = Item.ValueString;
                            else if (Item.Type == Command.CommandType.ValueInt && ProbeSection == 1 && Item.Name == "pcb_version")
                                PCBVersionDetected = Item.ValueInt;
                            else if (Item.Type == Command.CommandType.ValueString && ProbeSection == 1 && Item.Name == "firmwareversion")
                                firmwareversionDetected = Item.ValueString;
                            else
                            {
                                // A command that is not an identity key leaves here and releases
                                // the lock; if it was not an ack or nak, it is already in the
                                // buffer.
                                Monitor.Exit(BufferLock);
                                return;
                            }
                        }
                    }
                    else
                    {
                        try {
                            OnChangeCallback?.Invoke(this, Item);
                        }
                        catch {
                            if (Debugger.IsAttached)
                                Debugger.Break();
                        }
                    }
                    Monitor.Exit(BufferLock);
                }
                catch {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
            /// <summary>
            /// Runs the base close handling first, then the installed close callback under
            /// BufferLock, so it cannot overlap an Install replay.
            /// </summary>
            internal override void RaiseClose()
            {
                try
                {
                    base.RaiseClose();
                    Monitor.Enter(BufferLock);
                    if (OnCloseCallback != null)
                        OnCloseCallback(this);
                    Monitor.Exit(BufferLock);
                }
                catch {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            /// <summary>
            /// Hands the connection to the device object. If the socket is already gone, only the
            /// close callback runs. Otherwise buffered commands are replayed in arrival order while
            /// BufferLock is held. A command arriving meanwhile waits in Queue, then finds
            /// BackBuffer null and is forwarded after the replay.
            /// </summary>
            public void Install(Action<BarnColor_4xSFP_Flex_SDIConnectionTCP> OnClose, Action<BarnColor_4xSFP_Flex_SDIConnectionTCP, Command> OnChange)
            {
                Monitor.Enter(BufferLock);
                OnCloseCallback = OnClose;
                if (Client == null || !Client.Connected)
                {
                    Monitor.Exit(BufferLock);
                    RaiseClose();
                    return;
                }
                OnChangeCallback = OnChange;
                try
                {
                    if (BackBuffer != null)
                    {
                        foreach (Command CopyCommand in BackBuffer)
                            OnChange(this, CopyCommand);
                        BackBuffer.Clear();
                        BackBuffer = null;
                    }
                }
                catch {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
                finally {
                    Monitor.Exit(BufferLock);
                }
            }
        }

        /// <summary>
        /// A serial-number write with its own execution: the password becomes part of the key name,
        /// and the value is the "serial,version" text.
        /// </summary>
        public class WriteQueueObjectBarnColor_4xSFP_Flex_SetSerial : WriteQueueObjectCommonParametersWrite
        {
            internal string Password;
            internal string SerialNumber;
            /// <summary>
            /// Adds the password and the serial number after the base fields, one per line;
            /// WriteQueueObjectTelnetParameters reads them back in that order.
            /// </summary>
            public override string Serialize()
            {
                return base.Serialize()
                    + Password.ToString() + "\n"
                    + SerialNumber.ToString() + "\n"
                    ;
            }
            public WriteQueueObjectBarnColor_4xSFP_Flex_SetSerial(string Password, string SerialNumber, BarnColor_4xSFP_Flex Target)
            {
                this.Password = Password;
                this.SerialNumber = SerialNumber;
                this.Target = Target;
                Description = "Set BarnColor 4xSFP-Flex Serial Number";
            }
            static readonly char[] SplittersNewLine = new char[] { '\n' };
            /// <summary>
            /// Restores the two fields from newline-separated text. At least two lines are needed,
            /// or the indexing throws.
            /// </summary>
            public void WriteQueueObjectTelnetParameters(string SerializedString)
            {
                string[] SerializedElements = SerializedString.Split(SplittersNewLine);
                this.Password = SerializedElements[0];
                this.SerialNumber = SerializedElements[1];
                Description = "Set BarnColor 4xSFP-Flex Serial Number";
            }
            /// <summary>
            /// Under SectionCacheLock, two ack/nak waiters are queued before the send. It then
            /// waits for two replies, matching those waiters. ExecuteFinalize runs on every path,
            /// including failure.
            /// </summary>
            protected override void Execute()
            {
                ExecuteInit();
                try
                {
                    lock (((BarnColor_4xSFP_Flex)Target).SectionCacheLock)
                    {
                        ((BarnColor_4xSFP_Flex)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        ((BarnColor_4xSFP_Flex)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
                        ((BarnColor_4xSFP_Flex)Target).WriteClient_Send_SectionCacheLocked("BarnColor4xSFP", "set_serial_number_" + Password, SerialNumber);
                    }
                    ExecuteWaitAcksOrThrow(2);
                    return;
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
                finally
                {
                    ExecuteFinalize();
                }
            }
        }
        #region KeepAliveTimeout
        /// <summary>
        /// Guards the heartbeat counter, which both the timer thread and the ack/nak callbacks
        /// change.
        /// </summary>
        private object KeepAliveTimeout_Elapsed_Lock = new object();
        private TelnetObject.AckNakWaiter KeepAliveTimeout_Elapsed_AckNakTracker;
        /// <summary>
        /// Heartbeats sent and not yet answered; any non-zero value at a tick means the previous
        /// heartbeat got no reply.
        /// </summary>
        private int KeepAliveTimeout_Elapsed_AckNakPending = 0;
        /// <summary>
        /// The same callback is given for all three outcomes the waiter reports, so any reply
        /// clears one pending heartbeat.
        /// </summary>
        private void KeepAliveTimeout_Elapsed_AckNakCallback()
        {
            lock (KeepAliveTimeout_Elapsed_Lock)
            {
                KeepAliveTimeout_Elapsed_AckNakPending--;
            }
        }
        /// <summary>
        /// Every KEEPALIVE_TIMEOUT milliseconds: if an earlier heartbeat is still unanswered, the
        /// write client is closed; then a new heartbeat is sent. The sender check ignores ticks
        /// from any timer that is no longer the current KeepAliveTimeout.
        /// </summary>
        private void KeepAliveTimeout_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (sender != KeepAliveTimeout) return;
            lock (KeepAliveTimeout_Elapsed_Lock)
            {
                if (KeepAliveTimeout_Elapsed_AckNakPending != 0)
                {
                    // terminate the connection, spam too many unresponded heartbeats
                    try
                    {
                        WriteClient.RaiseClose();
                    }
                    catch { }
                }
            }
            // The waiter is queued and the counter raised before "[BarnColor4xSFP]" is sent, all
            // under SectionCacheLock, so a quick reply already has a waiter and a count to lower.
            lock (SectionCacheLock)
            {
                AckNakQueue_SectionCacheLocked(KeepAliveTimeout_Elapsed_AckNakTracker);
                lock (KeepAliveTimeout_Elapsed_Lock)
                {
                    KeepAliveTimeout_Elapsed_AckNakPending++;
                }
                try
                {
                    WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes("[BarnColor4xSFP]\n"));
                }
                catch { }
            }
        }
        #endregion
        #region SectionInDevice
        /// <summary>
        /// Copies identity from the successful probe before its client is taken over. An empty
        /// serial shows as "??", and the board version follows after a space: "" with version 2
        /// gives "?? 2".
        /// </summary>
        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            var ClientCopy = (Probe as DetectionThread_Probe_BarnColor_4xSFP_Flex).Client as BarnColor_4xSFP_Flex_SDIConnectionTCP;
            firmwareModel = ClientCopy.ModelDetected;
            firmwareSerialNumber = (ClientCopy.PCBSerialNumberDetected == "" ? "??" : ClientCopy.PCBSerialNumberDetected) + " " + ClientCopy.PCBVersionDetected.ToString();
        }
        /// <summary>
        /// Takes the probe's client as the write connection, clears state cached from an earlier
        /// connection, replays the buffered commands and starts the heartbeat timer, in that order.
        /// </summary>
        internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
        {
            DetectionThread_Probe_BarnColor_4xSFP_Flex P = Probe as DetectionThread_Probe_BarnColor_4xSFP_Flex;

            BarnColor_4xSFP_Flex_SDIConnectionTCP Client = P.StealClient() as BarnColor_4xSFP_Flex_SDIConnectionTCP;

            InstallWriteClient(Client);
            lock (SectionCacheLock)
            {
                bool Have_BarnColor4xSFP_Section = Sections.ContainsKey("BarnColor4xSFP");

                // remove old SFP modules
                foreach (KeyValuePair<string, Section<WriteQueueObjectTelnetGeneric>> K in Sections.ToList())
                {
                    // Runs over a copy of the section list. Each cached section shaped
                    // port.N.SFP.diag.M, five dot-separated parts, gets remove=1, the key that
                    // ValueDeserializerPort handles by forgetting the SFP property.
                    string[] ks = K.Key.Split(SplitterCharsDot);
                    if (ks.Count() == 5
                        && ks[0] == "port"
                        && ks[2] == "SFP"
                        && ks[3] == "diag")
                    {
                        K.Value.ValueFromDevice("remove", 1);
                    }
                }

                // remove old diagnostics entries
                foreach (string Key in Sections.Keys.ToArray())
                {
                    // Cached diag.N sections are deleted, with the id read the same way as in
                    // ValueDeserializerDiag. The matching entries leave DiagnosticsLookup and
                    // _Diagnostics on the dispatcher through BeginInvoke, which returns before
                    // that work runs.
                    if (Key.Length >= 5 && Key.Substring(0, 5) == "diag.")
                    {
                        string DiagSection = "";
                        for (int i = "diag.".Length; i < Key.Length; i++)
                        {
                            if (Key[i] == '.') break;
                            DiagSection += Key[i];
                        }
                        uint DiagId = uint.Parse(DiagSection);
                        eventInvoker.BeginInvoke((Action)(() =>
                        {
                            if (DiagnosticsLookup.ContainsKey(DiagId))
                            {
                                _Diagnostics.Remove(DiagnosticsLookup[DiagId]);
                                DiagnosticsLookup.Remove(DiagId);
                            }
                        }));
                        DeleteSectionCache_SectionCacheLocked(Key);
                    }
                }
            }

            // Replay of the buffered commands starts only after the cached SFP and diag sections
            // have been dealt with.
            Client.Install(ClientOnClose, ClientOnChange);
            // The heartbeat timer and its waiter are created on the dispatcher thread. The waiter
            // exists before Enabled is set, so the first tick finds it.
            eventInvoker.Invoke(() =>
            {
                KeepAliveTimeout = new System.Timers.Timer(KEEPALIVE_TIMEOUT);
                KeepAliveTimeout.AutoReset = true;
                KeepAliveTimeout.Elapsed += KeepAliveTimeout_Elapsed;
                KeepAliveTimeout_Elapsed_AckNakTracker = new TelnetObject.AckNakWaiter(KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback);
                KeepAliveTimeout.Enabled = true;
            });
        }
        #endregion
        /// <summary>
        /// Type 1 is registered as "None" first, because new port sides and null-value wipes both
        /// use _HardwareTypes[1]. Eight register lists are prepared for ids 1 to 8 and the
        /// read-only port wrappers are built before detection starts.
        /// </summary>
        public BarnColor_4xSFP_Flex(Dispatcher eventInvoker, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker, true, ConnectToHost, TelnetPort, LastHost, LastPort, eNeedHardwareTypes.Yes)
        {
            _HardwareTypes[1] = new HardwareType(1, "None");
            firmwareModel = "BarnColor 4xSFP-Flex Client";
            firmwareSerialNumber = "N/A";
            BarnColor_4xSFP_Flex_model = "";
            BarnColor_4xSFP_Flex_pcb_serialnumber = "";
            BarnColor_4xSFP_Flex_pcb_version = "";
            BarnColor_4xSFP_Flex_firmwareversion = "";
            ((ISTM32)this).MCU_Dev = "Unknown";
            ((ISTM32)this).MCU_RevCode = "Unknown";
            ((ISTM32)this).MCU_Storage = "Unknown";
            GS12150s[1] = new();
            GS12150s[2] = new();
            GS12150s[3] = new();
            GS12150s[4] = new();
            GS12150s[5] = new();
            GS12150s[6] = new();
            GS12150s[7] = new();
            GS12150s[8] = new();
            // Each list receives the register set for 12150, the same number used as the key
            // prefix of register reports.
            SemtechDebug.FillInRegisters(GS12150s[1], 12150);
            SemtechDebug.FillInRegisters(GS12150s[2], 12150);
            SemtechDebug.FillInRegisters(GS12150s[3], 12150);
            SemtechDebug.FillInRegisters(GS12150s[4], 12150);
            SemtechDebug.FillInRegisters(GS12150s[5], 12150);
            SemtechDebug.FillInRegisters(GS12150s[6], 12150);
            SemtechDebug.FillInRegisters(GS12150s[7], 12150);
            SemtechDebug.FillInRegisters(GS12150s[8], 12150);
            _sysName = sysName;
            _sysContact = sysContact;
            _sysLocation = sysLocation;
            _SFPs = new();
            InputPorts = new();
            InputPortsReadOnly = new(InputPorts);
            this.OutputPorts = new();
            OutputPortsReadOnly = new(OutputPorts);
            DetectionThread_Request_Restart();
        }
        #region Deserialize Serialize
        /// <summary>
        /// Appends the three escaped MIB-II strings as name=value lines; Deserialize reads the same
        /// names back.
        /// </summary>
        public override string Serialize()
        {
            return base.Serialize()
                + "sysName=" + TornetraDeviceBase.serialize_escape(_sysName) + "\n"
                + "sysContact=" + TornetraDeviceBase.serialize_escape(_sysContact) + "\n"
                + "sysLocation=" + TornetraDeviceBase.serialize_escape(_sysLocation) + "\n"
                ;
        }
        public static BarnColor_4xSFP_Flex Deserialize(TornetraDeviceManager Manager, string Input)
        {
            IPAddress TelnetHost = IPAddress.Parse("127.0.0.1");
            ushort TelnetPort = 2167;
            IPAddress TelnetLastHost = null;
            ushort TelnetLastPort = 2167;
            string sysName = "";
            string sysContact = "";
            string sysLocation = "";
            foreach (string line in Input.Split(new char[] { '\n' }))
            {
                if (line == "") continue;
                // Splits at the first '=', so "sysName=a=b" gives name sysName and value "a=b".
                int i = line.IndexOf('=');
                if (i < 0) throw new ArgumentException("Serialized input is not valid");
                string Name = line.Substring(0, i);
                string Value = line.Substring(i + 1);

                #region switch (Name)
                if (Name == "TelnetForceConnect") bool.Parse(Value);
                else if (Name == "TelnetHost") { if (Value == "null") TelnetHost = null; else TelnetHost = IPAddress.Parse(Value); }
                else if (Name == "TelnetPort") TelnetPort = ushort.Parse(Value);
                else if (Name == "TelnetLastHost") { if (Value == "null") TelnetLastHost = null; else TelnetLastHost = IPAddress.Parse(Value); }
                else if (Name == "TelnetLastPort") TelnetLastPort = ushort.Parse(Value);
                else if (Name == "sysName") sysName = TornetraDeviceBase.serialize_unescape(Value);
                else if (Name == "sysContact") sysContact = TornetraDeviceBase.serialize_unescape(Value);
                else if (Name == "sysLocation") sysLocation = TornetraDeviceBase.serialize_unescape(Value);
                #endregion
            }

            return new BarnColor_4xSFP_Flex(Manager.Dispatcher, TelnetHost, TelnetPort, TelnetLastHost, TelnetLastPort, sysName, sysContact, sysLocation);
        }

        #endregion
        #region VirtualRequest
        /// <summary>
        /// Pending local changes keyed by property name: at most one per name, with a newer request
        /// replacing the older one.
        /// </summary>
        protected Dictionary<string, VirtualRequestChange> VirtualRequests = new();

        /// <summary>
        /// A write-queue item that changes a locally stored MIB-II string; nothing is sent to the
        /// device.
        /// </summary>
        public class VirtualRequestChange : WriteQueueObject
        {

            public string Name, Value;

            /// <summary>
            /// Registers itself as the pending request for Name before deleting the older one. The
            /// older request's Delete then finds itself replaced and leaves the dictionary entry
            /// alone.
            /// </summary>
            public VirtualRequestChange(string Name, string Value, BarnColor_4xSFP_Flex Owner, PropertyChangedEventHandler PropertyChangedCallback)
            {
                if (PropertyChangedCallback != null)
                    PropertyChanged += PropertyChangedCallback;
                VirtualRequestChange Old = null;
                this.Name = Name;
                this.Value = Value;
                this.Target = Owner;
                this.Description = Name;
                if (Owner.VirtualRequests.ContainsKey(Name))
                    Old = Owner.VirtualRequests[Name];
                Owner.VirtualRequests[Name] = this;
                Owner.NotifyPropertyChanged(Name);
                if (Old != null) Old.Delete();
            }
            /// <summary>
            /// Removes the dictionary entry only if it still points at this request; the
            /// write-queue removal is raised on every call.
            /// </summary>
            public override void Delete()
            {
                BarnColor_4xSFP_Flex P = (BarnColor_4xSFP_Flex)Target;
                base.Delete();
                if (P.VirtualRequests.ContainsKey(Name) && P.VirtualRequests[Name] == this)
                {
                    P.VirtualRequests.Remove(Name);
                    P.NotifyPropertyChanged(Name);
                }
                P.RaiseWriteQueueRemove(this);
            }
            /// <summary>
            /// Applies the value on the dispatcher. For the three known names it raises
            /// "Serialize"; in every case it drops the pending entry and notifies that name.
            /// </summary>
            protected override void Execute()
            {
                Target.eventInvoker.Invoke(() =>
                {
                    BarnColor_4xSFP_Flex P = (BarnColor_4xSFP_Flex)Target;
                    switch (Name)
                    {
                        case "sysName":
                            P._sysName = Value;
                            P.NotifyPropertyChanged("Serialize");
                            break;
                        case "sysLocation":
                            P._sysLocation = Value;
                            P.NotifyPropertyChanged("Serialize");
                            break;
                        case "sysContact":
                            P._sysContact = Value;
                            P.NotifyPropertyChanged("Serialize");
                            break;
                    }
                    P.VirtualRequests.Remove(Name);
                    P.NotifyPropertyChanged(Name);
                });
            }
        }
        /// <summary>
        /// Creates the pending change, which makes the getters return the new value at once, and
        /// adds it to the write queue.
        /// </summary>
        internal WriteQueueObject VirtualRequest(string Name, string Value, PropertyChangedEventHandler PropertyChangedCallback)
        {
            WriteQueueObject WQO = new VirtualRequestChange(Name, Value, this, PropertyChangedCallback);
            RaiseWriteQueueAdd(WQO);
            return WQO;
        }
        #endregion
        #region RequestChange
        /// <summary>
        /// Must run on the dispatcher thread. From any other thread it breaks into the debugger and
        /// throws ThreadStateException.
        /// </summary>
        internal void RequestChange(WriteQueueObjectBarnColor_4xSFP_Flex_SetSerial reference)
        {
            if (!eventInvoker.CheckAccess())
            {
                Debugger.Break();
                throw new ThreadStateException("Should be called from main thread directly");
            }
            RaiseWriteQueueAdd(reference);
        }
        #endregion
        #region properties
        private string _sysName = "";
        private string _sysContact = "";
        private string _sysLocation = "";
        /// <summary>
        /// A pending change is reported first, so views show the requested value before Execute
        /// applies it; sysContact and sysLocation work the same way.
        /// </summary>
        string IMIBII.sysName
        {
            get
            {
                if (VirtualRequests.ContainsKey("sysName"))
                    return VirtualRequests["sysName"].Value;
                return _sysName;
            }
        }
        string IMIBII.sysContact
        {
            get
            {
                if (VirtualRequests.ContainsKey("sysContact"))
                    return VirtualRequests["sysContact"].Value;
                return _sysContact;
            }
        }
        string IMIBII.sysLocation
        {
            get
            {
                if (VirtualRequests.ContainsKey("sysLocation"))
                    return VirtualRequests["sysLocation"].Value;
                return _sysLocation;
            }
        }
        #endregion
        #region IMIBII
        WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged)
            => VirtualRequest("sysName", Value, PropertyChanged);
        WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged)
            => VirtualRequest("sysContact", Value, PropertyChanged);
        WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged)
            => VirtualRequest("sysLocation", Value, PropertyChanged);
        #endregion
        /// <summary>
        /// Base disposal runs first. The register lists are emptied only when disposing is true and
        /// the object is not already disposed, while Disposed is set even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
                if (disposing && !Disposed)
                {
                    if (GS12150s != null)
                    {
                        foreach (KeyValuePair<int, ObservableCollection<DebugRegistersView.Register>> Item in GS12150s)
                        {
                            Item.Value.Clear();
                        }
                        GS12150s.Clear();
                    }
                }
                Disposed = true;
            }
            catch
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }
        #region Port class
        /// <summary>
        /// One device port, grouping an optional input side, output side and SFP module. Each is
        /// created on first use by its Force method and added to the parent's collections.
        /// </summary>
        internal class Port : TelnetPortBase, INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;
            protected void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }


            public BarnColor_4xSFP_Flex RealParent { get; internal set; }
            private string _Name;
            public string Name { get => _Name; }
            /// <summary>
            /// A name change is copied to the SFP module's PortName when a module exists, and input
            /// and output sides relay the Name notification.
            /// </summary>
            internal void NameFromDevice(string value)
            {
                if (_Name == value) return;
                _Name = value;
                NotifyPropertyChanged("Name");
                if (_SFP != null)
                    _SFP.PortName = _Name;
            }

            public Port(BarnColor_4xSFP_Flex Parent, uint Id) : base(Parent, Id)
            {
                RealParent = Parent;
                // Default name until the device reports one; port 3 shows "(port 3)".
                _Name = "(port " + Id.ToString() + ")";
            }

            private TelnetInputPort _InputPort;
            public TelnetInputPort InputPort => _InputPort;
            /// <summary>
            /// Created with hardware type 1 for its hardware slots and added to InputPorts, which
            /// views watch through the read-only wrapper.
            /// </summary>
            public TelnetInputPort InputPortForce()
            {
                if (_InputPort == null)
                {
                    _InputPort = new TelnetInputPort(this, Parent._HardwareTypes[1]);
                    RealParent.InputPorts.Add(_InputPort);
                }
                return _InputPort;
            }
            /// <summary>
            /// Undoes InputPortForce: the input leaves the collection and is disposed, and a later
            /// InputPortForce makes a new one. RemoveOutputPort does the same for outputs.
            /// </summary>
            public void RemoveInputPort()
            {
                if (_InputPort != null)
                {
                    RealParent.InputPorts.Remove(_InputPort);
                    _InputPort.Dispose();
                    _InputPort = null;
                }
            }

            private TelnetOutputPort _OutputPort;
            public TelnetOutputPort OutputPort => _OutputPort;
            public TelnetOutputPort OutputPortForce()
            {
                if (_OutputPort == null)
                {
                    _OutputPort = new TelnetOutputPort(this, RealParent._HardwareTypes[1]);
                    RealParent.OutputPorts.Add(_OutputPort);
                }
                return _OutputPort;
            }
            public void RemoveOutputPort()
            {
                if (_OutputPort != null)
                {
                    RealParent.OutputPorts.Remove(_OutputPort);
                    _OutputPort.Dispose();
                    _OutputPort = null;
                }
            }

            private SFPModules.SFPModule _SFP;
            public SFPModules.SFPModule SFP => _SFP;
            /// <summary>
            /// The module starts with the port's current name, is added to all three _SFPs
            /// collections, and its property edits are sent back to the device.
            /// </summary>
            public SFPModules.SFPModule SFPForce()
            {
                if (_SFP == null)
                {
                    _SFP = new SFPModules.SFPModule(Id) { PortName = _Name };
                    _SFP.SFPModulePropertyChanged += SFP_SFPModulePropertyChanged;
                    RealParent._SFPs.ModulesByIndex.Add(_SFP.PortIndex, _SFP);
                    RealParent._SFPs.ModulesByName.Add(_SFP.PortName, _SFP);
                    RealParent._SFPs.SortedModules.Add(_SFP);
                }
                return _SFP;
            }
            /// <summary>
            /// Forgets each property, iterating over a copy of the list, then unhooks the handler
            /// and removes the module from the three collections.
            /// </summary>
            public void RemoveSFPModule()
            {
                if (_SFP == null) return;
                foreach (SFPModules.SFPModule.SFPModuleProperty prop in _SFP.Properties.ToArray())
                {
                    _SFP.ForgetProperty(prop.OptionIndex);
                }
                _SFP.SFPModulePropertyChanged -= SFP_SFPModulePropertyChanged;
                RealParent._SFPs.ModulesByIndex.Remove(Id);
                RealParent._SFPs.ModulesByName.Remove(_SFP.PortName);
                RealParent._SFPs.SortedModules.Remove(_SFP);
                _SFP = null;
            }

            /// <summary>
            /// A property edited on the module is written back as value under port.N.SFP.diag.M;
            /// property 5 on port 2 goes to port.2.SFP.diag.5.
            /// </summary>
            private void SFP_SFPModulePropertyChanged(object sender, SFPModules.SFPModule.SFPModulePropertyEventArgs e)
            {
                Parent.RequestChange("port." + Id.ToString() + ".SFP.diag." + e.property.OptionIndex.ToString(), "value", e.property.Value);
            }
        }
        /// <summary>
        /// Input side of a port; its name follows the Port's name.
        /// </summary>
        public class TelnetInputPort : InputPort
        {
            private readonly Port ParentPort;
            public override string Name => ParentPort.Name;
            private string _Customname = "";
            /// <summary>
            /// A label edited in the view is sent to the device as input.label. One the device reported
            /// is stored first in _Customname, so it is not sent back.
            /// </summary>
            public override string Customname
            {
                get => base.Customname;
                set
                {
                    if (_Customname != value) ParentPort.Parent.RequestChange("port." + Id.ToString(), "input.label", value);
                    _Customname = value;
                    base.Customname = value;
                }
            }
            internal void CustomNameFromDevice(string value)
            {
                _Customname = value;
                Customname = value;
            }
            /// <summary>
            /// The four hardware slots are bound to their parameter keys; of these,
            /// ValueDeserializerPort handles only the external equalizer and reclocker keys.
            /// </summary>
            internal TelnetInputPort(Port ParentPort, HardwareType None)
                : base(ParentPort.Id, "", "",
                      new HardwareTypeInstanceTelnet(ParentPort, "input.exteq.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "input.extrc.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "input.inteq.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "input.intrc.parameters", None),
                      null)
            {
                this.ParentPort = ParentPort;
                ParentPort.PropertyChanged += ParentPort_PropertyChanged;
            }
            /// <summary>
            /// Relays the Port's Name change so that views bound to this input refresh.
            /// </summary>
            private void ParentPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Name")
                    NotifyPropertyChanged("Name");
            }
        }
        public class TelnetOutputPort : OutputPort
        {
            private readonly Port ParentPort;
            public override string Name => ParentPort.Name;
            private string _Customname = "";
            /// <summary>
            /// A label edited in the view is sent to the device as output.label. One the device reported
            /// is stored first in _Customname, so it is not sent back.
            /// </summary>
            public override string Customname
            {
                get => base.Customname;
                set
                {
                    if (_Customname != value) ParentPort.Parent.RequestChange("port." + Id.ToString(), "output.label", value);
                    _Customname = value;
                    base.Customname = value;
                }
            }
            internal void CustomNameFromDevice(string value)
            {
                _Customname = value;
                Customname = value;
            }
            /// <summary>
            /// Slots are passed in the order internal reclocker, internal cable driver, external
            /// reclocker, external cable driver; only the two external keys are handled by the
            /// deserializer.
            /// </summary>
            internal TelnetOutputPort(Port ParentPort, HardwareType None)
                : base(ParentPort.Id, "", "",
                      new HardwareTypeInstanceTelnet(ParentPort, "output.intrc.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "output.intcd.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "output.extrc.parameters", None),
                      new HardwareTypeInstanceTelnet(ParentPort, "output.extcd.parameters", None),
                      null, null)
            {
                this.ParentPort = ParentPort;
                ParentPort.PropertyChanged += ParentPort_PropertyChanged;
            }
            private void ParentPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Name")
                    NotifyPropertyChanged("Name");
            }
        }
        #endregion
        #region RemoveQueueObject
        /// <summary>
        /// Deletes the item on the dispatcher, then undoes its pending effect by kind. A cached
        /// section write is reverted in the section cache, and a local change only raises the queue
        /// removal. A serial-number write drops every set_serial_number_ key from the
        /// BarnColor4xSFP cache. Anything else goes to the base.
        /// </summary>
        public override void RemoveQueueObject(WriteQueueObject reference)
        {
            eventInvoker.Invoke(() => {
                reference.Delete();
            });
            if (reference is WriteQueueObjectTelnetGeneric)
            {
                lock (SectionCacheLock)
                {
                    Sections[(reference as WriteQueueObjectTelnetGeneric).Section].RequestVirtualChange((reference as WriteQueueObjectTelnetGeneric).Name, null, null, reference as WriteQueueObjectTelnetGeneric);
                }
            }
            else if (reference is VirtualRequestChange)
            {
                eventInvoker.Invoke(() =>
                {
                    RaiseWriteQueueRemove(reference);
                });
            }
            else if (reference is WriteQueueObjectBarnColor_4xSFP_Flex_SetSerial)
            {
                lock (SectionCacheLock)
                {
                    Sections["BarnColor4xSFP"].RemoveKeys((string ParameterName) =>
                    {
                        // Matches keys longer than the prefix that start with it, such as
                        // set_serial_number_x, whatever password was used.
                        if (ParameterName.Length > "set_serial_number_".Length
                         && (ParameterName.Substring(0, "set_serial_number_".Length) == "set_serial_number_"))
                            return true;
                        return false;
                    });
                }
                eventInvoker.Invoke(() =>
                {
                    RaiseWriteQueueRemove(reference);
                });
            }
            else
                base.RemoveQueueObject(reference);
        }
        #endregion
        #region DummyRequest
        /// <summary>
        /// A deletable request that carries only a callback: Delete marks it deleted and reports
        /// "Deleted" to that callback.
        /// </summary>
        public class DummyRequest : IDeleted, INotifyPropertyChanged
        {
            bool IDeleted.Deleted { get => _Deleted; }
            bool _Deleted;
            /// <summary>
            /// Subscriptions made through INotifyPropertyChanged are discarded; the only
            /// notification goes to the callback given to the constructor.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { } remove { } }
            PropertyChangedEventHandler PropertyChangedCallback;
            public DummyRequest(PropertyChangedEventHandler PropertyChangedCallback)
            {
                this.PropertyChangedCallback = PropertyChangedCallback;
            }
            /// <summary>
            /// Repeated calls return early, so the callback runs at most once and is then released.
            /// </summary>
            public void Delete()
            {
                if (_Deleted) return;
                _Deleted = true;
                PropertyChangedCallback(this, new PropertyChangedEventArgs("Deleted"));
                PropertyChangedCallback = null;
            }
        }
        #endregion
    }
}
