/*
 * Exercises SNMPObjectBTF1x against SNMP data: a trap encoded and decoded with SnmpSharpNet, and
 * an SnmpAgentStandIn on loopback that the device polls and writes to. The tests fill the agent's
 * Values table under its lock, then load the device with Poll or SNMPValuesFromDevice. They catch
 * WriteQueueAdd to get hold of the SETs a change produces. Running a queued object with RunSync
 * applies it to the agent. The assertions before and after RunSync show that the device's own
 * state follows the agent after the run, not when the edit is made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using FenroRa.Stubs;
using SnmpSharpNet;
using Xunit;
using static CaldaDor.Matrix;
using static FenroRa.SNMPObject;

namespace FenroRa.Tests
{
	public class SnmpTests
	{
		/// <summary>
		/// As the detection thread polls the agent it found, reading everything (the thread does not
		/// run under Mono: its log posts through Dispatcher.BeginInvoke).
		/// </summary>
		static void Poll(SnmpAgentStandIn agent, SNMPObject device)
		{
			// Every poll here starts with a serial number on the agent, written under the same
			// lock the tests use for Values; the poll must return true.
			lock (agent.Values)
				agent.Values[Oids.firmware.SerialNumber_fixed_oid] = new OctetString("SN-1");
			Assert.True(device.DetectionThread_Poll(new IPEndPoint(IPAddress.Loopback, agent.Port), true));
		}

		[Fact]
		public void ATrapIsDecodedAndItsValuesReachThePortsWithoutBeingSentBack()
		{
			// a trap as a unit sends it: its serial number first, then the values that changed
			var pdu = new Pdu(PduType.V2Trap) { TrapObjectID = Oids.Device_oid + 9 };
			pdu.VbList.Add(Oids.firmware.SerialNumber_fixed_oid, new OctetString("SN-4711"));
			pdu.VbList.Add(Oids.matrix.inputTable.Name_oid + 3, new OctetString("SDI 3"));
			pdu.VbList.Add(Oids.matrix.inputTable.NameUser_oid + 3, new OctetString("Camera"));
			// Output 1 is routed to input 3, the index used for the names above, so after decoding
			// output 1's Source is that input.
			pdu.VbList.Add(Oids.matrix.outputTable.InputPort_oid + 1, new Integer32(3));
			// Encoded as a v2c packet with community "public", the bytes a trap receiver would
			// get.
			byte[] data = new SnmpV2Packet("public") { Pdu = pdu }.encode();

			// The configuration string gives the device the serial number the trap carries, which
			// the assertion after decoding compares against.
			using (var device = new SNMPObjectBTF1x(Dispatcher.CurrentDispatcher, "SerialNumber=SN-4711\n"))
			{
				var queued = new List<WriteQueueObject>();
				device.WriteQueueAdd += (s, e) => queued.Add(e.obj);

				// as SNMPTrapReceiver.ThreadHelper_Common and SimpleTrap take the packet apart (the
				// types nested in that control do not load under Mono): the manager finds the device
				// by the serial number in the first binding, every further one goes to the device
				Assert.NotEqual((int)SnmpVersion.Ver1, SnmpPacket.GetProtocolVersion(data, data.Length));
				// The version check rules out v1, so the bytes are decoded as a v2 packet.
				var trap = new SnmpV2Packet();
				trap.decode(data, data.Length);
				Assert.Equal((byte)PduType.V2Trap, trap.Pdu.Type);
				Assert.Equal(Oids.firmware.SerialNumber_fixed_oid, trap.Pdu.VbList[0].Oid);
				Assert.Equal(device.firmwareSerialNumber, trap.Pdu.VbList[0].Value.ToString());
				// Fed as values coming from the device: the names and the route update the ports,
				// and Assert.Empty(queued) shows none of them is queued as a SET.
				foreach (Vb vb in trap.Pdu.VbList.Skip(1))
					device.SNMPValuesFromDevice(vb.Oid, vb.Value);

				// Index 3 of the input table gives one input port holding both the name and the
				// user name.
				InputPort input = device.InputPorts.Single();
				Assert.Equal(("SDI 3", "Camera"), (input.Name, input.Customname));
				Assert.Same(input, device.OutputPorts.Single().Source);
				Assert.Empty(queued);
			}
		}

		[Fact]
		public void TheFirstHardwareAddressTheAgentReportsIsTheUnitsDiscoveryId()
		{
			using (var agent = new SnmpAgentStandIn("private"))
			using (var device = new SNMPObjectBTF1x(Dispatcher.CurrentDispatcher, ""))
			{
				lock (agent.Values)
				{
					agent.Values[Oids.mib2.ifPhysAddress_oid + 1] = new OctetString(new byte[0]); // loopback
					agent.Values[Oids.mib2.ifPhysAddress_oid + 2] = new OctetString(new byte[] { 0x00, 0x1a, 0x2b, 0x3c, 0x4d, 0x5e });
					agent.Values[Oids.mib2.ifPhysAddress_oid + 3] = new OctetString(new byte[] { 2, 0, 0, 0, 0, 1 });
				}
				// Index 1's empty address is passed over, and index 3 is ignored once index 2 has
				// given one, so the id is index 2's MAC in dash-separated upper-case hex.
				var changes = new List<string>();
				device.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
				Poll(agent, device);

				Assert.Equal(("00-1A-2B-3C-4D-5E", "00-1A-2B-3C-4D-5E"), (device.PreCheckEmnemaDevice_Id, device.EmnemaDevice_Id));
				// the container vetoes an id another one holds on the first of the two
				Assert.Equal(new[] { "PreCheckEmnemaDevice_Id", "EmnemaDevice_Id" }, changes.Where(n => n.Contains("EmnemaDevice_Id")));
			}
		}

		[Fact]
		public void ARouteQueuedThroughTheWriteQueueIsSetOnTheAgentAndReadBack()
		{
			using (var agent = new SnmpAgentStandIn("private"))
			using (var device = new SNMPObjectBTF1x(Dispatcher.CurrentDispatcher, "SNMPForceConnect=True\nSNMPHost=127.0.0.1\nSNMPPort=" + agent.Port + "\n"))
			{
				Oid route = Oids.matrix.outputTable.InputPort_oid + 1;
				// The route starts at 0; the output's Source stays NoSourceInstance until the SET
				// has run.
				lock (agent.Values)
					agent.Values[route] = new Integer32(0);
				var queued = new List<WriteQueueObject>();
				var removed = new List<WriteQueueObject>();
				device.WriteQueueAdd += (s, e) => queued.Add(e.obj);
				device.WriteQueueRemove += (s, e) => removed.Add(e.obj);
				// Input index 2 is named and output 1 is routed to 0, as values from the device,
				// which creates one port of each.
				device.SNMPValuesFromDevice(Oids.matrix.inputTable.Name_oid + 2, new OctetString("SDI 2"));
				device.SNMPValuesFromDevice(route, new Integer32(0));
				InputPort input = device.InputPorts.Single();
				OutputPort output = device.OutputPorts.Single();

				// Only queues a SET; the output keeps its current Source until the queued object
				// runs.
				output.RequestNewSource(input);
				Assert.Same(InputPort.NoSourceInstance, output.Source);
				WriteQueueObject set = queued.Single();
				set.RunSync(true); // as QueueViewer runs the manager's queue

				Assert.Null(set.Error);
				lock (agent.Values)
					Assert.Equal("2", agent.Values[route].ToString());
				Assert.Same(input, output.Source);
				// A set that succeeds is removed from the queue exactly once.
				Assert.Equal(new[] { set }, removed);

				// a cell the agent does not hold: the set fails with the agent's error and stays queued
				output.Customname = "Monitor";
				// Setting Customname queued another SET, the last one added.
				WriteQueueObject label = queued.Last();
				label.RunSync(true);
				// The agent's error status is carried in Error, and Single(removed) shows the
				// failed set was not removed.
				Assert.Contains("error status 11", label.Error);
				Assert.Single(removed);

				// changed back before the unit reports the new label: the old one is sent again
				output.Customname = "";
				// A new queue object is created, not the failed label SET.
				Assert.NotSame(label, queued.Last());
			}
		}

		[Fact]
		public void TheAgentsTrapTargetsAreListedAndAddAndRemoveAreSetOnTheAgent()
		{
			using (var agent = new SnmpAgentStandIn("private"))
			using (var device = new SNMPObjectBTF1x(Dispatcher.CurrentDispatcher, "SNMPForceConnect=True\nSNMPHost=127.0.0.1\nSNMPPort=" + agent.Port + "\n"))
			{
				// Row 1 of the trap target table, with status 1 and only the config mask on.
				lock (agent.Values)
				{
					agent.Values[Oids.trapsTargetTable.Host_oid + 1] = new OctetString("trapsink");
					agent.Values[Oids.trapsTargetTable.Port_oid + 1] = new Integer32(162);
					agent.Values[Oids.trapsTargetTable.MaskConfig_oid + 1] = new Integer32(1);
					agent.Values[Oids.trapsTargetTable.MaskStatus_oid + 1] = new Integer32(0);
					agent.Values[Oids.trapsTargetTable.Status_oid + 1] = new Integer32(1);
				}
				var queued = new List<WriteQueueObject>();
				var log = new List<string>();
				device.WriteQueueAdd += (s, e) => queued.Add(e.obj);
				device.TrapsTargetOnLog += (s, e) => log.Add(e.String);
				Poll(agent, device);
				var entry = device.TrapsTargetEntries.Single();
				// Index is a uint, and the masks are read as booleans from 1 and 0.
				Assert.Equal((1u, "trapsink", 162, true, false), (entry.Index, entry.TargetHost, entry.TargetPort, entry.MaskConfig, entry.MaskStatus));

				// an edit is a queued SET: the entry changes when the agent reports it back
				entry.TargetPort = 1162;
				Assert.Equal(162, entry.TargetPort);
				queued.Last().RunSync(true);
				// RunSync sets the port on the agent, and the entry takes the value the device
				// reads back.
				Assert.Equal(1162, entry.TargetPort);

				// Row 2 is created through a queued SET; the agent then holds status 4 for it, and
				// the device lists rows 1 and 2.
				device.RequestAddTrapsTargetEntry(2);
				queued.Last().RunSync(true);
				lock (agent.Values)
					Assert.Equal("4", agent.Values[Oids.trapsTargetTable.Status_oid + 2].ToString());
				Assert.Equal(new uint[] { 1, 2 }, device.TrapsTargetEntries.Select(e => e.Index));

				// Removing row 1 leaves only row 2; each finished row operation writes one line to
				// TrapsTargetOnLog.
				device.RequestRemoveTrapsTargetEntry(1);
				queued.Last().RunSync(true);
				Assert.Equal(2u, device.TrapsTargetEntries.Single().Index);
				Assert.Equal(new[] { "Create trap target 2: done", "Remove trap target 1: done" }, log);
			}
		}

		[Fact]
		public void AModuleGetsItsTypeFromTheAgentsTypeTableAndItsEditsAreSet()
		{
			using (var agent = new SnmpAgentStandIn("private"))
			using (var device = new SNMPObjectBTF1x(Dispatcher.CurrentDispatcher, "SNMPForceConnect=True\nSNMPHost=127.0.0.1\nSNMPPort=" + agent.Port + "\n"))
			{
				// Input 1's external equalizer parameter string, held as "6" on the agent.
				Oid parameters = Oids.matrix.inputTable.ExtEqualizerParameters_oid + 1;
				lock (agent.Values)
				{
					agent.Values[Oids.matrix.inputTable.Name_oid + 1] = new OctetString("SDI 1");
					agent.Values[parameters] = new OctetString("6");
					// Type 7 selects row 7 of the hardware type table. Its parameter 0 splits at
					// the first ';' into the name "Gain" and the syntax after it.
					agent.Values[Oids.matrix.inputTable.ExtEqualizerType_oid + 1] = new Integer32(7);
					agent.Values[Oids.matrix.inputTable.IntEqualizerType_oid + 1] = new Integer32(1);
					agent.Values[Oids.hardwareTypeTable.Name_oid + 7] = new OctetString("Equalizer");
					agent.Values[Oids.hardwareTypeTable.Parameter_oid + 7 + 0] = new OctetString("Gain;wI;min=0;max=20");
				}
				var queued = new List<WriteQueueObject>();
				device.WriteQueueAdd += (s, e) => queued.Add(e.obj);
				Poll(agent, device);

				InputPort input = device.InputPorts.Single();
				var spec = input.ExtEqualizer.HardwareType.ParameterSpecifications[0];
				Assert.Equal(("Equalizer", "Gain", "wI;min=0;max=20", "6"), (input.ExtEqualizer.HardwareType.Name, spec.Name, spec.Syntax, input.ExtEqualizer.Value));
				// Only the external equalizer is reported as present, although an internal
				// equalizer type is set too.
				Assert.Equal((true, false), (device.HaveInputExtEq, device.HaveInputIntEq));

				// an edit as HardwareTypeInstanceView makes it
				input.ExtEqualizer.Parameters[0] = "12";
				// One edit of Parameters[0] queues exactly one SET, which writes the new string to
				// the cell the value was read from.
				queued.Single().RunSync(true);
				lock (agent.Values)
					Assert.Equal("12", agent.Values[parameters].ToString());
			}
		}
	}
}
