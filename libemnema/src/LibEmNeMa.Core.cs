/*
 * Runs the device-discovery engine. A timer tick refreshes the set of multicast-capable network
 * interfaces and rejoins multicast groups. It also sends identify pings and ages out devices that
 * have gone quiet. DeviceList holds the discovered devices, and the collection-changed handler
 * mirrors it into DeviceListLookup by string key. Setting Enabled starts or stops the engine on a
 * worker thread, and EnabledLock with the ActualEnabled state machine lets only one start or stop
 * run at a time. Every user event goes through InvokeWhenNeeded, which needs EventInvoker to be
 * set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Specialized;
using System.Timers;
using System.Diagnostics;
using System.IO;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FenroRa.Tests")]

namespace libemnema
{
	/// <summary>
	/// Manages all the mess under the hood. This is
	/// the interface the downward users use to control
	/// the library and configure network interfaces
	/// for detecting devices.
	/// </summary>
	public partial class LibEmNeMa : Component
	{
		/// <summary>
		/// Carries the interface reported by InterfaceAppeared, InterfaceStatusChanged or
		/// InterfaceDisappeared.
		/// </summary>
		public class EventNetworkInterfaceArgs : EventArgs
		{
			public NetworkInterface NIF { get; private set; }
			public EventNetworkInterfaceArgs(NetworkInterface nif)
			{
				this.NIF = nif;
			}
		}

		public class EventEmNeMaDeviceArgs : EventArgs
		{
			public EmNeMaDevice Device { get; private set; }
			public EventEmNeMaDeviceArgs(EmNeMaDevice device)
			{
				this.Device = device;
			}
		}

		/// <summary>
		/// Timer period in seconds; the countdowns below subtract this value once per tick, so they
		/// count in whole ticks. Tests set it lower before constructing.
		/// </summary>
		internal static int timersec = 5;
		/// <summary>
		/// Seconds between full re-requests of IP config, routes and resolver config for every
		/// device; with timersec at 5 the countdown reaches zero every 12 ticks.
		/// </summary>
		private const int redownloadsec = 60;
		/// <summary>
		/// The tick interval is fixed at construction, but the countdowns read timersec on every
		/// tick, so changing timersec later changes the countdown step without changing the
		/// interval.
		/// </summary>
		private System.Timers.Timer timer = new System.Timers.Timer(timersec * 1000);
		/// <summary>
		/// Inserts use each device's ToString(), while lookups elsewhere use BitConverter.ToString
		/// of the hardware address, so both must produce the same text for a lookup to hit.
		/// </summary>
		internal readonly Dictionary<string, EmNeMaDevice> DeviceListLookup = new Dictionary<string, EmNeMaDevice>();
		/// <summary>
		/// Unicast addresses that get every ping and every SendBuffer packet in addition to the
		/// multicast groups; read and changed only under the NicStatusList lock.
		/// </summary>
		internal readonly List<IPAddress> StaticProbeIPs = new List<IPAddress>();
		/// <summary>
		/// Six random bytes per instance, written at offset 7 of every outgoing packet; upload and
		/// download replies are accepted only when bytes 13–18 match it.
		/// </summary>
		internal readonly byte[] ClientId;

		/// <summary>Existing, detected EmNeMa devices.</summary>
		public ObservableCollection<EmNeMaDevice> DeviceList { get; internal set; }

		/// <summary>
		/// Network interfaces for which multicast should be activated, and which should be
		/// searched for devices. Should include all potential EmNeMa network interfaces.
		/// </summary>
		private readonly Dictionary<string, NicStatus> NicStatusList = new Dictionary<string, NicStatus>();

		/// <summary>
		/// Must be set before the engine runs, because InvokeWhenNeeded throws while it is null.
		/// </summary>
		private IInvoker eventInvoker;
		[Browsable(true)]
		[DefaultValue(null)]
		public IInvoker EventInvoker { get { return this.eventInvoker; } set { this.eventInvoker = value; } }
		/// <summary>
		/// Taken with TryEnter, so a tick that fires while the previous tick is still running is
		/// skipped, not queued.
		/// </summary>
		object timerlock = new object();
		/// <summary>
		/// Starts full, so the first full re-request happens redownloadsec seconds after the engine
		/// starts, not on the first tick.
		/// </summary>
		int request_all_again = redownloadsec;
		/// <summary>
		/// Starts at 0, so the first tick rejoins the multicast groups at once; after that it
		/// rejoins every rejoinsec seconds, which is every 3 ticks at timersec 5.
		/// </summary>
		int rejoin;
		const int rejoinsec = 15;

		/// <summary>
		/// The constructor only wires the timer handler; the timer starts running once StartEngine
		/// has created the sockets.
		/// </summary>
		public LibEmNeMa()
		{
			this.DeviceList = new ObservableCollection<EmNeMaDevice>();
			this.DeviceList.CollectionChanged += DeviceList_CollectionChanged;
			Random rnd = new Random();
			this.ClientId = new byte[6];
			rnd.NextBytes(this.ClientId);
			this.timer.Elapsed += OnTimerElapsed;
			this.Disposed += OnDisposed;
		}

		/// <summary>
		/// Keeps DeviceListLookup in step with every change to DeviceList; Dictionary.Add throws on
		/// a duplicate key, so a device with an already present key must not be added twice, and a
		/// Move needs no change because keys are unaffected.
		/// </summary>
		void DeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var o in e.NewItems)
						this.DeviceListLookup.Add(o.ToString(), o as EmNeMaDevice);
					break;
				case NotifyCollectionChangedAction.Move:
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var o in e.OldItems)
						this.DeviceListLookup.Remove(o.ToString());
					break;
				case NotifyCollectionChangedAction.Replace:
					foreach (var o in e.OldItems)
						this.DeviceListLookup.Remove(o.ToString());
					foreach (var o in e.NewItems)
						this.DeviceListLookup.Add(o.ToString(), o as EmNeMaDevice);
					break;
				case NotifyCollectionChangedAction.Reset:
					this.DeviceListLookup.Clear();
					break;
			}
		}

		/// <summary>
		/// Clears the interfaces and requests a stop. A helper thread then polls every 50 ms until
		/// the state reaches Disabled before it detaches and drops the timer, so disposal does not
		/// block on socket shutdown. If the engine is already Disabled, the helper exits on its
		/// first check.
		/// </summary>
		public void OnDisposed(object sender, EventArgs args)
		{
			lock (this.NicStatusList)
			{
				if (this.NicStatusList != null)
					this.NicStatusList.Clear();
			}
			// Starts the asynchronous stop; StopEngine then disables the timer and closes the
			// sockets.
			Enabled = false;
			new Thread(new ThreadStart(() =>
				{
					for (; ; )
					{
						lock (this.EnabledLock)
						{
							if (this._ActualEnabled == EActualEnabled.Disabled)
							{
								if (this.timer != null)
								{
									this.timer.Enabled = false;
									this.timer.Elapsed -= OnTimerElapsed;
									this.timer = null;
								}
								break;
							}
						}
						Thread.Sleep(50);
					}
				}))
			{ Name = "Dispose helper thread" }.Start();
		}

		/// <summary>
		/// Adding an address that is already present throws ArgumentException; the list is shared
		/// with the send paths, hence the NicStatusList lock.
		/// </summary>
		public void AddStaticProbeIP(IPAddress address)
		{
			lock (this.NicStatusList)
			{
				if (this.StaticProbeIPs.Contains(address))
					throw new ArgumentException("Address already in list");
				this.StaticProbeIPs.Add(address);
			}
		}

		/// <summary>
		/// Removing an address that is not present throws KeyNotFoundException.
		/// </summary>
		public void RemoveStaticProbeIP(IPAddress address)
		{
			lock (this.NicStatusList)
			{
				if (!this.StaticProbeIPs.Contains(address))
					throw new KeyNotFoundException("Address not in list");
				this.StaticProbeIPs.Remove(address);
			}
		}


		/// <summary>
		/// Raised by the interface refresh through InvokeWhenNeeded, with the NicStatusList lock
		/// released while handlers run.
		/// </summary>
		public event EventHandler<EventNetworkInterfaceArgs> InterfaceAppeared, InterfaceStatusChanged, InterfaceDisappeared;

		/// <summary>
		/// Interfaces not yet seen by a refresh are ignored without error. New interfaces start
		/// with mask 0, so nothing is sent on them until a mask is set here.
		/// </summary>
		public void InterfaceSetSearchMask(NetworkInterface nic, InterfaceSearchMask mask)
		{
			lock (this.NicStatusList)
			{
				if (this.NicStatusList.ContainsKey(nic.Id))
					this.NicStatusList[nic.Id].mask = mask;
			}
		}

		/// <summary>
		/// Returns 0 for an unknown interface, the same value as an interface that is not searched.
		/// </summary>
		public InterfaceSearchMask InterfaceGetSearchMask(NetworkInterface nic)
		{
			lock (this.NicStatusList)
			{
				if (this.NicStatusList.ContainsKey(nic.Id))
					return this.NicStatusList[nic.Id].mask;
			}
			return 0;
		}

		/// <summary>
		/// Refresh the list of nic's. Add new ones into the
		/// list, mark deleted ones as deleted.
		/// </summary>
		/// <remarks>
		/// This function must be called inside a lock(NicStatusList)
		/// </remarks>
		void RefreshInterfaces_NicStatusList_Locked()
		{
			// Skips interfaces without multicast and loopback adapters, including adapters that
			// can only be recognised by their description.
			foreach (var nif in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (!nif.SupportsMulticast || nif.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;
				// The length check keeps Substring from throwing on descriptions shorter than the
				// prefix.
				if (nif.Description.Length >= 26 && nif.Description.Substring(0,26) == "Microsoft Loopback Adapter")
					continue;
				if (nif.Description == "Npcap Loopback Adapter")
					continue;
				// Known interface: it is marked as seen this round, and InterfaceStatusChanged
				// fires only when the operational status differs from the last recorded one.
				if (this.NicStatusList.ContainsKey(nif.Id))
				{
					this.NicStatusList[nif.Id].refreshhit = true;
					var lastst = this.NicStatusList[nif.Id].LastStatus;
					if (lastst != nif.OperationalStatus)
					{
						this.NicStatusList[nif.Id].LastStatus = nif.OperationalStatus;
						// The lock is released around each user event so handlers run without
						// holding NicStatusList, then taken back before the loop continues.
						// Monitor.Exit drops only one level, so the caller must hold the lock
						// once, not nested, for handlers to run unlocked.
						Monitor.Exit(this.NicStatusList);
						try
						{
							InvokeWhenNeeded(() =>
							{
								if (InterfaceStatusChanged != null)
									InterfaceStatusChanged(this, new EventNetworkInterfaceArgs(nif));
							});
						}
						catch (Exception e)
						{
							Console.WriteLine("Warning, InterfaceStatusChanged event received an exception: " + e.Message);
							Console.WriteLine(e.StackTrace);
						}
						Monitor.Enter(this.NicStatusList);
					}
				}
				else
				{
					// New interface: the multicast groups are joined first, then the interface is
					// recorded as seen with its current status and mask 0.
					NicStatus ns = new NicStatus();

					// Bind multicast interface groups
					JoinMulticastGroups_ipv4(nif);
					JoinMulticastGroups_ipv6(nif);

					ns.nif = nif;
					ns.LastStatus = nif.OperationalStatus;
					ns.refreshhit = true;
					this.NicStatusList[nif.Id] = ns;
					Monitor.Exit(this.NicStatusList);
					try
					{
						InvokeWhenNeeded(() =>
						{
							if (InterfaceAppeared != null)
								InterfaceAppeared(this, new EventNetworkInterfaceArgs(nif));
						});
					}
					catch (Exception e)
					{
						Console.WriteLine("Warning, InterfaceAppeared event received an exception: " + e.Message);
						Console.WriteLine(e.StackTrace);
					}
					Monitor.Enter(this.NicStatusList);
				}
			}
			// Iterates a copy because entries are removed inside the loop and the lock is dropped
			// around events.
			foreach (var element in this.NicStatusList.ToList())
			{
				// An interface not seen in this refresh raises InterfaceDisappeared and is then
				// removed; interfaces that were seen get refreshhit reset for the next round.
				if (!element.Value.refreshhit)
				{
					Monitor.Exit(this.NicStatusList);
					try
					{
						InvokeWhenNeeded(() =>
						{
							this.InterfaceDisappeared(this, new EventNetworkInterfaceArgs(element.Value.nif));
						});
					}
					catch (Exception e)
					{
						Console.WriteLine("Warning, InterfaceDisappeared event received an exception: " + e.Message);
						Console.WriteLine(e.StackTrace);
					}
					Monitor.Enter(this.NicStatusList);
					this.NicStatusList.Remove(element.Key);
				}
				else
					element.Value.refreshhit = false;
			}

		}

		/// <summary>
		/// On each tick, every redownloadsec seconds all devices are marked as needing config,
		/// online devices are asked for whatever they still need, and groups are rejoined every
		/// rejoinsec seconds. The tick then refreshes interfaces, pings, and ages devices. Example
		/// at timersec 5: request_all_again goes 60, 55 and so on to 0 on the twelfth tick, which
		/// resets it to 60.
		/// </summary>
		void OnTimerElapsed(Object Sender, ElapsedEventArgs args)
		{
			if (!Monitor.TryEnter(this.timerlock))
				return;
			try
			{
				this.request_all_again -= timersec;
				lock (this.DeviceList)
				{
					if (this.request_all_again <= 0)
					{
						this.request_all_again = redownloadsec;
						foreach (EmNeMaDevice d in this.DeviceList)
						{
							d.NeedIPConfig = true;
							d.NeedRoute = true;
							d.NeedResolvConf = true;
						}
					}
					// Only Online devices are asked; the Need flags are only set here, so a
					// request goes out on every tick while its flag stays set.
					foreach (EmNeMaDevice d in this.DeviceList)
					{
						if (d.Online)
						{
							if (d.NeedIPConfig)
								d.RequestIPConfig();
							if (d.NeedRoute)
								d.RequestRoute();
							if (d.NeedResolvConf)
								d.RequestResolvConf();
						}
					}
				}

				// The rejoin, refresh and ping steps all run with the NicStatusList lock held, as
				// they require.
				Monitor.Enter(this.NicStatusList);
				try
				{
					this.rejoin -= timersec;
					if (this.rejoin <= 0)
					{
						this.rejoin = rejoinsec;
						foreach (var n in this.NicStatusList)
						{
							JoinMulticastGroups_ipv4(n.Value.nif);
							JoinMulticastGroups_ipv6(n.Value.nif);
						}
					}

					RefreshInterfaces_NicStatusList_Locked();
					SendPing_NicStatusList_Locked();
				}
				finally
				{
					Monitor.Exit(this.NicStatusList);
				}

				// Ageing walks a snapshot so the DeviceList lock is not held while Online changes
				// run through the invoker.
				List<EmNeMaDevice> copy;
				lock (this.DeviceList)
				{
					copy = this.DeviceList.ToList();
				}
				foreach (EmNeMaDevice d in copy)
				{
					// Age drops by one per tick; a device at 0 is set offline on the invoker, and
					// its Age is not raised here.
					if (d.Age <= 0)
					{
						try
						{
							InvokeWhenNeeded(() =>
								{
									if (d.Online)
										d.Online = false;
								});
						}
						catch (Exception e)
						{
							Console.WriteLine("Warning, deving.Online=false event received an exception: " + e.Message);
							Console.WriteLine(e.StackTrace);
						}
					}
					else
						d.Age--;
				}
			}
			catch (Exception e)
			{
				// An unhandled failure in a tick is written to a crash log in the user's documents
				// folder. The timer lock is released afterwards.
				List<string> exceptionstr = new List<string> { "Crash detected:", 
					e.Message,
					"Source:",
					e.Source,
					"Traceback:",
					e.StackTrace};
				// The same file is overwritten on each failure, so only the latest crash is kept.
				File.WriteAllLines(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "BranoDexCrashLog.txt",
					exceptionstr);
				Debugger.Break();
			}
			finally
			{
				Monitor.Exit(this.timerlock);
			}
		}

		/// <summary>
		/// Enabling and Disabling mean a start or stop thread is running; the setter ignores
		/// requests in either state, and StartEngine and StopEngine re-check enabled when they
		/// finish to catch up with changes made in the meantime.
		/// </summary>
		enum EActualEnabled
		{
			Enabled, Enabling, Disabling, Disabled
		}

		/// <summary>
		/// Starts at most one worker thread per transition, under EnabledLock. Example: Enabled is
		/// set true and then quickly false. The first call moves Disabled to Enabling. The second
		/// call finds Enabling and does nothing. StartEngine then sees enabled is false and
		/// requests Disabled itself.
		/// </summary>
		EActualEnabled ActualEnabled
		{
			set
			{
				lock (this.EnabledLock)
				{
					if (this._ActualEnabled == value)
						return;
					if (this._ActualEnabled == EActualEnabled.Enabling)
						return;
					if (this._ActualEnabled == EActualEnabled.Disabling)
						return;
					if (value == EActualEnabled.Enabled)
					{
						new Thread(new ThreadStart(StartEngine)) { Name = "start thread" }.Start();
						this._ActualEnabled = EActualEnabled.Enabling;
					}
					else if (value == EActualEnabled.Disabled)
					{
						new Thread(new ThreadStart(StopEngine)) { Name = "EmNeMa shutdown thread" }.Start();
						this._ActualEnabled = EActualEnabled.Disabling;
					}
				}
			}
		}

		bool enabled;
		readonly object EnabledLock = new object();
		EActualEnabled _ActualEnabled = EActualEnabled.Disabled;

		/// <summary>
		/// Stores the requested state and, outside design mode, drives the state machine only from
		/// a settled state; in design mode the value is stored but nothing starts.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				lock (this.EnabledLock)
				{
					if (value == this.enabled)
						return;
					this.enabled = value;
					if (this.DesignMode)
						return;
					if (value)
					{
						if (this._ActualEnabled == EActualEnabled.Disabled)
							this.ActualEnabled = EActualEnabled.Enabled;
					}
					else
					{
						if (this._ActualEnabled == EActualEnabled.Enabled)
							this.ActualEnabled = EActualEnabled.Disabled;
					}
				}
			}
		}

		/// <summary>
		/// Runs on the start thread; the sockets are created before the timer is enabled, because
		/// each tick sends on them.
		/// </summary>
		void StartEngine()
		{
			this.CreateSockets();
			this.timer.Enabled = this.enabled;
			lock (this.EnabledLock)
			{
				// _ActualEnabled is set before the check so the setter accepts a follow-up
				// Disabled request; calling the setter here re-enters EnabledLock, which Monitor
				// allows.
				this._ActualEnabled = EActualEnabled.Enabled;
				if (!this.enabled)
					this.ActualEnabled = EActualEnabled.Disabled;
			}
		}

		/// <summary>
		/// Mirror of StartEngine: the timer is stopped before the sockets close, then a pending
		/// enable request is honoured.
		/// </summary>
		void StopEngine()
		{
			this.timer.Enabled = false;
			this.DestroySockets();
			lock (this.EnabledLock)
			{
				this._ActualEnabled = EActualEnabled.Disabled;
				if (this.enabled)
					this.ActualEnabled = EActualEnabled.Enabled;
			}
		}

		/// <summary>
		/// Runs del on the invoker's thread when the invoker reports that a switch is needed,
		/// otherwise inline on the calling thread; when it runs inline, exceptions from del reach
		/// the caller.
		/// </summary>
		internal void InvokeWhenNeeded(Action del)
		{
			if (this.eventInvoker == null)
				throw new Exception("libEmNeMa.EventInvoker is not set. Please provide an invoker");
			if (this.eventInvoker.InvokeRequired)
				this.eventInvoker.Invoke(del);
			else
				del();
		}

	}
}
