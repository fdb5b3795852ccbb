/*
 * Holds three MIB-II style text fields (sysName, sysContact, sysLocation) whose edits go through a
 * write queue. Each edit request becomes a pending VirtualRequestChange stored by field name, and
 * readers see the pending value until it is executed or deleted. Execution copies the value into
 * the backing field on the device's event invoker. Separately, the device mirrors the manager's
 * container collection into a list and a container-to-device dictionary, following collection
 * changes and each container's TornetraDevice property until disposal. Serialize writes the three
 * stored fields as key=value lines, and Deserialize parses them back into a new device.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;

namespace FenroRa
{
    public class AlarmDevice : TornetraDeviceBase, IWriteQueueDevice, IMIBII
    {
        /// <summary>
        /// Set once by the constructor and cleared to null by Dispose, after the collection handler
        /// has been removed from it.
        /// </summary>
        TornetraDeviceManager Manager;
        bool Disposed = false;

        /// <summary>
        /// Every container whose PropertyChanged is hooked to B_PropertyChanged; Reset and Dispose
        /// walk this list to unhook them.
        /// </summary>
        private readonly List<TornetraDeviceManager.TornetraDeviceContainer> TornetraDeviceContainers = new List<TornetraDeviceManager.TornetraDeviceContainer>();
        /// <summary>
        /// Maps each tracked container to its current device; a container whose device is null has
        /// no entry here.
        /// </summary>
        private readonly Dictionary<TornetraDeviceManager.TornetraDeviceContainer, TornetraDeviceBase> TornetraDevices = new Dictionary<TornetraDeviceManager.TornetraDeviceContainer, TornetraDeviceBase>();

        public AlarmDevice(TornetraDeviceManager Manager) : base(Manager.Dispatcher)
        {
            this.Manager = Manager;

            ((INotifyCollectionChanged)Manager.TornetraDeviceContainerCollection).CollectionChanged += TornetraDeviceContainerCollection_CollectionChanged;
            // Replays the containers already in the collection as one Add event, so they are
            // tracked and hooked the same way as later additions.
            TornetraDeviceContainerCollection_CollectionChanged(Manager, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, Manager.TornetraDeviceContainerCollection));

            this.firmwareModel = "BarnStudio Alarms";
            this.firmwareSerialNumber = "";
        }

        /// <summary>
        /// Runs the base constructor first, so subscriptions and firmware fields are set, then
        /// overwrites the empty backing fields.
        /// </summary>
        public AlarmDevice(TornetraDeviceManager Manager, string sysName, string sysContact, string sysLocation) : this(Manager)
        {
            _sysName = sysName;
            _sysContact = sysContact;
            _sysLocation = sysLocation;
        }

        /// <summary>
        /// Keeps TornetraDevices in step with a container: a null V drops the entry, and re-setting
        /// the same device returns early.
        /// </summary>
        private void SetTornetraDevice(TornetraDeviceManager.TornetraDeviceContainer K, TornetraDeviceBase V)
        {
            if (K == null)
                throw new ArgumentNullException("K");
            if (V == null)
            {
                if (TornetraDevices.ContainsKey(K))
                {
                    TornetraDevices.Remove(K);
                }
            }
            else
            {
                if (TornetraDevices.ContainsKey(K))
                {
                    if (TornetraDevices[K] == V) // No change
                        return;

                    TornetraDevices.Remove(K);
                }
                TornetraDevices[K] = V;
            }
        }

        private void TornetraDeviceContainerCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Once the manager is disposed, collection events are ignored, so nothing is attached
            // or detached any more.
            if (Manager.Disposed)
                return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in e.NewItems)
                    {
                        TornetraDeviceContainers.Add(container);
                        container.PropertyChanged += B_PropertyChanged;
                        SetTornetraDevice(container, container.TornetraDevice);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in e.OldItems)
                    {
                        SetTornetraDevice(container, null);
                        TornetraDeviceContainers.Remove(container);
                        container.PropertyChanged -= B_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset event carries no OldItems, so the tracked list is the only record of
                    // which containers to detach.
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in TornetraDeviceContainers)
                    {
                        SetTornetraDevice(container, null);
                        container.PropertyChanged -= B_PropertyChanged;
                    }
                    TornetraDeviceContainers.Clear();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in e.OldItems)
                    {
                        SetTornetraDevice(container, null);
                        TornetraDeviceContainers.Remove(container);
                        container.PropertyChanged -= B_PropertyChanged;
                    }
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in e.NewItems)
                    {
                        TornetraDeviceContainers.Add(container);
                        container.PropertyChanged += B_PropertyChanged;
                        SetTornetraDevice(container, container.TornetraDevice);
                    }
                    break;
                // Move keeps the same containers, so nothing needs to be attached or detached.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }
        }

        private void B_PropertyChanged(object _sender, PropertyChangedEventArgs e)
        {
            TornetraDeviceManager.TornetraDeviceContainer sender = (TornetraDeviceManager.TornetraDeviceContainer)_sender;
            // Only a TornetraDevice change refreshes the dictionary; if the new device is null,
            // the entry is dropped.
            if (e.PropertyName == "TornetraDevice")
            {
                SetTornetraDevice(sender, sender.TornetraDevice);
            }
        }

        #region MIBII
        private string _sysName = "";
        private string _sysContact = "";
        private string _sysLocation = "";

        /// <summary>
        /// A pending request wins over the stored field. After sysName_Request("B") while _sysName
        /// is "A", this returns "B" until the request executes or is deleted.
        /// </summary>
        string IMIBII.sysName { get { return (VirtualRequests.ContainsKey("sysName")) ? VirtualRequests["sysName"].Value : _sysName; } }
        string IMIBII.sysContact { get { return (VirtualRequests.ContainsKey("sysContact")) ? VirtualRequests["sysContact"].Value : _sysContact; } }
        string IMIBII.sysLocation { get { return (VirtualRequests.ContainsKey("sysLocation")) ? VirtualRequests["sysLocation"].Value : _sysLocation; } }

        WriteQueueObject IMIBII.sysName_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return VirtualRequest("sysName", Value, PropertyChanged);

        }
        WriteQueueObject IMIBII.sysContact_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return VirtualRequest("sysContact", Value, PropertyChanged);
        }
        WriteQueueObject IMIBII.sysLocation_Request(string Value, PropertyChangedEventHandler PropertyChanged)
        {
            return VirtualRequest("sysLocation", Value, PropertyChanged);
        }
        #endregion


        internal WriteQueueObject VirtualRequest(string Name, string Value)
        {
            return VirtualRequest(Name, Value, null);
        }
        internal WriteQueueObject VirtualRequest(string Name, string Value, PropertyChangedEventHandler PropertyChangedCallback)
        {
            return new VirtualRequestChange(Name, Value, this, PropertyChangedCallback);
        }
        /// <summary>
        /// One queued edit of a named field: the constructor registers it as the pending value,
        /// Delete withdraws it, and Execute applies it to the owner.
        /// </summary>
        public class VirtualRequestChange : WriteQueueObject
        {
            public string Name;
            public string Value;
            public VirtualRequestChange(string Name, string Value, AlarmDevice Owner, PropertyChangedEventHandler PropertyChangedCallback)
            {
                // The optional callback is attached before registration, so it is hooked before
                // any notification below is raised.
                if(PropertyChangedCallback!=null)
                {
                    this.PropertyChanged += PropertyChangedCallback;
                }
                VirtualRequestChange other = null;
                this.Name = Name;
                this.Value = Value;
                this.Target = Owner;
                this.Description = Name;
                // Any earlier request for the same name is captured before being replaced, and is
                // deleted only after this one is registered.
                if (Owner.VirtualRequests.ContainsKey(Name))
                    other = Owner.VirtualRequests[Name];
                Owner.VirtualRequests[Name] = this;
                // Notifies under the field name, so readers re-query the getter, which now returns
                // this pending value.
                Owner.NotifyPropertyChanged(Name);
                Owner.RaiseWriteQueueAdded(this);
                // The older request's Delete sees that the dictionary now points at the new
                // request, so it leaves that entry alone and only raises WriteQueueRemove for
                // itself.
                if(other!=null)
                    other.Delete();
            }
            public override void Delete()
            {
                AlarmDevice RealTarget = (AlarmDevice)Target;
                base.Delete();
                // Removes the entry only if this request is still the registered one, so deleting
                // a superseded request does not drop its replacement.
                if (RealTarget.VirtualRequests.ContainsKey(Name) && RealTarget.VirtualRequests[Name] == this)
                {
                    RealTarget.VirtualRequests.Remove(Name);
                    RealTarget.NotifyPropertyChanged(Name);
                }
                RealTarget.RaiseWriteQueueRemove(this);
            }

            protected override void Execute()
            {
                // The change is applied through the owner's event invoker rather than on the
                // calling thread.
                Target.eventInvoker.Invoke((Action)(() =>
                {
                    AlarmDevice RealTarget = (AlarmDevice)Target;
                    // An unknown name skips the assignment, but the pending entry is still removed
                    // below.
                    switch (Name) 
                    {
                        case "sysName":
                            RealTarget._sysName = Value;
                            // Raised under "Serialize" because the persisted content has changed.
                            RealTarget.NotifyPropertyChanged("Serialize");
                            break;
                        case "sysLocation":
                            RealTarget._sysLocation = Value;
                            RealTarget.NotifyPropertyChanged("Serialize");
                            break;
                        case "sysContact":
                            RealTarget._sysContact = Value;
                            RealTarget.NotifyPropertyChanged("Serialize");
                            break;
                    }
                    // Drops whatever request is registered under the name, so the getter falls
                    // back to the updated stored field.
                    RealTarget.VirtualRequests.Remove(Name);
                    RealTarget.NotifyPropertyChanged(Name);
                }));
            }
        }

        /// <summary>
        /// Keyed by field name, so at most one request is pending per field.
        /// </summary>
        protected Dictionary<string, VirtualRequestChange> VirtualRequests = new Dictionary<string, VirtualRequestChange>();

        /// <summary>
        /// Deletion is marshalled through eventInvoker. Any queue object that is not a
        /// VirtualRequestChange raises an exception.
        /// </summary>
        void IWriteQueueDevice.RemoveQueueObject(WriteQueueObject Object)
        {
            VirtualRequestChange RealObject = Object as VirtualRequestChange;
            if (RealObject != null)
            {
                eventInvoker.Invoke((Action)(() =>
                {
                    RealObject.Delete();
                }));
                return;
            }
            throw new Exception("Unknown WriteQueueObject type to remove!");
        }

        public event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdd;
        public event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemove;
        private void RaiseWriteQueueAdded(WriteQueueObject reference)
        {
            if (WriteQueueAdd != null)
                WriteQueueAdd.Invoke(this, new WriteQueueObjectEventArgs(reference));
        }
        private void RaiseWriteQueueRemove(WriteQueueObject reference)
        {
            if (WriteQueueRemove != null)
                WriteQueueRemove.Invoke(this, new WriteQueueObjectEventArgs(reference));
        }

        /// <summary>
        /// Only an explicit Dispose does the work. It unhooks every container and the collection
        /// handler and clears both maps, and a repeated call does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    Disposed = true;
                    foreach (TornetraDeviceManager.TornetraDeviceContainer container in TornetraDeviceContainers)
                    {
                        container.PropertyChanged -= B_PropertyChanged;
                    }
                    TornetraDeviceContainers.Clear();
                    TornetraDevices.Clear();
                    if (Manager != null)
                    {
                        ((INotifyCollectionChanged)Manager.TornetraDeviceContainerCollection).CollectionChanged -= TornetraDeviceContainerCollection_CollectionChanged;
                        Manager = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the stored fields only; pending requests are not included.
        /// </summary>
        public override string Serialize()
        {
            string result = "";
            result += "sysName=" + serialize_escape(_sysName) + "\n";
            result += "sysContact=" + serialize_escape(_sysContact) + "\n";
            result += "sysLocation=" + serialize_escape(_sysLocation) + "\n";
            return result;
        }

        /// <summary>
        /// Splits on '\n', skips empty lines, and splits each remaining line at its first '='. For
        /// example, "sysName=a=b" yields key "sysName" and value "a=b" before unescaping. Unknown
        /// keys are ignored, a later duplicate overrides an earlier one, and missing keys stay
        /// empty.
        /// </summary>
        public static AlarmDevice Deserialize(TornetraDeviceManager Manager, string Input)
        {
            string sysName = "";
            string sysContact = "";
            string sysLocation = "";

            string[] linesArray = Input.Split('\n');
            for (int linesArrayIndex = 0; linesArrayIndex < linesArray.Length; linesArrayIndex++)
            {
                string line = linesArray[linesArrayIndex];
                if (line == "")
                    continue;

                int offset = line.IndexOf('=');
                // A non-empty line with no '=' rejects the whole input.
                if(offset < 0)
                    throw new ArgumentException("Serialized input is not valid");

                string key = line.Substring(0, offset);
                string value = line.Substring(offset + 1);
                if(key == "sysName")
                {
                    sysName = serialize_unescape(value);
                }
                else if (key == "sysContact")
                {
                    sysContact = serialize_unescape(value);
                }
                else if (key == "sysLocation")
                {
                    sysLocation = serialize_unescape(value);
                }
            }

            return new AlarmDevice(Manager, sysName, sysContact, sysLocation);
        }
    }
}
