/*
 * Runs the BarnColor-4xEthPoE and BarnMini-11 links against a TelnetDeviceStandIn on a loopback
 * port. EthPoE sets up the identity section, Device builds the device object for that port, and
 * Connect runs the probe and then gives the link to the device, so each test sets the listener's
 * values before connecting. The tests check what the probe detects, what the device derives from
 * the dump, how queued writes end on ACK or NAK, and how keys are named.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using CaldaDor;
using FenroRa.Stubs;
using Xunit;
using static CaldaDor.Matrix;

namespace FenroRa.Tests
{
	public class BarnColorTests
	{
		static TelnetDeviceStandIn EthPoE()
		{
			var dev = new TelnetDeviceStandIn("BarnColor-4xEthPoE");
			dev.Set("BarnColor-4xEthPoE", "model", "BarnColor-4xEthPoE");
			dev.Set("BarnColor-4xEthPoE", "pcb_serialnumber", "SN7");
			dev.Set("BarnColor-4xEthPoE", "pcb_version", 4);
			dev.Set("BarnColor-4xEthPoE", "firmwareversion", "1.2");
			return dev;
		}

		/// <summary>
		/// What the device's probe does (its detection thread does not run under Mono), and on
		/// success what PostInstallProbe hands on: the link becomes the device's.
		/// </summary>
		static BarnColor_4xEthPoE.BarnColor_4xEthPoe_ConnectionTCP Connect(TelnetDeviceStandIn dev, BarnColor_4xEthPoE device)
		{
			// The link's done callback sets the event; the 5 second wait fails the test rather
			// than hanging, and Successfull then tells a finished probe from a failed one.
			var done = new ManualResetEvent(false);
			var c = new BarnColor_4xEthPoE.BarnColor_4xEthPoe_ConnectionTCP(IPAddress.Loopback, (ushort)dev.Port, x => done.Set(), s => { });
			c.Start();
			Assert.True(done.WaitOne(5000));
			Assert.True(c.Successfull);
			// WriteClient is assigned before Install replays the dump into ClientOnChange, so the
			// device already holds the link when those values arrive.
			device.WriteClient = c;
			c.Install(x => { }, device.ClientOnChange);
			return c;
		}

		static BarnColor_4xEthPoE Device(TelnetDeviceStandIn dev)
		{
			return new BarnColor_4xEthPoE(Dispatcher.CurrentDispatcher, IPAddress.Loopback, (ushort)dev.Port, null, 2167, "", "", "");
		}

		[Fact]
		public void EthPoEProbeReadsTheIdentityAndHandsEveryValueToTheDevice()
		{
			using (var dev = EthPoE())
			using (var device = Device(dev))
			{
				// These are set before Connect so they appear in the [id] dump the probe reads;
				// the integer goes out bare and the label quoted with its quotes escaped.
				dev.Set("BarnColor-4xEthPoE", "PhyFetch", "1:4_1=36");
				dev.Set("port.1", "name", "SFP 1");
				dev.Set("port.1", "input.label", "Camera \"1\"");
				dev.Set("port.1", "SFP.productiondate", 20230915);
				dev.Set("port.1", "SFP.lengths", "10;0;0;300;0;400");
				dev.Set("port.1", "SFP.bitrate", "3000;;4500");
				var c = Connect(dev, device);
				// The model comes back upper-cased, and this link reports its PCB version as true
				// rather than a number.
				Assert.Equal(("BARNCOLOR-4XETHPOE", "SN7", true, "1.2"), (c.ModelDetected, c.PCBSerialNumberDetected, c.PCBVersionDetected, c.firmwareversionDetected));

				Assert.Equal(("BarnColor-4xEthPoE", "SN7", "v3.0", "1.2"), (device.firmwareModel, device.firmwareSerialNumber, device.BarnColor4x3EthPoE_pcb_version, ((IFirmwareVersion)device).FirmwareVersion));
				Assert.Equal("XX00XXXX", device.QSGMIIStatusRegister);
				InputPort input = ((IInputPorts)device).InputPorts.Single();
				Assert.Equal(("SFP 1", "Camera \"1\""), (input.Name, input.Customname));
				SFPModules.SFPModule sfp = ((ISFP)device).SFPs.SortedModules.Single();
				Assert.Equal(new DateTime(2023, 9, 15), sfp.ProductionDate);
				// Lengths are expected by position in 10;0;0;300;0;400: the first field is
				// single-mode, the fourth OM3 and the sixth OM4. Each bit rate field in 3000;;4500
				// is multiplied by 1000, and the empty one reads as 0.
				Assert.Equal((10, 300, 0, 400), (sfp.LengthSingleModeFiber, sfp.LengthMultiModeOM3Fiber, sfp.LengthCopper, sfp.LengthMultiModeOM4Fiber));
				Assert.Equal((3000000UL, 0UL, 4500000UL), (sfp.NominalBitRate, sfp.MinimumBitRate, sfp.MaximumBitRate));
			}
		}

		[Fact]
		public void AQueuedRequestIsWrittenAndAcknowledgedAndOneTheDeviceRefusesFails()
		{
			using (var dev = EthPoE())
			using (var device = Device(dev))
			{
				dev.Set("BarnColor-4xEthPoE", "88E145xLED", 0);
				var queued = new List<WriteQueueObject>();
				device.WriteQueueAdd += (s, e) => queued.Add(e.obj);
				Connect(dev, device);

				device._88E154xLEDTest_Request(5); // as the debug view's LED test does
				// RunSync(false) executes on this thread; the listener ACKed the value line and
				// stores the 5 as it was sent, bare.
				queued.Single().RunSync(false);
				Assert.Null(queued.Single().Error);
				Assert.Equal("5", dev.Get("BarnColor-4xEthPoE", "88E145xLED"));

				// the device holds no "set_serial_number_wrong": it ACKs the section line, NAKs the value
				device.SerialNumber_Request("wrong", "SN8", 4);
				queued.Last().RunSync(false);
				// The NAK comes back as Error rather than as an exception from RunSync.
				Assert.Equal("Command failed", queued.Last().Error);
			}
		}

		[Fact]
		public void AQueuedPortWriteIsNamedAfterItsPortAndKey()
		{
			using (var device = new BarnColor_4xEthPoE(Dispatcher.CurrentDispatcher, IPAddress.Loopback, 2167, null, 2167, "", "", ""))
			{
				// A section and key become a readable name; port.N.SFP.diag.M with key value names
				// SFP parameter M, and an unknown section gives Unknown Section/Name.
				Assert.Equal("Port 2 output, label", device.LookupVariableName("port.2", "output.label", "Monitor"));
				Assert.Equal("Port 2, SFP parameter 7", device.LookupVariableName("port.2.SFP.diag.7", "value", "1"));
				Assert.Equal("Unknown Section/Name", device.LookupVariableName("diag.3", "sendToLed", 1));
			}
		}

		[Fact]
		public void ACardProbeReadsItsIdentityAndInstallReplaysAllButTheAnswer()
		{
			using (var dev = new TelnetDeviceStandIn("BarnMini-11"))
			{
				dev.Set("BarnMini-11", "model", "BarnMini-11");
				dev.Set("BarnMini-11", "pcb_serialnumber", "M11-3");
				dev.Set("BarnMini-11", "pcb_version", 3);
				dev.Set("BarnMini-11", "firmwareversion", "0.9");
				dev.Set("BarnMini-11", "12341.1.6", 5);
				var done = new ManualResetEvent(false);
				// as BarnMini11's probe opens it, with its device section
				var c = new DeviceSectionConnectionTCP("BarnMini-11", IPAddress.Loopback, (ushort)dev.Port, x => done.Set(), s => { });
				c.Start();
				Assert.True(done.WaitOne(5000));
				Assert.True(c.Successfull);
				Assert.Equal(("BARNMINI-11", "M11-3", 3, "0.9"), (c.ModelDetected, c.PCBSerialNumberDetected, c.PCBVersionDetected.Value, c.firmwareversionDetected));
				var replayed = new List<string>();
				// Install hands each dumped line to the change callback: a Section command for the
				// header, then ValueString for quoted and ValueInt for bare values, in the
				// listener's order; the closing ACK is not passed on.
				c.Install(x => { }, (x, Command) => replayed.Add(Command.Type + " " + Command.Name));
				Assert.Equal(new[] { "Section BarnMini-11", "ValueString model", "ValueString pcb_serialnumber", "ValueInt pcb_version", "ValueString firmwareversion", "ValueInt 12341.1.6" }, replayed);
			}
		}
	}
}
