/*
 * Tests the base pieces the device classes share, using minimal subclasses: Device records what
 * RemoveQueueObject receives, Write fails on demand, and Unit is an empty TornetraDeviceBase. The
 * tests cover frozen invokers, RunSync's success and failure paths, Delete, a Section weighing
 * pending writes against device values, the two-level serialize escaping, the EmNeMa log's
 * duplicate skip and the diagnostics syntax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Xunit;

namespace FenroRa.Tests
{
	public class DeviceCoreTests
	{
		class Device : IWriteQueueDevice
		{
			public readonly List<WriteQueueObject> Removed = new List<WriteQueueObject>();
			public Dispatcher eventInvoker => Dispatcher.CurrentDispatcher;
			public event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdd;
			public event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemove;
			public void RemoveQueueObject(WriteQueueObject Object) => Removed.Add(Object);
		}

		class Write : WriteQueueObject
		{
			public string Fail;
			public Write(IWriteQueueDevice Target) { this.Target = Target; Description = "write"; }
			/// <summary>
			/// A set Fail makes Execute throw, which RunSync turns into Error.
			/// </summary>
			protected override void Execute() { if (Fail != null) throw new Exception(Fail); }
		}

		class Unit : TornetraDeviceBase
		{
			public Unit() : base(Dispatcher.CurrentDispatcher) { }
			public override string Serialize() => "";
		}

		[Fact]
		public void FrozenInvokesWaitForTheThawAndFailuresNameTheirValue()
		{
			var u = new Unit();
			var ran = new List<int>();
			u.FreezeInvokers();
			// While frozen, Invoke only queues its action; thawing runs the queue in call order.
			u.Invoke("a", () => ran.Add(1));
			u.Invoke("b", () => ran.Add(2));
			Assert.Empty(ran);
			u.ThawInvokers();
			Assert.Equal(new[] { 1, 2 }, ran);
			// Unfrozen, the action runs at once, and its exception comes back wrapped with the
			// name and a colon before the message.
			var ex = Assert.Throws<InvalidOperationException>(() => u.Invoke("[port.3] input.label", () => int.Parse("x")));
			Assert.StartsWith("[port.3] input.label: ", ex.Message);
		}

		[Fact]
		public void RunSyncRemovesASuccessfulWriteThroughItsTargetAndKeepsAFailedOneWithItsError()
		{
			var dev = new Device();
			var ok = new Write(dev);
			var bad = new Write(dev) { Fail = "Command failed" };
			// With true, a successful write is removed through its target, while a failure keeps
			// its message in Error and is not removed. With false, success removes nothing, so
			// Removed stays at one.
			ok.RunSync(true);
			bad.RunSync(true);
			Assert.Equal(new WriteQueueObject[] { ok }, dev.Removed);
			Assert.Null(ok.Error);
			Assert.Equal("Command failed", bad.Error);
			bad.ClearError();
			bad.Fail = null;
			bad.RunSync(false);
			Assert.Null(bad.Error);
			Assert.Single(dev.Removed);
		}

		[Fact]
		public void DeleteRaisesDeletedOnce()
		{
			var w = new Write(new Device());
			int raised = 0;
			w.PropertyChanged += (s, e) => { if (e.PropertyName == "Deleted") raised++; };
			w.Delete();
			w.Delete();
			Assert.True(w.Deleted);
			Assert.Equal(1, raised);
		}

		[Fact]
		public void SectionPassesOnChangesOnlyAndShowsAPendingWriteUntilItLeaves()
		{
			var shown = new List<string>();
			var added = new List<WriteQueueObject>();
			var removed = new List<WriteQueueObject>();
			bool empty = false;
			var s = new Section<Write>("port.1", Dispatcher.CurrentDispatcher, (sec, n, v) => shown.Add(sec + " " + n + "=" + v),
				added.Add, removed.Add, x => empty = true);
			// Trace: the repeated A is shown once; B shows and queues w1; C from the device is
			// held back while a write is pending; D replaces w1 and deletes it; clearing w2 shows
			// the held C; clearing the device value shows an empty value and calls the last
			// callback.
			s.ValueFromDevice("name", "A");
			s.ValueFromDevice("name", "A");
			var w1 = new Write(new Device());
			var w2 = new Write(new Device());
			s.RequestVirtualChange("name", "B", w1, null);
			s.ValueFromDevice("name", "C");            // the device's echo hides behind the pending write
			s.RequestVirtualChange("name", "D", w2, null);
			Assert.True(w1.Deleted);
			s.RequestVirtualChange("name", null, null, w2);
			Assert.False(empty);
			s.ValueClearFromDevice("name");
			Assert.Equal(new[] { "port.1 name=A", "port.1 name=B", "port.1 name=D", "port.1 name=C", "port.1 name=" }, shown);
			Assert.Equal(new[] { w1, w2 }, added);
			Assert.Equal(new[] { w1, w2 }, removed);
			Assert.True(empty);
		}

		[Fact]
		public void SerializedValuesSurviveTheDeviceAndRegistryEscapesTogether()
		{
			// Device escaping must leave no newline inside the line, and escaping that whole line
			// again for storage must remove the rest. Unescaping both levels gives back the line
			// and then the value, literal backslash-n included.
			foreach (string v in new[] { "plain", "back\\slash", "two\nlines\r\n", "literal \\n not a newline", "ends in \\" })
			{
				string device = "sysName=" + TornetraDeviceBase.serialize_escape(v) + "\n";
				Assert.DoesNotContain("\n", device.TrimEnd('\n'));
				string stored = TornetraDeviceBase.serialize_escape(device);
				Assert.DoesNotContain("\n", stored);
				string back = TornetraDeviceBase.serialize_unescape(stored);
				Assert.Equal(device, back);
				Assert.Equal(v, TornetraDeviceBase.serialize_unescape(back.Substring("sysName=".Length).TrimEnd('\n')));
			}
		}

		[Fact]
		public void EmNeMaLogSkipsALineItAlreadyHolds()
		{
			var log = new TornetraDeviceBase.EmNeMaLog();
			// Serial 1 arrives twice and the second copy is dropped; entries print as serial
			// source [channel] message.
			log.FeedLogEntry(1, "kernel", "eth0", "link up");
			log.FeedLogEntry(2, "kernel", "eth0", "link down");
			log.FeedLogEntry(1, "kernel", "eth0", "link up");
			Assert.Equal(new[] { "1 kernel [eth0] link up", "2 kernel [eth0] link down" }, log.Items.Select(i => i.ToString()));
		}

		[Fact]
		public void DiagnosticsSyntaxGivesAccessLimitsFormatAndTheClearedState()
		{
			var sent = new List<bool>();
			var d = new DiagnosticsEntryGeneric(0x1D, e => sent.Add(e.Mask));
			// With scale 0.5 the raw 83 shows as 41.5 C, warnmax and faultmax become the integer
			// limits, and the leading w makes the entry writable.
			d.SetValueFormatFromDevice("wI;scale=0.5;suffix=C;warnmax=70;faultmax=85");
			d.SetValueFromDevice("83");
			Assert.True(d.Writable);
			Assert.Equal(70, d.IntegerWarningMaxValue);
			Assert.Equal(85, d.IntegerFaultMaxValue);
			Assert.Equal("41.5 C", d.ValueIntegerFormated);
			// The local change is sent once; the device's matching report does not send it again.
			d.Mask = true;
			d.SetMask_FromDevice(true);
			Assert.Equal(new[] { true }, sent);
			// With r instead of w the entry becomes read-only, S stays as the format and the fault
			// limit returns to int.MaxValue.
			d.SetValueFormatFromDevice("rS");     // what a device's cleared syntax leaves
			Assert.Equal("S", d.ValueFormat);
			Assert.False(d.Writable);
			Assert.Equal(int.MaxValue, d.IntegerFaultMaxValue);
		}
	}
}
