namespace CaldaDor
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Helpers;

    /// <summary>
    /// One hardware module on a port. Parameters holds its parameter values by index; a user edit
    /// sets Parameters[index] on an existing key, which raises Replace, and the device class then
    /// sends Value. Value set from the device updates Parameters the same way.
    /// </summary>
    public class HardwareTypeInstance : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Signal state as the device reports it (0 none, 1 present). The other names are the same
        /// three states as other parts of the program spell them.
        /// </summary>
        public enum ESignalDetected
        {
            False = 0,
            True = 1,
            Unknown = 2,
            NoSignal = False,
            NotPresent = False,
            HasSignal = True,
            Present = True,
            Not_Connected = Unknown,
        }

        public HardwareTypeInstance()
        {
            Parameters.CollectionChanged += Parameters_CollectionChanged;
        }

        public HardwareTypeInstance(HardwareType InitialHardwareType)
            : this()
        {
            HardwareType = InitialHardwareType;
        }

        public ObservableDictionary<uint, string> Parameters { get; } = new ObservableDictionary<uint, string>();

        private HardwareType _HardwareType;
        /// <summary>
        /// Every parameter the type specifies gets a key, so an edit of it is a Replace.
        /// </summary>
        public virtual HardwareType HardwareType
        {
            get => _HardwareType;
            set
            {
                if (_HardwareType == value) { return; }
                _HardwareType = value;
                if (value != null)
                {
                    foreach (uint Index in value.ParameterSpecifications.Keys.ToList())
                    {
                        if (!Parameters.ContainsKey(Index))
                        {
                            Parameters.Add(Index, "");
                        }
                    }
                }
                NotifyPropertyChanged("HardwareType");
            }
        }

        /// <summary>
        /// The parameters joined with ';' in index order, e.g. "1;-2.5 dBm;0". Setting it stores
        /// field n under key n and drops keys beyond the last field.
        /// </summary>
        public string Value
        {
            get => string.Join(";", Parameters.OrderBy(p => p.Key).Select(p => p.Value));
            set
            {
                string[] Fields = (value ?? "").Split(TorneTraProperty.SplitterChars);
                for (uint i = 0; i < Fields.Length; i++)
                {
                    if (!Parameters.ContainsKey(i) || Parameters[i] != Fields[i])
                    {
                        Parameters[i] = Fields[i];
                    }
                }
                foreach (uint Key in Parameters.Keys.Where(k => k >= Fields.Length).ToList())
                {
                    Parameters.Remove(Key);
                }
            }
        }

        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("Value");
        }

        private ESignalDetected _SignalDetected = ESignalDetected.Unknown;
        public ESignalDetected SignalDetected { get => _SignalDetected; set { if (_SignalDetected == value) { return; } _SignalDetected = value; NotifyPropertyChanged("SignalDetected"); } }

        private string _Status = "";
        public string Status { get => _Status; set { if (_Status == value) { return; } _Status = value; NotifyPropertyChanged("Status"); } }

        private bool ReclockerLocked;
        private ulong ReclockerLockedAt;

        public void SetReclockerLocked(bool Locked)
        {
            ReclockerLocked = Locked;
            UpdateReclockerStatus();
        }

        public void SetReclockerLockedAt(ulong Hz)
        {
            ReclockerLockedAt = Hz;
            UpdateReclockerStatus();
        }

        /// <summary>
        /// For example "270 Mhz locked" or "not locked".
        /// </summary>
        private void UpdateReclockerStatus()
        {
            if (!ReclockerLocked)
            {
                Status = "not locked";
            }
            else if (ReclockerLockedAt == 0)
            {
                Status = "locked";
            }
            else
            {
                Status = (ReclockerLockedAt / 1000000M).ToString() + " Mhz locked";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Parameters.CollectionChanged -= Parameters_CollectionChanged;
        }
    }
}
