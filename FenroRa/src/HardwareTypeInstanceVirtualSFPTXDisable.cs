/*
 * Mirrors the presence and TX disable state of one named SFP module as a hardware type instance,
 * and passes a written TX disable parameter back to that module. The SFPs setter subscribes to
 * changes in the module collection. On each change, the module matching PortName is assigned to
 * SFP, and the SFP setter moves the event subscriptions to that module. Module events and SFP
 * changes all run _SFP_PropertyChanged, which picks one of three shared hardware types and
 * rebuilds Value.
 */
using System;
using CaldaDor;
using static CaldaDor.Matrix;

namespace FenroRa
{
    class HardwareTypeInstanceVirtualSFPTXDisable : CaldaDor.HardwareTypeInstance
    {
        /// <summary>
        /// PortName is set before SFPs because the collection handler reads it. The first refresh
        /// sees SFP still null, so the instance starts as NotPresent with Value "2".
        /// </summary>
        public HardwareTypeInstanceVirtualSFPTXDisable(string PortName, SFPModules SFPs)
        {
            this.PortName = PortName;
            this.SFPs = SFPs;
            _SFP_PropertyChanged(null, null);
            this.Parameters.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Parameters_CollectionChanged);
        }

        /// <summary>
        /// A missing key sets SFP to null, which drops the old module's events and refreshes to
        /// NotPresent. While SFPs is null, nothing changes.
        /// </summary>
        void ModulesByName_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (SFPs != null)
            {
                if (SFPs.ModulesByName.ContainsKey(PortName))
                {
                    SFP = SFPs.ModulesByName[PortName];
                }
                else
                    SFP = null;
            }
        }

        void Parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (SFP != null)
            {
                var properties = SFP.GetCopyOfPropertyDictionary();

                // Acts only when the module has property 9 and parameter 1 exists. An empty string
                // is skipped, so the property is never overwritten with a blank value.
                if (properties.ContainsKey(9) && Parameters.ContainsKey(1))
                {
                    var set = Parameters[1].ToString();
                    if (set != "")
                    {
                        properties[9].Value = Parameters[1].ToString();
                    }
                }
            }
        }

        SFPModules _SFPs = null;
        SFPModules.SFPModule _SFP = null;

        /// <summary>
        /// The SFP object that needs to be monitored.
        /// </summary>
        SFPModules SFPs
        {
            get { return _SFPs; }
            set
            {
                // Returning early on the same collection keeps the handler from being subscribed
                // twice. Removing it with a new delegate works because delegates compare equal by
                // target and method.
                if (_SFPs == value) return;

                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged -= 
                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ModulesByName_CollectionChanged);
                }

                _SFPs = value;
                
                if (_SFPs != null)
                {
                    _SFPs.ModulesByName.CollectionChanged += 
                        new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ModulesByName_CollectionChanged);
                }
            }
        }



        string PortName;

        SFPModules.SFPModule SFP
        {
            get
            {
                return _SFP;
            }
            set
            {
                // The old module's two events are removed before the new module's are added, so
                // this instance listens to one module at a time.
                if (_SFP == value)
                    return;

                if (_SFP != null)
                {
                    _SFP.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_SFP_PropertyChanged);
                    _SFP.SFPModulePropertyChanged -= new EventHandler<SFPModules.SFPModule.SFPModulePropertyEventArgs>(_SFP_SFPModulePropertyChanged);
                }

                _SFP = value;

                if (_SFP != null)
                {
                    _SFP.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_SFP_PropertyChanged);
                    _SFP.SFPModulePropertyChanged += new EventHandler<SFPModules.SFPModule.SFPModulePropertyEventArgs>(_SFP_SFPModulePropertyChanged);
                }

                // Refreshing after every assignment, including null, keeps HardwareType and Value
                // in step with the current module.
                _SFP_PropertyChanged(null, null);
            }
        }

        void _SFP_SFPModulePropertyChanged(object sender, SFPModules.SFPModule.SFPModulePropertyEventArgs e)
        {
            _SFP_PropertyChanged(null, null);
        }

        /// <summary>
        /// Sender and arguments are unused, so callers pass null. When there is no module, or it is
        /// not present, Value is "2". Otherwise Value is "1;" plus property 9's integer: for
        /// example "1;1" when it reads 1, or "1;0" when the module lacks property 9.
        /// </summary>
        private void _SFP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (SFP == null)
            {
                this.HardwareType = NotPresent;
                Value = "2";
            }
            else
            {
                if (SFP.Present)
                {
                    int txdis = 0;
                    var properties = SFP.GetCopyOfPropertyDictionary();

                    if (properties.ContainsKey(9))
                    {
                        this.HardwareType = SupportTXPresent;

                        txdis = properties[9].ValueInteger;
                    }
                    else
                    {
                        this.HardwareType = NotSupportTXPresent;
                    }
                    Value = "1;" + txdis;
                }
                else
                {
                    this.HardwareType = NotPresent;
                    Value = "2";
                }

            }
        }
        /// <summary>
        /// These are static, so all instances share the three hardware type objects and switch
        /// between them by reference.
        /// </summary>
        static HardwareTypeSupportTXPresent SupportTXPresent = new HardwareTypeSupportTXPresent();
        static HardwareTypeNotSupportTXPresent NotSupportTXPresent = new HardwareTypeNotSupportTXPresent();
        static HardwareTypeNotPresent NotPresent = new HardwareTypeNotPresent();

        /// <summary>
        /// Declares only parameter 0, so an absent module exposes no TX disable parameter.
        /// </summary>
        class HardwareTypeNotPresent : HardwareType
        {
            public HardwareTypeNotPresent()
                : base(13371339u)
            {
                this.SetParameterSpecification(0, "SFP present", "rB");
            }
        }

        class HardwareTypeSupportTXPresent : HardwareType
        {
            public HardwareTypeSupportTXPresent()
                : base(13371337u)
            {
                this.SetParameterSpecification(0, "SFP present", "rB");

                this.SetParameterSpecification(1, "TX disable", "wB");

            }
        }

        /// <summary>
        /// Differs from HardwareTypeSupportTXPresent only in the number passed to the base
        /// constructor and in parameter 1's access string, "rB" instead of "wB".
        /// </summary>
        class HardwareTypeNotSupportTXPresent : HardwareType
        {
            public HardwareTypeNotSupportTXPresent()
                : base(13371338u)
            {
                this.SetParameterSpecification(0, "SFP present", "rB");
                this.SetParameterSpecification(1, "TX disable", "rB");

            }
        }

    }
}
