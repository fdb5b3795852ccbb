using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The base of every device model. Properties raise PropertyChanged with their own name on
    /// change; raising "Serialize" makes the owning container store Serialize() in the registry.
    /// </summary>
    public abstract class TornetraDeviceBase : INotifyPropertyChanged, IDisposable, ISubscription
    {
        protected TornetraDeviceBase(Dispatcher eventInvoker)
        {
            this.eventInvoker = eventInvoker;
        }

        public Dispatcher eventInvoker { get; private set; }

        #region Invoke
        readonly List<Action> FrozenInvokes = new List<Action>();
        int Frozen = 0;

        /// <summary>
        /// Runs Action on the dispatcher and returns when it is done; on the dispatcher thread it
        /// runs at once. An exception thrown by Action is thrown again here with Description, e.g.
        /// "[port.3] input.label", in front of its message. While invokers are frozen the action is
        /// kept and only run, in order, by the ThawInvokers that ends the freeze.
        /// </summary>
        internal void Invoke(string Description, Action Action)
        {
            lock (FrozenInvokes)
            {
                if (Frozen > 0)
                {
                    FrozenInvokes.Add(Action);
                    return;
                }
            }
            Exception Failure = null;
            Action Run = () => { try { Action(); } catch (Exception ex) { Failure = ex; } };
            if (eventInvoker.CheckAccess())
                Run();
            else
                eventInvoker.Invoke((Delegate)Run);
            if (Failure != null)
                throw new InvalidOperationException(Description + ": " + Failure.Message, Failure);
        }

        internal void FreezeInvokers()
        {
            lock (FrozenInvokes)
                Frozen++;
        }

        internal void ThawInvokers()
        {
            List<Action> Pending;
            lock (FrozenInvokes)
            {
                if (--Frozen > 0 || FrozenInvokes.Count == 0)
                    return;
                Pending = new List<Action>(FrozenInvokes);
                FrozenInvokes.Clear();
            }
            Invoke("Thawed invokers", () => { foreach (Action a in Pending) a(); });
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected internal void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        void Set(ref string Field, string Value, string Name)
        {
            if (Field == Value) return;
            Field = Value;
            NotifyPropertyChanged(Name);
        }
        #endregion

        #region Identity and status
        string _firmwareModel, _firmwareSerialNumber, _CurrentProtocol, _sysUptime, _swUptime, _EmnemaDevice_Id, _PreCheckEmnemaDevice_Id;
        public string firmwareModel { get { return _firmwareModel; } protected set { Set(ref _firmwareModel, value, "firmwareModel"); } }
        /// <summary>
        /// The manager indexes containers by this value.
        /// </summary>
        public string firmwareSerialNumber { get { return _firmwareSerialNumber; } protected set { Set(ref _firmwareSerialNumber, value, "firmwareSerialNumber"); } }
        /// <summary>
        /// Null while offline, else how the device is reached, e.g. "Telnet IPv4".
        /// </summary>
        public string CurrentProtocol { get { return _CurrentProtocol; } protected set { Set(ref _CurrentProtocol, value, "CurrentProtocol"); } }
        /// <summary>
        /// Null when unknown; the views then hide the row.
        /// </summary>
        public string sysUptime { get { return _sysUptime; } protected set { Set(ref _sysUptime, value, "sysUptime"); } }
        public string swUptime { get { return _swUptime; } protected set { Set(ref _swUptime, value, "swUptime"); } }
        /// <summary>
        /// The discovery unit this device is, as EmNeMaDevice.ToString() gives it.
        /// </summary>
        public string EmnemaDevice_Id { get { return _EmnemaDevice_Id; } protected set { Set(ref _EmnemaDevice_Id, value, "EmnemaDevice_Id"); } }
        /// <summary>
        /// Set before EmnemaDevice_Id: the container throws out of this setter when another
        /// container already holds the id, which vetoes the change.
        /// </summary>
        public string PreCheckEmnemaDevice_Id { get { return _PreCheckEmnemaDevice_Id; } protected set { Set(ref _PreCheckEmnemaDevice_Id, value, "PreCheckEmnemaDevice_Id"); } }

        /// <summary>
        /// The first hardware address the unit reports (hex bytes separated by '-' or ':') is its
        /// discovery id in EmNeMaDevice.ToString()'s form: PreCheckEmnemaDevice_Id, then
        /// EmnemaDevice_Id. Later reports change nothing, so an id the container vetoed is not
        /// taken on the next one.
        /// </summary>
        protected void HardwareAddressFromDevice(string Address)
        {
            if (PreCheckEmnemaDevice_Id != null) return;
            string Id = Address.ToUpper().Replace(':', '-');
            PreCheckEmnemaDevice_Id = Id;
            EmnemaDevice_Id = Id;
        }

        string _DetectionThread_LastLog;
        public string DetectionThread_LastLog { get { return _DetectionThread_LastLog; } }

        /// <summary>
        /// Never blocks: detection threads call this while holding their lock, which dispatcher
        /// code may wait for, so the change is only posted to the dispatcher.
        /// </summary>
        internal void DetectionThread_DoLog(string Message)
        {
            _DetectionThread_LastLog = Message;
            eventInvoker.BeginInvoke((Action<string>)NotifyPropertyChanged, "DetectionThread_LastLog");
        }
        #endregion

        #region Set by the owning container
        public TornetraDeviceManager.TornetraDeviceContainer Owner { get; internal set; }
        /// <summary>
        /// The addresses discovery reported for this unit; lock the list while reading it.
        /// </summary>
        public List<IPAddress> EmnemaIPs { get; internal set; }
        public EmNeMaLog EmNeMaLogTable { get; internal set; }
        #endregion

        #region Persistence
        /// <summary>
        /// "name=value" lines; values go through serialize_escape so none holds a newline.
        /// </summary>
        public abstract string Serialize();

        /// <summary>
        /// Rebuilds a device from what its container stored: DeviceType is the type's full name,
        /// and the type's own static Deserialize(TornetraDeviceManager, string) reads Input. A name
        /// from an older namespace layout is looked up by its last part in FenroRa.
        /// </summary>
        public static TornetraDeviceBase Deserialize(TornetraDeviceManager Manager, string DeviceType, string Input)
        {
            Assembly Here = typeof(TornetraDeviceBase).Assembly;
            Type T = Here.GetType(DeviceType) ?? Here.GetType("FenroRa." + DeviceType.Substring(DeviceType.LastIndexOf('.') + 1));
            MethodInfo M = T?.GetMethod("Deserialize", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(TornetraDeviceManager), typeof(string) }, null);
            if (M == null || !typeof(TornetraDeviceBase).IsAssignableFrom(M.ReturnType))
                throw new ArgumentException("Unknown device type: " + DeviceType);
            try
            {
                return (TornetraDeviceBase)M.Invoke(null, new object[] { Manager, Input });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Backslash, newline and carriage return become "\\", "\n" and "\r", so a value fits on
        /// one line; serialize_unescape reads it back in one pass.
        /// </summary>
        public static string serialize_escape(string Value)
        {
            return Value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        public static string serialize_unescape(string Value)
        {
            StringBuilder sb = new StringBuilder(Value.Length);
            for (int i = 0; i < Value.Length; i++)
            {
                char c = Value[i];
                if (c == '\\' && i + 1 < Value.Length)
                {
                    c = Value[++i];
                    if (c == 'n') c = '\n';
                    else if (c == 'r') c = '\r';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        #endregion

        #region Subscriptions
        readonly Dictionary<object, SubscriptionFlags> Subscriptions = new Dictionary<object, SubscriptionFlags>();

        /// <summary>
        /// What the views showing this device need, all sources together. Devices that poll read
        /// it; devices that push every value need not.
        /// </summary>
        protected SubscriptionFlags Subscribed { get; private set; }

        public virtual void SetSubscription(object source, SubscriptionFlags what)
        {
            if (what == SubscriptionFlags.None)
                Subscriptions.Remove(source);
            else
                Subscriptions[source] = what;
            SubscriptionFlags All = SubscriptionFlags.None;
            foreach (SubscriptionFlags f in Subscriptions.Values)
                All |= f;
            Subscribed = All;
        }
        #endregion

        #region Debug
        /// <summary>
        /// A device with a debug mode overrides these; the others have nothing to unlock.
        /// </summary>
        public virtual void UnlockDebug() { }
        public virtual void LockDebug() { }

        /// <summary>
        /// The DEVICE_ID register of a Semtech GS chip as shown to the user, e.g. "0x1234".
        /// </summary>
        public static string GSDeviceIdToString(int RegisterValue)
        {
            return "0x" + (RegisterValue & 0xffff).ToString("X4");
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        /// <summary>
        /// The log lines a discovery unit sent, as a list view shows them. Discovery hands the
        /// whole log again when a unit is attached again, so a line already held is skipped.
        /// </summary>
        public class EmNeMaLog
        {
            public class Entry
            {
                public uint Serial { get; private set; }
                public string Source { get; private set; }
                public string Channel { get; private set; }
                public string Message { get; private set; }
                public Entry(uint Serial, string Source, string Channel, string Message)
                {
                    this.Serial = Serial;
                    this.Source = Source;
                    this.Channel = Channel;
                    this.Message = Message;
                }
                public override string ToString()
                {
                    return Serial.ToString() + " " + Source + " [" + Channel + "] " + Message;
                }
            }

            public ObservableCollection<Entry> Items { get; private set; } = new ObservableCollection<Entry>();

            public void FeedLogEntry(uint Serial, string Source, string Channel, string Message)
            {
                foreach (Entry e in Items)
                    if (e.Serial == Serial && e.Source == Source && e.Channel == Channel && e.Message == Message)
                        return;
                Items.Add(new Entry(Serial, Source, Channel, Message));
            }
        }
    }
}
