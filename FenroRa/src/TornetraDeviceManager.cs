/*
 * Keeps a registry-backed list of containers, each pairing a protocol-level TornetraDeviceBase
 * object with a libemnema EmNeMaDevice, and matches the two by the EmNeMa device's string id. The
 * constructor rebuilds containers from the Devices registry subkey. Assigning the emnema
 * dependency property then subscribes to the library's device list and replays it: each announced
 * device is attached to the container holding its id, or a new container is created, which may
 * build a protocol object from the device model. Each container writes its state back to its own
 * registry subkey, keeps the manager's serial-number and id indexes current from device property
 * changes, and forwards its device's write-queue events into the shared WriteQueue. A container
 * disposes itself once it holds neither object, which also deletes its subkey; disposing the
 * manager closes the registry keys first, so the containers it then disposes keep their stored
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using libemnema;
using Microsoft.Win32;
using System.ComponentModel;
using System.Net;
using System.Diagnostics;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Timers;
using System.Globalization;
namespace FenroRa
{
    public class TornetraDeviceManager : DependencyObject, IDisposable
    {
        private static TraceSwitch traceSNMPDetectionSwitch =
            new TraceSwitch("TornetraSNMPDetectionSwitch", "Trace the detection threads for barnone SNMP devices");

        #region Find Tornetras and their clients

        #region Dictionaires
        /// <summary>
        /// Index from firmware serial number to container, kept by the firmwareSerialNumber
        /// handling in each container; a container appears under at most one serial, and a later
        /// container reporting the same serial takes over the entry.
        /// </summary>
        private Dictionary<string, TornetraDeviceContainer> TornetraDeviceContainersBySerialNumber = new Dictionary<string, TornetraDeviceContainer>();
        /// <summary>
        /// Index from EmNeMa device id (the EmNeMaDevice's ToString) to container, kept only by the
        /// EmnemaDevice_Id setter; it holds at most one container per id, since a container given
        /// an id already present disposes itself.
        /// </summary>
        private Dictionary<string, TornetraDeviceContainer> TornetraDeviceContainersByEmNeMaId = new Dictionary<string, TornetraDeviceContainer>();
        #endregion
        #region collections

        /// <summary>
        /// Every live container, added through AddTornetraDeviceContainer from the container
        /// constructor and removed on container disposal; a container's property-change handling
        /// ignores events once it is no longer in here.
        /// </summary>
        private ObservableCollection<TornetraDeviceContainer> TornetraDeviceContainerCollectionReal = new ObservableCollection<TornetraDeviceContainer>();
        /// <summary>
        /// Read-only view over the real collection for outside callers, created in the constructor
        /// and following its changes.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<TornetraDeviceContainer> TornetraDeviceContainerCollection;
        #endregion
        #region Destructors/constructors
        /// <summary>
        /// Opens or creates the Devices subkey and rebuilds one container per subkey whose name
        /// parses as a Guid; the Guid becomes the container id, so the container reopens that same
        /// subkey. A subkey without DeviceType is deleted, and any exception while reading one
        /// entry, including a name that isn't a Guid, skips just that entry.
        /// </summary>
        public TornetraDeviceManager(RegistryKey RegistryKeyBase)
        {
            WriteQueue = new ObservableCollection<WriteQueueObject>();
            TornetraDeviceContainerCollection = new System.Collections.ObjectModel.ReadOnlyObservableCollection<TornetraDeviceContainer>(TornetraDeviceContainerCollectionReal);
            this.RegistryKeyBase = RegistryKeyBase;
            RegistryDeviceBase = RegistryKeyBase.CreateSubKey("Devices");
            foreach (string Device in RegistryDeviceBase.GetSubKeyNames().ToArray())
            {
                try
                {
                    Guid Id = Guid.Parse(Device);
                    using (RegistryKey reg = RegistryDeviceBase.OpenSubKey(Device))
                    {
                        string DeviceType = (string)reg.GetValue("DeviceType");
                        if (DeviceType == null)
                        {
                            RegistryDeviceBase.DeleteSubKey(Device);
                        }
                        else
                        {
                            // Stored values are escaped on write (backslash doubled first, then
                            // newline and carriage return turned into \n and \r). Unescaping reads
                            // them back in one pass, so a backslash followed by a literal n is not
                            // misread. Both sides use the same pair.
                            string Serialize = TornetraDeviceBase.serialize_unescape((string)reg.GetValue("DeviceSerialize"));
                            string EmnemaDevice_Id = (string)reg.GetValue("EmnemaDevice_Id", null);

                            //We aren't done, but we need this for future Comparison
                            TornetraDeviceContainer container = new TornetraDeviceContainer(this, Id, null, EmnemaDevice_Id);
                            // Setting TornetraDevice here replays Serialize, EmnemaDevice_Id and
                            // firmwareSerialNumber, so the serial index is filled and the
                            // serialization is written back at once; the container's EmnemaDevice
                            // stays null until the library announces a device with the matching
                            // id.
                            container.TornetraDevice = TornetraDeviceBase.Deserialize(this, DeviceType, Serialize);
                        }
                    }
                }
                catch
                {

                }
            }
        }
        #endregion

        #region temporary
        /// <summary>
        /// Each Spawn method makes a container with a fresh Guid and no EmNeMa link, so its
        /// registry subkey is created at once, and the device type and serialization are stored as
        /// soon as the initializer sets TornetraDevice.
        /// </summary>
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyBarnMini22DeviceSNMP()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = SNMPObjectBarnMini22.NewWithDefaults(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyBTFxDeviceSNMP()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = SNMPObjectBTF1x.NewWithDefaults(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyBTFxDeviceTelnet()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = TelnetObjectBTF1x.NewWithDefaults(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyBarnMini05()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = BarnMini05.NewWithDefaults(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyBarnMini22()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = BarnMini22.NewWithDefaults(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyTSLTallyClient()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new TSLTallyClient(this.Dispatcher) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyTSLTallyServer()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new TSLTallyServer(this.Dispatcher) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewEmptyAlarmDevice()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new AlarmDevice(this) };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewBarnColor_4x3G_SDIClient()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new BarnColor_4x3G_SDI(this.Dispatcher, IPAddress.Parse("0.0.0.0"), 2167, null, 2167, "", "", "") };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewBarnColor_4xEthPoEClient()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new BarnColor_4xEthPoE(this.Dispatcher, IPAddress.Parse("0.0.0.0"), 2167, null, 2167, "", "", "") };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer SpawnNewBarnColor_4xSFP_Flex()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new BarnColor_4xSFP_Flex(this.Dispatcher, IPAddress.Parse("0.0.0.0"), 2167, null, 2167, "", "", "") };
        }
        [Obsolete("This is only a temporary call")]
        public TornetraDeviceContainer BarnMini11Client()
        {
            return new TornetraDeviceContainer(this, Guid.NewGuid(), null, null) { TornetraDevice = new BarnMini11(this.Dispatcher, IPAddress.Parse("0.0.0.0"), 2167, null, 2167, "", "", "") };
        }

        #endregion

        /// <summary>
        /// Reads the serial index, which only holds containers whose device reported a non-empty
        /// firmwareSerialNumber.
        /// </summary>
        public TornetraDeviceContainer GetTornetraDeviceBySerialNumber(string SerialNumber)
        {
            return TornetraDeviceContainersBySerialNumber.GetValueByKeyOrNull(SerialNumber);
        }

        #region dependency: emnema

        /// <summary>
        /// Registered dependency property; its change callback forwards the new value to the
        /// private _emnema setter, which does the actual subscription swap.
        /// </summary>
        private static readonly DependencyProperty emnemaProperty =
            DependencyProperty.Register("emnema", typeof(LibEmNeMa), typeof(TornetraDeviceManager), new UIPropertyMetadata(emnemaChangedCallback));
        private static void emnemaChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TornetraDeviceManager)d)._emnema = e.NewValue as LibEmNeMa;
        }
        /// <summary>
        /// Backing field for the currently subscribed library; _emnema compares against it, so
        /// assigning the same instance again does nothing.
        /// </summary>
        internal LibEmNeMa __emnema;
        /// <summary>
        /// The old list is unsubscribed and a synthetic Reset detaches every container's
        /// EmnemaDevice; the new list is then subscribed and its whole current content replayed as
        /// an Add, so devices already present are matched to containers.
        /// </summary>
        private LibEmNeMa _emnema
        {
            set
            {
                if (value == __emnema)
                {
                    return;
                }
                if (__emnema != null)
                {
                    __emnema.DeviceList.CollectionChanged -= emnema_DeviceList_CollectionChanged;
                    // Reset clears the EmNeMa device from every container; containers with no
                    // protocol object then dispose themselves through CheckRemove.
                    emnema_DeviceList_CollectionChanged(this.emnema, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                __emnema = value;
                if (__emnema != null)
                {
                    __emnema.DeviceList.CollectionChanged += emnema_DeviceList_CollectionChanged;
                    // Passing the whole DeviceList as the new items makes the Add branch walk
                    // every existing device once.
                    emnema_DeviceList_CollectionChanged(this.emnema, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, __emnema.DeviceList));
                }
            }
        }
        public LibEmNeMa emnema
        {
            get { return (LibEmNeMa)GetValue(emnemaProperty); }
            set { SetValue(emnemaProperty, value); }
        }
        /// <summary>
        /// Each change kind is handled in its own branch and then jumps to the empty Replace/Move
        /// branch, which serves as the shared exit; Replace and Move themselves change nothing.
        /// </summary>
        private void emnema_DeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    //The collection has been cleared and is from here on empty
                    foreach (TornetraDeviceContainer device in this.TornetraDeviceContainerCollectionReal.ToList())
                    {
                        device.EmnemaDevice = null;
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Remove:
                    // Removed items are looked up by their ToString, the same key the EmnemaDevice
                    // setter stores; the container keeps its id, so unless it disposes itself for
                    // lacking a protocol object it can be matched again if the device returns.
                    foreach (object item in e.OldItems)
                    {
                        string key = item.ToString();
                        if (TornetraDeviceContainersByEmNeMaId.ContainsKey(key))
                        {
                            TornetraDeviceContainersByEmNeMaId[key].EmnemaDevice = null;
                        }
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Add:
                    // For each new device: if a container already holds its id and has no device,
                    // the device is attached there; if that container already has one, the new
                    // device is ignored apart from a debugger break; otherwise a new container is
                    // created.
                    foreach (EmNeMaDevice item in e.NewItems)
                    {
                        string key = item.ToString();
                        if (TornetraDeviceContainersByEmNeMaId.ContainsKey(key))
                        {
                            //yes, tornetra has some how something for us
                            if (TornetraDeviceContainersByEmNeMaId[key].EmnemaDevice != null)
                            {
                                //Buu, we already have someone else?
                                if (Debugger.IsAttached)
                                {
                                    Debugger.Break();
                                }
                            }
                            else
                            {
                                TornetraDeviceContainersByEmNeMaId[key].EmnemaDevice = item;
                            }
                        }
                        else
                        {
                            // The result is not kept because the constructor adds the container to
                            // the collection and, through its id, to the id index.
                            new TornetraDeviceContainer(this, Guid.NewGuid(), item, key);
                        }
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    //nah, not needed
                    break;
            }
        }
        /// <summary>
        /// Load-file items go after the run of load-file items at the front of the queue and before
        /// everything else; other items are appended. Example: with [L1, L2, X] a new L3 lands at
        /// index 2, giving [L1, L2, L3, X]; with [X, L1] the loop stops at 0 and L3 goes first,
        /// giving [L3, X, L1].
        /// </summary>
        internal void WriteQueueAdded(IWriteQueueDevice Sender, WriteQueueObject Object)
        {
            if (Object is TelnetObject.WriteQueueObjectLoadFileData)
            {
                int Pos = 0;
                for (Pos = 0; Pos < WriteQueue.Count(); Pos++)
                {
                    if (!(WriteQueue[Pos] is TelnetObject.WriteQueueObjectLoadFileData))
                    {
                        break;
                    }
                }
                WriteQueue.Insert(Pos, Object);
            }
            else
            {
                WriteQueue.Add(Object);
            }
        }
        /// <summary>
        /// Removes one queued object if present; an object not in the queue is ignored.
        /// </summary>
        internal void WriteQueueRemoved(IWriteQueueDevice Sender, WriteQueueObject Object)
        {
            if (WriteQueue.Contains(Object))
            {
                WriteQueue.Remove(Object);
            }
        }
        /// <summary>
        /// Drops every queued object whose Target is the given device; the snapshot lets entries be
        /// removed while iterating.
        /// </summary>
        internal void WriteQueueDeviceRemoved(IWriteQueueDevice Sender)
        {
            foreach (WriteQueueObject obj in WriteQueue.ToList())
            {
                if (obj.Target == Sender)
                {
                    WriteQueue.Remove(obj);
                }
            }
        }
        #endregion

        /// <summary>
        /// Binds at most one protocol object and one EmNeMa device to a Guid and a registry subkey
        /// under the manager's Devices key. Both property setters detach the old object fully
        /// before attaching the new one, and both end in CheckRemove, which disposes the container
        /// once neither is held.
        /// </summary>
        public class TornetraDeviceContainer : INotifyPropertyChanged, IDisposable
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #region Public attributes
            /// <summary>
            /// Set at construction; its string form names the container's registry subkey.
            /// </summary>
            public Guid? Id
            {
                get;
                internal set;
            }

            private TornetraDeviceBase _TornetraDevice;
            public TornetraDeviceBase TornetraDevice
            {
                get
                {
                    return _TornetraDevice;
                }
                // Swaps the protocol object, stores its type under DeviceType (deleted when null),
                // raises TornetraDevice and finally runs CheckRemove; assigning the same object
                // does nothing.
                internal set
                {
                    if (_TornetraDevice == value)
                    {
                        return;
                    }

                    // Detaching the old device: its IPs are unregistered, its back references
                    // cleared, its events unhooked, its queued writes purged from the manager, and
                    // only then is it disposed.
                    if (_TornetraDevice != null)
                    {
                        if (_TornetraDevice is INetworkConfig)
                        {
                            IPAddressEntry.UnregisterIPAddresses(_TornetraDevice);
                        }
                        _TornetraDevice.Owner = null;
                        _TornetraDevice.EmnemaIPs = null;
                        _TornetraDevice.EmNeMaLogTable = null;
                        _TornetraDevice.PropertyChanged -= _TornetraDevice_PropertyChanged;
                        if (_TornetraDevice is IWriteQueueDevice)
                        {
                            IWriteQueueDevice dev = (IWriteQueueDevice)_TornetraDevice as IWriteQueueDevice;
                            dev.WriteQueueAdd -= dev_WriteQueueAdd;
                            dev.WriteQueueRemove -= dev_WriteQueueRemoved;
                            // Queued writes addressed to the old device are dropped, so the shared
                            // queue stops holding writes for the disposed object.
                            Parent.WriteQueueDeviceRemoved(dev);
                        }
                        _TornetraDevice.Dispose();
                        _TornetraDevice = null;
                        // With a null sender the handler removes this container from the serial
                        // index and, as dev is null, adds nothing back.
                        _TornetraDevice_PropertyChanged(null, new PropertyChangedEventArgs("firmwareSerialNumber"));

                    }
                    _TornetraDevice = value;
                    if (_TornetraDevice != null)
                    {
                        _TornetraDevice.Owner = this;
                        if (_TornetraDevice is INetworkConfig)
                        {
                            INetworkConfig xd = (INetworkConfig)_TornetraDevice;
                            IPAddressEntry.RegisterAndUpdateIPAddresses(_TornetraDevice, xd.EmnemaStatusIP);
                        }
                        _TornetraDevice.PropertyChanged += _TornetraDevice_PropertyChanged;
                        // Replaying these three names runs the same handler paths a live change
                        // would: Serialize stores the serialization, EmnemaDevice_Id copies the
                        // device's id if it has one, and firmwareSerialNumber indexes the serial.
                        // They run before the log table and IP list are handed over below.
                        _TornetraDevice_PropertyChanged(this._TornetraDevice, new PropertyChangedEventArgs("Serialize"));
                        _TornetraDevice_PropertyChanged(this._TornetraDevice, new PropertyChangedEventArgs("EmnemaDevice_Id"));
                        _TornetraDevice_PropertyChanged(this._TornetraDevice, new PropertyChangedEventArgs("firmwareSerialNumber"));

                        if (_TornetraDevice is IWriteQueueDevice)
                        {
                            IWriteQueueDevice dev = (IWriteQueueDevice)_TornetraDevice as IWriteQueueDevice;
                            dev.WriteQueueAdd += dev_WriteQueueAdd;
                            dev.WriteQueueRemove += dev_WriteQueueRemoved;
                        }

                        // The device receives the container's log table and IP list, which the
                        // EmNeMa side fills through the log and IP config handlers.
                        _TornetraDevice.EmNeMaLogTable = EmNeMaLogTable;
                        _TornetraDevice.EmnemaIPs = EmnemaIPs;

                    }

                    if (Register != null)
                    {
                        if (_TornetraDevice != null)
                        {
                            Register.SetValue("DeviceType", _TornetraDevice.GetType());
                        }
                        else
                        {
                            Register.DeleteValue("DeviceType");
                        }
                    }
                    NotifyPropertyChanged("TornetraDevice");
                    // After setting null, a container with no EmNeMa device attached is empty, and
                    // CheckRemove disposes it.
                    CheckRemove();
                }
            }

            /// <summary>
            /// Forwards removals from the device's queue to the manager's shared queue.
            /// </summary>
            private void dev_WriteQueueRemoved(object sender, WriteQueueObjectEventArgs e)
            {
                this.Parent.WriteQueueRemoved(sender as IWriteQueueDevice, e.obj);
            }

            /// <summary>
            /// Forwards additions to the manager, which applies the load-file ordering rule.
            /// </summary>
            private void dev_WriteQueueAdd(object sender, WriteQueueObjectEventArgs e)
            {
                this.Parent.WriteQueueAdded(sender as IWriteQueueDevice, e.obj);
            }

            /// <summary>
            /// Stamps LastOnline in the registry with the current time in invariant format, only
            /// while a device is attached with a non-null CurrentProtocol; the in-memory
            /// _LastOnline is not touched.
            /// </summary>
            public void PushLastOnline()
            {
                if (Register != null && _TornetraDevice != null && _TornetraDevice.CurrentProtocol != null)
                {
                    Register.SetValue("LastOnline", DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo), RegistryValueKind.String);
                }
            }
            /// <summary>
            /// Mirrors device property changes into the registry and the manager's indexes,
            /// checking each name independently. Events for a container no longer in the manager's
            /// collection are ignored, which covers changes raised while it is being disposed.
            /// </summary>
            private void _TornetraDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                TornetraDeviceBase dev = sender as TornetraDeviceBase;
                if (Parent == null || !Parent.TornetraDeviceContainerCollectionReal.Contains(this))
                {
                    //This thing has been deleted, never mind
                    return;
                }
                if (e.PropertyName == "Serialize")
                {
                    if (Register != null)
                    {
                        Register.SetValue("DeviceSerialize", TornetraDeviceBase.serialize_escape(this.TornetraDevice.Serialize()));
                    }
                }
                // The registry stamp needs a protocol, but _LastOnline is set on every protocol
                // change, so going offline records the moment the protocol was lost.
                if (e.PropertyName == "CurrentProtocol")
                {
                    if (Register != null && dev.CurrentProtocol != null)
                    {
                        Register.SetValue("LastOnline", DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo), RegistryValueKind.String);
                    }
                    this._LastOnline = DateTime.Now;
                }
                if (e.PropertyName == "firmwareSerialNumber")
                {
                    // The loop stops after the first match, since the index holds at most one
                    // entry per container.
                    foreach (var a in Parent.TornetraDeviceContainersBySerialNumber)
                    {
                        if (a.Value == this)
                        {
                            Parent.TornetraDeviceContainersBySerialNumber.Remove(a.Key);
                            break;
                        }
                    }
                    if (dev != null && dev.firmwareSerialNumber != null && dev.firmwareSerialNumber != "")
                    {
                        // Indexer assignment replaces any container already registered under this
                        // serial.
                        Parent.TornetraDeviceContainersBySerialNumber[dev.firmwareSerialNumber] = this;
                    }
                }
                if (e.PropertyName == "EmnemaDevice_Id")
                {
                    // A mismatch with the attached EmNeMa device only breaks into the debugger;
                    // the device's id is still copied.
                    if (dev.EmnemaDevice_Id != null)
                    {
                        if (EmnemaDevice != null && EmnemaDevice.ToString() != dev.EmnemaDevice_Id)
                        {
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                        }
                        this.EmnemaDevice_Id = dev.EmnemaDevice_Id;
                    }
                }
                // Validates a proposed id: throws if another container already holds it, or if the
                // device already has a different non-empty id. Since event handlers run inside the
                // raiser's call, both exceptions reach the device code that raised the change.
                if (e.PropertyName == "PreCheckEmnemaDevice_Id")
                {
                    //"Hey got precheck, changing to precheck"

                    if (Parent.TornetraDeviceContainersByEmNeMaId.ContainsKey(this._TornetraDevice.PreCheckEmnemaDevice_Id) &&
                        Parent.TornetraDeviceContainersByEmNeMaId[this._TornetraDevice.PreCheckEmnemaDevice_Id] != this)
                    {
                        throw new Exception("Another device with the same uniqe identified already exists: " + this._TornetraDevice.PreCheckEmnemaDevice_Id);
                    }
                    if (dev.EmnemaDevice_Id != null)
                    {
                        if (dev.EmnemaDevice_Id != "" && dev.EmnemaDevice_Id != dev.PreCheckEmnemaDevice_Id)
                        {
                            throw new Exception("Device already has a uniqe identifier: " + dev.EmnemaDevice_Id + " and we tried to change it into " + dev.PreCheckEmnemaDevice_Id);
                        }
                        // Only the device's current id is copied; the proposed id itself is not
                        // stored here.
                        this.EmnemaDevice_Id = dev.EmnemaDevice_Id;
                    }
                }
                if (e.PropertyName == "EmnemaStatusIP")
                {
                    // Re-registers the device's addresses whenever its status IP changes; devices
                    // without network configuration are skipped.
                    INetworkConfig xd = this._TornetraDevice as INetworkConfig;
                    if (xd != null)
                    {
                        IPAddressEntry.RegisterAndUpdateIPAddresses(this._TornetraDevice, xd.EmnemaStatusIP);
                    }
                }
            }



            private libemnema.EmNeMaDevice _EmnemaDevice;
            public libemnema.EmNeMaDevice EmnemaDevice
            {
                get
                {
                    return _EmnemaDevice;
                }
                // Assigning the same device does nothing. Setting null does not clear
                // EmnemaDevice_Id, so the container stays matchable when the device is announced
                // again.
                internal set
                {
                    if (_EmnemaDevice == value)
                        return;

                    // Detaching the old device: its addresses are unregistered, its log and IP
                    // events unhooked, and under the IP list lock it is removed from the library
                    // and the container's IP list emptied.
                    if (_EmnemaDevice != null)
                    {

                        if (_EmnemaDevice.IPConfig != null)
                        {
                            IPAddressEntry.UnregisterIPAddresses(_EmnemaDevice);
                        }

                        _EmnemaDevice.DeviceLog -= _EmnemaDevice_DeviceLog;
                        _EmnemaDevice.DeviceIPConfig -= _EmnemaDevice_DeviceIPConfig;

                        // The IP config handler takes the same lock, so clearing cannot interleave
                        // with an update from that event.
                        lock (EmnemaIPs)
                        {
                            if (this.Parent?.emnema != null)
                            {
                                this.Parent.emnema.RemoveClient(_EmnemaDevice);
                            }
                            EmnemaIPs.Clear();
                        }
                    }


                    _EmnemaDevice = value;

                    if (_EmnemaDevice != null)
                    {
                        _EmnemaDevice.DeviceIPConfig += _EmnemaDevice_DeviceIPConfig;
                        if (_EmnemaDevice.IPConfig != null)
                        {
                            // A device that already has an IP config is replayed through the
                            // handler, so the IP list is filled without waiting for the next
                            // event.
                            _EmnemaDevice_DeviceIPConfig(_EmnemaDevice, new EmNeMaDevice.EventIPconfigArgs(_EmnemaDevice.IPConfig));
                        }
                        _EmnemaDevice.GetCompleteLogAndAddEvent(_EmnemaDevice_DeviceLog);
                        // The id is the device's ToString, the same key the manager's list handler
                        // looks up.
                        this.EmnemaDevice_Id = value.ToString();
                    }


                    NotifyPropertyChanged("EmnemaDevice");
                    // When no protocol object exists yet, one is chosen from the model. Models
                    // starting with BTF1- get the Telnet variant when the minor or major version
                    // is at least 1, else SNMP: version 0.0 gives SNMP, 0.3 and 1.0 give Telnet.
                    // BarnMini-05 and BarnMini-22 must match exactly; any other model leaves the
                    // container without a protocol object.
                    if (_TornetraDevice == null && _EmnemaDevice != null)
                    {
                        // The length check keeps Substring from throwing on models shorter than
                        // five characters.
                        if (_EmnemaDevice.Model.Count() >= 5 && _EmnemaDevice.Model.Substring(0, 5) == "BTF1-")
                        {
                            if (_EmnemaDevice.VersionMinor >= 1 || _EmnemaDevice.VersionMajor >= 1)
                            {
                                this.TornetraDevice = TelnetObjectBTF1x.NewWithDefaults(Parent);
                            }
                            else
                            {
                                this.TornetraDevice = SNMPObjectBTF1x.NewWithDefaults(Parent);
                            }
                        }
                        else if (_EmnemaDevice.Model == "BarnMini-05")
                        {
                            this.TornetraDevice = BarnMini05.NewWithDefaults(Parent);

                        }
                        else if (_EmnemaDevice.Model == "BarnMini-22")
                        {
                            this.TornetraDevice = BarnMini22.NewWithDefaults(Parent);

                        }
                    }
                    // After the device is cleared, a container without a protocol object disposes
                    // itself here.
                    CheckRemove();
                }
            }

            private string _EmnemaDevice_Id;
            public string EmnemaDevice_Id
            {
                get
                {
                    return _EmnemaDevice_Id;
                }
                // Re-keys the id index: the old key is removed first, then the new one added. If
                // the new id already belongs to another container, this container drops the id and
                // disposes itself, so the earlier holder keeps the id.
                set
                {
                    if (_EmnemaDevice_Id == value)
                    {
                        return;
                    }

                    if (_EmnemaDevice_Id != null)
                    {
                        Parent.TornetraDeviceContainersByEmNeMaId.Remove(_EmnemaDevice_Id);
                    }
                    _EmnemaDevice_Id = value;
                    if (_EmnemaDevice_Id != null)
                    {
                        if (Parent.TornetraDeviceContainersByEmNeMaId.ContainsKey(_EmnemaDevice_Id))
                        {
                            _EmnemaDevice_Id = null;
                            Dispose();
                        }
                        else
                        {
                            Parent.TornetraDeviceContainersByEmNeMaId.Add(_EmnemaDevice_Id, this);
                        }
                    }
                    if (Register != null)
                    {
                        // An empty id is treated like null and removes the stored value, if any.
                        if (_EmnemaDevice_Id != null && _EmnemaDevice_Id != "")
                        {
                            Register.SetValue("EmnemaDevice_Id", EmnemaDevice_Id);
                        }
                        else
                        {
                            // Passing false makes a missing value a no-op instead of an exception.
                            Register.DeleteValue("EmnemaDevice_Id", false);
                        }
                    }
                    NotifyPropertyChanged("EmnemaDevice_Id");
                }
            }

            /// <summary>
            /// Addresses reported by the EmNeMa device, leaving out interfaces named lo; also the
            /// lock object for every change to the list.
            /// </summary>
            readonly private List<IPAddress> EmnemaIPs = new List<IPAddress>();
            /// <summary>
            /// Log entries from the EmNeMa device are fed into this table, which is handed to each
            /// protocol object attached.
            /// </summary>
            public readonly TornetraDeviceBase.EmNeMaLog EmNeMaLogTable = new TornetraDeviceBase.EmNeMaLog();
            private void _EmnemaDevice_DeviceLog(object sender, libemnema.EmNeMaDevice.EventLogArgs e)
            {
                EmNeMaLogTable.FeedLogEntry(e.Serial, e.Source, e.Channel, e.Message);
            }
            /// <summary>
            /// Brings the IP list in line with the reported config while keeping the order of
            /// surviving entries. Example: list [A, B] and config lo, B, C give Found [B, C]; C is
            /// appended and A removed, leaving [B, C].
            /// </summary>
            private void _EmnemaDevice_DeviceIPConfig(object sender, libemnema.EmNeMaDevice.EventIPconfigArgs e)
            {
                List<IPAddress> Found = new List<IPAddress>();
                lock (EmnemaIPs)
                {
                    foreach (libemnema.EmNeMaDeviceIPNetwork net in e.IPConfig)
                    {
                        if (net.DeviceName != "lo")
                        {
                            Found.Add(net.IPAddress);
                            if (!EmnemaIPs.Contains(net.IPAddress))
                            {
                                EmnemaIPs.Add(net.IPAddress);
                            }
                        }
                    }
                    foreach (IPAddress addr in EmnemaIPs.ToList())
                    {
                        if (!Found.Contains(addr))
                        {
                            EmnemaIPs.Remove(addr);
                        }
                    }
                }
                // Registration uses the attached device's current IPConfig rather than the event
                // argument.
                IPAddressEntry.RegisterAndUpdateIPAddresses(this._EmnemaDevice, this._EmnemaDevice.IPConfig);
            }
            /// <summary>
            /// Disposes the container once it holds neither an EmNeMa device nor a protocol object.
            /// </summary>
            private void CheckRemove()
            {
                if (_EmnemaDevice != null)
                {
                    return;
                }
                if (_TornetraDevice != null)
                {
                    return;
                }
                //Nothing left to hold on to
                Dispose();
            }
            /// <summary>
            /// Seconds since last seen: 0 while a protocol is active, null if nothing was recorded,
            /// else now minus _LastOnline. Example: last seen at 10:00:00 and now 10:01:30 gives
            /// 90. A failing conversion also yields null.
            /// </summary>
            public int? LastOnline
            {
                get
                {
                    if (TornetraDevice != null && TornetraDevice.CurrentProtocol != null)
                    {
                        //online is online.
                        return 0;
                    }
                    else if (_LastOnline == null)
                    {
                        return null;
                    }
                    try
                    {
                        return (int)(-_LastOnline.Value.Subtract(DateTime.Now).TotalSeconds);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            /// <summary>
            /// Loaded from the registry in the constructor and updated on every CurrentProtocol
            /// change.
            /// </summary>
            private DateTime? _LastOnline;

            #endregion
            #region Destructors/constructors
            private TornetraDeviceManager Parent;
            /// <summary>
            /// Registers with the parent first, which adds the container to the collection and
            /// opens or creates its subkey; the id and device setters that follow rely on both. A
            /// null EmnemaDevice leaves that setter a no-op, so no CheckRemove runs during
            /// construction. A stored LastOnline that does not parse in invariant format is
            /// ignored.
            /// </summary>
            internal TornetraDeviceContainer(TornetraDeviceManager Parent, Guid Id, libemnema.EmNeMaDevice EmnemaDevice, string EmnemaDevice_Id)
            {
                this.Id = Id;
                if (Parent == null)
                {
                    throw new ArgumentNullException();
                }
                this.Parent = Parent;
                this.Register = Parent.AddTornetraDeviceContainer(this);
                this.EmnemaDevice_Id = EmnemaDevice_Id;
                this.EmnemaDevice = EmnemaDevice;
                object LOstV = Register.GetValue("LastOnline");
                if (LOstV != null)
                {
                    try
                    {
                        DateTime a;
                        if (DateTime.TryParse(LOstV as string, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out a))
                        {
                            this._LastOnline = a;
                        }
                    }
                    catch
                    {
                    }
                }

            }
            public void Dispose()
            {
                Dispose(true);
            }
            /// <summary>
            /// Closes and forgets the registry key first, so the setters below skip their registry
            /// writes; the manager then deletes the subkey, unless its Devices key is already
            /// closed. Setters here can call CheckRemove and re-enter Dispose, and the null checks
            /// let the nested call skip finished steps. Any exception only breaks into an attached
            /// debugger.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    if (Register != null)
                    {
                        Register.Dispose();
                        Register = null;
                    }
                    if (TornetraDevice != null)
                    {
                        TornetraDevice.Dispose();
                        TornetraDevice = null;
                    }

                    EmnemaDevice = null;

                    EmnemaDevice_Id = null;

                    if (Parent != null)
                    {
                        Parent.RemoveTornetraDeviceContainer(this);
                        Parent = null;
                    }
                }
                catch { if (Debugger.IsAttached) { Debugger.Break(); } }
            }

            /// <summary>
            /// Subkey for this container under the manager's Devices key; null once disposed.
            /// </summary>
            private RegistryKey Register;
            #endregion
        }
        #endregion
        #region Registry (rc) stuff
        /// <summary>
        /// Root key supplied by the caller; the manager disposes it.
        /// </summary>
        public RegistryKey RegistryKeyBase;
        /// <summary>
        /// The Devices subkey, holding one child per container Guid with DeviceType,
        /// DeviceSerialize, EmnemaDevice_Id and LastOnline values.
        /// </summary>
        private RegistryKey RegistryDeviceBase;
        /// <summary>
        /// Called from the container constructor: adds it to the collection and returns its subkey,
        /// created if missing, which the container then owns and disposes.
        /// </summary>
        private RegistryKey AddTornetraDeviceContainer(TornetraDeviceContainer Container)
        {
            TornetraDeviceContainerCollectionReal.Add(Container);
            return RegistryDeviceBase.CreateSubKey(Container.Id.ToString());
        }
        /// <summary>
        /// Deletion is skipped once the Devices key is closed, which keeps stored containers when
        /// the manager itself is disposed; a failed delete is swallowed.
        /// </summary>
        private void RemoveTornetraDeviceContainer(TornetraDeviceContainer Container)
        {
            TornetraDeviceContainerCollectionReal.Remove(Container);
            if (RegistryDeviceBase != null)
            {
                try
                {
                    RegistryDeviceBase.DeleteSubKey(Container.Id.ToString());
                }
                catch (Exception)
                {
                    //Hmm, couldn't find it. Which means it's deleted already..
                }
            }
        }
        /// <summary>
        /// Filled through WriteQueueAdded, which keeps load-file items at the front.
        /// </summary>
        public ObservableCollection<WriteQueueObject> WriteQueue; //List of items to send when next device is choosen.
        #endregion

        #region Destructors/constructors
        /// <summary>
        /// Set at the start of disposal, before any cleanup runs.
        /// </summary>
        public bool Disposed { get; private set; }
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Registry keys are closed before the library and containers are released, so containers
        /// disposed here keep their registry entries. Clearing emnema sends a Reset that detaches
        /// every EmNeMa device, which can already dispose containers lacking a protocol object. The
        /// second pass catches errors per container for any still listed after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                this.Disposed = true;
                if (disposing)
                {

                    if (this.RegistryKeyBase != null)
                    {
                        this.RegistryKeyBase.Dispose();
                        this.RegistryKeyBase = null;
                    }
                    if (RegistryDeviceBase != null)
                    {
                        RegistryDeviceBase.Dispose();
                        RegistryDeviceBase = null;
                    }
                    if (emnema != null)
                    {
                        //Stop listening to it.
                        emnema = null;
                    }

                    if (this.TornetraDeviceContainerCollectionReal != null)
                    {
                        //Stage 1: break event chain.
                        foreach (TornetraDeviceManager.TornetraDeviceContainer con in TornetraDeviceContainerCollectionReal.ToList())
                        {
                            con.Dispose();
                        }
                        //Stage 2: dispose of the containers. Hope it'll work now
                        foreach (TornetraDeviceManager.TornetraDeviceContainer con in TornetraDeviceContainerCollectionReal.ToList())
                        {
                            try
                            {
                                con.Dispose();
                            }
                            catch
                            {
                                if (Debugger.IsAttached)
                                {
                                    Debugger.Break();
                                }
                            }
                        }
                        TornetraDeviceContainerCollectionReal.Clear();
                        TornetraDeviceContainerCollectionReal = null;
                    }
                }
            }
            catch { if (Debugger.IsAttached) { Debugger.Break(); } }
        }
        #endregion
    }
}
