/*
 * Keeps a set of transceiver modules reachable three ways: sorted by port, keyed by transceiver
 * index and keyed by port name. Each SFPModule has fixed descriptive fields that raise
 * PropertyChanged, plus a dynamic set of extra readings keyed by index and fed by the *FromSource
 * methods. A change to one of those readings is passed on as SFPModulePropertyChanged, unless it
 * came through the single-field value or format setters, which hold a shared flag to stop that
 * relay. The three collections are not linked to each other, so code that adds or removes a module
 * has to update all three itself. SetSubscription does nothing on its own; it only raises an event
 * for whoever handles it.
 */
namespace CaldaDor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Helpers;

    /// <summary>
    /// Nothing in this class fills or syncs the three views; TestSFPModules shows the expected
    /// pattern of adding each module to all three with matching keys.
    /// </summary>
    public class SFPModules
    {
        // This list is sorted by PortIndex, this will give a similar list to the one seen in Winbox GUI
        public ObservableSortedList<SFPModule> SortedModules { get; internal set; }

        // This dictionary uses the Transceiver index as index, thus it has gaps!
        public ObservableDictionary<uint, SFPModule> ModulesByIndex { get; internal set; }

        // This dictionary uses the port name as key
        public ObservableDictionary<string, SFPModule> ModulesByName { get; internal set; }

        /// <summary>
        /// Raised only by SetSubscription; with no handler attached, a subscription request has no
        /// effect.
        /// </summary>
        public event EventHandler<SubscriptionEventArgs> OnSetSubscription;

        /// <summary>
        /// OptionIndex values of module properties with a known meaning.
        /// </summary>
        public static class SFPModuleOptionIndex
        {
            /// <summary>
            /// Any other index is still accepted and stored by a module; these constants only give
            /// names to a few of them.
            /// </summary>
            public const uint InputLosSoftware = 0x07;
            public const uint OperatingModeSelect = 0x0C;
            public const uint InputLosHardware = 0x0D;
        }

        /// <summary>
        /// Wraps the owner and flag unchanged into SubscriptionEventArgs, with this collection as
        /// the sender.
        /// </summary>
        public void SetSubscription(object owner, bool SubScribe)
        {
            OnSetSubscription?.Invoke(this, new SubscriptionEventArgs(owner, SubScribe));
        }

        /// <summary>
        /// All three collections start empty; because their setters are internal, code in the same
        /// assembly can also replace them later.
        /// </summary>
        public SFPModules()
        {
            ModulesByIndex = new ObservableDictionary<uint, SFPModule>();
            ModulesByName = new ObservableDictionary<string, SFPModule>();
            SortedModules = new ObservableSortedList<SFPModule>();
        }

        /// <summary>
        /// Instances order by PortIndex through CompareTo, which is what lets SortedModules keep
        /// them in port order.
        /// </summary>
        public class SFPModule : INotifyPropertyChanged, IComparable
        {
            /// <summary>
            /// A read-only wrapper over RealProperties, so consumers see additions and removals but
            /// cannot change the list; PropertiesMap and RealProperties must always hold the same
            /// objects, and every add and forget path updates both.
            /// </summary>
            public ReadOnlyObservableCollection<SFPModuleProperty> Properties { get; internal set; }
            private readonly Dictionary<uint, SFPModuleProperty> PropertiesMap;
            private readonly ObservableCollection<SFPModuleProperty> RealProperties;

            /// <summary>
            /// SetPropertyFromSource raises this only for an index it already knows.
            /// SetPropertyNameFromSource also raises it right after creating a placeholder, because
            /// the placeholder name differs from the incoming one.
            /// </summary>
            public event EventHandler<EventArgs> PropertiesNameIndexChanged;

            public SFPModule(uint PortIndex)
            {
                PropertiesMap = new Dictionary<uint, SFPModuleProperty>();
                RealProperties = new ObservableCollection<SFPModuleProperty>();
                Properties = new ReadOnlyObservableCollection<SFPModuleProperty>(RealProperties);
                this.PortIndex = PortIndex;
            }

            /// <summary>
            /// The copy is shallow: the dictionary is new, but it holds the same SFPModuleProperty
            /// instances, so edits made through them still reach this module.
            /// </summary>
            public Dictionary<uint, SFPModuleProperty> GetCopyOfPropertyDictionary()
            {
                // Not sure this is a performance wise thing to do but it guarentees propper isolation of the returned object. It does create lots of garbage !
                return new Dictionary<uint, SFPModuleProperty>(PropertiesMap);
            }

            /// <summary>
            /// Updates the property in place when the index exists, otherwise inserts it. The block
            /// flag is not set here, so a Value notification from the property is passed on to
            /// SFPModulePropertyChanged listeners.
            /// </summary>
            public void SetPropertyFromSource(uint index, string Name, string ValueFormat, string Value)
            {
                if (PropertiesMap.ContainsKey(index))
                {
                    var Property = PropertiesMap[index];

                    if (Property.Name != Name)
                    {
                        Property.Name = Name;
                        PropertiesNameIndexChanged?.Invoke(this, EventArgs.Empty);
                    }

                    Property.ValueFormat = ValueFormat;
                    Property.Value = Value;
                }
                else
                {
                    // The handler is attached only after construction, so the initial name, format
                    // and value never reach module listeners.
                    var Property = new SFPModuleProperty(this, index, Name, ValueFormat, Value);

                    Property.PropertyChanged += SFPModule_PropertyChanged;

                    // ContainsKey was checked above, so Add cannot meet a duplicate key here.
                    PropertiesMap.Add(index, Property);
                    RealProperties.Add(Property);
                }
            }

            /// <summary>
            /// Lets name, format and value arrive in any order: the first one to arrive for index 5
            /// creates "NoName #5" with format "rS" and value "0", and a later call for the same
            /// index does nothing.
            /// </summary>
            public void CreatePropertyFromSource(uint index)
            {
                if (!PropertiesMap.ContainsKey(index))
                {
                    var Property = new SFPModuleProperty(this, index, "NoName #" + index.ToString(), "rS", "0");

                    Property.PropertyChanged += SFPModule_PropertyChanged;

                    PropertiesMap.Add(index, Property);
                    RealProperties.Add(Property);
                }
            }

            /// <summary>
            /// For a new index, the name goes from the placeholder to the given one, so listeners
            /// of PropertiesNameIndexChanged hear about it.
            /// </summary>
            public void SetPropertyNameFromSource(uint index, string Name)
            {
                CreatePropertyFromSource(index);

                var Property = PropertiesMap[index];
                if (Property.Name != Name)
                {
                    Property.Name = Name;
                    PropertiesNameIndexChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public void SetPropertyValueFormatFromSource(uint index, string ValueFormat)
            {
                CreatePropertyFromSource(index);

                SFPModuleProperty Property = PropertiesMap[index];
                // While the flag is true, any Value notification raised during this assignment is
                // not passed on as SFPModulePropertyChanged.
                BlockValueChangedFromSource = true;
                Property.ValueFormat = ValueFormat;
                BlockValueChangedFromSource = false;
            }

            // This function makes no assumation based on how the 'Value' string needs to be parsed, thus how 'ValueFormat' must be initialized, 
            // the Property class must be inherited to add this behavior. However it is assumed the ValueFormat is an existing (not somehow created)
            // value as it does not allow for changing the ValueFormat.
            public void SetPropertyValueFromSource(uint index, string Value)
            {
                CreatePropertyFromSource(index);

                SFPModuleProperty Property = PropertiesMap[index];
                // Same suppression as for the format, so values loaded from the source are not
                // relayed as changes.
                BlockValueChangedFromSource = true;
                Property.Value = Value;
                BlockValueChangedFromSource = false;
            }

            /// <summary>
            /// An unknown index is ignored. The handler is detached first, so a removed property
            /// that is still referenced elsewhere, for example through an earlier dictionary copy,
            /// no longer raises module events.
            /// </summary>
            public void ForgetProperty(uint index)
            {
                if (PropertiesMap.ContainsKey(index))
                {
                    var Property = PropertiesMap[index];

                    Property.PropertyChanged -= SFPModule_PropertyChanged;

                    PropertiesMap.Remove(index);
                    RealProperties.Remove(Property);
                }
            }

            /// <summary>
            /// Carries the changed property in its args; only "Value" notifications reach it, and
            /// only while no source setter is running.
            /// </summary>
            public event EventHandler<SFPModulePropertyEventArgs> SFPModulePropertyChanged;

            /// <summary>
            /// Shared by both single-field source setters and read only in
            /// SFPModule_PropertyChanged.
            /// </summary>
            private bool BlockValueChangedFromSource;

            /// <summary>
            /// Name and format notifications are dropped here; only "Value" passes. The sender is
            /// always an SFPModuleProperty, since only those get this handler attached.
            /// </summary>
            private void SFPModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Value" && SFPModulePropertyChanged != null && !BlockValueChangedFromSource)
                {
                    SFPModulePropertyChanged(this, new SFPModulePropertyEventArgs(sender as SFPModuleProperty));
                }
            }

            /// <summary>
            /// Joins the six lengths with "/" in a fixed order; a module with only single-mode
            /// 80000 gives "80000/0/0/0/0/0". Each length setter also raises "Lengths", so bound
            /// views refresh.
            /// </summary>
            public string Lengths
            {
                get { return LengthSingleModeFiber.ToString() + "/" + LengthMultiModeOM1Fiber.ToString() + "/" + LengthMultiModeOM2Fiber.ToString() + "/" + LengthMultiModeOM3Fiber.ToString() + "/" + LengthMultiModeOM4Fiber.ToString() + "/" + LengthCopper.ToString(); }
            }

            #region General data

            /// <summary>
            /// The sort key used by CompareTo; it raises no change notification.
            /// </summary>
            public uint PortIndex { get; internal set; }

            private string _PortName;
            /// <summary>
            /// Every setter in this region returns early on an equal value, so no event fires; for
            /// strings, == compares content.
            /// </summary>
            public string PortName { get => _PortName; set { if (value == _PortName) { return; } _PortName = value; NotifyPropertyChanged("PortName"); } }
            private string _Connector;
            public string Connector { get => _Connector; set { if (value == _Connector) { return; } _Connector = value; NotifyPropertyChanged("Connector"); } }

            private int _LengthSingleModeFiber;
            public int LengthSingleModeFiber
            {
                get => _LengthSingleModeFiber;
                set
                {
                    if (value == _LengthSingleModeFiber) { return; }
                    _LengthSingleModeFiber = value;
                    NotifyPropertyChanged("LengthSingleModeFiber");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private int _LengthMultiModeOM1Fiber;
            public int LengthMultiModeOM1Fiber
            {
                get => _LengthMultiModeOM1Fiber;
                set
                {
                    if (value == _LengthMultiModeOM1Fiber) { return; }
                    _LengthMultiModeOM1Fiber = value;
                    NotifyPropertyChanged("LengthMultiModeOM1Fiber");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private int _LengthMultiModeOM2Fiber;
            public int LengthMultiModeOM2Fiber
            {
                get => _LengthMultiModeOM2Fiber;
                set
                {
                    if (value == _LengthMultiModeOM2Fiber) { return; }
                    _LengthMultiModeOM2Fiber = value;
                    NotifyPropertyChanged("LengthMultiModeOM2Fiber");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private int _LengthMultiModeOM3Fiber;
            public int LengthMultiModeOM3Fiber
            {
                get => _LengthMultiModeOM3Fiber;
                set
                {
                    if (value == _LengthMultiModeOM3Fiber) { return; }
                    _LengthMultiModeOM3Fiber = value;
                    NotifyPropertyChanged("LengthMultiModeOM3Fiber");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private int _LengthMultiModeOM4Fiber;
            public int LengthMultiModeOM4Fiber
            {
                get => _LengthMultiModeOM4Fiber;
                set
                {
                    if (value == _LengthMultiModeOM4Fiber) { return; }
                    _LengthMultiModeOM4Fiber = value;
                    NotifyPropertyChanged("LengthMultiModeOM4Fiber");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private int _LengthCopper;
            public int LengthCopper
            {
                get => _LengthCopper;
                set
                {
                    if (value == _LengthCopper) { return; }
                    _LengthCopper = value;
                    NotifyPropertyChanged("LengthCopper");
                    NotifyPropertyChanged("Lengths");
                }
            }
            private string _Vendor;
            public string Vendor { get => _Vendor; set { if (value == _Vendor) { return; } _Vendor = value; NotifyPropertyChanged("Vendor"); } }
            private string _PartNumber;
            public string PartNumber { get => _PartNumber; set { if (value == _PartNumber) { return; } _PartNumber = value; NotifyPropertyChanged("PartNumber"); } }
            private string _SerialNumber;
            public string SerialNumber { get => _SerialNumber; set { if (value == _SerialNumber) { return; } _SerialNumber = value; NotifyPropertyChanged("SerialNumber"); } }
            private DateTime? _ProductionDate;
            /// <summary>
            /// Also raises ProductionDateAndLot, because that text is built from this value.
            /// </summary>
            public DateTime? ProductionDate { get => _ProductionDate; set { if (value == _ProductionDate) { return; } _ProductionDate = value; NotifyPropertyChanged("ProductionDate"); NotifyPropertyChanged("ProductionDateAndLot"); } }
            private string _ProductionLot;
            public string ProductionLot { get => _ProductionLot; set { if (value == _ProductionLot) { return; } _ProductionLot = value; NotifyPropertyChanged("ProductionLot"); NotifyPropertyChanged("ProductionDateAndLot"); } }
            /// <summary>
            /// Builds year-month-day without zero padding, so month 5 shows as "5" rather than
            /// "05". A lot is added after a space when there is a date, or stands alone when there
            /// is none, and the result is empty when both are missing.
            /// </summary>
            public string ProductionDateAndLot
            {
                get
                {
                    string Ret = "";

                    if (ProductionDate != null && ProductionDate.HasValue)
                    {
                        Ret = ProductionDate.Value.Year.ToString() + "-" + ProductionDate.Value.Month.ToString() + "-" + ProductionDate.Value.Day.ToString();
                    }

                    if (!string.IsNullOrEmpty(ProductionLot))
                    {
                        if (Ret != "")
                        {
                            Ret += " ";
                        }
                        Ret += ProductionLot;
                    }

                    return Ret;
                }
            }
            private string _Revision;
            public string Revision { get => _Revision; set { if (value == _Revision) { return; } _Revision = value; NotifyPropertyChanged("Revision"); } }
            private int _WaveLength;
            public int WaveLength { get => _WaveLength; set { if (value == _WaveLength) { return; } _WaveLength = value; NotifyPropertyChanged("WaveLength"); } }
            /// <summary>
            /// Uses strict greater-than tests, so exactly 1000000000 shows "1000 MHz". In the test
            /// data, 1250000000 gives "1.25 GHz", 125000000 gives "125 MHz" and 1550000 gives "1.55
            /// MHz", formatted in the current culture; zero gives "N/A".
            /// </summary>
            public string NominalBitRatePretty
            {
                get
                {
                    if (_NominalBitRate > 1000000000)
                    {
                        return ((decimal)_NominalBitRate / (decimal)1000000000).ToString() + " GHz";
                    }
                    else if (_NominalBitRate > 1000000)
                    {
                        return ((decimal)_NominalBitRate / (decimal)1000000).ToString() + " MHz";
                    }
                    else if (_NominalBitRate > 1000)
                    {
                        return ((decimal)_NominalBitRate / (decimal)1000).ToString() + " KHz";
                    }
                    else if (_NominalBitRate > 0)
                    {
                        return _NominalBitRate.ToString() + " Hz";
                    }
                    else return "N/A";
                }
            }
            private ulong _NominalBitRate;
            /// <summary>
            /// Also notifies NominalBitRatePretty, which is derived from this field.
            /// </summary>
            public ulong NominalBitRate { get => _NominalBitRate; set { if (value == _NominalBitRate) { return; } _NominalBitRate = value; NotifyPropertyChanged("NominalBitRate"); NotifyPropertyChanged("NominalBitRatePretty"); } }
            private ulong _MinimumBitRate;
            public ulong MinimumBitRate { get => _MinimumBitRate; set { if (value == _MinimumBitRate) { return; } _MinimumBitRate = value; NotifyPropertyChanged("MinimumBitRate"); } }
            private ulong _MaximumBitRate;
            public ulong MaximumBitRate { get => _MaximumBitRate; set { if (value == _MaximumBitRate) { return; } _MaximumBitRate = value; NotifyPropertyChanged("MaximumBitRate"); } }
            private bool _Present;
            public bool Present { get => _Present; set { if (value == _Present) { return; } _Present = value; NotifyPropertyChanged("Present"); } }

            #endregion

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// This method is called by the Set accessor of each property.
            /// </summary>
            protected void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Casts directly, so obj must be an SFPModule; anything else throws. Equal PortIndex
            /// values compare as 0.
            /// </summary>
            public int CompareTo(object obj)
            {
                SFPModule comparator = (SFPModule)obj;
                return this.PortIndex.CompareTo(comparator.PortIndex);
            }

            /// <summary>
            /// One extra reading of a module, identified by OptionIndex. Parsing of the format and
            /// value is left to the TorneTraProperty base.
            /// </summary>
            public class SFPModuleProperty : TorneTraProperty
            {
                /// <summary>
                /// Back-reference set once in the constructor; it is not checked against the
                /// dictionary that holds the property.
                /// </summary>
                public readonly SFPModule OwnerSFPModule;

                /// <summary>
                /// Matches the key this property is stored under in its owner's PropertiesMap.
                /// </summary>
                public uint OptionIndex { get; internal set; }

                private string _Name = "";
                /// <summary>
                /// The notification goes through the base class, so it reaches the owner's handler,
                /// which drops it because it is not "Value".
                /// </summary>
                public string Name { get => _Name; set { if (_Name == value) { return; } _Name = value; base.NotifyPropertyChanged("Name"); } }

                /// <summary>
                /// The base constructor takes the format and value first. Because _Name starts as
                /// "", a non-empty name then raises a Name notification, before any module handler
                /// is attached.
                /// </summary>
                public SFPModuleProperty(SFPModule Owner, uint OptionIndex, string Name, string ValueFormat, string Value)
                    : base(ValueFormat, Value)
                {
                    OwnerSFPModule = Owner;
                    this.OptionIndex = OptionIndex;
                    this.Name = Name;
                }
            }

            /// <summary>
            /// Sent with SFPModulePropertyChanged; property is the instance whose value changed.
            /// </summary>
            public class SFPModulePropertyEventArgs : EventArgs
            {
                public SFPModuleProperty property;

                public SFPModulePropertyEventArgs(SFPModuleProperty property)
                {
                    this.property = property;
                }
            }
        }


        /// <summary>
        /// Carries the owner and flag exactly as they were passed to SetSubscription.
        /// </summary>
        public class SubscriptionEventArgs : EventArgs
        {
            public object owner;
            public bool SubScribe;

            public SubscriptionEventArgs(object owner, bool SubScribe)
            {
                this.owner = owner;
                this.SubScribe = SubScribe;
            }
        }
    }
}
