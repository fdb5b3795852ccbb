/*
 * Two hardware-type instances mirror one SFP module, found by port name in an SFPModules registry,
 * as a semicolon-separated Value string plus a matching HardwareType. Each class chains
 * subscriptions: the registry's ModulesByName change event re-resolves the module, the module's
 * "Present" change and its Properties collection events keep property slots filled by OptionIndex,
 * and each slot's own PropertyChanged event feeds back as well. Changes flow down to UpdateValues,
 * which picks one of a few shared static HardwareType objects and rebuilds Value from the slots.
 * The SFPs setter is the entry point, and setting it to null in Dispose unwinds the subscriptions.
 */
using System;
using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// Reports module presence, TX power from the property with OptionIndex 11 and TX disable from
    /// OptionIndex 9, as the Value "present;txpower;txdisable".
    /// </summary>
    class HardwareTypeInstanceVirtualSFPCableDriver : HardwareTypeInstance
    {
        /// <summary>
        /// Type used while the module is present; its three parameters use the P numbers 0 to 2,
        /// the positions of the three Value fields.
        /// </summary>
        class HardwareTypeVirtualSFPCableDriver : HardwareType
        {
            public HardwareTypeVirtualSFPCableDriver()
                : base(0xFFFFFF02)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
                SetParameterSpecification((int)P.SFPTXPowerDbm, "TX Power", "rS;widthhint=9");
                SetParameterSpecification((int)P.SFPTXDisable, "TX Disable", "rB");
            }
        }

        /// <summary>
        /// Type used when there is no module or it reports not present; only parameter 0 is
        /// declared, although Value still carries all three fields.
        /// </summary>
        class HardwareTypeNotPresent : HardwareType
        {
            public HardwareTypeNotPresent()
                : base(0xFFFFFF0F)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
            }
        }

        /// <summary>
        /// Single shared instances; UpdateValues assigns them and the HardwareType setter compares
        /// against them by reference, so every driver switches between these two objects.
        /// </summary>
        static HardwareTypeVirtualSFPCableDriver HTPresent = new HardwareTypeVirtualSFPCableDriver();
        static HardwareTypeNotPresent HTNotPresent = new HardwareTypeNotPresent();

        /// <summary>
        /// Slot for the property with OptionIndex 9. The setter returns when the same object is
        /// assigned, moves the change handler from the old property to the new one so none is
        /// subscribed twice, then recomputes Value.
        /// </summary>
        SFPModules.SFPModule.SFPModuleProperty _Prop9; private SFPModules.SFPModule.SFPModuleProperty Prop9 { set { if (_Prop9 == value) return; if (_Prop9 != null) _Prop9.PropertyChanged -= SFP_PropertyChanged; _Prop9 = value; if (_Prop9 != null) _Prop9.PropertyChanged += SFP_PropertyChanged; UpdateValues(); } }
        /// <summary>
        /// Same pattern for OptionIndex 11, whose integer UpdateValues scales by 0.01 into dBm.
        /// </summary>
        SFPModules.SFPModule.SFPModuleProperty _Prop11; private SFPModules.SFPModule.SFPModuleProperty Prop11 { set { if (_Prop11 == value) return; if (_Prop11 != null) _Prop11.PropertyChanged -= SFP_PropertyChanged; _Prop11 = value; if (_Prop11 != null) _Prop11.PropertyChanged += SFP_PropertyChanged; UpdateValues(); } }

        /// <summary>
        /// Any change on a tracked property recomputes everything, without filtering on the
        /// property name.
        /// </summary>
        void SFP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateValues();
        }

        SFPModules _SFPs; private SFPModules SFPs
        {
            get { return _SFPs; }
            // Swapping the registry moves the ModulesByName handler and then re-resolves the
            // module by PortName, so a null registry ends with SFP cleared.
            set
            {
                if (_SFPs == value) return;
                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged -= ModulesByName_CollectionChanged;
                    _SFPs = null;
                }
                _SFPs = value;
                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged += ModulesByName_CollectionChanged;
                }
                // The handler ignores its arguments, so nulls are fine here; it only repeats the
                // lookup by PortName.
                ModulesByName_CollectionChanged(null, null);
            }
        }

        SFPModules.SFPModule _SFP; private SFPModules.SFPModule SFP
        {
            get { return _SFP; }
            set
            {
                if (_SFP == value) return;
                // Detaching clears both slots first, and each clear runs UpdateValues while _SFP
                // still holds the old module.
                if (_SFP != null)
                {
                    _SFP.PropertyChanged -= _SFP_PropertyChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_SFP.Properties).CollectionChanged -= HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged;
                    Prop9 = null;
                    Prop11 = null;
                }
                _SFP = value;
                if (_SFP != null)
                {
                    _SFP.PropertyChanged += _SFP_PropertyChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_SFP.Properties).CollectionChanged += HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged;
                    // Existing properties are scanned once; if two share an index, the later one
                    // in the collection wins.
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in _SFP.Properties)
                    {
                        switch (p.OptionIndex)
                        {
                            case 9: Prop9 = p; break;
                            case 11: Prop11 = p; break;
                        }
                    }
                }
                // Runs even when no slot changed, so a new module's presence, or the lack of any
                // module, is reflected in Value.
                UpdateValues();
            }
        }

        /// <summary>
        /// Keeps the slots in step with the module's Properties collection after attachment.
        /// </summary>
        void HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in e.NewItems)
                    {
                        switch (p.OptionIndex)
                        {
                            case 9: Prop9 = p; break;
                            case 11: Prop11 = p; break;
                        }
                    }
                    break;

                // Any removed property with index 9 or 11 clears that slot, whether or not it is
                // the object currently held.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in e.OldItems)
                    {
                        switch (p.OptionIndex)
                        {
                            case 9: Prop9 = null; break;
                            case 11: Prop11 = null; break;
                        }
                    }
                    break;

                // Reset empties both slots without rescanning Properties; they refill only through
                // later Add events or by attaching the module again.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    Prop9 = null;
                    Prop11 = null;
                    break;

                // Replace and Move leave the slots unchanged.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        void _SFP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only presence is taken from the module itself; property values arrive through the
            // slot handlers.
            if (e.PropertyName == "Present")
            {
                UpdateValues();
            }
        }

        /// <summary>
        /// Renaming re-resolves the module at once; the constructor writes the backing field
        /// instead, so no lookup runs before SFPs is set.
        /// </summary>
        string _PortName; public string PortName { get { return _PortName; } set { if (_PortName == value) return; _PortName = value; ModulesByName_CollectionChanged(null, null); } }

        public HardwareTypeInstanceVirtualSFPCableDriver(string PortName, SFPModules SFPs)
        {
            // The not-present type is set first so the instance has a type even if no module is
            // found. If SFPs is null, its setter returns at its first check and no lookup or
            // UpdateValues runs here.
            HardwareType = HTNotPresent;
            _PortName = PortName;
            this.SFPs = SFPs;
        }

        public override HardwareType HardwareType
        {
            get
            {
                return base.HardwareType;
            }
            set
            {
                if (value == HardwareType) return;
                // A type whose Id is 1 is ignored and the current type is kept.
                if (value != null && value.Id == 1) return;
                // Any type other than the two static ones, or null, breaks into an attached
                // debugger and is still applied afterwards.
                if (value != HTNotPresent && value != HTPresent && value != null && System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                base.HardwareType = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing SFPs cascades: the module and both slots are detached and their handlers
            // removed before base disposal.
            this.SFPs = null;
            base.Dispose(disposing);
        }

        void ModulesByName_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // ContainsKey guards the indexer, so an unknown port name sets SFP to null.
            if (SFPs != null && SFPs.ModulesByName.ContainsKey(PortName))
            {
                SFP = SFPs.ModulesByName[PortName];
            }
            else
            {
                SFP = null;
            }
        }

        // This method needs to drive all relevant outputs based on the inputs and HW type.
        void UpdateValues()
        {
            // Defaults stand in when a slot is empty: "N/A" for power and "0" for TX disable.
            string PresentString, TxPowerString = "N/A", TxDisableString = "0";

            if (_SFP != null && _SFP.Present)
            {
                HardwareType = HTPresent;
                PresentString = "1";
            }
            else
            {
                HardwareType = HTNotPresent;
                // A missing module and a module reporting not present both give "2".
                PresentString = "2";
            }

            // Slot values are read whenever a slot is filled, even while the module reports not
            // present.
            if (_Prop9 != null) TxDisableString = _Prop9.ValueInteger.ToString();
            // The integer is scaled by 0.01 and formatted with the current culture; ValueInteger
            // -250 gives "-2.5 dBm", so a present module with TX disable 0 yields "1;-2.5 dBm;0".
            if (_Prop11 != null) TxPowerString = (0.01 * _Prop11.ValueInteger).ToString() + " dBm";

            // With no module attached the result is "2;N/A;0".
            Value = PresentString + ";" + TxPowerString + ";" + TxDisableString;
        }
    }

    /// <summary>
    /// Reports presence, RX power from OptionIndex 10, software LOS from OptionIndex 7 and hardware
    /// LOS from OptionIndex 13 as the Value "present;rxpower;los;hwlos", choosing among three
    /// present types by which LOS properties exist.
    /// </summary>
    class HardwareTypeInstanceVirtualSFPEqualizer : HardwareTypeInstance
    {
        /// <summary>
        /// Present type with neither LOS property: presence and RX power only.
        /// </summary>
        class HardwareTypeVirtualSFPEqualizerNoHWSWLOS : HardwareType
        {
            public HardwareTypeVirtualSFPEqualizerNoHWSWLOS()
                : base(0xFFFFFF02)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
                SetParameterSpecification((int)P.RxPower, "RX Power", "rS;widthhint=9");
            }
        }

        /// <summary>
        /// Present type with software LOS but no hardware LOS; adds RX LOS as parameter 2.
        /// </summary>
        class HardwareTypeVirtualSFPEqualizerNoHWLOS : HardwareType
        {
            public HardwareTypeVirtualSFPEqualizerNoHWLOS()
                : base(0xFFFFFF00)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
                SetParameterSpecification((int)P.RxPower, "RX Power", "rS;widthhint=9");
                SetParameterSpecification((int)P.RxLOS, "RX LOS", "rB");
            }
        }

        /// <summary>
        /// Present type with hardware LOS; declares all four parameters, matching the four Value
        /// fields.
        /// </summary>
        class HardwareTypeVirtualSFPEqualizerHWLOS : HardwareType
        {
            public HardwareTypeVirtualSFPEqualizerHWLOS()
                : base(0xFFFFFF01)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
                SetParameterSpecification((int)P.RxPower, "RX Power", "rS;widthhint=9");
                SetParameterSpecification((int)P.RxLOS, "RX LOS", "rB");
                SetParameterSpecification((int)P.RxHWLOS, "RX HW LOS", "rB");
            }
        }

        /// <summary>
        /// Type used when there is no module or it is not present; only parameter 0 is declared.
        /// </summary>
        class HardwareTypeNotPresent : HardwareType
        {
            public HardwareTypeNotPresent()
                : base(0xFFFFFF0F)
            {
                SetParameterSpecification((int)P.SFPPresent, "SFP present", "rB");
            }
        }

