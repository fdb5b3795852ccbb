using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Threading;
using Xunit;
using Command = FenroRa.TelnetObject.TelnetClient.Command;
using CommandType = FenroRa.TelnetObject.TelnetClient.Command.CommandType;

namespace FenroRa.Tests
{
	/// <summary>
	/// BarnMini05 as the program drives it: device lines come in through ClientOnChange and the
	/// views read the properties. Under Mono a setter's queued write cannot be followed (it needs
	/// the dispatcher pumped from another thread), and BarnMini22 cannot load (its register tables
	/// are of a type nested in a WPF control).
	/// </summary>
	public class BarnMiniTests
	{
		static BarnMini05 Device() => new BarnMini05(Dispatcher.CurrentDispatcher, false, null, 23, null, 23, "");

		static void Feed(BarnMini05 d, string Section, params object[] NameValues)
		{
			d.ClientOnChange(null, new Command(CommandType.Section, Section, 0, null));
			for (int i = 0; i < NameValues.Length; i += 2)
			{
				string Name = (string)NameValues[i];
				object v = NameValues[i + 1];
				d.ClientOnChange(null, v == null ? new Command(CommandType.Null, Name, 0, null)
					: v is int ? new Command(CommandType.ValueInt, Name, (int)v, null)
					: new Command(CommandType.ValueString, Name, 0, System.Text.Encoding.UTF8.GetBytes((string)v)));
			}
		}

		[Fact]
		public void DeviceLinesReachWhatTheViewsRead()
		{
			var d = Device();
			var raised = new List<string>();
			d.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
			Feed(d, "BarnMini-05", "model", "BarnMini-05", "pcb_serialnumber", "SN05", "firmwareversion", "1.2.3");
			Feed(d, "uart", "baudrate", 9600, "parity", 1, "server.client.0", "[fe80::1]:4000");
			Feed(d, "gpio", "gpi.2", 1);
			Feed(d, "umdserver", "gpo.display.1", -1, "gpo.tally.1", 3);
			Feed(d, "umdv50client.0", "host", "10.0.0.5", "screen", 3);
			Feed(d, "tslclient.1", "output.7", 9, "input.0", 8);
			Feed(d, "umdclient.4", "host", "10.0.0.6", "tally.0", 4);
			Feed(d, "umdclient.4", "host", null);
			Feed(d, "stats", "rx", 5, "tx", 1, "rx", 6);

			Assert.Equal(new[] { "BARNMINI-05", "SN05", "1.2.3" }, new[] { d.firmwareModel, d.firmwareSerialNumber, d.FirmwareVersion });
			Assert.Equal(9600, d.UARTBaudRate);
			Assert.Equal(BarnMini05.eParity.Odd, d.UARTParity);
			Assert.Equal(new IPEndPoint(IPAddress.Parse("fe80::1"), 4000), d.UARTServerClients[0]);
			Assert.Equal(BarnMini05.eGPIO_State.closed, d.GPI_State[2]);
			Assert.Equal(-1, d.GPO_UMD_Server_Display[1]);
			Assert.Equal(3, d.GPO_UMD_Server_Tally[1]);
			Assert.Equal(IPAddress.Parse("10.0.0.5"), d.UMDv50Clients[0].Host);
			Assert.Equal(3, d.UMDv50Clients[0].Screen);
			Assert.Equal(BarnMini05.TallyClient.eTallyOutput.SET, d.TSLClients[1].TallyOutput[7]);
			Assert.Equal(BarnMini05.TallyClient.eTallyInput.CLEAR, d.TSLClients[1].TallyInput[0]);
			Assert.Empty(d.UMDClients);           // its host was cleared
			Assert.Equal(new[] { "rx: 6", "tx: 1" }, d.DebugMessages);
			Assert.Contains("UARTServerClients", raised);
			Assert.Contains("UMDv50Clients", raised);    // MainWindow shows the v5.0 tab on it
			// A colour string other than up to 16 colours 0..3 is refused before anything is
			// sent; the view marks it red.
			Assert.Throws<ArgumentException>(() => d.UMDv50Clients[0].LH = "1,4");
		}

		[Fact]
		public void SavedConnectionParametersAndSerialReadBack()
		{
			string saved = new BarnMini05(Dispatcher.CurrentDispatcher, true, IPAddress.Loopback, 2000, IPAddress.Parse("fe80::2"), 23, "SN05").Serialize();
			BarnMiniTelnetObject.DeserializeTelnet(saved, out bool force, out IPAddress host, out ushort port, out IPAddress last, out ushort lastPort, out string serial);
			Assert.Equal(new object[] { true, IPAddress.Loopback, (ushort)2000, IPAddress.Parse("fe80::2"), (ushort)23, "SN05" }, new object[] { force, host, port, last, lastPort, serial });
		}
	}
}
