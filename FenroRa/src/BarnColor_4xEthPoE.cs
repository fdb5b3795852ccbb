/*
 * Talks to a networked device over a text-based telnet protocol and mirrors its state into
 * observable collections for a WPF view. The device reports values as section, name and value
 * triples. ValueDeserializer routes each triple by its section prefix to a handler, and each
 * handler moves onto the dispatcher with Invoke to update ports, SFP modules, diagnostics entries
 * and identity properties. Outgoing changes are write-queue objects: their Execute methods take
 * SectionCacheLock, queue ack waiters, send one key and then wait for the acks. A detection probe
 * buffers early traffic; PostInstallProbe replays it and starts a keepalive that closes the link
 * when an ack goes missing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;

using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using CaldaDor;
using static CaldaDor.Matrix;
using static FenroRa.DebugRegistersView;

namespace FenroRa
{
	/// <summary>
	/// Device model that combines the telnet connection from TelnetObject with the port, SFP,
	/// diagnostics and identity interfaces. Most interface members are explicit, so callers reach
	/// them only through the interface.
	/// </summary>
	public class BarnColor_4xEthPoE
		: TelnetObject
		, IMIBII, ISFP
		, IFirmwareVersion
		, ISTM32
		, IInputPorts
		, IOutputPorts
		, IDiagnostics
		, ISubscription
	{
		/// <summary>
		/// Milliseconds a detection probe may spend connecting before its one-shot
		/// System.Timers.Timer aborts it.
		/// </summary>
		private const int TCPCONNECT_TIMEOUT = 5000;
		/// <summary>
		/// Keepalive interval in milliseconds. Each tick sends a section header and expects one ack
		/// before the next tick.
		/// </summary>
		private const int KEEPALIVE_TIMEOUT = 3000;

		/// <summary>
		/// Set after base disposal. Every dispatcher delegate in the deserializers checks it first,
		/// so replies that arrive late do not touch a disposed object.
		/// </summary>
		private bool Disposed;
		/// <summary>
		/// Text built up from PhyFetch replies during a PHY dump. It is reset to empty when a fetch
		/// starts and copied to the clipboard when the fetch ends.
		/// </summary>
		protected string PhyFetchReport;

		#region STM32

#pragma warning disable 0067
		/// <summary>
		/// Explicit STM32 identity fields. STM32.stmid_from_device and jtagid_from_device receive
		/// this object when the stmid and jtagid values arrive.
		/// </summary>
		void ISTM32.NotifyPropertyChanged(string propertyName) { NotifyPropertyChanged(propertyName); }
		ushort				ISTM32.STM32_RevID { get; set; }
		ushort				ISTM32.STM32_DevID { get; set; }
		UInt64				ISTM32.STM32_UIDw0 { get; set; }
		UInt64				ISTM32.STM32_UIDw1 { get; set; }
		UInt64				ISTM32.STM32_UIDw2 { get; set; }
		UInt64				ISTM32.STM32_FlashSize { get; set; }
		byte				ISTM32.JTAG_4KB_count { get; set; }
		byte				ISTM32.JTAG_Revision { get; set; }
		byte				ISTM32.JTAG_RevMinor { get; set; }
		byte				ISTM32.JTAG_CustomerModified { get; set; }
		byte				ISTM32.JTAG_JEDEC_Assigned { get; set; }
		byte				ISTM32.JTAG_JEP106 { get; set; }
		byte				ISTM32.JTAG_JEP106_cont { get; set; }
		UInt16				ISTM32.JTAG_PartNumber { get; set; }
		byte				ISTM32.JTAG_ComponentClass { get; set; }
		String				ISTM32.MCU_Dev { get; set; }
		String				ISTM32.MCU_RevCode { get; set; }
		String				ISTM32.MCU_Storage { get; set; }
#pragma warning restore 0067

		#endregion

		#region SFPs

		/// <summary>
		/// Shared SFP collections. Port.SFPForce and Port.RemoveSFPModule add modules to its three
		/// indexes and remove them together.
		/// </summary>
		CaldaDor.SFPModules _SFPs;
		CaldaDor.SFPModules ISFP.SFPs { get { return _SFPs; } }

		#endregion

		#region Input ports

		/// <summary>
		/// Backing list for the read-only wrapper handed out through IInputPorts.
		/// Port.InputPortForce adds to it the first time a port needs an input side.
		/// </summary>
		ObservableCollection<InputPort> InputPorts;
		ReadOnlyObservableCollection<InputPort> InputPortsReadOnly;
		ReadOnlyObservableCollection<InputPort> IInputPorts.InputPorts { get { return InputPortsReadOnly; } }
		/// <summary>
		/// Inputs have only external equalizers and reclockers, matching the input.exteq and
		/// input.extrc keys that the port deserializer handles.
		/// </summary>
		bool IInputPorts.HaveInputExtEq { get { return true; } }
		bool IInputPorts.HaveInputExtRc { get { return true; } }
		bool IInputPorts.HaveInputIntEq { get { return false; } }
		bool IInputPorts.HaveInputIntRc { get { return false; } }
		bool IInputPorts.HaveInputAnalyzer { get { return false; } }
		bool IInputPorts.HaveMatrix { get { return false; } }
		/// <summary>
		/// Outputs are exposed through IOutputPorts instead, so this returns null and subscription
		/// requests are ignored.
		/// </summary>
		ReadOnlyObservableCollection<OutputPort> IInputPorts.OutputPorts { get { return null; } }
		void IInputPorts.SetSubscription(Object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts) { }

		#endregion

		#region Output ports

		/// <summary>
		/// Backing list for the output wrapper, filled by Port.OutputPortForce.
		/// </summary>
		ObservableCollection<OutputPort> OutputPorts;
		ReadOnlyObservableCollection<OutputPort> OutputPortsReadOnly;
		ReadOnlyObservableCollection<OutputPort> IOutputPorts.OutputPorts { get { return OutputPortsReadOnly; } }
		bool IOutputPorts.HaveOutputIntRc { get { return false; } }
		bool IOutputPorts.HaveOutputIntCD { get { return false; } }
		/// <summary>
		/// Outputs have only external reclockers and cable drivers, matching the output.extrc and
		/// output.extcd keys.
		/// </summary>
		bool IOutputPorts.HaveOutputExtRc { get { return true; } }
		bool IOutputPorts.HaveOutputExtCD { get { return true; } }
		bool IOutputPorts.HaveAutomaticChangeover { get { return false; } }
		bool IOutputPorts.HaveOutputSyncSource { get { return false; } }
		bool IOutputPorts.HaveMatrix { get { return false; } }
		void IOutputPorts.SetSubscription(Object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts) { }

		#endregion

		#region Diagnostics

		public event EventHandler DiagnosticsNameIndexChanged;
		/// <summary>
		/// Ports keyed by device port number, created lazily by ValueDeserializerPort.
		/// </summary>
		private readonly Dictionary<UInt32, Port>											Ports = new Dictionary<UInt32, Port>();
		/// <summary>
		/// Diagnostics entries keyed by id. Every add and remove here updates both this lookup and
		/// _Diagnostics, so the two stay in step.
		/// </summary>
		private readonly Dictionary<UInt32, DiagnosticsEntry>								DiagnosticsLookup = new Dictionary<UInt32, DiagnosticsEntry>();
		private readonly ObservableCollection<DiagnosticsEntry>								_Diagnostics = new ObservableCollection<DiagnosticsEntry>();
		ObservableCollection<DiagnosticsEntry> IDiagnostics.Diagnostics { get { return _Diagnostics; } }
		/// <summary>
		/// Callback from a DiagnosticsEntryGeneric when its mask is toggled. It writes sendToLed as
		/// 1 or 0 to that entry's section; for example, entry 12 with its mask set writes diag.12
		/// sendToLed=1.
		/// </summary>
		private void DiagMaskChanged(DiagnosticsEntryGeneric obj)
		{
			RequestChange("diag." + obj.OptionIndex.ToString(), "sendToLed", obj.Mask ? 1 : 0);
		}

		#endregion

		#region FPGA firmware version

		/// <summary>
		/// Eight characters, two for each of PHYs 0 to 3: an AN digit then a SYNC digit, each 1 or
		/// 0. X means not fetched yet. The PhyFetch handler rewrites one pair per matching reply.
		/// </summary>
		public string QSGMIIStatusRegister { get; private set; }
		/// <summary>
		/// Marks all four pairs unknown before a fetch begins.
		/// </summary>
		private void QSGMIIStatusRegister_Reset()
		{
			QSGMIIStatusRegister = "XXXXXXXX";
			NotifyPropertyChanged("QSGMIIStatusRegister");
		}
		public string BarnColor4x3EthPoE_model {
			get;
			private set;
		}
		/// <summary>
		/// The model reported by the device goes into firmwareModel, not into
		/// BarnColor4x3EthPoE_model. An unchanged value raises no notification.
		/// </summary>
		private void BarnColor4x3EthPoE_model_from_device(string Value)
		{
			if (firmwareModel == Value) return;
			firmwareModel = Value;
			NotifyPropertyChanged("firmwareModel");
		}
		public string BarnColor4x3EthPoE_pcb_serialnumber {
			get;
			private set;
		}
		/// <summary>
		/// The serial number is stored twice, in the PCB property and in firmwareSerialNumber, and
		/// each raises its own change notification.
		/// </summary>
		private void BarnColor4x3EthPoE_pcb_serialnumber_from_device(string Value)
		{
			if (BarnColor4x3EthPoE_pcb_serialnumber == Value) return;
			BarnColor4x3EthPoE_pcb_serialnumber = Value;
			NotifyPropertyChanged("BarnColor4x3EthPoE_pcb_serialnumber");
			firmwareSerialNumber = Value;
			NotifyPropertyChanged("firmwareSerialNumber");
		}
		public string BarnColor4x3EthPoE_pcb_version
		{
			get;
			private set;
		}
		/// <summary>
		/// Maps the device's PCB version code to text. 0 gives Unknown and 1 to 6 give version
		/// labels, e.g. 3 gives v2.1. Any other code, such as 7 or -1, gives Undefined.
		/// </summary>
		private void BarnColor4x3EthPoE_pcb_version_from_device(int _Value)
		{
			string Value;
			switch (_Value) {
				default: Value = "Undefined"; break;
				case 0:	Value = "Unknown"; break;
				case 1:	Value = "v1.0"; break;
				case 2:	Value = "v2.0"; break;
				case 3:	Value = "v2.1"; break;
				case 4:	Value = "v3.0"; break;
				case 5:	Value = "v4.0"; break;
				case 6:	Value = "v5.1"; break;
			}
			if (BarnColor4x3EthPoE_pcb_version == Value) return;
			BarnColor4x3EthPoE_pcb_version = Value;
			NotifyPropertyChanged("BarnColor4x3EthPoE_pcb_version");
		}
		/// <summary>
		/// IFirmwareVersion reads the same field the setter below writes, which is why the setter
		/// raises FirmwareVersion rather than the field name.
		/// </summary>
		string IFirmwareVersion.FirmwareVersion { get { return BarnColor4x3EthPoE_firmwareversion; } }
		private string BarnColor4x3EthPoE_firmwareversion = "";
		private void BarnColor4x3EthPoE_firmwareversion_from_device(string Value)
		{
			if (BarnColor4x3EthPoE_firmwareversion == Value) return;
			BarnColor4x3EthPoE_firmwareversion = Value;
			NotifyPropertyChanged("FirmwareVersion");
		}

		#endregion

		#region System uptime

		/// <summary>
		/// Converts seconds of uptime into the local time the device started. For example, 90 gives
		/// the current time minus 90 seconds, formatted as short date plus short time.
		/// </summary>
		private void BarnColor4x3EthPoE_sysUptime_from_device(int uptime)
		{
			// -1 is the null marker used by the deserializer and clears the displayed value.
			if (uptime == -1) { sysUptime = null; return; }
			DateTime now = DateTime.Now.Subtract(new TimeSpan(0, 0, uptime));
			sysUptime = now.ToShortDateString() + " " + now.ToShortTimeString();
		}

		#endregion

		#region Remote system

		/// <summary>
		/// -1 until the device reports a count. Each setter below raises a notification only when
		/// the value actually changes.
		/// </summary>
		private int _RemoteMessages = -1;
		public int RemoteMessages { get { return _RemoteMessages; } }
		private void BarnColor4x3EthPoE_RemoteMessages_from_device(int value)
		{
			if (_RemoteMessages != value)
			{
				_RemoteMessages = value;
				NotifyPropertyChanged("RemoteMessages");
			}
		}

		private int _RemoteErrors = -1;
		public int RemoteErrors { get { return _RemoteErrors; } }
		private void BarnColor4x3EthPoE_RemoteErrors_from_device(int value)
		{
			if (_RemoteErrors != value)
			{
				_RemoteErrors = value;
				NotifyPropertyChanged("RemoteErrors");
			}
		}

		private int _RemoteLink = -1;
		public int RemoteLink { get { return _RemoteLink; } }
		private void BarnColor4x3EthPoE_RemoteLink_from_device(int value)
		{
			if (_RemoteLink != value)
			{
				_RemoteLink = value;
				NotifyPropertyChanged("RemoteLink");
			}
		}

		#endregion

		#region Value deserializer

		/// <summary>
		/// Writes Value into the first register whose RealIndex equals Reg and stops there. If no
		/// register matches, the method only breaks into an attached debugger.
		/// </summary>
		private void Parse(ObservableCollection<Register> Registers, int Reg, int Value)
		{
			foreach (Register R in Registers)
				if (R.RealIndex == Reg) { R.RealValue = Value; return; }
			if (Debugger.IsAttached) Debugger.Break();
		}
		/// <summary>
		/// Handles keys of the BarnColor-4xEthPoE section on the dispatcher. A null value means the
		/// device cleared the key, and of the cleared keys only sysUptime reacts. Non-null names
		/// are matched together with the runtime type the code expects, so a value of the wrong
		/// type falls through to the final debugger break.
		/// </summary>
		private void ValueDeserializer_BarnColor4x3EthPoE_v3x(string Name, object Value)
		{
			Invoke("[BarnColor-4xEthPoE] " + Name, delegate ()
			{
				if (Disposed) { return; }
				if (Value == null)
				{
					if		(Name == "model")				{ }
					else if (Name == "pcb_serialnumber")	{ }
					else if (Name == "pcb_version")			{ }
					else if (Name == "firmwareversion") { }
					else if (Name == "sysUptime")			{ BarnColor4x3EthPoE_sysUptime_from_device(-1); }
					else if (Name == "RemoteMessages" && Value is Int32?) { BarnColor4x3EthPoE_RemoteMessages_from_device(-1); }
					else if (Name == "RemoteErrors" && Value is Int32?) { BarnColor4x3EthPoE_RemoteErrors_from_device(-1); }
					else if (Name == "RemoteLink" && Value is Int32?) { BarnColor4x3EthPoE_RemoteLink_from_device(-1); }
				} else {
					if		(Name == "model" && Value is string) { BarnColor4x3EthPoE_model_from_device((string)Value); }
					else if (Name == "pcb_serialnumber" && Value is string) { BarnColor4x3EthPoE_pcb_serialnumber_from_device((string)Value); }
					else if (Name == "pcb_version" && Value is Int32?) { BarnColor4x3EthPoE_pcb_version_from_device(((Int32?)Value).Value); }
					else if (Name == "firmwareversion" && Value is string) { BarnColor4x3EthPoE_firmwareversion_from_device((string)Value); }
					else if (Name == "sysUptime" && Value is Int32?) { BarnColor4x3EthPoE_sysUptime_from_device(((Int32?)Value).Value); }
					else if (Name == "stmid" && Value is string) { STM32.stmid_from_device(this, (string)Value); }
					else if (Name == "jtagid" && Value is string) { STM32.jtagid_from_device(this, (string)Value); }
					else if (Name == "RemoteMessages" && Value is Int32?) { BarnColor4x3EthPoE_RemoteMessages_from_device(((Int32?)Value).Value); }
					else if (Name == "RemoteErrors" && Value is Int32?) { BarnColor4x3EthPoE_RemoteErrors_from_device(((Int32?)Value).Value); }
					else if (Name == "RemoteLink" && Value is Int32?) { BarnColor4x3EthPoE_RemoteLink_from_device(((Int32?)Value).Value); }
					else if (Name == "PhyFetch" && Value is string)
					{
						// PhyFetch replies look like phy:page_register=value. For 2:4_1=96, c1 is
						// 1, c2 is 3 and c3 is 5, which gives PHY 2, page 4, register 1 and value
						// 96.
						string s = (string)Value;
						int c1 = s.IndexOf(":");
						int c2 = s.IndexOf("_");
						int c3 = s.IndexOf("=");
						UInt32 PHY = UInt32.Parse(s.Substring(0, c1));
						UInt32 Page = UInt32.Parse(s.Substring(c1 + 1, c2 - c1 - 1));
						UInt32 Register = UInt32.Parse(s.Substring(c2 + 1, c3 - c2 - 1));
						UInt32 Value1 = UInt32.Parse(s.Substring(c3 + 1));
						// Page 4 register 1 replies for PHYs 0 to 3 update that PHY's pair in
						// QSGMIIStatusRegister. A clear 0x04 bit gives AN 1 and a clear 0x20 bit
						// gives SYNC 1, so 96 (0x60) gives AN 1 and SYNC 0.
						if ((s.Length > 6) && (s.Substring(0, 6) == "0:4_1="))
						{
							// 0:4_1=64
							int Value2 = int.Parse(s.Substring(6));
							int AN = (Value2 & 0x04) != 0 ? 0 : 1;
							int SYNC = (Value2 & 0x20) != 0 ? 0 : 1;
							QSGMIIStatusRegister = AN.ToString() + SYNC.ToString() + QSGMIIStatusRegister.Substring(2);
							NotifyPropertyChanged("QSGMIIStatusRegister");
						} else if ((s.Length > 6) && (s.Substring(0, 6) == "1:4_1="))
						{
							int Value2 = int.Parse(s.Substring(6));
							int AN = (Value2 & 0x04) != 0 ? 0 : 1;
							int SYNC = (Value2 & 0x20) != 0 ? 0 : 1;
							QSGMIIStatusRegister = QSGMIIStatusRegister.Substring(0, 2) + AN.ToString() + SYNC.ToString() + QSGMIIStatusRegister.Substring(4);
							NotifyPropertyChanged("QSGMIIStatusRegister");
						} else if ((s.Length > 6) && (s.Substring(0, 6) == "2:4_1="))
						{
							int Value2 = int.Parse(s.Substring(6));
							int AN = (Value2 & 0x04) != 0 ? 0 : 1;
							int SYNC = (Value2 & 0x20) != 0 ? 0 : 1;
							// PHY 0 owns characters 0 and 1, PHY 1 owns 2 and 3, PHY 2 owns 4 and
							// 5, and PHY 3 owns 6 and 7. Starting from XXXXXXXX, the reply
							// 2:4_1=96 yields XXXX10XX.
							QSGMIIStatusRegister = QSGMIIStatusRegister.Substring(0, 4) + AN.ToString() + SYNC.ToString() + QSGMIIStatusRegister.Substring(6);
							NotifyPropertyChanged("QSGMIIStatusRegister");
						} else if ((s.Length > 6) && (s.Substring(0, 6) == "3:4_1="))
						{
							int Value2 = int.Parse(s.Substring(6));
							int AN = (Value2 & 0x04) != 0 ? 0 : 1;
							int SYNC = (Value2 & 0x20) != 0 ? 0 : 1;
							QSGMIIStatusRegister = QSGMIIStatusRegister.Substring(0, 6) + AN.ToString() + SYNC.ToString();
							NotifyPropertyChanged("QSGMIIStatusRegister");
						}
						// Every reply is logged raw. When its page and register have SubRegs, one
						// line per named bit follows, with 1 or 0 for whether that mask is set in
						// Value1.
						PhyFetchReport = PhyFetchReport + s + "\r\n";
						if (PhyPages.ContainsKey(Page) && PhyPages[Page].registers.ContainsKey(Register))
							if (PhyPages[Page].registers[Register].SubRegs != null)
							{
								foreach (var O in PhyPages[Page].registers[Register].SubRegs)
								{
									PhyFetchReport = PhyFetchReport + " " + (((Value1 & O.Key) != 0) ? "1" : "0") + " " + O.Value + "\r\n";
								}
							}
					}
					else
					{
						if (Debugger.IsAttached) Debugger.Break();
					}
				}
			});
		}

		/// <summary>
		/// Entry point for every value from the device. The exact BarnColor-4xEthPoE section and
		/// the prefixes hardware., port. and diag. are routed to their handlers, and other sections
		/// are ignored. Exceptions raised while routing, such as a port number that does not parse,
		/// are swallowed and only break into an attached debugger.
		/// </summary>
		internal override void ValueDeserializer(string Section, string Name, Object Value)
		{
			#region Catch exceptions

			try
			{
				if (Section == "BarnColor-4xEthPoE")
				{
					ValueDeserializer_BarnColor4x3EthPoE_v3x(Name, Value);
				}
				else if ((Section.Length >= 9) && (Section.Substring(0, 9) == "hardware."))
				{
					ValueDeserializerHardware(Section, Name, Value);
				}
				else if ((Section.Length >= 5) && (Section.Substring(0, 5) == "port."))
				{
					ValueDeserializerPort(Section, Name, Value);
				}
				else if ((Section.Length >= 5) && (Section.Substring(0, 5) == "diag."))
				{
					ValueDeserializerDiag(Section, Name, Value);
				}
			}
			catch (Exception)
			{
				if (Debugger.IsAttached) Debugger.Break();
			}

			#endregion
		}
		/// <summary>
		/// Accepts diag.N or diag.N.x. The id is the characters after position 5 up to the next
		/// dot, so diag.12 gives 12. A non-numeric id makes UInt32.Parse throw before anything is
		/// dispatched.
		/// </summary>
		private void ValueDeserializerDiag(string Section, string Name, object Value)
		{
			string strDiagId = "";
			for (int i = 5; i < Section.Length; i++)
			{
				if (Section[i] == '.') break;
				strDiagId += Section[i];
			}
			UInt32 DiagId = UInt32.Parse(strDiagId);
			Invoke("[" + Section + "] " + Name, delegate ()
			{
				if (Disposed) return;
				DiagnosticsEntry Diag;
				// An unknown id with a null value is ignored, so a cleared key does not create an
				// empty entry. Otherwise a new entry is created with DiagMaskChanged as its
				// callback and added to both collections.
				if (DiagnosticsLookup.ContainsKey(DiagId)) Diag = DiagnosticsLookup[DiagId];
				else if (Value == null) {
					return;
				} else {
					Diag = new DiagnosticsEntryGeneric(DiagId, DiagMaskChanged);
					DiagnosticsLookup.Add(DiagId, Diag);
					_Diagnostics.Add(Diag);
				}
				if (Name == "name" && Value is string)
				{
					Diag.SetName_FromDevice((string)Value);
					// Listeners are told that names changed, since views may index entries by
					// name.
					DiagnosticsNameIndexChanged?.Invoke(this, EventArgs.Empty);
				}
				else if (Name == "value" && Value is int?)
				{
					Diag.SetValueFromDevice((((int?)Value).Value).ToString());
				}
				else if (Name == "sendToLed" && Value is int?)
				{
					// Only the value 1 sets the mask; any other integer clears it.
					Diag.SetMask_FromDevice(((int?)Value).Value == 1);
				}
				else if (Name == "syntax" && Value is string)
				{
					Diag.SetValueFormatFromDevice((string)Value);
				}
				else if (Value == null)
				{
					if (Name == "name") Diag.SetName_FromDevice("");
					else if (Name == "value") Diag.SetValueFromDevice("");
					else if (Name == "syntax") Diag.SetValueFormatFromDevice("rS");
					else if (Name == "sendToLed") { /* Not supported */ }
					// The entry is dropped from both collections only when its name and value are
					// empty, its format is S and it is not writable.
					if ((Diag.Name == "") && (Diag.Value == "") && (Diag.ValueFormat == "S") && (Diag.Writable == false))
					{
						DiagnosticsLookup.Remove(DiagId);
						_Diagnostics.Remove(Diag);
					}
				}
			});
		}
		/// <summary>
		/// Handles port.N sections. The Port is found or created on the calling thread before any
		/// Invoke. A null value for an unknown port returns early, so clears do not create ports.
		/// </summary>
		private void ValueDeserializerPort(string Section, string Name, object Value)
		{
			// For port.3.SFP.diag.7 the parts are port, 3, SFP, diag and 7, giving PortNum 3 and
			// DiagId 7. A plain port.3 has two parts and takes the else branch below.
			string[] split = Section.Split(SplitterCharsDot);
			UInt32 PortNum = UInt32.Parse(split[1]);
			string SubSection =			(split.Length > 2) ? split[2] : "";
			string SubSection2 =		(split.Length > 3) ? split[3] : "";
			string SubSectionIndex =	(split.Length > 4) ? split[4] : "";
			Port P;
			if (Ports.ContainsKey(PortNum)) {
				P = Ports[PortNum];
			} else if (Value == null) {
				return;
			} else {
				P = new Port(this, PortNum);
				Ports[PortNum] = P;
			}


			// Deeper sections are handled only for SFP diag entries; other subsections are
			// ignored.
			if (split.Length > 2)
			{
				if ((SubSection == "SFP") && (SubSection2 == "diag"))
				{
					UInt32 DiagId = UInt32.Parse(SubSectionIndex);
					if (Name == "name" && Value is string)
					{
						Invoke("[" + Section + "] " + Name, delegate ()
						{
							if (Disposed) return;
							P.SFPForce().SetPropertyNameFromSource(DiagId, (string)Value);
						});
					}
					else if (Name == "value" && Value is string)
					{
						Invoke("[" + Section + "] " + Name, delegate ()
						{
							if (Disposed) return;
							P.SFPForce().SetPropertyValueFromSource(DiagId, (string)Value);
						});
					}
					else if (Name == "syntax" && Value is string)
					{
						Invoke("[" + Section + "] " + Name, delegate ()
						{
							if (Disposed) return;
							P.SFPForce().SetPropertyValueFormatFromSource(DiagId, (string)Value);
						});
					}
					else if (Name == "remove" && Value is int?)
					{
						// remove=1 forgets the SFP property on the dispatcher and deletes the
						// cached section immediately on the calling thread. Other values are
						// ignored.
						if (((int?)Value).Value == 1)
						{
							Invoke("[" + Section + "] " + Name, delegate ()
							{
								if (Disposed) return;
								P.SFPForce().ForgetProperty(DiagId);
							});
							DeleteSectionCache_SectionCacheLocked(Section);
						}
					}
				}
			} else {
				Invoke("[" + Section + "] " + Name, delegate ()
				{
					if (Disposed) return;
					if (Value == null)
					{
						#region Null value, lookup and clear

						// Null clears reset an external unit's type to hardware type 1, which the
						// constructor registers as None, and set labels to empty. A port without
						// that input or output side is left alone rather than created.
						if (Name == "input.extrc.type")				{ if (P.InputPort != null)	P.InputPort.ExtReclocker.HardwareType = HardwareTypeForce(1); }
						else if (Name == "input.exteq.type")		{ if (P.InputPort != null)	P.InputPort.ExtEqualizer.HardwareType = HardwareTypeForce(1); }
						  
						else if (Name == "output.extrc.type")		{ if (P.OutputPort != null)	P.OutputPort.ExtReclocker.HardwareType = HardwareTypeForce(1); }
						else if (Name == "output.extcd.type")		{ if (P.OutputPort != null)	P.OutputPort.ExtCableDriver.HardwareType = HardwareTypeForce(1); }
						else if (Name == "input.label")				{ if (P.InputPort != null)	P.InputPort.CustomNameFromDevice(""); }
						else if (Name == "output.label")			{ if (P.OutputPort != null)	P.OutputPort.CustomNameFromDevice(""); }

						#endregion
					} else {
						// Non-null values create the input or output side on first use through the
						// Force methods.
						if (Name == "name" && Value is string)
						{
							P.NameFromDevice((string)Value);
						} 
						else if (Name == "input.label" && Value is string)
						{
							P.InputPortForce().CustomNameFromDevice((string)Value);
						}
						else if (Name == "output.label" && Value is string)
						{
							P.OutputPortForce().CustomNameFromDevice((string)Value);
						}
						else if (Name == "input.exteq.type" && Value is int?)
						{
							// The device's integer type id is looked up or created through
							// HardwareTypeForce before it is assigned.
							P.InputPortForce().ExtEqualizer.HardwareType = HardwareTypeForce((UInt32)((int?)Value).Value);
						}
						else if (Name == "input.exteq.parameters" && Value is string)
						{
							((HardwareTypeInstanceTelnet)P.InputPortForce().ExtEqualizer).ValueFromDevice((string)Value);
						}
						else if (Name == "input.extrc.type" && Value is int?)
						{
							P.InputPortForce().ExtReclocker.HardwareType = HardwareTypeForce((UInt32)((int?)Value).Value);
						}
						else if (Name == "input.extrc.locked" && Value is int?)
						{
							P.InputPortForce().ExtReclocker.SetReclockerLocked(((int?)Value).Value == 1);
						}
						else if (Name == "input.extrc.lockedat" && Value is int?)
						{
							// lockedat is multiplied by 1000 before storing, e.g. 5 is stored as
							// 5000.
							UInt64 LockedAt = (UInt64)(((int?)Value).Value);
							P.InputPortForce().ExtReclocker.SetReclockerLockedAt(LockedAt * 1000);
						}
						else if (Name == "input.extrc.parameters" && Value is string)
						{
							((HardwareTypeInstanceTelnet)P.InputPortForce().ExtReclocker).ValueFromDevice((string)Value);
						}
						else if (Name == "input.extrc.signaldetected" && Value is int?)
						{
							// The integer is cast directly to ESignalDetected without a range
							// check.
							P.InputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
						}
						else if (Name == "input.exteq.signaldetected" && Value is int?)
						{
							P.InputPortForce().ExtEqualizer.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
						}
						else if (Name == "output.extrc.type" && Value is int?)
						{
							P.OutputPortForce().ExtReclocker.HardwareType = HardwareTypeForce((UInt32)((int?)Value).Value);
						}
						else if (Name == "output.extrc.locked" && Value is int?)
						{
							P.OutputPortForce().ExtReclocker.SetReclockerLocked(((int?)Value).Value == 1);
						}
						else if (Name == "output.extrc.lockedat" && Value is int?)
						{
							UInt64 LockedAt = (UInt64)(((int?)Value).Value);
							P.OutputPortForce().ExtReclocker.SetReclockerLockedAt(LockedAt * 1000);
						}
						else if (Name == "output.extrc.parameters" && Value is string)
						{
							((HardwareTypeInstanceTelnet)P.OutputPortForce().ExtReclocker).ValueFromDevice((string)Value);
						}
						else if (Name == "output.extrc.signaldetected" && Value is int?)
						{
							P.OutputPortForce().ExtReclocker.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
						}
						else if (Name == "output.extcd.type" && Value is int?)
						{
							P.OutputPortForce().ExtCableDriver.HardwareType = HardwareTypeForce((UInt32)((int?)Value).Value);
						}
						else if (Name == "output.extcd.parameters" && Value is string)
						{
							((HardwareTypeInstanceTelnet)P.OutputPortForce().ExtCableDriver).ValueFromDevice((string)Value);
						}
						else if (Name == "output.extcd.signaldetected" && Value is int?)
						{
							P.OutputPortForce().ExtCableDriver.SignalDetected = (HardwareTypeInstance.ESignalDetected)((int?)Value).Value;
						}
						// SFP data
						else if (Name == "SFP.present" && Value is int?)
						{
							// The first SFP key for a port creates its module, which also
							// registers it in the shared SFP collections. Only present=1 counts as
							// present.
							P.SFPForce().Present = ((int?)Value).Value == 1;
						}
						else if (Name == "SFP.connector" && Value is string)
						{
							P.SFPForce().Connector = (string)Value;
						}
						else if (Name == "SFP.lengths" && Value is string)
						{
							// At least five lengths are required, in the order single mode, OM1,
							// OM2, OM3 and copper. A sixth, when present, is OM4. With fewer than
							// five parts, T[4] throws an index exception.
							string[] T = ((string)Value).Split(SplitterChars);
							CaldaDor.SFPModules.SFPModule S = P.SFPForce();
							S.LengthSingleModeFiber = int.Parse(T[0]);
							S.LengthMultiModeOM1Fiber = int.Parse(T[1]);
							S.LengthMultiModeOM2Fiber = int.Parse(T[2]);
							S.LengthMultiModeOM3Fiber = int.Parse(T[3]);
							S.LengthCopper = int.Parse(T[4]);
							if (T.Count() >= 6) S.LengthMultiModeOM4Fiber = int.Parse(T[5]);
						}
						else if (Name == "SFP.vendorname" && Value is string)
						{
							P.SFPForce().Vendor = (string)Value;
						}
						else if (Name == "SFP.partnumber" && Value is string)
						{
							P.SFPForce().PartNumber = (string)Value;
						}
						else if (Name == "SFP.serialnumber" && Value is string)
						{
							P.SFPForce().SerialNumber = (string)Value;
						}
						else if (Name == "SFP.productiondate" && Value is int?)
						{
							// The production date arrives as one number: the year is the value
							// divided by 10000, the month is the next two digits and the day is
							// the last two. 0 means none. An impossible combination, e.g. 991399
							// giving year 99 and month 13, makes DateTime throw and leaves the
							// date null.
							int val = ((int?)Value).Value;
							if (val == 0)
							{
								P.SFPForce().ProductionDate = null;
							} else {
								int Year = val / 10000; val = val % 10000;
								int Month = val / 100; val = val % 100;
								int Day = val;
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
							P.SFPForce().ProductionLot = (string)Value;
						}
						else if (Name == "SFP.revision" && Value is string)
						{
							P.SFPForce().Revision = (string)Value;
						}
						else if (Name == "SFP.wavelengthnm" && Value is int?)
						{
							P.SFPForce().WaveLength = ((int?)Value).Value;
						}
						else if (Name == "SFP.bitrate" && Value is string)
						{
							// The parts are the nominal, minimum and maximum bit rates, each
							// multiplied by 1000, so 1250 becomes 1250000. A missing or empty part
							// gives 0. A parse failure keeps the rates already set and skips the
							// rest silently.
							string[] T = ((string)Value).Split(SplitterChars);
							CaldaDor.SFPModules.SFPModule S = P.SFPForce();
							try
							{
								if (T.Count() >= 1 && T[0] != "")
									S.NominalBitRate = UInt64.Parse(T[0]) * 1000;
								else S.NominalBitRate = 0;
								if (T.Count() >= 2 && T[1] != "")
									S.MinimumBitRate = UInt64.Parse(T[1]) * 1000;
								else S.MinimumBitRate = 0;
								if (T.Count() >= 3 && T[2] != "")
									S.MaximumBitRate = UInt64.Parse(T[2]) * 1000;
								else S.MaximumBitRate = 0;
							}
							catch
							{
							}
						}
					}
				});
			}
		}
		#endregion

		#region Lookup table for variable names

		/// <summary>
		/// Builds the queue-view label for a port key from the same section layout as
		/// ValueDeserializerPort. For example, port.3 with input.label gives "Port 3 input, label".
		/// Any subsection other than an SFP diag value gets the unknown SFP parameter label.
		/// </summary>
		private static string LookupVariableName_Port(string Section, string Name, object Value)
		{
			string[] split = Section.Split(SplitterCharsDot);
			UInt32 PortNum = UInt32.Parse(split[1]);
			string SubSection =			(split.Length > 2) ? split[2] : "";
			string SubSection2 =		(split.Length > 3) ? split[3] : "";
			string SubSectionIndex =	(split.Length > 4) ? split[4] : "";

			if (SubSection != "")
			{
				if ((SubSection == "SFP") && (SubSection2 == "diag"))
				{
					UInt32 DiagId = UInt32.Parse(SubSectionIndex);
					if (Name == "value" && Value is string)
					{
						return "Port " + PortNum.ToString() + ", SFP parameter " + DiagId.ToString();
					}
				}
				return "Unknown SFP parameter on port " + PortNum.ToString();
			} else {								if
				(Name == "input.label" && Value is string) return "Port " + PortNum.ToString() + " input, label";
			else if	(Name == "input.exteq.parameters" && Value is string) return "Port " + PortNum.ToString() + " input, equalizer parameters";
			else if	(Name == "input.extrc.parameters" && Value is string) return "Port " + PortNum.ToString() + " input, reclocker parameters";
			else if	(Name == "output.label" && Value is string) return "Port " + PortNum.ToString() + " output, label";
			else if	(Name == "output.extrc.parameters" && Value is string) return "Port " + PortNum.ToString() + " output, reclocker parameters";
			else if	(Name == "output.extcd.parameters" && Value is string) return "Port " + PortNum.ToString() + " output, cable driver parameters";
			}

			return "Unknown port " + PortNum.ToString() + " property";
		}

		/// <summary>
		/// Names a queued write for the queue view; port keys get their own label.
		/// </summary>
		public override string LookupVariableName(string Section, string Name, object Value)
		{
			if ((Section.Length >= 5) && (Section.Substring(0, 5) == "port."))
				return LookupVariableName_Port(Section, Name, Value);
			return base.LookupVariableName(Section, Name, Value);
		}

		#endregion

		#region Constructors, and destructor

		/// <summary>
		/// Seeds placeholder identity values and registers hardware type 1 as None, so new port
		/// stages have a default. The SFP and port collections are created before detection starts,
		/// so they exist before any probe reports back.
		/// </summary>
		public BarnColor_4xEthPoE(Dispatcher eventInvoker, IPAddress ConnectToHost, UInt16 TelnetPort, IPAddress LastHost, ushort LastPort, string sysName, string sysContact, string sysLocation) : base(eventInvoker, true, ConnectToHost, TelnetPort, LastHost, LastPort, eNeedHardwareTypes.Yes)
		{
			QSGMIIStatusRegister = "XXXXXXXX";
			_HardwareTypes[1] = new CaldaDor.HardwareType(1, "None");

			firmwareModel = "BarnColor 4xEthPoE Client";
			firmwareSerialNumber = "N/A";
			
			BarnColor4x3EthPoE_model = "";
			BarnColor4x3EthPoE_pcb_serialnumber = "";
			BarnColor4x3EthPoE_pcb_version = "";
			BarnColor4x3EthPoE_firmwareversion = "";

			((ISTM32)this).MCU_Dev = "Unknown";
			((ISTM32)this).MCU_RevCode = "Unknown";
			((ISTM32)this).MCU_Storage = "Unknown";

			_sysName = sysName;
			_sysContact = sysContact;
			_sysLocation = sysLocation;

			// SFPs
			_SFPs = new CaldaDor.SFPModules();

			// Hosted input/output ports
			InputPorts = new ObservableCollection<InputPort>();
			InputPortsReadOnly = new ReadOnlyObservableCollection<InputPort>(InputPorts);
			OutputPorts = new ObservableCollection<OutputPort>();
			OutputPortsReadOnly = new ReadOnlyObservableCollection<OutputPort>(OutputPorts);

			// Start detection
			DetectionThread_Request_Restart();
		}

		/// <summary>
		/// Base disposal runs first and Disposed is set afterwards. If base disposal throws,
		/// Disposed stays false and the failure only breaks into an attached debugger.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				base.Dispose(disposing);
				Disposed = true;
			}
			catch
			{
				if (Debugger.IsAttached) Debugger.Break();
			}
		}

		#endregion

		#region Serialize/Deserialize

		/// <summary>
		/// Appends the three MIB-II strings, escaped, as name=value lines after the base connection
		/// settings, in the format Deserialize reads back.
		/// </summary>
		public override string Serialize()
		{
			return base.Serialize() +
				   "sysName=" + serialize_escape(_sysName) + "\n" +
				   "sysContact=" + serialize_escape(_sysContact) + "\n" +
				   "sysLocation=" + serialize_escape(_sysLocation) + "\n";
		}

		public static BarnColor_4xEthPoE Deserialize(TornetraDeviceManager Manager, string Input)
		{
			IPAddress		TelnetHost = IPAddress.Parse("127.0.0.1");
			UInt16			TelnetPort = 2167;
			IPAddress		TelnetLastHost = null;
			UInt16			TelnetLastPort = 2167;
			string			sysName = "";
			string			sysContact = "";
			string			sysLocation = "";

			foreach (string S in Input.Split('\n'))
			{
				if (S == "") continue;
				int p;
				string ParameterName;
				string Value;
				p = S.IndexOf('=');
				if (p < 0) throw new ArgumentException("Serialized input is not valid");
				ParameterName = S.Substring(0, p);
				Value = S.Substring(p + 1);

				#region TelnetObject

				if (ParameterName == "TelnetForceConnect")
				{
					bool TelnetForceConnect = bool.Parse(Value);
				}
				else if (ParameterName == "TelnetHost")
				{
					if (Value == "null") TelnetHost = null;
					else TelnetHost = IPAddress.Parse(Value);
				}
				else if (ParameterName == "TelnetPort")
				{
					TelnetPort = UInt16.Parse(Value);
				}
				else if (ParameterName == "TelnetLastHost")
				{
					if (Value == "null") TelnetLastHost = null;
					else TelnetLastHost = IPAddress.Parse(Value);
				}
				else if (ParameterName == "TelnetLastPort")
				{
					TelnetLastPort = UInt16.Parse(Value);
				}

				#endregion
				#region BarnColor4xEthPoE specific
				else if (ParameterName == "sysName")
				{
					sysName = serialize_unescape(Value);
				}
				else if (ParameterName == "sysContact")
				{
					sysContact = TornetraDeviceBase.serialize_unescape(Value);
				}
				else if (ParameterName == "sysLocation")
				{
					sysLocation = TornetraDeviceBase.serialize_unescape(Value);
				}

				#endregion
			}

			// A new instance is built from the parsed values, so its constructor starts detection
			// straight away.
			return new BarnColor_4xEthPoE(Manager.Dispatcher, TelnetHost, TelnetPort, TelnetLastHost, TelnetLastPort, sysName, sysContact, sysLocation);
		}

		#endregion

		#region Virtual REQUESTS

		private string _sysName = "";
		private string _sysContact = "";
		private string _sysLocation = "";
		
		/// <summary>
		/// The MIB-II getters return the pending value of a queued VirtualRequestChange while one
		/// exists, so the view shows an edit before it executes.
		/// </summary>
		string IMIBII.sysName {
			get {
				if (VirtualRequests.ContainsKey("sysName")) return ((VirtualRequestChange)(VirtualRequests["sysName"])).Value;
				return _sysName;
			}
		}
		string IMIBII.sysContact {
			get {
				if (VirtualRequests.ContainsKey("sysContact")) return ((VirtualRequestChange)(VirtualRequests["sysContact"])).Value;
				return _sysContact;
			}
		}
		string IMIBII.sysLocation {
			get {
				if (VirtualRequests.ContainsKey("sysLocation")) return ((VirtualRequestChange)(VirtualRequests["sysLocation"])).Value;
				return _sysLocation;
			}
		}
		WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged)		{ return VirtualRequest("sysName"		, Value, PropertyChanged); }
		WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged)	{ return VirtualRequest("sysContact"	, Value, PropertyChanged); }
		WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged)	{ return VirtualRequest("sysLocation"	, Value, PropertyChanged); }
		
		/// <summary>
		/// Constructing the request registers it in VirtualRequests at once. It is then added to
		/// the write queue and returned to the caller.
		/// </summary>
		internal WriteQueueObject VirtualRequest(string Name, string Value, PropertyChangedEventHandler PropertyChangedCallback)
		{
			WriteQueueObject R = new VirtualRequestChange(Name, Value, this, PropertyChangedCallback);
			RaiseWriteQueueAdd(R);
			return R;
		}

		/// <summary>
		/// Must run on the dispatcher thread. Called from any other thread, it breaks into the
		/// debugger and throws ThreadStateException.
		/// </summary>
		internal void RequestChange(WriteQueueObject reference)
		{
			if (!eventInvoker.CheckAccess()) {
				Debugger.Break();
				throw new ThreadStateException("Should be called from main thread directly");
			}
			RaiseWriteQueueAdd(reference);
		}

		/// <summary>
		/// Removes a queued object according to its kind, after deleting the reference on the
		/// dispatcher. Telnet writes clear their virtual change in the section cache. Virtual
		/// changes and the test, fetch and reset commands are only removed from the queue. A
		/// serial-number write also drops every cached key beginning with set_serial_number_.
		/// Anything else goes to the base class.
		/// </summary>
		public override void RemoveQueueObject(WriteQueueObject reference)
		{
			eventInvoker.Invoke(delegate ()
			{
				reference.Delete();
			});

			WriteQueueObjectTelnetGeneric telnet = reference as WriteQueueObjectTelnetGeneric;
			if (telnet != null)
			{
				lock (SectionCacheLock)
				{
					Sections[telnet.Section].RequestVirtualChange(telnet.Name, null, null, telnet);
				}
				return;
			}
			if	(  (reference is VirtualRequestChange)
				|| (reference is WriteQueueObjectBarnColor4xEthPoE88E154xLEDTest)
				|| (reference is WriteQueueObjectBarnColor4xEthPoSFPPowerLEDTest)
				|| (reference is WriteQueueObjectBarnColor4xEthPoE88E154xFetchAll)
				|| (reference is WriteQueueObjectBarnColor4xEthPoE88E154xResetPhy)
				)
			{
				eventInvoker.Invoke(delegate ()
				{
					RaiseWriteQueueRemove(reference);
				});
				return;
			}

			if (reference is WriteQueueObjectBarnColor4xEthPoESetSerial)
			{
				lock (SectionCacheLock)
				{
					// Only names strictly longer than the prefix match, so a key equal to
					// set_serial_number_ itself stays.
					Sections["BarnColor-4xEthPoE"].RemoveKeys(ParameterName =>
					{
						if (ParameterName.Length > "set_serial_number_".Length)
							if (ParameterName.Substring(0, "set_serial_number_".Length) == "set_serial_number_")
								return true;
						return false;
					});
				}
				eventInvoker.Invoke(delegate ()
				{
					RaiseWriteQueueRemove(reference);
				});
				return;
			}
			base.RemoveQueueObject(reference);
		}

		/// <summary>
		/// Queued write of a new serial number. The device key is set_serial_number_ followed by
		/// the password, and the serial is the value.
		/// </summary>
		public class WriteQueueObjectBarnColor4xEthPoESetSerial : WriteQueueObjectCommonParametersWrite
		{
			private static readonly char[] SplittersNewLine = new char[] { '\n' };

			internal string Password;
			internal string SerialNumber;
			/// <summary>
			/// Stores the password and serial on two lines; WriteQueueObjectTelnetParameters reads
			/// them back in the same order.
			/// </summary>
			public override string Serialize()
			{
				return base.Serialize() + Password.ToString() + "\n" + SerialNumber.ToString() + "\n";
			}

			public WriteQueueObjectBarnColor4xEthPoESetSerial(string Password, string SerialNumber, BarnColor_4xEthPoE Target)
			{
				this.Password = Password;
				this.SerialNumber = SerialNumber;
				this.Target = Target;
				Description = "Set BarnColor 4xEth-PoE Serial Number";
			}
			public void WriteQueueObjectTelnetParameters(string SerializedString)
			{
				string[] ss = SerializedString.Split(SplittersNewLine, StringSplitOptions.None);
				Password = ss[0];
				SerialNumber = ss[1];
				Description = "Set BarnColor 4xEth-PoE Serial Number";
			}
			/// <summary>
			/// Queues two ack waiters and sends the key while holding SectionCacheLock, then waits
			/// for both acks outside the lock. ExecuteFinalize runs whether or not the wait throws.
			/// </summary>
			protected override void Execute()
			{
				ExecuteInit();
				try
				{
					lock (((BarnColor_4xEthPoE)Target).SectionCacheLock)
					{
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).WriteClient_Send_SectionCacheLocked("BarnColor-4xEthPoE", "set_serial_number_" + Password, SerialNumber);
					}
					ExecuteWaitAcksOrThrow(2);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					ExecuteFinalize();
				}
			}
		}

		/// <summary>
		/// Static description of a PHY register map: pages of registers, each register optionally
		/// with SubRegs that name single bits by mask. The fetch command uses it to list registers
		/// to request, and the PhyFetch handler uses it to annotate the report.
		/// </summary>
		private class PhyPage
		{
			public readonly uint id;
			public readonly string name;
			public readonly Dictionary<uint, PhyRegister> registers;
			public PhyPage(uint id, string name, Dictionary<uint, PhyRegister> registers)
			{
				this.id = id;
				this.name = name;
				this.registers = registers;
			}
		}
		private class PhyRegister
		{
			public readonly uint id;
			public readonly string name;
			public readonly Dictionary<uint, string> SubRegs;
			public PhyRegister(uint id, string name, Dictionary<uint, string> SubRegs)
			{
				this.id = id;
				this.name = name;
				this.SubRegs = SubRegs;
			}
			public PhyRegister(uint id, string name)
			{
				this.id = id;
				this.name = name;
				this.SubRegs = null;
			}
		}
		/// <summary>
		/// Keys equal each entry's id. The fetch sends one request per register listed here for
		/// each of four PHYs: 100 registers across nine pages, so 400 requests.
		/// </summary>
		private static Dictionary<uint, PhyPage> PhyPages = new Dictionary<uint, PhyPage>()
		{
			{ 0, new PhyPage(0, "Copper Adv", new Dictionary<uint, PhyRegister>()
						{
							{ 0, new PhyRegister(0, "Copper Control Register") },
							{ 1, new PhyRegister(1, "Copper Status Register") },
							{ 2, new PhyRegister(2, "PHY Identifier 1") },
							{ 3, new PhyRegister(3, "PHY Identifier 2") },
							{ 4, new PhyRegister(4, "Copper Auto-Negotiation Advertisment Register") },
							{ 5, new PhyRegister(5, "Copper Link Partner Ability Register - Base Page") },
							{ 6, new PhyRegister(6, "Copper Auto-Negotiation Expansion Register") },
							{ 7, new PhyRegister(7, "Copper Next Page Transmit Register") },
							{ 8, new PhyRegister(8, "Copper Link Partner Next Page Register") },
							{ 9, new PhyRegister(9, "1000BASE-T Control Register") },
							{ 10, new PhyRegister(10, "1000BASE-T Status Register") },
							{ 13, new PhyRegister(13, "MMD access control register") },
							{ 14, new PhyRegister(14, "MMD access Address/data register") },
							{ 15, new PhyRegister(15, "Extended Status Register") },
							{ 16, new PhyRegister(16, "Copper Specific Control Register 1") },
							{ 17, new PhyRegister(17, "Copper Specific Status Register 1") },
							{ 18, new PhyRegister(18, "Copper Specific Interrupt Enable Register") },
							{ 19, new PhyRegister(19, "Copper Interrupt Status Register") },
							{ 20, new PhyRegister(20, "Copper Specific Control Register 2") },
							{ 21, new PhyRegister(21, "Copper Specific Receive Error Counter") },
							{ 23, new PhyRegister(23, "Global Interrupt Status") }
						}
					)
			},
			{ 1, new PhyPage(1, "SGMII", new Dictionary<uint, PhyRegister>()
						{
							{ 0, new PhyRegister(0, "Fiber Control Register") },
							{ 1, new PhyRegister(1, "Fiber Status Register") },
							{ 2, new PhyRegister(2, "PHY Identifier 1") },
							{ 3, new PhyRegister(3, "PHY Identifier 2") },
							{ 4, new PhyRegister(4, "Fiber Auto-Negotiation Advertisment Register") },
							{ 5, new PhyRegister(5, "Fiber Link Partner Ability Register - Base Page") },
							{ 6, new PhyRegister(6, "Fiber Auto-Negotiation Expansion Register") },
							{ 7, new PhyRegister(7, "Fiber Next Page Transmit Register") },
							{ 8, new PhyRegister(8, "Fiber Link Partner Next Page Register") },
							{ 15, new PhyRegister(15, "Extended Status Register") },
							{ 16, new PhyRegister(16, "Fiber Specific Control Register 1") },
							{ 17, new PhyRegister(17, "Fiber Specific Status Register") },
							{ 18, new PhyRegister(18, "Fiber Specific Interrupt Enable Register") },
							{ 19, new PhyRegister(19, "Fiber Interrupt Status Register") },
							{ 21, new PhyRegister(21, "Fiber Specific Receive Error Counter") },
							{ 23, new PhyRegister(23, "PRBS Control") },
							{ 24, new PhyRegister(24, "PRBS Error Counter LSB") },
							{ 25, new PhyRegister(25, "PRBS Error Counter MSB") },
							{ 26, new PhyRegister(26, "Fiber Specific Control Register 2") },
						}
					)
			},
			{ 2, new PhyPage(2, "MAC Ctrl/Status", new Dictionary<uint, PhyRegister>()
						{
							{ 16, new PhyRegister(16, "MAC Specific Control Register 1") },
							{ 18, new PhyRegister(18, "MAC Specific interrupt Enable Register") },
							{ 21, new PhyRegister(21, "MAC Specific Control Register 1") },
						}
					)
			},
			{ 3, new PhyPage(3, "LED", new Dictionary<uint, PhyRegister>()
						{
							{ 16, new PhyRegister(16, "LED[3:0] Function Control Register") },
							{ 17, new PhyRegister(17, "LED[3:0] Polarity Control Register") },
							{ 18, new PhyRegister(18, "LED Timer Control Register") },
							{ 19, new PhyRegister(19, "LED[5:4] Function Control and Polarity Register" ) },
						}
					)
			},
			{ 4, new PhyPage(4, "QSGMII", new Dictionary<uint, PhyRegister>()
						{
							{ 0, new PhyRegister(0, "QSGMII Control Register", new Dictionary<uint, string>()
								{
								   {0x8000, "Reset"},
								   {0x4000, "Loopback"},
								   {0x2000, "Speed Selection (LSB)"},
								   {0x1000, "Auto-Negotitation Enable"},
								   {0x0800, "Power Down"},
								   {0x0200, "Restart Fiber Auto-Negotiation"},
								   {0x0040, "Speed Selection (MSB)"},
								}
								)
							},
							{ 1, new PhyRegister(1, "QSGMII Status Register", new Dictionary<uint, string>()
								{
								   {0x0020, "Fiber Auto-Negotiation Complete"},
								   {0x0040, "Fiber Link Status"},
								}
								)
							},
							{ 4, new PhyRegister(4, "QSGMII Auto-Negotiation Advertisment Register") },
							{ 5, new PhyRegister(5, "QSGMII Link Partner Ability Register - Base Page") },
							{ 6, new PhyRegister(6, "QSGMII Auto-Negotiation Expansion Register") },
							{ 16, new PhyRegister(16, "QSGMII Specific Control Register 1", new Dictionary<uint, string>()
								{
								   {0x1000, "QSGMII Loopback"},
								   {0x0400, "Force Link Good"},
								   {0x0200, "Serial Interface Auto-Negotiation bypass enable"},
								   {0x0001, "SGMII xxxx mode"},
								}
								)
							},
							{ 17, new PhyRegister(17, "QSGMII Specific Status Register 1", new Dictionary<uint, string>()
								{ 
								   {0x8000, "Speed (MSB)"},
								   {0x4000, "Speed (LSB)"},
								   {0x2000, "Duplex"},
								   {0x1000, "Page Received"},
								   {0x0800, "Speed and Duplex Resolved"},
								   {0x0400, "Link (real time)"},
								   {0x0200, "Serial Interface Auto-Negotiation bypass status"},
								   {0x0020, "Sync status"},
								   {0x0008, "Transmit Pause Enabled"},
								   {0x0004, "Receive Pause Enabled"},
								}
								)
							},
							{ 18, new PhyRegister(18, "QSGMII Specific Interrupt Enable Register") },
							{ 19, new PhyRegister(19, "QSGMII Interrupt Status Register") },
							{ 20, new PhyRegister(20, "QSGMII RX_ER Byte Capture") },
							{ 21, new PhyRegister(21, "QSGMII Specific Receive Error Counter") },
							{ 23, new PhyRegister(23, "PRBS Control") },
							{ 24, new PhyRegister(24, "PRBS Error Counter LSB") },
							{ 25, new PhyRegister(25, "PRBS Error Counter MSB") },
							{ 26, new PhyRegister(26, "QSGMII Global Control Register 1") },
							{ 27, new PhyRegister(27, "QSGMII Global Control Register 2") },
						}
					)
			},
			{ 5, new PhyPage(5, "Advanced VCT", new Dictionary<uint, PhyRegister>()
						{
							{ 16, new PhyRegister(16, "Advanced VCT TX to MDI[0] RX Coupling") },
							{ 17, new PhyRegister(17, "Advanced VCT TX to MDI[1] RX Coupling") },
							{ 20, new PhyRegister(20, "1000 BASE-T Pair Skew Register") },
							{ 21, new PhyRegister(21, "1000 BASE-T Pair Swap and Polarity Register") },
							{ 23, new PhyRegister(23, "Advanced VCT Control") },
							{ 24, new PhyRegister(24, "Advanced VCT Sample Point Distance") },
							{ 25, new PhyRegister(25, "Advanced VCT Cross Pair Positive Threshold") },
							{ 26, new PhyRegister(26, "Advanced VCT Same Pair Impedance Positive Threshold 0 and 1") },
							{ 27, new PhyRegister(27, "Advanced VCT Same Pair Impedance Positive Threshold 2 and 3") },
							{ 28, new PhyRegister(28, "Advanced VCT Same Pair Impedance Positive Threshold 4 and Transmit Pulse Control") },
						}
			) },
			{ 6, new PhyPage(6, "Pakcet Gen/Chk", new Dictionary<uint, PhyRegister>()
						{
							{ 16, new PhyRegister(16, "Packet Generation") },
							{ 17, new PhyRegister(17, "CRC Counters") },
							{ 18, new PhyRegister(18, "Checker Control") },
							{ 19, new PhyRegister(19, "Copper Port Packet Generator IPG Control") },
							{ 23, new PhyRegister(23, "Late Collision Counters 1 & 2") },
							{ 24, new PhyRegister(24, "Late Collision Counters 3 & 4") },
							{ 25, new PhyRegister(25, "Late Collision Window Adjust") },
							{ 26, new PhyRegister(26, "Misc Test") },
						}
			) },
			{ 7, new PhyPage(7, "Cable Diagnostics", new Dictionary<uint, PhyRegister>()
						{
							{ 16, new PhyRegister(16, "PHY Cable Pair 0 Length") },
							{ 17, new PhyRegister(17, "PHY Cable Pair 1 Length") },
							{ 18, new PhyRegister(18, "PHY Cable Pair 2 Length") },
							{ 19, new PhyRegister(19, "PHY Cable Pair 3 Length") },
							{ 20, new PhyRegister(20, "PHY Cable Diagnostics Results") },
							{ 21, new PhyRegister(21, "PHY Cable Diagnostics Control") },
							{ 25, new PhyRegister(25, "Advanced VCT Cross Pair Negative Threshold") },
							{ 26, new PhyRegister(26, "Advanced VCT Same Pair Impedance Negative Threshold 0 and 1") },
							{ 27, new PhyRegister(27, "Advanced VCT Same Pair Impedance Negative Threshold 2 and 3") },
							{ 28, new PhyRegister(28, "Advanced VCT Same Pair Impedance Negative Threshold 4 and Transmit Pulse Control") },
						}
			) },
			{ 18, new PhyPage(18, "Common", new Dictionary<uint, PhyRegister>()
						{
							{ 0, new PhyRegister(0, "EEE Control Register 1") },
							{ 1, new PhyRegister(1, "EEE Control Register 2") },
							{ 2, new PhyRegister(2, "EEE Control Register 3") },
							{ 16, new PhyRegister(16, "Packet Generation") },
							{ 17, new PhyRegister(17, "CRC Counters") },
							{ 19, new PhyRegister(19, "Packet Generator IPG Control") },
							{ 20, new PhyRegister(20, "General Control Register 1") },
							{ 25, new PhyRegister(25, "Link Disconnect Count") },
							{ 26, new PhyRegister(26, "RX_ER byte capture") },
						}
			) },
		};

		/// <summary>
		/// Queues a full PHY register dump. It must be called on the dispatcher thread, because
		/// RequestChange checks for that.
		/// </summary>
		public void _88E154xFetchPhyStatus()
		{
			RequestChange(new WriteQueueObjectBarnColor4xEthPoE88E154xFetchAll(this));
		}
		public class WriteQueueObjectBarnColor4xEthPoE88E154xFetchAll : WriteQueueObjectCommonParametersWrite
		{
			BarnColor_4xEthPoE T;
			public WriteQueueObjectBarnColor4xEthPoE88E154xFetchAll(BarnColor_4xEthPoE Target)
			{
				this.Target = Target;
				T = Target;
				Description = "Fetch 88E145x PHY";
			}
			protected override void Execute()
			{
				// The reset is invoked from a new thread, so Execute does not block on the
				// dispatcher before it starts sending.
				Thread p = new Thread(delegate ()
				{
					T.Invoke("QSGMIIStatusRegister_Reset", () => T.QSGMIIStatusRegister_Reset());
				});
				p.Start();
				ExecuteInit();
				try
				{
					// Clears the report and the cached PhyFetch key under SectionCacheLock before
					// sending.
					lock (T.SectionCacheLock)
					{
						T.PhyFetchReport = "";
						if (T.Sections.ContainsKey("BarnColor-4xEthPoE")) T.Sections["BarnColor-4xEthPoE"].RemoveKey("PhyFetch");
					}
					// Requests go out one at a time, and each waits for two acks before the next.
					// Keys look like 0:4_1 for PHY 0, page 4, register 1.
					for (int i = 0; i < 4; i++)
						foreach (var P in PhyPages)
							foreach (var R in P.Value.registers)
							{
								lock (T.SectionCacheLock)
								{
									T.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
									T.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
									T.WriteClient_Send_SectionCacheLocked("BarnColor-4xEthPoE", "PhyFetch", i.ToString() + ":" + P.Key.ToString() + "_" + R.Key.ToString());
								}
								ExecuteWaitAcksOrThrow(2);
							}
					// After the last request the cached PhyFetch key is dropped again. A separate
					// thread then copies the report to the clipboard through the dispatcher.
					lock (T.SectionCacheLock)
					{
						T.Sections["BarnColor-4xEthPoE"].RemoveKey("PhyFetch");
						Thread p2 = new Thread(delegate ()
						{
							lock (T.SectionCacheLock)
							{
								T.Invoke("Clipboard", () => Clipboard.SetText(T.PhyFetchReport));
							}
						});
						p2.Start();
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					ExecuteFinalize();
				}
			}
		}

		public void _88E154xLEDTest_Request(byte TestValue)
		{
			RequestChange(new WriteQueueObjectBarnColor4xEthPoE88E154xLEDTest(TestValue, this));
		}
		/// <summary>
		/// Sends the test byte as the 88E145xLED key. Serialize and
		/// WriteQueueObjectTelnetParameters store it and read it back as one line.
		/// </summary>
		public class WriteQueueObjectBarnColor4xEthPoE88E154xLEDTest : WriteQueueObjectCommonParametersWrite
		{
			private static readonly char[] SplittersNewLine = new char[] { '\n' };

			internal byte LEDValue;
			public override string Serialize()
			{
				return base.Serialize() + LEDValue.ToString() + "\n";
			}

			public WriteQueueObjectBarnColor4xEthPoE88E154xLEDTest(byte LEDValue, BarnColor_4xEthPoE Target)
			{
				this.LEDValue = LEDValue;
				this.Target = Target;
				Description = "Set 88E145x LED";
			}
			public void WriteQueueObjectTelnetParameters(string SerializedString)
			{
				string[] ss = SerializedString.Split(SplittersNewLine, StringSplitOptions.None);
				LEDValue = byte.Parse(ss[0]);
				Description = "Set 88E145x LED";
			}
			protected override void Execute()
			{
				ExecuteInit();
				try
				{
					lock (((BarnColor_4xEthPoE)Target).SectionCacheLock)
					{
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).WriteClient_Send_SectionCacheLocked("BarnColor-4xEthPoE", "88E145xLED", (int)LEDValue);
					}
					ExecuteWaitAcksOrThrow(2);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					ExecuteFinalize();
				}
			}
		}

		public void _88E154xResetPhy(byte phy)
		{
			RequestChange(new WriteQueueObjectBarnColor4xEthPoE88E154xResetPhy(this, phy));
		}
		/// <summary>
		/// Sends the PHY number as the PhyReset key, using the same two-ack pattern as the other
		/// commands.
		/// </summary>
		public class WriteQueueObjectBarnColor4xEthPoE88E154xResetPhy : WriteQueueObjectCommonParametersWrite
		{
			internal byte PHY;
			public WriteQueueObjectBarnColor4xEthPoE88E154xResetPhy(BarnColor_4xEthPoE Target, byte PHY)
			{
				this.PHY = PHY;
				this.Target = Target;
				Description = "Reset 88E145x Phy";
			}
			protected override void Execute()
			{
				ExecuteInit();
				try
				{
					lock (((BarnColor_4xEthPoE)Target).SectionCacheLock)
					{
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).WriteClient_Send_SectionCacheLocked("BarnColor-4xEthPoE", "PhyReset", (int)PHY);
					}
					ExecuteWaitAcksOrThrow(2);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					ExecuteFinalize();
				}
			}
		}

		public void SFPPowerLEDTest_Request(byte TestValue)
		{
			RequestChange(new WriteQueueObjectBarnColor4xEthPoSFPPowerLEDTest(TestValue, this));
		}
		/// <summary>
		/// Same shape as the LED test command, but sends the SFPPowerLED key.
		/// </summary>
		public class WriteQueueObjectBarnColor4xEthPoSFPPowerLEDTest : WriteQueueObjectCommonParametersWrite
		{
			private static readonly char[] SplittersNewLine = new char[] { '\n' };

			internal byte LEDValue;
			public override string Serialize()
			{
				return base.Serialize() + LEDValue.ToString() + "\n";
			}

			public WriteQueueObjectBarnColor4xEthPoSFPPowerLEDTest(byte LEDValue, BarnColor_4xEthPoE Target)
			{
				this.LEDValue = LEDValue;
				this.Target = Target;
				Description = "Set SFP Power LED";
			}
			public void WriteQueueObjectTelnetParameters(string SerializedString)
			{
				string[] ss = SerializedString.Split(SplittersNewLine, StringSplitOptions.None);
				LEDValue = byte.Parse(ss[0]);
				Description = "Set SFP Power LED";
			}
			protected override void Execute()
			{
				ExecuteInit();
				try
				{
					lock (((BarnColor_4xEthPoE)Target).SectionCacheLock)
					{
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						((BarnColor_4xEthPoE)Target).WriteClient_Send_SectionCacheLocked("BarnColor-4xEthPoE", "SFPPowerLED", (int)LEDValue);
					}
					ExecuteWaitAcksOrThrow(2);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					ExecuteFinalize();
				}
			}
		}

		/// <summary>
		/// Each probe gets this instance as its parent, so DetectionThread_Finished reaches it.
		/// </summary>
		internal override DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port)
		{
			return new DetectionThread_ProbeBarnColor_4xEthPoE(Parent as BarnColor_4xEthPoE, host, port);
		}

		/// <summary>
		/// The serial and PCB version travel as one value joined by a comma; serial ABC with
		/// version 3 sends ABC,3.
		/// </summary>
		public void SerialNumber_Request(string Password, string SerialNumber, byte PcbVersion)
		{
			RequestChange(new WriteQueueObjectBarnColor4xEthPoESetSerial(Password, SerialNumber + "," + PcbVersion, this));
		}

		#endregion

		#region Detection

		/// <summary>
		/// Fills the identity shown before installation from what the probe saw. An empty serial
		/// shows as ??, followed by True or False for whether pcb_version was seen.
		/// </summary>
		internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
		{
			BarnColor_4xEthPoe_ConnectionTCP Client = (Probe as DetectionThread_ProbeBarnColor_4xEthPoE).Client as BarnColor_4xEthPoe_ConnectionTCP;
			firmwareModel = Client.ModelDetected;
			firmwareSerialNumber = ((Client.PCBSerialNumberDetected == "") ? "??" : Client.PCBSerialNumberDetected) + " " + Client.PCBVersionDetected.ToString();
		}

		/// <summary>
		/// Takes the probe's client as the write client and clears cached SFP diag and diag
		/// sections. It then installs the callbacks, which replays the buffered probe traffic, and
		/// starts the keepalive timer on the dispatcher.
		/// </summary>
		internal override void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe)
		{
			DetectionThread_ProbeBarnColor_4xEthPoE DetectionProbe = Probe as DetectionThread_ProbeBarnColor_4xEthPoE;
			BarnColor_4xEthPoe_ConnectionTCP Client = DetectionProbe.StealClient() as BarnColor_4xEthPoe_ConnectionTCP;
			InstallWriteClient(Client);
			lock (SectionCacheLock)
			{
				foreach (var S in Sections.ToList())
				{
					string[] split = S.Key.Split(SplitterCharsDot);
					// Five-part keys of the form port.N.SFP.diag.M are given a remove value of 1.
					if ((split.Count() == 5) && (split[0] == "port") && (split[2] == "SFP") && (split[3] == "diag"))
					{
						S.Value.ValueFromDevice("remove", 1);
					}
				}
				// Keys are copied to an array first, so deleting sections inside the loop does not
				// disturb the enumeration.
				foreach (string SectionName in Sections.Keys.ToArray())
				{
					if ((SectionName.Length >= 5) && (SectionName.Substring(0, 5) == "diag."))
					{
						string strDiagId = "";
						for (int i = 5; i < SectionName.Length; i++)
						{
							if (SectionName[i] == '.') break;
							strDiagId += SectionName[i];
						}
						UInt32 DiagId = UInt32.Parse(strDiagId);
						// Entries are removed on the dispatcher, the same thread on which the
						// deserializer adds them.
						eventInvoker.BeginInvoke((Action)delegate ()
						{
							if (DiagnosticsLookup.ContainsKey(DiagId))
							{
								_Diagnostics.Remove(DiagnosticsLookup[DiagId]);
								DiagnosticsLookup.Remove(DiagId);
							}
						});
						DeleteSectionCache_SectionCacheLocked(SectionName);
					}
				}
			}
			Client.Install(ClientOnClose, ClientOnChange);
			eventInvoker.Invoke(delegate ()
			{
				// The keepalive starts only after the client is installed.
				// KeepAliveTimeout_Elapsed checks for the ack on each tick.
				KeepAliveTimeout = new System.Timers.Timer(KEEPALIVE_TIMEOUT);
				KeepAliveTimeout.AutoReset = true;
				KeepAliveTimeout.Elapsed += KeepAliveTimeout_Elapsed;
				KeepAliveTimeout_Elapsed_AckNakTracker = new AckNakWaiter(KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback, KeepAliveTimeout_Elapsed_AckNakCallback);
				KeepAliveTimeout.Enabled = true;
			});
		}

		#endregion

		/// <summary>
		/// Runs one connection attempt. A failure to construct the client or to queue Helper ends
		/// the probe at once. Otherwise Helper starts the client and arms a one-shot timeout that
		/// closes it.
		/// </summary>
		public class DetectionThread_ProbeBarnColor_4xEthPoE : DetectionThread_Probe
		{
			BarnColor_4xEthPoE Parent;
			System.Timers.Timer DetectionTimeOut;
			public DetectionThread_ProbeBarnColor_4xEthPoE(BarnColor_4xEthPoE Parent, IPAddress host, UInt16 port)
			{
				this.Parent = Parent;
				try
				{
					Client = new BarnColor_4xEthPoe_ConnectionTCP(host, port, ProbeFinished, Parent.DetectionThread_DoLog);
				}
				catch (Exception ex)
				{
					// The failure is logged and ProbeFinished(null) is called from a thread-pool
					// thread, so DetectionThread_Finished is not reached from inside the
					// constructor.
					ThreadPool.QueueUserWorkItem((a) =>
					{
						Parent.DetectionThread_DoLog("[" + host.ToString() + "]:" + port.ToString() + " " + ex.Message);
						ProbeFinished(null);
					});
					return;
				}
				try
				{
					if (!ThreadPool.QueueUserWorkItem(Helper))
						throw new Exception("Should not happen");
				}
				catch
				{
					if (Debugger.IsAttached) Debugger.Break();
					Parent.DetectionThread_Finished(this);
					Parent = null;
				}
			}
			~DetectionThread_ProbeBarnColor_4xEthPoE()
			{
			}
			/// <summary>
			/// Exceptions from starting the client or creating the timer are swallowed, so a probe
			/// that fails here relies on the client's own finish callback.
			/// </summary>
			private void Helper(object state)
			{
				try
				{
					Client.Start();
					DetectionTimeOut = new System.Timers.Timer(TCPCONNECT_TIMEOUT);
					DetectionTimeOut.AutoReset = false;
					DetectionTimeOut.Elapsed += DetectionTimeOut_Elapsed;
					DetectionTimeOut.Enabled = true;
				}
				catch
				{
				}
			}
			/// <summary>
			/// On timeout the client is closed, and its close path finishes the probe.
			/// </summary>
			private void DetectionTimeOut_Elapsed(object sender, ElapsedEventArgs e)
			{
				Abort();
			}
			public override void Abort()
			{
				try
				{
					Client.Close();
				}
				catch
				{
				}
			}
			/// <summary>
			/// Called by the client when probing ends, or with null on failure. The try absorbs a
			/// timer that is already gone or not yet created. Parent is cleared after
			/// DetectionThread_Finished is called.
			/// </summary>
			private void ProbeFinished(TelnetObject.TelnetClient obj)
			{
				try
				{
					DetectionTimeOut.Stop();
					DetectionTimeOut.Dispose();
					DetectionTimeOut = null;
				}
				catch
				{
				}

				if (obj != null)
				{
					Successfull = (obj as BarnColor_4xEthPoe_ConnectionTCP).Successfull;
				} else {
					Successfull = false;
				}
				Parent.DetectionThread_Finished(this);
				Parent = null;
			}
		}
		/// <summary>
		/// Telnet client used during detection and then kept as the live connection. Until Install
		/// runs, incoming commands are buffered in BackBuffer while the identity values are picked
		/// out of the BarnColor-4xEthPoE section.
		/// </summary>
		public class BarnColor_4xEthPoe_ConnectionTCP : TelnetClient, IDisposable
		{
			public BarnColor_4xEthPoe_ConnectionTCP(IPAddress Host, UInt16 Port, Action<TelnetClient> ProbeFinished, Action<string> ProbeDoLog) : base(Host, Port, ProbeFinished, ProbeDoLog)
			{
				// AcceptErrorsInFirstLine is set for this client.
				AcceptErrorsInFirstLine = true;
			}
			/// <summary>
			/// Dropping OnChangeCallback after disposal stops any further commands from being
			/// forwarded.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				OnChangeCallback = null;
			}
			public string ModelDetected { get; internal set; }
			public string PCBSerialNumberDetected { get; internal set; }
			public bool PCBVersionDetected { get; internal set; }
			public string firmwareversionDetected { get; internal set; }

			/// <summary>
			/// Sends [id] on connect and counts one expected ack; Queue uses that count to decide
			/// when the probe is complete.
			/// </summary>
			internal override void RaiseConnected()
			{
				try
				{
					byte[] ba = Encoding.ASCII.GetBytes("[id]\n");
					BackBufferAckNak++;
					Client.Send(ba);
				} catch { }
				base.RaiseConnected();
			}
			private readonly object BufferLock = new object();
			private List<Command> BackBuffer = new List<Command>();
			private int ProbeSection = 0;
			private int BackBufferAckNak = 0;
			private bool ProbeDone = false;

			/// <summary>
			/// Before Install, acks and naks count BackBufferAckNak down. When it reaches 0 and the
			/// model, serial and firmware version have all been seen, the probe succeeds and
			/// RaiseProbeFinished runs outside the lock. Other commands are buffered and scanned
			/// for identity values. After Install, BackBuffer is null and each command goes
			/// straight to OnChangeCallback.
			/// </summary>
			protected override void Queue(Command Item)
			{
				try
				{
					Monitor.Enter(BufferLock);
					if (BackBuffer != null)
					{
						if ((Item.Type == Command.CommandType.Ack) || (Item.Type == Command.CommandType.Nak))
						{
							if (BackBufferAckNak > 0)
							{
								BackBufferAckNak--;
								if (BackBufferAckNak == 0)
									if ((ModelDetected != null) && (PCBSerialNumberDetected != null) && (firmwareversionDetected != null))
									{
										Successfull = true;
										ProbeDone = true;
										Monitor.Exit(BufferLock);
										RaiseProbeFinished();
										return;
									}
							}
						} else {
							BackBuffer.Add(Item);
						}
						if (!ProbeDone)
						{
							if ((Item.Type == Command.CommandType.Section) && (Item.Name == "BarnColor-4xEthPoE"))
							{
								ProbeSection = 1;
							}
							else if ((Item.Type == Command.CommandType.ValueString) && (ProbeSection == 1) && (Item.Name == "model")) {
								// The model is stored upper-cased.
								ModelDetected = Item.ValueString.ToUpper();
							}
							else if ((Item.Type == Command.CommandType.ValueString) && (ProbeSection == 1) && (Item.Name == "pcb_serialnumber"))
							{
								PCBSerialNumberDetected = Item.ValueString;
							}
							else if ((Item.Type == Command.CommandType.ValueInt) && (ProbeSection == 1) && (Item.Name == "pcb_version"))
							{
								// Only the presence of pcb_version is recorded, not its value.
								PCBVersionDetected = true;
							}
							else if ((Item.Type == Command.CommandType.ValueString) && (ProbeSection == 1) && (Item.Name == "firmwareversion"))
							{
								firmwareversionDetected = Item.ValueString;
							} else {
								// A command that is not an identity value is still in BackBuffer,
								// because it was added above; only the identity scan is skipped.
								Monitor.Exit(BufferLock);
								return;
							}
						}
					} else {
						try
						{
							OnChangeCallback?.Invoke(this, Item);
						}
						catch {
							if (Debugger.IsAttached) Debugger.Break();
						}
					}
					Monitor.Exit(BufferLock);
				}
				catch
				{
					if (Debugger.IsAttached) Debugger.Break();
				}
			}
			/// <summary>
			/// The base close runs first, then OnCloseCallback is invoked under BufferLock, so it
			/// cannot interleave with a replay in Install.
			/// </summary>
			internal override void RaiseClose()
			{
				try
				{
					base.RaiseClose();
					Monitor.Enter(BufferLock);
					OnCloseCallback?.Invoke(this);
					Monitor.Exit(BufferLock);
				} catch {
					if (Debugger.IsAttached) Debugger.Break();
				}
			}
			private Action<BarnColor_4xEthPoe_ConnectionTCP> OnCloseCallback;
			private Action<BarnColor_4xEthPoe_ConnectionTCP, Command> OnChangeCallback;
			/// <summary>
			/// Sets the close callback first, so a dead connection still reports through
			/// RaiseClose. Buffered commands are replayed in order under BufferLock before
			/// BackBuffer becomes null, so no new command slips in between the replay and direct
			/// delivery.
			/// </summary>
			public void Install(Action<BarnColor_4xEthPoe_ConnectionTCP> OnClose, Action<BarnColor_4xEthPoe_ConnectionTCP, Command> OnChange)
			{
				Monitor.Enter(BufferLock);
				OnCloseCallback = OnClose;
				if ((Client == null) || (!Client.Connected))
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
						foreach (Command ci in BackBuffer)
						{
							if (ci.Name == null) if (Debugger.IsAttached) Debugger.Break();
							if (ci.Type == Command.CommandType.Nothing) if (Debugger.IsAttached) Debugger.Break();
							OnChange(this, ci);
						}
						BackBuffer.Clear();
						BackBuffer = null;
					}
				} catch {
					if (Debugger.IsAttached) Debugger.Break();
				} finally {
					Monitor.Exit(BufferLock);
				}
			}
		}
		/// <summary>
		/// An ack, a nak or any other outcome of a keepalive decrements the pending count.
		/// </summary>
		private void KeepAliveTimeout_Elapsed_AckNakCallback()
		{
			lock (KeepAliveTimeout_Elapsed_Lock)
			{
				KeepAliveTimeout_Elapsed_AckNakPending--;
			}
		}
		private readonly object KeepAliveTimeout_Elapsed_Lock = new object();
		private AckNakWaiter KeepAliveTimeout_Elapsed_AckNakTracker;
		private int KeepAliveTimeout_Elapsed_AckNakPending = 0;
		/// <summary>
		/// Each tick first closes the write client if the previous keepalive is still unanswered,
		/// then queues the tracker and sends a bare section header. For example, tick 1 raises
		/// pending from 0 to 1 and an ack brings it back to 0; with no ack, tick 2 sees 1 and
		/// closes. Events from a replaced timer are ignored.
		/// </summary>
		private void KeepAliveTimeout_Elapsed(Object sender, ElapsedEventArgs e)
		{
			if (sender != KeepAliveTimeout) return;

			lock (KeepAliveTimeout_Elapsed_Lock)
			{
				if (KeepAliveTimeout_Elapsed_AckNakPending != 0)
				{
					try
					{
						WriteClient.RaiseClose();
					}
					catch
					{
					}
				}
			}

			lock (SectionCacheLock)
			{
				AckNakQueue_SectionCacheLocked(KeepAliveTimeout_Elapsed_AckNakTracker);
				lock (KeepAliveTimeout_Elapsed_Lock)
				{
					KeepAliveTimeout_Elapsed_AckNakPending++;
				}
				try
				{
					WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes("[BarnColor-4xEthPoE]\n"));
				}
				catch
				{
					return;
				}
			}
		}

		/// <summary>
		/// Placeholder request with no queue behaviour. Delete can be called more than once: it
		/// notifies Deleted on the first call only and then drops the callback. PropertyChanged
		/// subscriptions are discarded.
		/// </summary>
		public class DummyRequest : Helpers.IDeleted, INotifyPropertyChanged
		{
			bool Helpers.IDeleted.Deleted { get { return _Deleted; } }
			private bool _Deleted = false;
			private PropertyChangedEventHandler PropertyChangedCallback;
			public DummyRequest(PropertyChangedEventHandler PropertyChangedCallback)
			{
				this.PropertyChangedCallback = PropertyChangedCallback;
			}
			event PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged { add { } remove { } }
			public void Delete()
			{
				if (_Deleted) return;
				_Deleted = true;
				PropertyChangedCallback(this, new PropertyChangedEventArgs("Deleted"));
				PropertyChangedCallback = null;
			}
		}

		/// <summary>
		/// At most one pending virtual change per name; the MIB-II getters read from it.
		/// </summary>
		protected Dictionary<string, VirtualRequestChange> VirtualRequests = new Dictionary<string, VirtualRequestChange>();
		public class VirtualRequestChange : WriteQueueObject
		{
			public string Name;
			public string Value;

			/// <summary>
			/// A new request replaces any pending request of the same name, raises a notification
			/// and then deletes the old one. The old Delete leaves the dictionary alone because the
			/// old request is no longer the current entry.
			/// </summary>
			public VirtualRequestChange(string Name, string Value, BarnColor_4xEthPoE Owner, PropertyChangedEventHandler PropertyChangedCallback)
			{
				if (PropertyChangedCallback != null)
				{
					PropertyChanged += PropertyChangedCallback;
				}
				VirtualRequestChange Old = null;
				this.Name = Name;
				this.Value = Value;
				this.Target = Owner;
				Description = Name;
				if (Owner.VirtualRequests.ContainsKey(Name))
				{
					Old = Owner.VirtualRequests[Name];
				}
				Owner.VirtualRequests[Name] = this;
				Owner.NotifyPropertyChanged(Name);
				if (Old != null) Old.Delete();
			}
			/// <summary>
			/// Removes the dictionary entry only if it still points at this request, then removes
			/// the request from the write queue.
			/// </summary>
			public override void Delete()
			{
				BarnColor_4xEthPoE Owner = (BarnColor_4xEthPoE)Target;
				base.Delete();
				if (Owner.VirtualRequests.ContainsKey(Name))
					if (Owner.VirtualRequests[Name] == this)
					{
						Owner.VirtualRequests.Remove(Name);
						Owner.NotifyPropertyChanged(Name);
					}
				Owner.RaiseWriteQueueRemove(this);
			}

			/// <summary>
			/// Commits the value to its backing field on the dispatcher, notifies Serialize, and
			/// drops the pending entry so the getters fall back to the committed field.
			/// </summary>
			protected override void Execute()
			{
				Target.eventInvoker.Invoke(delegate ()
				{
					BarnColor_4xEthPoE Target = (BarnColor_4xEthPoE)this.Target;
					switch (Name)
					{
						case "sysName": Target._sysName = Value; Target.NotifyPropertyChanged("Serialize"); break;
						case "sysLocation": Target._sysLocation = Value; Target.NotifyPropertyChanged("Serialize"); break;
						case "sysContact": Target._sysContact = Value; Target.NotifyPropertyChanged("Serialize"); break;
					}
					Target.VirtualRequests.Remove(Name);
					Target.NotifyPropertyChanged(Name);
				});
			}
		}

		/// <summary>
		/// Per-port state built from port.N keys. The input, output and SFP parts are created on
		/// demand by the Force methods, which also register them in the parent's collections.
		/// </summary>
		internal class Port : TelnetPortBase, INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;
			protected void NotifyPropertyChanged(string propertyName)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			public BarnColor_4xEthPoE RealParent { get; internal set; }

			private string _Name;
			public string Name { get { return _Name; } }

			/// <summary>
			/// A changed name is also copied to the SFP module's PortName.
			/// </summary>
			internal void NameFromDevice(string value)
			{
				if (_Name == value) return;
				_Name = value;
				NotifyPropertyChanged("Name");
				if (_SFP != null) _SFP.PortName = _Name;
			}

			public Port(BarnColor_4xEthPoE Parent, UInt32 Id) : base(Parent, Id)
			{
				RealParent = Parent;
				// Placeholder name until the device reports one, e.g. (port 3).
				_Name = "(port " + Id.ToString() + ")";
			}

			#region Input port

			private TelnetInputPort _InputPort;
			public TelnetInputPort InputPort { get { return _InputPort; } }
			public TelnetInputPort InputPortForce()
			{
				if (_InputPort == null)
				{
					// A new input side starts with hardware type 1, None, for every stage and is
					// added to the parent's input list.
					_InputPort = new TelnetInputPort(this, Parent._HardwareTypes[1]);
					RealParent.InputPorts.Add(_InputPort);
				}
				return _InputPort;
			}
			public void RemoveInputPort()
			{
				if (_InputPort != null)
				{
					RealParent.InputPorts.Remove(_InputPort);
					_InputPort.Dispose();
					_InputPort = null;
				}
			}

			#endregion
			#region Output port

			private TelnetOutputPort _OutputPort;
			public TelnetOutputPort OutputPort { get { return _OutputPort; } }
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

			#endregion
			#region SFP

			private CaldaDor.SFPModules.SFPModule _SFP;
			public CaldaDor.SFPModules.SFPModule SFP { get { return _SFP; } }
			/// <summary>
			/// Adds the module to ModulesByIndex, ModulesByName and SortedModules together.
			/// Dictionary.Add throws if another module already uses the same index or name.
			/// </summary>
			public CaldaDor.SFPModules.SFPModule SFPForce()
			{
				if (_SFP == null)
				{
					_SFP = new CaldaDor.SFPModules.SFPModule(Id) { PortName = _Name };
					_SFP.SFPModulePropertyChanged += SFP_SFPModulePropertyChanged;
					RealParent._SFPs.ModulesByIndex.Add(_SFP.PortIndex, _SFP);
					RealParent._SFPs.ModulesByName.Add(_SFP.PortName, _SFP);
					RealParent._SFPs.SortedModules.Add(_SFP);
				}
				return _SFP;
			}
			/// <summary>
			/// Forgets every property over a copied array, then detaches the handler and removes
			/// the module from all three indexes.
			/// </summary>
			public void RemoveSFPModule()
			{
				if (_SFP == null) return;
				foreach (CaldaDor.SFPModules.SFPModule.SFPModuleProperty P in _SFP.Properties.ToArray())
				{
					_SFP.ForgetProperty(P.OptionIndex);
				}
				_SFP.SFPModulePropertyChanged -= SFP_SFPModulePropertyChanged;
				RealParent._SFPs.ModulesByIndex.Remove(Id);
				RealParent._SFPs.ModulesByName.Remove(_SFP.PortName);
				RealParent._SFPs.SortedModules.Remove(_SFP);
				_SFP = null;
			}
			/// <summary>
			/// A property edited on the module is sent as the value of port.N.SFP.diag.M; for
			/// example, property 7 on port 3 writes port.3.SFP.diag.7.
			/// </summary>
			private void SFP_SFPModulePropertyChanged(Object sender, CaldaDor.SFPModules.SFPModule.SFPModulePropertyEventArgs e)
			{
				Parent.RequestChange("port." + Id.ToString() + ".SFP.diag." + e.property.OptionIndex.ToString(), "value", ((CaldaDor.TorneTraProperty)e.property).Value);
			}

			#endregion
		}
		/// <summary>
		/// Input side of a Port. Its name follows the port's name, and a Name change on the port is
		/// raised again here.
		/// </summary>
		public class TelnetInputPort : InputPort
		{
			private readonly Port ParentPort;
			public override string Name { get { return ParentPort.Name; } }
			private string _Customname = "";
			/// <summary>
			/// A label edited in the view is sent to the device as input.label. One the device reported
			/// is stored first in _Customname, so it is not sent back.
			/// </summary>
			public override string Customname
			{
				get { return base.Customname; }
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
			/// Each stage talks to the device under its own parameters key, and all stages start as
			/// the None type.
			/// </summary>
			internal TelnetInputPort(Port ParentPort, CaldaDor.HardwareType None) : base(ParentPort.Id, "", "", 
				new HardwareTypeInstanceTelnet(ParentPort, "input.exteq.parameters", None), 
				new HardwareTypeInstanceTelnet(ParentPort, "input.extrc.parameters", None), 
				new HardwareTypeInstanceTelnet(ParentPort, "input.inteq.parameters", None), 
				new HardwareTypeInstanceTelnet(ParentPort, "input.intrc.parameters", None), 
				null)
			{
				this.ParentPort = ParentPort;
				ParentPort.PropertyChanged += new PropertyChangedEventHandler(ParentPort_PropertyChanged);
			}

			private void ParentPort_PropertyChanged(Object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "Name")
				{
					NotifyPropertyChanged("Name");
				}
			}
		}
		/// <summary>
		/// Output counterpart of TelnetInputPort, using the output stage keys and the output.label
		/// key.
		/// </summary>
		public class TelnetOutputPort : OutputPort
		{
			private readonly Port ParentPort;
			public override string Name { get { return ParentPort.Name; } }
			private string _Customname = "";
			/// <summary>
			/// A label edited in the view is sent to the device as output.label. One the device reported
			/// is stored first in _Customname, so it is not sent back.
			/// </summary>
			public override string Customname
			{
				get { return base.Customname; }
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
			internal TelnetOutputPort(Port ParentPort, CaldaDor.HardwareType None) : base(ParentPort.Id, "", "", 
				new HardwareTypeInstanceTelnet(ParentPort, "output.intrc.parameters", None), 
				new HardwareTypeInstanceTelnet(ParentPort, "output.intcd.parameters", None), 
				new HardwareTypeInstanceTelnet(ParentPort, "output.extrc.parameters", None),
				new HardwareTypeInstanceTelnet(ParentPort, "output.extcd.parameters", None),
				null, null)
			{
				this.ParentPort = ParentPort;
				ParentPort.PropertyChanged += new PropertyChangedEventHandler(ParentPort_PropertyChanged);
			}
			private void ParentPort_PropertyChanged(Object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "Name")
				{
					NotifyPropertyChanged("Name");
				}
			}
		}
	}
}
