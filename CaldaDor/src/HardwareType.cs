namespace CaldaDor
{
    using System.ComponentModel;
    using Helpers;

    /// <summary>
    /// A kind of hardware module (equalizer, reclocker, cable driver, analyzer) and the parameters
    /// its instances carry. Id 1 is "None", no module. Specifications may arrive from the device
    /// after the type is created.
    /// </summary>
    public class HardwareType : INotifyPropertyChanged
    {
        public HardwareType(uint Id)
            : this(Id, "")
        {
        }

        public HardwareType(uint Id, string Name)
        {
            this.Id = Id;
            _Name = Name;
        }

        public uint Id { get; }

        private string _Name;
        public string Name { get => _Name; set { if (_Name == value) { return; } _Name = value; NotifyPropertyChanged("Name"); } }

        /// <summary>
        /// Keyed by parameter index, the position of the parameter in the instance's Value.
        /// </summary>
        public ObservableDictionary<uint, ParameterSpecification> ParameterSpecifications { get; } = new ObservableDictionary<uint, ParameterSpecification>();

        public void SetParameterSpecification(uint Index, string Name, string Syntax)
        {
            ParameterSpecifications[Index] = new ParameterSpecification(Index, Name, Syntax);
        }

        /// <summary>
        /// Syntax is read as in TorneTraProperty.ValueFormat: "wB", "rS;widthhint=9",
        /// "wI;min=10;max=20", "wE;0=test 0;1=some 1".
        /// </summary>
        public class ParameterSpecification
        {
            public ParameterSpecification(uint Index, string Name, string Syntax)
            {
                this.Index = Index;
                this.Name = Name;
                this.Syntax = Syntax;
            }

            public uint Index { get; }
            public string Name { get; }
            public string Syntax { get; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
