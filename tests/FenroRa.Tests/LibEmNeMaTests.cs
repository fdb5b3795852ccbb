/*
 * Tests the libemnema discovery library in two ways: against an EmNeMaDeviceStandIn over loopback,
 * and by feeding hand-built packets to its parser. The loopback tests share one LoopbackFixture
 * through an xUnit collection, so they all see the same enabled library and the same discovered
 * device. Each of them starts with Found, which polls until that device is listed. The parser
 * tests build frames with Packet and hand them to ParsePacket through Feed. xUnit builds a new
 * test class instance per test, so each parser test gets its own library, and that library is
 * never enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FenroRa.Stubs;
using libemnema;
using Xunit;

namespace FenroRa.Tests
{
	/// <summary>
	/// Reports that no marshalling is needed and runs any delegate at once on the caller's thread,
	/// so handlers reached through it run synchronously without a UI loop.
	/// </summary>
	class InlineInvoker : IInvoker
	{
		public object Invoke(Delegate d) => d.DynamicInvoke();
		public bool InvokeRequired => false;
	}

	/// <summary>
	/// One enabled library and one stand-in for all loopback tests: the library binds its port
	/// with SO_REUSEADDR, so two enabled at once would split the replies.
	/// </summary>
	public sealed class LoopbackFixture : IDisposable
	{
		public readonly EmNeMaDeviceStandIn Device;
		public readonly LibEmNeMa Lib;

		public LoopbackFixture()
		{
			var config = new byte[EmNeMaDeviceConfigV1.Length];
			// Puts the hostname into the last 64 bytes of an otherwise zero V1 config; the
			// round-trip test reads it back as Hostname "rack-1".
			Encoding.ASCII.GetBytes("rack-1").CopyTo(config, EmNeMaDeviceConfigV1.Length - 64);
			// Codes and Version are the same bytes the parser tests put in their identify payload;
			// StandInIsDiscovered expects major 1 and minor 2 from this Version.
			Device = new EmNeMaDeviceStandIn
			{
				Mac = new byte[] { 0x02, 0x00, 0x5E, 0x10, 0x20, 0x30 }, Codes = new byte[] { 1, 2, 5, 0 },
				Version = new byte[] { 1, 2, 3 }, Label = "BarnMini-05",
				Interfaces = { ("eth0", IPAddress.Parse("10.0.0.5"), 16), ("eth0", IPAddress.Parse("fd00::5"), 64) },
				Routes = { ("eth0", IPAddress.Parse("10.0.0.0"), 16, null, 0), ("eth0", IPAddress.Any, 0, IPAddress.Parse("10.0.0.1"), 0) },
				ResolvConf = "nameserver 10.0.0.1\nsearch studio.lan\n", ConfigFormat = 1, Config = config,
			};
			// A static field, so it is set before the library is constructed and holds for every
			// instance in the run.
			LibEmNeMa.timersec = 1;
			// as MainWindow joins it, with 127.0.0.1 as static probe address
			Lib = new LibEmNeMa();
			Lib.EventInvoker = new InlineInvoker();
			Lib.AddStaticProbeIP(IPAddress.Loopback);
			Lib.Enabled = true;
		}

		/// <summary>
		/// Blocks until the shared library lists exactly one device and returns it; a second entry
		/// in the list would make the wait fail.
		/// </summary>
		public EmNeMaDevice Found()
		{
			LibEmNeMaTests.Wait(() => Lib.DeviceList.Count == 1);
			return Lib.DeviceList[0];
		}

		public void Dispose()
		{
			Lib.Dispose();
			Device.Dispose();
		}
	}

	/// <summary>
	/// xUnit creates the fixture once for all classes in this collection, passes it to their
	/// constructors and runs their tests one at a time, so only one library is ever enabled.
	/// </summary>
	[CollectionDefinition("EmNeMa loopback")]
	public class LoopbackCollection : ICollectionFixture<LoopbackFixture> { }

	[Collection("EmNeMa loopback")]
	public class LibEmNeMaTests
	{
		readonly LoopbackFixture f;
		public LibEmNeMaTests(LoopbackFixture f) { this.f = f; }

		/// <summary>
		/// Polls every 50 ms, at most 200 times (about 10 s), and stops early once done holds. It
		/// then asserts done once more, so a timeout fails the test instead of returning quietly.
		/// </summary>
		public static void Wait(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
				Thread.Sleep(50);
			Assert.True(done());
		}

		[Fact]
		public void StandInIsDiscovered()
		{
			var d = f.Found();
			Assert.Equal("02-00-5E-10-20-30", d.ToString());
			Assert.Equal("BarnMini-05", d.Model);
			Assert.Equal(1, d.VersionMajor);
			Assert.Equal(2, d.VersionMinor);
			Assert.True(d.Online);
		}

		[Fact]
		public void StatusArrives()
		{
			var d = f.Found();
			Wait(() => d.IPConfig != null && d.Routes != null && d.ResolvConf != null);
			// The interface tuples come back as address/prefix and name, in the order the Device
			// gave them.
			Assert.Equal(new[] { "10.0.0.5/16 eth0", "fd00::5/64 eth0" }, d.IPConfig.Select(n => n.ToString()));
			Assert.Equal(new[] { " via 10.0.0.1 dev eth0", " dst 10.0.0.0/16 dev eth0" }, d.Routes.Select(r => r.ToString()));
			// ResolvConfToString turns the LF line ends the Device sends into CRLF.
			Assert.Equal("nameserver 10.0.0.1\r\nsearch studio.lan\r\n", EmNeMaDevice.ResolvConfToString(d.ResolvConf));
		}

		[Fact]
		public void LogIsReplayedToLateSubscribers()
		{
			var d = f.Found();
			var live = new List<string>();
			d.GetCompleteLogAndAddEvent((s, e) => live.Add(e.Serial + " " + e.Source + "/" + e.Channel + ": " + e.Message));
			// Logged after the first subscription, so it reaches live as a live event with serial
			// 1.
			f.Device.Log("kernel", "eth0", "link up");
			Wait(() => live.Count == 1);
			var replay = new List<string>();
			// A second subscriber gets the entry logged earlier replayed, so replay ends up equal
			// to live.
			d.GetCompleteLogAndAddEvent((s, e) => replay.Add(e.Serial + " " + e.Source + "/" + e.Channel + ": " + e.Message));
			Assert.Equal(new[] { "1 kernel/eth0: link up" }, live);
			Assert.Equal(live, replay);
		}

		/// <summary>
		/// Subscribes before requesting, so the reply can't slip past, and waits for it. It then
		/// unsubscribes, so this handler doesn't keep firing on the shared device during later
		/// downloads. A reply that is not V1 fails the type assertion.
		/// </summary>
		static EmNeMaDeviceConfigV1 Download(EmNeMaDevice d)
		{
			EmNeMaDeviceConfig config = null;
			EventHandler<EmNeMaDevice.EventConfigArgs> h = (s, e) => config = e.Config;
			d.DeviceConfig += h;
			Assert.NotEqual(0, d.RequestConfigurationDownload());
			Wait(() => config != null);
			d.DeviceConfig -= h;
			return Assert.IsType<EmNeMaDeviceConfigV1>(config);
		}

		[Fact]
		public void ConfigDownloadChangeUploadRoundTrips()
		{
			var d = f.Found();
			var config = Download(d);
			Assert.Equal("rack-1", config.Hostname);
			config.Hostname = "rack-2";
			// Only the second of the four NTP entries is set, so the download back shows the other
			// three empty.
			config.NTPServers[1] = "ntp.studio.lan";
			config.IPv4_Mode = EmNeMaDeviceConfig.IPv4_Modes.Static;
			config.IPv4_Addresses[0] = IPAddress.Parse("10.0.0.9");
			config.IPv4_Prefixes[0] = 16;
			EmNeMaDevice.UploadResultCode? code = null;
			d.DeviceUploadResult += (s, e) => code = e.Code;
			// As with the download request, a nonzero return is expected; the result arrives later
			// through DeviceUploadResult, which sets code.
			Assert.NotEqual(0, d.RequestConfigurationUpload(config));
			Wait(() => code != null);
			Assert.Equal(EmNeMaDevice.UploadResultCode.Ok, code);

			var back = Download(d);
			Assert.Equal("rack-2", back.Hostname);
			Assert.Equal(new[] { "", "ntp.studio.lan", "", "" }, back.NTPServers);
			Assert.Equal(EmNeMaDeviceConfig.IPv4_Modes.Static, back.IPv4_Mode);
			Assert.Equal("10.0.0.9/16", back.IPv4_Addresses[0] + "/" + back.IPv4_Prefixes[0]);
		}
	}

	/// <summary>
	/// Packets fed straight to the parser of a library that is not enabled, so no interface is
	/// known to it.
	/// </summary>
	public class LibEmNeMaParserTests
	{
		static readonly byte[] Mac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
		readonly LibEmNeMa lib = new LibEmNeMa { EventInvoker = new InlineInvoker() };

		/// <summary>
		/// The header is 13 bytes: six magic bytes, the type at index 6, then the MAC at 7 to 12,
		/// so the payload starts at index 13.
		/// </summary>
		static byte[] Packet(int type, IEnumerable<byte> payload) =>
			Encoding.ASCII.GetBytes("EmNeMa").Concat(new[] { (byte)type }).Concat(Mac).Concat(payload).ToArray();

		/// <summary>
		/// The payload holds four bytes equal to the Device's Codes, three equal to its Version,
		/// then a length byte and the ASCII label.
		/// </summary>
		static byte[] Identify(string label) =>
			Packet(3, new byte[] { 1, 2, 5, 0, 1, 2, 3, (byte)label.Length }.Concat(Encoding.ASCII.GetBytes(label)));

		// the parser writes a NUL after the label, so the receive buffer is larger than the packet
		void Feed(byte[] p, int length = -1) => lib.ParsePacket(p.Concat(new byte[8]).ToArray(), length < 0 ? p.Length : length, null);

		/// <summary>
		/// Registers the sender with one identify reply and returns it, for the tests that need a
		/// known device.
		/// </summary>
		EmNeMaDevice Known()
		{
			Feed(Identify("BTF1-41"));
			return lib.DeviceList.Single();
		}

		[Fact]
		public void IdentifyReplyAddsTheDeviceOnceKeyedByMac()
		{
			Feed(Identify("BTF1-41"));
			// A second reply from the same MAC updates the model in place instead of adding a
			// second device.
			Feed(Identify("BTF1-42"));
			var d = lib.DeviceList.Single();
			Assert.Equal("00-11-22-33-44-55", d.ToString());
			Assert.Equal("BTF1-42", d.Model);
			Assert.True(d.Online);
		}

		[Fact]
		public void PacketsBreakingTheFrameRulesAreDropped()
		{
			var good = Identify("BTF1-41");
			var wrongMagic = (byte[])good.Clone();
			wrongMagic[0] = (byte)'e';
			var request = (byte[])good.Clone();
			// Index 6 is the type byte; a packet of type 2 or of type 17 must be ignored.
			request[6] = 2;
			var unknownType = (byte[])good.Clone();
			unknownType[6] = 17;
			Feed(wrongMagic);
			Feed(request);
			Feed(unknownType);
			Feed(good, good.Length - 1);  // label cut short
			// Only the six magic bytes, without even a type byte.
			Feed(good, 6);
			Assert.Empty(lib.DeviceList);
			// Type 7 packet; payload byte 0 (packet index 13) is what this test treats as the
			// format, followed by 1, "eth0" and zeros.
			var ipconfig = Packet(7, new byte[] { 0, 1 }.Concat(Encoding.ASCII.GetBytes("eth0")).Concat(new byte[12 + 2 + 16]));
			ipconfig[15 + 16] = 2;
			Feed(ipconfig);  // not known yet
			var d = Known();
			Assert.Null(d.IPConfig);
			ipconfig[13] = 1;
			Feed(ipconfig);  // unknown format
			ipconfig[13] = 0;
			// Cut short by one byte, it is dropped even though the device is known and the format
			// is valid.
			Feed(ipconfig, ipconfig.Length - 1);
			Assert.Null(d.IPConfig);
			Feed(ipconfig.Concat(new byte[1]).ToArray());  // one trailing byte is allowed
			Assert.Equal("0.0.0.0/0 eth0", d.IPConfig.Single().ToString());
		}

		[Fact]
		public void ConfigRepliesNeedOurClientIdAndTheirFormatsLength()
		{
			var d = Known();
			var got = new List<EmNeMaDeviceConfig>();
			d.DeviceConfig += (s, e) => got.Add(e.Config);
			// A type 13 payload is a six-byte client id and a format byte, followed by a body
			// whose size must fit that format's length.
			byte[] Reply(byte[] id, byte format, int length) => Packet(13, id.Concat(new[] { format }).Concat(new byte[length]));
			Feed(Reply(new byte[6], 0, EmNeMaDeviceConfig.Length));
			// Our id but one byte short of the format 0 length, then an unrecognised format 2:
			// both are dropped.
			Feed(Reply(lib.ClientId, 0, EmNeMaDeviceConfig.Length - 1));
			Feed(Reply(lib.ClientId, 2, EmNeMaDeviceConfig.Length));
			Assert.Empty(got);
			Feed(Reply(lib.ClientId, 0, EmNeMaDeviceConfig.Length));
			// Format 1 with one byte beyond the V1 length is accepted, like the trailing byte in
			// the ipconfig test, and yields a V1 config; format 0 yields the base type.
			Feed(Reply(lib.ClientId, 1, EmNeMaDeviceConfigV1.Length + 1));
			Assert.Equal(2, got.Count);
			Assert.IsNotType<EmNeMaDeviceConfigV1>(got[0]);
			Assert.IsType<EmNeMaDeviceConfigV1>(got[1]);
		}

		[Fact]
		public void UploadAckGivesTheResultCodeWhenItEchoesOurClientId()
		{
			var d = Known();
			var got = new List<EmNeMaDevice.UploadResultCode>();
			d.DeviceUploadResult += (s, e) => got.Add(e.Code);
			// A zero client id is ignored.
			Feed(Packet(11, new byte[6].Concat(new byte[] { 0 })));
			Feed(Packet(11, lib.ClientId.Concat(new byte[] { 0, 0, 0 })));  // too long
			foreach (byte code in new byte[] { 0, 1, 2, 3, 200 })
				Feed(Packet(11, lib.ClientId.Concat(new[] { code })));
			// 200 has no enum name, so the enum's ToString gives the number itself.
			Assert.Equal("Ok,InvalidData,WrongFormat,UnknownError,200", string.Join(",", got));
		}
	}
}
