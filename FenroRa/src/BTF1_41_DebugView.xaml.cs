/*
 * Fills a debug screen by following live collections of one unit: diagnostics entries, SFP
 * modules, matrix output ports with their register lists, a chip register list and the unit's own
 * property changes. Setting Item subscribes to each collection and replays its current contents as
 * one Add. Replacing the unit first replays the old contents as a Remove, so the panels drop back
 * to an unknown state before new data arrives. Diagnostics entries are routed by option index to
 * setters that attach a handler, fill the text at once and recompute a status box. Nested trackers
 * do the same per SFP port, reclocker and output port, and the constructor builds all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

using static CaldaDor.SFPModules;
using System.Collections.ObjectModel;
using static FenroRa.DebugRegistersView;
using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BTF1_41_DebugView.xaml
    /// </summary>
    public partial class BTF1_41_DebugView : UserControl
    {
        /// <summary>
        /// Register list of the matrix chip, obtained from the unit's debug call when Item is set.
        /// It is kept so the Item setter can unsubscribe from it when the unit changes, and it is
        /// null while no unit is bound.
        /// </summary>
        ObservableCollection<Register> _M21036;
        /// <summary>
        /// Register with RealIndex 1 from that list. It is held so its change handler can be
        /// detached when the unit changes, and it stays null until an Add containing that index
        /// arrives.
        /// </summary>
        private Register _0x0001_CHIPCODE;
        /// <summary>
        /// Register with RealIndex 2 from the same list. Its Value feeds the revision label through
        /// string_or_unknown, and it is detached and nulled with the chip code register in the Item
        /// setter.
        /// </summary>
        private Register _0x0002_REVCODE;
        #region Trackers
        /// <summary>
        /// SFP port trackers keyed by port number 1 to 16. They are filled once in the constructor
        /// and never removed, so SFP_Added, SFP_Removed and the read-error routing in Diag_Added
        /// can index them directly.
        /// </summary>
        private Dictionary<uint, SFP_tracker> SFPs = new Dictionary<uint, SFP_tracker>();
        /// <summary>
        /// Drives one SFP port's panel. It follows three module properties: the software and
        /// hardware LOS flags and the operating mode. Each is shown only while the module reports
        /// it. The box is coloured only when the mode is non-zero and the read-error entry is
        /// bound.
        /// </summary>
        public class SFP_tracker
        {
            /// <summary>
            /// Status brushes stored when the tracker is built, so the tracker keeps the brush
            /// objects the view returned at that moment rather than reading the shared setting
            /// again on each repaint.
            /// </summary>
            private Brush InitOK;
            private Brush InitWarning;
            private Brush InitFailed;

            /// <summary>
            /// Software LOS property of the current module, or null when the module has none or no
            /// module is bound. It is set in the Add branch and cleared in the Remove branch of the
            /// collection handler.
            /// </summary>
            private CaldaDor.SFPModules.SFPModule.SFPModuleProperty Prop0x07;
            /// <summary>
            /// Operating mode property of the current module. Besides driving its own label, its
            /// integer value gates the box colour in the read-error setter, the read-error handler
            /// and its own change handler.
            /// </summary>
            private CaldaDor.SFPModules.SFPModule.SFPModuleProperty Prop0x0c;
            /// <summary>
            /// Hardware LOS property, handled exactly like the software one but shown in the second
            /// checkbox.
            /// </summary>
            private CaldaDor.SFPModules.SFPModule.SFPModuleProperty Prop0x0d;
            /// <summary>
            /// Panel controls handed in by the view. The tracker writes their text, state and
            /// visibility but neither creates nor removes them.
            /// </summary>
            TextBlock lblOperation;
            TextBlock lblIOErr;
            CheckBox chkLOSSW;
            CheckBox chkLOSHW;
            Rectangle Box;
  
            /// <summary>
            /// Read-error entry for this port, bound by the view from raw option indices 1536 to
            /// 1551. It is set independently of the module, so it may arrive before or after SM and
            /// either order still paints the box.
            /// </summary>
            private DiagnosticsEntry _DiagReadError;
            /// <summary>
            /// Binding copies the entry's current Value into the label at once; unbinding with null
            /// leaves the label at "Unkn" and clears the box fill.
            /// </summary>
            public DiagnosticsEntry DiagReadError
            {
                get
                {
                    return _DiagReadError;
                }
                set
                {
                    // The old entry is detached first, so two entries never both write to the
                    // label.
                    if( _DiagReadError != null )
                    {
                        _DiagReadError.PropertyChanged -= _DiagReadError_PropertyChanged;
                        // Reset to "Unkn" so an unbind leaves a visible unknown marker; when a
                        // non-null entry follows, the next block overwrites it straight away.
                        lblIOErr.Text = "Unkn";
                    }

                    _DiagReadError = value;
                    
                    if( _DiagReadError != null)
                    {
                        _DiagReadError.PropertyChanged += _DiagReadError_PropertyChanged;
                        // The raw Value string is shown as it is, the same text the change handler
                        // writes on later notifications.
                        lblIOErr.Text = _DiagReadError.Value;
                    }

                    // Mode 0 ("Open") and an unbound entry both leave the box without a fill
                    // rather than red.
                    if (_DiagReadError != null && Prop0x0c != null && Prop0x0c.ValueInteger != 0)
                    {
                        // Example: mode 1 with a read-error value of 0 paints InitOK, and mode 1
                        // with a value of 3 paints InitWarning. A read-error value alone never
                        // selects the failure brush in this tracker.
                        Box.Fill = _DiagReadError.ValueInteger == 0 ? InitOK : InitWarning;
                    }
                    else
                    {
                        Box.Fill = null;
                    }

                }

            }
            /// <summary>
            /// Runs for every property name the entry raises, not only Value, so any notification
            /// rereads the text. When the mode is missing or 0 the fill is left as it is rather
            /// than cleared, unlike the setter, which clears it.
            /// </summary>
            void _DiagReadError_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                
                lblIOErr.Text = _DiagReadError.Value;
                if (Prop0x0c != null && Prop0x0c.ValueInteger != 0)
                {
                    Box.Fill = _DiagReadError.ValueInteger == 0 ? InitOK : InitWarning;
                }
            }
            /// <summary>
            /// Module currently shown on this port. The view sets it when a module with this
            /// PortIndex appears and sets null when that module leaves.
            /// </summary>
            private SFPModule _SM;
            public SFPModule SM
            {
                get
                {
                    return _SM;
                }
                set
                {
                    if (_SM != null)
                    {
                        ((INotifyCollectionChanged)_SM.Properties).CollectionChanged -= SFP_tracker_CollectionChanged;
                        // The old module's properties leave as one Remove, which detaches their
                        // handlers and clears the panel.
                        SFP_tracker_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, _SM.Properties.ToList()));
                    }

                    // The field changes between the two replays, so the Remove replay still runs
                    // against the old module's fields and the Add replay fills a panel that has
                    // just been cleared.
                    _SM = value;


                    if (_SM != null)
                    {
                        ((INotifyCollectionChanged)_SM.Properties).CollectionChanged += SFP_tracker_CollectionChanged;
                        // The current property list is replayed as one Add, so properties present
                        // before subscribing still populate the panel.
                        SFP_tracker_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _SM.Properties.ToList()));
                        
                    }

                }
            }
            /// <summary>
            /// Handles only the three followed option indices. Add binds and paints each one;
            /// Remove and Reset unbind and hide it; each branch ends by jumping to the empty
            /// Replace case, which leaves the switch.
            /// </summary>
            void SFP_tracker_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:

                        // For a replay from the SM setter, NewItems is a snapshot list of all the
                        // module's current properties rather than a single newly added one.
                        foreach (Object NewItem in e.NewItems)
                        {

                            SFPModule.SFPModuleProperty SFPMP = NewItem as SFPModule.SFPModuleProperty;

                            // Only three option indices are followed. Other properties of the
                            // module are ignored.
                            switch (SFPMP.OptionIndex)
                            {
                                case SFPModuleOptionIndex.InputLosSoftware:
                                    // The property is stored first so the handler subscribed
                                    // below, which reads the field rather than its sender, finds
                                    // it on its first call.
                                    this.Prop0x07 = SFPMP;

                                    // Visibility turns from the constructor's Collapsed to Visible
                                    // only now, so a module without this property never shows the
                                    // checkbox.
                                    this.chkLOSSW.Visibility = System.Windows.Visibility.Visible;
                                    // The current flag is copied at binding time, because the
                                    // change handler runs only on later notifications.
                                    this.chkLOSSW.IsChecked = Prop0x07.ValueBoolean;

                                    Prop0x07.PropertyChanged += Prop0x07_PropertyChanged;
                                    break;

                                case SFPModuleOptionIndex.OperatingModeSelect:
                                    Prop0x0c = SFPMP;
                                    // Subscribed first and then called by hand, so the label shows
                                    // the mode held now as well as every later change.
                                    Prop0x0c.PropertyChanged += Prop0x0c_PropertyChanged;

                                    // Called by hand with "ValueEnum", because the mode handler
                                    // reacts only to that name.
                                    Prop0x0c_PropertyChanged(null, new PropertyChangedEventArgs("ValueEnum"));
                                    // By now the mode handler has set the label and, if a
                                    // read-error entry is bound and the mode is non-zero, the box
                                    // colour.
                                    break;

                                case SFPModuleOptionIndex.InputLosHardware:
                                    Prop0x0d = SFPMP;

                                    this.chkLOSHW.Visibility = System.Windows.Visibility.Visible;
                                    // Same order as the software LOS case: show the checkbox, copy
                                    // the flag, then listen for changes.
                                    this.chkLOSHW.IsChecked = Prop0x0d.ValueBoolean;

                                    Prop0x0d.PropertyChanged += Prop0x0d_PropertyChanged;
                                    break;

                                default:
                                    break;
                            }

                        }

                        // Control jumps to the empty Replace case once all new items have been
                        // handled.
                        goto case NotifyCollectionChangedAction.Replace;

                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Reset:
                        // Reset is handled only through OldItems; the SM setter supplies them
                        // itself when detaching.
                        foreach (Object OldItem in e.OldItems)
                        {
                            // For a replay from the SM setter, OldItems lists every property the
                            // old module had, so all three followed properties are released in one
                            // pass.
                            SFPModule.SFPModuleProperty SFPMP = OldItem as SFPModule.SFPModuleProperty;
                            switch (SFPMP.OptionIndex)
                            {
                                case CaldaDor.SFPModules.SFPModuleOptionIndex.InputLosSoftware:

                                    this.chkLOSSW.Visibility = System.Windows.Visibility.Hidden;
                                    this.chkLOSSW.IsChecked = false;

                                    // The handler is detached while the field still holds the
                                    // property, and only then is the field cleared, so a later Add
                                    // starts from an empty slot.
                                    Prop0x07.PropertyChanged -= Prop0x07_PropertyChanged;
                                    Prop0x07 = null;
                                    break;

                                case CaldaDor.SFPModules.SFPModuleOptionIndex.OperatingModeSelect:
                                    // Only the mode text is cleared here; the box fill keeps its
                                    // last colour until the mode or the read-error entry changes
                                    // again.
                                    this.lblOperation.Text = "";

                                    Prop0x0c.PropertyChanged -= Prop0x0c_PropertyChanged;
                                    Prop0x0c = null;
                                    break;

                                case CaldaDor.SFPModules.SFPModuleOptionIndex.InputLosHardware:
                                    this.chkLOSHW.Visibility = System.Windows.Visibility.Hidden;
                                    this.chkLOSHW.IsChecked = false;

                                    Prop0x0d.PropertyChanged -= Prop0x0d_PropertyChanged;
                                    Prop0x0d = null;
                                    break;

                                default:
                                    break;
                            }
                        }
                        goto case NotifyCollectionChangedAction.Replace;
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        break;
                }
            }
            /// <summary>
            /// Any notification from the software LOS property rereads ValueBoolean, whatever
            /// property name was raised, so the checkbox always mirrors the current flag.
            /// </summary>
            void Prop0x07_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                this.chkLOSSW.IsChecked = Prop0x07.ValueBoolean;
            }
            /// <summary>
            /// Only "ValueEnum" is handled. Mode 0 clears the fill; a non-zero mode paints the box
            /// only when a read-error entry is bound and leaves it unchanged otherwise.
            /// </summary>
            void Prop0x0c_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ValueEnum")
                {
                    // Mode 0 shows Open, 1 MSA, 2 nonMSA, any other value Unknown.
                    lblOperation.Text = Prop0x0c.ValueInteger == 0 ? "Open" : (Prop0x0c.ValueInteger == 1 ? "MSA" : (Prop0x0c.ValueInteger == 2 ? "nonMSA" : "Unknown"));

                    // Example: mode 2 with a bound read-error value of 0 shows "nonMSA" and paints
                    // InitOK; mode 5 shows "Unknown" but still colours the box, since only mode 0
                    // is excluded.
                    if (Prop0x0c.ValueInteger != 0)
                    {

                        if (this._DiagReadError != null)
                        {
                            Box.Fill = _DiagReadError.ValueInteger == 0 ? InitOK : InitWarning;
                        }
                    }
                    else
                    {
                        Box.Fill = null;
                    }
                }
            }
            /// <summary>
            /// Like the software LOS handler, this rereads the hardware flag on any notification
            /// from its property.
            /// </summary>
            void Prop0x0d_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                this.chkLOSHW.IsChecked = Prop0x0d.ValueBoolean;
            }


            /// <summary>
            /// Receives the view's three brushes and the port's five panel controls. The tracker
            /// starts with no module and no read-error entry, so nothing is painted until the view
            /// binds one of them.
            /// </summary>
            public SFP_tracker(Brush InitOK, Brush InitWarning, Brush InitFailed,
                Rectangle Box, TextBlock lblOperation, TextBlock lblIOErr, CheckBox chkLOSSW, CheckBox chkLOSHW)
            {
                this.InitOK = InitOK;
                this.InitWarning = InitWarning;
                this.InitFailed = InitFailed;

                this.Box = Box;
                this.lblOperation = lblOperation;
                this.lblIOErr = lblIOErr;
                this.chkLOSSW = chkLOSSW;
                this.chkLOSHW = chkLOSHW;
                // LOS checkboxes start collapsed and appear only when the module reports the
                // matching property. After removal they are hidden, so they keep their layout
                // space.
                this.chkLOSSW.Visibility = System.Windows.Visibility.Collapsed;
                this.chkLOSHW.Visibility = System.Windows.Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Reclocker trackers keyed 1 to 16. The diagnostics router writes their init and error
        /// entries, and the output port trackers write their register-derived fields, so both paths
        /// share these keys.
        /// </summary>
        private Dictionary<uint, RC_tracker> RCs = new Dictionary<uint, RC_tracker>();
        /// <summary>
        /// Drives one reclocker panel. It holds the init and error entries from diagnostics, plus
        /// the checkboxes that the port trackers fill from register bits. All status checkboxes are
        /// three-state and read-only; null means not known.
        /// </summary>
        public class RC_tracker
        {
            /// <summary>
            /// Brushes stored at construction and read only by Update_Background.
            /// </summary>
            private Brush InitOK;
            private Brush InitWarning;
            private Brush InitFailed;
            /// <summary>
            /// Status box, recomputed whenever either diagnostics entry is bound, unbound or
            /// changes.
            /// </summary>
            Rectangle rectBox;
            /// <summary>
            /// These fields are public because the port trackers set their IsChecked and Text
            /// directly from register bits; this class only configures them.
            /// </summary>
            public CheckBox cbDDO0_Mute;
            public CheckBox cbDDO0_Disable;
            public CheckBox cbDDO0_Bypass;
            /// <summary>
            /// Init OK tick, written only from the init entry and cleared when that entry is
            /// unbound.
            /// </summary>
            CheckBox cbInitOk;
            /// <summary>
            /// Error count text, written only from the error entry.
            /// </summary>
            TextBlock txtIOErrors;
            public TextBlock txtDevId;
            public CheckBox cbPRI_CD;
            public CheckBox cbLock;
            public CheckBox cbSleep;
            public TextBlock txtRate;
            /// <summary>
            /// Stores the brushes and controls, then locks the six status checkboxes so they only
            /// ever show values written by code.
            /// </summary>
            public RC_tracker(Brush InitOK, Brush InitWarning, Brush InitFailed,
                Rectangle rectBox, CheckBox cbInitOk,
                CheckBox cbDDO0_Mute, CheckBox cbDDO0_Disable, CheckBox cbDDO0_Bypass,
                TextBlock txtIOErrors, TextBlock txtDevId, CheckBox cbPRI_CD, CheckBox cbLock, CheckBox cbSleep,
                TextBlock txtRate)
            {
                this.InitOK = InitOK;
                this.InitWarning = InitWarning;
                this.InitFailed = InitFailed;
                this.rectBox = rectBox;
                this.cbInitOk = cbInitOk;

                this.cbDDO0_Mute = cbDDO0_Mute;
                this.cbDDO0_Disable = cbDDO0_Disable;
                this.cbDDO0_Bypass = cbDDO0_Bypass;
                this.txtIOErrors = txtIOErrors;
                this.txtDevId = txtDevId;
                this.cbPRI_CD = cbPRI_CD;
                this.cbLock = cbLock;
                this.cbSleep = cbSleep;
                this.txtRate = txtRate;

                // With IsEnabled false the user cannot toggle a value that really comes from a
                // register bit.
                this.cbDDO0_Mute.IsEnabled = false;
                this.cbDDO0_Disable.IsEnabled = false;
                this.cbDDO0_Bypass.IsEnabled = false;
                this.cbPRI_CD.IsEnabled = false;
                this.cbLock.IsEnabled = false;
                this.cbSleep.IsEnabled = false;
                // Three-state allows null, which the port trackers write when the register source
                // goes away.
                this.cbDDO0_Mute.IsThreeState = true;
                this.cbDDO0_Disable.IsThreeState = true;
                this.cbDDO0_Bypass.IsThreeState = true;
                this.cbPRI_CD.IsThreeState = true;
                this.cbLock.IsThreeState = true;
                this.cbSleep.IsThreeState = true;

            }
            /// <summary>
            /// Red unless both entries are bound and the init value equals both fault limits; then
            /// green if the error text is exactly "0" and amber otherwise. Example: limits 1 and 1,
            /// init 1 and error "2" paint InitWarning.
            /// </summary>
            void Update_Background()
            {
                if (_prop_Init != null && _prop_CommErr != null)
                {
                    // Either inequality alone sends the box to red, so the only accepted init
                    // value is the one where the fault minimum and maximum meet.
                    if (_prop_Init.ValueInteger != _prop_Init.IntegerFaultMinValue
                        || _prop_Init.ValueInteger != _prop_Init.IntegerFaultMaxValue)
                    {
                        rectBox.Fill = InitFailed;
                        return;
                    }
                    rectBox.Fill = _prop_CommErr.Value == "0" ? InitOK : InitWarning;
                }
                else
                {
                    rectBox.Fill = InitFailed;
                }
            }
            /// <summary>
            /// Init entry for this reclocker; null until the diagnostics router binds it.
            /// </summary>
            private DiagnosticsEntry _prop_Init;
            /// <summary>
            /// Write-only. Binding the same entry again returns at once, so its handler is never
            /// attached twice to one entry.
            /// </summary>
            public DiagnosticsEntry prop_Init
            {
                set
                {
                    if (_prop_Init == value) return;
                    if (_prop_Init != null)
                    {
                        _prop_Init.PropertyChanged -= _prop_Init_PropertyChanged;
                    }
                    _prop_Init = value;
                    if (_prop_Init != null)
                    {
                        _prop_Init.PropertyChanged += _prop_Init_PropertyChanged;
                        // The handler is called by hand with "ValueInteger", the only name it
                        // reacts to, so the tick and box reflect the value the entry already
                        // holds.
                        _prop_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                    }
                    else
                    {
                        // With the entry gone, Update_Background paints red because one of its two
                        // inputs is missing, and the tick is cleared.
                        Update_Background();
                        cbInitOk.IsChecked = false;
                    }
                }
            }
            /// <summary>
            /// The tick uses the same both-limits rule as Update_Background, so a cleared tick
            /// always comes with a red box.
            /// </summary>
            void _prop_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ValueInteger")
                {
                    cbInitOk.IsChecked = _prop_Init.ValueInteger == _prop_Init.IntegerFaultMinValue
                        && _prop_Init.ValueInteger == _prop_Init.IntegerFaultMaxValue;
                    Update_Background();
                }
            }

            /// <summary>
            /// Error-count entry for this reclocker; its Value string is both shown and tested
            /// against "0".
            /// </summary>
            private DiagnosticsEntry _prop_CommErr;
            public DiagnosticsEntry prop_CommErr
            {
                set
                {
                    // Same early return as prop_Init, so rebinding the current entry does nothing.
                    if (_prop_CommErr == value) return;
                    if (_prop_CommErr != null)
                    {
                        _prop_CommErr.PropertyChanged -= _prop_CommErr_PropertyChanged;
                        
                    }
                    _prop_CommErr = value;
                    if (_prop_CommErr != null)
                    {
                        _prop_CommErr.PropertyChanged += _prop_CommErr_PropertyChanged;
                        // Called by hand with "Value" so the count appears before the first change
                        // notification arrives.
                        _prop_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                    }
                    else
                    {
                        Update_Background();
                        // Unbound here, the text reads "Unknown", while most chip counters in the
                        // main view show "Unkn".
                        txtIOErrors.Text = "Unknown";
                    }
                }
            }
            /// <summary>
            /// Only "Value" is handled; the raw string is shown and the box is recomputed from both
            /// entries.
            /// </summary>
            void _prop_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Value")
                {
                    txtIOErrors.Text = _prop_CommErr.Value;
                    Update_Background();
                }
            }
        }

        /// <summary>
        /// Connects one matrix output port's reclocker registers to its panel. It watches register
        /// 1 (device id), 134 (status 0) and 135 (status 1) of the port's register list.
        /// </summary>
        public class TelnetOutputPort_Tracker
        {
            /// <summary>
            /// Reclocker panel this tracker writes into; it is fixed for the tracker's whole life.
            /// </summary>
            private RC_tracker RC;
            /// <summary>
            /// Register list currently bound, used both as the binding key in SetPort and to
            /// unsubscribe later; null when no port is bound.
            /// </summary>
            private ObservableCollection<Register> GS12xxx;

            /// <summary>
            /// Bound registers by RealIndex. Each is null until an Add carrying that index arrives,
            /// and each is nulled again when the list changes.
            /// </summary>
            private DebugRegistersView.Register _0x0001_REGISTER_DEVICE_ID;
            private DebugRegistersView.Register _0x0086_REGISTER_CURRENT_STATUS_0;
            private DebugRegistersView.Register _0x0087_REGISTER_CURRENT_STATUS_1;

            /// <summary>
            /// Only the panel is stored; no register list is bound until SetPort is called.
            /// </summary>
            public TelnetOutputPort_Tracker(RC_tracker RC)
            {
                this.RC = RC;
                
            }
            /// <summary>
            /// The register list is the binding key. Passing null unbinds the old list and every
            /// bound register, leaving the panel fields in their unknown state.
            /// </summary>
            public void SetPort(
                TelnetObjectBTF1x.TelnetOutputPort Port,
                ObservableCollection<DebugRegistersView.Register> GS12xxx
                )
            {
                // Rebinding to the same list does nothing, so handlers are not attached twice.
                if (this.GS12xxx != GS12xxx)
                {



                    // Unbinding runs in a fixed order: stop listening to the list, then for each
                    // bound register detach its handler, reset its fields and forget it.
                    if (this.GS12xxx != null)
                    {
                        this.GS12xxx.CollectionChanged -= GS12xxx_CollectionChanged;


                        if (this._0x0001_REGISTER_DEVICE_ID != null)
                        {
                            this._0x0001_REGISTER_DEVICE_ID.PropertyChanged -= _0x0001_REGISTER_DEVICE_ID_PropertyChanged;
                            // A null sender is the signal to reset the panel fields to unknown.
                            _0x0001_REGISTER_DEVICE_ID_PropertyChanged(null, null);
                            this._0x0001_REGISTER_DEVICE_ID = null;
                        }


                        if (this._0x0086_REGISTER_CURRENT_STATUS_0 != null)
                        {
                            this._0x0086_REGISTER_CURRENT_STATUS_0.PropertyChanged -= _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged;
                            // The null sender makes the status 0 handler set Sleep and Lock to the
                            // indeterminate state that the three-state boxes allow.
                            _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(null, null);
                            this._0x0086_REGISTER_CURRENT_STATUS_0 = null;
                        }

                        if (this._0x0087_REGISTER_CURRENT_STATUS_1 != null)
                        {
                            this._0x0087_REGISTER_CURRENT_STATUS_1.PropertyChanged -= _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged;
                            // The null sender resets the rate text to "Unknown" and all four
                            // status 1 checkboxes to null.
                            _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(null, null);
                            this._0x0087_REGISTER_CURRENT_STATUS_1 = null;
                        }

                    }

                    // The new list is stored before the replay, so the Add handler runs with this
                    // tracker already pointing at it.
                    this.GS12xxx = GS12xxx;

                    if (this.GS12xxx != null)
                    {
                        this.GS12xxx.CollectionChanged += GS12xxx_CollectionChanged;
                        // Replays the whole list as one Add, so registers that are already there
                        // are bound straight away.
                        GS12xxx_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this.GS12xxx));
                    }

                }
            }

            /// <summary>
            /// Binds registers 1, 134 and 135 by RealIndex as they arrive and skips all others.
            /// Each bound register gets a handler plus an immediate call so the panel fills from
            /// its current value.
            /// </summary>
            void GS12xxx_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Remove and Reset are not handled. A register dropped from the list stays bound
                // until the port itself is replaced.
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (Object NewItem in e.NewItems)
                    {
                        DebugRegistersView.Register Reg = (DebugRegistersView.Register)NewItem;
                        switch (Reg.RealIndex)
                        {
                            case 1:
                                // The register itself is passed as sender, because each handler
                                // reads from the sender rather than from the field.
                                _0x0001_REGISTER_DEVICE_ID = Reg;
                                _0x0001_REGISTER_DEVICE_ID.PropertyChanged += _0x0001_REGISTER_DEVICE_ID_PropertyChanged;
                                _0x0001_REGISTER_DEVICE_ID_PropertyChanged(_0x0001_REGISTER_DEVICE_ID, null);
                                break;
                            case 134:
                                _0x0086_REGISTER_CURRENT_STATUS_0 = Reg;
                                _0x0086_REGISTER_CURRENT_STATUS_0.PropertyChanged += _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged;
                                _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(_0x0086_REGISTER_CURRENT_STATUS_0, null);
                                break;
                            case 135:
                                _0x0087_REGISTER_CURRENT_STATUS_1 = Reg;
                                _0x0087_REGISTER_CURRENT_STATUS_1.PropertyChanged += _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged;
                                _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(_0x0087_REGISTER_CURRENT_STATUS_1, null);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// A null sender means unbinding and writes "Unknown"; otherwise the text comes from
            /// TornetraDeviceBase.GSDeviceIdToString applied to RealValue.
            /// </summary>
            private void _0x0001_REGISTER_DEVICE_ID_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {

                if (sender == null)
                {
                    RC.txtDevId.Text = "Unknown";
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                // A register with no value yet leaves the previous display unchanged rather than
                // blanking it.
                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }

                // The conversion uses RealValue, the number, while the emptiness checks above look
                // at the Value string.
                RC.txtDevId.Text = TornetraDeviceBase.GSDeviceIdToString(Reg.RealValue);
            }

            /// <summary>
            /// Writes only Sleep and Lock. A null sender sets both to the indeterminate state, and
            /// an empty value leaves them as they were.
            /// </summary>
            private void _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {

                if (sender == null)
                {
                    RC.cbSleep.IsChecked = null;
                    RC.cbLock.IsChecked = null;
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }
                // Status 0 bit 11 drives Sleep and bit 12 drives Lock. For example, 0x1800 sets
                // both.
                RC.cbSleep.IsChecked = ((Reg.RealValue >> 11) & 0x1) == 1;
                RC.cbLock.IsChecked = ((Reg.RealValue >> 12) & 0x1) == 1;

            }
            /// <summary>
            /// Decodes the rate and four flag bits from status register 135; a null sender resets
            /// the rate text and all four flags at once.
            /// </summary>
            private void _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (sender == null)
                {
                    RC.txtRate.Text = "Unknown";
                    RC.cbPRI_CD.IsChecked = null;
                    RC.cbDDO0_Bypass.IsChecked = null;
                    RC.cbDDO0_Mute.IsChecked = null;
                    RC.cbDDO0_Disable.IsChecked = null;
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }

                // The low 3 bits select the rate name. For example, 0x0105 has low bits 5, giving
                // 6G, and bit 8 set, giving PRI_CD. Value 0 falls to the default case.
                int LSB3 = Reg.RealValue & (0x7);
                // The default label is listed first but still catches only values no numbered case
                // matches; with a 3-bit mask the numbered cases cover 1 to 7, so only 0 reaches
                // it.
                switch (LSB3)
                {
                    default:
                        RC.txtRate.Text = "unlocked";
                        break;
                    case 1:
                        RC.txtRate.Text = "MADI";
                        break;
                    case 2:
                        RC.txtRate.Text = "SD";
                        break;
                    case 3:
                        RC.txtRate.Text = "HD";
                        break;
                    case 4:
                        RC.txtRate.Text = "3G";
                        break;
                    case 5:
                        RC.txtRate.Text = "6G";
                        break;
                    case 6:
                        RC.txtRate.Text = "12G";
                        break;
                    case 7:
                        RC.txtRate.Text = "10G";
                        break;
                }

                // Status 1 flag bits: 8 drives PRI_CD, 10 Bypass, 12 Mute and 14 Disable.
                RC.cbPRI_CD.IsChecked = ((Reg.RealValue >> 8) & 0x1) == 1;
                RC.cbDDO0_Bypass.IsChecked = ((Reg.RealValue >> 10) & 0x1) == 1;
                // Example: 0x5000 has bits 12 and 14 set, so Mute and Disable are checked while
                // PRI_CD and Bypass are cleared, and its low bits of 0 show "unlocked".
                RC.cbDDO0_Mute.IsChecked = ((Reg.RealValue >> 12) & 0x1) == 1;
                RC.cbDDO0_Disable.IsChecked = ((Reg.RealValue >> 14) & 0x1) == 1;

            }
        }
        /// <summary>
        /// Same logic as the output tracker, applied to input ports. It uses the same register
        /// indices and bit positions.
        /// </summary>
        public class TelnetInputPort_Tracker
        {
            /// <summary>
            /// Panel written by this tracker, as in the output tracker.
            /// </summary>
            private RC_tracker RC;
            private ObservableCollection<Register> GS12xxx;

            private DebugRegistersView.Register _0x0001_REGISTER_DEVICE_ID;
            private DebugRegistersView.Register _0x0086_REGISTER_CURRENT_STATUS_0;
            private DebugRegistersView.Register _0x0087_REGISTER_CURRENT_STATUS_1;

            /// <summary>
            /// Stores the panel only; SetPort binds the registers later.
            /// </summary>
            public TelnetInputPort_Tracker(RC_tracker RC)
            {
                this.RC = RC;

            }
            /// <summary>
            /// Same contract as the output tracker's SetPort: the register list is the binding key,
            /// and null unbinds it and resets the panel.
            /// </summary>
            public void SetPort(
                TelnetObjectBTF1x.TelnetInputPort Port,
                ObservableCollection<DebugRegistersView.Register> GS12xxx
                )
            {
                // Reference comparison makes a repeated call with the same list do nothing.
                if (this.GS12xxx != GS12xxx)
                {



                    if (this.GS12xxx != null)
                    {
                        // Dropped first, so later list changes no longer reach this tracker while
                        // the old registers are being released.
                        this.GS12xxx.CollectionChanged -= GS12xxx_CollectionChanged;


                        if (this._0x0001_REGISTER_DEVICE_ID != null)
                        {
                            this._0x0001_REGISTER_DEVICE_ID.PropertyChanged -= _0x0001_REGISTER_DEVICE_ID_PropertyChanged;
                            // A null sender resets the device id text to "Unknown".
                            _0x0001_REGISTER_DEVICE_ID_PropertyChanged(null, null);
                            this._0x0001_REGISTER_DEVICE_ID = null;
                        }


                        if (this._0x0086_REGISTER_CURRENT_STATUS_0 != null)
                        {
                            this._0x0086_REGISTER_CURRENT_STATUS_0.PropertyChanged -= _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged;
                            // A null sender sets Sleep and Lock to indeterminate.
                            _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(null, null);
                            this._0x0086_REGISTER_CURRENT_STATUS_0 = null;
                        }

                        if (this._0x0087_REGISTER_CURRENT_STATUS_1 != null)
                        {
                            this._0x0087_REGISTER_CURRENT_STATUS_1.PropertyChanged -= _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged;
                            // A null sender resets the rate and the four status 1 flags.
                            _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(null, null);
                            this._0x0087_REGISTER_CURRENT_STATUS_1 = null;
                        }

                    }

                    this.GS12xxx = GS12xxx;

                    if (this.GS12xxx != null)
                    {
                        this.GS12xxx.CollectionChanged += GS12xxx_CollectionChanged;
                        // Replays the current registers as one Add, so those present before
                        // subscribing are bound too.
                        GS12xxx_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this.GS12xxx));
                    }

                }
            }

            /// <summary>
            /// Only Add and Replace are handled; a register dropped from the list stays bound until
            /// SetPort changes the list.
            /// </summary>
            void GS12xxx_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (Object NewItem in e.NewItems)
                    {
                        DebugRegistersView.Register Reg = (DebugRegistersView.Register)NewItem;
                        // RealIndex 1, 134 and 135 select device id, status 0 and status 1; other
                        // registers are ignored.
                        switch (Reg.RealIndex)
                        {
                            case 1:
                                _0x0001_REGISTER_DEVICE_ID = Reg;
                                _0x0001_REGISTER_DEVICE_ID.PropertyChanged += _0x0001_REGISTER_DEVICE_ID_PropertyChanged;
                                // Called at once with the register as sender, since the handler
                                // reads only from sender.
                                _0x0001_REGISTER_DEVICE_ID_PropertyChanged(_0x0001_REGISTER_DEVICE_ID, null);
                                break;
                            case 134:
                                _0x0086_REGISTER_CURRENT_STATUS_0 = Reg;
                                _0x0086_REGISTER_CURRENT_STATUS_0.PropertyChanged += _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged;
                                _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(_0x0086_REGISTER_CURRENT_STATUS_0, null);
                                break;
                            case 135:
                                _0x0087_REGISTER_CURRENT_STATUS_1 = Reg;
                                _0x0087_REGISTER_CURRENT_STATUS_1.PropertyChanged += _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged;
                                _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(_0x0087_REGISTER_CURRENT_STATUS_1, null);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// A null or empty Value leaves the previous text, so a register still waiting for its
            /// first read does not blank the id.
            /// </summary>
            private void _0x0001_REGISTER_DEVICE_ID_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {

                if (sender == null)
                {
                    RC.txtDevId.Text = "Unknown";
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }

                RC.txtDevId.Text = TornetraDeviceBase.GSDeviceIdToString(Reg.RealValue);
            }

            /// <summary>
            /// Empty register values return early without touching the checkboxes.
            /// </summary>
            private void _0x0086_REGISTER_CURRENT_STATUS_0_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {

                if (sender == null)
                {
                    RC.cbSleep.IsChecked = null;
                    RC.cbLock.IsChecked = null;
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }
                // Example: 0x0800 sets only bit 11, so Sleep is checked and Lock cleared; 0x1000
                // does the reverse.
                RC.cbSleep.IsChecked = ((Reg.RealValue >> 11) & 0x1) == 1;
                RC.cbLock.IsChecked = ((Reg.RealValue >> 12) & 0x1) == 1;

            }
            /// <summary>
            /// A null sender is the unbind signal and resets every field this handler owns.
            /// </summary>
            private void _0x0087_REGISTER_CURRENT_STATUS_1_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (sender == null)
                {
                    RC.txtRate.Text = "Unknown";
                    RC.cbPRI_CD.IsChecked = null;
                    RC.cbDDO0_Bypass.IsChecked = null;
                    RC.cbDDO0_Mute.IsChecked = null;
                    RC.cbDDO0_Disable.IsChecked = null;
                    return;
                }

                DebugRegistersView.Register Reg = (DebugRegistersView.Register)sender;

                if (Reg.Value == null)
                {
                    return;
                }

                if (Reg.Value == "")
                {
                    return;
                }

                // Example: 0x0403 gives low bits 3, shown as "HD", and has bit 10 set, so Bypass
                // is checked.
                int LSB3 = Reg.RealValue & (0x7);
                switch (LSB3)
                {
                    default:
                        RC.txtRate.Text = "unlocked";
                        break;
                    case 1:
                        RC.txtRate.Text = "MADI";
                        break;
                    case 2:
                        RC.txtRate.Text = "SD";
                        break;
                    case 3:
                        RC.txtRate.Text = "HD";
                        break;
                    case 4:
                        RC.txtRate.Text = "3G";
                        break;
                    case 5:
                        RC.txtRate.Text = "6G";
                        break;
                    case 6:
                        RC.txtRate.Text = "12G";
                        break;
                    case 7:
                        RC.txtRate.Text = "10G";
                        break;
                }

                // Each flag is one bit tested after a right shift; a value with none of bits 8,
                // 10, 12 and 14 set clears all four boxes.
                RC.cbPRI_CD.IsChecked = ((Reg.RealValue >> 8) & 0x1) == 1;
                RC.cbDDO0_Bypass.IsChecked = ((Reg.RealValue >> 10) & 0x1) == 1;
                RC.cbDDO0_Mute.IsChecked = ((Reg.RealValue >> 12) & 0x1) == 1;
                RC.cbDDO0_Disable.IsChecked = ((Reg.RealValue >> 14) & 0x1) == 1;

            }
        }

        /// <summary>
        /// Output port trackers keyed 1 to 16, each writing into the reclocker tracker with the
        /// same key.
        /// </summary>
        private Dictionary<uint, TelnetOutputPort_Tracker> Outputs = new Dictionary<uint, TelnetOutputPort_Tracker>();
        #endregion

        /// <summary>
        /// Binds the screen to one unit. Setting a new unit first detaches every handler from the
        /// old one and replays its items as removals, so all panels return to their unknown state.
        /// Only then are the new unit's collections subscribed and replayed as additions. Setting
        /// null leaves the screen cleared.
        /// </summary>
        public TelnetObjectBTF1x Item
        {
            set
            {
                // Teardown runs only when a unit was bound, so the first assignment goes straight
                // to binding.
                if (_Item != null)
                {
                    // The chip registers are detached before the list itself, so no handler stays
                    // on registers from the old unit.
                    if (this._0x0001_CHIPCODE != null)
                    {
                        this._0x0001_CHIPCODE.PropertyChanged -= _0x0001_CHIPCODE_PropertyChanged;
                        _0x0001_CHIPCODE = null;
                    }
                    if (this._0x0002_REVCODE != null)
                    {
                        this._0x0002_REVCODE.PropertyChanged -= _0x0002_REVCODE_PropertyChanged;
                        _0x0002_REVCODE = null;
                    }
                    // Only the list subscription is dropped; its registers are not replayed as
                    // removals, because the list handler ignores Remove and the two followed
                    // registers were detached above.
                    if (_M21036 != null)
                    {
                        _M21036.CollectionChanged -= _M21036_CollectionChanged;
                        _M21036 = null;
                    }

                    // Both chip labels go straight to "Unknown"; the debuginfo_clear step below
                    // writes the same values again.
                    this.U37_ChipId.Text = "Unknown";
                    this.U37_ChipRev.Text = "Unknown";

                    // The old unit is viewed through each interface in turn because the SFP,
                    // diagnostics and matrix collections are reached that way.
                    ISFP oldSFP = _Item;
                    oldSFP.SFPs.ModulesByIndex.CollectionChanged -= ModulesByIndex_CollectionChanged;
                    // The removal is replayed by hand from a snapshot, because unsubscribing alone
                    // would leave trackers holding the old unit's entries and their handlers.
                    ModulesByIndex_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldSFP.SFPs.ModulesByIndex.ToList()));
                    // Diagnostics are cleared the same way, so Diag_Removed sets every routed
                    // entry to null and each box and label reaches its unbound state.
                    IDiagnostics oldDiagnostics = _Item;
                    oldDiagnostics.Diagnostics.CollectionChanged -= Diagnostics_CollectionChanged;
                    Diagnostics_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldDiagnostics.Diagnostics.ToList()));
                    // Output ports are replayed as removals, so each output tracker gets a null
                    // list and its reclocker fields return to unknown.
                    IMatrixAvailable oldMatrix = _Item;
                    ((INotifyCollectionChanged)oldMatrix.MatrixSwitch.OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;
                    OutputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldMatrix.MatrixSwitch.OutputPorts.ToList()));


                    // Unsubscribed before the synthetic clear, so the old unit can no longer raise
                    // changes into this view.
                    _Item.PropertyChanged -= _Item_PropertyChanged;
                   // Sent after the unsubscribe so the clear-down runs once, without the old unit
                   // raising further changes into this view.
                   _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_clear"));
                }
                // The field must be assigned before the replays below, because several handlers
                // read _Item while they run.
                _Item = value;

                // A null unit stops here, and the screen keeps the cleared state produced above.
                if (value == null)
                {
                    return;
                }

                
                // The matrix chip's register list is attached first, so its chip code and revision
                // are on screen before the diagnostics repaint the matrix box.
                _M21036 = _Item.debug_M21036();
                _M21036.CollectionChanged += _M21036_CollectionChanged;
                // Replays the registers already in the list as one Add, so registers that existed
                // before subscribing are picked up as well.
                _M21036_CollectionChanged(_M21036, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _M21036.ToList()));


                // Each interface variable is the same object seen through a different interface,
                // needed to reach its SFP, diagnostics and matrix collections.
                ISFP newSFP = _Item;
                newSFP.SFPs.ModulesByIndex.CollectionChanged += ModulesByIndex_CollectionChanged;
                // ToList takes a snapshot, so the replay does not enumerate a live collection that
                // might change during the handlers.
                ModulesByIndex_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newSFP.SFPs.ModulesByIndex.ToList()));
                // Either order of SFP and diagnostics binding colours the SFP box, since the
                // read-error setter checks for a mode property and the mode handler checks for a
                // read-error entry.
                IDiagnostics newDiagnostics = _Item;
                newDiagnostics.Diagnostics.CollectionChanged += Diagnostics_CollectionChanged;
                Diagnostics_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newDiagnostics.Diagnostics.ToList()));
                // Output ports come after diagnostics; the port register lists fill each
                // reclocker's fields while the diagnostics fill its box, tick and counter.
                IMatrixAvailable newMatrix = _Item;
                ((INotifyCollectionChanged)newMatrix.MatrixSwitch.OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;
                OutputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newMatrix.MatrixSwitch.OutputPorts.ToList()));

                // From here on each real property change updates one label; the refresh call below
                // fills all of them once.
                _Item.PropertyChanged += _Item_PropertyChanged;
                // A synthetic property name that makes the handler pull every MCU and firmware
                // field at once, instead of waiting for each one to change.
                _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_refresh"));

            }
        }
        

        /// <summary>
        /// Watches the matrix chip's register list. Only index 1 (chip code) and index 2 (revision)
        /// are kept. Remove and Reset are ignored here; the Item setter detaches these registers
        /// itself.
        /// </summary>
        void _M21036_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // For the replay from the Item setter, NewItems is the snapshot list taken there.
                foreach( Object o in e.NewItems)
                {
                    Register r = o as Register;
                    // Only RealIndex 1 and 2 are followed; the switch has no default, so other
                    // registers pass through untouched.
                    switch( r.RealIndex )
                    {
                        case 1:
                            this._0x0001_CHIPCODE = r;
                            // Subscribed first and then called by hand, so the label shows both
                            // the current value and every later change.
                            this._0x0001_CHIPCODE.PropertyChanged += _0x0001_CHIPCODE_PropertyChanged;
                            // Called once by hand so the current value is shown without waiting
                            // for a change.
                            _0x0001_CHIPCODE_PropertyChanged(_0x0001_CHIPCODE, null);
                            break;
                        case 2:
                            this._0x0002_REVCODE = r;
                            this._0x0002_REVCODE.PropertyChanged += _0x0002_REVCODE_PropertyChanged;    
                            // Same manual call as for the chip code, so the revision shows at
                            // once.
                            _0x0002_REVCODE_PropertyChanged(_0x0002_REVCODE, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the chip code as a raw value plus a name. Only the value 0x3C is labelled M21036;
        /// any other non-empty value gets "Unknown" appended. The text "Unknown" on its own is the
        /// marker that Update_U37_Background treats as a fault.
        /// </summary>
        void _0x0001_CHIPCODE_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // The handler rereads the whole register from sender and does not look at the property
            // name.
            Register R = (Register)sender;
            
            // RealValue is checked before the empty test, so a register that is still empty but
            // has a RealValue of 0x3C would still show the name.
            if (R.RealValue == 0x3C)
            {
                // The label becomes the raw Value text followed by the chip name.
                this.U37_ChipId.Text = R.Value + " M21036";
            }
            else if (R.Value == "")
            {
                // An empty register writes the bare "Unknown" marker.
                this.U37_ChipId.Text = "Unknown";
               
            }
            else
            {
                // A filled value that is not 0x3C keeps its raw text plus " Unknown", so the label
                // no longer equals "Unknown" exactly and the matrix box does not count it as a
                // fault.
                this.U37_ChipId.Text = R.Value + " Unknown";
            }

             
        }

        void _0x0002_REVCODE_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Register R = (Register)sender;
            // Null and empty revision values both show "Unknown" through string_or_unknown.
            this.U37_ChipRev.Text = string_or_unknown(R.Value);
               
        }

        /// <summary>
        /// Combines the MCU identity, flash size, temperature and both SPI error counters into one
        /// box colour. Any fault beats any warning. Each field that breaks its rule is also shown
        /// in bold. A field with no diagnostics entry bound counts as a fault.
        /// </summary>
        private void Update_MCU_BackGround()
        {
            // Every check runs and sets its flag and bold weight; the colour is chosen once at the
            // end, so the order of the checks does not change the result.
            bool bFault = false;
            bool bWarn = false;

            {
                // The device strings listed here are compared as exact text, so any change in how
                // the unit names its MCU turns the box red.
                if (STM32_Device.Text == "0x0000 Unknown")
                {
                    // The exact text "0x0000 Unknown" is accepted as normal here, with no bold and
                    // no fault.
                    STM32_Device.FontWeight = FontWeights.Normal;
                    STM32_Revision.FontWeight = FontWeights.Normal;

                }
                else if (STM32_Device.Text == "STM32F101/STM32F102/STM32F103 medium-density device")
                {
                    // Each accepted device text resets both labels to normal weight, undoing bold
                    // left by an earlier failing value.
                    STM32_Device.FontWeight = FontWeights.Normal;
                    STM32_Revision.FontWeight = FontWeights.Normal;
                }
                else if (STM32_Device.Text == "STM32F10x medium-densitity"
                    && STM32_Revision.Text != "A")
                {
                    // This device text is accepted only when the revision is not "A"; with
                    // revision "A" it falls through to the final branch and faults.
                    STM32_Device.FontWeight = FontWeights.Normal;
                    STM32_Revision.FontWeight = FontWeights.Normal;
                }
                else if( STM32_Device.Text == "GD32F103/GD32F130")
                {
                    // Comparisons are exact and case-sensitive, so a trailing space or different
                    // spacing falls to the fault branch.
                    STM32_Device.FontWeight = FontWeights.Normal;
                    STM32_Revision.FontWeight = FontWeights.Normal;
                }
                else if (STM32_Device.Text == "GD32F103 ? CBT6 ?")
                {
                    STM32_Device.FontWeight = FontWeights.Normal;
                    STM32_Revision.FontWeight = FontWeights.Normal;
                }
                else
                {
                    // Device and revision are bolded together, because the revision can decide
                    // acceptance for one device text.
                    STM32_Device.FontWeight = FontWeights.Bold;
                    STM32_Revision.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
            }
            {
                // Only these two flash-size strings are accepted. Any other text, including
                // "Unknown", counts as a fault.
                if (STM32_FlashSize.Text == "64K FLASH" || STM32_FlashSize.Text == "128K FLASH")
                {
                    // Normal weight clears any bold left from an earlier failing size.
                    STM32_FlashSize.FontWeight = FontWeights.Normal;
                }
                else
                {
                    STM32_FlashSize.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
            }
            // A missing MCU temperature entry is a fault, unlike the matrix corners, where a
            // missing entry is only a warning.
            if (_prop_U69_temp != null)
            {

                // The fault limit is tested before the warning limit, so a reading above both
                // counts as a fault only.
                if (_prop_U69_temp.ValueInteger > _prop_U69_temp.IntegerFaultMaxValue)
                {
                    // Example: with warning max 60 and fault max 70, a reading of 75 lands here,
                    // while 65 takes the next branch as a warning and 55 stays normal.
                    STM32_Temp.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else if (_prop_U69_temp.ValueInteger > _prop_U69_temp.IntegerWarningMaxValue)
                {
                    STM32_Temp.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    STM32_Temp.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                // No bound entry means no reading, which counts as a fault and bolds the
                // temperature label.
                STM32_Temp.FontWeight = FontWeights.Bold;
                bFault = true;
            }

            if (_prop_SPI1_CommErr != null)
            {
                // The error counter is compared as text, so only the exact string "0" counts as
                // clean. An empty value counts as a fault.
                if (_prop_SPI1_CommErr.Value != "0")
                {
                    SPI1_ErrorCount.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else
                {
                    SPI1_ErrorCount.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                // An unbound SPI1 counter also counts as a fault and is bolded.
                SPI1_ErrorCount.FontWeight = FontWeights.Bold;
                bFault = true;
            }

            if (_prop_SPI2_CommErr != null)
            {
                // SPI2 follows the same text rule as SPI1.
                if (_prop_SPI2_CommErr.Value != "0")
                {
                    SPI2_ErrorCount.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else
                {
                    SPI2_ErrorCount.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                SPI2_ErrorCount.FontWeight = FontWeights.Bold;
                bFault = true;
            }

            // Fault outranks warning, and green needs every check to pass.
            if (bFault)
            {
                BoxMCU.Fill = InitFailed;
            }
            else if (bWarn)
            {
                BoxMCU.Fill = InitWarning;
            }
            else
            {
                BoxMCU.Fill = InitOK;
            }

        }
        /// <summary>
        /// Checks the identity data read from the unit's flash. The model must read exactly
        /// "BTF1-41". The serial must be longer than 5 characters and start with "ser". The PCB
        /// version number must be at least 2. No warning case is set, so the box is either green or
        /// red.
        /// </summary>
        private void Update_Firmware_BackGround()
        {
            // The flags follow the same fault-over-warning pattern as the MCU box.
            bool bFault = false;
            bool bWarn = false;

            // Exact comparison, so lower case or extra spaces fail.
            if (this.FlashConfig_BTFModel.Text != "BTF1-41")
            {
                this.FlashConfig_BTFModel.FontWeight = System.Windows.FontWeights.Bold;
                bFault = true;
            }
            else
            {
                this.FlashConfig_BTFModel.FontWeight = System.Windows.FontWeights.Normal;
            }


            // Length is tested before Substring, so short strings never reach Substring(0, 3),
            // which would throw on fewer than 3 characters.
            if (this.FlashConfig_BTFSerial.Text == "Unknown"
                || this.FlashConfig_BTFSerial.Text.Length <= 5
                || this.FlashConfig_BTFSerial.Text.Substring(0, 3) != "ser")
            {
                // Example: "ser12" has 5 characters and fails on length; "ser123" passes; "abc123"
                // fails the prefix test.
                this.FlashConfig_BTFSerial.FontWeight = System.Windows.FontWeights.Bold;
                bFault = true;
            }
            else
            {
                this.FlashConfig_BTFSerial.FontWeight = System.Windows.FontWeights.Normal;
            }

            // This check reads the numeric version from _Item, not the displayed text, so a null
            // unit counts as a fault here.
            if (_Item == null || _Item.btf1x_pcb_version < 2)
            {
                // Example: version 1 shows its board label but is bolded and counts as a fault,
                // since at least 2 is required.
                this.FlashConfig_PCBVersion.FontWeight = System.Windows.FontWeights.Bold;
                bFault = true;
            }
            else
            {
                this.FlashConfig_PCBVersion.FontWeight = System.Windows.FontWeights.Normal;
            }
           


            // Any single failed field paints the whole box red.
            if (bFault)
            {
                this.BoxFirmware.Fill = InitFailed;
            }
            else if (bWarn)
            {
                this.BoxFirmware.Fill = InitWarning;
            }
            else
            {
                this.BoxFirmware.Fill = InitOK;
            }
        }
        /// <summary>
        /// Null and empty strings are both shown as "Unknown", the marker the firmware checks
        /// compare against.
        /// </summary>
        string string_or_unknown(string input)
        {
            if (input == null) return "Unknown";
            if (input == "") return "Unknown";

            return input;
        }
        /// <summary>
        /// Turns the PCB version number into a board label. Values 1 to 4 have names; any other
        /// value shows the number followed by "Unknown", for example 7 shows "7 Unknown".
        /// </summary>
        string version_to_string(int input)
        {
            if( input == 1)
            {
                return "4K_OM35 V10_201807";
            }
            if (input == 2)
            {
                return "4K_OM35 V11_201811";
            }
            if (input == 3)
            {
                return "4K_OM35 V12_202002";
            }
            if (input == 4)
            {
                return "4K_OM35 V12_202002 HEIGHT";
            }
            // Example: 0 shows "0 Unknown". The firmware check reads the number itself, so this
            // label text never decides the colour.
            return input.ToString() + " Unknown";
        }
        /// <summary>
        /// Receives property changes from the unit. Each known property updates its own label and
        /// then recomputes the matching box. The two synthetic names "debuginfo_refresh" and
        /// "debuginfo_clear" come only from the Item setter.
        /// </summary>
        void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The MCU fields are read through this interface view of _Item; every branch reads
            // from _Item rather than from sender.
            ISTM32 stm32 = _Item;
            // Each named branch copies one field into its label and recomputes only the box that
            // field affects.
            if (e.PropertyName == "MCU_Dev")
            {     
                // A missing device string becomes "Unknown", which the MCU check then treats as a
                // fault.
                STM32_Device.Text = string_or_unknown(stm32.MCU_Dev);
                Update_MCU_BackGround();
            }
            else if (e.PropertyName == "MCU_RevCode")
            {
                STM32_Revision.Text = string_or_unknown(stm32.MCU_RevCode);
                Update_MCU_BackGround();
            }
            else if (e.PropertyName == "STM32_UIDw0"
                || e.PropertyName == "STM32_UIDw1"
                || e.PropertyName == "STM32_UIDw2")
            {
                // The three 32-bit words are joined as 8 hex digits each, giving 24 characters.
                // For example, 1, 2 and 3 give 000000010000000200000003.
                STM32_UniqeId.Text = stm32.STM32_UIDw0.ToString("X8")
                    + stm32.STM32_UIDw1.ToString("X8")
                    + stm32.STM32_UIDw2.ToString("X8");
                // This branch joins the three words even when some are zero, unlike the refresh
                // branch, which then shows "Unknown".
                Update_MCU_BackGround();
            }
            else if (e.PropertyName == "MCU_Storage")
            {
                STM32_FlashSize.Text = string_or_unknown(stm32.MCU_Storage);
                Update_MCU_BackGround();
            }
            else if (e.PropertyName == "firmwareModel")
            {   
                // An empty model becomes "Unknown" and so fails the exact model check.
                FlashConfig_BTFModel.Text = string_or_unknown(_Item.firmwareModel);
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "firmwareSerialNumber")
            {     
                FlashConfig_BTFSerial.Text = string_or_unknown(_Item.firmwareSerialNumber);
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "FirmwareVersion")
            {
                // The firmware version is reached through IFirmwareVersion.
                // Update_Firmware_BackGround does not test it, so it changes only the text.
                IFirmwareVersion self = _Item;
                FlashConfig_FirmwareVersion.Text = string_or_unknown(self.FirmwareVersion);
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "btf1x_pcb_serialnumber")
            {
                // The PCB serial is shown but is not one of the fields the firmware check tests.
                FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_pcb_serialnumber);
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "btf1x_pcb_version")
            {
                // The label uses version_to_string, while the check reads the number from _Item.
                FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_pcb_version);
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "btf1x_debuglog_mainboard")
            {
                // The boot-log button is enabled only while a log exists. Clearing it also
                // unchecks the toggle, which collapses the log through the Unchecked handler.
                btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_mainboard != null;
                if (!btnViewBootLog.IsEnabled)
                {
                    btnViewBootLog.IsChecked = false;
                }
                else
                {
                    ViewBootLog.Text = _Item.btf1x_debuglog_mainboard;
                }
            }
            else if (e.PropertyName == "debuginfo_refresh")
            {
                // Refresh rewrites every MCU and firmware label from the unit, then recomputes
                // each box once instead of per field.
                STM32_Device.Text = string_or_unknown(stm32.MCU_Dev);
                STM32_Revision.Text = string_or_unknown(stm32.MCU_RevCode);

                // The unique id is shown only when all three words are non-zero. If any word is
                // zero, the id shows "Unknown".
                if (stm32.STM32_UIDw0 != 0
                    && stm32.STM32_UIDw1 != 0
                    && stm32.STM32_UIDw2 != 0)
                {
                    STM32_UniqeId.Text =
                        stm32.STM32_UIDw0.ToString("X8")
                        + stm32.STM32_UIDw1.ToString("X8")
                        + stm32.STM32_UIDw2.ToString("X8");
                }
                else
                {
                    // Example: words 0x12, 0 and 0x34 show "Unknown" here, while the single-word
                    // branch would show 000000120000000000000034.
                    STM32_UniqeId.Text = "Unknown";
                }

                STM32_FlashSize.Text = string_or_unknown(stm32.MCU_Storage);
                // The MCU box is recomputed after device, revision and flash size are all set, so
                // it judges them together.
                Update_MCU_BackGround();

                FlashConfig_BTFModel.Text = string_or_unknown(_Item.firmwareModel);
                FlashConfig_BTFSerial.Text = string_or_unknown(_Item.firmwareSerialNumber);
                IFirmwareVersion self = _Item;
                FlashConfig_FirmwareVersion.Text = string_or_unknown(self.FirmwareVersion);

                FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_pcb_serialnumber);
                FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_pcb_version);
                // Boot-log handling matches the single-field branch above.
                btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_mainboard != null;
                if (!btnViewBootLog.IsEnabled)
                {
                    btnViewBootLog.IsChecked = false;
                }
                else
                {
                    ViewBootLog.Text = _Item.btf1x_debuglog_mainboard;
                }


                // The firmware box runs last, after model, serial and PCB version are all current.
                Update_Firmware_BackGround();
            }
            else if (e.PropertyName == "debuginfo_clear")
            {
                // Clear resets only the chip labels, firmware model, serial, version and the boot
                // log; the MCU and PCB labels keep their text until the next refresh overwrites
                // them.
                U37_ChipId.Text = "Unknown";
                U37_ChipRev.Text = "Unknown";

                // The diagnostics replay earlier in the Item setter unbinds the MCU temperature
                // and SPI entries it finds, and any missing one counts as a fault in this
                // recompute.
                Update_MCU_BackGround();

                FlashConfig_BTFModel.Text = "Unknown";
                FlashConfig_BTFSerial.Text = "Unknown";
                FlashConfig_FirmwareVersion.Text = "Unknown";

                
                btnViewBootLog.IsEnabled = false;
                btnViewBootLog.IsChecked = false;

                // The firmware box turns red because the model and serial now read "Unknown".
                Update_Firmware_BackGround();

            }
        }
        /// <summary>
        /// Hands each output port of the matrix to the tracker with the same id. Only ids 1 to 16
        /// are used, because only those trackers exist. Removal passes null so the tracker clears
        /// its reclocker panel.
        /// </summary>
        void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Object o in e.NewItems)
                    {
                        // Port.Id keys Outputs directly; the range check keeps ids without a
                        // tracker away from the indexer.
                        TelnetObjectBTF1x.TelnetOutputPort Port = o as TelnetObjectBTF1x.TelnetOutputPort;
                        if (Port.Id >= 1 && Port.Id <= 16)
                        {
                             // The port's register list is fetched when the port is added. The
                             // tracker reads the device id and the two status registers from it.
                             Outputs[Port.Id].SetPort(Port, Port.debug_GS12150());
                         }
                    }
                    // Add falls through to the Replace label, which does nothing further. Remove
                    // and Reset handle only OldItems.
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // For removals each tracker is given a null list, which unbinds its registers
                    // and resets its reclocker fields.
                    foreach (Object o in e.OldItems)
                    {
                        TelnetObjectBTF1x.TelnetOutputPort Port = o as TelnetObjectBTF1x.TelnetOutputPort;
                        if (Port.Id >= 1 && Port.Id <= 16)
                        {
                            Outputs[Port.Id].SetPort( null, null);
                        }
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        /// <summary>
        /// Box colour for U41. It is red until both entries are bound and the init value is
        /// accepted. After that it is green if the error count reads exactly "0" and amber
        /// otherwise. The same pattern is repeated for U45, U56, U61, U73, U74, U83 and U101.
        /// </summary>
        private void Update_U41_Background()
        {
            if (_prop_U41_Init != null && _prop_U41_CommErr != null)
            {
                // Example: fault min and max both 1 with init value 1 skips this branch; an init
                // value of 0 paints red.
                if (_prop_U41_Init.ValueInteger != _prop_U41_Init.IntegerFaultMinValue
                    || _prop_U41_Init.ValueInteger != _prop_U41_Init.IntegerFaultMaxValue)
                {
                    BoxU41.Fill = InitFailed;
                    return;
                }
                // Only the exact text "0" is green; "00" or an empty string paints amber.
                BoxU41.Fill = _prop_U41_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU41.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U41_Init;
        /// <summary>
        /// Private and write-only; only Diag_Added and Diag_Removed set it.
        /// </summary>
        private DiagnosticsEntry prop_U41_Init
        {
            set
            {
                // Setting the same entry again is a no-op, so the handler is never attached twice.
                if (_prop_U41_Init == value) return;
                if (_prop_U41_Init != null)
                {
                    _prop_U41_Init.PropertyChanged -= _prop_U41_Init_PropertyChanged;
                }
                _prop_U41_Init = value;
                if (_prop_U41_Init != null)
                {
                    _prop_U41_Init.PropertyChanged += _prop_U41_Init_PropertyChanged;
                    // Called by hand with the watched property name, so the checkbox and box
                    // reflect the value the entry already holds.
                    _prop_U41_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding paints the box red through Update_U41_Background and clears the
                    // tick.
                    Update_U41_Background();
                    U41_InitOk.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Only "ValueInteger" is handled, so a change to the limits alone repaints neither the box
        /// nor the tick.
        /// </summary>
        void _prop_U41_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                // The Init OK tick needs the value to equal both the fault minimum and the fault
                // maximum, so the accepted range is a single value.
                U41_InitOk.IsChecked = _prop_U41_Init.ValueInteger == _prop_U41_Init.IntegerFaultMinValue
                    && _prop_U41_Init.ValueInteger == _prop_U41_Init.IntegerFaultMaxValue;
                Update_U41_Background();
            }
        }

        private DiagnosticsEntry _prop_U41_CommErr;
        /// <summary>
        /// Write-only, with the same early return and detach-then-attach order as the init setter.
        /// </summary>
        private DiagnosticsEntry prop_U41_CommErr
        {
            set
            {
                if (_prop_U41_CommErr == value) return;
                if (_prop_U41_CommErr != null)
                {
                    _prop_U41_CommErr.PropertyChanged -= _prop_U41_CommErr_PropertyChanged;
                }
                _prop_U41_CommErr = value;
                if (_prop_U41_CommErr != null)
                {
                    _prop_U41_CommErr.PropertyChanged += _prop_U41_CommErr_PropertyChanged;
                    // Both the init and the error setters end by recomputing the box, whichever of
                    // the two entries arrives first. The box stays red until the second one is
                    // bound.
                    _prop_U41_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // Unbinding shows "Unkn" as the error count and turns the box red.
                    Update_U41_Background();
                    U41_ComErrors.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Only "Value" is handled; the raw string is shown and then the box is recomputed.
        /// </summary>
        void _prop_U41_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                U41_ComErrors.Text = _prop_U41_CommErr.Value;
                Update_U41_Background();
            }
        }


        /// <summary>
        /// Example: init equal to both limits and error text "4" paint BoxU56 amber; the same error
        /// text with the init entry unbound paints red.
        /// </summary>
        private void Update_U56_Background()
        {
            if (_prop_U56_Init != null && _prop_U56_CommErr != null)
            {
                if (_prop_U56_Init.ValueInteger != _prop_U56_Init.IntegerFaultMinValue
                    || _prop_U56_Init.ValueInteger != _prop_U56_Init.IntegerFaultMaxValue)
                {
                    BoxU56.Fill = InitFailed;
                    return;
                }
                BoxU56.Fill = _prop_U56_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU56.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U56_Init;
        /// <summary>
        /// Init entry for U56, routed from its option index in Diag_Added.
        /// </summary>
        private DiagnosticsEntry prop_U56_Init
        {
            set
            {
                if (_prop_U56_Init == value) return;
                if (_prop_U56_Init != null)
                {
                    _prop_U56_Init.PropertyChanged -= _prop_U56_Init_PropertyChanged;
                }
                _prop_U56_Init = value;
                if (_prop_U56_Init != null)
                {
                    _prop_U56_Init.PropertyChanged += _prop_U56_Init_PropertyChanged;
                    // Manual call with the watched name, so the tick and box show the current
                    // value at binding.
                    _prop_U56_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU56 red and clears the U56 tick.
                    Update_U56_Background();
                    U56_InitOk.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Limit changes are ignored; only "ValueInteger" refreshes the tick and box.
        /// </summary>
        void _prop_U56_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U56_InitOk.IsChecked = _prop_U56_Init.ValueInteger == _prop_U56_Init.IntegerFaultMinValue
                    && _prop_U56_Init.ValueInteger == _prop_U56_Init.IntegerFaultMaxValue;
                Update_U56_Background();
            }
        }

        private DiagnosticsEntry _prop_U56_CommErr;
        /// <summary>
        /// Error entry setter for U56; rebinding the same entry is a no-op.
        /// </summary>
        private DiagnosticsEntry prop_U56_CommErr
        {
            set
            {
                if (_prop_U56_CommErr == value) return;
                if (_prop_U56_CommErr != null)
                {
                    _prop_U56_CommErr.PropertyChanged -= _prop_U56_CommErr_PropertyChanged;
                }
                _prop_U56_CommErr = value;
                if (_prop_U56_CommErr != null)
                {
                    _prop_U56_CommErr.PropertyChanged += _prop_U56_CommErr_PropertyChanged;
                    _prop_U56_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // Unbinding shows "Unkn" and paints BoxU56 red.
                    Update_U56_Background();
                    U56_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U56_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // The count is shown as the raw string, then the box is recomputed.
                U56_ComErrors.Text = _prop_U56_CommErr.Value;
                Update_U56_Background();
            }
        }



        /// <summary>
        /// A mismatched init value paints red and returns at once, so the error text is not
        /// consulted.
        /// </summary>
        private void Update_U45_Background()
        {
            if (_prop_U45_Init != null && _prop_U45_CommErr != null)
            {
                if (_prop_U45_Init.ValueInteger != _prop_U45_Init.IntegerFaultMinValue
                    || _prop_U45_Init.ValueInteger != _prop_U45_Init.IntegerFaultMaxValue)
                {
                    BoxU45.Fill = InitFailed;
                    return;
                }
                BoxU45.Fill = _prop_U45_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU45.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U45_Init;
        /// <summary>
        /// Same binding pattern as U41, writing U45_InitOk.
        /// </summary>
        private DiagnosticsEntry prop_U45_Init
        {
            set
            {
                if (_prop_U45_Init == value) return;
                if (_prop_U45_Init != null)
                {
                    _prop_U45_Init.PropertyChanged -= _prop_U45_Init_PropertyChanged;
                }
                _prop_U45_Init = value;
                if (_prop_U45_Init != null)
                {
                    _prop_U45_Init.PropertyChanged += _prop_U45_Init_PropertyChanged;
                    _prop_U45_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding paints BoxU45 red and clears the tick.
                    Update_U45_Background();
                    U45_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U45_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U45_InitOk.IsChecked = _prop_U45_Init.ValueInteger == _prop_U45_Init.IntegerFaultMinValue
                    && _prop_U45_Init.ValueInteger == _prop_U45_Init.IntegerFaultMaxValue;
                Update_U45_Background();
            }
        }

        private DiagnosticsEntry _prop_U45_CommErr;
        /// <summary>
        /// Error entry setter for U45.
        /// </summary>
        private DiagnosticsEntry prop_U45_CommErr
        {
            set
            {
                if (_prop_U45_CommErr == value) return;
                if (_prop_U45_CommErr != null)
                {
                    _prop_U45_CommErr.PropertyChanged -= _prop_U45_CommErr_PropertyChanged;
                }
                _prop_U45_CommErr = value;
                if (_prop_U45_CommErr != null)
                {
                    _prop_U45_CommErr.PropertyChanged += _prop_U45_CommErr_PropertyChanged;
                    _prop_U45_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // Unbinding shows "Unkn" and turns BoxU45 red.
                    Update_U45_Background();
                    U45_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U45_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw error text first, then the box recompute that reads it.
                U45_ComErrors.Text = _prop_U45_CommErr.Value;
                Update_U45_Background();
            }
        }




        /// <summary>
        /// Both U61 entries must be bound before the init and error values are read at all; until
        /// then BoxU61 stays red.
        /// </summary>
        private void Update_U61_Background()
        {
            if (_prop_U61_Init != null && _prop_U61_CommErr != null)
            {
                if (_prop_U61_Init.ValueInteger != _prop_U61_Init.IntegerFaultMinValue
                    || _prop_U61_Init.ValueInteger != _prop_U61_Init.IntegerFaultMaxValue)
                {
                    BoxU61.Fill = InitFailed;
                    return;
                }
                BoxU61.Fill = _prop_U61_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU61.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U61_Init;
        /// <summary>
        /// Init setter for U61; the same entry twice is a no-op.
        /// </summary>
        private DiagnosticsEntry prop_U61_Init
        {
            set
            {
                if (_prop_U61_Init == value) return;
                if (_prop_U61_Init != null)
                {
                    _prop_U61_Init.PropertyChanged -= _prop_U61_Init_PropertyChanged;
                }
                _prop_U61_Init = value;
                if (_prop_U61_Init != null)
                {
                    _prop_U61_Init.PropertyChanged += _prop_U61_Init_PropertyChanged;
                    // Called with "ValueInteger" so the tick reflects the current value.
                    _prop_U61_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    Update_U61_Background();
                    U61_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U61_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U61_InitOk.IsChecked = _prop_U61_Init.ValueInteger == _prop_U61_Init.IntegerFaultMinValue
                    && _prop_U61_Init.ValueInteger == _prop_U61_Init.IntegerFaultMaxValue;
                // The tick and the box both change on this one notification, so they stay in step.
                Update_U61_Background();
            }
        }

        private DiagnosticsEntry _prop_U61_CommErr;
        /// <summary>
        /// Error setter for U61.
        /// </summary>
        private DiagnosticsEntry prop_U61_CommErr
        {
            set
            {
                if (_prop_U61_CommErr == value) return;
                if (_prop_U61_CommErr != null)
                {
                    _prop_U61_CommErr.PropertyChanged -= _prop_U61_CommErr_PropertyChanged;
                }
                _prop_U61_CommErr = value;
                if (_prop_U61_CommErr != null)
                {
                    _prop_U61_CommErr.PropertyChanged += _prop_U61_CommErr_PropertyChanged;
                    // Called with "Value" so the count shows at binding.
                    _prop_U61_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U61_Background();
                    U61_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U61_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count text, then recompute.
                U61_ComErrors.Text = _prop_U61_CommErr.Value;
                Update_U61_Background();
            }
        }








        /// <summary>
        /// U74 is fed by option indices named differently from the other expanders in Diag_Added,
        /// but its box rule is the same.
        /// </summary>
        private void Update_U74_Background()
        {
            if (_prop_U74_Init != null && _prop_U74_CommErr != null)
            {
                if (_prop_U74_Init.ValueInteger != _prop_U74_Init.IntegerFaultMinValue
                    || _prop_U74_Init.ValueInteger != _prop_U74_Init.IntegerFaultMaxValue)
                {
                    BoxU74.Fill = InitFailed;
                    return;
                }
                BoxU74.Fill = _prop_U74_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU74.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U74_Init;
        /// <summary>
        /// Init setter for U74.
        /// </summary>
        private DiagnosticsEntry prop_U74_Init
        {
            set
            {
                if (_prop_U74_Init == value) return;
                if (_prop_U74_Init != null)
                {
                    _prop_U74_Init.PropertyChanged -= _prop_U74_Init_PropertyChanged;
                }
                _prop_U74_Init = value;
                if (_prop_U74_Init != null)
                {
                    _prop_U74_Init.PropertyChanged += _prop_U74_Init_PropertyChanged;
                    _prop_U74_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU74 red and clears its tick.
                    Update_U74_Background();
                    U74_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U74_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U74_InitOk.IsChecked = _prop_U74_Init.ValueInteger == _prop_U74_Init.IntegerFaultMinValue
                    && _prop_U74_Init.ValueInteger == _prop_U74_Init.IntegerFaultMaxValue;
                Update_U74_Background();
            }
        }

        private DiagnosticsEntry _prop_U74_CommErr;
        /// <summary>
        /// Error setter for U74.
        /// </summary>
        private DiagnosticsEntry prop_U74_CommErr
        {
            set
            {
                if (_prop_U74_CommErr == value) return;
                if (_prop_U74_CommErr != null)
                {
                    _prop_U74_CommErr.PropertyChanged -= _prop_U74_CommErr_PropertyChanged;
                }
                _prop_U74_CommErr = value;
                if (_prop_U74_CommErr != null)
                {
                    _prop_U74_CommErr.PropertyChanged += _prop_U74_CommErr_PropertyChanged;
                    _prop_U74_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U74_Background();
                    // Unbinding shows "Unkn".
                    U74_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U74_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count, then recompute.
                U74_ComErrors.Text = _prop_U74_CommErr.Value;
                Update_U74_Background();
            }
        }






        /// <summary>
        /// Example: limits 0 and 0 with init 0 and error "0" paint BoxU101 green.
        /// </summary>
        private void Update_U101_Background()
        {
            if (_prop_U101_Init != null && _prop_U101_CommErr != null)
            {
                if (_prop_U101_Init.ValueInteger != _prop_U101_Init.IntegerFaultMinValue
                    || _prop_U101_Init.ValueInteger != _prop_U101_Init.IntegerFaultMaxValue)
                {
                    BoxU101.Fill = InitFailed;
                    return;
                }
                BoxU101.Fill = _prop_U101_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU101.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U101_Init;
        /// <summary>
        /// Init setter for U101.
        /// </summary>
        private DiagnosticsEntry prop_U101_Init
        {
            set
            {
                if (_prop_U101_Init == value) return;
                if (_prop_U101_Init != null)
                {
                    _prop_U101_Init.PropertyChanged -= _prop_U101_Init_PropertyChanged;
                }
                _prop_U101_Init = value;
                if (_prop_U101_Init != null)
                {
                    _prop_U101_Init.PropertyChanged += _prop_U101_Init_PropertyChanged;
                    _prop_U101_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU101 red.
                    Update_U101_Background();
                    U101_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U101_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U101_InitOk.IsChecked = _prop_U101_Init.ValueInteger == _prop_U101_Init.IntegerFaultMinValue
                    && _prop_U101_Init.ValueInteger == _prop_U101_Init.IntegerFaultMaxValue;
                Update_U101_Background();
            }
        }

        private DiagnosticsEntry _prop_U101_CommErr;
        /// <summary>
        /// Error setter for U101.
        /// </summary>
        private DiagnosticsEntry prop_U101_CommErr
        {
            set
            {
                if (_prop_U101_CommErr == value) return;
                if (_prop_U101_CommErr != null)
                {
                    _prop_U101_CommErr.PropertyChanged -= _prop_U101_CommErr_PropertyChanged;
                }
                _prop_U101_CommErr = value;
                if (_prop_U101_CommErr != null)
                {
                    _prop_U101_CommErr.PropertyChanged += _prop_U101_CommErr_PropertyChanged;
                    _prop_U101_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U101_Background();
                    U101_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U101_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count, then recompute.
                U101_ComErrors.Text = _prop_U101_CommErr.Value;
                Update_U101_Background();
            }
        }









        /// <summary>
        /// Box colour for U98, the LM92 temperature sensor. Init and error state are combined with
        /// the temperature limits. A missing init, error or temperature entry is a fault; an error
        /// count other than "0" or a temperature above the warning limit is a warning. The fault
        /// check runs first.
        /// </summary>
        private void Update_U98_Background()
        {
            bool bFault = false;
            bool bWarn = false;

            // Init and error use if/else, so a failed init hides the error count; the temperature
            // is checked independently afterwards.
            if (_prop_U98_Init != null && _prop_U98_CommErr != null)
            {
                if (_prop_U98_Init.ValueInteger != _prop_U98_Init.IntegerFaultMinValue
                    || _prop_U98_Init.ValueInteger != _prop_U98_Init.IntegerFaultMaxValue)
                {
                    bFault = true;
                }
                else
                {
                    // The error count only matters when the init check passed, and then only as a
                    // warning.
                    if (_prop_U98_CommErr.Value != "0")
                    {
                        bWarn = true;
                    }
                }
            }
            else
            {
                bFault = true;
            }

            if (_prop_U98_temp != null)
            {
                // Example: warning max 50, fault max 60 and a reading of 55 set a warning; a
                // non-zero error count at the same time keeps the box amber.
                if (_prop_U98_temp.ValueInteger > _prop_U98_temp.IntegerFaultMaxValue)
                {
                    bFault = true;
                }
                else if (_prop_U98_temp.ValueInteger > _prop_U98_temp.IntegerWarningMaxValue)
                {
                    bWarn = true;
                }
            }
            else
            {
                // A missing temperature entry is a fault here, as it is for the MCU temperature.
                bFault = true;
            }


            // The early returns pick exactly one brush: fault, then warning, then OK.
            if (bFault)
            {
                BoxU98.Fill = InitFailed;
                return;
            }
            else if (bWarn)
            {
                BoxU98.Fill = InitWarning;
                return;
            }
            BoxU98.Fill = InitOK;
        }
        private DiagnosticsEntry _prop_U98_Init;
        /// <summary>
        /// Init setter for U98.
        /// </summary>
        private DiagnosticsEntry prop_U98_Init
        {
            set
            {
                if (_prop_U98_Init == value) return;
                if (_prop_U98_Init != null)
                {
                    _prop_U98_Init.PropertyChanged -= _prop_U98_Init_PropertyChanged;
                }
                _prop_U98_Init = value;
                if (_prop_U98_Init != null)
                {
                    _prop_U98_Init.PropertyChanged += _prop_U98_Init_PropertyChanged;
                    _prop_U98_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding recomputes BoxU98, which is then red because the init entry is
                    // missing.
                    Update_U98_Background();
                    U98_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U98_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                // Same both-limits rule as the other init ticks.
                U98_InitOk.IsChecked = _prop_U98_Init.ValueInteger == _prop_U98_Init.IntegerFaultMinValue
                    && _prop_U98_Init.ValueInteger == _prop_U98_Init.IntegerFaultMaxValue;
                Update_U98_Background();
            }
        }



     
        private DiagnosticsEntry _prop_U98_CommErr;
        /// <summary>
        /// Error setter for U98.
        /// </summary>
        private DiagnosticsEntry prop_U98_CommErr
        {
            set
            {
                if (_prop_U98_CommErr == value) return;
                if (_prop_U98_CommErr != null)
                {
                    _prop_U98_CommErr.PropertyChanged -= _prop_U98_CommErr_PropertyChanged;
                }
                _prop_U98_CommErr = value;
                if (_prop_U98_CommErr != null)
                {
                    _prop_U98_CommErr.PropertyChanged += _prop_U98_CommErr_PropertyChanged;
                    _prop_U98_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U98_Background();
                    // Unbinding shows "Unkn" and turns BoxU98 red.
                    U98_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U98_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw error text, then a full U98 recompute that also re-checks the temperature.
                U98_ComErrors.Text = _prop_U98_CommErr.Value;
                Update_U98_Background();
            }
        }






        private DiagnosticsEntry _prop_U98_temp;
        /// <summary>
        /// Temperature setter for U98; the same entry twice is a no-op.
        /// </summary>
        private DiagnosticsEntry prop_U98_temp
        {
            set
            {
                if (_prop_U98_temp == value) return;
                if (_prop_U98_temp != null)
                {
                    _prop_U98_temp.PropertyChanged -= _prop_U98_temp_PropertyChanged;
                }
                _prop_U98_temp = value;
                if (_prop_U98_temp != null)
                {
                    _prop_U98_temp.PropertyChanged += _prop_U98_temp_PropertyChanged;
                    // Temperature entries are triggered with "ValueIntegerFormated", the display
                    // string, rather than the raw integer.
                    _prop_U98_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    U98_Temperature.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Reacts to the formatted text and to the two upper limits; a notification naming only the
        /// raw integer is ignored here.
        /// </summary>
        void _prop_U98_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                // The displayed text is the entry's own formatted string, not one built here.
                U98_Temperature.Text = _prop_U98_temp.ValueIntegerFormated;
                Update_U98_Background();
            }
            // A change to a limit alone repaints the box without changing the displayed text.
            if (e.PropertyName == "IntegerWarningMaxValue"
                || e.PropertyName == "IntegerFaultMaxValue")
            {
                Update_U98_Background();
            }
        }




        private DiagnosticsEntry _prop_U69_temp;
        /// <summary>
        /// MCU temperature setter; unlike U98 this temperature has no init or error entry of its
        /// own.
        /// </summary>
        private DiagnosticsEntry prop_U69_temp
        {
            set
            {
                if (_prop_U69_temp == value) return;
                if (_prop_U69_temp != null)
                {
                    _prop_U69_temp.PropertyChanged -= _prop_U69_temp_PropertyChanged;
                }
                _prop_U69_temp = value;
                if (_prop_U69_temp != null)
                {
                    _prop_U69_temp.PropertyChanged += _prop_U69_temp_PropertyChanged;
                    // Called with the formatted-value name so the text and MCU box reflect the
                    // current reading.
                    _prop_U69_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    // Unbinding shows "Unkn".
                    STM32_Temp.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// The MCU temperature feeds the shared MCU box rather than a box of its own.
        /// </summary>
        void _prop_U69_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                STM32_Temp.Text = _prop_U69_temp.ValueIntegerFormated;
                Update_MCU_BackGround();
            }
            // Limit changes recompute the MCU box without touching the text.
            if (e.PropertyName == "IntegerFaultMaxValue"
                || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_MCU_BackGround();
            }
        }









        /// <summary>
        /// Example: init 2 with fault limits 1 and 1 paints BoxU73 red whatever the error count
        /// says.
        /// </summary>
        private void Update_U73_Background()
        {
            if (_prop_U73_Init != null && _prop_U73_CommErr != null)
            {
                if (_prop_U73_Init.ValueInteger != _prop_U73_Init.IntegerFaultMinValue
                    || _prop_U73_Init.ValueInteger != _prop_U73_Init.IntegerFaultMaxValue)
                {
                    BoxU73.Fill = InitFailed;
                    return;
                }
                BoxU73.Fill = _prop_U73_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU73.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U73_Init;
        /// <summary>
        /// Init setter for U73.
        /// </summary>
        private DiagnosticsEntry prop_U73_Init
        {
            set
            {
                if (_prop_U73_Init == value) return;
                if (_prop_U73_Init != null)
                {
                    _prop_U73_Init.PropertyChanged -= _prop_U73_Init_PropertyChanged;
                }
                _prop_U73_Init = value;
                if (_prop_U73_Init != null)
                {
                    _prop_U73_Init.PropertyChanged += _prop_U73_Init_PropertyChanged;
                    _prop_U73_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU73 red and clears its tick.
                    Update_U73_Background();
                    U73_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U73_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U73_InitOk.IsChecked = _prop_U73_Init.ValueInteger == _prop_U73_Init.IntegerFaultMinValue
                    && _prop_U73_Init.ValueInteger == _prop_U73_Init.IntegerFaultMaxValue;
                Update_U73_Background();
            }
        }

        private DiagnosticsEntry _prop_U73_CommErr;
        /// <summary>
        /// Error setter for U73.
        /// </summary>
        private DiagnosticsEntry prop_U73_CommErr
        {
            set
            {
                if (_prop_U73_CommErr == value) return;
                if (_prop_U73_CommErr != null)
                {
                    _prop_U73_CommErr.PropertyChanged -= _prop_U73_CommErr_PropertyChanged;
                }
                _prop_U73_CommErr = value;
                if (_prop_U73_CommErr != null)
                {
                    _prop_U73_CommErr.PropertyChanged += _prop_U73_CommErr_PropertyChanged;
                    _prop_U73_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // Unbinding shows "Unkn".
                    Update_U73_Background();
                    U73_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U73_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count, then recompute.
                U73_ComErrors.Text = _prop_U73_CommErr.Value;
                Update_U73_Background();
            }
        }








        /// <summary>
        /// U47 follows the same rule as the other single-box chips, painting BoxU47.
        /// </summary>
        private void Update_U47_Background()
        {
            if (_prop_U47_Init != null && _prop_U47_CommErr != null)
            {
                if (_prop_U47_Init.ValueInteger != _prop_U47_Init.IntegerFaultMinValue
                    || _prop_U47_Init.ValueInteger != _prop_U47_Init.IntegerFaultMaxValue)
                {
                    BoxU47.Fill = InitFailed;
                    return;
                }
                BoxU47.Fill = _prop_U47_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU47.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U47_Init;
        /// <summary>
        /// Init setter for U47.
        /// </summary>
        private DiagnosticsEntry prop_U47_Init
        {
            set
            {
                if (_prop_U47_Init == value) return;
                if (_prop_U47_Init != null)
                {
                    _prop_U47_Init.PropertyChanged -= _prop_U47_Init_PropertyChanged;
                }
                _prop_U47_Init = value;
                if (_prop_U47_Init != null)
                {
                    _prop_U47_Init.PropertyChanged += _prop_U47_Init_PropertyChanged;
                    _prop_U47_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU47 red.
                    Update_U47_Background();
                    U47_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U47_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U47_InitOk.IsChecked = _prop_U47_Init.ValueInteger == _prop_U47_Init.IntegerFaultMinValue
                    && _prop_U47_Init.ValueInteger == _prop_U47_Init.IntegerFaultMaxValue;
                Update_U47_Background();
            }
        }

        private DiagnosticsEntry _prop_U47_CommErr;
        /// <summary>
        /// Error setter for U47.
        /// </summary>
        private DiagnosticsEntry prop_U47_CommErr
        {
            set
            {
                if (_prop_U47_CommErr == value) return;
                if (_prop_U47_CommErr != null)
                {
                    _prop_U47_CommErr.PropertyChanged -= _prop_U47_CommErr_PropertyChanged;
                }
                _prop_U47_CommErr = value;
                if (_prop_U47_CommErr != null)
                {
                    _prop_U47_CommErr.PropertyChanged += _prop_U47_CommErr_PropertyChanged;
                    _prop_U47_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // Unbinding shows "Unkn".
                    Update_U47_Background();
                    U47_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U47_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count, then recompute.
                U47_ComErrors.Text = _prop_U47_CommErr.Value;
                Update_U47_Background();
            }
        }








        /// <summary>
        /// Same rule again, painting BoxU83 from the U83 init and error entries.
        /// </summary>
        private void Update_U83_Background()
        {
            if (_prop_U83_Init != null && _prop_U83_CommErr != null)
            {
                if (_prop_U83_Init.ValueInteger != _prop_U83_Init.IntegerFaultMinValue
                    || _prop_U83_Init.ValueInteger != _prop_U83_Init.IntegerFaultMaxValue)
                {
                    BoxU83.Fill = InitFailed;
                    return;
                }
                BoxU83.Fill = _prop_U83_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU83.Fill = InitFailed;
            }
        }
        private DiagnosticsEntry _prop_U83_Init;
        /// <summary>
        /// Init setter for U83.
        /// </summary>
        private DiagnosticsEntry prop_U83_Init
        {
            set
            {
                if (_prop_U83_Init == value) return;
                if (_prop_U83_Init != null)
                {
                    _prop_U83_Init.PropertyChanged -= _prop_U83_Init_PropertyChanged;
                }
                _prop_U83_Init = value;
                if (_prop_U83_Init != null)
                {
                    _prop_U83_Init.PropertyChanged += _prop_U83_Init_PropertyChanged;
                    _prop_U83_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Unbinding turns BoxU83 red.
                    Update_U83_Background();
                    U83_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U83_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U83_InitOk.IsChecked = _prop_U83_Init.ValueInteger == _prop_U83_Init.IntegerFaultMinValue
                    && _prop_U83_Init.ValueInteger == _prop_U83_Init.IntegerFaultMaxValue;
                Update_U83_Background();
            }
        }

        private DiagnosticsEntry _prop_U83_CommErr;
        /// <summary>
        /// Error setter for U83.
        /// </summary>
        private DiagnosticsEntry prop_U83_CommErr
        {
            set
            {
                if (_prop_U83_CommErr == value) return;
                if (_prop_U83_CommErr != null)
                {
                    _prop_U83_CommErr.PropertyChanged -= _prop_U83_CommErr_PropertyChanged;
                }
                _prop_U83_CommErr = value;
                if (_prop_U83_CommErr != null)
                {
                    _prop_U83_CommErr.PropertyChanged += _prop_U83_CommErr_PropertyChanged;
                    _prop_U83_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U83_Background();
                    // Unbinding shows "Unkn".
                    U83_ComErrors.Text = "Unkn";
                }
            }
        }
        void _prop_U83_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw count, then recompute.
                U83_ComErrors.Text = _prop_U83_CommErr.Value;
                Update_U83_Background();
            }
        }






        private DiagnosticsEntry _prop_Fan1;
        /// <summary>
        /// Fan 1 speed entry setter; rebinding the same entry is a no-op.
        /// </summary>
        private DiagnosticsEntry prop_Fan1
        {
            set
            {
                if (_prop_Fan1 == value) return;
                if (_prop_Fan1 != null)
                {
                    _prop_Fan1.PropertyChanged -= _prop_Fan1_PropertyChanged;
                }
                _prop_Fan1 = value;
                if (_prop_Fan1 != null)
                {
                    _prop_Fan1.PropertyChanged += _prop_Fan1_PropertyChanged;
                    // Called with "ValueInteger" so the speed and colour show at binding.
                    _prop_Fan1_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    FanSpeed_Main1.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Fan boxes compare against minimum limits, because a fan that is too slow is the failure
        /// case. Below the fault minimum is red, below the warning minimum is amber, otherwise
        /// green. A change to either limit also repaints the box.
        /// </summary>
        void _prop_Fan1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger"
                || e.PropertyName == "IntegerFaultMinValue"
                || e.PropertyName == "IntegerWarningMinValue")
            {
                // The speed is shown as the raw integer with no unit.
                this.FanSpeed_Main1.Text = _prop_Fan1.ValueInteger.ToString();

                // Example: with fault min 500 and warning min 1000, a speed of 400 paints red, 800
                // amber and 1200 green.
                if (_prop_Fan1.ValueInteger < _prop_Fan1.IntegerFaultMinValue)
                {
                    BoxFanMain1.Fill = InitFailed;
                }
                else if (_prop_Fan1.ValueInteger < _prop_Fan1.IntegerWarningMinValue)
                {
                    BoxFanMain1.Fill = InitWarning;
                }
                else
                {
                    BoxFanMain1.Fill = InitOK;
                }
            }
        }



        private DiagnosticsEntry _prop_Fan2;
        /// <summary>
        /// Fan 2 setter, same pattern as Fan 1.
        /// </summary>
        private DiagnosticsEntry prop_Fan2
        {
            set
            {
                if (_prop_Fan2 == value) return;
                if (_prop_Fan2 != null)
                {
                    _prop_Fan2.PropertyChanged -= _prop_Fan2_PropertyChanged;
                }
                _prop_Fan2 = value;
                if (_prop_Fan2 != null)
                {
                    _prop_Fan2.PropertyChanged += _prop_Fan2_PropertyChanged;
                    _prop_Fan2_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    FanSpeed_Main2.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Same minimum-limit rule as Fan 1, writing FanSpeed_Main2 and BoxFanMain2.
        /// </summary>
        void _prop_Fan2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger"
                || e.PropertyName == "IntegerFaultMinValue"
                || e.PropertyName == "IntegerWarningMinValue")
            {
                this.FanSpeed_Main2.Text = _prop_Fan2.ValueInteger.ToString();

                if (_prop_Fan2.ValueInteger < _prop_Fan2.IntegerFaultMinValue)
                {
                    BoxFanMain2.Fill = InitFailed;
                }
                else if (_prop_Fan2.ValueInteger < _prop_Fan2.IntegerWarningMinValue)
                {
                    BoxFanMain2.Fill = InitWarning;
                }
                else
                {
                    BoxFanMain2.Fill = InitOK;
                }
            }
        }


        private DiagnosticsEntry _prop_Fan3;
        /// <summary>
        /// Fan 3 setter.
        /// </summary>
        private DiagnosticsEntry prop_Fan3
        {
            set
            {
                if (_prop_Fan3 == value) return;
                if (_prop_Fan3 != null)
                {
                    _prop_Fan3.PropertyChanged -= _prop_Fan3_PropertyChanged;
                }
                _prop_Fan3 = value;
                if (_prop_Fan3 != null)
                {
                    _prop_Fan3.PropertyChanged += _prop_Fan3_PropertyChanged;
                    _prop_Fan3_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    FanSpeed_Main3.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Same rule, writing the third main fan row.
        /// </summary>
        void _prop_Fan3_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger"
                || e.PropertyName == "IntegerFaultMinValue"
                || e.PropertyName == "IntegerWarningMinValue")
            {
                this.FanSpeed_Main3.Text = _prop_Fan3.ValueInteger.ToString();

                if (_prop_Fan3.ValueInteger < _prop_Fan3.IntegerFaultMinValue)
                {
                    BoxFanMain3.Fill = InitFailed;
                }
                else if (_prop_Fan3.ValueInteger < _prop_Fan3.IntegerWarningMinValue)
                {
                    BoxFanMain3.Fill = InitWarning;
                }
                else
                {
                    BoxFanMain3.Fill = InitOK;
                }
            }
        }


        private DiagnosticsEntry _prop_Fan4;
        /// <summary>
        /// Fan 4 setter.
        /// </summary>
        private DiagnosticsEntry prop_Fan4
        {
            set
            {
                if (_prop_Fan4 == value) return;
                if (_prop_Fan4 != null)
                {
                    _prop_Fan4.PropertyChanged -= _prop_Fan4_PropertyChanged;
                }
                _prop_Fan4 = value;
                if (_prop_Fan4 != null)
                {
                    _prop_Fan4.PropertyChanged += _prop_Fan4_PropertyChanged;
                    _prop_Fan4_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    FanSpeed_Main4.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Same rule for the fourth main fan row.
        /// </summary>
        void _prop_Fan4_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger"
                || e.PropertyName == "IntegerFaultMinValue"
                || e.PropertyName == "IntegerWarningMinValue")
            {
                this.FanSpeed_Main4.Text = _prop_Fan4.ValueInteger.ToString();

                if (_prop_Fan4.ValueInteger < _prop_Fan4.IntegerFaultMinValue)
                {
                    BoxFanMain4.Fill = InitFailed;
                }
                else if (_prop_Fan4.ValueInteger < _prop_Fan4.IntegerWarningMinValue)
                {
                    BoxFanMain4.Fill = InitWarning;
                }
                else
                {
                    BoxFanMain4.Fill = InitOK;
                }
            }
        }




        private DiagnosticsEntry _prop_Fan5;
        /// <summary>
        /// Fan 5 setter.
        /// </summary>
        private DiagnosticsEntry prop_Fan5
        {
            set
            {
                if (_prop_Fan5 == value) return;
                if (_prop_Fan5 != null)
                {
                    _prop_Fan5.PropertyChanged -= _prop_Fan5_PropertyChanged;
                }
                _prop_Fan5 = value;
                if (_prop_Fan5 != null)
                {
                    _prop_Fan5.PropertyChanged += _prop_Fan5_PropertyChanged;
                    _prop_Fan5_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // Fan5 drives the matrix fan row on screen, not a fifth main fan.
                    FanSpeed_Matrix1.Text = "Unkn";
                }
            }
        }
        /// <summary>
        /// Same minimum-limit rule, painting BoxFanMatrix1.
        /// </summary>
        void _prop_Fan5_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger"
                || e.PropertyName == "IntegerFaultMinValue"
                || e.PropertyName == "IntegerWarningMinValue")
            {
                this.FanSpeed_Matrix1.Text = _prop_Fan5.ValueInteger.ToString();

                if (_prop_Fan5.ValueInteger < _prop_Fan5.IntegerFaultMinValue)
                {
                    BoxFanMatrix1.Fill = InitFailed;
                }
                else if (_prop_Fan5.ValueInteger < _prop_Fan5.IntegerWarningMinValue)
                {
                    BoxFanMatrix1.Fill = InitWarning;
                }
                else
                {
                    BoxFanMatrix1.Fill = InitOK;
                }
            }
        }

     
        /// <summary>
        /// Matrix chip box. A missing init or error entry, or a chip id of "Unknown", is a fault. A
        /// missing temperature entry for any of the four corners is only a warning. A non-zero
        /// error count is a warning and is shown in bold.
        /// </summary>
        private void Update_U37_Background()
        {
            bool bFault = false;
            bool bWarn = false;

            // Both U37 entries must be bound before either is read; a missing one is a fault.
            if (_prop_U37_Init != null && _prop_U37_CommErr != null)
            {
                if (_prop_U37_Init.ValueInteger != _prop_U37_Init.IntegerFaultMinValue
                    || _prop_U37_Init.ValueInteger != _prop_U37_Init.IntegerFaultMaxValue)
                {
                    bFault = true;
                }
                // The error count is checked even when the init check already failed, so its bold
                // weight stays current.
                if (_prop_U37_CommErr.Value != "0")
                {
                    U37_ComErrors.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    U37_ComErrors.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                bFault = true;
            }

            // Depends on the chip-code handler, which writes exactly "Unknown" when the register
            // is empty.
            if (this.U37_ChipId.Text == "Unknown")
            {
                // Bold marks the label that caused the fault; it returns to normal at a later
                // recompute once the chip code handler has written a non-empty value.
                this.U37_ChipId.FontWeight = FontWeights.Bold;
                bFault = true;
            }
            else
            {
                this.U37_ChipId.FontWeight = FontWeights.Normal;
            }


            // Each corner is tested on its own and sets only its own label's weight, while any one
            // corner can raise the whole box.
            if (_prop_U37_BR_temp != null)
            {
                // Example: with warning max 80 and fault max 95, a reading of 90 bolds this corner
                // and gives a warning; 100 gives a fault.
                if (_prop_U37_BR_temp.ValueInteger > _prop_U37_BR_temp.IntegerFaultMaxValue)
                {
                    this.Matrix_TempBR.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else if (_prop_U37_BR_temp.ValueInteger > _prop_U37_BR_temp.IntegerWarningMaxValue)
                {
                    this.Matrix_TempBR.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    this.Matrix_TempBR.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                this.Matrix_TempBR.FontWeight = FontWeights.Bold;
                bWarn = true;
            }

            if (_prop_U37_BL_temp != null)
            {
                if (_prop_U37_BL_temp.ValueInteger > _prop_U37_BL_temp.IntegerFaultMaxValue)
                {
                    this.Matrix_TempBL.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else if (_prop_U37_BL_temp.ValueInteger > _prop_U37_BL_temp.IntegerWarningMaxValue)
                {
                    this.Matrix_TempBL.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    this.Matrix_TempBL.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                this.Matrix_TempBL.FontWeight = FontWeights.Bold;
                bWarn = true;
            }


            if (_prop_U37_TR_temp != null)
            {
                if (_prop_U37_TR_temp.ValueInteger > _prop_U37_TR_temp.IntegerFaultMaxValue)
                {
                    this.Matrix_TempTR.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else if (_prop_U37_TR_temp.ValueInteger > _prop_U37_TR_temp.IntegerWarningMaxValue)
                {
                    this.Matrix_TempTR.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    this.Matrix_TempTR.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                this.Matrix_TempTR.FontWeight = FontWeights.Bold;
                bWarn = true;
            }

            if (_prop_U37_TL_temp != null)
            {
                if (_prop_U37_TL_temp.ValueInteger > _prop_U37_TL_temp.IntegerFaultMaxValue)
                {
                    this.Matrix_TempTL.FontWeight = FontWeights.Bold;
                    bFault = true;
                }
                else if (_prop_U37_TL_temp.ValueInteger > _prop_U37_TL_temp.IntegerWarningMaxValue)
                {
                    this.Matrix_TempTL.FontWeight = FontWeights.Bold;
                    bWarn = true;
                }
                else
                {
                    this.Matrix_TempTL.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                this.Matrix_TempTL.FontWeight = FontWeights.Bold;
                bWarn = true;
            }


         


            // Fault beats warning; all four corners, the chip id and both entries must pass for
            // green.
            if (bFault)
            {
                this.BoxU37.Fill = InitFailed;
            }
            else if (bWarn)
            {
                this.BoxU37.Fill = InitWarning;
            }
            else
            {
                this.BoxU37.Fill = InitOK;
            }
        }
        private DiagnosticsEntry _prop_U37_Init;
        /// <summary>
        /// Init setter for the matrix chip.
        /// </summary>
        private DiagnosticsEntry prop_U37_Init
        {
            set
            {
                if (_prop_U37_Init == value) return;
                if (_prop_U37_Init != null)
                {
                    _prop_U37_Init.PropertyChanged -= _prop_U37_Init_PropertyChanged;
                }
                _prop_U37_Init = value;
                if (_prop_U37_Init != null)
                {
                    _prop_U37_Init.PropertyChanged += _prop_U37_Init_PropertyChanged;
                    _prop_U37_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    Update_U37_Background();
                    // Unbinding recomputes BoxU37 as red and clears the tick.
                    U37_InitOk.IsChecked = false;
                }
            }
        }
        void _prop_U37_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U37_InitOk.IsChecked = _prop_U37_Init.ValueInteger == _prop_U37_Init.IntegerFaultMinValue
                    && _prop_U37_Init.ValueInteger == _prop_U37_Init.IntegerFaultMaxValue;
                Update_U37_Background();
            }
        }

        private DiagnosticsEntry _prop_U37_CommErr;
        /// <summary>
        /// Error setter for the matrix chip.
        /// </summary>
        private DiagnosticsEntry prop_U37_CommErr
        {
            set
            {
                if (_prop_U37_CommErr == value) return;
                if (_prop_U37_CommErr != null)
                {
                    _prop_U37_CommErr.PropertyChanged -= _prop_U37_CommErr_PropertyChanged;
                }
                _prop_U37_CommErr = value;
                if (_prop_U37_CommErr != null)
                {
                    _prop_U37_CommErr.PropertyChanged += _prop_U37_CommErr_PropertyChanged;
                    _prop_U37_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U37_Background();
                    // The matrix error text resets to "Unknown", not "Unkn" as on the other chips.
                    U37_ComErrors.Text = "Unknown";
                }
            }
        }
        void _prop_U37_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // The raw text is shown, then the whole matrix box is recomputed, which also sets
                // this label's bold weight.
                U37_ComErrors.Text = _prop_U37_CommErr.Value;
                Update_U37_Background();
            }
        }


        private DiagnosticsEntry _prop_U37_TL_temp;
        /// <summary>
        /// Top-left corner setter; the same entry twice is a no-op.
        /// </summary>
        private DiagnosticsEntry prop_U37_TL_temp
        {
            set
            {
                if (_prop_U37_TL_temp == value) return;
                if (_prop_U37_TL_temp != null)
                {
                    _prop_U37_TL_temp.PropertyChanged -= _prop_U37_TL_temp_PropertyChanged;
                }
                _prop_U37_TL_temp = value;
                if (_prop_U37_TL_temp != null)
                {
                    _prop_U37_TL_temp.PropertyChanged += _prop_U37_TL_temp_PropertyChanged;
                    _prop_U37_TL_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    Matrix_TempTL.Text = "Unknown";
                }
            }
        }
        /// <summary>
        /// Handles the formatted text and both upper limits; each path recomputes the whole matrix
        /// box, since all four corners share it.
        /// </summary>
        void _prop_U37_TL_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                Matrix_TempTL.Text = _prop_U37_TL_temp.ValueIntegerFormated;
                Update_U37_Background();
            }
            if (e.PropertyName == "IntegerFaultMaxValue"
                || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_U37_Background();
            }
        }

        private DiagnosticsEntry _prop_U37_TR_temp;
        /// <summary>
        /// Top-right corner setter.
        /// </summary>
        private DiagnosticsEntry prop_U37_TR_temp
        {
            set
            {
                if (_prop_U37_TR_temp == value) return;
                if (_prop_U37_TR_temp != null)
                {
                    _prop_U37_TR_temp.PropertyChanged -= _prop_U37_TR_temp_PropertyChanged;
                }
                _prop_U37_TR_temp = value;
                if (_prop_U37_TR_temp != null)
                {
                    _prop_U37_TR_temp.PropertyChanged += _prop_U37_TR_temp_PropertyChanged;
                    _prop_U37_TR_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    Matrix_TempTR.Text = "Unknown";
                }
            }
        }
        /// <summary>
        /// Same handling for the top-right corner.
        /// </summary>
        void _prop_U37_TR_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                Matrix_TempTR.Text = _prop_U37_TR_temp.ValueIntegerFormated;
                Update_U37_Background();
            }
            if (e.PropertyName == "IntegerFaultMaxValue"
                || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_U37_Background();
            }
        }

        private DiagnosticsEntry _prop_U37_BL_temp;
        /// <summary>
        /// Bottom-left corner setter.
        /// </summary>
        private DiagnosticsEntry prop_U37_BL_temp
        {
            set
            {
                if (_prop_U37_BL_temp == value) return;
                if (_prop_U37_BL_temp != null)
                {
                    _prop_U37_BL_temp.PropertyChanged -= _prop_U37_BL_temp_PropertyChanged;
                }
                _prop_U37_BL_temp = value;
                if (_prop_U37_BL_temp != null)
                {
                    _prop_U37_BL_temp.PropertyChanged += _prop_U37_BL_temp_PropertyChanged;
                    _prop_U37_BL_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    Matrix_TempBL.Text = "Unknown";
                }
            }
        }
        /// <summary>
        /// Same handling for the bottom-left corner.
        /// </summary>
        void _prop_U37_BL_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                Matrix_TempBL.Text = _prop_U37_BL_temp.ValueIntegerFormated;
                Update_U37_Background();
            }
            if (e.PropertyName == "IntegerFaultMaxValue"
                || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_U37_Background();
            }
        }

        private DiagnosticsEntry _prop_U37_BR_temp;
        /// <summary>
        /// Bottom-right corner setter.
        /// </summary>
        private DiagnosticsEntry prop_U37_BR_temp
        {
            set
            {
                if (_prop_U37_BR_temp == value) return;
                if (_prop_U37_BR_temp != null)
                {
                    _prop_U37_BR_temp.PropertyChanged -= _prop_U37_BR_temp_PropertyChanged;
                }
                _prop_U37_BR_temp = value;
                if (_prop_U37_BR_temp != null)
                {
                    _prop_U37_BR_temp.PropertyChanged += _prop_U37_BR_temp_PropertyChanged;
                    _prop_U37_BR_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    Matrix_TempBR.Text = "Unknown";
                }
            }
        }
        /// <summary>
        /// Same handling for the bottom-right corner.
        /// </summary>
        void _prop_U37_BR_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                Matrix_TempBR.Text = _prop_U37_BR_temp.ValueIntegerFormated;
                Update_U37_Background();
            }
            if (e.PropertyName == "IntegerFaultMaxValue"
                || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_U37_Background();
            }
        }






        private DiagnosticsEntry _prop_SPI1_CommErr;
        /// <summary>
        /// SPI1 error counter setter; it has no box of its own and feeds the MCU box.
        /// </summary>
        private DiagnosticsEntry prop_SPI1_CommErr
        {
            set
            {
                if (_prop_SPI1_CommErr == value) return;
                if (_prop_SPI1_CommErr != null)
                {
                    _prop_SPI1_CommErr.PropertyChanged -= _prop_SPI1_CommErr_PropertyChanged;
                }
                _prop_SPI1_CommErr = value;
                if (_prop_SPI1_CommErr != null)
                {
                    _prop_SPI1_CommErr.PropertyChanged += _prop_SPI1_CommErr_PropertyChanged;
                    _prop_SPI1_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    // The counter text shows "Unknown"; the MCU check counts the missing entry as
                    // a fault when it next runs.
                    SPI1_ErrorCount.Text = "Unknown";
                }
            }
        }
        void _prop_SPI1_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Raw text, then the MCU box recompute that compares it with "0".
                SPI1_ErrorCount.Text = _prop_SPI1_CommErr.Value;
                Update_MCU_BackGround();
            }
        }










        private DiagnosticsEntry _prop_SPI2_CommErr;
        /// <summary>
        /// SPI2 setter, same as SPI1.
        /// </summary>
        private DiagnosticsEntry prop_SPI2_CommErr
        {
            set
            {
                if (_prop_SPI2_CommErr == value) return;
                if (_prop_SPI2_CommErr != null)
                {
                    _prop_SPI2_CommErr.PropertyChanged -= _prop_SPI2_CommErr_PropertyChanged;
                }
                _prop_SPI2_CommErr = value;
                if (_prop_SPI2_CommErr != null)
                {
                    _prop_SPI2_CommErr.PropertyChanged += _prop_SPI2_CommErr_PropertyChanged;
                    _prop_SPI2_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    SPI2_ErrorCount.Text = "Unknown";
                }
            }
        }
        void _prop_SPI2_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Same as SPI1.
                SPI2_ErrorCount.Text = _prop_SPI2_CommErr.Value;
                Update_MCU_BackGround();
            }
        }




        /// <summary>
        /// Entry for the system event log, shown in the I2C box as a rate of events per second.
        /// When the entry is unbound, the box is made transparent rather than red.
        /// </summary>
        private DiagnosticsEntry _Insertion_DE;
        private DiagnosticsEntry Insertion_DE
        {
            set
            {
                if (_Insertion_DE == value) return;
                if (_Insertion_DE != null)
                {
                    _Insertion_DE.PropertyChanged -= _Insertion_DE_PropertyChanged;
                }
                _Insertion_DE = value;
                if (_Insertion_DE != null)
                {
                    _Insertion_DE.PropertyChanged += _Insertion_DE_PropertyChanged;
                    // The initial text is built from ValueInteger, while later updates use the
                    // Value string.
                    InsertionEvents.Text = "Events: " + _Insertion_DE.ValueInteger.ToString() + " pkts/sec";
                    // Three bands: up to the warning max is green, up to IntegerMaxValue amber,
                    // above it red. Example: with warning max 10 and max 100, a value of 50 gives
                    // amber and 150 red.
                    BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                                    _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed;
                }
                else
                {
                    InsertionEvents.Text = "Events: unknown";
                    BoxI2C.Fill = Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// The Value branch rebuilds the text from the Value string; limit changes only repaint.
        /// </summary>
        void _Insertion_DE_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                InsertionEvents.Text = "Events: " + _Insertion_DE.Value + " pkts/sec";
                BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                                    _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed;
            }
            else if (e.PropertyName == "IntegerWarningMaxValue"
                || e.PropertyName == "IntegerMaxValue")
            {
                BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                                    _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed;
            }

        }


 

        /// <summary>
        /// Routes each diagnostics entry by its option index to the field or tracker that displays
        /// it. Unmatched indices are ignored. Each reclocker pair goes to two screen positions: for
        /// example U6 drives RC1 and U10 drives RC9, matching the titles set in the constructor.
        /// </summary>
        void Diag_Added(DiagnosticsEntry DE)
        {
            // A later Add with an index already routed replaces the bound entry through its
            // setter; the same entry twice is a no-op.
            switch (DE.OptionIndex)
            {

                default:
                    break;
                // Fans 1 to 4 fill the main fan rows; Fan 5 fills the matrix fan row.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan1:
                    prop_Fan1 = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan2:
                    prop_Fan2 = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan3:
                    prop_Fan3 = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan4:
                    prop_Fan4 = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan5:
                    prop_Fan5 = DE;
                    break;
                // Temperature entries go to separate setters from the init and error entries of
                // the same chip.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U98LM92:
                    prop_U98_temp = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U69:
                    prop_U69_temp = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37Topleft:
                    prop_U37_TL_temp = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37TopRight:
                    prop_U37_TR_temp = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37BottomLeft:
                    prop_U37_BL_temp = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37BottomRight:
                    prop_U37_BR_temp = DE;
                    break;


                // The event log entry fills the I2C box, which uses IntegerMaxValue rather than
                // fault limits.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SystemEventLog:
                    Insertion_DE = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U74PCAL6416I:
                    prop_U74_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U74PCAL6416I_ER:
                    prop_U74_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U41TCA6424A:
                    prop_U41_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U41TCA6424A_ER:
                    prop_U41_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U45TCA6424A:
                    prop_U45_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U45TCA6424A_ER:
                    prop_U45_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U61TCA6424A:
                    prop_U61_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U61TCA6424A_ER:
                    prop_U61_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U56TCA6424A:
                    prop_U56_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U56TCA6424A_ER:
                    prop_U56_CommErr = DE;
                    break;

                //U101

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U101TCA6424A:
                    prop_U101_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U101TCA6424A_ER:
                    prop_U101_CommErr = DE;
                    break;
                
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U73TCA6424A:
                    prop_U73_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U73TCA6424A_ER:
                    prop_U73_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U47TCA6424A:
                    prop_U47_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U47TCA6424A_ER:
                    prop_U47_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U83TCA6424A:
                    prop_U83_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U83TCA6424A_ER:
                    prop_U83_CommErr = DE;
                    break;


                //RC1
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U6GS12150:
                    // RCs keys 1 to 16 all exist from the constructor, so these lookups do not
                    // fail.
                    RCs[1].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U6GS12150_ER:
                    RCs[1].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U10GS12150:
                    // U10 goes to key 9, in the second row, so keys n and n+8 share a column.
                    RCs[9].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U10GS12150_ER:
                    RCs[9].prop_CommErr = DE;
                    break;


                //RC2
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U5GS12150:
                    RCs[2].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U5GS12150_ER:
                    RCs[2].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U9GS12150:
                    RCs[10].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U9GS12150_ER:
                    RCs[10].prop_CommErr = DE;
                    break;

                //RC3
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U13GS12150:
                    RCs[3].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U13GS12150_ER:
                    RCs[3].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U17GS12150:
                    RCs[11].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U17GS12150_ER:
                    RCs[11].prop_CommErr = DE;
                    break;

                //RC4
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U14GS12150:
                    RCs[4].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U14GS12150_ER:
                    RCs[4].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U18GS12150:
                    RCs[12].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U18GS12150_ER:
                    RCs[12].prop_CommErr = DE;
                    break;


                //RC5
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U22GS12150:
                    RCs[5].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U22GS12150_ER:
                    RCs[5].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U25GS12150:
                    RCs[13].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U25GS12150_ER:
                    RCs[13].prop_CommErr = DE;
                    break;

                //RC6
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U21GS12150:
                    RCs[6].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U21GS12150_ER:
                    RCs[6].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U26GS12150:
                    RCs[14].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U26GS12150_ER:
                    RCs[14].prop_CommErr = DE;
                    break;

                //RC7
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U29GS12150:
                    RCs[7].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U29GS12150_ER:
                    RCs[7].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U33GS12150:
                    RCs[15].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U33GS12150_ER:
                    RCs[15].prop_CommErr = DE;
                    break;


                //RC8
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U30GS12150:
                    RCs[8].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U30GS12150_ER:
                    RCs[8].prop_CommErr = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U34GS12150:
                    RCs[16].prop_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U34GS12150_ER:
                    RCs[16].prop_CommErr = DE;
                    break;

                // The matrix chip entries feed Update_U37_Background alongside the four corner
                // temperatures and the chip code label.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U37Matrix:
                    prop_U37_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U37Matrix_ER:
                    prop_U37_CommErr = DE;
                    break;
                    

               



                // The SPI counters have no box of their own; both feed the MCU box.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SPI1_ER:
                    prop_SPI1_CommErr = DE;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SPI2_ER:
                    prop_SPI2_CommErr = DE;
                    break;

                // U98 init and error join its temperature in one box.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U98LM92:
                    prop_U98_Init = DE;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U98LM92_ER:
                    prop_U98_CommErr = DE;
                    break;



                // Raw indices 1536 to 1551 are the read-error entries of SFP ports 1 to 16. Port
                // number = index - 1535, for example 1540 gives port 5.
                case 1536:
                    SFPs[1].DiagReadError = DE;
                    break;
                case 1537:
                    SFPs[2].DiagReadError = DE;
                    break;
                case 1538:
                    SFPs[3].DiagReadError = DE;
                    break;
                case 1539:
                    SFPs[4].DiagReadError = DE;
                    break;
                case 1540:
                    SFPs[5].DiagReadError = DE;
                    break;
                case 1541:
                    SFPs[6].DiagReadError = DE;
                    break;
                case 1542:
                    SFPs[7].DiagReadError = DE;
                    break;
                case 1543:
                    SFPs[8].DiagReadError = DE;
                    break;
                case 1544:
                    SFPs[9].DiagReadError = DE;
                    break;
                case 1545:
                    SFPs[10].DiagReadError = DE;
                    break;
                case 1546:
                    SFPs[11].DiagReadError = DE;
                    break;
                case 1547:
                    SFPs[12].DiagReadError = DE;
                    break;
                case 1548:
                    SFPs[13].DiagReadError = DE;
                    break;
                case 1549:
                    SFPs[14].DiagReadError = DE;
                    break;
                case 1550:
                    SFPs[15].DiagReadError = DE;
                    break;
                case 1551:
                    SFPs[16].DiagReadError = DE;
                    break;



               
            }
        }
        /// <summary>
        /// Mirror of Diag_Added. Each mapped entry is unbound by setting null, which detaches its
        /// handler and returns the panel to unknown. It must list the same indices as Diag_Added,
        /// or a removed entry keeps updating the screen.
        /// </summary>
        void Diag_Removed(DiagnosticsEntry DE)
        {
            // Every case passes null, which the setters treat as unbind; the default case ignores
            // entries that were never routed.
            switch (DE.OptionIndex)
            {

                default:
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan1:
                    // Unbinding a fan sets its text to "Unkn".
                    prop_Fan1 = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan2:
                    prop_Fan2 = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan3:
                    prop_Fan3 = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan4:
                    prop_Fan4 = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.Fan5:
                    prop_Fan5 = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U98LM92:
                    prop_U98_temp = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U69:
                    prop_U69_temp = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37Topleft:
                    prop_U37_TL_temp = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37TopRight:
                    prop_U37_TR_temp = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37BottomLeft:
                    prop_U37_BL_temp = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.T_U37BottomRight:
                    prop_U37_BR_temp = null;
                    break;

                // Unbinding the event log entry makes the I2C box transparent.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SystemEventLog:
                    Insertion_DE = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U74PCAL6416I:
                    prop_U74_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U74PCAL6416I_ER:
                    prop_U74_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U41TCA6424A:
                    prop_U41_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U41TCA6424A_ER:
                    prop_U41_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U45TCA6424A:
                    prop_U45_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U45TCA6424A_ER:
                    prop_U45_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U61TCA6424A:
                    prop_U61_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U61TCA6424A_ER:
                    prop_U61_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U56TCA6424A:
                    prop_U56_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U56TCA6424A_ER:
                    prop_U56_CommErr = null;
                    break;

                //U101

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U101TCA6424A:
                    prop_U101_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U101TCA6424A_ER:
                    prop_U101_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U73TCA6424A:
                    prop_U73_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U73TCA6424A_ER:
                    prop_U73_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U47TCA6424A:
                    prop_U47_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U47TCA6424A_ER:
                    prop_U47_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U83TCA6424A:
                    prop_U83_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U83TCA6424A_ER:
                    prop_U83_CommErr = null;
                    break;


                //RC1
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U6GS12150:
                    // Nulling a reclocker entry turns its box red and resets its tick or error
                    // text.
                    RCs[1].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U6GS12150_ER:
                    RCs[1].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U10GS12150:
                    RCs[9].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U10GS12150_ER:
                    RCs[9].prop_CommErr = null;
                    break;


                //RC2
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U5GS12150:
                    RCs[2].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U5GS12150_ER:
                    RCs[2].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U9GS12150:
                    RCs[10].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U9GS12150_ER:
                    RCs[10].prop_CommErr = null;
                    break;

                //RC3
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U13GS12150:
                    RCs[3].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U13GS12150_ER:
                    RCs[3].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U17GS12150:
                    RCs[11].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U17GS12150_ER:
                    RCs[11].prop_CommErr = null;
                    break;

                //RC4
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U14GS12150:
                    RCs[4].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U14GS12150_ER:
                    RCs[4].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U18GS12150:
                    RCs[12].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U18GS12150_ER:
                    RCs[12].prop_CommErr = null;
                    break;


                //RC5
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U22GS12150:
                    RCs[5].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U22GS12150_ER:
                    RCs[5].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U25GS12150:
                    RCs[13].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U25GS12150_ER:
                    RCs[13].prop_CommErr = null;
                    break;

                //RC6
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U21GS12150:
                    RCs[6].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U21GS12150_ER:
                    RCs[6].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U26GS12150:
                    RCs[14].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U26GS12150_ER:
                    RCs[14].prop_CommErr = null;
                    break;

                //RC7
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U29GS12150:
                    RCs[7].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U29GS12150_ER:
                    RCs[7].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U33GS12150:
                    RCs[15].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U33GS12150_ER:
                    RCs[15].prop_CommErr = null;
                    break;


                //RC8
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U30GS12150:
                    RCs[8].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U30GS12150_ER:
                    RCs[8].prop_CommErr = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U34GS12150:
                    RCs[16].prop_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U34GS12150_ER:
                    RCs[16].prop_CommErr = null;
                    break;

                // The matrix entries are unbound here, which repaints BoxU37 red.
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U37Matrix:
                    prop_U37_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U37Matrix_ER:
                    prop_U37_CommErr = null;
                    break;




                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SPI1_ER:
                    prop_SPI1_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.SPI2_ER:
                    prop_SPI2_CommErr = null;
                    break;

                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U98LM92:
                    prop_U98_Init = null;
                    break;
                case TelnetTitanSwitch.TelnetSwitchOptionIndex.U98LM92_ER:
                    prop_U98_CommErr = null;
                    break;



                // Nulling a read-error entry resets the port's label to "Unkn" and clears its box
                // fill.
                case 1536:
                    SFPs[1].DiagReadError = null;
                    break;
                case 1537:
                    SFPs[2].DiagReadError = null;
                    break;
                case 1538:
                    SFPs[3].DiagReadError = null;
                    break;
                case 1539:
                    SFPs[4].DiagReadError = null;
                    break;
                case 1540:
                    SFPs[5].DiagReadError = null;
                    break;
                case 1541:
                    SFPs[6].DiagReadError = null;
                    break;
                case 1542:
                    SFPs[7].DiagReadError = null;
                    break;
                case 1543:
                    SFPs[8].DiagReadError = null;
                    break;
                case 1544:
                    SFPs[9].DiagReadError = null;
                    break;
                case 1545:
                    SFPs[10].DiagReadError = null;
                    break;
                case 1546:
                    SFPs[11].DiagReadError = null;
                    break;
                case 1547:
                    SFPs[12].DiagReadError = null;
                    break;
                case 1548:
                    SFPs[13].DiagReadError = null;
                    break;
                case 1549:
                    SFPs[14].DiagReadError = null;
                    break;
                case 1550:
                    SFPs[15].DiagReadError = null;
                    break;
                case 1551:
                    SFPs[16].DiagReadError = null;
                    break;
              

                

                
            }

        }

        /// <summary>
        /// Diagnostics entries arrive and leave individually. Add and Remove go to the routers
        /// above. Replace and Move are ignored. Reset is handled only through OldItems, which the
        /// Item setter supplies for the replayed removal.
        /// </summary>
        void Diagnostics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    foreach (Object NewItem in e.NewItems)
                    {
                        // Each entry is routed on its own, so a batch Add binds entries in list
                        // order.
                        DiagnosticsEntry DE = NewItem as DiagnosticsEntry;


                        Diag_Added(DE);

                    }

                    goto case NotifyCollectionChangedAction.Replace;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // For the replay from the Item setter, OldItems is the snapshot of every
                    // current entry.
                    foreach (Object OldItem in e.OldItems)
                    {
                        DiagnosticsEntry DE = OldItem as DiagnosticsEntry;
                        Diag_Removed(DE);
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        /// <summary>
        /// Ports outside 1 to 16 are skipped, because only those keys exist in SFPs and the indexer
        /// would throw on any other.
        /// </summary>
        void SFP_Removed(SFPModule SM)
        {
            if (SM.PortIndex < 1) return;
            if (SM.PortIndex > 16) return;

            // Setting null replays the module's properties as removals, hiding both LOS boxes and
            // clearing the mode text.
            SFPs[SM.PortIndex].SM = null;
        }

        void SFP_Added(SFPModule SM)
        {
            if (SM.PortIndex < 1) return;
            if (SM.PortIndex > 16) return;

            // A second module on the same port replaces the first; the SM setter replays the old
            // one's properties as removals before adding the new ones.
            SFPs[SM.PortIndex].SM = SM;
        }

        void ModulesByIndex_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items are key/value pairs; the module's own PortIndex, not the key, picks the
            // tracker.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    foreach (Object NewItem in e.NewItems)
                    {
                        // ModulesByIndex reports its items as key/value pairs, so each change is
                        // unpacked to the module.
                        System.Collections.Generic.KeyValuePair<UInt32, SFPModule> kv =
                            (System.Collections.Generic.KeyValuePair<UInt32, SFPModule>)NewItem;
                        SFPModule SM = kv.Value;

                        SFP_Added(SM);

                    }

                    goto case NotifyCollectionChangedAction.Replace;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (Object OldItem in e.OldItems)
                    {
                        System.Collections.Generic.KeyValuePair<UInt32, SFPModule> kv =
                            (System.Collections.Generic.KeyValuePair<UInt32, SFPModule>)OldItem;
                        SFPModule SM = kv.Value;
                        SFP_Removed(SM);
                    }
                    goto case NotifyCollectionChangedAction.Replace;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        /// <summary>
        /// The three status brushes come from shared MainWindow settings, so every debug view uses
        /// the same colours.
        /// </summary>
        Brush InitOK
        {
            get
            {
                // Read on each access, so the view's own boxes use the current shared setting at
                // each repaint, while trackers keep the brush they were built with.
                return MainWindow.DebugView_InitOK;
            }
        }
        Brush InitWarning
        {
            get
            {
                return MainWindow.DebugView_InitWarning;
            }
        }

        Brush InitFailed
        {
            get
            {
                return MainWindow.DebugView_InitFailed;
            }
        }
        /// <summary>
        /// Builds the fixed trackers for 16 SFP ports, 16 reclockers and 16 output ports before any
        /// unit is bound. Diag_Added, SFP_Added and OutputPorts_CollectionChanged index these
        /// dictionaries directly, so an Item must not be set before construction finishes.
        /// </summary>
        public BTF1_41_DebugView()
        {
            // InitializeComponent must run first, because the trackers are built from named
            // controls it creates.
            InitializeComponent();

            // Each SFP tracker starts with its LOS checkboxes collapsed, so a port without a
            // module shows neither.
            SFPs[1] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP1, SFP1_Operation, SFP1_COMMErr, SFP1_LOS_SW, SFP1_LOS_HW);
            SFPs[2] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP2, SFP2_Operation, SFP2_COMMErr, SFP2_LOS_SW, SFP2_LOS_HW);
            SFPs[3] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP3, SFP3_Operation, SFP3_COMMErr, SFP3_LOS_SW, SFP3_LOS_HW);
            SFPs[4] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP4, SFP4_Operation, SFP4_COMMErr, SFP4_LOS_SW, SFP4_LOS_HW);
            SFPs[5] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP5, SFP5_Operation, SFP5_COMMErr, SFP5_LOS_SW, SFP5_LOS_HW);
            SFPs[6] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP6, SFP6_Operation, SFP6_COMMErr, SFP6_LOS_SW, SFP6_LOS_HW);
            SFPs[7] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP7, SFP7_Operation, SFP7_COMMErr, SFP7_LOS_SW, SFP7_LOS_HW);
            SFPs[8] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP8, SFP8_Operation, SFP8_COMMErr, SFP8_LOS_SW, SFP8_LOS_HW);
            SFPs[9] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP9, SFP9_Operation, SFP9_COMMErr, SFP9_LOS_SW, SFP9_LOS_HW);
            SFPs[10] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP10, SFP10_Operation, SFP10_COMMErr, SFP10_LOS_SW, SFP10_LOS_HW);
            SFPs[11] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP11, SFP11_Operation, SFP11_COMMErr, SFP11_LOS_SW, SFP11_LOS_HW);
            SFPs[12] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP12, SFP12_Operation, SFP12_COMMErr, SFP12_LOS_SW, SFP12_LOS_HW);
            SFPs[13] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP13, SFP13_Operation, SFP13_COMMErr, SFP13_LOS_SW, SFP13_LOS_HW);
            SFPs[14] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP14, SFP14_Operation, SFP14_COMMErr, SFP14_LOS_SW, SFP14_LOS_HW);
            SFPs[15] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP15, SFP15_Operation, SFP15_COMMErr, SFP15_LOS_SW, SFP15_LOS_HW);
            SFPs[16] = new SFP_tracker(InitOK, InitWarning, InitFailed,
                BoxSFP16, SFP16_Operation, SFP16_COMMErr, SFP16_LOS_SW, SFP16_LOS_HW);

            // Screen positions follow the front-panel order, not the board reference numbers. RC1
            // to RC8 form the top row and RC9 to RC16 the second row; each column pairs two
            // reclockers, for example U6 above U10.
            RC1.Title.Text = "Reclocker U6";
            RC2.Title.Text = "Reclocker U5";
            RC3.Title.Text = "Reclocker U13";
            RC4.Title.Text = "Reclocker U14";
            RC5.Title.Text = "Reclocker U22";
            RC6.Title.Text = "Reclocker U21";
            RC7.Title.Text = "Reclocker U29";
            RC8.Title.Text = "Reclocker U30";

            RC9.Title.Text = "Reclocker U10";
            RC10.Title.Text = "Reclocker U9";
            RC11.Title.Text = "Reclocker U17";
            RC12.Title.Text = "Reclocker U18";
            RC13.Title.Text = "Reclocker U25";
            RC14.Title.Text = "Reclocker U26";
            RC15.Title.Text = "Reclocker U33";
            RC16.Title.Text = "Reclocker U34";

            // Each reclocker tracker gets the matching panel's controls; its constructor makes the
            // six status boxes read-only and three-state.
            RCs[1] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC1.Box,
                RC1.InitOk,
                RC1.DDO0_Mute, RC1.DDO0_Disable, RC1.DDO0_Bypass, RC1.Errors,
                RC1.Dev_Id, RC1.PRI_CD, RC1.Lock, RC1.Sleep, RC1.Rate);

            RCs[2] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC2.Box,
                RC2.InitOk,
                RC2.DDO0_Mute, RC2.DDO0_Disable, RC2.DDO0_Bypass, RC2.Errors,
                RC2.Dev_Id, RC2.PRI_CD, RC2.Lock, RC2.Sleep, RC2.Rate);

            RCs[3] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC3.Box,
                RC3.InitOk,
                RC3.DDO0_Mute, RC3.DDO0_Disable, RC3.DDO0_Bypass, RC3.Errors,
                RC3.Dev_Id, RC3.PRI_CD, RC3.Lock, RC3.Sleep, RC3.Rate);

            RCs[4] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC4.Box,
                RC4.InitOk,
                RC4.DDO0_Mute, RC4.DDO0_Disable, RC4.DDO0_Bypass, RC4.Errors,
                RC4.Dev_Id, RC4.PRI_CD, RC4.Lock, RC4.Sleep, RC4.Rate);

            RCs[5] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC5.Box,
                RC5.InitOk,
                RC5.DDO0_Mute, RC5.DDO0_Disable, RC5.DDO0_Bypass, RC5.Errors,
                RC5.Dev_Id, RC5.PRI_CD, RC5.Lock, RC5.Sleep, RC5.Rate);

            RCs[6] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC6.Box,
                RC6.InitOk,
                RC6.DDO0_Mute, RC6.DDO0_Disable, RC6.DDO0_Bypass, RC6.Errors,
                RC6.Dev_Id, RC6.PRI_CD, RC6.Lock, RC6.Sleep, RC6.Rate);

            RCs[7] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC7.Box,
                RC7.InitOk,
                RC7.DDO0_Mute, RC7.DDO0_Disable, RC7.DDO0_Bypass, RC7.Errors,
                RC7.Dev_Id, RC7.PRI_CD, RC7.Lock, RC7.Sleep, RC7.Rate);

            RCs[8] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC8.Box,
                RC8.InitOk,
                RC8.DDO0_Mute, RC8.DDO0_Disable, RC8.DDO0_Bypass, RC8.Errors,
                RC8.Dev_Id, RC8.PRI_CD, RC8.Lock, RC8.Sleep, RC8.Rate);


            RCs[9] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC9.Box,
                RC9.InitOk,
                RC9.DDO0_Mute, RC9.DDO0_Disable, RC9.DDO0_Bypass, RC9.Errors,
                RC9.Dev_Id, RC9.PRI_CD, RC9.Lock, RC9.Sleep, RC9.Rate);

            RCs[10] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC10.Box,
                RC10.InitOk,
                RC10.DDO0_Mute, RC10.DDO0_Disable, RC10.DDO0_Bypass, RC10.Errors,
                RC10.Dev_Id, RC10.PRI_CD, RC10.Lock, RC10.Sleep, RC10.Rate);

            RCs[11] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC11.Box,
                RC11.InitOk,
                RC11.DDO0_Mute, RC11.DDO0_Disable, RC11.DDO0_Bypass, RC11.Errors,
                RC11.Dev_Id, RC11.PRI_CD, RC11.Lock, RC11.Sleep, RC11.Rate);

            RCs[12] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC12.Box,
                RC12.InitOk,
                RC12.DDO0_Mute, RC12.DDO0_Disable, RC12.DDO0_Bypass, RC12.Errors,
                RC12.Dev_Id, RC12.PRI_CD, RC12.Lock, RC12.Sleep, RC12.Rate);

            RCs[13] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC13.Box,
                RC13.InitOk,
                RC13.DDO0_Mute, RC13.DDO0_Disable, RC13.DDO0_Bypass, RC13.Errors,
                RC13.Dev_Id, RC13.PRI_CD, RC13.Lock, RC13.Sleep, RC13.Rate);

            RCs[14] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC14.Box,
                RC14.InitOk,
                RC14.DDO0_Mute, RC14.DDO0_Disable, RC14.DDO0_Bypass, RC14.Errors,
                RC14.Dev_Id, RC14.PRI_CD, RC14.Lock, RC14.Sleep, RC14.Rate);

            RCs[15] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC15.Box,
                RC15.InitOk,
                RC15.DDO0_Mute, RC15.DDO0_Disable, RC15.DDO0_Bypass, RC15.Errors,
                RC15.Dev_Id, RC15.PRI_CD, RC15.Lock, RC15.Sleep, RC15.Rate);

            RCs[16] = new RC_tracker(InitOK, InitWarning, InitFailed,
                RC16.Box,
                RC16.InitOk,
                RC16.DDO0_Mute, RC16.DDO0_Disable, RC16.DDO0_Bypass, RC16.Errors,
                RC16.Dev_Id, RC16.PRI_CD, RC16.Lock, RC16.Sleep, RC16.Rate);

            // Output port n drives reclocker panel n, so the output port and diagnostics routing
            // share the numbering 1 to 16.
            Outputs[1] = new TelnetOutputPort_Tracker(RCs[1]);
            Outputs[2] = new TelnetOutputPort_Tracker(RCs[2]);
            Outputs[3] = new TelnetOutputPort_Tracker(RCs[3]);
            Outputs[4] = new TelnetOutputPort_Tracker(RCs[4]);
            Outputs[5] = new TelnetOutputPort_Tracker(RCs[5]);
            Outputs[6] = new TelnetOutputPort_Tracker(RCs[6]);
            Outputs[7] = new TelnetOutputPort_Tracker(RCs[7]);
            Outputs[8] = new TelnetOutputPort_Tracker(RCs[8]);
            Outputs[9] = new TelnetOutputPort_Tracker(RCs[9]);
            Outputs[10] = new TelnetOutputPort_Tracker(RCs[10]);
            Outputs[11] = new TelnetOutputPort_Tracker(RCs[11]);
            Outputs[12] = new TelnetOutputPort_Tracker(RCs[12]);
            Outputs[13] = new TelnetOutputPort_Tracker(RCs[13]);
            Outputs[14] = new TelnetOutputPort_Tracker(RCs[14]);
            Outputs[15] = new TelnetOutputPort_Tracker(RCs[15]);
            Outputs[16] = new TelnetOutputPort_Tracker(RCs[16]);

        }

        /// <summary>
        /// Forwards an unlock request to the bound unit; nothing on this screen changes in response
        /// here.
        /// </summary>
        private void Button_Unlock_Click(object sender, RoutedEventArgs e)
        {
            if (_Item != null)
            {
                // Unlock and Lock do nothing while no unit is bound.
                _Item.UnlockDebug();
            }
        }

        private void Button_Lock_Click(object sender, RoutedEventArgs e)
        {
            if (_Item != null)
            {
                // Same null guard as the unlock button.
                _Item.LockDebug();
            }
        }

        private void BtnViewBootLog_Checked(object sender, RoutedEventArgs e)
        {
            // Only the visibility changes; the log text is set when the unit reports it.
            ViewBootLog.Visibility = Visibility.Visible;
        }

        private void BtnViewBootLog_Unchecked(object sender, RoutedEventArgs e)
        {
            // Collapsed frees the layout space, and the Canvas position set by the size handler is
            // kept.
            ViewBootLog.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps the boot log inside the fixed 960-unit canvas. If the log is taller than the space
        /// below the toggle button, its top is raised so that its bottom edge sits on the canvas
        /// bottom. Otherwise it lines up with the button.
        /// </summary>
        private void ViewBootLog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The button position is read on each resize, so moving the button in the layout is
            // respected.
            double Top = Canvas.GetTop(this.btnViewBootLog);
            // Space from the button's top to the canvas bottom. With the button at 820 that is 960
            // - 820 = 140.
            double AbsBot = this.MasterCanvas.Height - Top;

            // Example: a log 300 high exceeds 140, so its top moves to 960 - 300 = 660. The log's
            // MaxHeight of 900 keeps that top at 60 or lower.
            if (e.NewSize.Height > AbsBot)
            {
                Canvas.SetTop(ViewBootLog, this.MasterCanvas.Height - e.NewSize.Height);
            }
            else
            {
                // Example: a log 100 high fits into 140, so its top stays level with the button at
                // 820.
                Canvas.SetTop(ViewBootLog, Top);
            }

        }

        /// <summary>
        /// Current unit, null when none is bound; written only by the Item setter and read by the
        /// handlers and lock buttons.
        /// </summary>
        private TelnetObjectBTF1x _Item;
    }
}