/// <summary>
/// Same rules as the cable driver: Id 1 is ignored, and a type other than the four static ones
/// breaks into an attached debugger before being applied.
/// </summary>
public override HardwareType HardwareType
{
    get
    {
        return base.HardwareType;
    }
    set
    {
        if (value == HardwareType) return;
        if (value != null && value.Id == 1) return;
        if (value != HTPresentNoHWSWLOS && value != HTPresentNoHWLOS && value != HTPresentHWLOS && value != HTNotPresent && value != null && System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
        base.HardwareType = value;
    }
}

        /// <summary>
        /// Shared static instances that UpdateValues assigns and the setter checks by reference.
        /// </summary>
        static HardwareTypeVirtualSFPEqualizerNoHWSWLOS HTPresentNoHWSWLOS = new HardwareTypeVirtualSFPEqualizerNoHWSWLOS();
        static HardwareTypeVirtualSFPEqualizerNoHWLOS HTPresentNoHWLOS = new HardwareTypeVirtualSFPEqualizerNoHWLOS();
        static HardwareTypeVirtualSFPEqualizerHWLOS HTPresentHWLOS = new HardwareTypeVirtualSFPEqualizerHWLOS();
        static HardwareTypeNotPresent HTNotPresent = new HardwareTypeNotPresent();

        /// <summary>
        /// Slots for OptionIndex 7, 10 and 13, each moving its change handler and recomputing Value
        /// on assignment, like the cable driver's slots.
        /// </summary>
        SFPModules.SFPModule.SFPModuleProperty _Prop7_SWLOS; private SFPModules.SFPModule.SFPModuleProperty Prop7_SWLOS { set { if (_Prop7_SWLOS == value) return; if (_Prop7_SWLOS != null) _Prop7_SWLOS.PropertyChanged -= SFP_PropertyChanged; _Prop7_SWLOS = value; if (_Prop7_SWLOS != null) _Prop7_SWLOS.PropertyChanged += SFP_PropertyChanged; UpdateValues(); } }
        SFPModules.SFPModule.SFPModuleProperty _Prop10_RXPowerDbm; private SFPModules.SFPModule.SFPModuleProperty Prop10_RXPowerDbm { set { if (_Prop10_RXPowerDbm == value) return; if (_Prop10_RXPowerDbm != null) _Prop10_RXPowerDbm.PropertyChanged -= SFP_PropertyChanged; _Prop10_RXPowerDbm = value; if (_Prop10_RXPowerDbm != null) _Prop10_RXPowerDbm.PropertyChanged += SFP_PropertyChanged; UpdateValues(); } }
        SFPModules.SFPModule.SFPModuleProperty _Prop13_HWLOS; private SFPModules.SFPModule.SFPModuleProperty Prop13_HWLOS { set { if (_Prop13_HWLOS == value) return; if (_Prop13_HWLOS != null) _Prop13_HWLOS.PropertyChanged -= SFP_PropertyChanged; _Prop13_HWLOS = value; if (_Prop13_HWLOS != null) _Prop13_HWLOS.PropertyChanged += SFP_PropertyChanged; UpdateValues(); } }

        void SFP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateValues();
        }

        /// <summary>
        /// Swapping the registry moves the handler and re-resolves the module by PortName.
        /// </summary>
        SFPModules _SFPs; private SFPModules SFPs
        {
            get { return _SFPs; }
            set
            {
                if (_SFPs == value) return;
                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged -= ModulesByName_CollectionChanged;
                    _SFPs = null;
                }
                _SFPs = value;
                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged += ModulesByName_CollectionChanged;
                }
                ModulesByName_CollectionChanged(null, null);
            }
        }

        SFPModules.SFPModule _SFP; private SFPModules.SFPModule SFP
        {
            get { return _SFP; }
            set
            {
                if (_SFP == value) return;
                if (_SFP != null)
                {
                    _SFP.PropertyChanged -= _SFP_PropertyChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_SFP.Properties).CollectionChanged -= HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged;
                    // Clearing all three slots detaches their handlers, each clear recomputing
                    // against the old module.
                    Prop7_SWLOS = null; Prop10_RXPowerDbm = null; Prop13_HWLOS = null;
                }
                _SFP = value;
                if (_SFP != null)
                {
                    _SFP.PropertyChanged += _SFP_PropertyChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_SFP.Properties).CollectionChanged += HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged;
                    // Later properties with a duplicate index win.
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in _SFP.Properties)
                    {
                        switch (p.OptionIndex)
                        {
                            case 7: Prop7_SWLOS = p; break;
                            case 10: Prop10_RXPowerDbm = p; break;
                            case 13: Prop13_HWLOS = p; break;
                        }
                    }
                }
                UpdateValues();
            }
        }

        /// <summary>
        /// Add fills slots, Remove clears a slot for any property with a matching index, Reset
        /// clears all three without rescanning, and Replace and Move are ignored.
        /// </summary>
        void HardwareTypeInstanceVirtualSFPCableDriver_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in e.NewItems)
                    {
                        switch (p.OptionIndex)
                        {
                            case 7: Prop7_SWLOS = p; break;
                            case 10: Prop10_RXPowerDbm = p; break;
                            case 13: Prop13_HWLOS = p; break;
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (SFPModules.SFPModule.SFPModuleProperty p in e.OldItems)
                    {
                        switch (p.OptionIndex)
                        {
                            case 7: Prop7_SWLOS = null; break;
                            case 10: Prop10_RXPowerDbm = null; break;
                            case 13: Prop13_HWLOS = null; break;
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    Prop7_SWLOS = null; Prop10_RXPowerDbm = null; Prop13_HWLOS = null;
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        void _SFP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only presence is taken from the module; property values arrive through the slot
            // handlers.
            if (e.PropertyName == "Present")
            {
                UpdateValues();
            }
        }

        /// <summary>
        /// Renaming re-resolves the module immediately.
        /// </summary>
        string _PortName; public string PortName { get { return _PortName; } set { if (_PortName == value) return; _PortName = value; ModulesByName_CollectionChanged(null, null); } }

        public HardwareTypeInstanceVirtualSFPEqualizer(string PortName, SFPModules SFPs)
        {
            // As in the cable driver, the type is set before lookup, and a null SFPs skips the
            // lookup entirely.
            HardwareType = HTNotPresent;
            _PortName = PortName;
            this.SFPs = SFPs;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing SFPs detaches the module and every slot before base disposal.
            this.SFPs = null;
            base.Dispose(disposing);
        }

        void ModulesByName_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An unknown port name leaves SFP null.
            if (SFPs != null && SFPs.ModulesByName.ContainsKey(PortName))
            {
                SFP = SFPs.ModulesByName[PortName];
            }
            else
            {
                SFP = null;
            }
        }

        // This method needs to drive all relevant outputs based on the inputs and HW type.
        void UpdateValues()
        {
            // Empty slots fall back to "N/A" for power and "0" for both LOS fields.
            string PresentString, RXPowerString = "N/A", LOSString = "0", HWLOSString = "0";

            if (_SFP != null && _SFP.Present)
            {
                // Hardware LOS outranks software LOS: with index 13 present the HWLOS type is
                // chosen even if index 7 is missing, and its RX LOS field then shows the default
                // "0".
                if (_Prop13_HWLOS != null) HardwareType = HTPresentHWLOS;
                else if (_Prop7_SWLOS != null) HardwareType = HTPresentNoHWLOS;
                else HardwareType = HTPresentNoHWSWLOS;
                PresentString = "1";
            }
            else
            {
                HardwareType = HTNotPresent;
                // A missing module and a module reporting not present both give "2".
                PresentString = "2";
            }

            if (_Prop7_SWLOS != null) LOSString = _Prop7_SWLOS.ValueInteger.ToString();
            if (_Prop13_HWLOS != null) HWLOSString = _Prop13_HWLOS.ValueInteger.ToString();
            // A present module without index 13 but with index 7 at 1 and index 10 at -800 gives
            // HTPresentNoHWLOS and "1;-8 dBm;1;0".
            if (_Prop10_RXPowerDbm != null) RXPowerString = (0.01 * _Prop10_RXPowerDbm.ValueInteger).ToString() + " dBm";

            // With no module attached the result is "2;N/A;0;0".
            Value = PresentString + ";" + RXPowerString + ";" + LOSString + ";" + HWLOSString;
        }
    }

    /// <summary>
    /// Parameter numbers of the virtual SFP types, in the order of their Value strings:
    /// "present;txpower;txdisable" for the cable driver, "present;rxpower;los;hwlos" for the
    /// equalizer.
    /// </summary>
    enum P
    {
        SFPPresent = 0,
        SFPTXPowerDbm = 1,
        SFPTXDisable = 2,
        /// <summary>
        /// RxPower to RxHWLOS reuse the numbers 1 to 3; C# allows duplicate enum values, and each
        /// class uses only its own names.
        /// </summary>
        RxPower = 1,
        RxLOS = 2,
        RxHWLOS = 3,
    }
}
