namespace CaldaDor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net;

    /// <summary>
    /// A value as the device sends it, a string, read through its ValueFormat. The format is 'r'
    /// (read-only) or 'w' (writable), a type (B bool, I integer, E enum, S string, or the name of
    /// an EValueType such as IPv4Net), then ';key=value' options: min, max, scale, offset, suffix
    /// for integers and 'n=label' for enums, e.g. "wI;min=10;max=20" or "wE;0=Off;1=On". Booleans
    /// are 1 for true.
    /// </summary>
    public abstract class TorneTraProperty : INotifyPropertyChanged
    {
        public static readonly char[] SplitterChars = new char[] { ';' };

        public enum EValueType { String, Boolean, Integer, Enum, IPv4, IPv6, IP, IPv4Net, IPv6Net, IPNet }

        public class EnumEntry
        {
            public EnumEntry(int Index, string Label)
            {
                this.Index = Index;
                this.Label = Label;
            }

            public int Index { get; }
            public string Label { get; }
        }

        protected TorneTraProperty(string ValueFormat, string Value)
        {
            this.ValueFormat = ValueFormat;
            this.Value = Value;
        }

        private string _Value = "";
        /// <summary>
        /// Every typed setter below goes through here, so a change always raises "Value" (and
        /// "ValueEnum" for an enum).
        /// </summary>
        public string Value
        {
            get => _Value;
            set
            {
                value = value ?? "";
                if (_Value == value) { return; }
                _Value = value;
                NotifyPropertyChanged("Value");
                if (ValueType == EValueType.Enum)
                {
                    NotifyPropertyChanged("ValueEnum");
                }
            }
        }

        private string _ValueFormat = "";
        public string ValueFormat
        {
            get => _ValueFormat;
            set
            {
                if (_ValueFormat == value) { return; }
                _ValueFormat = value ?? "";

                string[] Parts = _ValueFormat.Split(SplitterChars);
                string Type = Parts[0].Length > 1 ? Parts[0].Substring(1) : "S";
                Writable = Parts[0].StartsWith("w");
                switch (Type)
                {
                    case "B": ValueType = EValueType.Boolean; break;
                    case "I": ValueType = EValueType.Integer; break;
                    case "E": ValueType = EValueType.Enum; break;
                    case "S": ValueType = EValueType.String; break;
                    default: ValueType = Enum.TryParse(Type, true, out EValueType t) ? t : EValueType.String; break;
                }

                IntegerMinValue = int.MinValue;
                IntegerMaxValue = int.MaxValue;
                IntegerScale = 1.0M;
                IntegerOffset = 0;
                IntegerSuffix = "";
                var NewEnums = new List<EnumEntry>();
                for (int i = 1; i < Parts.Length; i++)
                {
                    int Eq = Parts[i].IndexOf('=');
                    if (Eq < 0) { continue; }
                    string Key = Parts[i].Substring(0, Eq);
                    string Val = Parts[i].Substring(Eq + 1);
                    switch (Key)
                    {
                        case "min": if (int.TryParse(Val, out int Min)) { IntegerMinValue = Min; } break;
                        case "max": if (int.TryParse(Val, out int Max)) { IntegerMaxValue = Max; } break;
                        case "scale": if (decimal.TryParse(Val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Scale)) { IntegerScale = Scale; } break;
                        case "offset": if (decimal.TryParse(Val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Offset)) { IntegerOffset = Offset; } break;
                        case "suffix": IntegerSuffix = Val; break;
                        default:
                            if (int.TryParse(Key, out int Index)) { NewEnums.Add(new EnumEntry(Index, Val)); }
                            break;
                    }
                }
                Enums = NewEnums;
                NotifyPropertyChanged("ValueFormat");
                NotifyPropertyChanged("ValueType");
            }
        }

        public bool Writable { get; private set; }
        public EValueType ValueType { get; private set; }
        public IList<EnumEntry> Enums { get; private set; }
        public int IntegerMinValue { get; private set; }
        public int IntegerMaxValue { get; private set; }
        public decimal IntegerScale { get; private set; }
        public decimal IntegerOffset { get; private set; }
        public string IntegerSuffix { get; private set; }

        /// <summary>
        /// 0 when Value is not a number. An enum's value is the Index of its entry.
        /// </summary>
        public int ValueInteger
        {
            get => int.TryParse(Value, out int v) ? v : 0;
            set => Value = value.ToString();
        }

        /// <summary>
        /// Null when Value is not a number; setting null changes nothing.
        /// </summary>
        public bool? ValueBoolean
        {
            get => int.TryParse(Value, out int v) ? v == 1 : (bool?)null;
            set { if (value.HasValue) { Value = value.Value ? "1" : "0"; } }
        }

        /// <summary>
        /// The address part of "address" or "address/prefix"; IPAddress.Any when there is none.
        /// </summary>
        public IPAddress ValueIP
        {
            get => IPAddress.TryParse(Value.Split('/')[0], out IPAddress ip) ? ip : IPAddress.Any;
            set => Value = IsNet ? value + "/" + ValueIPPrefix : value.ToString();
        }

        public int ValueIPPrefix
        {
            get { string[] s = Value.Split('/'); return s.Length > 1 && int.TryParse(s[1], out int p) ? p : 0; }
            set => Value = ValueIP + "/" + value;
        }

        private bool IsNet => ValueType == EValueType.IPv4Net || ValueType == EValueType.IPv6Net || ValueType == EValueType.IPNet;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
