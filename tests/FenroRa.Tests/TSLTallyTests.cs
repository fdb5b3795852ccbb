/*
 * Runs the TSL tally client and server against each other on loopback over TCP and UDP. It also
 * checks the byte layout of one message, settings round trips through Serialize, and connection
 * failures. Both classes are built on this thread's dispatcher, so every wait goes through Until,
 * which keeps pumping that dispatcher between checks. Ports come from FreePort, which lets the OS
 * pick a free one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using TallyEditor;
using Xunit;

namespace FenroRa.Tests
{
	public class TSLTallyTests
	{
		/// <summary>
		/// Runs this thread's dispatcher, which the two classes post their network results to,
		/// until Done holds or 10 s have passed.
		/// </summary>
		static bool Until(Func<bool> Done)
		{
			// Each pass pushes a nested frame that ends when a Background-priority item runs, so
			// work queued at higher priorities is processed first. The loop then sleeps 10 ms and
			// checks again; the result is Done's value after the loop, which is false on timeout.
			for (DateTime End = DateTime.Now.AddSeconds(10); !Done() && DateTime.Now < End; Thread.Sleep(10))
			{
				DispatcherFrame f = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => f.Continue = false));
				try
				{
					Dispatcher.PushFrame(f);
				}
				// DetectionThread_DoLog needs BeginInvoke(Delegate, object[]), which Mono's Dispatcher lacks
				catch (TargetInvocationException e) when (e.InnerException is NotImplementedException)
				{
				}
			}
			return Done();
		}

		static ushort FreePort()
		{
			// Port 0 lets the OS choose a free port, which is read from the endpoint and released
			// so the test can bind it.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort Port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return Port;
		}

		/// <summary>
		/// Returns null for a key not in the dictionary, so a check can run before the key exists.
		/// </summary>
		static EGPIO_State? Get(Helpers.ObservableDictionary<uint, EGPIO_State> d, uint k) => d.TryGetValue(k, out EGPIO_State s) ? s : (EGPIO_State?)null;

		[Theory]
		[InlineData("TCP")]
		[InlineData("UDP")]
		public void ClientAndServerExchangeTalliesAndLabels(string Protocol)
		{
			ushort Port = FreePort();
			using (var server = new TSLTallyServer(Dispatcher.CurrentDispatcher, "BindToPort=" + Port + "\nBindToProtocol=" + Protocol + "\n"))
			using (var client = new TSLTallyClient(Dispatcher.CurrentDispatcher))
			{
				// Set before the client connects, so it can only reach the client through the send
				// made on connecting.
				server.Tallies_OutBound_Request_State(1, EGPIO_State.Set);
				client.ConnectToProtocol_Request(Protocol);
				client.ConnectToPort_Request(Port);
				client.ConnectToHost_Request("127.0.0.1");
				// on connecting each end sends all its outbound tallies: the server's 8 arrive at the client
				Assert.True(Until(() => client.Tallies_InBound_State.Count == 8 && server.IPv4Connections.Count == 1));
				Assert.Equal(EGPIO_State.Set, client.Tallies_InBound_State[1]);
				// CurrentProtocol names the transport in use, prefixed with "TSL ".
				Assert.Equal("TSL " + Protocol, client.CurrentProtocol);

				client.Tallies_OutBound_Request_State(3, EGPIO_State.Set);
				Assert.True(Until(() => server.Tallies_InBound_State[3] == EGPIO_State.Set));
				client.Tallies_OutBound_Request_State(3, EGPIO_State.Cleared);
				client.Tallies_OutBound_Request_State(20, EGPIO_State.Set);   // the server has 8 inbound tallies
				Assert.True(Until(() => server.Tallies_InBound_State[3] == EGPIO_State.Cleared));
				// Tally 20 adds no entry, and the server still has 8.
				Assert.Equal(8, server.Tallies_InBound_State.Count);

				server.Tallies_OutBound_Request_State(1, EGPIO_State.Cleared);
				// Raising the server's GPO count to 16 gives the client 16 inbound tallies, the
				// cleared tally 1 among them.
				server.GPOCount_Request(TSLTallyServer.EGPIOCount.Sixteen);
				Assert.True(Until(() => client.Tallies_InBound_State.Count == 16 && Get(client.Tallies_InBound_State, 1) == EGPIO_State.Cleared));

				// the view keeps its text box until the request reports "Deleted", which must come after it holds it
				bool Deleted = false;
				client.Tallies_OutBound_Request_Label(3, "Cam 4", (s, e) => Deleted |= e.PropertyName == "Deleted");
				// The callback has not fired straight after the request, so it comes later, from
				// the dispatcher.
				Assert.False(Deleted);
				Assert.True(Until(() => Deleted && server.Tallies_InBound_Label.TryGetValue(3, out string l) && l == "Cam 4"));
				Assert.Equal("Cam 4", client.Tallies_OutBound_Label[3]);
			}
		}

		[Fact]
		public void AMessageIsLaidOutAsTSLUMDv31()
		{
			// header 0x80 + address, control byte (tally 1 in bit 0, brightness 3), 16 characters space padded
			Assert.Equal(new byte[] { 0x83, 0x31, (byte)'C', (byte)'a', (byte)'m', (byte)' ', (byte)'4', 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32 },
				TSLTallyEndPoint.Message(3, EGPIO_State.Set, "Cam 4"));
		}

		[Fact]
		public void SettingsTalliesAndLabelsSurviveSerializeAndDeserialize()
		{
			ushort Port = FreePort();
			string Serialized;
			using (var client = new TSLTallyClient(Dispatcher.CurrentDispatcher))
			{
				client.ConnectToHost_Request("localhost");
				client.ConnectToPort_Request(Port);
				client.ConnectToProtocol_Request("UDP");
				client.Tallies_OutBound_Request_State(5, EGPIO_State.Set);
				// The '=' and the backslash in the label must come back unchanged from the
				// key=value text.
				client.Tallies_OutBound_Request_Label(5, "a=b\\c", (s, e) => { });
				Assert.True(Until(() => client.Tallies_OutBound_Label.ContainsKey(5)));
				Serialized = client.Serialize();
			}
			using (var client = new TSLTallyClient(Dispatcher.CurrentDispatcher, Serialized))
			{
				Assert.Equal(("localhost", Port, "UDP"), (client.ConnectToHost, client.ConnectToPort, client.ConnectToProtocol));
				Assert.Equal(EGPIO_State.Set, client.Tallies_OutBound_State[5]);
				Assert.Equal("a=b\\c", client.Tallies_OutBound_Label[5]);
				// Serializing the restored client gives the same text again.
				Assert.Equal(Serialized, client.Serialize());
			}

			using (var server = new TSLTallyServer(Dispatcher.CurrentDispatcher, "BindToPort=" + Port + "\n"))
			{
				server.BindToProtocol_Request("UDP");
				// The counts Two and SixtyFour come back as 2 inbound and 64 outbound tally states
				// after deserializing.
				server.GPICount_Request(TSLTallyServer.EGPIOCount.Two);
				server.GPOCount_Request(TSLTallyServer.EGPIOCount.SixtyFour);
				server.Tallies_InBound_Request_Label(1, "Mixer PGM", (s, e) => { });
				Assert.True(Until(() => server.Tallies_InBound_Label.ContainsKey(1)));
				Serialized = server.Serialize();
			}
			using (var server = new TSLTallyServer(Dispatcher.CurrentDispatcher, Serialized))
			{
				Assert.Equal((Port, "UDP", TSLTallyServer.EGPIOCount.Two, TSLTallyServer.EGPIOCount.SixtyFour), (server.BindToPort, server.BindToProtocol, server.GPICount, server.GPOCount));
				Assert.Equal((2, 64), (server.Tallies_InBound_State.Count, server.Tallies_OutBound_State.Count));
				Assert.Equal("Mixer PGM", server.Tallies_InBound_Label[1]);
			}
		}

		[Fact]
		public void ABadHostIsRefusedAndARefusedPortShowsInTheStatus()
		{
			ushort Port = FreePort();
			using (var client = new TSLTallyClient(Dispatcher.CurrentDispatcher))
			{
				client.ConnectToPort_Request(Port);
				// A host that does not parse throws and leaves ConnectToHost empty.
				Assert.Throws<ArgumentException>(() => client.ConnectToHost_Request("not a host"));
				Assert.Equal("", client.ConnectToHost);
				client.ConnectToHost_Request("127.0.0.1");
				// Nothing listens on the released port, so the attempt fails; the status names the
				// host, the port and the default TCP before the error text.
				Assert.True(Until(() => client.TSLTallyStatus.StartsWith("Not connected to 127.0.0.1:" + Port + " (TCP): ")));
				// No protocol is current while the client is not connected.
				Assert.Null(client.CurrentProtocol);
			}
		}
	}
}
