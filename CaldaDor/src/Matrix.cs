namespace CaldaDor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// A routing matrix as a device exposes it. The device class derives from it, fills the port
    /// lists and the state below from what the device reports, and sends the requests on.
    /// </summary>
    public abstract class Matrix : INotifyPropertyChanged
    {
        protected readonly ObservableCollection<InputPort> RealInputPorts = new ObservableCollection<InputPort>();
        protected readonly ObservableCollection<OutputPort> RealOutputPorts = new ObservableCollection<OutputPort>();

        public ReadOnlyObservableCollection<InputPort> InputPorts { get; }
        public ReadOnlyObservableCollection<OutputPort> OutputPorts { get; }

        protected Matrix()
        {
            InputPorts = new ReadOnlyObservableCollection<InputPort>(RealInputPorts);
            OutputPorts = new ReadOnlyObservableCollection<OutputPort>(RealOutputPorts);
        }

        private bool _HaveInputExtEq;
        public bool HaveInputExtEq { get => _HaveInputExtEq; protected set { if (_HaveInputExtEq == value) { return; } _HaveInputExtEq = value; NotifyPropertyChanged("HaveInputExtEq"); } }
        private bool _HaveInputExtRc;
        public bool HaveInputExtRc { get => _HaveInputExtRc; protected set { if (_HaveInputExtRc == value) { return; } _HaveInputExtRc = value; NotifyPropertyChanged("HaveInputExtRc"); } }
        private bool _HaveInputIntEq;
        public bool HaveInputIntEq { get => _HaveInputIntEq; protected set { if (_HaveInputIntEq == value) { return; } _HaveInputIntEq = value; NotifyPropertyChanged("HaveInputIntEq"); } }
        private bool _HaveInputIntRc;
        public bool HaveInputIntRc { get => _HaveInputIntRc; protected set { if (_HaveInputIntRc == value) { return; } _HaveInputIntRc = value; NotifyPropertyChanged("HaveInputIntRc"); } }

        private bool _HaveLockDown;
        public bool HaveLockDown { get => _HaveLockDown; protected set { if (_HaveLockDown == value) { return; } _HaveLockDown = value; NotifyPropertyChanged("HaveLockDown"); } }
        /// <summary>
        /// 0 is unlocked, 1 is locked (the index of the lock combo box).
        /// </summary>
        private int _LockDownLevel;
        public int LockDownLevel { get => _LockDownLevel; protected set { if (_LockDownLevel == value) { return; } _LockDownLevel = value; NotifyPropertyChanged("LockDownLevel"); } }
        private string _LockDownMessage = "";
        public string LockDownMessage { get => _LockDownMessage; protected set { if (_LockDownMessage == value) { return; } _LockDownMessage = value; NotifyPropertyChanged("LockDownMessage"); } }

        /// <summary>
        /// Requests go to the device; LockDownLevel and LockDownMessage change when it reports back.
        /// </summary>
        public abstract void RequestLockDownLevel(int Level);
        public abstract void RequestLockDownMessage(string Message);

        /// <summary>
        /// Each owner asks for port updates while it shows them; (owner, false, false) ends its
        /// subscription.
        /// </summary>
        public abstract void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts);

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// What an input and an output share: the id, the name the device gives the port and the
        /// name the user gives it.
        /// </summary>
        public abstract class NamedPort : INotifyPropertyChanged, IDisposable
        {
            protected NamedPort(uint id, string name, string customname)
            {
                Id = id;
                _Name = name ?? "";
                _Customname = customname ?? "";
            }

            public uint Id { get; }

            private string _Name;
            public virtual string Name { get => _Name; protected set { if (_Name == value) { return; } _Name = value; NotifyPropertyChanged("Name"); } }

            private string _Customname;
            public virtual string Customname { get => _Customname; set { if (_Customname == value) { return; } _Customname = value; NotifyPropertyChanged("Customname"); } }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public void Dispose()
            {
                Dispose(true);
            }

            protected abstract void Dispose(bool disposing);
        }

        public class InputPort : NamedPort
        {
            /// <summary>
            /// Stands for "no source" wherever an output's source is shown or requested.
            /// </summary>
            public static readonly InputPort NoSourceInstance = new InputPort(0, "", "", null, null, null, null, null);

            public InputPort(uint id, string name, string customname, HardwareTypeInstance extEqualizer, HardwareTypeInstance extReclocker, HardwareTypeInstance intEqualizer, HardwareTypeInstance intReclocker, HardwareTypeInstance analyzer)
                : base(id, name, customname)
            {
                ExtEqualizer = extEqualizer;
                ExtReclocker = extReclocker;
                IntEqualizer = intEqualizer;
                IntReclocker = intReclocker;
                Analyzer = analyzer;
            }

            public HardwareTypeInstance ExtEqualizer { get; protected set; }
            public HardwareTypeInstance ExtReclocker { get; protected set; }
            public HardwareTypeInstance IntEqualizer { get; protected set; }
            public HardwareTypeInstance IntReclocker { get; protected set; }
            public HardwareTypeInstance Analyzer { get; protected set; }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    ExtEqualizer?.Dispose();
                    ExtReclocker?.Dispose();
                    IntEqualizer?.Dispose();
                    IntReclocker?.Dispose();
                    Analyzer?.Dispose();
                }
            }
        }

        public class OutputPort : NamedPort
        {
            public OutputPort(uint id, string name, string customname, HardwareTypeInstance intReclocker, HardwareTypeInstance intCableDriver, HardwareTypeInstance extReclocker, HardwareTypeInstance extCableDriver, ReadOnlyObservableCollection<InputPort> syncPorts, IMatrixSources matrixSources)
                : base(id, name, customname)
            {
                IntReclocker = intReclocker;
                IntCableDriver = intCableDriver;
                ExtReclocker = extReclocker;
                ExtCableDriver = extCableDriver;
                SyncPorts = syncPorts;
                MatrixSources = matrixSources;
            }

            public HardwareTypeInstance IntReclocker { get; protected set; }
            public HardwareTypeInstance IntCableDriver { get; protected set; }
            public HardwareTypeInstance ExtReclocker { get; protected set; }
            public HardwareTypeInstance ExtCableDriver { get; protected set; }

            /// <summary>
            /// The inputs that can be chosen as sync source.
            /// </summary>
            public ReadOnlyObservableCollection<InputPort> SyncPorts { get; }
            public IMatrixSources MatrixSources { get; }

            private InputPort _Source = InputPort.NoSourceInstance;
            /// <summary>
            /// Set by the device class when the device reports the route.
            /// </summary>
            public InputPort Source { get => _Source; protected set { if (_Source == value) { return; } _Source = value; NotifyPropertyChanged("Source"); } }

            /// <summary>
            /// The device class sends the request on; Source stays as it is until the device
            /// reports the new route. NoSourceInstance asks to clear the route.
            /// </summary>
            public virtual void RequestNewSource(InputPort value)
            {
            }

            private InputPort _SyncSelection;
            public InputPort SyncSelection { get => _SyncSelection; protected set { if (_SyncSelection == value) { return; } _SyncSelection = value; NotifyPropertyChanged("SyncSelection"); } }

            /// <summary>
            /// As RequestNewSource: SyncSelection changes when the device reports it.
            /// </summary>
            public virtual void RequestNewSyncSelection(InputPort value)
            {
            }

            /// <summary>
            /// Null when the output has no automatic changeover.
            /// </summary>
            public virtual AutomaticChangeover AutomaticChangeover => null;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    IntReclocker?.Dispose();
                    IntCableDriver?.Dispose();
                    ExtReclocker?.Dispose();
                    ExtCableDriver?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// What a device with input ports offers the input views. OutputPorts is null without a matrix.
    /// </summary>
    public interface IInputPorts : INotifyPropertyChanged
    {
        ReadOnlyObservableCollection<Matrix.InputPort> InputPorts { get; }
        bool HaveInputExtEq { get; }
        bool HaveInputExtRc { get; }
        bool HaveInputIntEq { get; }
        bool HaveInputIntRc { get; }
        bool HaveInputAnalyzer { get; }
        bool HaveMatrix { get; }
        ReadOnlyObservableCollection<Matrix.OutputPort> OutputPorts { get; }
        void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts);
    }

    public interface IOutputPorts : INotifyPropertyChanged
    {
        ReadOnlyObservableCollection<Matrix.OutputPort> OutputPorts { get; }
        bool HaveOutputIntRc { get; }
        bool HaveOutputIntCD { get; }
        bool HaveOutputExtRc { get; }
        bool HaveOutputExtCD { get; }
        bool HaveAutomaticChangeover { get; }
        bool HaveOutputSyncSource { get; }
        bool HaveMatrix { get; }
        void SetSubscription(object owner, bool SubScribeInputPorts, bool SubScribeOutputPorts);
    }

    /// <summary>
    /// The sources an output can be routed from, handed to each output by its device.
    /// </summary>
    public interface IMatrixSources
    {
    }
}
