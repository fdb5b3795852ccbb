/*
 * Applies one value received from the device for a port section to this object's port model, and
 * builds readable labels for such values. ValueDeserializerPort reads the port id and
 * sub-categories from the section. It looks up the Port in Ports, or creates and registers it,
 * then dispatches on Name. Port changes run inside a callback passed to Invoke, labelled with the
 * section and name, and each callback first checks Disposed. A null Value removes hardware,
 * labels, SFP modules or the whole port, and Ports drops a port only once nothing remains on it.
 * Source-related values are queued in WaitingForAllPorts until AllPortsAvailable is true;
 * LookupVariableName_Port is static and only formats text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using System;
using CaldaDor;
using static FenroRa.DebugRegistersView;
using Helpers;

namespace FenroRa
{
    public partial class TelnetObjectBTF1x : TelnetObject, IMIBII, INetworkConfig, IMatrixAvailable, IDiagnostics, ISubscription, IFirmwareStatus, INotifyPropertyChanged, FirmwareUpload.IFirmwareUpload, IAuthDB, ILogo, ISFP, IFirmwareVersion, IFactoryReset, AA_MADI.IAPI1_Cards, TelnetObject.ISaveFileData, TallyEditor.IGPIOs, CaldaDor.IInputPorts, CaldaDor.IOutputPorts, ISTM32

    {
        #region properties
        /// <summary>
        /// Returns the _Services dictionary itself, not a copy, so callers see and share the same
        /// collection instance.
        /// </summary>
        public ObservableDictionary<string, Service> Services { get { return _Services; } }
        #endregion

        #region Deserialize
        /// <summary>
        /// Handles one name/value pair for a port section. The port id comes from the second part
        /// of the section, and up to three further parts select a sub-category. Values for a
        /// section with no sub-category are applied to the port, its input and output, its hardware
        /// instances or its SFP module. Values for an SFP diag sub-category update or drop one SFP
        /// diagnostic property.
        /// </summary>
        private void ValueDeserializerPort(string Section, string Name, object Value)
        {
            // P is captured by the Invoke callbacks below, so it is assigned on every path before
            // any callback is queued.
            Port P;
            // Example: parts [a, "7", "SFP", "diag", "12"] give PortId 7, Category "SFP",
            // Category2 "diag", Category3 "12". With only two parts, all three categories are
            // empty. uint.Parse throws if the second part is missing or not an unsigned number.
            var SectionParts = Section.Split(SplitterCharsDot);
            uint PortId = uint.Parse(SectionParts[1]);
            string Category = SectionParts.Length > 2 ? SectionParts[2] : "";
            string Category2 = SectionParts.Length > 3 ? SectionParts[3] : "";
            string Category3 = SectionParts.Length > 4 ? SectionParts[4] : "";

            // The lookup and any insert happen here, outside Invoke, so later values for the same
            // port find the Port that was just registered.
            if (Ports.ContainsKey(PortId))
            {
                P = Ports[PortId];
            }
            else
            {
                // A null value for a port that is not known yet would only remove something that
                // was never created, so it is dropped instead of creating a port just to empty it.
                if (Value == null)
                {
                    return;
                }
                else
                {
                    P = new Port(this, PortId);
                    Ports[PortId] = P; //Keep track of partially deleted ports, if not, matrix will show changes-ready!
                }
            }

            // A non-empty category is only acted on for SFP diag entries; any other category falls
            // through and the value is ignored.
            if (Category != "")
            {
                if (Category == "SFP")
                {
                    if (Category2 == "diag")
                    {
                        // Category3 holds the diag property id; uint.Parse throws when it is empty
                        // or not numeric.
                        uint diagid = uint.Parse(Category3);
                        if (Name == "name" && Value is string)
                        {
                            // The Disposed check runs inside the callback, at the moment it
                            // executes, not at the moment it is queued.
                            Invoke("[" + Section + "] " + Name, () => {
                                if (Disposed)
                                {
                                    return;
                                }
                                P.SFPForce().SetPropertyNameFromSource(diagid, Value as string);
                            });
                            return;
                        }
                        else if (Name == "value" && Value is string)
                        {
                            Invoke("[" + Section + "] " + Name, () => {
                                if (Disposed)
                                {
                                    return;
                                }
                                P.SFPForce().SetPropertyValueFromSource(diagid, Value as string);
                            });
                            return;
                        }
                        else if (Name == "syntax" && Value is string)
                        {
                            Invoke("[" + Section + "] " + Name, () => {
                                if (Disposed)
                                {
                                    return;
                                }
                                P.SFPForce().SetPropertyValueFormatFromSource(diagid, Value as string);
                            });
                            return;
                        }
                        else if (Name == "remove" && Value is int?)
                        {
                            if ((Value as int?).Value == 1)
                            {
                                Invoke("[" + Section + "] " + Name, () => {
                                    if (Disposed)
                                    {
                                        return;
                                    }
                                    P.SFPForce().ForgetProperty(diagid);
                                });
                                // The section cache entry is deleted right here, not inside the
                                // callback, so it is gone even before ForgetProperty has run.
                                DeleteSectionCache_SectionCacheLocked(Section);
                            }
                            return;
                        }
                    }
                }
            }
            else
            {
                // Every value for the base port section, null or not, is handled inside this
                // single callback, which dispatches on Name.
                Invoke("[" + Section + "] " + Name, () => {
                    if (Disposed)
                    {
                        return;
                    }
                    // For a null value, the type names reset the hardware slot to
                    // HardwareTypeForce(1u), while the label, SFP.present and name entries remove
                    // parts of the port. These branches test InputPort or OutputPort first and
                    // never create a missing side.
                    if (Value == null) // A name = null is sent to clear out ... 
                    {
                        if (Name == "input.inteq.type")
                        {
                            if (P.InputPort != null) _MatrixSwitch.InputPortSetIntEqualizer(P.InputPort, HardwareTypeForce(1u));
                        }
                        else if (Name == "input.extrc.type")
                        {
                            if (P.InputPort != null) _MatrixSwitch.InputPortSetExtReclocker(P.InputPort, HardwareTypeForce(1u));
                        }
                        else if (Name == "input.exteq.type")
                        {
                            if (P.InputPort != null) _MatrixSwitch.InputPortSetExtEqualizer(P.InputPort, HardwareTypeForce(1u));
                        }
                        else if (Name == "input.analyzer.type")
                        {
                            if (P.InputPort != null) (P.InputPort.Analyzer as HardwareTypeInstanceTelnetAnalyzer).HardwareType = HardwareTypeForce(1u);
                        }
                        else if (Name == "output.extrc.type")
                        {
                            if (P.OutputPort != null) _MatrixSwitch.OutputPortSetExtReclocker(P.OutputPort, HardwareTypeForce(1u));
                        }
                        else if (Name == "output.extcd.type")
                        {
                            // A virtual SFP cable driver is left in place, mirroring the guard in
                            // the non-null output.extcd.type branch further down.
                            if (P.OutputPort != null && !(P.OutputPort.ExtCableDriver is HardwareTypeInstanceVirtualSFPCableDriver)) _MatrixSwitch.OutputPortSetExtCableDriver(P.OutputPortForce(), HardwareTypeForce(1u));
                        }
                        else if (Name == "input.label")
                        {
                            // When the input is removed, the Ports entry goes only if neither an
                            // output nor an SFP module remains. Example: if the output still
                            // exists, the Port stays in Ports with its output alone.
                            if (P.InputPort != null)
                            {
                                P.RemoveInputPort();
                            }
                            if (P.OutputPort == null)
                            { //Keep track of partially deleted ports, if not, matrix will show changes-ready!
                                if (P.SFP == null)
                                {
                                    Ports.Remove(PortId);
                                }
                            }
                        }
                        else if (Name == "output.label")
                        {
                            // Mirror of the input.label case: the port entry is dropped only when
                            // neither an input nor an SFP module is left.
                            if (P.OutputPort != null)
                            {
                                P.RemoveOutputPort();
                            }
                            if (P.InputPort == null)
                            { //Keep track of partially deleted ports, if not, matrix will show changes-ready!
                                if (P.SFP == null)
                                {
                                    Ports.Remove(PortId);
                                }
                            }
                        }
                        else if (Name == "SFP.present")
                        {
                            // After the SFP module goes, the port entry stays while either an
                            // input or an output still exists.
                            if (P.SFP != null)
                            {
                                P.RemoveSFPModule();
                            }
                            if (P.OutputPort == null && P.InputPort == null)
                            { //Keep track of partially deleted ports, if not, matrix will show changes-ready!
                                Ports.Remove(PortId);
                            }
                        }
                        else if (Name == "name")
                        {
                            // A null name tears down everything on the port and removes it from
                            // Ports unconditionally.
                            if (P.InputPort != null)
                            {
                                P.RemoveInputPort();
                            }
                            if (P.OutputPort != null)
                            {
                                P.RemoveOutputPort();
                            }
                            if (P.SFP != null)
                            {
                                P.RemoveSFPModule();
                            }

                            Ports.Remove(PortId);
                        }
                        // Ends the callback for all null values, including names not listed above,
                        // which are simply ignored.
                        return;
                    }
                    else if (Name == "name" && Value is string)
                    {
                        P.NameFromDevice(Value as string);
                    }
                    else if (Name == "input.label" && Value is string)
                    {
                        // Non-null values go through the *Force accessors, unlike the null
                        // branches, which only act on an input or output that already exists.
                        P.InputPortForce().CustomNameFromDevice(Value as string);
                    }
                    else if (Name == "input.exteq.type" && Value is int?)
                    {
                        // A virtual SFP equalizer is kept, so a type value from the device does
                        // not replace it.
                        if (P.InputPortForce().ExtEqualizer is HardwareTypeInstanceVirtualSFPEqualizer)
                        {
                            return; //Don't free the virtual module. This gets 'virtualized' when the SFP is inserted!
                        }

                        // The int is cast to uint without a range check, so a negative value
                        // wraps: -1 becomes 0xFFFFFFFF.
                        uint p = (uint)((int?)Value).Value;
                        _MatrixSwitch.InputPortSetExtEqualizer(P.InputPortForce(), HardwareTypeForce(p));
                    }
                    else if (Name == "input.inteq.type" && Value is int?)
                    {
                        uint p = (uint)((int?)Value).Value;
                        _MatrixSwitch.InputPortSetIntEqualizer(P.InputPortForce(), HardwareTypeForce(p));
                    }
                    else if (Name == "input.exteq.parameters" && Value is string)
                    {
                        // Parameters are applied only when the equalizer's hardware type Id is
                        // below 0xFFFFFF00. Example: a type of -1, stored as 0xFFFFFFFF at the
                        // cast above, makes these parameters be skipped. The cast to
                        // HardwareTypeInstanceTelnet throws if the instance is of another type.
                        if (P.InputPortForce().ExtEqualizer.HardwareType.Id < 0xFFFFFF00u) ((HardwareTypeInstanceTelnet)P.InputPortForce().ExtEqualizer).ValueFromDevice(Value as string);
                    }
                    else if (Name == "input.extrc.type" && Value is int?)
                    {
                        uint p = (uint)((int?)Value).Value;
                        _MatrixSwitch.InputPortSetExtReclocker(P.InputPortForce(), HardwareTypeForce(p));
                    }
                    else if (Name == "input.extrc.locked" && Value is int?)
                    {
                        // Only the value 1 means locked; 0 or any other value sets it to not
                        // locked.
                        P.InputPortForce().ExtReclocker.SetReclockerLocked(((int?)Value).Value == 1);
                    }
                    else if (Name == "input.extrc.lockedat" && Value is int?)
                    {
                        // The int is widened to ulong before it is scaled by 1000. Example: 5
                        // becomes 5000. A negative int sign-extends to a very large ulong.
                        P.InputPortForce().ExtReclocker.SetReclockerLockedAt((ulong)((int?)Value).Value * 1000UL);
                    }
                    else if (Name == "input.extrc.parameters" && Value is string)
                    {
                        ((HardwareTypeInstanceTelnet)P.InputPortForce().ExtReclocker).ValueFromDevice(Value as string);
                    }
                    else if (Name == "input.extrc.signaldetected" && Value is int?)
                    {
                        // The integer is cast straight to ESignalDetected, with no check that it
                        // is a defined member.
                        P.InputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "input.inteq.parameters" && Value is string)
                    {
                        ((HardwareTypeInstanceTelnet)P.InputPortForce().IntEqualizer).ValueFromDevice(Value as string);
                    }
                    else if (Name == "input.exteq.signaldetected" && Value is int?)
                    {
                        P.InputPortForce().ExtEqualizer.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "input.inteq.signaldetected" && Value is int?)
                    {
                        P.InputPortForce().IntEqualizer.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "input.analyzer.type" && Value is int?)
                    {
                        uint p = (uint)((int?)Value).Value;
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).HardwareType = HardwareTypeForce(p);
                    }
                    else if (Name == "input.analyzer.enabled" && Value is int?)
                    {
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).EnabledFromDevice((Value as int?).Value);
                    }
                    else if (Name == "input.analyzer.rawformat" && Value is string)
                    {
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).RawFormatFromDevice(Value as string);
                    }
                    else if (Name == "input.analyzer.standardformat" && Value is string)
                    {
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).StandardFormatFromDevice(Value as string);
                    }
                    else if (Name == "input.analyzer.errors" && Value is string)
                    {
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).ErrorsFromDevice(Value as string);
                    }
                    else if (Name == "input.analyzer.signaldetected" && Value is int?)
                    {
                        (P.InputPortForce().Analyzer as HardwareTypeInstanceTelnetAnalyzer).SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "output.label" && Value is string)
                    {
                        // Goes through OutputPortForce, just as the input label uses
                        // InputPortForce.
                        P.OutputPortForce().CustomNameFromDevice(Value as string);
                    }
                    else if (Name == "output.extrc.type" && Value is int?)
                    {
                        uint p = (uint)((int?)Value).Value;
                        _MatrixSwitch.OutputPortSetExtReclocker(P.OutputPortForce(), HardwareTypeForce(p));
                    }
                    else if (Name == "output.extrc.locked" && Value is int?)
                    {
                        P.OutputPortForce().ExtReclocker.SetReclockerLocked(((int?)Value).Value == 1);
                    }
                    else if (Name == "output.extrc.lockedat" && Value is int?)
                    {
                        // Same scaling as input.extrc.lockedat: the value is widened to ulong,
                        // then multiplied by 1000.
                        ulong uint_Value = (ulong)(((int?)Value).Value);
                        P.OutputPortForce().ExtReclocker.SetReclockerLockedAt(uint_Value * 1000UL);
                    }
                    else if (Name == "output.extrc.parameters" && Value is string)
                    {
                        ((HardwareTypeInstanceTelnet)P.OutputPortForce().ExtReclocker).ValueFromDevice(Value as string);
                    }
                    else if (Name == "output.extrc.signaldetected" && Value is int?)
                    {
                        P.OutputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "output.extcd.type" && Value is int?)
                    {
                        // A virtual SFP cable driver is kept, matching the guard in the null-value
                        // output.extcd.type branch.
                        if (P.OutputPortForce().ExtCableDriver is HardwareTypeInstanceVirtualSFPCableDriver)
                        {
                            return; //Don't free the virtual module. This gets 'virtualized' when the SFP is inserted!
                        }

                        uint p = (uint)((int?)Value).Value;
                        _MatrixSwitch.OutputPortSetExtCableDriver(P.OutputPortForce(), HardwareTypeForce(p));
                    }
                    else if (Name == "output.extcd.parameters" && Value is string)
                    {
                        // Same 0xFFFFFF00 Id threshold as input.exteq.parameters; at or above it,
                        // the parameters are not applied.
                        if (P.OutputPortForce().ExtCableDriver.HardwareType.Id < 0xFFFFFF00u) ((HardwareTypeInstanceTelnet)P.OutputPortForce().ExtCableDriver).ValueFromDevice(Value as string);
                    }
                    else if (Name == "output.extcd.signaldetected" && Value is int?)
                    {
                        P.OutputPortForce().ExtCableDriver.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
                    }
                    else if (Name == "output.syncsource" && Value is int?)
                    {
                        // The sync source refers to another port that may not exist yet, so until
                        // AllPortsAvailable is true the command is stored with its original
                        // section, name and value.
                        if (!AllPortsAvailable)
                        { //If I ran into this before, I postpone!
                            WaitingForAllPorts.Add(new DelayedCommand(Section, Name, Value));
                            return;
                        }
                        // Unboxes the boxed int; the Value is int? test above guarantees a
                        // non-null int here.
                        int sourceid = (int)Value;
                        CaldaDor.Matrix.InputPort p = null;
                        // Linear scan over SyncPorts, comparing as long; if several ports share
                        // the id, the last match wins.
                        foreach (var i in SyncPorts)
                        {
                            if ((long)i.Id == sourceid) p = i;
                        }

                        // An id with no match leaves the current sync selection unchanged.
                        if (p != null) P.OutputPortForce().SyncSelectionFromDevice(p);
                    }
                    else if (Name == "output.autosource.enabled" && Value is int?)
                    {
                        P.OutputPortForce().AutomaticChangeoverTelnet.Enabled_From_Device((Value as int?).Value);
                    }
                    else if (Name == "output.autosource.status" && Value is int?)
                    {
                        P.OutputPortForce().AutomaticChangeoverTelnet.Status_From_Device((Value as int?).Value);
                    }
                    else if (Name == "output.autosource.timeout" && Value is int?)
                    {
                        P.OutputPortForce().AutomaticChangeoverTelnet.Timeout_From_Device((Value as int?).Value);
                    }
                    else if (Name == "output.autosource.switchbackenabled" && Value is int?)
                    {
                        // Switchback is enabled only for the value 1.
                        P.OutputPortForce().AutomaticChangeoverTelnet.SwitchBackEnabled_From_Device((Value as int?).Value == 1);
                    }
                    else if (Name == "output.autosource.switchbacktimeout" && Value is int?)
                    {
                        P.OutputPortForce().AutomaticChangeoverTelnet.SwitchBackTimeout_From_Device((Value as int?).Value);
                    }
                    else if (Name == "output.autosource.mask" && Value is string)
                    {
                        // Deferred like output.syncsource, so the mask is applied only once
                        // AllPortsAvailable is true.
                        if (!AllPortsAvailable)
                        { //If I ran into this before, I postpone!
                            WaitingForAllPorts.Add(new DelayedCommand(Section, Name, Value));
                            return;
                        }
                        P.OutputPortForce().AutomaticChangeoverTelnet.Masks_From_Device(Value as string);
                    }
                    else if (Name == "output.source" && Value is int?)
                    {
                        // Deferred until all ports are available, for the same reason as the sync
                        // source.
                        if (!AllPortsAvailable)
                        { //If I ran into this before, I postpone!
                            WaitingForAllPorts.Add(new DelayedCommand(Section, Name, Value));
                            return;
                        }

                        int sourceid = (int)Value;
                        // Starts from NoSourceInstance, so an id with no match, such as -1, clears
                        // the source. An unmatched syncsource id, by contrast, leaves the
                        // selection unchanged. The source is also looked up in SyncPorts.
                        CaldaDor.Matrix.InputPort p = CaldaDor.Matrix.InputPort.NoSourceInstance;
                        foreach (var i in SyncPorts)
                        {
                            if ((long)i.Id == sourceid) p = i;
                        }
                        P.OutputPortForce().SetSourceFromDevice(p);
                    }
                    else if (Name == "SFP.present" && Value is int?)
                    {
                        // The module counts as present only for the value 1.
                        P.SFPForce().Present = (Value as int?).Value == 1;
                    }
                    else if (Name == "SFP.connector" && Value is string)
                    {
                        P.SFPForce().Connector = Value as string;
                    }
                    else if (Name == "SFP.lengths" && Value is string)
                    {
                        // Needs at least five fields, in order: single-mode, OM1, OM2, OM3 and
                        // copper. A sixth field, when given, sets OM4. Fewer than five fields, or
                        // a non-numeric field, throws, and no catch surrounds this branch.
                        var S = (Value as string).Split(SplitterChars);
                        P.SFPForce().LengthSingleModeFiber = int.Parse(S[0]);
                        P.SFPForce().LengthMultiModeOM1Fiber = int.Parse(S[1]);
                        P.SFPForce().LengthMultiModeOM2Fiber = int.Parse(S[2]);
                        P.SFPForce().LengthMultiModeOM3Fiber = int.Parse(S[3]);
                        P.SFPForce().LengthCopper = int.Parse(S[4]);
                        if (S.Count() >= 6)
                        {
                            P.SFPForce().LengthMultiModeOM4Fiber = int.Parse(S[5]);
                        }
                    }
                    else if (Name == "SFP.vendorname" && Value is string)
                    {
                        P.SFPForce().Vendor = Value as string;
                    }
                    else if (Name == "SFP.partnumber" && Value is string)
                    {
                        P.SFPForce().PartNumber = Value as string;
                    }
                    else if (Name == "SFP.serialnumber" && Value is string)
                    {
                        P.SFPForce().SerialNumber = Value as string;
                    }
                    else if (Name == "SFP.productiondate" && Value is int?)
                    {
                        // The integer packs decimal digits: the last two are the day, the two
                        // before them the month, and the rest the year. Zero means no date.
                        var DateString = ((int?)Value).Value;
                        if (DateString == 0)
                        {
                            P.SFPForce().ProductionDate = null;
                        }
                        else
                        {
                            int Year = DateString / 10000;
                            DateString = DateString % 10000;
                            int Month = DateString / 100;
                            DateString = DateString % 100;
                            int Day = DateString;
                            // A month or day out of range makes the DateTime constructor throw;
                            // the catch then stores null instead of a partial date.
                            try
                            {
                                P.SFPForce().ProductionDate = new DateTime(Year, Month, Day);
                            }
                            catch (Exception)
                            {
                                P.SFPForce().ProductionDate = null;
                            }
                        }
                    }
                    else if (Name == "SFP.productionlot" && Value is string)
                    {
                        P.SFPForce().ProductionLot = Value as string;
                    }
                    else if (Name == "SFP.revision" && Value is string)
                    {
                        P.SFPForce().Revision = Value as string;
                    }
                    else if (Name == "SFP.wavelengthnm" && Value is int?)
                    {
                        P.SFPForce().WaveLength = (Value as int?).Value;
                    }
                    else if (Name == "SFP.bitrate" && Value is string)
                    {
                        // Up to three fields: nominal, minimum and maximum. A missing or empty
                        // field gives 0, and each present field is multiplied by 1000. Example: a
                        // single field "270" gives nominal 270000, with minimum and maximum 0.
                        var S = (Value as string).Split(SplitterChars);
                        var Force = P.SFPForce();
                        try
                        {
                            if (S.Count() < 1 || S[0] == "")
                            {
                                Force.NominalBitRate = 0;
                            }
                            else
                            {
                                Force.NominalBitRate = ulong.Parse(S[0]) * 1000UL;
                            }

                            if (S.Count() < 2 || S[1] == "")
                            {
                                Force.MinimumBitRate = 0;
                            }
                            else
                            {
                                Force.MinimumBitRate = ulong.Parse(S[1]) * 1000UL;
                            }

                            if (S.Count() < 3 || S[2] == "")
                            {
                                Force.MaximumBitRate = 0;
                            }
                            else
                            {
                                Force.MaximumBitRate = ulong.Parse(S[2]) * 1000UL;
                            }
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                    else if (Name.Length > 8 && Name.Substring(0, 8) == "gs12150.")
                    {
                        try
                        {
                            int RegisterIndex = int.Parse(Name.Substring(8));
                            if (Value is int?)
                            {
                                int Data = (int)(Value as int?);
                                // When the accessor returns null, the value is discarded without
                                // effect.
                                var RGS = debug_GS12150((int)PortId);
                                if (RGS != null)
                                {
                                    // The first register with a matching RealIndex takes the value
                                    // and ends the callback.
                                    foreach (var R in RGS)
                                    {
                                        if (R.RealIndex == RegisterIndex)
                                        {
                                            R.RealValue = (Value as int?).Value;
                                            return;
                                        }
                                    }

                                    // Reached only when no register matched; it breaks only when a
                                    // debugger is attached and otherwise does nothing.
                                    if (Debugger.IsAttached)
                                    {
                                        Debugger.Break();
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                    else if (Name.Length > 8 && Name.Substring(0, 8) == "gs12281.")
                    {
                        try
                        {
                            int RegisterIndex = int.Parse(Name.Substring(8));
                            if (Value is int?)
                            {
                                int Data = (int)(Value as int?);
                                // Same handling as the gs12150 branch, but it gets the register
                                // list through the force_ accessor.
                                var RGS = force_debug_GS12281((int)PortId);
                                if (RGS != null)
                                {
                                    foreach (var R in RGS)
                                    {
                                        if (R.RealIndex == RegisterIndex)
                                        {
                                            R.RealValue = (Value as int?).Value;
                                            return;
                                        }
                                    }

                                    if (Debugger.IsAttached)
                                    {
                                        Debugger.Break();
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                    else if (Name.Length > 8 && Name.Substring(0, 8) == "gs12341.")
                    {
                        try
                        {
                            int RegisterIndex = int.Parse(Name.Substring(8));
                            if (Value is int?)
                            {
                                int Data = (int)(Value as int?);
                                // Same handling as the gs12281 branch, for the gs12341 register
                                // list.
                                var RGS = force_debug_GS12341((int)PortId);
                                if (RGS != null)
                                {
                                    foreach (var R in RGS)
                                    {
                                        if (R.RealIndex == RegisterIndex)
                                        {
                                            R.RealValue = (Value as int?).Value;
                                            return;
                                        }
                                    }

                                    if (Debugger.IsAttached)
                                    {
                                        Debugger.Break();
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Builds a readable description of a port value from the section, name and value alone. It
        /// is static and does not touch Ports. It splits the section exactly as
        /// ValueDeserializerPort does, so the same malformed sections throw.
        /// </summary>
        private static string LookupVariableName_Port(string Section, string Name, object Value)
        {
            var SectionParts = Section.Split(SplitterCharsDot);
            uint PortId = uint.Parse(SectionParts[1]);
            string Category = SectionParts.Length > 2 ? SectionParts[2] : "";
            string Category2 = SectionParts.Length > 3 ? SectionParts[3] : "";
            string Category3 = SectionParts.Length > 4 ? SectionParts[4] : "";
            string PortText = "Port " + PortId.ToString();

            // Any sub-category produces SFP wording. Only a diag entry named "value" with a string
            // value gets a description with the property id; anything else gets the generic
            // unknown-SFP text.
            if (Category != "")
            {
                if (Category == "SFP" && Category2 == "diag")
                {
                    uint diagid = uint.Parse(Category3);
                    if (Name == "value" && Value is string)
                    {
                        return PortText + ", SFP parameter " + diagid.ToString();
                    }
                }
                return "Unknown SFP parameter on port " + PortId.ToString();
            }

            if (Name == "input.label" && Value is string)
            {
                return PortText + " input, label";
            }
            else if (Name == "input.exteq.parameters" && Value is string)
            {
                return PortText + " input, equalizer parameters";
            }
            else if (Name == "input.extrc.parameters" && Value is string)
            {
                return PortText + " input, reclocker parameters";
            }
            else if (Name == "input.inteq.parameters" && Value is string)
            {
                return PortText + " input, internal equalizer parameters";
            }
            else if (Name == "input.analyzer.enabled" && Value is int?)
            {
                // Mode 1 reads as SDI and mode 3 as ASI; every other mode, 2 included, reads as
                // disabling the analyzer.
                int Mode = (Value as int?).Value;
                if (Mode == 1)
                {
                    return PortText + " input, enable signal analyzer (SDI)";
                }
                else if (Mode == 3)
                {
                    return PortText + " input, enable signal analyzer (ASI)";
                }
                return PortText + " input, disable signal analyzer";
            }
            else if (Name == "output.label" && Value is string)
            {
                return PortText + " output, label";
            }
            else if (Name == "output.extrc.parameters" && Value is string)
            {
                return PortText + " output, reclocker parameters";
            }
            else if (Name == "output.extcd.parameters" && Value is string)
            {
                return PortText + " output, cable driver parameters";
            }
            else if (Name == "output.syncsource" && Value is int?)
            {
                return PortText + " output, sync source";
            }
            else if (Name == "output.source" && Value is int?)
            {
                int sourceid = (Value as int?).Value;
                // A negative source id is described as no source; zero and above name the port
                // number.
                if (sourceid < 0)
                {
                    return PortText + " output, signal source none";
                }
                return PortText + " output, signal source port " + sourceid.ToString();
            }
            else if (Name == "output.autosource.enabled" && Value is int?)
            {
                return PortText + " automatic change over, operation mode";
            }
            else if (Name == "output.autosource.timeout" && Value is int?)
            {
                return PortText + " automatic change over, timeout";
            }
            else if (Name == "output.autosource.switchbackenabled" && Value is int?)
            {
                // Only the value 1 reads as enabled; any other value reads as disabled.
                if ((Value as int?).Value == 1)
                {
                    return PortText + " automatic change over, switchback to main, enabled";
                }
                return PortText + " automatic change over, switchback to main, disabled";
            }
            else if (Name == "output.autosource.switchbacktimeout" && Value is int?)
            {
                return PortText + " automatic change over, switchback to main, timeout";
            }
            else if (Name == "output.autosource.mask" && Value is string)
            {
                return PortText + " automatic change over, input mask / options";
            }
            // The fallback also covers names the deserializer handles but this method does not
            // list, such as the type, status and SFP entries.
            return "Unknown port " + PortId.ToString() + " property";
        }
        #endregion
    }
}
