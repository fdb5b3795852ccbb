/*
 * Handles the values a BarnMini-22 reports through ValueDeserializer_BarnMini, which sends the
 * "debug" section to a name-to-value store read by the debug_* properties, the device section to
 * the two reclocker register tables, and "port." sections to SFP modules made on first report.
 * Changes go back to the device through RequestChange, or RequestProtected for the PCB version. A
 * diag property of an SFP is forgotten, and its section cache deleted, when the device withdraws
 * it. On a new connection every such section is given a withdrawal, so the device's next reports
 * rebuild the SFP properties from scratch.
 */
using CaldaDor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The BarnMini-22 two-SFP reclocker over its telnet link: its SFP modules, the debug values
    /// of its reclockers, flashes, MCU and Ethernet, and the register tables of its two MACOM
    /// M23145 reclockers.
    /// The section and key names are inferred (see BarnMiniTelnetObject): "[BarnMini-22]"
    /// identity, plus "23145.&lt;chip&gt;.&lt;register&gt;" register reads as the BarnColor devices
    /// report theirs (chip 1 = RX1/TX2, 2 = RX2/TX1); "[debug]" every debug_* value under its
    /// name without the prefix ("rcrx1tx2_initok", "enabled", ...), booleans as 0/1; "[port.N]"
    /// SFP.* and "[port.N.SFP.diag.M]" name/value/syntax/remove for SFP N, as the BarnColor
    /// devices name them.
    /// </summary>
    public class BarnMini22 : BarnMiniTelnetObject, ISFP
    {
        /// <summary>
        /// Besides naming the identity section, this is the section ValueDeserializer_BarnMini
        /// matches for register reads, and it appears in the PCB version request label.
        /// </summary>
        protected override string DeviceSection => "BarnMini-22";

        public BarnMini22(Dispatcher eventInvoker, bool ForceConnect, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string SerialNumber)
            : base(eventInvoker, ForceConnect, ConnectToHost, TelnetPort, LastHost, LastPort, SerialNumber)
        {
            // Both tables are filled with the M23145 register list before detection starts.
            // ValueDeserializer_Register only updates registers already present, so a read for an
            // index not in the list is dropped.
            MacomDebug.FillInRegisters(DebugReclocker_RX1_TX2, 23145);
            MacomDebug.FillInRegisters(DebugReclocker_RX2_TX1, 23145);
            DetectionThread_Request_Restart();
        }

        /// <summary>
        /// A unit found by discovery: it is probed on the addresses discovery reports.
        /// </summary>
        public static BarnMini22 NewWithDefaults(TornetraDeviceManager Manager)
        {
            // Gives no host and no last host, ForceConnect false, the default port for both, and
            // an empty serial number.
            return new BarnMini22(Manager.Dispatcher, false, null, DEFAULT_PORT, null, DEFAULT_PORT, "");
        }

        public static BarnMini22 Deserialize(TornetraDeviceManager Manager, string Input)
        {
            DeserializeTelnet(Input, out bool ForceConnect, out IPAddress Host, out ushort Port, out IPAddress LastHost, out ushort LastPort, out string SerialNumber);
            return new BarnMini22(Manager.Dispatcher, ForceConnect, Host, Port, LastHost, LastPort, SerialNumber);
        }

        /// <summary>
        /// The board revision, accepted only with the password as the serial number is:
        /// "set_pcb_version_&lt;password&gt;".
        /// </summary>
        public void PCBVersion_Request(string Password, byte PCBVersion)
        {
            // The byte is widened to int for the request, and the last argument is only the label
            // of the request.
            RequestProtected("set_pcb_version_", Password, (int)PCBVersion, "Set " + DeviceSection + " PCB Version");
        }

        #region debug
        public ObservableCollection<DebugRegistersView.Register> DebugReclocker_RX1_TX2 { get; } = new ObservableCollection<DebugRegistersView.Register>();
        public ObservableCollection<DebugRegistersView.Register> DebugReclocker_RX2_TX1 { get; } = new ObservableCollection<DebugRegistersView.Register>();

        /// <summary>
        /// Asks the device to report its debug values; debug_enabled follows its answer.
        /// </summary>
        public void Debug()
        {
            // Writes "enabled" = 1 in the "debug" section. debug_enabled changes only when the
            // device reports the value back into DebugValues.
            RequestChange("debug", "enabled", 1);
        }

        /// <summary>
        /// Holds the last reported debug values by name without the "debug_" prefix, as int or
        /// string. A null report removes the entry.
        /// </summary>
        private readonly Dictionary<string, object> DebugValues = new Dictionary<string, object>();
        /// <summary>
        /// True only for a stored nonzero int, so a missing entry or a string reads as false.
        /// DebugInt likewise returns Unknown unless an int is stored, and DebugString returns ""
        /// unless a string is.
        /// </summary>
        private bool DebugBool(string Name) => DebugValues.TryGetValue(Name, out object v) && v is int && (int)v != 0;
        private int DebugInt(string Name, int Unknown = 0) => DebugValues.TryGetValue(Name, out object v) && v is int ? (int)v : Unknown;
        private string DebugString(string Name) => DebugValues.TryGetValue(Name, out object v) && v is string ? (string)v : "";

        public bool debug_enabled => DebugBool("enabled");
        public bool debug_rcrx1tx2_initok => DebugBool("rcrx1tx2_initok");
        public bool debug_rcrx1tx2_ddo0mute => DebugBool("rcrx1tx2_ddo0mute");
        public bool debug_rcrx1tx2_ddo0disable => DebugBool("rcrx1tx2_ddo0disable");
        public bool debug_rcrx1tx2_ddo0retimerbypass => DebugBool("rcrx1tx2_ddo0retimerbypass");
        public bool debug_rcrx1tx2_ddo1mute => DebugBool("rcrx1tx2_ddo1mute");
        public bool debug_rcrx1tx2_ddo1disable => DebugBool("rcrx1tx2_ddo1disable");
        public bool debug_rcrx1tx2_ddo1retimerbypass => DebugBool("rcrx1tx2_ddo1retimerbypass");
        public bool debug_rcrx1tx2_primarycd => DebugBool("rcrx1tx2_primarycd");
        public bool debug_rcrx1tx2_lock => DebugBool("rcrx1tx2_lock");
        public bool debug_rcrx1tx2_sleep => DebugBool("rcrx1tx2_sleep");
        public int debug_rcrx1tx2_deviceid => DebugInt("rcrx1tx2_deviceid");
        public string debug_rcrx1tx2_rate => DebugString("rcrx1tx2_rate");
        public bool debug_rcrx2tx1_initok => DebugBool("rcrx2tx1_initok");
        public bool debug_rcrx2tx1_ddo0mute => DebugBool("rcrx2tx1_ddo0mute");
        public bool debug_rcrx2tx1_ddo0disable => DebugBool("rcrx2tx1_ddo0disable");
        public bool debug_rcrx2tx1_ddo0retimerbypass => DebugBool("rcrx2tx1_ddo0retimerbypass");
        public bool debug_rcrx2tx1_ddo1mute => DebugBool("rcrx2tx1_ddo1mute");
        public bool debug_rcrx2tx1_ddo1disable => DebugBool("rcrx2tx1_ddo1disable");
        public bool debug_rcrx2tx1_ddo1retimerbypass => DebugBool("rcrx2tx1_ddo1retimerbypass");
        public bool debug_rcrx2tx1_primarycd => DebugBool("rcrx2tx1_primarycd");
        public bool debug_rcrx2tx1_lock => DebugBool("rcrx2tx1_lock");
        public bool debug_rcrx2tx1_sleep => DebugBool("rcrx2tx1_sleep");
        public int debug_rcrx2tx1_deviceid => DebugInt("rcrx2tx1_deviceid");
        public string debug_rcrx2tx1_rate => DebugString("rcrx2tx1_rate");
        public bool debug_flasheth_initok => DebugBool("flasheth_initok");
        public bool debug_flasheth_ouivalid => DebugBool("flasheth_ouivalid");
        public int debug_flasheth_oui => DebugInt("flasheth_oui");
        public int debug_flasheth_readerrors => DebugInt("flasheth_readerrors");
        public bool debug_flashconfig_initok => DebugBool("flashconfig_initok");
        public bool debug_flashconfig_wrongIC => DebugBool("flashconfig_wrongIC");
        public int debug_flashconfig_readerrors => DebugInt("flashconfig_readerrors");
        public int debug_flashconfig_writeerrors => DebugInt("flashconfig_writeerrors");
        public int debug_flashconfig_bootcounter => DebugInt("flashconfig_bootcounter");
        public bool debug_flashtemp_initok => DebugBool("flashtemp_initok");
        public int debug_flashtemp_manufacturer => DebugInt("flashtemp_manufacturer");
        public int debug_flashtemp_id => DebugInt("flashtemp_id");
        public int debug_flashtemp_capacity => DebugInt("flashtemp_capacity");
        public string debug_flashtemp_capacitystring => DebugString("flashtemp_capacitystring");
        public string debug_bootloader => DebugString("bootloader");
        public bool debug_stm32_initok => DebugBool("stm32_initok");
        public bool debug_stm32_hashok => DebugBool("stm32_hashok");
        public int debug_stm32_devid => DebugInt("stm32_devid");
        public int debug_stm32_revid => DebugInt("stm32_revid");
        public string debug_stm32_device => DebugString("stm32_device");
        public string debug_stm32_revision => DebugString("stm32_revision");
        public string debug_stm32_flashsizekb => DebugString("stm32_flashsizekb");
        public string debug_stm32_uniqeid => DebugString("stm32_uniqeid");
        public bool debug_eth_macinitok => DebugBool("eth_macinitok");
        public bool debug_eth_phyinitok => DebugBool("eth_phyinitok");
        public bool debug_eth_phylinkup => DebugBool("eth_phylinkup");
        public int debug_eth_mdioerrors => DebugInt("eth_mdioerrors");
        public int debug_eth_rxcounter => DebugInt("eth_rxcounter");
        public int debug_eth_txcounter => DebugInt("eth_txcounter");
        public int debug_eth_phyid => DebugInt("eth_phyid");
        public int debug_eth_phyregvalue2 => DebugInt("eth_phyregvalue2");
        public int debug_eth_phyregvalue3 => DebugInt("eth_phyregvalue3");
        public string debug_eth_phyoperationmode => DebugString("eth_phyoperationmode");
        /// <summary>
        /// Negative while the device has not reported the fix.
        /// </summary>
        public int debug_eth_erratafix1 => DebugInt("eth_erratafix1", -1);
        /// <summary>
        /// Like erratafix1, these read -1 until the device reports them.
        /// </summary>
        public int debug_eth_erratafix2 => DebugInt("eth_erratafix2", -1);
        public int debug_eth_erratafix3 => DebugInt("eth_erratafix3", -1);

        /// <summary>
        /// Notifies only on a real change. A null for an absent name returns, and so does a value
        /// equal to the stored one. For example, lock reported as 1 twice raises one notification,
        /// and a later null removes it and notifies again, so debug_..._lock reads false.
        /// </summary>
        private void ValueDeserializer_Debug(string Name, object Value)
        {
            if (Value == null ? !DebugValues.Remove(Name) : (DebugValues.TryGetValue(Name, out object Old) && Equals(Old, Value)))
                return;
            if (Value != null)
                DebugValues[Name] = Value;
            NotifyPropertyChanged("debug_" + Name);
        }

        /// <summary>
        /// "23145.&lt;chip&gt;.&lt;register&gt;" stores a read into the reclocker's table.
        /// </summary>
        private void ValueDeserializer_Register(string Name, object Value)
        {
            // For example, "23145.2.17" with the int 5 sets RealValue 5 on register 17 of the
            // RX2/TX1 table.
            string[] Names = Name.Split(SplitterCharsDot);
            // Identity keys of the same section have no three-part 23145 name, so they and any
            // non-int value are ignored here. A chip number other than 1 or 2 finds no table.
            if (Names.Length != 3 || Names[0] != "23145" || !(Value is int)) return;
            ObservableCollection<DebugRegistersView.Register> Registers = Names[1] == "1" ? DebugReclocker_RX1_TX2 : Names[1] == "2" ? DebugReclocker_RX2_TX1 : null;
            DebugRegistersView.Register Reg = Registers?.FirstOrDefault(r => r.RealIndex == int.Parse(Names[2]));
            if (Reg != null)
                Reg.RealValue = (int)Value;
        }
        #endregion

        #region ISFP
        private readonly SFPModules _SFPs = new SFPModules();
        public SFPModules SFPs => _SFPs;

        /// <summary>
        /// The module of SFP port Id, made and registered the first time the device reports on it.
        /// A value written to one of its properties goes to the device.
        /// </summary>
        private SFPModules.SFPModule SFPForce(uint Id)
        {
            // For Id 1, the new module is named "SFP 1", and a change to its diag option 3 sends
            // "value" in section "port.1.SFP.diag.3". The index check comes first, so a name is
            // never added twice to ModulesByName.
            if (_SFPs.ModulesByIndex.TryGetValue(Id, out SFPModules.SFPModule Module))
                return Module;
            Module = new SFPModules.SFPModule(Id) { PortName = "SFP " + Id.ToString() };
            Module.SFPModulePropertyChanged += (s, e) =>
                RequestChange("port." + Id.ToString() + ".SFP.diag." + e.property.OptionIndex.ToString(), "value", e.property.Value);
            _SFPs.ModulesByIndex.Add(Id, Module);
            _SFPs.ModulesByName.Add(Module.PortName, Module);
            _SFPs.SortedModules.Add(Module);
            return Module;
        }

        private void ValueDeserializer_Port(string Section, string Name, object Value)
        {
            // For example, "port.1" splits into two parts and "port.1.SFP.diag.3" into five, and
            // the second part is always the port number.
            string[] Sections = Section.Split(SplitterCharsDot);
            uint PortId = uint.Parse(Sections[1]);
            // A null report for a port never seen before doesn't create a module.
            if (Value == null && !_SFPs.ModulesByIndex.ContainsKey(PortId))
                return;
            SFPModules.SFPModule P = SFPForce(PortId);
            // Diag sections take string name, value and syntax reports, and remove counts only as
            // the int 1. Any other name or type is ignored, and the return keeps diag names from
            // being read as port-level names.
            if (Sections.Length == 5 && Sections[2] == "SFP" && Sections[3] == "diag")
            {
                uint DiagId = uint.Parse(Sections[4]);
                if (Name == "name" && Value is string) P.SetPropertyNameFromSource(DiagId, (string)Value);
                else if (Name == "value" && Value is string) P.SetPropertyValueFromSource(DiagId, (string)Value);
                else if (Name == "syntax" && Value is string) P.SetPropertyValueFormatFromSource(DiagId, (string)Value);
                else if (Name == "remove" && Value is int && (int)Value == 1) P.ForgetProperty(DiagId);
                return;
            }
            // Port-level names are read only in a section of exactly "port.N".
            if (Sections.Length != 2) return;
            // present is true only for the int 1. The text fields become null when the value isn't
            // a string.
            if (Name == "SFP.present" && Value is int) P.Present = (int)Value == 1;
            else if (Name == "SFP.vendorname") P.Vendor = Value as string;
            else if (Name == "SFP.partnumber") P.PartNumber = Value as string;
            else if (Name == "SFP.serialnumber") P.SerialNumber = Value as string;
            else if (Name == "SFP.productionlot") P.ProductionLot = Value as string;
            else if (Name == "SFP.productiondate")
            {
                // Packed as YYYYMMDD; 0 or an impossible date is no date.
                int v = Value is int ? (int)Value : 0;
                // The year is v / 10000, the month v / 100 % 100 and the day v % 100. A month part
                // of 13 or a day part of 0 makes DateTime throw, which leaves ProductionDate null.
                try { P.ProductionDate = v == 0 ? (DateTime?)null : new DateTime(v / 10000, v / 100 % 100, v % 100); }
                catch (ArgumentException) { P.ProductionDate = null; }
            }
        }

        /// <summary>
        /// A withdrawn SFP property also leaves the section cache (on the receiving thread, as
        /// the BarnColor devices do), so its next report counts as new.
        /// </summary>
        internal override void ValueDeserializer(string Section, string Name, object Value)
        {
            // The base handles the value first, and only then is the cache of a withdrawn diag
            // section deleted.
            base.ValueDeserializer(Section, Name, Value);
            if (Name == "remove" && Value is int && (int)Value == 1 && Section.StartsWith("port.") && Section.Contains(".SFP.diag."))
                DeleteSectionCache_SectionCacheLocked(Section);
        }

        /// <summary>
        /// SFP properties of the last connection are withdrawn; the new one reports them again.
        /// </summary>
        internal override void DetectionThread_PurgeSections_SectionCacheLocked()
        {
            // Iterates over a copy of Sections, so the sections can change during the loop. Each
            // port.N.SFP.diag.M section is given remove = 1 as if the device had sent it, the same
            // name and value ValueDeserializer_Port treats as forgetting the property.
            foreach (KeyValuePair<string, Section<WriteQueueObjectTelnetGeneric>> K in Sections.ToList())
            {
                string[] ks = K.Key.Split(SplitterCharsDot);
                if (ks.Length == 5 && ks[0] == "port" && ks[2] == "SFP" && ks[3] == "diag")
                    K.Value.ValueFromDevice("remove", 1);
            }
        }
        #endregion

        internal override void ValueDeserializer_BarnMini(string Section, string Name, object Value)
        {
            // "debug" is tested first, then the section named by DeviceSection, then the "port."
            // sections, and any other section is ignored here.
            if (Section == "debug") ValueDeserializer_Debug(Name, Value);
            else if (Section == DeviceSection) ValueDeserializer_Register(Name, Value);
            else if (Section.StartsWith("port.")) ValueDeserializer_Port(Section, Name, Value);
        }
    }
}
