/*
 * Models a chip's registers for the debug register view. Each Register carries a name, an address,
 * an access mode and a value that stays unset until a read arrives. Each SubRegister describes a
 * bit slice of its register, with a hint for how to show it. Both classes add themselves to their
 * owner's collection in their constructors, so a table is built by creating each Register on an
 * ObservableCollection and then its SubRegisters against it. Register raises change notifications
 * for RealValue and for the hex Value derived from it, so bound views refresh when a read is
 * stored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FenroRa
{
    /// <summary>
    /// The register model the debug register view shows; device code builds its chip tables from
    /// it and sets RealValue as register reads arrive.
    /// </summary>
    public partial class DebugRegistersView
    {
        public enum eProtection { RO, RW }

        public class Register : INotifyPropertyChanged
        {
            /// <summary>
            /// The register adds itself to Owner.
            /// </summary>
            public Register(ObservableCollection<Register> Owner, string Name, int Index, eProtection Protection)
            {
                this.Name = Name;
                RealIndex = Index;
                this.Protection = Protection;
                // Adding happens last, so a handler on the collection's change event already sees
                // the name, index and protection set.
                Owner.Add(this);
            }

            public string Name { get; private set; }
            public int RealIndex { get; private set; }
            public eProtection Protection { get; private set; }
            public ObservableCollection<SubRegister> SubRegisters { get; } = new ObservableCollection<SubRegister>();

            /// <summary>
            /// Nullable so an unread register can be told apart from one read as zero; RealValue
            /// hides the difference by returning 0 while unset.
            /// </summary>
            int? _RealValue;
            public int RealValue
            {
                get { return _RealValue ?? 0; }
                set
                {
                    // This compares int? with int, so a first read of 0 still differs from null:
                    // it is stored, and Value turns from null to "0x0000".
                    if (_RealValue == value) return;
                    _RealValue = value;
                    NotifyPropertyChanged("RealValue");
                    // Value is derived from _RealValue, so it must be announced as well, or the
                    // hex text in the view stays stale.
                    NotifyPropertyChanged("Value");
                }
            }

            /// <summary>
            /// Null until the register has been read, then the value in hex, e.g. "0x001f".
            /// </summary>
            public string Value { get { return _RealValue == null ? null : "0x" + _RealValue.Value.ToString("x4"); } }

            public override string ToString()
            {
                // Index 31 named "STATUS", for example, gives "0x001f STATUS".
                return "0x" + RealIndex.ToString("x4") + " " + Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A bit field High..Low of a register; it adds itself to the register.
        /// </summary>
        public class SubRegister
        {
            public enum eVisualizeHint { Numeric, Boolean, Enumeration }

            public SubRegister(Register Owner, string Name, int High, int Low, eProtection Protection)
                : this(Owner, Name, High, Low, Protection, eVisualizeHint.Numeric, null)
            {
            }

            public SubRegister(Register Owner, string Name, int High, int Low, eProtection Protection, List<KeyValuePair<uint, string>> Enumeration)
                : this(Owner, Name, High, Low, Protection, eVisualizeHint.Enumeration, Enumeration)
            {
            }

            /// <summary>
            /// A one-bit field passes Bit as both ends, so its BitSliceHigh equals its BitSliceLow.
            /// </summary>
            public SubRegister(Register Owner, string Name, int Bit, eProtection Protection, eVisualizeHint VisualizeHint)
                : this(Owner, Name, Bit, Bit, Protection, VisualizeHint, null)
            {
            }

            SubRegister(Register Owner, string Name, int High, int Low, eProtection Protection, eVisualizeHint VisualizeHint, List<KeyValuePair<uint, string>> Enumeration)
            {
                this.Name = Name;
                BitSliceHigh = High;
                BitSliceLow = Low;
                this.Protection = Protection;
                this.VisualizeHint = VisualizeHint;
                // A null list becomes an empty one, so readers can enumerate Enumeration for any
                // hint without a null check.
                this.Enumeration = Enumeration ?? new List<KeyValuePair<uint, string>>();
                // As with Register, the field joins its owner only after all its properties are
                // set.
                Owner.SubRegisters.Add(this);
            }

            public string Name { get; private set; }
            public int BitSliceHigh { get; private set; }
            public int BitSliceLow { get; private set; }
            public eProtection Protection { get; private set; }
            public eVisualizeHint VisualizeHint { get; private set; }
            public IEnumerable<KeyValuePair<uint, string>> Enumeration { get; private set; }
        }
    }
}
