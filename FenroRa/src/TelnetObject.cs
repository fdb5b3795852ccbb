/*
 * Connects the program to a network device that speaks a line protocol of "[section]" headers,
 * "name=value" lines and ACK/NAK replies, and hands received values to Section objects kept per
 * label. A detection thread spawns probes at the forced host, at the last good host or at
 * autodetected addresses on port 23, waits under DetectionThread_MasterLock for one to succeed,
 * and installs it through the subclass's pre- and post-install hooks. TelnetClient parses incoming
 * lines into Command values, and ClientOnChange routes them, under SectionCacheLock, either to the
 * sections or to the ACK/NAK waiter queue. Writes are queue objects: each one queues a waiter per
 * expected reply, appends its text to a shared buffer sent with BeginSend, and blocks on its own
 * monitor until the replies arrive. Firmware upload over the same link, the quoting rules for
 * string values and the SaveFileData model of a settings file are also defined here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net;
using System.Windows.Input;
using System.Net.Mime;
using Helpers;
using CaldaDor;
using System.Net.Sockets;
using System.Linq;

namespace FenroRa
{
	/// <summary>
	/// Abstract. Subclasses supply the probes and install hooks (DetectionThread_SpawnProbe,
	/// DetectionThread_PreInstallProbe, DetectionThread_PostInstallProbe), and through
	/// ValueDeserializer and LookupVariableName overrides they decide what section values mean.
	/// </summary>
	public abstract class TelnetObject : TornetraDeviceBase, IWriteQueueDevice
	{
		#region Static stuff

		public static readonly char[] SplitterChars = new char[] { ';' };
		/// <summary>
		/// Splits hardware section labels in ValueDeserializerHardware, where a label such as
		/// "x.7.parameter.3" has four parts and the second and fourth must be unsigned numbers.
		/// </summary>
		public static readonly char[] SplitterCharsDot = new char[] { '.' };

		#endregion

		#region Readonly behaviour

		/// <summary>
		/// Guards _telnetDevice inside TelnetSetDevices. It must never be taken on the dispatcher
		/// thread, because TelnetSetDevices waits on the dispatcher while holding it.
		/// </summary>
		readonly object telnetDeviceLock = new object();

		/// <summary>
		/// Serializes everything that touches the section cache, the ACK/NAK queue and the write
		/// buffer: the receive path (ClientOnChange), the writers (Execute, keep-alive,
		/// RequestChange helpers), connection install and close, and asynchronous send completions.
		/// </summary>
		internal readonly object SectionCacheLock = new object();
		/// <summary>
		/// Keyed by section label. GetSectionForce creates entries on demand, and SectionEmpty
		/// removes them again when a Section reports that it has no values left.
		/// </summary>
		internal Dictionary<string, Section<WriteQueueObjectTelnetGeneric>> Sections = new Dictionary<string, Section<WriteQueueObjectTelnetGeneric>>();

		/// <summary>
		/// Only created when the constructor is given eNeedHardwareTypes.Yes and null otherwise, so
		/// HardwareTypeForce and ValueDeserializerHardware rely on that option.
		/// </summary>
		internal Helpers.ObservableDictionary<uint, CaldaDor.HardwareType> _HardwareTypes;

		#endregion

		public enum eNeedHardwareTypes
		{
			No = 0,
			Yes = 1,
		}

		public TelnetObject(Dispatcher eventInvoker)
			: base(eventInvoker)
		{
		}

		/// <summary>
		/// Assigns through the private setters. A forced host, a nonzero port or force-connect set
		/// to true each differ from the defaults, so each calls DetectionThread_Request_Restart,
		/// which starts the detection thread. The last-host setters never restart.
		/// </summary>
		public TelnetObject(Dispatcher eventInvoker, bool ForceConnect, IPAddress ForceHost, ushort ForcePort, IPAddress LastHost, ushort LastPort, eNeedHardwareTypes NeedHardwareTypes)
			: this(eventInvoker)
		{
			if (NeedHardwareTypes == eNeedHardwareTypes.Yes)
				_HardwareTypes = new Helpers.ObservableDictionary<uint, CaldaDor.HardwareType>();
			TelnetHost = ForceHost;
			TelnetPort = ForcePort;
			TelnetLastHost = LastHost;
			TelnetLastPort = LastPort;
			TelnetForceConnect = ForceConnect;
		}

		/// <summary>
		/// Stops detection first so that no further probe gets installed, then marks the object
		/// disposed. From then on ClientOnChange throws and queued hardware callbacks return early.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DetectionThread_Request_Shutdown();
				if (!Disposed)
				{
					Disposed = true;
					// The connection is dropped on a pool thread because TelnetSetDevices throws
					// on the dispatcher, and Dispose may run there.
					ThreadPool.QueueUserWorkItem((WaitCallback)delegate
					{
						TelnetSetDevices(null);
					});
					if (_HardwareTypes != null)
						_HardwareTypes.Clear();
				}
			}
		}

		/// <summary>
		/// Returns the hardware type for id, creating an empty one when it is absent; an attached
		/// debugger is stopped in that case. Needs _HardwareTypes to exist.
		/// </summary>
		internal CaldaDor.HardwareType HardwareTypeForce(uint id)
		{
			if (!_HardwareTypes.ContainsKey(id))
			{
				if (Debugger.IsAttached) Debugger.Break();
				_HardwareTypes[id] = new CaldaDor.HardwareType(id);
			}
			return _HardwareTypes[id];
		}

		/// <summary>
		/// Labels with fewer than two dot-separated parts are ignored. The second part goes through
		/// uint.Parse, which throws on the calling thread when it is not a number. The update
		/// itself runs through Invoke and is skipped once disposed. A two-part label with Name
		/// "name" sets the hardware name. A four-part label whose third part is "parameter"
		/// collects "name" and "syntax" for that parameter id.
		/// </summary>
		internal void ValueDeserializerHardware(string Section, string Name, object Value)
		{
			string[] Sections = Section.Split(SplitterCharsDot, StringSplitOptions.None);
			if (Sections.Count() < 2)
				return;
			uint HardwareId = uint.Parse(Sections[1]);
			Invoke("[" + Section + "] " + Name, delegate
			{
				if (Disposed)
					return;
				CaldaDor.HardwareType Hardware;
				if (_HardwareTypes.ContainsKey(HardwareId))
					Hardware = _HardwareTypes[HardwareId];
				else
					_HardwareTypes[HardwareId] = Hardware = new CaldaDor.HardwareType(HardwareId);

				if (Sections.Count() == 4)
				{
					if (Sections[2] == "parameter")
					{
						uint ParameterId = uint.Parse(Sections[3]);
						// One name/syntax pair is collected at a time; moving to another parameter
						// id drops a half-collected pair. Example for label "x.7.parameter.3":
						// name="gain" arrives, the sub id changes from 0xffffffff to 3 and both
						// fields are cleared, then "gain" is kept. Next syntax="int" arrives for
						// id 3, both fields are now set, and SetParameterSpecification(3, "gain",
						// "int") is called. Any later name or syntax for id 3 calls it again.
						if (ParameterId != ValueDeserializerHardware_SubId)
						{
							ValueDeserializerHardware_SubId = ParameterId;
							ValueDeserializerHardware_Name = null;
							ValueDeserializerHardware_Value = null;
						}
						if (Name == "name" && Value is string)
							ValueDeserializerHardware_Name = Value as string;
						else if (Name == "syntax" && Value is string)
							ValueDeserializerHardware_Value = Value as string;
						if (ValueDeserializerHardware_Name != null && ValueDeserializerHardware_Value != null)
							Hardware.SetParameterSpecification(ParameterId, ValueDeserializerHardware_Name, ValueDeserializerHardware_Value);
					}
				}
				else if (Sections.Count() == 2 && Name == "name" && Value is string)
					Hardware.Name = Value as string;
			});
		}

		/// <summary>
		/// Returns the same fixed text for every input.
		/// </summary>
		internal static string LookupVariableName_Hardware(string Section, string Name, object Value)
		{
			return "Unknown hardware property";
		}

		#region Get/set behaviour

		string ValueDeserializerHardware_Name;
		string ValueDeserializerHardware_Value;
		bool Disposed = false;
		/// <summary>
		/// The load-file write currently represented here; RemoveQueueObject clears it after
		/// ClearLoadedValues.
		/// </summary>
		protected WriteQueueObjectLoadFileData LoadedLoadFileData;
		/// <summary>
		/// FIFO of expected replies. Each incoming ACK or NAK completes entry 0, and a close fails
		/// every entry. Guarded by SectionCacheLock.
		/// </summary>
		protected List<AckNakWaiter> AckNakWaiters = new List<AckNakWaiter>();
		/// <summary>
		/// Holds the parameter id whose name/syntax pair is being collected in
		/// ValueDeserializerHardware. The starting value differs from any id seen so far, so the
		/// first parameter id that arrives resets the pair.
		/// </summary>
		uint ValueDeserializerHardware_SubId = 0xffffffff;
		/// <summary>
		/// A pending connection-parameter change. While it is set, TelnetForceConnect, TelnetHost
		/// and TelnetPort report its values instead of the stored ones.
		/// </summary>
		WriteQueueObjectTelnetParameters TelnetParametersVirtualWrite = null;

		public event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdd;
		public event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemove;

		/// <summary>
		/// Passed to every Section as a callback in GetSectionForce, together with
		/// RaiseWriteQueueRemove, so sections raise this object's WriteQueueAdd and
		/// WriteQueueRemove events.
		/// </summary>
		internal virtual void RaiseWriteQueueAdd(WriteQueueObject reference)
		{
			if (WriteQueueAdd != null)
				WriteQueueAdd(this, new WriteQueueObjectEventArgs(reference));
		}

		internal virtual void RaiseWriteQueueRemove(WriteQueueObject reference)
		{
			if (WriteQueueRemove != null)
				WriteQueueRemove(this, new WriteQueueObjectEventArgs(reference));
		}

		/// <summary>
		/// For a load file, ClearLoadedValues runs between FreezeInvokers and ThawInvokers, the
		/// reference is cleared, and the remove event is raised synchronously on the dispatcher. A
		/// parameter change is withdrawn through TelnetParametersSet(null), which raises its own
		/// remove event. Any other type throws.
		/// </summary>
		public virtual void RemoveQueueObject(WriteQueueObject Object)
		{
			if (Object is WriteQueueObjectLoadFileData)
			{
				FreezeInvokers();
				ClearLoadedValues();
				LoadedLoadFileData = null;
				ThawInvokers();
				eventInvoker.Invoke((Action)delegate
				{
					RaiseWriteQueueRemove(Object);
				});
			}
			else if (Object is WriteQueueObjectTelnetParameters)
				TelnetParametersSet(null);
			else
				throw new Exception("Unknown WriteQueueObject type to remove!");
		}

		/// <summary>
		/// Runs synchronously on the dispatcher. It swaps the pending change, raises
		/// WriteQueueRemove for the one replaced and WriteQueueAdd for the new one, and notifies
		/// only the properties whose reported value changes. Example: stored host A, pending host
		/// B, then value null: TelnetHost falls back from B to A and is notified, while an
		/// unchanged port is not.
		/// </summary>
		public void TelnetParametersSet(WriteQueueObjectTelnetParameters value)
		{
			eventInvoker.Invoke((Action)delegate
			{
				WriteQueueObjectTelnetParameters old = TelnetParametersVirtualWrite;
				TelnetParametersVirtualWrite = value;
				if (old != null)
				{
					if (WriteQueueRemove != null)
						WriteQueueRemove(this, new WriteQueueObjectEventArgs(old));

					// Update on changes
					if (value != null)
					{
						if (value.ForceConnect != old.ForceConnect)
							NotifyPropertyChanged("TelnetForceConnect");
						if (value.Host != old.Host)
							NotifyPropertyChanged("TelnetHost");
						if (value.Port != old.Port)
							NotifyPropertyChanged("TelnetPort");
					}
					else
					{
						if (___TelnetForceConnect != old.ForceConnect)
							NotifyPropertyChanged("TelnetForceConnect");
						if (___TelnetHost != old.Host)
							NotifyPropertyChanged("TelnetHost");
						if (___TelnetPort != old.Port)
							NotifyPropertyChanged("TelnetPort");
					}
				}
				else
				{
					if (value != null)
					{
						if (___TelnetForceConnect != value.ForceConnect)
							NotifyPropertyChanged("TelnetForceConnect");
						if (___TelnetHost != value.Host)
							NotifyPropertyChanged("TelnetHost");
						if (___TelnetPort != value.Port)
							NotifyPropertyChanged("TelnetPort");
					}
				}

				if (value != null)
				{
					if (WriteQueueAdd != null)
						WriteQueueAdd(this, new WriteQueueObjectEventArgs(value));
				}
			});
		}

		/// <summary>
		/// Both callers shown here hold SectionCacheLock. A new Section gets this object's
		/// deserializer, queue callbacks and SectionEmpty, so a section that empties removes itself
		/// again. A null Label stops an attached debugger and then throws in ContainsKey.
		/// </summary>
		internal virtual Section<WriteQueueObjectTelnetGeneric> GetSectionForce(string Label)
		{
			if (Label == null && Debugger.IsAttached) Debugger.Break();
			if (Sections == null && Debugger.IsAttached) Debugger.Break();
			if (Sections.ContainsKey(Label))
				return Sections[Label];
			Section<WriteQueueObjectTelnetGeneric> ret = new Section<WriteQueueObjectTelnetGeneric>(Label, eventInvoker, ValueDeserializer, RaiseWriteQueueAdd, RaiseWriteQueueRemove, SectionEmpty);
			Sections.Add(Label, ret);
			return ret;
		}

		/// <summary>
		/// Same lookup as GetSectionForce but returns null instead of creating. Null-value lines
		/// use it, so clearing a name in an unknown section creates nothing.
		/// </summary>
		internal virtual Section<WriteQueueObjectTelnetGeneric> GetSectionIfExists(string Label)
		{
			if (Label == null && Debugger.IsAttached) Debugger.Break();
			if (Sections == null && Debugger.IsAttached) Debugger.Break();
			if (Sections.ContainsKey(Label))
				return Sections[Label];
			return null;
		}

		/// <summary>
		/// Must be called on the dispatcher thread so requests start in the order the user made
		/// them; the real work then runs on a helper thread under SectionCacheLock, each helper
		/// after the one before it.
		/// </summary>
		internal void RequestChange(WriteQueueObjectTelnetGeneric reference)
		{
			// Force user to use this from main thread to ensure correct
			// queue ordering
			if (!eventInvoker.CheckAccess())
			{
				Debugger.Break();
				throw new ThreadStateException("Should be called from main thread directly");
			}
			// Each helper joins the previous one before it takes the lock, so requests reach their
			// sections in call order; lock acquisition alone does not guarantee first-come order.
			// Example: calls A and B start helpers HA and HB, and HB waits in HA.Join() until HA
			// has left the lock.
			Thread previous = RequestChangeThread;
			Thread thr = new Thread((ThreadStart)delegate
			{
				// Queue must be done in order, unfortunately this means we
				// can not change the main GUI thread directly as it might
				// operate concurrent with TelnetThread() on other operation
				previous?.Join();
				// After the join the earlier thread is no longer referenced, so each helper keeps
				// at most one other thread alive.
				previous = null;
				lock (SectionCacheLock)
				{
					// We call the two calls as single statement to prevent running the echoed
					// value-change between them and cause a race condition
					GetSectionForce(reference.Section).RequestVirtualChange(
						reference.Name,
						reference.Value,
						reference, null);
				}
			});
			thr.Name = "Helper thread for TelnetRequestChange";
			thr.Start();
			RequestChangeThread = thr;
		}
		/// <summary>
		/// The helper of the last request; only the dispatcher thread reads and sets it.
		/// </summary>
		Thread RequestChangeThread;

		/// <summary>
		/// This overload and the three below it build the generic write (int or string value, with
		/// an optional PropertyChanged callback) and pass it to RequestChange. Each returns that
		/// same object, so the caller can follow it. They must also be called on the dispatcher.
		/// </summary>
		internal WriteQueueObjectTelnetGeneric RequestChange(string SectionName, string Name, int Value, PropertyChangedEventHandler PropertyChangedCallback)
		{
			WriteQueueObjectTelnetGeneric ret = new WriteQueueObjectTelnetGeneric(Name, SectionName, Value, this, PropertyChangedCallback);
			RequestChange(ret);
			return ret;
		}

		internal WriteQueueObjectTelnetGeneric RequestChange(string SectionName, string Name, int Value)
		{
			WriteQueueObjectTelnetGeneric ret = new WriteQueueObjectTelnetGeneric(Name, SectionName, Value, this, null);
			RequestChange(ret);
			return ret;
		}

		internal WriteQueueObjectTelnetGeneric RequestChange(string SectionName, string Name, string Value, PropertyChangedEventHandler PropertyChangedCallback)
		{
			WriteQueueObjectTelnetGeneric ret = new WriteQueueObjectTelnetGeneric(Name, SectionName, Value, this, PropertyChangedCallback);
			RequestChange(ret);
			return ret;
		}

		internal WriteQueueObjectTelnetGeneric RequestChange(string SectionName, string Name, string Value)
		{
			WriteQueueObjectTelnetGeneric ret = new WriteQueueObjectTelnetGeneric(Name, SectionName, Value, this, null);
			RequestChange(ret);
			return ret;
		}

		/// <summary>
		/// Called for every parsed Command on the receive path. A section header only records the
		/// label; the Section is looked up on the first value after it. Int and string values
		/// create the section when needed. A Null value (an empty "name=") clears the value and
		/// only uses a section that already exists. Values that arrive before any header are
		/// dropped because LastSectionString is still null.
		/// </summary>
		internal virtual void ClientOnChange(TelnetClient client, TelnetClient.Command command)
		{
			if (Disposed)
				throw new ObjectDisposedException("TelnetObject is disposed");
			lock (SectionCacheLock)
				if (command.Type == TelnetClient.Command.CommandType.Ack || command.Type == TelnetClient.Command.CommandType.Nak)
					AckNakDequeue_SectionCacheLocked(command);
				else if (command.Type == TelnetClient.Command.CommandType.Section)
				{
					// Clearing LastSection forces a fresh lookup, since the cached Section belongs
					// to the previous label.
					LastSectionString = command.Name;
					LastSection = null;
				}
				else if (command.Type == TelnetClient.Command.CommandType.ValueInt ||
					command.Type == TelnetClient.Command.CommandType.ValueString ||
					command.Type == TelnetClient.Command.CommandType.Null)
				{
					// When a Null line finds no section, LastSection stays null and the next value
					// line looks the section up again.
					if (LastSection == null && LastSectionString != null)
						if (command.Type != TelnetClient.Command.CommandType.Null)
							LastSection = GetSectionForce(LastSectionString);
						else
							LastSection = GetSectionIfExists(LastSectionString); // This one does not care if it exists

					if (command.Type == TelnetClient.Command.CommandType.ValueInt)
					{
						if (LastSection != null)
							LastSection.ValueFromDevice(command.Name, command.ValueInt);
					}
					else if (command.Type == TelnetClient.Command.CommandType.ValueString)
					{
						if (LastSection != null)
							LastSection.ValueFromDevice(command.Name, command.ValueString);
					}
					else if (command.Type == TelnetClient.Command.CommandType.Null) // Clear value
					{
						if (LastSection != null)
							LastSection.ValueClearFromDevice(command.Name);
					}
				}
		}

		/// <summary>
		/// Clears the write client and stops the keep-alive timer on the dispatcher. If Invoke
		/// throws, the same steps run on this thread instead. Every queued waiter is then failed
		/// through its disconnected callback and the queue is emptied.
		/// </summary>
		internal virtual void ClientOnClose(TelnetClient client)
		{
			lock (SectionCacheLock)
			{
				try
				{
					eventInvoker.Invoke((Action)delegate
					{
						WriteClient = null;
						if (KeepAliveTimeout != null)
						{
							KeepAliveTimeout.Enabled = false;
							KeepAliveTimeout.Dispose();
							KeepAliveTimeout = null;
						}
					});
				}
				catch
				{
					WriteClient = null;
					if (KeepAliveTimeout != null)
					{
						KeepAliveTimeout.Enabled = false;
						KeepAliveTimeout.Dispose();
						KeepAliveTimeout = null;
					}
				}
				// Writers blocked in ExecuteWaitAcksOrThrow wake here and throw
				// ObjectDisposedException.
				foreach (var i in AckNakWaiters)
					if (i.ExecuteDoneDisconnected != null)
						i.ExecuteDoneDisconnected();
				AckNakWaiters.Clear();
			}
			// Runs after SectionCacheLock is released, so this method never holds it together with
			// DetectionThread_MasterLock.
			DetectionThread_Request_Restart();
		}

		/// <summary>
		/// The thread check is enforced; holding SectionCacheLock is left to the caller. A section
		/// that is not cached is ignored.
		/// </summary>
		internal void DeleteSectionCache_SectionCacheLocked(string Section)
		{
			if (eventInvoker.CheckAccess())
			{
				Debugger.Break();
				throw new ThreadStateException("Should not be called from main thread directly");
			}
			if (Sections.ContainsKey(Section))
				Sections[Section].ClearAllValueFromDevice();
		}

		/// <summary>
		/// The deserializer handed to every Section; subclasses override it to act on values, and
		/// the base ignores them.
		/// </summary>
		internal virtual void ValueDeserializer(string Section, string Name, object Value)
		{
			return; // Does nothing
		}

		/// <summary>
		/// Drops what a queued load file shows before it is written. The base shows nothing of a
		/// load file; a device whose SpawnAndQueueLoadFileData shows the loaded values overrides
		/// this. Runs with invokers frozen, so its Invoke calls reach the view in one batch.
		/// </summary>
		internal virtual void ClearLoadedValues()
		{
		}

		/// <summary>
		/// Called by a Section that has no values left. It removes and disposes the section and
		/// forgets it as LastSection, so the next value line builds a fresh one. Exceptions are
		/// swallowed after stopping an attached debugger.
		/// </summary>
		internal virtual void SectionEmpty(Section<WriteQueueObjectTelnetGeneric> obj)
		{
			try
			{
				Sections.Remove(obj.SectionName);
				obj.Dispose();
				if (LastSection == obj)
					LastSection = null;
			}
			catch
			{
				if (Debugger.IsAttached) Debugger.Break();
			}
		}

		/// <summary>
		/// Receive-side parser state, guarded by SectionCacheLock: the label of the last header
		/// line and its Section, which is resolved lazily.
		/// </summary>
		internal string LastSectionString;
		internal Section<WriteQueueObjectTelnetGeneric> LastSection = null;

		/// <summary>
		/// With no write client the waiter fails at once through its disconnected callback and is
		/// not queued. The caller's following send is then dropped by
		/// WriteClient_SendRaw_SectionCacheLocked, because WriteClient is null.
		/// </summary>
		internal void AckNakQueue_SectionCacheLocked(AckNakWaiter Owner)
		{
			if (WriteClient == null)
			{
				if (Owner.ExecuteDoneDisconnected != null)
					Owner.ExecuteDoneDisconnected();
				return;
			}
			AckNakWaiters.Add(Owner);
		}

		/// <summary>
		/// Completes the oldest waiter with its success or failed callback, then removes it. An ACK
		/// or NAK with nothing waiting throws, and that exception leaves ClientOnChange.
		/// </summary>
		internal void AckNakDequeue_SectionCacheLocked(TelnetClient.Command command)
		{
			if (AckNakWaiters.Count == 0)
				throw new Exception("Unexpected ACK/NAK");
			if (command.Type == TelnetClient.Command.CommandType.Ack)
			{
				if (AckNakWaiters[0].ExecuteDoneSuccess != null)
					AckNakWaiters[0].ExecuteDoneSuccess();
			}
			else
			{
				if (AckNakWaiters[0].ExecuteDoneFailed != null)
					AckNakWaiters[0].ExecuteDoneFailed();
			}
			AckNakWaiters.RemoveAt(0);
		}

		/// <summary>
		/// Created by KeepAliveStart and disposed in ClientOnClose. System.Timers.Timer raises
		/// Elapsed on a pool thread, so the handler takes its own locks.
		/// </summary>
		internal System.Timers.Timer KeepAliveTimeout;

		#region Keep-alive of the devices that answer their bare device section header
		private readonly object KeepAlive_Lock = new object();
		private AckNakWaiter KeepAlive_AckNakTracker;
		/// <summary>
		/// Headers sent and not yet answered, changed only under KeepAlive_Lock. It rises by one
		/// per tick and falls by one per reply or disconnect.
		/// </summary>
		private int KeepAlive_AckNakPending = 0;
		private string KeepAlive_Header;

		/// <summary>
		/// On the dispatcher, once the link is installed: every Milliseconds the bare "[Section]"
		/// header is sent; when the previous one is still unanswered the connection is closed.
		/// </summary>
		internal void KeepAliveStart(string Section, int Milliseconds)
		{
			KeepAlive_Header = "[" + Section + "]\n";
			KeepAliveTimeout = new System.Timers.Timer(Milliseconds);
			KeepAliveTimeout.AutoReset = true;
			KeepAliveTimeout.Elapsed += KeepAlive_Elapsed;
			// The same callback serves disconnect, ACK and NAK, so any outcome counts the header
			// as answered.
			KeepAlive_AckNakTracker = new AckNakWaiter(KeepAlive_AckNakCallback, KeepAlive_AckNakCallback, KeepAlive_AckNakCallback);
			KeepAliveTimeout.Enabled = true;
		}

		private void KeepAlive_AckNakCallback()
		{
			lock (KeepAlive_Lock)
				KeepAlive_AckNakPending--;
		}

		/// <summary>
		/// Ticks from a timer that has since been replaced are ignored. When the previous header is
		/// still unanswered, the write client's RaiseClose is called. A new header is then queued
		/// and sent under SectionCacheLock. Example: a 5000 ms timer sends at 0 s and gets no
		/// reply; at 5 s the counter is still 1, so the link is closed.
		/// </summary>
		private void KeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (sender != KeepAliveTimeout) return;
			lock (KeepAlive_Lock)
				if (KeepAlive_AckNakPending != 0)
				{
					try { WriteClient.RaiseClose(); }
					catch { }
				}
			lock (SectionCacheLock)
			{
				AckNakQueue_SectionCacheLocked(KeepAlive_AckNakTracker);
				lock (KeepAlive_Lock)
					KeepAlive_AckNakPending++;
				try { WriteClient_SendRaw_SectionCacheLocked(KeepAlive_Header); }
				catch { }
			}
		}
		#endregion
		/// <summary>
		/// The connection that writes go to. InstallWriteClient sets it and ClientOnClose clears
		/// it; while it is null, sends are dropped and new waiters fail at once.
		/// </summary>
		internal TelnetClient WriteClient = null;

		/// <summary>
		/// Called from the detection thread after a probe succeeds: the probe's connection becomes
		/// the write client on the dispatcher, and the partly filled write buffer is dropped with
		/// the old one. SectionCacheLock is taken on the dispatcher rather than held across the
		/// call, so the dispatcher never waits on a thread that waits on it.
		/// </summary>
		internal void InstallWriteClient(TelnetClient Client)
		{
			eventInvoker.Invoke((Action)delegate
			{
				lock (SectionCacheLock)
				{
					WriteClient = Client;
					WriteBuffer_fill = 0;
				}
			});
		}
		/// <summary>
		/// Writes the section header and the value line in one buffer append, ASCII-encoded.
		/// Example: section "net", name "port", value 23 gives "[net]\nport=23\n". A string is
		/// quoted and passed through EscapeString, so any non-ASCII byte is already escaped. Any
		/// other value type throws ArgumentException. Execute queues two waiters for each such
		/// send.
		/// </summary>
		internal virtual void WriteClient_Send_SectionCacheLocked(string Section, string Name, object Value)
		{
			if (Value is int?)
			{
				WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes("[" + Section + "]\n" + Name + "=" + (Value as int?).Value.ToString() + "\n"));
				return;
			}
			else if (Value is string)
			{
				string Line = "[" + Section + "]\n" + Name + "=\"" + EscapeString(Value as string) + "\"\n";
				byte[] LineBytes = System.Text.Encoding.ASCII.GetBytes(Line);
				WriteClient_SendRaw_SectionCacheLocked(LineBytes);
				return;
			}
			throw new ArgumentException("Value must be int? or string");
		}

		internal virtual void WriteClient_SendRaw_SectionCacheLocked(string Data)
		{
			WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes(Data));
		}

		/// <summary>
		/// The caller holds SectionCacheLock. Bytes are appended to WriteBuffer, and when no send
		/// is running one BeginSend covers all buffered bytes; otherwise WriteCallback sends the
		/// new bytes after the running send completes. The buffer grows by the size of the new
		/// data: 4096 bytes holding 4000, plus 200 new, becomes 4296. If BeginSend throws, the
		/// bytes stay buffered for the next send.
		/// </summary>
		internal virtual void WriteClient_SendRaw_SectionCacheLocked(byte[] Data)
		{
			if (WriteClient == null) return;
			if (WriteBuffer_fill + Data.Count() >= WriteBuffer.Count())
			{
				byte[] newWriteBuffer = WriteBuffer;
				WriteBuffer = new byte[WriteBuffer.Count() + Data.Count()];
				Array.Copy(newWriteBuffer, WriteBuffer, WriteBuffer_fill);
			}
			Array.Copy(Data, 0, WriteBuffer, WriteBuffer_fill, Data.Count());
			WriteBuffer_fill += Data.Count();
			if (!WriteBuffer_busy)
			{
				WriteBuffer_busy = true;
				try
				{
					WriteClient.Client.BeginSend(WriteBuffer, 0, WriteBuffer_fill, SocketFlags.None, new AsyncCallback(WriteCallback), WriteClient);
				}
				catch
				{
					WriteBuffer_busy = false;
				}
			}
		}

		internal byte[] WriteBuffer = new byte[4096];
		internal int WriteBuffer_fill = 0;
		/// <summary>
		/// True while a BeginSend is outstanding, so at most one send runs at a time.
		/// </summary>
		internal bool WriteBuffer_busy = false;

		/// <summary>
		/// Send completion. A synchronously completed callback runs inside BeginSend on the thread
		/// that already holds SectionCacheLock, so the lock is entered only for asynchronous
		/// completions; entry and exit test the same flag so they stay paired. Unsent bytes move to
		/// the front of a new array of the same size, and a new send starts while any remain. Any
		/// exception just clears the busy flag.
		/// </summary>
		internal virtual void WriteCallback(IAsyncResult result)
		{
			// this flag is safer than Monitor.TryLock()
			if (!result.CompletedSynchronously)
				Monitor.Enter(SectionCacheLock);

			TelnetClient Target = result.AsyncState as TelnetClient;
			try
			{
				int sent = Target.Client.EndSend(result);

				// Flush bytes from buffer
				byte[] newWriteBuffer = WriteBuffer;
				WriteBuffer = new byte[WriteBuffer.Count()];
				// Example: fill 300 and 120 bytes sent leaves 180 bytes at the front, and a send
				// of those 180 starts.
				Array.Copy(newWriteBuffer, sent, WriteBuffer, 0, WriteBuffer_fill - sent);
				WriteBuffer_fill -= sent;

				if (WriteBuffer_fill != 0)
					WriteClient.Client.BeginSend(WriteBuffer, 0, WriteBuffer_fill, SocketFlags.None, new AsyncCallback(WriteCallback), WriteClient);
				else
					WriteBuffer_busy = false;
			}
			catch
			{
				WriteBuffer_busy = false;
			}

			// this flag is safer than Monitor.TryLock()
			if (!result.CompletedSynchronously)
				Monitor.Exit(SectionCacheLock);
		}

		/// <summary>
		/// The installed connection. Only TelnetSetDevices replaces and closes it, under
		/// telnetDeviceLock.
		/// </summary>
		TelnetClient _telnetDevice;
		internal TelnetClient telnetDevice { get { return _telnetDevice; } }

		/// <summary>
		/// Stored connection settings. The getters of the first three prefer a pending
		/// TelnetParametersVirtualWrite, while Serialize and the detection thread read these fields
		/// directly.
		/// </summary>
		bool ___TelnetForceConnect = false;
		IPAddress ___TelnetHost = null;
		ushort ___TelnetPort = 0;
		IPAddress ___TelnetLastHost = null;
		ushort ___TelnetLastPort = 0;

		public bool TelnetForceConnect
		{
			get { if (TelnetParametersVirtualWrite != null) return TelnetParametersVirtualWrite.ForceConnect; else return ___TelnetForceConnect; }
			// Each change of the three connection settings restarts detection with the new value
			// and notifies Serialize along with the property itself.
			private set { if (___TelnetForceConnect == value) return; ___TelnetForceConnect = value; DetectionThread_Request_Restart(); NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("TelnetForceConnect"); }
		}
		public IPAddress TelnetHost
		{
			get { if (TelnetParametersVirtualWrite != null) return TelnetParametersVirtualWrite.Host; else return ___TelnetHost; }
			private set
			{
				if (___TelnetHost == null && value == null) return;
				// Addresses are compared by their text, so a new instance of the same address does
				// not restart detection.
				if (value != null && ___TelnetHost != null && ___TelnetHost.ToString() == value.ToString()) return;
				___TelnetHost = value;
				DetectionThread_Request_Restart();
				NotifyPropertyChanged("Serialize");
				NotifyPropertyChanged("TelnetHost");
			}
		}
		public ushort TelnetPort
		{
			get { if (TelnetParametersVirtualWrite != null) return TelnetParametersVirtualWrite.Port; else return ___TelnetPort; }
			private set { if (___TelnetPort == value) return; ___TelnetPort = value; DetectionThread_Request_Restart(); NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("TelnetPort"); }
		}
		/// <summary>
		/// Set on the dispatcher by TelnetSetDevices after each install. When force connect is off,
		/// the detection thread tries this host first. Changing it does not restart detection.
		/// </summary>
		public IPAddress TelnetLastHost
		{
			get { return ___TelnetLastHost; }
			private set { if (___TelnetLastHost == value) return; ___TelnetLastHost = value; NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("TelnetLastHost"); }
		}
		public ushort TelnetLastPort
		{
			get { return ___TelnetLastPort; }
			private set { if (___TelnetLastPort == value) return; ___TelnetLastPort = value; NotifyPropertyChanged("Serialize"); NotifyPropertyChanged("TelnetLastPort"); }
		}

		/// <summary>
		/// Key=value lines of the stored settings, with "null" for a missing address. Pending
		/// parameter changes are not included.
		/// </summary>
		public override string Serialize()
		{
			return
				"SerialNumber=" + firmwareSerialNumber + "\n" +
				"TelnetForceConnect=" + ___TelnetForceConnect.ToString() + "\n" +
				"TelnetHost=" + (___TelnetHost != null ? ___TelnetHost.ToString() : "null") + "\n" +
				"TelnetPort=" + ___TelnetPort.ToString() + "\n" +
				"TelnetLastHost=" + (___TelnetLastHost != null ? ___TelnetLastHost.ToString() : "null") + "\n" +
				"TelnetLastPort=" + ___TelnetLastPort.ToString() + "\n";
		}

		/// <summary>
		/// WriteQueueObjectTelnetGeneric.Init uses this to fill Description; subclasses override
		/// it, and the base returns a fixed text.
		/// </summary>
		public virtual string LookupVariableName(string Section, string Name, object Value)
		{
			return "Unknown Section/Name";
		}

		#endregion

		/// <summary>
		/// Three callbacks for one expected reply. It is a struct, so queuing copies it. Every
		/// caller shown skips null entries.
		/// </summary>
		public struct AckNakWaiter
		{
			public Action ExecuteDoneDisconnected;
			public Action ExecuteDoneSuccess;
			public Action ExecuteDoneFailed;
			public AckNakWaiter(Action Disconnected, Action Success, Action Failed)
			{
				ExecuteDoneDisconnected = Disconnected;
				ExecuteDoneSuccess = Success;
				ExecuteDoneFailed = Failed;
			}
		}

		/// <summary>
		/// Swaps the installed connection and closes the old one. On the dispatcher it then records
		/// the new peer as the last host and sets CurrentProtocol from the peer's address family,
		/// or clears it for null. Passing the current device returns early. It throws on the
		/// dispatcher because it waits on the dispatcher while holding telnetDeviceLock.
		/// </summary>
		internal void TelnetSetDevices(TelnetClient Device)
		{
			if (eventInvoker.CheckAccess())
				throw new Exception("TelnetSetDevices() Can not be called from main thread. lock(telnetDeviceLock) can dead-lock then");
			lock (telnetDeviceLock)
			{
				if (Device == _telnetDevice)
					return;
				if (_telnetDevice != null)
				{
					TelnetClient old = _telnetDevice;
					try
					{
						_telnetDevice.Close();
					}
					catch { }
					old.Close();
				}
				_telnetDevice = Device;
				try
				{
					if (Device != null)
					{
						eventInvoker.Invoke((Action)delegate
						{
							TelnetLastHost = Device.PeerIP;
							TelnetLastPort = Device.PeerPort;
							// Any family other than IPv4 is shown as IPv6.
							if (TelnetLastHost.AddressFamily == AddressFamily.InterNetwork)
								CurrentProtocol = "Telnet IPv4";
							else
								CurrentProtocol = "Telnet IPv6";
						});
					}
					else
					{
						eventInvoker.Invoke((Action)delegate
						{
							CurrentProtocol = null;
						});
					}
				}
				catch
				{
					Debugger.Break();
				}
			}
		}

		/// <summary>
		/// Turns replies into a blocking wait. The executing thread holds ExecuteLock from
		/// ExecuteInit to ExecuteFinalize, and Monitor.Wait releases it while waiting, so reply
		/// callbacks from the receive thread can enter, update the count or the failure, and
		/// PulseAll. ExecuteSuccessCount drops by the number of expected replies, each ACK adds
		/// one, and the wait ends at zero or on a failure.
		/// </summary>
		public abstract class WriteQueueObjectCommonParametersWrite : WriteQueueObject
		{
			protected readonly object ExecuteLock = new object();

			/// <summary>
			/// Pulse monitor when set!
			/// </summary>
			Exception ExecuteFail = null;
			int ExecuteSuccessCount = 0; // Can not be counted by NetworkStream, the provider forwards status down immediately. Need telnet "ack"-command

			internal AckNakWaiter Execute_AckNakWaiter;
			internal WriteQueueObjectCommonParametersWrite()
			{
				// Built once, so the same three callbacks are queued for every reply this object
				// expects.
				Execute_AckNakWaiter = new AckNakWaiter(ExecuteDoneDisconnected, ExecuteDoneSuccess, ExecuteDoneFailed);
			}

			private void ExecuteDoneSuccess()
			{
				lock (ExecuteLock)
				{
					ExecuteSuccessCount++;
					Monitor.PulseAll(ExecuteLock);
				}
			}

			private void ExecuteDoneFailed()
			{
				lock (ExecuteLock)
				{
					ExecuteFail = new Exception("Command failed");
					Monitor.PulseAll(ExecuteLock);
				}
			}

			internal void ExecuteDoneFailed(string Message)
			{
				lock (ExecuteLock)
				{
					ExecuteFail = new Exception(Message);
					Monitor.PulseAll(ExecuteLock);
				}
			}

			private void ExecuteDoneDisconnected()
			{
				lock (ExecuteLock)
				{
					ExecuteFail = new ObjectDisposedException("Not connected");
					Monitor.PulseAll(ExecuteLock);
				}
			}

			/// <summary>
			/// Enters ExecuteLock and keeps it until ExecuteFinalize; callbacks for early replies
			/// block on the lock until the waiting thread releases it in Monitor.Wait. A stored
			/// failure and the count are reset for the new run.
			/// </summary>
			internal void ExecuteInit()
			{
				Monitor.Enter(ExecuteLock);
				ExecuteFail = null;
				ExecuteSuccessCount = 0;
			}

			/// <summary>
			/// Example: count 0 and two replies expected gives -2; the first ACK makes it -1, the
			/// second 0, and the loop ends. A NAK or disconnect sets ExecuteFail, and the next
			/// wake-up throws it. A failure stored before the call throws at once.
			/// </summary>
			internal void ExecuteWaitAcksOrThrow(int NumberOfAckNaks)
			{
				ExecuteSuccessCount -= NumberOfAckNaks;
				if (ExecuteFail != null) throw ExecuteFail;
				while (ExecuteSuccessCount < 0)
				{
					if (ExecuteFail != null) throw ExecuteFail;
					Monitor.Wait(ExecuteLock);
				}
			}

			/// <summary>
			/// Adds expected replies without waiting; -ExecuteSuccessCount is then the number still
			/// unanswered, which ExecuteAsyncBacklogLength returns.
			/// </summary>
			internal void ExecuteAsyncPushback(int count)
			{
				ExecuteSuccessCount -= count;
			}

			// Must be called withing lock(ExecuteLock)!!
			internal int ExecuteAsyncBacklogLength()
			{
				return -ExecuteSuccessCount;
			}

			internal void ExecuteFinalize()
			{
				Monitor.Exit(ExecuteLock);
			}

			/// <summary>
			/// Waits for one pulse from any reply, not for a given count, so the caller checks the
			/// backlog again itself. A stored failure is thrown both before and after the wait.
			/// </summary>
			internal void ExecuteAsyncWaitOrThrow()
			{
				if (ExecuteFail != null) throw ExecuteFail;
				Monitor.Wait(ExecuteLock);
				if (ExecuteFail != null) throw ExecuteFail;
			}

			/// <summary>
			/// Together with ExecuteAsyncLock this releases and retakes ExecuteLock; while it is
			/// released, reply callbacks can update the count.
			/// </summary>
			internal void ExecuteAsyncUnlock()
			{
				Monitor.Exit(ExecuteLock);
			}

			internal void ExecuteAsyncLock()
			{
				Monitor.Enter(ExecuteLock);
			}
		}

		/// <summary>
		/// One name=value write to one section; Value is an int or a string.
		/// </summary>
		public class WriteQueueObjectTelnetGeneric : WriteQueueObjectCommonParametersWrite
		{
			internal string Name;
			internal string Section;
			internal object Value;

			/// <summary>
			/// The base part comes first. An int is written as "Integer=" and a string as "String="
			/// through ToHexString.
			/// </summary>
			public override string Serialize()
			{
				return
					base.Serialize() +
					"Section=" + Section + "\n" +
					"Name=" + Name + "\n" +
					(Value is int ? "Integer=" + (Value as int?).Value.ToString() + "\n" : "") +
					(Value is string ? "String=" + (Value as string).ToHexString() + "\n" : "");
			}

			#region Initializers
			public WriteQueueObjectTelnetGeneric()
			{
			}

			public WriteQueueObjectTelnetGeneric(string Name, string Section, string Value, TelnetObject Target, PropertyChangedEventHandler PropertyChangedCallback)
			{
				Init(Name, Section, Value, Target, PropertyChangedCallback);
			}

			public WriteQueueObjectTelnetGeneric(string Name, string Section, int Value, TelnetObject Target, PropertyChangedEventHandler PropertyChangedCallback)
			{
				Init(Name, Section, Value, Target, PropertyChangedCallback);
			}

			/// <summary>
			/// Subscribes the optional callback to this object's PropertyChanged and takes
			/// Description from the target's LookupVariableName, so Target must not be null.
			/// </summary>
			internal void Init(string Name, string Section, object Value, TelnetObject Target, PropertyChangedEventHandler PropertyChangedCallback)
			{
				if (PropertyChangedCallback != null)
					PropertyChanged += PropertyChangedCallback;
				this.Name = Name;
				this.Section = Section;
				this.Value = Value;
				this.Target = Target;
				Description = Target.LookupVariableName(Section, Name, Value);
			}
			#endregion

			/// <summary>
			/// Queues two waiters and sends header and value in one locked step, so no other
			/// writer's lines or waiters can come between them. The wait for both replies happens
			/// outside SectionCacheLock. With no write client both waiters fail at once, and the
			/// wait throws ObjectDisposedException.
			/// </summary>
			protected override void Execute()
			{
				ExecuteInit();
				try
				{
					TelnetObject TTarget = Target as TelnetObject;
					lock (TTarget.SectionCacheLock)
					{
						// Two replies are expected for the header line and the value line sent
						// below.
						TTarget.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						TTarget.AckNakQueue_SectionCacheLocked(Execute_AckNakWaiter);
						TTarget.WriteClient_Send_SectionCacheLocked(Section, Name, Value);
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
		/// A change of host, port and force-connect that goes through the write queue;
		/// TelnetParametersSet shows it as pending before it runs.
		/// </summary>
		public class WriteQueueObjectTelnetParameters : WriteQueueObject
		{
			internal IPAddress Host;
			internal ushort Port;
			internal bool ForceConnect;

			public override string Serialize()
			{
				return
					base.Serialize() +
					ForceConnect.ToString() + "\n" +
					(Host != null ? Host.ToString() : "null") + "\n" +
					Port.ToString() + "\n";
			}

			public WriteQueueObjectTelnetParameters(bool ForceConnect, IPAddress Host, ushort Port, TelnetObject Target)
			{
				this.ForceConnect = ForceConnect;
				this.Host = Host;
				this.Port = Port;
				this.Target = Target;
				Description = "Change Telnet connection parameters";
			}

			/// <summary>
			/// Writes the three values through the private setters on the dispatcher; each setter
			/// that sees a change restarts detection.
			/// </summary>
			protected override void Execute()
			{
				((TelnetObject)Target).eventInvoker.Invoke((Action)delegate
				{
					((TelnetObject)Target).TelnetForceConnect = ForceConnect;
					((TelnetObject)Target).TelnetHost = Host;
					((TelnetObject)Target).TelnetPort = Port;
				});
			}
		}


		/// <summary>
		/// Probes of the current attempt that have not reported back yet.
		/// </summary>
		List<DetectionThread_Probe> DetectionThread_ProbesActive = new List<DetectionThread_Probe>();
		/// <summary>
		/// Probes of earlier attempts, already aborted and still waiting for their finish call
		/// before they are disposed.
		/// </summary>
		List<DetectionThread_Probe> DetectionThread_ProbesOld = new List<DetectionThread_Probe>();
		/// <summary>
		/// Probes that called DetectionThread_Finished since the detection thread last looked.
		/// Probe threads fill it and the detection thread drains it.
		/// </summary>
		List<DetectionThread_Probe> DetectionThread_JustDone = new List<DetectionThread_Probe>();
		/// <summary>
		/// Guards every detection field. The detection thread holds it except while waiting,
		/// calling TelnetSetDevices or installing a probe.
		/// </summary>
		readonly object DetectionThread_MasterLock = new object();
		/// <summary>
		/// The last place that touched the master lock, for reading in a debugger.
		/// </summary>
		string DetectionThread_MasterLock_Debug;
		/// <summary>
		/// Shutdown ends the thread once all probes have finished; Restart abandons the current
		/// attempt and starts over.
		/// </summary>
		bool DetectionThread_Shutdown = false;
		bool DetectionThread_Restart = false;
		/// <summary>
		/// The probe that succeeded and has not yet been taken for installation.
		/// </summary>
		DetectionThread_Probe DetectionThread_Sucess = null;
		/// <summary>
		/// Null while no detection thread runs; DetectionThread_Request_Restart then starts one.
		/// </summary>
		Thread DetectionThread = null;
		/// <summary>
		/// The detection thread disposes each spawned probe only after that probe has been passed
		/// to DetectionThread_Finished.
		/// </summary>
		abstract internal DetectionThread_Probe DetectionThread_SpawnProbe(TelnetObject Parent, IPAddress host, ushort port);
		/// <summary>
		/// Called on the dispatcher. An exception drops the probe, and a new round starts after a
		/// 500 ms pause.
		/// </summary>
		abstract internal void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe);
		/// <summary>
		/// Called on the detection thread after TelnetSetDevices has taken the client. An exception
		/// drops the probe, and detection goes on.
		/// </summary>
		abstract internal void DetectionThread_PostInstallProbe(DetectionThread_Probe Probe);

		/// <summary>
		/// A TcpClient that connects asynchronously, reads into a fixed buffer, splits it on '\n'
		/// and turns each non-empty line into a Command for the subclass's Queue. Any receive or
		/// parse failure ends in RaiseClose.
		/// </summary>
		public abstract class TelnetClient : TcpClient
		{
			#region Public and overrideable stuff

			public bool Successfull;
			private Action<TelnetClient> ProbeFinished;
			private Action<string> ProbeDoLog;
			private int ReceiveBufferOffset = 0;
			/// <summary>
			/// When set, a parse error in the first complete line is ignored; Parse clears the flag
			/// after the first line, empty or not.
			/// </summary>
			protected bool AcceptErrorsInFirstLine = false;

			public struct Command
			{
				public enum CommandType
				{
					Nothing, // a Command that was never filled in
					Null,
					Section,
					ValueInt,
					ValueString,
					Ack,
					Nak
				}
				public CommandType Type;
				public string Name;
				public int ValueInt;
				public string ValueString;
				public byte[] ValueBytes;
				/// <summary>
				/// ValueString is decoded from the bytes as UTF-8, with ASCII as the fallback if
				/// decoding throws; null bytes give a null string.
				/// </summary>
				public Command(CommandType Type, string Name, int ValueInt, byte[] ValueBytes)
				{
					this.Type = Type;
					this.Name = Name;
					this.ValueInt = ValueInt;
					this.ValueBytes = ValueBytes;
					try { this.ValueString = ValueBytes != null ? Encoding.UTF8.GetString(ValueBytes) : null; } catch { this.ValueString = ValueBytes != null ? Encoding.ASCII.GetString(ValueBytes) : null; }
				}
			}

			/// <summary>
			/// Receives each parsed Command on the receive thread, in line order.
			/// </summary>
			protected abstract void Queue(Command Item);

			internal virtual void RaiseConnected()
			{

			}

			// Must only be called once
			internal virtual void RaiseProbeFinished()
			{
				// In the bodies shown here, both this and RaiseClose clear the callbacks after
				// use, so the probe is reported once and later calls do nothing.
				if (ProbeFinished != null)
				{
					ProbeFinished(this);
					ProbeFinished = null;
					ProbeDoLog = null;
				}
			}

			// May be called several times
			internal virtual void RaiseClose()
			{
				if (ProbeFinished != null)
				{
					ProbeFinished(this);
					ProbeFinished = null;
					ProbeDoLog = null;
				}
			}

			internal virtual void RaiseProbeDoLog(string Message)
			{
				if (ProbeDoLog != null)
					ProbeDoLog(Message);
			}
			#endregion

			#region Get/set stuff
			public IPAddress PeerIP { get; internal set; }
			public ushort PeerPort { get; internal set; }
			#endregion

			#region Readonly behaviour
			/// <summary>
			/// Holds received bytes until a '\n' completes a line; a line that fills the whole
			/// buffer closes the connection.
			/// </summary>
			readonly byte[] ReceiveBuffer = new byte[65536];
			#endregion

			/// <summary>
			/// The socket family follows Host, so an IPv6 address gets an IPv6 socket.
			/// </summary>
			internal TelnetClient(IPAddress Host, ushort Port, Action<TelnetClient> ProbeFinished, Action<string> ProbeDoLog)
				: base(Host.AddressFamily)
			{
				this.ProbeFinished = ProbeFinished;
				this.ProbeDoLog = ProbeDoLog;
				PeerIP = Host;
				PeerPort = Port;
			}

			/// <summary>
			/// A failure thrown by BeginConnect itself is logged and reported as a close.
			/// </summary>
			public void Start()
			{
				try
				{
					BeginConnect(PeerIP, PeerPort, new AsyncCallback(ConnectCallback), this);
				}
				catch (Exception ex)
				{
					RaiseProbeDoLog(ex.Message);
					RaiseClose();
				}
			}

			/// <summary>
			/// The subclass hook RaiseConnected runs before the first receive is started. Failure
			/// is logged and closes.
			/// </summary>
			private void ConnectCallback(IAsyncResult ar)
			{
				try
				{
					EndConnect(ar);
					RaiseConnected();
					Client.BeginReceive(ReceiveBuffer, ReceiveBufferOffset, ReceiveBuffer.Length - ReceiveBufferOffset, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
				}
				catch (Exception ex)
				{
					RaiseProbeDoLog(ex.Message);
					RaiseClose();
				}
			}

			/// <summary>
			/// The line's shape decides its kind. "[x]" is a section header, and exactly ACK or NAK
			/// are replies. Otherwise the first '=' at index 1 or later splits name and value:
			/// nothing after it gives Null, a leading quote gives a quoted string that is unescaped
			/// without its quotes, and anything else goes through int.Parse. Examples: gain=5 gives
			/// ValueInt 5; gain= gives Null; gain="a\nb" gives the bytes a, newline, b.
			/// </summary>
			protected virtual void ParseEscapedLine(byte[] input)
			{
				if (input.Length == 0) return;
				if (input[0] == (byte)'[')
				{
					if (input[input.Length - 1] != (byte)']')
						throw new Exception("Section command, not terminated");
					// The label is the UTF-8 text without the brackets, so "[]" gives an empty
					// label.
					Queue(new Command(Command.CommandType.Section, Encoding.UTF8.GetString(input, 1, input.Length - 2), 0, null));
					return;
				}
				else if (input.Length == 3)
				{
					if (input[0] == (byte)'A' && input[1] == (byte)'C' && input[2] == (byte)'K')
					{
						Queue(new Command(Command.CommandType.Ack, "", 0, null));
						return;
					}
					else if (input[0] == (byte)'N' && input[1] == (byte)'A' && input[2] == (byte)'K')
					{
						Queue(new Command(Command.CommandType.Nak, "", 0, null));
						return;
					}
				}
				// A line that starts with '=' has no name and falls through to the throw, as does
				// a line with no '='.
				if (input[0] != '=')
					for (int i = 1; i < input.Length; i++)
						if (input[i] == '=')
						{
							if (i == input.Length - 1)
							{
								Queue(new Command(Command.CommandType.Null, Encoding.UTF8.GetString(input, 0, i), 0, null));
								return;
							}
							else if (input[i + 1] != '"')
							{
								Queue(new Command(Command.CommandType.ValueInt, Encoding.UTF8.GetString(input, 0, i), int.Parse(Encoding.ASCII.GetString(input, i + 1, input.Length - i - 1)), null));
								return;
							}
							else
							{
								if (input[input.Length - 1] != '"')
									throw new Exception("Value command, not terminated");
								// Start i+2 skips '=' and the opening quote, and the count
								// excludes both quotes. Example: n="ab" has '=' at index 1, so
								// bytes 3 and 4 are unescaped.
								Queue(new Command(Command.CommandType.ValueString, Encoding.UTF8.GetString(input, 0, i), 0, TelnetObject.Unescape(input, i + 2, input.Length - i - 3)));
								return;
							}
						}
				throw new Exception("= not found");
			}

			/// <summary>
			/// Each complete line before '\n' goes to ParseEscapedLine and empty lines are skipped;
			/// any unfinished tail then moves to the front of the buffer. Example: "a=1\nb=" (6
			/// bytes) parses "a=1", base_ofs becomes 4, and "b=" stays at offset 0 with
			/// ReceiveBufferOffset 2. A parse error is rethrown with the line text, and
			/// ReceiveCallback turns that into a close.
			/// </summary>
			private void Parse()
			{
				int base_ofs = 0;
				for (int i = base_ofs; i < ReceiveBufferOffset; i++)
				{
					if (ReceiveBuffer[i] == '\n')
					{
						if (i != base_ofs)
						{
							try
							{
								ParseEscapedLine(ReceiveBuffer.Skip(base_ofs).Take(i - base_ofs).ToArray());
							}
							catch (Exception ex)
							{
								string DebugStr = "";
								try { DebugStr = Encoding.ASCII.GetString(ReceiveBuffer.Skip(base_ofs).Take(i - base_ofs).ToArray()); }
								catch { foreach (byte b in ReceiveBuffer.Skip(base_ofs).Take(i - base_ofs)) DebugStr += "\\x" + b.ToString("x2"); }
								if (!AcceptErrorsInFirstLine)
									throw new Exception("Failed to parse: " + DebugStr, ex);
							}
						}

						AcceptErrorsInFirstLine = false;
						base_ofs = i + 1;
					}
				}
				if (base_ofs != 0)
				{
					int newOfs = 0;
					for (int i = base_ofs; i < ReceiveBufferOffset; i++)
						ReceiveBuffer[newOfs++] = ReceiveBuffer[i];
					ReceiveBufferOffset -= base_ofs;
				}
			}

			/// <summary>
			/// Appends received bytes, parses them and re-arms the receive at the new offset. Zero
			/// bytes (peer closed), a full buffer without a line break, a null Client, or any
			/// exception from parsing or Queue all end in RaiseClose.
			/// </summary>
			private void ReceiveCallback(IAsyncResult ar)
			{
				try
				{
					if (Client == null)
					{
						RaiseClose();
						return;
					}
					int bytesReceived = Client.EndReceive(ar);
					if (bytesReceived == 0)
						throw new Exception("Connection lost");
					ReceiveBufferOffset += bytesReceived;
					Parse();
					if (ReceiveBufferOffset == ReceiveBuffer.Length)
						throw new Exception("ReceiveBuffer is full");
					if (Client == null)
					{
						RaiseClose();
						return;
					}
					Client.BeginReceive(ReceiveBuffer, ReceiveBufferOffset, ReceiveBuffer.Length - ReceiveBufferOffset, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
				}
				catch
				{
					RaiseClose();
				}
			}

		}

		/// <summary>
		/// Owns its client until StealClient takes it; Dispose closes a client it still owns. Abort
		/// is called under DetectionThread_MasterLock.
		/// </summary>
		public abstract class DetectionThread_Probe : IDisposable
		{
			internal TelnetClient Client;
			public bool Successfull;
			public abstract void Abort();

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			~DetectionThread_Probe()
			{
				Dispose(false);
			}

			/// <summary>
			/// After this, Dispose no longer closes the client, so the installed connection
			/// survives disposal of the probe.
			/// </summary>
			public virtual TelnetClient StealClient()
			{
				TelnetClient ret = Client;
				Client = null;
				return ret;
			}

			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (Client != null)
					{
						try { Client.Close(); }
						catch { }
						Client = null;
					}
				}
			}
		}

		/// <summary>
		/// Called by a probe when it ends, from any thread. It only adds the probe to JustDone and
		/// wakes the detection thread, which does the bookkeeping and disposal. A probe in neither
		/// list throws KeyNotFoundException.
		/// </summary>
		internal void DetectionThread_Finished(DetectionThread_Probe Probe)
		{
			lock (DetectionThread_MasterLock)
			{
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitList LOCK " + Environment.StackTrace;
				if (!DetectionThread_ProbesActive.Contains(Probe) && !DetectionThread_ProbesOld.Contains(Probe))
					throw new KeyNotFoundException("Invalid Probe");
				DetectionThread_JustDone.Add(Probe);
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitList PRE-PULSE " + Environment.StackTrace;
				Monitor.PulseAll(DetectionThread_MasterLock);
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitList UNLOCK " + Environment.StackTrace;
			}
		}

		/// <summary>
		/// The caller holds DetectionThread_MasterLock. It waits until the current probes have all
		/// finished or one has succeeded, or until a restart or shutdown is requested. Finished
		/// probes leave their list, and late finishers from ProbesOld are removed too.
		/// </summary>
		private void DetectionThreadHelper_WaitList()
		{
			while (DetectionThread_ProbesActive.Count() != 0 && DetectionThread_Sucess == null)
			{
				if (DetectionThread_Restart || DetectionThread_Shutdown)
					break;

				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitList PRE-WAIT " + Environment.StackTrace;
				Monitor.Wait(DetectionThread_MasterLock);
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitList POST-WAIT " + Environment.StackTrace;
				foreach (DetectionThread_Probe i in DetectionThread_JustDone)
				{
					if (DetectionThread_ProbesActive.Contains(i))
					{
						if (i.Successfull)
							DetectionThread_Sucess = i;
						DetectionThread_ProbesActive.Remove(i);
					}
					else if (DetectionThread_ProbesOld.Contains(i))
						DetectionThread_ProbesOld.Remove(i);
					else
						throw new Exception("Unknown object in DetectionThread_JustDone list");
					// Every finished probe is disposed except the one now held as the success.
					if (DetectionThread_Sucess != i)
						i.Dispose();
				}
				DetectionThread_JustDone.Clear();
			}
		}

		/// <summary>
		/// Waits until both the current and the old lists are empty, aborting old probes again each
		/// round and waking at least every 500 ms. With ignore_flags false it returns early on
		/// restart or shutdown. Shutdown passes true, so the thread does not end while probes are
		/// still listed. Every finished probe is disposed here, including successful ones.
		/// </summary>
		private void DetectionThreadHelper_WaitListEmpty(bool ignore_flags)
		{
			while (DetectionThread_ProbesActive.Count() != 0 || DetectionThread_ProbesOld.Count() != 0)
			{
				foreach (DetectionThread_Probe i in DetectionThread_ProbesOld)
					i.Abort();
				if (!ignore_flags && (DetectionThread_Restart || DetectionThread_Shutdown))
					break;

				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitListEmpty PRE-WAIT " + Environment.StackTrace;
				Monitor.Wait(DetectionThread_MasterLock, 500);
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper_WaitListEmpty POST-WAIT " + Environment.StackTrace;
				foreach (DetectionThread_Probe i in DetectionThread_JustDone)
				{
					if (DetectionThread_ProbesActive.Contains(i))
						DetectionThread_ProbesActive.Remove(i);
					else if (DetectionThread_ProbesOld.Contains(i))
						DetectionThread_ProbesOld.Remove(i);
					else
						throw new Exception("Unknown object in DetectionThread_JustDone list");
					i.Dispose();
				}
				DetectionThread_JustDone.Clear();
			}
		}

		/// <summary>
		/// Ignored after shutdown. Drops a success that has not been installed, sets the restart
		/// flag, starts the detection thread if none runs, and wakes it from any wait. Setting
		/// changes and ClientOnClose call it.
		/// </summary>
		internal void DetectionThread_Request_Restart()
		{
			lock (DetectionThread_MasterLock)
			{
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Restart LOCK";
				if (DetectionThread_Shutdown)
					return;
				if (DetectionThread_Sucess != null)
				{
					DetectionThread_Sucess.Dispose();
					DetectionThread_Sucess = null;
				}
				DetectionThread_Restart = true;
				if (DetectionThread == null)
				{
					DetectionThread = new Thread(DetectionThreadHelper);
					DetectionThread.Name = "Detection thread";
					DetectionThread.Start();
				}
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Restart PRE-PULSE";
				Monitor.PulseAll(DetectionThread_MasterLock);
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Restart UNLOCK";
			}
		}

		/// <summary>
		/// Sets both flags so every wait loop exits; the thread then waits for all probes and ends.
		/// No thread is started if none runs.
		/// </summary>
		internal void DetectionThread_Request_Shutdown()
		{
			lock (DetectionThread_MasterLock)
			{
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Shutdown LOCK";
				if (DetectionThread_Sucess != null)
				{
					DetectionThread_Sucess.Dispose();
					DetectionThread_Sucess = null;
				}
				DetectionThread_Restart = true;
				DetectionThread_Shutdown = true;
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Shutdown PRE-PULSE";
				Monitor.PulseAll(DetectionThread_MasterLock);
				DetectionThread_MasterLock_Debug = "DetectionThread_Request_Shutdown UNLOCK";
			}
		}

		#region DetectionThread thread object helper methods

		/// <summary>
		/// Returns copies of the lists and the pending success, taken under the lock. When the
		/// lists are null (the thread has ended), empty lists are returned.
		/// </summary>
		public virtual void DetectionThread_PollStatus(out List<DetectionThread_Probe> ProbesActive, out List<DetectionThread_Probe> ProbesOld, out List<DetectionThread_Probe> ProbesJustDone, out DetectionThread_Probe Success)
		{
			lock (DetectionThread_MasterLock)
			{
				DetectionThread_MasterLock_Debug = "DetectionThread_PollStatus LOCK " + Environment.StackTrace;
				if (DetectionThread_ProbesActive != null)
				{
					ProbesActive = DetectionThread_ProbesActive.ToList();
					ProbesOld = DetectionThread_ProbesOld.ToList();
					ProbesJustDone = DetectionThread_JustDone.ToList();
					Success = DetectionThread_Sucess;
				}
				else
				{
					ProbesActive = new List<DetectionThread_Probe>();
					ProbesOld = new List<DetectionThread_Probe>();
					ProbesJustDone = new List<DetectionThread_Probe>();
					Success = DetectionThread_Sucess;
				}
				DetectionThread_MasterLock_Debug = "DetectionThread_PollStatus UNLOCK " + Environment.StackTrace;
			}
		}

		/// <summary>
		/// Main loop of the detection thread. Each round drops the current device, aborts running
		/// probes into the old list, and then probes either the forced host alone, or the last good
		/// host and, failing that, every autodetected address on port 23. Without a success it
		/// waits 500 ms and starts over. With one it installs it and, once no probes are left, ends
		/// unless a restart came in meanwhile.
		/// </summary>
		private void DetectionThreadHelper()
		{
			try
			{
				DetectionThread_ProbesActive = new List<DetectionThread_Probe>();
				DetectionThread_ProbesOld = new List<DetectionThread_Probe>();
				DetectionThread_JustDone = new List<DetectionThread_Probe>();

				Monitor.Enter(DetectionThread_MasterLock);
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper ENTER top";
				while (true)
				{
					DetectionThread_MasterLock_Debug = "DetectionThreadHelper EXIT head of loop";
					Monitor.Exit(DetectionThread_MasterLock);
					TelnetSetDevices(null); // Does lock(telnetDeviceLock) what could) deadlock when inside DetectionThread_MasterLock
					Monitor.Enter(DetectionThread_MasterLock);
					DetectionThread_MasterLock_Debug = "DetectionThreadHelper ENTER head of loop";
					// Aborted probes move to ProbesOld, so their late finish calls are kept apart
					// from the new attempt's probes.
					foreach (DetectionThread_Probe i in DetectionThread_ProbesActive)
						i.Abort();
					DetectionThread_ProbesOld.AddRange(DetectionThread_ProbesActive);
					DetectionThread_ProbesActive.Clear();
					if (DetectionThread_Shutdown)
					{
						// Shutdown waits for every probe regardless of the flags, then leaves the
						// loop.
						DetectionThreadHelper_WaitListEmpty(true);
						break;
					}
					DetectionThread_Restart = false;
					DetectionThread_Probe this_probe;
					bool Detected = false;
					// Forced mode probes only ___TelnetHost; with a null host nothing is probed
					// and the loop waits 500 ms.
					if (___TelnetForceConnect)
					{
						if (___TelnetHost == null)
							DetectionThread_DoLog("Initiate detection to (forced host) [null]:" + ___TelnetPort.ToString());
						else
						{
							DetectionThread_DoLog("Initiate detection to (forced host) [" + ___TelnetHost.ToString() + "]:" + ___TelnetPort.ToString());
							this_probe = DetectionThread_SpawnProbe(this, ___TelnetHost, ___TelnetPort);
							DetectionThread_ProbesActive.Add(this_probe);
							DetectionThreadHelper_WaitList();
							// A restart during the wait starts the round again with the current
							// settings.
							if (DetectionThread_Restart || DetectionThread_Shutdown)
								continue;
							Detected = DetectionThread_Sucess != null;
						}
					}
					else
					{
						if (TelnetLastHost != null)
						{
							DetectionThread_DoLog("Initiate detection to (last successfull host) [" + TelnetLastHost.ToString() + "]:" + TelnetLastPort.ToString());
							this_probe = DetectionThread_SpawnProbe(this, TelnetLastHost, TelnetLastPort);
							DetectionThread_ProbesActive.Add(this_probe);
							DetectionThreadHelper_WaitList();
							if (DetectionThread_Restart || DetectionThread_Shutdown)
								continue;
							Detected = DetectionThread_Sucess != null;
						}
						if (!Detected)
						{
							// The address list is locked while it is read. All probes are spawned
							// before one WaitList covers them, so they run at the same time.
							List<IPAddress> adds = EmnemaIPs;
							if (adds != null)
							{
								lock (adds)
								{
									foreach (IPAddress EmnemaIp in adds)
									{
										DetectionThread_DoLog("Initiate detection to (autodetected address) [" + EmnemaIp.ToString() + "]:23");
										DetectionThread_ProbesActive.Add(DetectionThread_SpawnProbe(this, EmnemaIp, 23));
										// On macOS and Unix every address is also tried once per
										// network interface, with that interface's index passed as
										// the scope id; interfaces that throw are skipped.
										if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
										{
											foreach (NetworkInterface netintf in NetworkInterface.GetAllNetworkInterfaces())
											{
												try
												{
													IPInterfaceProperties ipp = netintf.GetIPProperties();
													IPAddress ip = null;
													if (EmnemaIp.AddressFamily == AddressFamily.InterNetwork)
														ip = new IPAddress(EmnemaIp.GetAddressBytes(), IPAddress.HostToNetworkOrder(ipp.GetIPv4Properties().Index));
													else if (EmnemaIp.AddressFamily == AddressFamily.InterNetworkV6)
														ip = new IPAddress(EmnemaIp.GetAddressBytes(), ipp.GetIPv6Properties().Index);
													DetectionThread_DoLog("Initiate detection to (autodetected address) [" + ip.ToString() + "]:23");
													DetectionThread_ProbesActive.Add(DetectionThread_SpawnProbe(this, ip, 23));
												}
												catch { } // ignore interfaces with no IP properties and such
											}
										}
										else if (EmnemaIp.AddressFamily == AddressFamily.InterNetworkV6 && (EmnemaIp.IsIPv6LinkLocal || EmnemaIp.IsIPv6SiteLocal))
										{
											// On Windows, interface indeces does not work if coming from other machines than locally.
											foreach (NetworkInterface netintf in NetworkInterface.GetAllNetworkInterfaces())
											{
												try
												{
													// Only link-local and site-local IPv6 addresses get
													// one extra probe per interface, scoped to that
													// interface.
													IPInterfaceProperties ipp = netintf.GetIPProperties();
													IPAddress ip = null;
													ip = new IPAddress(EmnemaIp.GetAddressBytes(), ipp.GetIPv6Properties().Index);
													DetectionThread_DoLog("Initiate detection to (autodetected address) [" + ip.ToString() + "]:23");
													DetectionThread_ProbesActive.Add(DetectionThread_SpawnProbe(this, ip, 23));
												}
												catch { } // ignore interfaces with no IP properties and such
											}
										}
									}
								}
							}
							// WaitList returns as soon as one probe succeeds. The others stay
							// listed and are aborted at the next round, or drained by
							// WaitListEmpty after install.
							DetectionThreadHelper_WaitList();
							Detected = DetectionThread_Sucess != null;
						}
					}

					if (!Detected)
					{
						DetectionThread_MasterLock_Debug = "DetectionThreadHelper BEFORE WAIT, end of loop";
						Monitor.Wait(DetectionThread_MasterLock, 500);
						DetectionThread_MasterLock_Debug = "DetectionThreadHelper AFTER WAIT, end of loop";
						continue;
					}

					// The success leaves the shared field before the lock is released, so a
					// restart request during install cannot dispose it.
					DetectionThread_Probe DetectionThread_Sucess_Copy = DetectionThread_Sucess;
					DetectionThread_Sucess = null;
					DetectionThread_DoLog("Detection successfull. Installing [" + DetectionThread_Sucess_Copy.Client.PeerIP.ToString() + "]:" + DetectionThread_Sucess_Copy.Client.PeerPort.ToString());
					DetectionThread_MasterLock_Debug = "DetectionThreadHelper EXIT, detect successfull";
					Monitor.Exit(DetectionThread_MasterLock);
					Exception InstallException = null;
					// The pre-install step runs on the dispatcher, and its exception is carried
					// back in InstallException.
					eventInvoker.Invoke((Action)delegate
					{
						try { DetectionThread_PreInstallProbe(DetectionThread_Sucess_Copy); }
						catch (Exception ex) { InstallException = ex; }
					});
					if (InstallException != null)
					{ // Pre-install error. Resume successful but failed pre-install probe
						Monitor.Enter(DetectionThread_MasterLock);
						DetectionThread_MasterLock_Debug = "DetectionThreadHelper ENTER pre install, successfull";
						DetectionThread_DoLog("Pre Installation failed: " + InstallException.Message);
						DetectionThread_MasterLock_Debug = "DetectionThreadHelper BEFORE WAIT pre install";
						// After a failed install the probe is dropped after a 500 ms pause, and
						// the loop starts a new round.
						Monitor.Wait(DetectionThread_MasterLock, 500);
						DetectionThread_MasterLock_Debug = "DetectionThreadHelper AFTER WAIT pre install";
						DetectionThread_Sucess_Copy.Dispose();
						DetectionThread_Sucess_Copy = null;
					}
					else
					{ // Pre-install successful
						// Runs without the master lock, as at the loop head.
						TelnetSetDevices(DetectionThread_Sucess_Copy.Client);
						try { DetectionThread_PostInstallProbe(DetectionThread_Sucess_Copy); }
						catch (Exception ex) { InstallException = ex; }
						if (InstallException != null)
						{ // Install error. Resume successful but failed install
							Monitor.Enter(DetectionThread_MasterLock);
							DetectionThread_MasterLock_Debug = "DetectionThreadHelper ENTER post install, success";
							DetectionThread_DoLog("Post Installation failed: " + InstallException.Message);
							DetectionThread_MasterLock_Debug = "DetectionThreadHelper BEFORE WAIT post install";
							Monitor.Wait(DetectionThread_MasterLock, 500);
							DetectionThread_MasterLock_Debug = "DetectionThreadHelper AFTER WAIT post install";
							DetectionThread_Sucess_Copy.Dispose();
							DetectionThread_Sucess_Copy = null;
						}
						else
						{ // Install successful
							// Disposing the probe closes its client unless the post-install step
							// took the client with StealClient.
							DetectionThread_Sucess_Copy.Dispose();
							DetectionThread_Sucess_Copy = null;
							Monitor.Enter(DetectionThread_MasterLock);
							DetectionThread_MasterLock_Debug = "DetectionThreadHelper ENTER post install, failed";
							DetectionThread_DoLog("Installation complete");
							DetectionThreadHelper_WaitListEmpty(false);
							// The thread ends when no restart or shutdown arrived; otherwise the
							// loop drops the device and detects again.
							if (!(DetectionThread_Restart || DetectionThread_Shutdown))
								break;
						}
					}
				}
				if (DetectionThread_ProbesActive.Count() != 0)
					throw new Exception("DetectionThread_ProbesOld.Count is non-zero");
				if (DetectionThread_ProbesOld.Count() != 0)
					throw new Exception("DetectionThread_ProbesOld.Count is non-zero");
				if (DetectionThread_JustDone.Count() != 0)
					throw new Exception("DetectionThread_JustDone.Count is non-zero");
				// Null lists tell DetectionThread_PollStatus that no thread runs.
				DetectionThread_ProbesActive = null;
				DetectionThread_ProbesOld = null;
				DetectionThread_JustDone = null;
				if (DetectionThread_Sucess != null)
				{
					DetectionThread_Sucess.Dispose();
					DetectionThread_Sucess = null;
				}

				// Cleared under the lock, so a restart request after this point starts a new
				// thread.
				DetectionThread = null;
				DetectionThread_MasterLock_Debug = "DetectionThreadHelper EXIT (last)";
				Monitor.Exit(DetectionThread_MasterLock);
			}
			catch (Exception)
			{
				if (Debugger.IsAttached) Debugger.Break();
				// The thread ends here: the master lock is released and DetectionThread cleared,
				// so a later restart starts a new thread instead of waiting on a dead one.
				if (!Monitor.IsEntered(DetectionThread_MasterLock))
					Monitor.Enter(DetectionThread_MasterLock);
				DetectionThread = null;
				Monitor.Exit(DetectionThread_MasterLock);
			}
		}
		#endregion

		#region Firmware upload ("upload": state, log; written: name, size, data, done, cancel), for the devices that are a FirmwareUpload.IFirmwareUpload
		/// <summary>
		/// The state number last reported by the unit through ValueDeserializer_Upload.
		/// </summary>
		private int UploadDeviceState;
		/// <summary>
		/// WeUpload is set while our upload thread runs; UploadCancel is read before each chunk.
		/// </summary>
		private bool WeUpload, UploadCancel;
		private string _FirmwareUploadExecutionLog = "", _FirmwareUploadFileLog = "";
		/// <summary>
		/// Content bytes per "data" write; each chunk becomes 8192 hex characters.
		/// </summary>
		private const int UploadChunk = 4096;

		/// <summary>
		/// Our own upload shows as WeUpload; otherwise the unit's state: 0 idle, 1 another client
		/// uploads, 2 executing the uploaded file.
		/// </summary>
		public FirmwareUpload.State FirmwareUploadState
		{
			get
			{
				// Example: with no upload of ours and the unit reporting 2, the state is
				// Executing; any value other than 1 or 2 reads as Idle.
				if (WeUpload) return FirmwareUpload.State.WeUpload;
				return UploadDeviceState == 1 ? FirmwareUpload.State.NotUsUpload : UploadDeviceState == 2 ? FirmwareUpload.State.Executing : FirmwareUpload.State.Idle;
			}
		}
		public string FirmwareUploadExecutionLog => _FirmwareUploadExecutionLog;
		public string FirmwareUploadFileLog => _FirmwareUploadFileLog;

		/// <summary>
		/// Runs on the dispatcher.
		/// </summary>
		internal void ValueDeserializer_Upload(string Name, object Value)
		{
			// A non-int state counts as 0, which is Idle. The log is notified only when its text
			// changes, with null treated as empty.
			if (Name == "state")
			{
				UploadDeviceState = (Value as int?) ?? 0;
				NotifyPropertyChanged("FirmwareUploadState");
			}
			else if (Name == "log" && _FirmwareUploadExecutionLog != ((Value as string) ?? ""))
			{
				_FirmwareUploadExecutionLog = (Value as string) ?? "";
				NotifyPropertyChanged("FirmwareUploadExecutionLog");
			}
		}

		/// <summary>
		/// Appends through Invoke, one notification per line.
		/// </summary>
		private void UploadLog(string Line)
		{
			Invoke("Firmware upload log", () =>
			{
				_FirmwareUploadFileLog += Line + "\n";
				NotifyPropertyChanged("FirmwareUploadFileLog");
			});
		}

		/// <summary>
		/// Sends the .bin at once, outside the write queue, as hex in chunks of UploadChunk bytes,
		/// each acknowledged before the next; "done" asks the unit to run it.
		/// </summary>
		public void FirmwareUploadFile(byte[] Content, string Filename)
		{
			// Ignored while an upload of ours runs; the flag and the cleared log are set before
			// the thread starts.
			if (WeUpload) return;
			WeUpload = true;
			UploadCancel = false;
			_FirmwareUploadFileLog = "";
			NotifyPropertyChanged("FirmwareUploadState");
			Thread thread = new Thread(() =>
			{
				try
				{
					UploadLog("Uploading " + System.IO.Path.GetFileName(Filename) + " (" + Content.Length.ToString() + " bytes)");
					// Each write runs through ExecuteDirect; if one throws, the catch logs "Upload
					// failed" and the remaining steps are skipped.
					new WriteQueueObjectTelnetGeneric("name", "upload", System.IO.Path.GetFileName(Filename), this, null).ExecuteDirect();
					new WriteQueueObjectTelnetGeneric("size", "upload", Content.Length, this, null).ExecuteDirect();
					// Example: 10000 bytes go out as chunks of 4096, 4096 and 1808.
					for (int Offset = 0; Offset < Content.Length; Offset += UploadChunk)
					{
						// Cancel is checked only before each chunk, so a cancel that arrives after
						// the last chunk still sends "done".
						if (UploadCancel)
						{
							new WriteQueueObjectTelnetGeneric("cancel", "upload", 1, this, null).ExecuteDirect();
							UploadLog("Cancelled");
							return;
						}
						// BitConverter gives text like "0A-FF"; with the dashes removed, each byte
						// is two uppercase hex digits.
						string Hex = BitConverter.ToString(Content, Offset, Math.Min(UploadChunk, Content.Length - Offset)).Replace("-", "");
						new WriteQueueObjectTelnetGeneric("data", "upload", Hex, this, null).ExecuteDirect();
					}
					new WriteQueueObjectTelnetGeneric("done", "upload", 1, this, null).ExecuteDirect();
					UploadLog("Upload complete");
				}
				catch (Exception ex)
				{
					UploadLog("Upload failed: " + ex.Message);
				}
				finally
				{
					// Cleared in every outcome, so a new upload can start.
					Invoke("Firmware upload done", () => { WeUpload = false; NotifyPropertyChanged("FirmwareUploadState"); });
				}
			});
			thread.Name = "Firmware upload";
			thread.Start();
		}

		public void FirmwareUploadCancel()
		{
			UploadCancel = true;
		}
		#endregion

		#region Escape string parser
		/// <summary>
		/// Escapes the UTF-8 bytes: newline becomes \n, a quote or backslash gets a leading
		/// backslash, bytes 32 to 127 stay as they are, and every other byte becomes \x with two
		/// uppercase hex digits. Example: "é" gives \xC3\xA9, and a tab gives \x09.
		/// </summary>
		public static string EscapeString(string Source)
		{
			return EscapeString(Encoding.UTF8.GetBytes(Source));
		}
		public static string EscapeString(byte[] Source)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Source)
			{
				if (b == 10)
					sb.Append("\\n");
				else if (b == 34)
					sb.Append("\\\"");
				else if (b == 92)
					sb.Append("\\\\");
				else if (b >= 32 && b <= 127)
					sb.Append((char)b);
				else
				{
					sb.Append("\\x");
					if (b < 16) sb.Append('0');
					sb.Append(Convert.ToString(b, 16).ToUpper());
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// Two passes over the same range: the first counts output bytes to size the array, and the
		/// second fills it. \", \n, \r, \t and \x with two hex digits are decoded; any other
		/// escaped byte is copied as itself, so \\ gives one backslash. Example: a\tb gives three
		/// bytes, and \x0A gives byte 10.
		/// </summary>
		public static byte[] Unescape(byte[] line, int offset, int count)
		{
			// First, count the bytes
			int bytelen = 0;
			for (int i = offset; i < offset + count; )
			{
				bytelen++;
				if (line[i] == '\\')
				{
					i++;
					if (line[i] == 'x')
					{
						i += 3;
						if (i > line.Length)
							throw new Exception("escaped string ends in escape-sequence");
					}
					else
					{
						i++;
						if (i > line.Length)
							throw new Exception("escaped string ends in escape");
					}
				}
				else
					i++;
			}

			// Then parse it into the array
			byte[] ret = new byte[bytelen];
			// The counter is reused as the write position for the second pass.
			bytelen = 0;
			for (int i = offset; i < offset + count; )
				if (line[i] == '\\')
				{
					i++;
					switch (line[i])
					{
						case (byte)'\"':
							ret[bytelen++] = (byte)'\"';
							i++;
							break;
						case (byte)'n':
							ret[bytelen++] = (byte)'\n';
							i++;
							break;
						case (byte)'r':
							ret[bytelen++] = (byte)'\r';
							i++;
							break;
						case (byte)'t':
							ret[bytelen++] = (byte)'\t';
							i++;
							break;
						case (byte)'x':
							ret[bytelen++] = (byte)((line[i + 1].Unhex() << 4) | (line[i + 2].Unhex()));
							i += 3;
							break;
						default:
							ret[bytelen++] = line[i];
							i++;
							break;
					}
				}
				else
				{
					ret[bytelen++] = line[i];
					i++;
				}

			return ret;
		}
		#endregion


		/// <summary>
		/// A queued write that applies a loaded settings file by calling its Commit when the queue
		/// runs it.
		/// </summary>
		public class WriteQueueObjectLoadFileData : WriteQueueObject
		{
			public SaveFileData Data { internal get; set; }

			public WriteQueueObjectLoadFileData(SaveFileData Data, TelnetObject Target)
			{
				this.Data = Data;
				this.Target = Target;
				Description = "Load settings file";
			}

			protected override void Execute()
			{
				Data.Commit();
			}

		}

		/// <summary>
		/// Model of a settings file: sections of items, where each item can belong to several
		/// Include groups. Toggling a group sets its items' user choices, the items recompute their
		/// line flags, sections combine their items' flags, and GenerateLines rebuilds the list
		/// shown. The base Commit throws.
		/// </summary>
		public class SaveFileData : ICloneable
		{
			#region Load/Save postprocessing functions
			public virtual void Commit()
			{
				throw new NotImplementedException("SaveFileData.Commit() is not implemented");
			}
			#endregion

			#region LoadFile helper methods
			/// <summary>
			/// Includes every group flagged DefaultLoad and leaves the others as they are;
			/// ApplyDefaultSave does the same for DefaultSave.
			/// </summary>
			public void ApplyDefaultLoad()
			{
				foreach (Include i in _Includes)
					if ((i.Flags & Include.eFlags.DefaultLoad) != 0)
						i.Included = true;
			}

			public void ApplyDefaultSave()
			{
				foreach (Include i in _Includes)
					if ((i.Flags & Include.eFlags.DefaultSave) != 0)
						i.Included = true;
			}
			#endregion
			#region Structs
			public enum eSaveLoad { Load = 1, Save = 2 }
			public enum eAccess { ReadOnly, MaybeReadWrite, ReadWrite }
			/// <summary>
			/// Flags per line. The Can bits say the line is in a normal or an advanced group;
			/// Included and IncludedAdvanced say the user chose it there.
			/// </summary>
			[Flags]
			public enum eIncluded { Included = 1, IncludedAdvanced = 2, CanInclude = 4, CanIncludedAdvanced = 8 }
			#endregion

			#region Readonly behaviour
			readonly ObservableCollection<Line> _Lines = new ObservableCollection<Line>();
			readonly List<Include> _Includes = new List<Include>();
			#endregion

			#region Get/set stuff
			public eSaveLoad SaveLoad { get; internal set; }
			#endregion

			public SaveFileData(eSaveLoad _SaveLoad)
			{
				this.SaveLoad = _SaveLoad;
			}

			/// <summary>
			/// Rebuilds groups and sections in Target by label, and adds each copied item to the
			/// target groups with the same labels. A group joins Target's list only when its first
			/// item is added. RefreshIncluded then recomputes each group's state from the copied
			/// item choices, and GenerateLines builds the target's lines.
			/// </summary>
			internal void ClonePopulate(SaveFileData Target)
			{
				Dictionary<string, Include> TargetIncludes = new Dictionary<string, Include>();
				foreach (Include i in _Includes)
				{
					Include refIc = new Include(Target, (string)i.Label, i.Flags, i.Priority);
					refIc.Freeze();
					refIc.Included = i.Included;
					refIc.Thaw();
					TargetIncludes[(string)refIc.Label] = refIc;
				}
				foreach (KeyValuePair<string, Section> i in Sections)
				{
					Section newSec = new Section((string)i.Value.Label, i.Value.Priority);
					foreach (ItemValue j in i.Value.Items)
					{
						ItemValue newItem = new ItemValue(newSec, j);
						foreach (Include k in j.GetIncludedInList())
							newItem.AddToIncludedIn(TargetIncludes[(string)k.Label]);
					}
					Target.Sections.Add(i.Key, newSec);
					newSec.UpdateIncluded();
				}
				Target.RefreshIncluded();
				Target.GenerateLines();

			}
			/// <summary>
			/// Creates a base SaveFileData with the same SaveLoad and fills it through
			/// ClonePopulate.
			/// </summary>
			public virtual object Clone()
			{
				SaveFileData New = new SaveFileData(SaveLoad);
				ClonePopulate(New);
				return New;
			}

			#region Lines handling
			/// <summary>
			/// One displayed line: a fixed text and its inclusion flags, with change notification
			/// for the view.
			/// </summary>
			public class Line : INotifyPropertyChanged
			{
				public string Text { get; private set; }
				public eIncluded _Included = 0;
				public eIncluded Included { get { return _Included; } set { if (_Included != value) { _Included = value; NotifyPropertyChanged("Included"); } } }

				public Line(string Text, eIncluded Included)
				{
					this.Text = Text;
					this.Included = Included;
				}

				#region INotifyPropertyChanged Members
				public event PropertyChangedEventHandler PropertyChanged;
				protected void NotifyPropertyChanged(String propertyName)
				{
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
				#endregion
			}

			/// <summary>
			/// All groups are frozen before any Refresh. Frozen groups ignore writes to Included,
			/// so notifications raised during the pass cannot push a value back into the items.
			/// </summary>
			internal void RefreshIncluded()
			{
				foreach (Include Ic in _Includes)
					Ic.Freeze();
				foreach (Include Ic in _Includes)
					Ic.Refresh();
				foreach (Include Ic in _Includes)
					Ic.Thaw();
			}

			#endregion

			#region Lines, GUI/external part of them
			public ObservableCollection<Line> Lines { get { return _Lines; } }
			ListCollectionView _RealIncludes = null;
			/// <summary>
			/// Created on first read and sorted by the groups themselves (a null property name
			/// sorts on the items, so Include.CompareTo decides). Advanced groups are hidden unless
			/// Advanced is on. Later reads refresh the view.
			/// </summary>
			public ListCollectionView Includes
			{
				get
				{
					if (_RealIncludes == null)
					{
						ListCollectionView newView = new ListCollectionView(_Includes);
						newView.SortDescriptions.Add(new SortDescription(null, ListSortDirection.Ascending));
						_RealIncludes = newView;
						_RealIncludes.Filter = IncludeFilter;
					}
					else
						_RealIncludes.Refresh();
					return _RealIncludes;
				}
			}
			private bool IncludeFilter(Object obj)
			{
				return _Advanced || (((Include)obj).Flags & Include.eFlags.Advanced) == 0;
			}
			bool _Advanced = false;
			/// <summary>
			/// Write-only. A change rebuilds Lines and refilters the group view.
			/// </summary>
			public bool Advanced
			{
				set
				{
					if (_Advanced == value) return;
					_Advanced = value;
					GenerateLines();
					if (_RealIncludes != null)
						_RealIncludes.Refresh();
				}
			}
			#endregion
			#region Includes class
			/// <summary>
			/// A named group of items toggled as a whole. Included is true when all its items are
			/// chosen, false when none are, and null when mixed.
			/// </summary>
			public class Include : IComparable, INotifyPropertyChanged
			{
				readonly SaveFileData Parent;

				#region INotifyPropertyChanged Members
				public event PropertyChangedEventHandler PropertyChanged;
				protected void NotifyPropertyChanged(String propertyName)
				{
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
				#endregion

				[Flags]
				public enum eFlags
				{
					DefaultNever = 0,
					DefaultLoad = 1,
					DefaultSave = 2,
					Advanced = 4,
				}

				bool? _Included = false;
				public bool? Included
				{
					get { return _Included; }
					set
					{
						// Writes are ignored while frozen; Freeze below also blocks re-entry while
						// the items update.
						if (Frozen > 0)
							return;
						if (value != _Included)
						{
							Freeze();
							// Setting null counts as false.
							if (value == null) value = false;
							_Included = value;
							// An advanced group sets each item's advanced choice and a normal
							// group the normal choice; RefreshIncluded then updates every group
							// sharing those items.
							foreach (ItemValue i in Items)
								if ((Flags & eFlags.Advanced) != 0)
									i.IncludedAdvancedByUser = value.Value;
								else
									i.IncludedByUser = value.Value;
							Parent.RefreshIncluded();
							Thaw();
						}

					}
				}
				int Frozen = 0;
				public void Freeze()
				{
					Frozen++;
				}
				/// <summary>
				/// Example: 3 items with 2 chosen gives null, 0 chosen gives false, and 3 gives
				/// true. A group with no items reads false.
				/// </summary>
				internal void Refresh()
				{
					int numTrue = 0;
					int numTotal = 0;
					foreach (ItemValue i in Items)
					{
						numTotal++;
						if ((Flags & eFlags.Advanced) != 0)
						{ if (i.IncludedAdvancedByUser) numTrue++; }
						else
						{ if (i.IncludedByUser) numTrue++; }
					}
					bool? NewValue;
					if (numTrue == 0)
						NewValue = false;
					else if (numTrue == numTotal)
						NewValue = true;
					else
						NewValue = null;
					if (_Included != NewValue)
					{
						_Included = NewValue;
						NotifyPropertyChanged("Included");
					}
				}
				public void Thaw()
				{
					Frozen--;
				}

				public Include SortOnMe { get { return this; } }
				public AlphaString Label { get; private set; }
				public eFlags Flags { get; private set; }
				public int Priority { get; private set; }

				readonly List<ItemValue> Items = new List<ItemValue>();

				public Include(SaveFileData _Parent, string _Label, eFlags _Flags, int _Priority)
				{
					Label = new AlphaString(_Label);
					Flags = _Flags;
					Parent = _Parent;
					Priority = _Priority;
				}

				/// <summary>
				/// The group joins the parent's list only when it gets its first item.
				/// </summary>
				public void ItemValueAdded(ItemValue Item)
				{
					if (Items.Count == 0)
						Parent._Includes.Add(this);
					Items.Add(Item);
				}

				#region IComparable Members
				/// <summary>
				/// Higher Priority sorts first, then by label. Example: this 5, that 1 gives 1 - 5
				/// = -4, so this comes first. Section and ItemValue order the same way.
				/// </summary>
				public int CompareTo(object obj)
				{
					Include that = obj as Include;
					if (that.Priority != Priority)
						return that.Priority - Priority;
					return Label.CompareTo(that.Label);
				}
				#endregion
			}
			#endregion
			#region ItemValue class and handling
			/// <summary>
			/// One name=value entry of a section, with its display line and the groups it belongs
			/// to.
			/// </summary>
			public class ItemValue : IComparable
			{
				public int Priority { get; private set; }
				public Line TheLine { get; private set; }
				public string Name { get; private set; }
				public object Value { get; private set; }
				public Section Owner { get; private set; }
				public eAccess Access { get; private set; }
				public List<Include> GetIncludedInList()
				{
					List<Include> ret = new List<Include>();
					foreach (Include i in IncludedIn)
						ret.Add(i);
					return ret;
				}
				public void AddToIncludedIn(Include inc)
				{
					IncludedIn.Add(inc);
					inc.ItemValueAdded(this);
					UpdateIncluded();
				}
				readonly List<Include> IncludedIn = new List<Include>();

				/// <summary>
				/// Builds the line text in the device's format: strings and byte arrays quoted and
				/// escaped, ints bare, so name "gain" with 5 gives gain=5. Any other type throws
				/// before the item is added to Owner.Items.
				/// </summary>
				public ItemValue(Section Owner, string Name, object Value, int Priority, eAccess Access)
				{
					this.Name = Name;
					this.Priority = Priority;
					this.Value = Value;
					this.Access = Access;


					if (Value is string)
					{
						TheLine = new Line(Name + "=\"" + EscapeString(Value as string) + "\"", (eIncluded)0);
						this.Owner = Owner;
					}
					else if (Value is byte[])
					{
						TheLine = new Line(Name + "=\"" + EscapeString(Value as byte[]) + "\"", (eIncluded)0);
						this.Owner = Owner;
					}
					else if (Value is int?)
					{
						TheLine = new Line(Name + "=" + (Value as int?).Value.ToString(), (eIncluded)0);
						this.Owner = Owner;
					}
					else
						throw new ArgumentException();
					Owner.Items.Add(this);
				}

				public ItemValue(Section Owner, string Name, object Value, int Priority)
					: this(Owner, Name, Value, Priority, eAccess.ReadOnly)
				{
				}

				/// <summary>
				/// Copies both user choices and the line flags straight into the fields, without
				/// UpdateIncluded.
				/// </summary>
				public ItemValue(Section Owner, ItemValue Source)
					: this(Owner, Source.Name, Source.Value, Source.Priority, Source.Access)
				{
					_IncludedAdvancedByUser = Source._IncludedAdvancedByUser;
					_IncludedByUser = Source._IncludedByUser;
					TheLine.Included = Source.TheLine.Included;
				}

				public void SetReadWrite()
				{
					Access = eAccess.ReadWrite;
				}

				public void SetMaybeReadWrite()
				{
					Access = eAccess.MaybeReadWrite;
				}

				bool _IncludedByUser = false;
				bool _IncludedAdvancedByUser = false;
				public bool IncludedByUser
				{
					set { if (_IncludedByUser != value) { _IncludedByUser = value; UpdateIncluded(); } }
					get { return _IncludedByUser; }
				}
				public bool IncludedAdvancedByUser
				{
					set { if (_IncludedAdvancedByUser != value) { _IncludedAdvancedByUser = value; UpdateIncluded(); } }
					get { return _IncludedAdvancedByUser; }
				}
				/// <summary>
				/// Recomputes the line flags: the Can bits from the kinds of groups holding the
				/// item, the Included bits from the user choices. An item in no group gets 0. Only
				/// a real change updates the owning section. Example: one advanced group, chosen
				/// there, gives CanIncludedAdvanced | IncludedAdvanced.
				/// </summary>
				public void UpdateIncluded()
				{
					if (IncludedIn.Count == 0)
					{ TheLine.Included = 0; return; }
					eIncluded NewIt = 0;
					foreach (Include i in IncludedIn)
						if ((i.Flags & Include.eFlags.Advanced) != 0)
							NewIt |= eIncluded.CanIncludedAdvanced;
						else
							NewIt |= eIncluded.CanInclude;
					if (_IncludedByUser) NewIt |= eIncluded.Included;
					if (_IncludedAdvancedByUser) NewIt |= eIncluded.IncludedAdvanced;

					if (TheLine.Included != NewIt)
					{
						TheLine.Included = NewIt;
						Owner.UpdateIncluded();
					}
				}
				/// <summary>
				/// Ties on Priority fall back to the item name.
				/// </summary>
				public int CompareTo(object obj)
				{
					ItemValue that = obj as ItemValue;
					if (that.Priority != Priority)
						return that.Priority - Priority;
					return this.Name.CompareTo(that.Name);
				}
			}

			#endregion
			#region Section class and handling
			public class Section : IComparable
			{
				public Line TheLine { get; private set; }
				public AlphaString Label { get; private set; }
				public int Priority { get; private set; }

				public override string ToString()
				{
					return "[" + (string)Label + "]";
				}

				/// <summary>
				/// Builds a SortedSet with ItemValue.CompareTo, so items equal in priority and name
				/// count as one entry.
				/// </summary>
				public SortedSet<ItemValue> GetItemsSorted()
				{
					return new SortedSet<ItemValue>(Items);
				}

				public List<ItemValue> Items = new List<ItemValue>();
				public Section(string Label, int Priority)
				{
					this.Label = new AlphaString(Label);
					this.Priority = Priority;
					TheLine = new Line("[" + Label + "]", 0);
				}

				public int CompareTo(object obj)
				{
					Section that = obj as Section;
					if (that.Priority != Priority)
						return that.Priority - Priority;
					return Label.CompareTo(that.Label);
				}

				/// <summary>
				/// A section line gets the OR of its items' flags, so it is included if any item
				/// is.
				/// </summary>
				public void UpdateIncluded()
				{
					eIncluded NewValue = (eIncluded)0;
					foreach (ItemValue i in Items)
						NewValue |= i.TheLine.Included;
					TheLine.Included = NewValue;
				}
				/// <summary>
				/// Returns the highest Access among items that belong to at least one group, or
				/// ReadOnly when there is none.
				/// </summary>
				public eAccess Access()
				{
					eAccess Ret = eAccess.ReadOnly;
					foreach (ItemValue j in Items)
						if (j.Access >= Ret)
							foreach (Include k in j.GetIncludedInList())
								if (j.Access > Ret)
									Ret = j.Access;
					return Ret;
				}
			}
			#endregion

			internal Dictionary<string, Section> Sections = new Dictionary<string, Section>();
			public SortedSet<Section> GetSectionsSorted()
			{
				return new SortedSet<Section>(Sections.Values);
			}
			/// <summary>
			/// The section that AddItem files items under; SetSection sets it, and before that the
			/// label is the text "not initialized".
			/// </summary>
			internal string LastSection = "not initialized";
			internal virtual Section GetSection(string SectionName)
			{
				if (!Sections.ContainsKey(SectionName))
				{
					Section NewSec = new Section(SectionName, 0);
					Sections.Add(SectionName, NewSec);
					return NewSec;
				}
				else
					return Sections[SectionName];

			}
			public void SetSection(string Section)
			{
				LastSection = Section;
			}
			public virtual void AddItem(string Name, object Value)
			{
				new ItemValue(GetSection(LastSection), Name, Value, 0);
			}
			/// <summary>
			/// In Advanced mode every section and item is shown. Otherwise only sections and items
			/// whose flags have CanInclude are shown, so items that belong only to advanced groups
			/// are hidden. The list is rebuilt from scratch each time.
			/// </summary>
			public void GenerateLines()
			{
				Lines.Clear();
				if (_Advanced)
				{
					foreach (Section i in GetSectionsSorted())
					{
						Lines.Add(i.TheLine);
						foreach (ItemValue j in i.GetItemsSorted())
							Lines.Add(j.TheLine);
					}
				}
				else
				{
					foreach (Section i in GetSectionsSorted())
						if ((i.TheLine.Included & eIncluded.CanInclude) != 0)
						{
							Lines.Add(i.TheLine);
							foreach (ItemValue j in i.GetItemsSorted())
								if ((j.TheLine.Included & eIncluded.CanInclude) != 0)
									Lines.Add(j.TheLine);
						}
				}
			}

		}

		/// <summary>
		/// Implemented by devices that can save and load settings files.
		/// </summary>
		public interface ISaveFileData
		{
			// Must only be called from main thread/from dispatcher
			SaveFileData GenerateSaveFileData();
			SaveFileData LoadFileData(byte[] data);
			/// <summary>
			/// Queues the loaded data for writing; ClearLoadedValues drops what it shows when the
			/// write is removed.
			/// </summary>
			void SpawnAndQueueLoadFileData(SaveFileData Data);
		}
	}
}
