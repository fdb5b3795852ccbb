using System;
using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// One diagnostics reading of a device ("diag.N"): name, value and syntax come from the device.
    /// Besides the TorneTraProperty options the syntax may carry the limits faultmin, faultmax,
    /// warnmin and warnmax, e.g. "rI;suffix=°C;warnmax=70;faultmax=85".
    /// </summary>
    public abstract class DiagnosticsEntry : TorneTraProperty
    {
        protected DiagnosticsEntry(uint OptionIndex)
            : base("rS", "")
        {
            this.OptionIndex = OptionIndex;
        }

        public uint OptionIndex { get; private set; }

        string _Name = "";
        public string Name { get { return _Name; } }
        public void SetName_FromDevice(string Name)
        {
            if (_Name == Name) return;
            _Name = Name;
            NotifyPropertyChanged("Name");
        }

        public void SetValueFromDevice(string Value)
        {
            this.Value = Value;
            NotifyPropertyChanged("ValueIntegerFormated");
        }

        /// <summary>
        /// The syntax without its access letter, e.g. "S" for "rS"; Writable tells the letter.
        /// </summary>
        public new string ValueFormat
        {
            get { string f = base.ValueFormat; return f.StartsWith("r") || f.StartsWith("w") ? f.Substring(1) : f; }
        }

        public void SetValueFormatFromDevice(string Syntax)
        {
            base.ValueFormat = Syntax;
            IntegerFaultMinValue = IntegerWarningMinValue = int.MinValue;
            IntegerFaultMaxValue = IntegerWarningMaxValue = int.MaxValue;
            foreach (string Option in ValueFormat.Split(SplitterChars))
            {
                string[] kv = Option.Split('=');
                if (kv.Length != 2 || !int.TryParse(kv[1], out int v)) continue;
                if (kv[0] == "faultmin") IntegerFaultMinValue = v;
                else if (kv[0] == "faultmax") IntegerFaultMaxValue = v;
                else if (kv[0] == "warnmin") IntegerWarningMinValue = v;
                else if (kv[0] == "warnmax") IntegerWarningMaxValue = v;
            }
            NotifyPropertyChanged("IntegerFaultMinValue");
            NotifyPropertyChanged("IntegerFaultMaxValue");
            NotifyPropertyChanged("IntegerWarningMinValue");
            NotifyPropertyChanged("IntegerWarningMaxValue");
            NotifyPropertyChanged("ValueIntegerFormated");
        }

        public int IntegerFaultMinValue { get; private set; } = int.MinValue;
        public int IntegerFaultMaxValue { get; private set; } = int.MaxValue;
        public int IntegerWarningMinValue { get; private set; } = int.MinValue;
        public int IntegerWarningMaxValue { get; private set; } = int.MaxValue;

        /// <summary>
        /// The value scaled, offset and suffixed as the syntax says, e.g. "41.5 °C".
        /// </summary>
        public string ValueIntegerFormated
        {
            get { return (ValueInteger * IntegerScale + IntegerOffset).ToString() + (IntegerSuffix == "" ? "" : " " + IntegerSuffix); }
        }

        bool _Mask;
        /// <summary>
        /// Whether the reading is sent to the device's LED. Setting it asks the device; the device
        /// confirms through SetMask_FromDevice.
        /// </summary>
        public bool Mask
        {
            get { return _Mask; }
            set
            {
                if (_Mask == value) return;
                _Mask = value;
                NotifyPropertyChanged("Mask");
                MaskRequested();
            }
        }
        protected abstract void MaskRequested();

        public void SetMask_FromDevice(bool Mask)
        {
            if (_Mask == Mask) return;
            _Mask = Mask;
            NotifyPropertyChanged("Mask");
        }
    }

    /// <summary>
    /// A diagnostics entry whose mask changes go to the device through the given callback.
    /// </summary>
    public class DiagnosticsEntryGeneric : DiagnosticsEntry
    {
        readonly Action<DiagnosticsEntryGeneric> MaskChanged;

        public DiagnosticsEntryGeneric(uint OptionIndex, Action<DiagnosticsEntryGeneric> MaskChanged)
            : base(OptionIndex)
        {
            this.MaskChanged = MaskChanged;
        }

        protected override void MaskRequested()
        {
            MaskChanged?.Invoke(this);
        }
    }
}
