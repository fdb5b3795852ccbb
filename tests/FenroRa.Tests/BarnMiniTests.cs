using System.Collections.Generic;
using System.Net;
using System.Threading;
using FenroRa.Stubs;
using Xunit;

namespace FenroRa.Tests
{
	/// <summary>
	/// BarnMini05 and BarnMini22 themselves do not load under Mono (FirmwareUpload.IFirmwareUpload,
	/// which they implement, is nested in a WPF control); their link does.
	/// </summary>
	public class BarnMiniTests
	{
		static TelnetDeviceStandIn Unit(bool WithFirmwareVersion)
		{
			var dev = new TelnetDeviceStandIn("BarnMini-05");
			dev.Set("BarnMini-05", "model", "BarnMini-05");
			dev.Set("BarnMini-05", "pcb_serialnumber", "SN05");
			dev.Set("BarnMini-05", "pcb_version", 2);
			if (WithFirmwareVersion)
				dev.Set("BarnMini-05", "firmwareversion", "1.2.3");
			dev.Set("umdv50client.0", "host", "10.0.0.5");
			return dev;
		}

		/// <summary>
		/// As the probe of a discovered unit opens the link, with the device's section.
		/// </summary>
		static DeviceSectionConnectionTCP Probe(TelnetDeviceStandIn dev, ManualResetEvent done)
		{
			var c = new DeviceSectionConnectionTCP("BarnMini-05", IPAddress.Loopback, (ushort)dev.Port, x => done.Set(), x => { });
			c.Start();
			return c;
		}

		[Fact]
		public void TheProbeReadsTheIdentityAndInstallReplaysTheDumpButNotTheAnswer()
		{
			using (var dev = Unit(true))
			{
				var done = new ManualResetEvent(false);
				var c = Probe(dev, done);
				Assert.True(done.WaitOne(5000));
				Assert.True(c.Successfull);
				Assert.Equal(("BARNMINI-05", "SN05", 2, "1.2.3"), (c.ModelDetected, c.PCBSerialNumberDetected, c.PCBVersionDetected.Value, c.firmwareversionDetected));
				var replayed = new List<string>();
				c.Install(x => { }, (x, Command) => replayed.Add(Command.Type + " " + Command.Name));
				Assert.Equal(new[] { "Section BarnMini-05", "ValueString model", "ValueString pcb_serialnumber", "ValueInt pcb_version", "ValueString firmwareversion", "Section umdv50client.0", "ValueString host" }, replayed);
				c.Close();
			}
		}

		[Fact]
		public void AUnitThatDoesNotNameItsFirmwareIsNotTakenAndItsLinkEndsUnsuccessful()
		{
			using (var dev = Unit(false))
			{
				var done = new ManualResetEvent(false);
				var c = Probe(dev, done);
				Assert.False(done.WaitOne(1000));
				c.Close();                            // what the probe's connect timeout does
				Assert.True(done.WaitOne(5000));
				Assert.False(c.Successfull);
			}
		}
	}
}
