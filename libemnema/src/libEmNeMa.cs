/*
 * Discovers and tracks network devices over UDP on IPv4 and IPv6, and exposes them through the
 * observable DeviceList. Enabling the component starts a worker thread that binds one datagram
 * socket per address family and one read thread per socket. The read threads check each reply in
 * ParsePacket and pass it to a client_* handler, which finds the device by its six-byte address
 * and forwards the data to it. A five-second timer drives all outbound work: it refreshes
 * multicast-capable interfaces, rejoins groups, sends identify requests, asks online devices for
 * details and ages devices out. NicStatusList doubles as the lock for interfaces, static probe
 * addresses and the socket fields, and caller-visible changes go through the EventInvoker.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Timers;
using System.Linq;
using System.IO;

namespace libemnema
{
    /// <summary>
    /// In design mode, setting Enabled only records the wish: the setter returns before any engine
    /// transition, so no sockets, threads or timer ticks are created.
    /// </summary>
    public class libEmNeMa : System.ComponentModel.Component
    {
        /// <summary>
        /// Carries the NetworkInterface for InterfaceAppeared and InterfaceDisappeared; the private
        /// setter keeps a handler from swapping it.
        /// </summary>
        public class EventNetworkInterfaceArgs : EventArgs {
            public NetworkInterface nif {get;private set;}
            public EventNetworkInterfaceArgs(NetworkInterface nif) : base(){
                this.nif = nif;
            }
        };
        public class EventEmNeMaDeviceArgs : EventArgs {
            public EmNeMaDevice device {get;private set;}
            public EventEmNeMaDeviceArgs(EmNeMaDevice device)
                : base() {
                this.device = device;
            }
        }

        /// <summary>
        /// One record per discovered interface, keyed by NetworkInterface.Id. refreshhit is the
        /// mark used by the mark-and-sweep in RefreshInterfaces_NicStatusList_Locked. A mask of 0,
        /// the starting value, means no probes or requests go out on this interface until the
        /// caller sets one.
        /// </summary>
        private class NicStatus {
            public NetworkInterface nif;
            public bool refreshhit=false;
            public InterfaceSearchMask mask = 0;
        }

        /// <summary>
        /// Values live in byte 6 of every packet. Requests are even and replies odd; ParsePacket
        /// acts only on odd values, so requests, including this host's own looped-back probes, are
        /// ignored.
        /// </summary>
        internal enum PacketTypes {
            PACKET_TYPE_IDENTIFY_REQUEST = 2,
            PACKET_TYPE_IDENTIFY_REPLY = 3,
            PACKET_TYPE_LOG = 5,
            PACKET_TYPE_IPCONFIG_REQUEST = 6,
            PACKET_TYPE_IPCONFIG_REPLY = 7,
            PACKET_TYPE_ROUTE_REQUEST = 8,
            PACKET_TYPE_ROUTE_REPLY = 9,
            PACKET_TYPE_UPLOAD_CONFIG_REQUEST = 10,
            PACKET_TYPE_UPLOAD_CONFIG_ACK     = 11,
            PACKET_TYPE_DOWNLOAD_CONFIG_REQUEST = 12,
            PACKET_TYPE_DOWNLOAD_CONFIG_REPLY = 13,
            PACKET_TYPE_RESOLV_CONF_REQUEST   = 14,
            PACKET_TYPE_RESOLV_CONF_REPLY     = 15,
        }

        #region Variables we really need
        /// <summary>
        /// Timer period in seconds, and also the amount subtracted from the request_all_again and
        /// rejoin countdowns on each tick.
        /// </summary>
        private const int timersec = 5;
        /// <summary>
        /// With a 5-second tick, every 12th tick marks all devices as needing their IP
        /// configuration, routes and resolver settings again.
        /// </summary>
        private const int redownloadsec = 60;
        /// <summary>
        /// With a 5-second tick, multicast groups are rejoined on every third tick.
        /// </summary>
        private const int rejoinsec= 15;
        

        /// <summary>
        /// The IPv4 flags sit in the low bits (1, 2, 4) and the IPv6 flags in the next group (16,
        /// 32, 64), so the send code tests a family by OR-ing its three flags and checking for a
        /// nonzero result.
        /// </summary>
        [Flags]
        public enum InterfaceSearchMask
        {
            IPv4_Local = 1,
            IPv4_Site = 2,
            IPv4_Org = 4,
            IPv6_Local = 16,
            IPv6_Site = 32,
            IPv6_Org = 64
        }

        /// <summary>
        /// Used by InvokeWhenNeeded to move work onto the caller's thread; while null, every
        /// InvokeWhenNeeded call throws.
        /// </summary>
        private IInvoker eventInvoker=null;
        /// <summary>
        /// Built with a 5000 ms interval but not started until StartEngine. Elapsed runs on pool
        /// threads, so ticks can overlap, and OnTimerElapsed guards itself with timerlock.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(timersec * 1000.0);

        /// <summary>
        /// Changed under lock(DeviceList) on the invoker's thread; each change also updates
        /// DeviceListLookup through DeviceList_CollectionChanged.
        /// </summary>
        public ObservableCollection<EmNeMaDevice> DeviceList {get; internal set;}

        /// <summary>
        /// Random six-byte id written into bytes 7-12 of every outgoing packet. Config replies
        /// carry it back in bytes 13-18 and are accepted only when it matches.
        /// </summary>
        private byte[] ClientId;

        /// <summary>
        /// Each field stays null while the engine is stopped or when the OS lacks that address
        /// family; the send code checks for null before multicasting.
        /// </summary>
        private Socket socket_ipv4=null, socket_ipv6=null;
        /// <summary>
        /// Local ports actually bound. They can be above defaultPort if binding retried, and
        /// identify requests advertise them to devices.
        /// </summary>
        private int port_ipv4, port_ipv6;

        /// <summary>
        /// Closing the socket makes the blocked ReceiveFrom in the read thread throw, which ends
        /// that thread, so Join returns. Joining before closing would wait forever. After this
        /// runs, both socket and thread fields are null, and a later CreateSockets rebuilds them.
        /// </summary>
        private void DestroySockets()
        {
            if(socket_ipv4!=null){socket_ipv4.Close();socket_ipv4.Dispose();IPv4ReadThread.Join();IPv4ReadThread=null;socket_ipv4=null;}
            if(socket_ipv6 != null) { socket_ipv6.Close();socket_ipv6.Dispose();IPv6ReadThread.Join();IPv6ReadThread=null;socket_ipv6=null;}
        }

        /// <summary>
        /// Keys are BitConverter.ToString of the device address, such as "00-1A-2B-3C-4D-5E".
        /// DeviceList_CollectionChanged fills it using each device's ToString(), so the two texts
        /// must match or lookups miss.
        /// </summary>
        Dictionary<String, EmNeMaDevice> DeviceListLookup = new Dictionary<String,EmNeMaDevice>();

        /// <summary>
        /// Unicast targets that get every identify request and every SendBuffer packet, on top of
        /// multicast. Guarded by the NicStatusList lock that the send loops hold.
        /// </summary>
        private List<IPAddress> StaticProbeIPs = new List<IPAddress>();

        /// <summary>
        /// Maps interface Id to its status. Its monitor is also the lock for StaticProbeIPs and the
        /// socket fields; the methods ending in _Locked expect the caller to hold it.
        /// </summary>
        private Dictionary<string, NicStatus> NicStatusList = new Dictionary<string, NicStatus>();
        /// <summary>
        /// Held for the whole of one OnTimerElapsed run, so an overlapping tick returns at once
        /// instead of running at the same time.
        /// </summary>
        private object timerlock = new object();
        #endregion

        #region remove_client
        /// <summary>
        /// Returns immediately. A new thread waits 500 ms and then, through the invoker, takes the
        /// device out of DeviceListLookup and DeviceList. Any exception from the invoker, such as a
        /// missing EventInvoker, is swallowed, so the thread ends quietly and the device stays
        /// listed.
        /// </summary>
        public void remove_client(EmNeMaDevice Device)
        {
            string key = BitConverter.ToString(Device.addr);
            Thread th = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(500);
                Action df = new Action(() =>
                {
                    // Both steps take the DeviceList lock that the timer and client_ipconfig_0
                    // use. Removing the list entry also fires CollectionChanged, whose
                    // Dictionary.Remove on a key already gone just returns false.
                    lock (DeviceList)
                    {
                        if (DeviceListLookup.ContainsKey(key))
                        {
                            DeviceListLookup.Remove(key);
                        }
                    }
                    lock (DeviceList)
                    {
                        if (DeviceList.Contains(Device))
                        {
                            DeviceList.Remove(Device);
                        }
                    }
                });
                try { InvokeWhenNeeded(df); }
                catch { }
            }));
            th.Name = "EmNeMa remove client " + key;
            th.Start();
        }
        #endregion

        #region client_appeared
        /// <summary>
        /// Runs for each valid identify reply, on a read thread. The whole body is marshalled to
        /// the invoker, so lookup, creation and the Online change happen on the caller's thread. A
        /// known address gets its basic info updated. An unknown one becomes a new EmNeMaDevice,
        /// and adding it to DeviceList registers it in DeviceListLookup through CollectionChanged.
        /// </summary>
        private void client_appeared(byte[] addr, byte c, byte f, byte d, byte r, byte major, byte minor, byte patch, string label)
        {
            Action df = new Action(() =>
            {
                EmNeMaDevice Device;
                if (DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))
                {
                    Device = DeviceListLookup[BitConverter.ToString(addr)];

                    Device.InvokeBasicInfoUpdated(c, f, d, r, major, minor, patch, label);
                }
                else
                {
                    Device=new EmNeMaDevice(this, addr, c, f, d, r, major, minor, patch, label);
                    lock (DeviceList)
                    {
                        DeviceList.Add(Device);
                    }
                }
                // Set on every identify reply, new or known device, so a device the timer aged out
                // to offline comes back as soon as it answers a probe.
                Device.Online = true;
            });
            InvokeWhenNeeded(df);
        }
        #endregion
        #region client_ipconfig_0
        /// <summary>
        /// entrydata must hold entrycount × 34 bytes, which ParsePacket checks by length. Addresses
        /// not yet known from an identify reply are dropped silently. Example: count 2 yields
        /// entries from bytes 0-33 and 34-67. Any parse or sort exception is only logged, and the
        /// device keeps its previous data.
        /// </summary>
        public void client_ipconfig_0(byte[] addr, byte entrycount, byte[] entrydata)
        {
            EmNeMaDevice Device;
            lock (DeviceList)
            {
                if (!DeviceListLookup.TryGetValue(BitConverter.ToString(addr), out Device)) return;
            }

            try
            {
                List<EmNeMaDeviceIPNetwork> nets = new List<EmNeMaDeviceIPNetwork>();
                for (int i = 0; i < entrycount; i++)
                    nets.Add(new EmNeMaDeviceIPNetwork(entrydata.Skip(i * 34).Take(34).ToArray()));

                // Uses the element type's own comparison, so the device sees entries in that order
                // rather than in reply order.
                nets.Sort();

                Device.InvokeDeviceIPConfig(nets);
            }
            catch(Exception e)
            {
                Debug.WriteLine("Failed to parse IP addresses: " + e);
            }
        }
        #endregion
        #region client_route_0
        /// <summary>
        /// Same scheme as client_ipconfig_0 with 70-byte entries: count 3 slices bytes 0-69, 70-139
        /// and 140-209. Unknown addresses are dropped and parse failures are logged.
        /// </summary>
        public void client_route_0(byte[] addr, byte entrycount, byte[] entrydata)
        {
            if (!(DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))) return;

            var Device = DeviceListLookup[BitConverter.ToString(addr)];

            try
            {
                List<EmNeMaDeviceRoute> routes = new List<EmNeMaDeviceRoute>();
                for (int i = 0; i < entrycount; i++)
                    routes.Add(new EmNeMaDeviceRoute(entrydata.Skip(i * 70).Take(70).ToArray()));

                routes.Sort();

                Device.InvokeDeviceRoutes(routes);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to parse Routes: " + e);
            }
        }
        #endregion
        #region client_download_config_result
        /// <summary>
        /// Only format 0 with exactly 684 data bytes is accepted. ParsePacket passes everything
        /// after byte 19, so the whole reply must be 704 bytes. Both checks run before the device
        /// lookup, and a failure in the EmNeMaDeviceConfig constructor is only logged.
        /// </summary>
        public void client_download_config_result(byte[] addr, byte format, byte[] data)
        {
            if (format != 0)
            {
                Debug.WriteLine("Received configuration in an unknown format");
                return;
            }
            else if (data.Length != 684)
            {
                Debug.WriteLine(String.Format("Received a PACKET_TYPE_DOWNLOAD_CONFIG_REPLY with wrong data-length: {0} bytes, expected {1} bytes", data.Length, 684));
                return;
            }

            if (!(DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))) return;
            try
            {

                EmNeMaDevice Device = DeviceListLookup[BitConverter.ToString(addr)];
                Device.InvokeDeviceConfig(new EmNeMaDeviceConfig(data));

            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to parse Config: " + e);
            }

        }
        #endregion
        #region client_resolv_conf
        /// <summary>
        /// Passes the raw text on unchanged; replies from unknown addresses are dropped.
        /// </summary>
        public void client_resolv_conf(byte[] addr, string config)
        {
            if (!(DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))) return;
            var Device = DeviceListLookup[BitConverter.ToString(addr)];
            Device.InvokeDeviceResolvConf(config);
        }
        #endregion
        #region client_log
        /// <summary>
        /// Forwards a decoded log line to the matching device; lines from unknown addresses are
        /// dropped.
        /// </summary>
        public void client_log(byte[] addr, UInt32 serial, String source, string channel, string message)
        {
            if (!(DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))) return;

            var Device = DeviceListLookup[BitConverter.ToString(addr)];
            Device.Log(serial, source, channel, message);

        }
        #endregion
        #region client_upload_config_result
        /// <summary>
        /// The result byte is cast directly to EmNeMaDevice.UploadResultCode, and UnknownError is
        /// the starting value.
        /// </summary>
        public void client_upload_config_result(byte[] addr, byte code)
        {
            if (!(DeviceListLookup.ContainsKey(BitConverter.ToString(addr)))) return;
            var Device = DeviceListLookup[BitConverter.ToString(addr)];

            EmNeMaDevice.UploadResultCode codeEnum = EmNeMaDevice.UploadResultCode.UnknownError;
            try
            {
                codeEnum = (EmNeMaDevice.UploadResultCode)code;
            }
            catch
            {
            }
            Device.InvokeDeviceUploadResult(codeEnum);
        }
        #endregion

        /// <summary>
        /// The address joins every later probe and SendBuffer round. Adding an address already
        /// present throws ArgumentException; IPAddress compares by value. The NicStatusList lock
        /// keeps the list from changing while a send loop walks it.
        /// </summary>
        public void AddStaticProbeIP(IPAddress address)
        {
            lock (NicStatusList)
            {
                if (StaticProbeIPs.Contains(address)) throw new ArgumentException("Address already in list");
                StaticProbeIPs.Add(address);
            }
        }
        /// <summary>
        /// Throws KeyNotFoundException when the address was never added; otherwise later sends skip
        /// it.
        /// </summary>
        public void RemoveStaticProbeIP(IPAddress address)
        {
            lock (NicStatusList)
            {
                if (!StaticProbeIPs.Contains(address)) throw new KeyNotFoundException("Address not in list");
                StaticProbeIPs.Remove(address);
            }
        }

        /// <summary>
        /// Raised from the timer thread through the invoker while NicStatusList is unlocked.
        /// Appeared fires after the interface is stored, so a handler can set its search mask right
        /// away.
        /// </summary>
        public event EventHandler<EventNetworkInterfaceArgs> InterfaceAppeared;
        public event EventHandler<EventNetworkInterfaceArgs> InterfaceDisappeared;

        #region Interface enabling/disabling
        /// <summary>
        /// Affects only interfaces already found by a refresh. An unknown Id, including any call
        /// made before the first timer tick after enabling, is ignored without error.
        /// </summary>
        public void InterfaceSetSearchMask(NetworkInterface nic, InterfaceSearchMask mask)
        {
            lock (NicStatusList)
            {
                if(NicStatusList.ContainsKey(nic.Id)) NicStatusList[nic.Id].mask = mask;
            }
        }
        /// <summary>
        /// Returns 0, meaning no groups, for an interface that has not been found or has already
        /// been swept.
        /// </summary>
        public InterfaceSearchMask InterfaceGetSearchMask(NetworkInterface nic)
        {
            lock (NicStatusList)
            {
                if (NicStatusList.ContainsKey(nic.Id)) return NicStatusList[nic.Id].mask;
            }
            return (InterfaceSearchMask)0;
        }
        /// <summary>
        /// The caller must hold the NicStatusList monitor. Each pass marks every current multicast
        /// interface, adds and announces new ones, then sweeps out entries left unmarked since the
        /// previous pass. Loopback and non-multicast interfaces are never recorded.
        /// </summary>
        private void RefreshInterfaces_NicStatusList_Locked()
        {
            NetworkInterface[]ifs=NetworkInterface.GetAllNetworkInterfaces();
            for(int i=0;i<ifs.Length;i++)
            {
                NetworkInterface nif=ifs[i];
                if(!nif.SupportsMulticast) continue;
                if(nif.NetworkInterfaceType==NetworkInterfaceType.Loopback)continue;

                if (NicStatusList.ContainsKey(nif.Id)) NicStatusList[nif.Id].refreshhit = true;
                else
                {

                    NicStatus n = new NicStatus();

                    // Joins groups before the entry is stored. If the sockets do not exist yet,
                    // the joins fail quietly, and the periodic rejoin in OnTimerElapsed retries
                    // later.
                    JoinMulticastGroups_ipv4(nif);
                    JoinMulticastGroups_ipv6(nif);

                    n.nif = nif;
                    n.refreshhit = true;
                    NicStatusList[nif.Id] = n;
                    // The monitor is released while the event runs. A handler may run on another
                    // thread and call InterfaceSetSearchMask, which locks NicStatusList; holding
                    // the lock here would block it. The lock is taken again even when the handler
                    // throws.
                    try { Monitor.Exit(NicStatusList); InvokeWhenNeeded(() => { if (InterfaceAppeared != null) InterfaceAppeared(this, new EventNetworkInterfaceArgs(nif)); }); }
                    catch (Exception e) { Console.WriteLine("Warning, InterfaceAppeared event received an exception: " + e.Message); Console.WriteLine(e.StackTrace); }
                    Monitor.Enter(NicStatusList);

                }
            }

            //Remove dead entries 
            bool removed;
            // A Dictionary cannot be changed while foreach walks it, and releasing the monitor
            // during the event lets others change it too. So after each removal the scan restarts,
            // and it ends after a full pass with no removal. Two dead interfaces take three
            // passes.
            do
            {
                removed = false;
                foreach (var kvp in NicStatusList)
                {
                    if (!kvp.Value.refreshhit)
                    {
                        // The event fires before the entry is removed, and handlers receive the
                        // interface object as it was stored.
                        try { Monitor.Exit(NicStatusList); InvokeWhenNeeded(() => { if (InterfaceDisappeared != null) InterfaceDisappeared(this, new EventNetworkInterfaceArgs(kvp.Value.nif)); }); }
                        catch (Exception e) { Console.WriteLine("Warning, InterfaceDisappeared event received an exception: " + e.Message); Console.WriteLine(e.StackTrace); }
                        Monitor.Enter(NicStatusList);
                        NicStatusList.Remove(kvp.Key);

                        removed = true;
                        break;
                    }
                }
            } while (removed);
            // Clearing every mark means the next refresh must see each interface again; any
            // interface it misses is swept on that pass.
            foreach (var kvp in NicStatusList) kvp.Value.refreshhit = false;
        }
        #endregion
        #region OnTimerElapsed
        /// <summary>
        /// Starts at 60 so the first full re-request comes after 12 ticks. rejoin starts at 0 so
        /// the first tick joins groups at once.
        /// </summary>
        int request_all_again=redownloadsec;
        int rejoin=0;
        /// <summary>
        /// Each tick does four things in order: it asks online devices for pending data, rejoins
        /// groups when due, refreshes interfaces and sends probes under the NicStatusList lock, and
        /// then ages devices outside all locks. Any exception goes to the catch, which releases
        /// held locks and writes a crash log.
        /// </summary>
        private void OnTimerElapsed(object Sender, ElapsedEventArgs args)
        {

            /* try to lock timerlock, fail if it is already locked by someone else, meaning that we're still busy executing
             this function in one of the earlier timer calls (long executiontime?) */
            if (!Monitor.TryEnter(timerlock))
            {
                Debug.WriteLine("OnTimerElapsed already running!", "libEmNeMa");
                return;
            }
            try
            {
                // Example: 60 → 55 → … → 0 on the 12th tick, which sets the Need flags on every
                // device and resets the countdown to 60.
                request_all_again -= timersec;
                lock (DeviceList)
                {
                    if(request_all_again <=0) {
                        request_all_again = redownloadsec;
                        foreach(var device in DeviceList)
                        {
                            device.NeedIPConfig=true;
                            device.NeedRoute=true;
                            device.NeedResolvConf=true;
                        }
                    }
                    // Only online devices are asked. An offline device keeps its flags until an
                    // identify reply sets it online again.
                    foreach (EmNeMaDevice device in DeviceList)
                    {
                        if (device.Online)
                        {
                            if (device.NeedIPConfig) device.RequestIPConfig();
                            if (device.NeedRoute) device.RequestRoute();
                            if (device.NeedResolvConf) device.RequestResolvConf();
                        }
                    }
                }
                // Held across rejoin, refresh and ping because both _Locked methods require it,
                // and so no sweep changes the dictionary while the rejoin loop walks it.
                Monitor.Enter(NicStatusList);
                rejoin-=timersec;
                // Example: 0 − 5 = −5 joins on the first tick and resets to 15, then 10, 5, 0
                // joins again, so every third tick.
                if(rejoin<=0)
                {
                    rejoin=rejoinsec;
                    foreach(var kvp in NicStatusList)
                    {
                        JoinMulticastGroups_ipv4(kvp.Value.nif);
                        JoinMulticastGroups_ipv6(kvp.Value.nif);
                    }
                }
                RefreshInterfaces_NicStatusList_Locked();
                SendPing_NicStatusList_Locked();
                Monitor.Exit(NicStatusList);

                // Works on a copy so that the invoker calls below never run while DeviceList is
                // locked, and so the list can change while it is walked.
                List<EmNeMaDevice> safecopy;
                lock(DeviceList)
                {
                    safecopy = DeviceList.ToList();
                }
                foreach(EmNeMaDevice dev in safecopy)
                {
                    // Each tick takes one from Age. Once it reaches zero, every later tick queues
                    // the offline change, and the Online check inside the action makes only the
                    // first one change anything.
                    if (dev.Age > 0)
                    {
                        dev.Age--;
                    }
                    else
                    {
                        //Device is dead
                        try
                        {
                            Action cdt = new Action(() => { if (dev.Online) { dev.Online = false; } });
                            InvokeWhenNeeded(cdt);
                        }
                        catch(Exception e){ Console.WriteLine("Warning, deving.Online=false event received an exception: " + e.Message); Console.WriteLine(e.StackTrace);}
                    }
                   }
          
                // Released here on the normal path; the catch releases it on the failure path.
                Monitor.Exit(timerlock);

            }
            catch (Exception e)
            {
                // The NicStatusList monitor is held only if the exception came between its Enter
                // and Exit, so it is released only in that case.
                if (Monitor.IsEntered(NicStatusList)) Monitor.Exit(NicStatusList);
                Monitor.Exit(timerlock);
                List<string> logfile=new List<string>();
                logfile.Add("Crash detected:");
                logfile.Add( e.Message);
                logfile.Add("Source:");
                logfile.Add(e.Source);
                logfile.Add("Traceback:");
                logfile.Add(e.StackTrace);
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // WriteAllLines replaces the file, so only the latest crash is kept.
                // Debugger.Break then stops an attached debugger here.
                File.WriteAllLines(folder + Path.DirectorySeparatorChar + "BranoDexCrashLog.txt",logfile);
                Debugger.Break();
            }
        }
        /// <summary>
        /// Actual engine state, separate from the wished-for enabled flag. Enabling and Disabling
        /// mean a worker thread is still running StartEngine or StopEngine.
        /// </summary>
        private enum eActualEnabled
        {
            Enabled, Enabling, Disabling, Disabled
        }
        eActualEnabled _ActualEnabled = eActualEnabled.Disabled;
        /// <summary>
        /// Asks for a transition, and only Enabled or Disabled act. Requests are ignored when
        /// already in that state or mid-transition, because the running worker checks enabled when
        /// it finishes. Work runs on a new thread so the caller does not wait for socket setup or
        /// read-thread joins.
        /// </summary>
        private eActualEnabled ActualEnabled
        {
            set
            {
                lock (EnabledLock)
                {
                    if (_ActualEnabled == value) return;
                    if (_ActualEnabled == eActualEnabled.Enabling) return;
                    if (_ActualEnabled == eActualEnabled.Disabling) return;

                    if (value == eActualEnabled.Enabled)
                    {
                        Thread th = new Thread(new ThreadStart(StartEngine));
                        th.Name = "start thread";
                        th.Start();
                        // Setting the state after Start is fine: this code holds EnabledLock, and
                        // the worker's final write also needs that lock, so it cannot be
                        // overwritten here.
                        _ActualEnabled = eActualEnabled.Enabling;
                    }
                    else if (value == eActualEnabled.Disabled)
                    {
                        Thread th = new Thread(new ThreadStart(StopEngine));
                        th.Name = "EmNeMa shutdown thread";
                        th.Start();
                        _ActualEnabled = eActualEnabled.Disabling;
                    }
                }
            }
        }

        /// <summary>
        /// Guards both enabled and _ActualEnabled.
        /// </summary>
        object EnabledLock = new object();
        bool enabled=false;
        /// <summary>
        /// Example: setting true then quickly false. The first set moves the state to Enabling and
        /// starts StartEngine. The second finds Enabling and only records false. StartEngine then
        /// sees enabled is false and starts StopEngine. Only settled states start a transition
        /// directly.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                lock (EnabledLock)
                {
                    if (value == enabled) return;
                    enabled = value;
                    if (DesignMode) return;
                    if (enabled)
                    {
                        if (_ActualEnabled == eActualEnabled.Disabled)
                        {
                            // Setting ActualEnabled inside lock(EnabledLock) works because Monitor
                            // is re-entrant and the setter takes the same lock.
                            ActualEnabled = eActualEnabled.Enabled;
                        }
                    }
                    else
                    {
                        if (_ActualEnabled == eActualEnabled.Enabled)
                        {
                            ActualEnabled = eActualEnabled.Disabled;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on its own thread. The timer takes the current wish, so it stays off if Enabled was
        /// cleared during setup. The final state is written under EnabledLock, and a wish that
        /// changed in the meantime starts the opposite transition.
        /// </summary>
        private void StartEngine()
        {
            CreateSockets();
            timer.Enabled = enabled;
            lock (EnabledLock)
            {
                _ActualEnabled = eActualEnabled.Enabled;
                if (!enabled)
                {
                    ActualEnabled = eActualEnabled.Disabled;
                }
            }
        }

        /// <summary>
        /// Ticks are stopped before the sockets are destroyed. DestroySockets joins both read
        /// threads, so the engine counts as Disabled only after they end.
        /// </summary>
        private void StopEngine()
        {
            timer.Enabled = false;
            DestroySockets();
            lock (EnabledLock)
            {
                _ActualEnabled = eActualEnabled.Disabled;
                if (enabled)
                {
                    ActualEnabled = eActualEnabled.Enabled;
                }
            }
        }

        
        #endregion

        /// <summary>
        /// Set by CreateSocket_IPv4 and CreateSocket_IPv6; joined and cleared by DestroySockets.
        /// </summary>
        private Thread IPv4ReadThread=null;
        private Thread IPv6ReadThread=null;
        
        /// <summary>
        /// Opens no sockets; the engine starts only when Enabled becomes true. Each instance gets a
        /// new random ClientId.
        /// </summary>
        public libEmNeMa()
        {
            DeviceList = new ObservableCollection<EmNeMaDevice>();
            DeviceList.CollectionChanged += new NotifyCollectionChangedEventHandler(DeviceList_CollectionChanged);

            Random rnd = new Random();
            ClientId = new byte[6];
            rnd.NextBytes(ClientId);

            timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            Disposed+=new EventHandler(OnDisposed);
        }

        /// <summary>
        /// Keeps DeviceListLookup matching DeviceList. Reset, as from Clear, empties it. Add throws
        /// ArgumentException for a key already present, and that propagates out of DeviceList.Add.
        /// Replace drops the old keys before adding the new. Move changes no membership, so it is
        /// ignored.
        /// </summary>
        private void DeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
            case NotifyCollectionChangedAction.Reset:
                DeviceListLookup.Clear();
                break;
            case NotifyCollectionChangedAction.Add:
            {
                foreach (object o in e.NewItems)
                {
                    DeviceListLookup.Add(o.ToString(), (EmNeMaDevice)o);
                }
            }
            break;
            case NotifyCollectionChangedAction.Remove:
            {
                foreach (object o in e.OldItems)
                {
                    DeviceListLookup.Remove(o.ToString());
                }
            }
            break;
            case NotifyCollectionChangedAction.Replace:
            {
                foreach (object o in e.OldItems)
                {
                    DeviceListLookup.Remove(o.ToString());
                }
                foreach (object o in e.NewItems)
                {
                    DeviceListLookup.Add(o.ToString(), (EmNeMaDevice)o);
                }
            }
            break;
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Returns without waiting. It empties the interface table, clears Enabled, and starts a
        /// helper thread that polls every 50 ms until the engine is Disabled. Only then does the
        /// helper stop the timer, detach OnTimerElapsed and null the field.
        /// </summary>
        public void OnDisposed(Object sender, EventArgs args){
            Monitor.Enter(NicStatusList);
            if (NicStatusList != null) { NicStatusList.Clear(); Monitor.Exit(NicStatusList); }
            // Starts StopEngine if the engine is Enabled; if it is still Enabling, StartEngine
            // sees the cleared wish and stops itself.
            Enabled = false;
            Thread th = new Thread(
                    new ThreadStart(() =>
                    {
                        while (true)
                        {
                            lock (EnabledLock)
                            {
                                if (_ActualEnabled == eActualEnabled.Disabled)
                                {
                                    if(timer!=null) {timer.Enabled = false; timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed); timer = null;}
                                    return;
                                }
                            }
                            Thread.Sleep(50);
                        }
                    })
                );
            th.Name = "Dispose helper thread";
            th.Start();
        }

        /// <summary>
        /// Membership is per interface, chosen by its IPv4 index. It returns silently when the
        /// interface has no IPv4 properties or querying them fails.
        /// </summary>
        private void JoinMulticastGroups_ipv4(NetworkInterface nif)
        {
            IPInterfaceProperties props;
            IPv4InterfaceProperties v4props;
            try
            {
                props = nif.GetIPProperties();
                v4props = props.GetIPv4Properties();
                if (v4props == null) return;
            }
            catch { return; }
            MulticastOption op1 = new MulticastOption(addr_ipv4_local, v4props.Index);
            MulticastOption op2 = new MulticastOption(addr_ipv4_site, v4props.Index);
            MulticastOption op3 = new MulticastOption(addr_ipv4_org, v4props.Index);

            // Dropping first lets the later add go through even when the socket is already in the
            // group on this interface, so each periodic rejoin registers again. Drop errors are
            // ignored, as when the socket is not yet a member.
            try
            {
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, op1);
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, op2);
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, op3);
            }
            catch { }

            // A SocketException, such as one from an interface without IPv4, is ignored silently;
            // other exceptions, such as one from a null socket, go to debug output only.
            try
            {
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, op1);
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, op2);
                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, op3);
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("JoinMulticastGroups_ipv4 failed: " + e.Message);
            }

        }
        /// <summary>
        /// Same drop-then-add sequence as the IPv4 version, using the interface's IPv6 index.
        /// </summary>
        private void JoinMulticastGroups_ipv6(NetworkInterface nif)
        {
            IPInterfaceProperties props;
            IPv6InterfaceProperties v6props;
            try
            {
                props = nif.GetIPProperties();
                v6props = props.GetIPv6Properties();
            }
            catch { return; }
            if (v6props == null) return;
            // IPv6MulticastOption takes the interface index as a long, hence the cast.
            IPv6MulticastOption op1 = new IPv6MulticastOption(addr_ipv6_local, (long)v6props.Index);
            IPv6MulticastOption op2 = new IPv6MulticastOption(addr_ipv6_site, (long)v6props.Index);
            IPv6MulticastOption op3 = new IPv6MulticastOption(addr_ipv6_org, (long)v6props.Index);

            try
            {
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, op1);
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, op2);
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.DropMembership, op3);
            }
            catch { }
            try
            {
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, op1);
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, op2);
                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, op3);

            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("JoinMulticastGroups_ipv6 failed: " + e.Message);
            }
        }

        /// <summary>
        /// First local port tried for both sockets; each bind failure moves one port higher.
        /// </summary>
        const int defaultPort = 53230;
        /// <summary>
        /// Holds the NicStatusList monitor so the socket fields are not set while SendBuffer or the
        /// ping code, which read them under that lock, are running. A second call does nothing for
        /// a family whose socket already exists.
        /// </summary>
        public void CreateSockets()
        {
            Monitor.Enter(NicStatusList);
            CreateSocket_IPv4();
            CreateSocket_IPv6();
            Monitor.Exit(NicStatusList);
        }
        /// <summary>
        /// Example: if 53230 fails to bind, 53231 is tried, and so on. The loop has no upper limit
        /// and exits only on a successful bind. The read thread starts last, after the socket is
        /// fully set up.
        /// </summary>
        public void CreateSocket_IPv6()
        {
            if (socket_ipv6 != null) return;
            if (!Socket.OSSupportsIPv6) return;

            socket_ipv6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            // Set before Bind so that it applies to the bind.
            socket_ipv6.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            port_ipv6 = defaultPort;
            do
            {
                try
                {
                    socket_ipv6.Bind(new IPEndPoint(IPAddress.IPv6Any, port_ipv6));
                    break;
                }
                catch (SocketException e)
                {
                    Debug.WriteLine("IPv6: " + e.Message + "  s port=" + port_ipv6 + " socketerror=" + e.ErrorCode);
                }
                port_ipv6++;
            } while (true);
            
            // A multicast hop limit of 50 on outgoing packets.
            socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, 50);
            IPv6ReadThread = new Thread(new ThreadStart(IPv6ReadThreadFunc));
            IPv6ReadThread.Name = "IPv6 read thread";
            IPv6ReadThread.Start();
        }
        /// <summary>
        /// IPv4 twin of CreateSocket_IPv6, with the same upward port search, hop limit and
        /// read-thread start.
        /// </summary>
        public void CreateSocket_IPv4()
        {
            if (socket_ipv4 != null) return;
            if (!Socket.OSSupportsIPv4) return;

            socket_ipv4 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket_ipv4.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            port_ipv4 = defaultPort;
            do
            {
                try
                {
                    socket_ipv4.Bind(new IPEndPoint(IPAddress.Any, port_ipv4));
                    break;
                }
                catch (SocketException e)
                {
                    Debug.WriteLine("IPv4: " + e.Message + "  s port=" + port_ipv4 + " socketerror=" + e.ErrorCode);
                }
                port_ipv4++;
            } while (true);
            
            socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 50);
            IPv4ReadThread = new Thread(new ThreadStart(IPv4ReadThreadFunc));
            IPv4ReadThread.Name = "IPv4 read thread";
            IPv4ReadThread.Start();
        }

        #region neded by ParsePacket: memcmp, memchr

        /// <summary>
        /// Compares byte by byte and returns -1, 0 or 1 from the first difference. Example:
        /// "EmNeMb" against "EmNeMa" gives 1 at index 5. There are no bounds checks, so callers
        /// must keep both ranges inside their arrays.
        /// </summary>
        private int memcmp(byte[] buffer1, int offset1, byte[] buffer2, int offset2, int length)
        {
            for (int i = 0; i < length; i++)
            {
                int c = (int)buffer1[offset1 + i] - (int)buffer2[offset2 + i];
                if (c < 0) return -1;
                if (c > 0) return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns the match position relative to offset1, not the absolute index. A zero at index
        /// 20 with offset 17 gives 3, which is used directly as the string length. Returns -1 if
        /// none of the length bytes matches.
        /// </summary>
        private int memchr(byte[] buffer1, int offset1, byte data, int length)
        {
            for (int i = 0; i < length; i++)
                if (buffer1[offset1 + i] == data) return i;
            return -1;
        }
        #endregion

        /// <summary>
        /// Common layout: bytes 0-5 magic, byte 6 type, bytes 7-12 device address, payload from 13.
        /// The receive buffer is reused for the next datagram, so every branch copies what it
        /// passes on into new arrays or strings. The sender endpoint is not used.
        /// </summary>
        private void ParsePacket(byte[] buffer, int length, EndPoint EP)
        {
            // Fresh on every call, since it is first the magic to compare and then holds the
            // device address. client_appeared's queued action keeps this array, so sharing it
            // across packets would corrupt addresses.
            Byte []pkt=Encoding.ASCII.GetBytes("EmNeMa");

            // Only the magic and type byte are checked here; each case checks its own minimum
            // length.
            if (length < 7) return;
            if (memcmp(buffer, 0, pkt, 0, 6) != 0) return;
            // Odd types are replies (3, 5, 7, 9, 11, 13, 15). An odd value with no case below is
            // dropped silently.
            if ((buffer[6] & 1) == 1)
            {
                for (int i = 0; i < 6; i++) pkt[i] = buffer[i + 7];                 //Overwrite pkt with the MAC address from the packet


                switch ((PacketTypes)buffer[6])
                {
                    case PacketTypes.PACKET_TYPE_IDENTIFY_REPLY:
                        {
                            // Byte 20 is the label length. Example: length 8 needs at least 29
                            // bytes, with the label in bytes 21-28.
                            if (length < 21 || length < buffer[20] + 21)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_IDENTIFY_REPLY that is too short: {0} bytes\n", length));
                                return;
                            }
                            // The highest index written is 255 + 21 = 276, inside the 8192-byte
                            // receive buffer.
                            buffer[buffer[20] + 21] = 0; //Terminate label

                            client_appeared(pkt/*Mac*/, buffer[13], buffer[14], buffer[15], buffer[16],
                                buffer[17], buffer[18], buffer[19], new String(Encoding.ASCII.GetChars(buffer, 21, buffer[20])));
                            break;
                        }
                    case PacketTypes.PACKET_TYPE_IPCONFIG_REPLY:
                        {
                            // Byte 13 is the format, which must be 0, and byte 14 the entry count.
                            // Example: count 2 requires exactly 2 × 34 + 15 = 83 bytes.
                            if (length < 15)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_IPCONFIG_REPLY that is too short: {0} bytes", length));
                                return;
                            }
                            else if (buffer[13] != 0)
                            {
                                Debug.WriteLine("Received a PACKET_TYPE_IPCONFIG_REPLY with an unknown format");
                                return;
                            }
                            else if (length != buffer[14] * 34 + 15)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_IPCONFIG_REPLY with wrong length: {0} bytes, expected {1} bytes", length, (buffer[14] * 34) + 15));
                                return;
                            }
                            client_ipconfig_0(pkt/*Mac*/, buffer[14], buffer.Skip(15).Take(length - 15).ToArray());

                        } break;
                    case PacketTypes.PACKET_TYPE_ROUTE_REPLY:
                        {
                            // Same layout with 70-byte entries: count 3 requires exactly 225
                            // bytes.
                            if (length < 15)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_ROUTE_REPLY that is too short: {0} bytes", length));
                                return;
                            }
                            else if (buffer[13] != 0)
                            {
                                Debug.WriteLine("Received a PACKET_TYPE_ROUTE_REPLY with an unknown format");
                                return;
                            }
                            else if (length != buffer[14] * 70 + 15)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_ROUTE_REPLY with wrong length: {0} bytes, expected {1} bytes", length, (buffer[14] * 70) + 15));
                                return;
                            }
                            client_route_0(pkt/*Mac*/, buffer[14], buffer.Skip(15).Take(buffer[14] * 70).ToArray());
                        } break;
                    case PacketTypes.PACKET_TYPE_LOG:
                        {
                            // Layout: bytes 13-16 serial, 17-32 source field, 33-48 channel field,
                            // 49 onward message. The minimum of 50 guarantees at least one message
                            // byte.
                            if (length < 50)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_LOG that is too short: {0} bytes", length));
                                return;
                            }

                            // Big-endian: bytes 00 00 01 02 give 258.
                            UInt32 serial = (UInt32)((UInt32)(buffer[13] << 24) | (UInt32)(buffer[14] << 16) | (UInt32)(buffer[15] << 8) | (UInt32)(buffer[16]));

                            int src_len;
                            int channel_len;
                            int msg_len;

                            // The source must have a zero within its 16-byte field, and the zero's
                            // position is its length; a zero in the first byte gives an empty
                            // source.
                            if ((src_len = memchr(buffer, 17, 0, 16)) < 0)
                            {
                                Debug.WriteLine("Received a PACKET_TYPE_LOG with non-terminated src");
                                return;
                            }
                            if ((channel_len = memchr(buffer, 33, 0, 16)) < 0)
                            {
                                Debug.WriteLine("Received a PACKET_TYPE_LOG with non-terminated channel");
                                return;
                            }
                            // The message has no terminator and runs to the end of the datagram,
                            // so the longest accepted packet is 49 + 255 = 304 bytes.
                            msg_len = length - 49;
                            if (msg_len > 255)
                            {
                                Debug.WriteLine("Received a PACKET_TYPE_LOG with too long message");
                                return;
                            }

                            client_log(pkt, serial, new string(Encoding.ASCII.GetChars(buffer, 17, src_len)), new string(Encoding.ASCII.GetChars(buffer, 33, channel_len)), new String(Encoding.ASCII.GetChars(buffer, 49, msg_len)));
                        } break;
                    case PacketTypes.PACKET_TYPE_RESOLV_CONF_REPLY:
                        {
                            // No format byte: the text runs from 13 to the end, so it is 0 to 1023
                            // bytes for lengths 13 to 1036.
                            if (length < 13)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_RESOLV_CONF_REPLY that is too short: {0} bytes", length));
                                return;
                            }
                            if (length > 1036)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_RESOLV_CONF_REPLY that is too long: {0} bytes", length));
                                return;
                            }
                            client_resolv_conf(pkt, new String(Encoding.ASCII.GetChars(buffer.Skip(13).Take(length - 13).ToArray())));
                        } break;
                    // Exactly 20 bytes: echoed client id in 13-18 and the result code in 19.
                    case PacketTypes.PACKET_TYPE_UPLOAD_CONFIG_ACK:
                        {
                            if (length != 20)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_UPLOAD_CONFIG_ACK that has wrong length: {0} bytes", length));
                                return;
                            }

                            
                            Monitor.Enter(NicStatusList); 
                            // The id comparison does not use the loop variable, so it runs once
                            // per registered interface. With no interfaces the reply falls through
                            // to the debug message. The lock is released before the handler is
                            // called.
                            foreach (var kvp in NicStatusList) { if (memcmp(ClientId, 0, buffer, 13, 6) == 0) { Monitor.Exit(NicStatusList);client_upload_config_result(pkt, buffer[19]);return; } }
                            Monitor.Exit(NicStatusList);
                            Debug.WriteLine("Received a PACKET_TYPE_UPLOAD_CONFIG_ACK ment for another host (DEBUG)");
                        } break;
                    case PacketTypes.PACKET_TYPE_DOWNLOAD_CONFIG_REPLY:
                        {
                            // Id in 13-18, format in 19, data from 20. The handler also requires
                            // 684 data bytes, so only 704-byte replies get through.
                            if (length < 20)
                            {
                                Debug.WriteLine(String.Format("Received a PACKET_TYPE_DOWNLOAD_CONFIG_REPLY that is too short: {0} bytes", length));
                                return;
                            }

                            
                            Monitor.Enter(NicStatusList); 
                            foreach (var kvp in NicStatusList) { if (memcmp(ClientId, 0, buffer, 13, 6) == 0) { Monitor.Exit(NicStatusList);client_download_config_result(pkt, buffer[19], buffer.Skip(20).Take(length - 20).ToArray()); return; } }
                            Monitor.Exit(NicStatusList);
                            Debug.WriteLine("Received a PACKET_TYPE_DOWNLOAD_CONFIG_REPLY ment for another host (DEBUG)");
                        } break;
                }
            }
        }


        /// <summary>
        /// The buffer is reused for every datagram. 10054 is the Winsock connection-reset code; on
        /// that code receiving starts over. Any other exception ends the thread, including the one
        /// raised when DestroySockets closes the socket, which is what lets its Join return.
        /// </summary>
        private void IPv4ReadThreadFunc()
        {
            byte[] buffer = new byte[8192];
            while (true)
            {
                try
                {
                    // ReceiveFrom needs an endpoint of the socket's family and writes the sender
                    // into it.
                    EndPoint EP = new IPEndPoint(IPAddress.Any, 0);
                    while (true)
                    {
                        int length = socket_ipv4.ReceiveFrom(buffer, ref EP);
                        ParsePacket(buffer, length, EP);
                    }
                }
                catch (SocketException e)
                {
                    if (e.ErrorCode == 10054) continue;     //Reset for LinkLocal addresses
                    Debug.WriteLine("IPv4 read thread exiting: " + e.Message);
                    break;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("IPv4 read thread exiting: " + e.Message);
                    break;
                }
            }
        }
        /// <summary>
        /// IPv6 twin of IPv4ReadThreadFunc, with the same buffer reuse, the same restart on 10054,
        /// and exit on any other error.
        /// </summary>
        private void IPv6ReadThreadFunc()
        {
            byte[] buffer = new byte[8192];
            while (true)
            {
                try
                {
                    EndPoint EP = new IPEndPoint(IPAddress.IPv6Any, 0);
                    while (true)
                    {
                        int length = socket_ipv6.ReceiveFrom(buffer, ref EP);
                        ParsePacket(buffer, length, EP);
                    }
                }
                catch (SocketException e)
                {
                    if (e.ErrorCode == 10054) continue;     //Reset for LinkLocal addresses
                    Debug.WriteLine("IPv6 read thread exiting: " + e.Message);
                    break;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("IPv6 read thread exiting: " + e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Written at offset 0 of every outgoing packet by SendBuffer and SendPing.
        /// </summary>
        private static readonly byte[] header = new byte[] { 0x45, 0x6D, 0x4E, 0x65, 0x4D, 0x61 };

        /// <summary>
        /// The caller sets byte 6 and the payload from 13. This method overwrites bytes 0-5 and
        /// 7-12, so the buffer needs at least 13 bytes. It sends unicast to each static address of
        /// a matching family, then multicasts on each interface with a nonzero mask. Each failed
        /// send is logged and does not stop the rest.
        /// </summary>
        internal void SendBuffer(byte[] buffer)
        {
            lock (NicStatusList)
            {
                header.CopyTo(buffer, 0);
                this.ClientId.CopyTo(buffer, 7);

                foreach (var IP in StaticProbeIPs)
                {

                    try
                    {
                        if (IP.AddressFamily == AddressFamily.InterNetwork)
                            socket_ipv4.SendTo(buffer, new IPEndPoint(IP, sendport));
                        else if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                            socket_ipv6.SendTo(buffer, new IPEndPoint(IP, sendport));

                    }
                    catch (Exception e) { Debug.WriteLine("Failed to SendBuffer(" + IP + "): " + e.Message); }
                }

                foreach (var nic in NicStatusList)
                {
                    if (!(nic.Value.mask == 0)) { 
                        if (socket_ipv4 != null && (nic.Value.mask & (InterfaceSearchMask.IPv4_Local | InterfaceSearchMask.IPv4_Site | InterfaceSearchMask.IPv4_Org)) != 0)
                        {
                            try
                            {
                                IPInterfaceProperties props = nic.Value.nif.GetIPProperties();
                                IPv4InterfaceProperties v4props = props.GetIPv4Properties();
                                socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(v4props.Index));

                                if ((nic.Value.mask & InterfaceSearchMask.IPv4_Local) != 0) socket_ipv4.SendTo(buffer, new IPEndPoint(addr_ipv4_local, sendport));
                                if ((nic.Value.mask & InterfaceSearchMask.IPv4_Site) != 0) socket_ipv4.SendTo(buffer, new IPEndPoint(addr_ipv4_site, sendport));
                                if ((nic.Value.mask & InterfaceSearchMask.IPv4_Org) != 0) socket_ipv4.SendTo(buffer, new IPEndPoint(addr_ipv4_org, sendport));

                            }
                            catch (Exception e) { Debug.WriteLine("Failed to SendBuffer: " + e.Message); }
                        }

                        if (socket_ipv6 != null && (nic.Value.mask & (InterfaceSearchMask.IPv6_Local | InterfaceSearchMask.IPv6_Site | InterfaceSearchMask.IPv6_Org)) != 0)
                        {
                            try
                            {
                                IPInterfaceProperties props = nic.Value.nif.GetIPProperties();
                                IPv6InterfaceProperties v6props = props.GetIPv6Properties();
                                // The IPv6 option takes the interface index as is.
                                socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, v6props.Index);
                                if ((nic.Value.mask & InterfaceSearchMask.IPv6_Local) != 0) socket_ipv6.SendTo(buffer, new IPEndPoint(addr_ipv6_local, sendport));
                                if ((nic.Value.mask & InterfaceSearchMask.IPv6_Site) != 0) socket_ipv6.SendTo(buffer, new IPEndPoint(addr_ipv6_site, sendport));
                                if ((nic.Value.mask & InterfaceSearchMask.IPv6_Org) != 0) socket_ipv6.SendTo(buffer, new IPEndPoint(addr_ipv6_org, sendport));

                            }
                            catch (Exception e) { Debug.WriteLine("Failed to SendBuffer: " + e.Message); }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The caller must hold the NicStatusList monitor. It builds a 20-byte IPv4 and a 32-byte
        /// IPv6 identify request, with the address at byte 14 and the local port big-endian in the
        /// last two bytes. Example: port 53230 = 0xCFEE gives bytes 0xCF, 0xEE. Unicast probes
        /// carry IPAddress.Any or IPv6Any as the address.
        /// </summary>
        private void SendPing_NicStatusList_Locked()
        {
            Byte[] buffer4 = new Byte[20];
            Byte[] buffer6 = new Byte[32];

            header.CopyTo(buffer4, 0);
            header.CopyTo(buffer6, 0);

            this.ClientId.CopyTo(buffer4, 7);
            this.ClientId.CopyTo(buffer6, 7);

            foreach (var IP in StaticProbeIPs)
            {

                try
                {
                    if (IP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        buffer4[6] = ((byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST);
                        // Byte 13 tells the two request forms apart: 2 in this 20-byte form and 10
                        // in the 32-byte form.
                        buffer4[13] = (byte)2;
                        buffer4[18] = (byte)(port_ipv4 >> 8);
                        buffer4[19] = (byte)(port_ipv4 & 0xFF);
                        IPAddress.Any.GetAddressBytes().CopyTo(buffer4, 14);

                        socket_ipv4.SendTo(buffer4, new IPEndPoint(IP, sendport));
                    }
                    else if (IP.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        buffer6[13] = (byte)10;
                        buffer6[6] = ((byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST);
                        buffer6[30] = (byte)(port_ipv6 >> 8);
                        buffer6[31] = (byte)(port_ipv6 & 0xFF);
                        IPAddress.IPv6Any.GetAddressBytes().CopyTo(buffer6, 14);
                        socket_ipv6.SendTo(buffer6, new IPEndPoint(IP, sendport));
                    }
                }
                catch (Exception e) { Debug.WriteLine("Failed to SendPing(" + IP + "): " + e.Message); }
            }

            // Each multicast send first copies its group address into the payload, so every copy
            // names the group it was sent to. The shared buffers are rewritten on every pass, so
            // an earlier static probe leaves nothing stale behind.
            foreach (var nic in NicStatusList)
            {
                if (!(nic.Value.mask == 0))
                {
                    if (socket_ipv4 != null && (nic.Value.mask & (InterfaceSearchMask.IPv4_Local | InterfaceSearchMask.IPv4_Site | InterfaceSearchMask.IPv4_Org)) != 0)
                    {
                        try
                        {
                            buffer4[6] = ((byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST);
                            buffer4[13] = (byte)2;
                            buffer4[18] = (byte)(port_ipv4 >> 8);
                            buffer4[19] = (byte)(port_ipv4 & 0xFF);

                            IPInterfaceProperties props = nic.Value.nif.GetIPProperties();
                            IPv4InterfaceProperties v4props = props.GetIPv4Properties();
                            // Chooses this interface for the outgoing multicast, as SendBuffer
                            // does.
                            socket_ipv4.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(v4props.Index));

                            if ((nic.Value.mask & InterfaceSearchMask.IPv4_Local) != 0)
                            {
                                addr_ipv4_local.GetAddressBytes().CopyTo(buffer4, 14);
                                socket_ipv4.SendTo(buffer4, new IPEndPoint(addr_ipv4_local, sendport));
                            }
                            if ((nic.Value.mask & InterfaceSearchMask.IPv4_Site) != 0)
                            {
                                addr_ipv4_site.GetAddressBytes().CopyTo(buffer4, 14);
                                socket_ipv4.SendTo(buffer4, new IPEndPoint(addr_ipv4_site, sendport));
                            }
                            if ((nic.Value.mask & InterfaceSearchMask.IPv4_Org) != 0)
                            {
                                addr_ipv4_org.GetAddressBytes().CopyTo(buffer4, 14);
                                socket_ipv4.SendTo(buffer4, new IPEndPoint(addr_ipv4_org, sendport));
                            }
                        }
                        catch (Exception e) { Debug.WriteLine("Failed to SendPing: " + e.Message); }
                    }

                    if (socket_ipv6 != null && (nic.Value.mask & (InterfaceSearchMask.IPv6_Local | InterfaceSearchMask.IPv6_Site | InterfaceSearchMask.IPv6_Org)) != 0)
                    {
                        try
                        {
                            buffer6[13] = (byte)10;
                            buffer6[6] = ((byte)PacketTypes.PACKET_TYPE_IDENTIFY_REQUEST);
                            buffer6[30] = (byte)(port_ipv6 >> 8);
                            buffer6[31] = (byte)(port_ipv6 & 0xFF);

                            IPInterfaceProperties props = nic.Value.nif.GetIPProperties();
                            IPv6InterfaceProperties v6props = props.GetIPv6Properties();
                            socket_ipv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, v6props.Index);
                            if ((nic.Value.mask & InterfaceSearchMask.IPv6_Local) != 0)
                            {
                                addr_ipv6_local.GetAddressBytes().CopyTo(buffer6, 14);
                                socket_ipv6.SendTo(buffer6, new IPEndPoint(addr_ipv6_local, sendport));
                            }
                            if ((nic.Value.mask & InterfaceSearchMask.IPv6_Site) != 0)
                            {
                                addr_ipv6_site.GetAddressBytes().CopyTo(buffer6, 14);
                                socket_ipv6.SendTo(buffer6, new IPEndPoint(addr_ipv6_site, sendport));
                            }
                            if ((nic.Value.mask & InterfaceSearchMask.IPv6_Org) != 0)
                            {
                                addr_ipv6_org.GetAddressBytes().CopyTo(buffer6, 14);
                                socket_ipv6.SendTo(buffer6, new IPEndPoint(addr_ipv6_org, sendport));
                            }
                        }
                        catch (Exception e) { Debug.WriteLine("Failed to SendPing: " + e.Message); }
                    }
                }
            }
        }

        /// <summary>
        /// IPv4 groups that each interface joins and that sends target; the mask flags pick which
        /// ones are used per interface.
        /// </summary>
        private IPAddress addr_ipv4_local = IPAddress.Parse("239.255.10.11"),
            addr_ipv4_org = IPAddress.Parse("239.192.10.11"),
            addr_ipv4_site = IPAddress.Parse("239.195.10.11");

        /// <summary>
        /// IPv6 groups, used the same way as the IPv4 ones through the IPv6 mask flags.
        /// </summary>
        private IPAddress addr_ipv6_local = IPAddress.Parse("ff03::1:203:405:607:809:a0b"),
            addr_ipv6_org = IPAddress.Parse("ff05::1:203:405:607:809:a0b"),
            addr_ipv6_site = IPAddress.Parse("ff08::1:203:405:607:809:a0b");




        /// <summary>
        /// Runs the action through the invoker when it reports InvokeRequired, and inline
        /// otherwise. With no invoker it throws. Called from a read thread through client_appeared,
        /// that exception reaches the read loop's general catch and ends the thread.
        /// </summary>
        internal void InvokeWhenNeeded(Action del)
        {
            if (eventInvoker == null) throw new Exception("libEmNeMa.EventInvoker is not set. Please provide an invoker");
            if (eventInvoker.InvokeRequired) eventInvoker.Invoke(del);
            else del();
        }


        /// <summary>
        /// Set it before enabling: without it, new devices cannot be added and interface events and
        /// offline changes only produce logged exceptions.
        /// </summary>
        [Browsable(true), DefaultValue(null)]
        public IInvoker EventInvoker { get { return eventInvoker; } set { eventInvoker = value; } }
        /// <summary>
        /// Destination port on the devices for every probe and request; it is separate from the
        /// local ports the sockets bind.
        /// </summary>
        const int sendport = 4322;
    }
}
