/*
 * Keeps one matrix output port in step with an SNMP device in both directions. User-facing
 * requests (source, sync source, label, changeover settings) first compare with the current value.
 * On a change they pass a description, a per-port OID and the new value to the string or integer
 * callback given at construction, then let the base class update. The *FromSNMP, SetName,
 * SetCustomName and *_From_Device methods set values directly rather than through those requests.
 * The nested changeover object is created on the first parameter report. It writes and reads all
 * its settings as one semicolon-separated string under a single OID.
 */
using CaldaDor;
using static CaldaDor.Matrix;
using SnmpSharpNet;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace FenroRa
{
    internal class OutputPortSNMP : OutputPort
    {
        /// <summary>
        /// Callbacks supplied to the constructor; every device write in this file goes through one
        /// of them, including those of the nested changeover via ParentSNMP. Dispose clears them.
        /// </summary>
        private SNMPObject.SNMPRequestSetString SetString;
        private SNMPObject.SNMPRequestSetInteger SetInteger;

        /// <summary>
        /// Stays null until SetAutoSourceParametersFromSNMP first runs, so both properties below
        /// return null for a port whose changeover parameters have not been reported yet.
        /// </summary>
        private SNMPAutomaticChangeover _AutomaticChangeover;
        public override AutomaticChangeover AutomaticChangeover
        {
            get
            {
                return _AutomaticChangeover;
            }
        }

        /// <summary>
        /// Returns the same object as AutomaticChangeover, typed as the nested class so internal
        /// callers can reach its device-update methods.
        /// </summary>
        internal SNMPAutomaticChangeover AutomaticChangeoverTelnet
        {
            get
            {
                return _AutomaticChangeover;
            }
        }

        /// <summary>
        /// Each is the output table's column OID with this port's id appended in the constructor;
        /// Dispose sets them back to null.
        /// </summary>
        public Oid InputPort_oid = null;
        public Oid NameUser_oid = null;
        public Oid SyncSelection_oid = null;

        /// <summary>
        /// Hardware type kept so ResetExtCableDriver can build a replacement instance of the same
        /// type as the constructor's.
        /// </summary>
        private HardwareType None;

        /// <summary>
        /// Returns at once when the value is already selected. A null value sends nothing to the
        /// device but still reaches the base method; otherwise the input's Id is sent as an
        /// integer, e.g. input 4 sends 4.
        /// </summary>
        public override void RequestNewSyncSelection(InputPort value)
        {
          if (SyncSelection == value)
            {
                return;
            }
            if (value != null)
            {
                SetInteger.Invoke("Set the synchronization source for output port " + Name, SyncSelection_oid, (int)value.Id);
            }

            base.RequestNewSyncSelection(value);

        }

        /// <summary>
        /// Assigns the property directly, bypassing the device write that RequestNewSyncSelection
        /// makes.
        /// </summary>
        public void SetSyncSelectionFromSNMP(InputPort value)
        {
            SyncSelection = value;
        }

        /// <summary>
        /// Copied from the base Id property in the constructor; ResetExtCableDriver appends it to
        /// rebuild the external cable driver's OID.
        /// </summary>
        private readonly uint id;


        /// <summary>
        /// The base receives four new hardware instances with empty names; the constructor body
        /// gives each its OID, and SetName names them later.
        /// </summary>
        public OutputPortSNMP(uint id,  HardwareType None, SNMPObject.SNMPRequestSetString CallbackString, SNMPObject.SNMPRequestSetInteger CallbackInteger, ReadOnlyObservableCollection<InputPort> SyncPorts, IMatrixSources MatrixSourcePorts) : base(id, "", "", new HardwareTypeInstanceSNMP("", None, CallbackString), new HardwareTypeInstanceSNMP("", None, CallbackString), new HardwareTypeInstanceSNMP("", None, CallbackString), new HardwareTypeInstanceSNMP("", None, CallbackString), SyncPorts, MatrixSourcePorts)
        {
            this.SetString = CallbackString;
            this.SetInteger = CallbackInteger;
            this.None = None;
            this.id = Id;
            // SnmpSharpNet's Oid plus a uint appends one sub-identifier, so port 3 gets the column
            // OID followed by .3.
            InputPort_oid = SNMPObject.Oids.matrix.outputTable.InputPort_oid + id;
            NameUser_oid = SNMPObject.Oids.matrix.outputTable.NameUser_oid + id;
            SyncSelection_oid = SNMPObject.Oids.matrix.outputTable.SyncSelection_oid + id;

            ((HardwareTypeInstanceSNMP)IntReclocker).Oid = SNMPObject.Oids.matrix.outputTable.IntReclockerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)IntCableDriver).Oid = SNMPObject.Oids.matrix.outputTable.IntCableDriverParameters_oid + id;
            ((HardwareTypeInstanceSNMP)ExtReclocker).Oid = SNMPObject.Oids.matrix.outputTable.ExtReclockerParameters_oid + id;
            ((HardwareTypeInstanceSNMP)ExtCableDriver).Oid = SNMPObject.Oids.matrix.outputTable.ExtCableDriverParameters_oid + id;
        }
        /// <summary>
        /// Accepts any HardwareTypeInstance, not only the SNMP kind, which is why SetName checks
        /// the type before renaming this slot.
        /// </summary>
        public void SetExtCableDriver(HardwareTypeInstance HW)
        {
            this.ExtCableDriver = HW;
            NotifyPropertyChanged("ExtCableDriver");
        }

        /// <summary>
        /// Replaces whatever SetExtCableDriver stored with a new SNMP instance named after the port
        /// and pointed at this port's external cable driver OID.
        /// </summary>
        public void ResetExtCableDriver()
        {
            this.ExtCableDriver = new HardwareTypeInstanceSNMP(this.Name, this.None, SetString);
            ((HardwareTypeInstanceSNMP)ExtCableDriver).Oid = SNMPObject.Oids.matrix.outputTable.ExtCableDriverParameters_oid + id;
            NotifyPropertyChanged("ExtCableDriver");
        }

        /// <summary>
        /// Last label sent to or taken from the device; the setter compares against this, not the
        /// base value, to decide whether to send.
        /// </summary>
        private string _Customname = "";
        public override string Customname
        {
            get
            {
                return base.Customname;
            }
            set
            { 
                // A value equal to _Customname is not sent; the base value below is updated either
                // way.
                if (this._Customname != value)
                {
                  SetString.Invoke("Set the label for output port " + Name, NameUser_oid, value);
                  this._Customname = value;
                }
                base.Customname = value;
            }
        }
        /// <summary>
        /// Returns when the name is unchanged. Otherwise it renames the hardware instances so their
        /// descriptions name the port, e.g. port "5" gives "Internal Reclocker output port 5".
        /// </summary>
        public void SetName(string value)
        {
            if (Name == value)
            {
                return;
            }
            Name = value;
            ((HardwareTypeInstanceSNMP)IntReclocker).Name = "Internal Reclocker output port " + Name;
            ((HardwareTypeInstanceSNMP)IntCableDriver).Name = "Internal Cable Driver output port " + Name;
            ((HardwareTypeInstanceSNMP)ExtReclocker).Name = "Reclocker output port " + Name;
            // Skipped when SetExtCableDriver stored an instance of another type.
            if (ExtCableDriver as HardwareTypeInstanceSNMP != null)
            {
                ((HardwareTypeInstanceSNMP)ExtCableDriver).Name = "Cable Driver output port " + Name;
            }


        }

        /// <summary>
        /// Sets _Customname first so the Customname setter finds no difference and only updates the
        /// base value; a label reported by the device is therefore not written back.
        /// </summary>
        public void SetCustomName(string value)
        {
            this._Customname = value;
            this.Customname = value;
        }

        /// <summary>
        /// Sends only when the source changes: a real input sends its Id, e.g. input 7 sends 7, and
        /// NoSourceInstance sends 0. The base method is called even when nothing was sent.
        /// </summary>
        public override void RequestNewSource(InputPort value)
        {
            if (Source != value)
            {
                if (value != InputPort.NoSourceInstance)
                {
                    SetInteger.Invoke("Set the signal source for output port " + Name, InputPort_oid, (int)value.Id);
                }
                else
                {
                    SetInteger.Invoke("Clear the synchronization source for output port " + Name, InputPort_oid, 0);
                }
            }
            base.RequestNewSource(value);
        }

        /// <summary>
        /// A null from the device is stored as NoSourceInstance, so this path never leaves Source
        /// null.
        /// </summary>
        public void SetSourceFromSNMP(InputPort value)
        {
            Source = value ?? InputPort.NoSourceInstance;
        }

        /// <summary>
        /// Drops the callbacks and OIDs and disposes the changeover before the base. Any exception
        /// is swallowed; with a debugger attached, execution stops there first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                SetString = null;
                SetInteger = null;
                InputPort_oid = null;
                NameUser_oid = null;
                SyncSelection_oid = null;
                if (_AutomaticChangeover != null)
                {
                    // The changeover's Dispose raises its IgnoreChanges before anything else, so
                    // it sends nothing while being torn down.
                    _AutomaticChangeover.Dispose();
                    _AutomaticChangeover = null;
                }
                None = null;

                // Runs inside the try, so a failure in the base dispose is swallowed too.
                base.Dispose(disposing);
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// The first call creates the changeover and announces the new AutomaticChangeover value;
        /// every call then parses the parameter string into it.
        /// </summary>
        internal void SetAutoSourceParametersFromSNMP(string value)
        {
            if ( _AutomaticChangeover == null )
            {
                this._AutomaticChangeover = new SNMPAutomaticChangeover(this);
                NotifyPropertyChanged("AutomaticChangeover");
            }
            _AutomaticChangeover.SetParameters_from_Device(value);
        }

        /// <summary>
        /// Holds the automatic changeover settings of one output port. Each property setter updates
        /// a field, raises a change notification and resends the whole parameter string through the
        /// parent's string callback. The *_From_Device methods update fields and notify with
        /// IgnoreChanges set, so a handler that writes a value back during the notification hits
        /// the setters' early return.
        /// </summary>
        internal class SNMPAutomaticChangeover : AutomaticChangeover
        {
            /// <summary>
            /// Built from the parent's Id at construction; every send from this object uses it.
            /// </summary>
            private readonly Oid Parameter_oid;

            /// <summary>
            /// While true, every public setter returns at once without storing or sending.
            /// </summary>
            private bool IgnoreChanges = false;

            OutputPortSNMP ParentSNMP;

            private EOperationMode _OperationMode;
            private EStatus _Status;

            private bool _SwitchBackEnabled;
            /// <summary>
            /// One entry per input, indexed like the input list. All four stay null until
            /// Masks_From_Device runs; while null, getters report Disabled or false and setters do
            /// nothing.
            /// </summary>
            private EEnabled[] InputsEnabled;
            private bool[] InputsLOS;
            private bool[] InputsAnalyzerLock;
            private bool[] InputsAnalyzerErrors;

            /// <summary>
            /// IgnoreChanges is raised first so notifications during base disposal cannot start a
            /// send through ParentSNMP before it is cleared.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                IgnoreChanges = true;
                base.Dispose(disposing);
                ParentSNMP = null;
                InputsEnabled = null;
                InputsLOS = null;
                InputsAnalyzerLock = null;
                InputsAnalyzerErrors = null;
            }


            public SNMPAutomaticChangeover(OutputPortSNMP _Parent)
            {
                Parameter_oid = SNMPObject.Oids.matrix.outputTable.AutoSourceParameters_oid + _Parent.Id;
                ParentSNMP = _Parent;
                // The inputs the dialog lists (GetInputCount, GetInputPort): all of the matrix.
                InputPorts = _Parent.SyncPorts;

            }

            /// <summary>
            /// Sends all the settings as one string. Example: mode 1, timeout 5, switch-back on,
            /// switch-back timeout 10, two inputs gives "0;1;5;1;10;12-10-00-01". A mask that has
            /// not arrived from the device is sent as an empty mask.
            /// </summary>
            private void RequestParentSNMP()
            {

                string MaskString = "";

                // Each known EEnabled value becomes one digit; any other value adds nothing, so
                // this segment can come out shorter than the input count.
                foreach (EEnabled b in InputsEnabled ?? new EEnabled[0])
                {
                    switch (b)
                    {
                        case EEnabled.Disabled:
                            MaskString += "0";
                            break;
                        case EEnabled.Selected:
                            MaskString += "1";
                            break;
                        case EEnabled.SelectedMain:
                            MaskString += "2";
                            break;
                        default:
                            break;
                    }
                }
                // The dashes are added even when arrays are null; with all four null and the field
                // defaults, the sent string is "0;0;1;2;1;---".
                MaskString += '-';

                foreach (bool b in InputsLOS ?? new bool[0])
                {
                    if (b)
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }

                MaskString += '-';

                foreach (bool b in InputsAnalyzerLock ?? new bool[0])
                {
                    if (b)
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }
                MaskString += '-';

                foreach (bool b in InputsAnalyzerErrors ?? new bool[0])
                {
                    if (b)
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }
                
                // Switch-back is written as 1 for on and 2 for off, and the first field is always
                // the constant 0.
                string Result = "0;" + (int)_OperationMode + ";" + _Timeout + ";" + (_SwitchBackEnabled ? "1" : "2") + ";" + _SwitchBackTimeout + ";" + MaskString;

                ParentSNMP.SetString.Invoke("Automatic changeover for port " + ParentSNMP.Name, Parameter_oid, Result);
            }


            /// <summary>
            /// Setters here return without sending when IgnoreChanges is set or the value is
            /// unchanged; otherwise the notification runs before the send.
            /// </summary>
            public override EOperationMode OperationMode
            {
                get
                {
                    return _OperationMode;

                }
                set
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }
                    if (_OperationMode == value)
                    {
                        return;
                    }
                    _OperationMode = value;
                    NotifyPropertyChanged("OperationMode");
                    RequestParentSNMP();

                }
            }
            /// <summary>
            /// These defaults of 1 are what a send carries before the device has reported its
            /// timeouts.
            /// </summary>
            private int _Timeout = 1;
            public override int Timeout
            {
                get
                {
                    return _Timeout;
                }
                set
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }
                    if (_Timeout == value)
                    {
                        return;
                    }
                    _Timeout = value;
                    NotifyPropertyChanged("Timeout");
                    RequestParentSNMP();

                }
            }
            /// <summary>
            /// Read-only here; only Status_From_Device changes it.
            /// </summary>
            public override EStatus Status
            {
                get
                {
                    return _Status;
                }
            }
            public override bool SwitchBackEnabled
            {
                get
                {
                    return _SwitchBackEnabled;
                }
                set
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }
                    if (_SwitchBackEnabled == value)
                    {
                        return;
                    }
                    _SwitchBackEnabled = value;
                    NotifyPropertyChanged("SwitchBackEnabled");
                    RequestParentSNMP();

                }
            }
            private int _SwitchBackTimeout = 1;
            public override int SwitchBackTimeout
            {
                get
                {
                    return _SwitchBackTimeout;
                }
                set
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }
                    if (_SwitchBackTimeout == value)
                    {
                        return;
                    }
                    _SwitchBackTimeout = value;
                    NotifyPropertyChanged("SwitchBackTimeout");
                    RequestParentSNMP();

                }
            }

            /// <summary>
            /// Missing data or an out-of-range index reads as Disabled, e.g. index 5 when two
            /// inputs were reported.
            /// </summary>
            public override EEnabled GetInputEnabled(int index)
            {
                if (InputsEnabled == null)
                {
                    return EEnabled.Disabled;
                }
                if (index < 0 || index >= InputsEnabled.Count())
                {
                    return EEnabled.Disabled;
                }
                return InputsEnabled[index];
            }

            /// <summary>
            /// Ignores indexes outside the current mask and unchanged values; a change updates the
            /// entry, raises "Masks" and ends with a full send through RebuildMask.
            /// </summary>
            public override void SetInputEnabled(int index
                , EEnabled Enabled)
            {
                if (IgnoreChanges)
                {
                    return;
                }
                if (InputsEnabled == null)
                {
                    return;
                }
                if (index < 0 || index >= InputsEnabled.Count())
                {
                    return;
                }

                if( InputsEnabled[index] == Enabled)
                {
                    return;
                }
                InputsEnabled[index] = Enabled;
                NotifyPropertyChanged("Masks");
                RebuildMask();
            }

            /// <summary>
            /// Same null and range defaults as GetInputEnabled, returning false.
            /// </summary>
            public override bool GetInputSensitiveLOS(int index)
            {
                if (InputsLOS == null)
                {
                    return false;
                }
                if (index < 0 || index >= InputsLOS.Count())
                {
                    return false;
                }
                return InputsLOS[index];
            }
            /// <summary>
            /// Same guards as SetInputEnabled; a change raises "Masks" and resends everything.
            /// </summary>
            public override void SetInputSensitiveLOS(int index
                , bool Active)
            {
                if (IgnoreChanges)
                {
                    return;
                }
                if (InputsLOS == null)
                {
                    return;
                }
                if (index < 0 || index >= InputsLOS.Count())
                {
                    return;
                }

                if (InputsLOS[index] == Active)
                {
                    return;
                }

                InputsLOS[index] = Active;
                NotifyPropertyChanged("Masks");
                RebuildMask();
            }

            /// <summary>
            /// Returns false for missing data or an index outside the mask.
            /// </summary>
            public override bool GetInputSensitiveAnalyzerLock(int index)
            {
                if (InputsAnalyzerLock == null)
                {
                    return false;
                }
                if (index < 0 || index >= InputsAnalyzerLock.Count())
                {
                    return false;
                }
                return InputsAnalyzerLock[index];
            }
           
            /// <summary>
            /// Same guards and full resend as the other mask setters.
            /// </summary>
            public override void SetInputSensitiveAnalyzerLock(int index
                , bool Active)
            {
                if (IgnoreChanges)
                {
                    return;
                }
                if (InputsAnalyzerLock == null)
                {
                    return;
                }
                if (index < 0 || index >= InputsAnalyzerLock.Count())
                {
                    return;
                }

                if (InputsAnalyzerLock[index] == Active)
                {
                    return;
                }
                InputsAnalyzerLock[index] = Active;
                NotifyPropertyChanged("Masks");
                RebuildMask();
            }

            /// <summary>
            /// Returns false for missing data or an index outside the mask.
            /// </summary>
            public override bool GetInputSensitiveAnalyzerErrors(int index)
            {
                if (InputsAnalyzerErrors == null)
                {
                    return false;
                }
                if (index < 0 || index >= InputsAnalyzerErrors.Count())
                {
                    return false;
                }
                return InputsAnalyzerErrors[index];
            }
            /// <summary>
            /// Same guards and full resend as the other mask setters.
            /// </summary>
            public override void SetInputSensitiveAnalyzerErrors(int index
                , bool Active)
            {
                if (IgnoreChanges)
                {
                    return;
                }
                if (InputsAnalyzerErrors == null)
                {
                    return;
                }
                if (index < 0 || index >= InputsAnalyzerErrors.Count())
                {
                    return;
                }

                if (InputsAnalyzerErrors[index] == Active)
                {
                    return;
                }

                InputsAnalyzerErrors[index] = Active;
                NotifyPropertyChanged("Masks");
                RebuildMask();
            }

            /// <summary>
            /// Finishes in RequestParentSNMP, which builds and sends the complete string with all
            /// four masks. All four arrays must be non-null here, because each loop reads its
            /// Count.
            /// </summary>
            private void RebuildMask()
            {
                string MaskString = "";

                for (int i = 0; i < InputsEnabled.Count(); i++)
                {
                    if (i <= InputsEnabled.Count())
                    {
                        MaskString += ((int)InputsEnabled[i]).ToString();
                    }
                }

                MaskString += '-';

                for (int i = 0; i < InputsLOS.Count(); i++)
                {
                    if (InputsLOS[i])
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }

                MaskString += '-';

                for (int i = 0; i < InputsAnalyzerLock.Count(); i++)
                {
                    if (InputsAnalyzerLock[i])
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }
                MaskString += '-';

                for (int i = 0; i < InputsAnalyzerErrors.Count(); i++)
                {
                    if (InputsAnalyzerErrors[i])
                    {
                        MaskString += "1";
                    }
                    else
                    {
                        MaskString += "0";
                    }
                }
                
                RequestParentSNMP();
            }

            /// <summary>
            /// Checks equality before range. Values outside 0 to 2 are ignored, e.g. 3 leaves the
            /// mode as it was. The field is set directly, so no send follows.
            /// </summary>
            public void Enabled_From_Device(int Value)
            {
                if (this._OperationMode == (EOperationMode)Value)
                {
                    return;
                }
                if (Value < 0 || Value > 2)
                {
                    return;
                }
                this._OperationMode = (EOperationMode)Value;
                IgnoreChanges = true;
                NotifyPropertyChanged("OperationMode");
                IgnoreChanges = false;
            }

            /// <summary>
            /// Same 0 to 2 range rule as the operation mode.
            /// </summary>
            public void Status_From_Device(int Value)
            {
                if (this._Status == (EStatus)Value)
                {
                    return;
                }
                if (Value < 0 || Value > 2)
                {
                    return;
                }
                this._Status = (EStatus)Value;
                IgnoreChanges = true;
                NotifyPropertyChanged("Status");
                IgnoreChanges = false;
            }
            /// <summary>
            /// No range check: any integer the device reports is stored.
            /// </summary>
            public void Timeout_From_Device(int Value)
            {
                if (this._Timeout == Value)
                {
                    return;
                }
                this._Timeout = Value;
                IgnoreChanges = true;
                NotifyPropertyChanged("Timeout");
                IgnoreChanges = false;
            }
            public void SwitchBackEnabled_From_Device(bool Value)
            {
                if (this._SwitchBackEnabled == Value)
                {
                    return;
                }
                this._SwitchBackEnabled = Value;
                IgnoreChanges = true;
                NotifyPropertyChanged("SwitchBackEnabled");
                IgnoreChanges = false;
            }
            public void SwitchBackTimeout_From_Device(int Value)
            {
                if (this._SwitchBackTimeout == Value)
                {
                    return;
                }
                this._SwitchBackTimeout = Value;
                IgnoreChanges = true;
                NotifyPropertyChanged("SwitchBackTimeout");
                IgnoreChanges = false;
            }
            private static readonly char[] MaskSplit = new char[] { '-' };

            /// <summary>
            /// Splits on '-' into up to four segments: enabled, LOS, analyzer lock and analyzer
            /// errors. Split always returns at least one element, so the enabled mask is rebuilt
            /// even from an empty string, giving zero inputs.
            /// </summary>
            public void Masks_From_Device(string Value)
            {
                var Masks = Value.Split(MaskSplit);
                if (Masks.Count() >= 1)
                {
                    int i = 0;
                    // Characters other than 0, 1 and 2 map to Disabled; for example "12" gives
                    // Selected then SelectedMain.
                    InputsEnabled = new EEnabled[(Masks[0]).Length];
                    foreach (char b in Masks[0])
                    {
                        switch (b)
                        {
                            case '0':
                                InputsEnabled[i++] = EEnabled.Disabled;
                                break;
                            case '1':
                                InputsEnabled[i++] = EEnabled.Selected;
                                break;
                            case '2':
                                InputsEnabled[i++] = EEnabled.SelectedMain;
                                break;
                            default:
                                InputsEnabled[i++] = EEnabled.Disabled;
                                break;
                        }
                    }
                }

                if (Masks.Count() >= 2)
                {
                    int i = 0;
                    // Every later array takes its length from the first segment, so all masks
                    // share one input count, and a shorter segment leaves its remaining entries
                    // false. A missing segment leaves that array as it was.
                    InputsLOS = new bool[(Masks[0]).Length];
                    foreach (char b in Masks[1])
                    {
                        switch (b)
                        {
                            case '0':
                                InputsLOS[i++] = false;
                                break;
                            case '1':
                                InputsLOS[i++] = true;
                                break;
                            default:
                                InputsLOS[i++] = false;
                                break;
                        }
                    }
                }


                if (Masks.Count() >= 3)
                {
                    int i = 0;
                    InputsAnalyzerLock = new bool[(Masks[0]).Length];
                    foreach (char b in Masks[2])
                    {
                        switch (b)
                        {
                            case '0':
                                InputsAnalyzerLock[i++] = false;
                                break;
                            case '1':
                                InputsAnalyzerLock[i++] = true;
                                break;
                            default:
                                InputsAnalyzerLock[i++] = false;
                                break;
                        }
                    }
                }
                if (Masks.Count() >= 4)
                {
                    int i = 0;
                    InputsAnalyzerErrors = new bool[(Masks[0]).Length];

                    foreach (char b in Masks[3])
                    {
                        switch (b)
                        {
                            case '0':
                                InputsAnalyzerErrors[i++] = false;
                                break;
                            case '1':
                                InputsAnalyzerErrors[i++] = true;
                                break;
                            default:
                                InputsAnalyzerErrors[i++] = false;
                                break;
                        }
                    }
                }
                // One "Masks" notification covers all four arrays.
                IgnoreChanges = true;
                NotifyPropertyChanged("Masks");
                IgnoreChanges = false;
            }



            static readonly char[] separator = new char[] { ';' };

            /// <summary>
            /// Fields are read in order: status, mode, timeout, switch-back flag (1 means on, any
            /// other number off), switch-back timeout, masks. Fewer fields leave the later settings
            /// unchanged. For example, "1;2;5;1;10;12-10-00-01" gives status 1, mode 2, timeouts 5
            /// and 10, switch-back on and two inputs.
            /// </summary>
            internal void SetParameters_from_Device(string value)
            {
                IgnoreChanges = true;

                try
                {
                    string[] Params = value.Split(separator, StringSplitOptions.None);
                    if (Params.Length >= 1)
                    {
                        // Position 0 is read as status, the position that RequestParentSNMP fills
                        // with 0.
                        Status_From_Device(int.Parse(Params[0]));
                    }
                    if (Params.Length >= 2)
                    {
                        Enabled_From_Device(int.Parse(Params[1]));
                    }
                    if (Params.Length >= 3)
                    {
                        Timeout_From_Device(int.Parse(Params[2]));
                    }
                    if (Params.Length >= 4)
                    {
                        SwitchBackEnabled_From_Device((int.Parse(Params[3]) == 1));
                    }
                    if (Params.Length >= 5)
                    {
                        SwitchBackTimeout_From_Device(int.Parse(Params[4]));
                    }
                    if (Params.Length >= 6)
                    {
                        Masks_From_Device(Params[5]);
                    }



                }
                catch (Exception)
                {
                    // A non-numeric field stops parsing here; settings read before it keep their
                    // new values.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                }

                // Reached after a parse failure as well, since the catch does not rethrow.
                IgnoreChanges = false;
            }

        }

    }
}
