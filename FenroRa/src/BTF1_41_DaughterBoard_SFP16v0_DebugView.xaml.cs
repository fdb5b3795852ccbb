/*
 * Shows the health of a daughter board's ports 17..32 and of its own chips as coloured boxes,
 * check boxes and text fields, all fed from the device assigned through Item. Assigning Item
 * replays the device's current SFP modules, diagnostic entries and output ports as Add events,
 * then subscribes for later changes. Unassigning replays them as Remove events and unsubscribes.
 * The collection handlers route each item, by port number or OptionIndex, to a per-port tracker or
 * a per-chip slot, and each slot recolours its box with the three shared brushes. Device property
 * names drive the MCU and firmware fields, and two synthetic names refresh or clear them all.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using static CaldaDor.Matrix;
using static CaldaDor.SFPModules;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows;

namespace FenroRa
{
    /// <summary>
    /// U41, U45, U74, U73, U69 (Diagnostic ID 29).
    /// </summary>
    public partial class BTF1_41_DaughterBoard_SFP16v0_DebugView : UserControl
    {
        /// <summary>
        /// Null while no device is attached. The property handler and both lock buttons check it
        /// before doing anything, and Update_Firmware_BackGround treats null as a failed PCB
        /// version.
        /// </summary>
        private TelnetObjectBTF1x _Item = null;
        /// <summary>
        /// The property has only a setter, so code in this class reads _Item directly. The setter
        /// first tears down any old device and then wires the new one. The value must implement
        /// ISFP, IDiagnostics and IMatrixAvailable. If it lacks one, that cast throws
        /// InvalidCastException after _Item has already been reassigned and after the earlier casts
        /// have subscribed.
        /// </summary>
        public TelnetObjectBTF1x Item
        {
            set
            {
                // Unlike the DiagnosticsEntry slot setters, there is no equality check here.
                // Assigning the object already held still runs the full removal replay and then
                // the full add replay.
                if (_Item != null)
                {
                    ISFP tSFP = (ISFP)_Item;
                    // Every module already in the list is replayed as a Remove before the handler
                    // is detached, so each SFP tracker drops its reference to the outgoing device.
                    // Replaying the removals after detaching would give the same result, but
                    // skipping them would leave the trackers showing the old device.
                    ModulesByIndex_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, tSFP.SFPs.ModulesByIndex.ToList()));
                    tSFP.SFPs.ModulesByIndex.CollectionChanged -= ModulesByIndex_CollectionChanged;

                    // Replaying the entries as a Remove runs Diag_Removed on each one, which sets
                    // every mapped slot to null. Each slot setter then unsubscribes from its entry
                    // and resets its box and text.
                    IDiagnostics tDiag = (IDiagnostics)_Item;
                    Diagnostics_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, tDiag.Diagnostics.ToList()));
                    tDiag.Diagnostics.CollectionChanged -= Diagnostics_CollectionChanged;

                    IMatrixAvailable tMx = (IMatrixAvailable)_Item;
                    // Each port in 17..32 gets SetPort(null, null) on its tracker. The handler
                    // skips ports outside that range.
                    OutputPorts_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, tMx.MatrixSwitch.OutputPorts.ToList()));
                    ((INotifyCollectionChanged)tMx.MatrixSwitch.OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;

                    // Because the handler is detached first, no further events from this device
                    // reach the panel. The clear below is a direct call, not an event, so it still
                    // runs.
                    _Item.PropertyChanged -= _Item_PropertyChanged;
                    // This runs while _Item still holds the outgoing object. The handler returns
                    // at once when _Item is null, so the clear must happen before _Item is
                    // reassigned.
                    _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_clear"));
                }

                // From here on every handler sees the new object, or null. With null, the panel
                // stays in the cleared state left by the steps above.
                _Item = value;

                if (value != null)
                {
                    ISFP tSFP = (ISFP)_Item;
                    // Existing modules are fed in as one Add event before the live subscription
                    // starts. ToList takes a snapshot, so the loop never walks the live
                    // collection.
                    ModulesByIndex_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, tSFP.SFPs.ModulesByIndex.ToList()));
                    // The handler casts every item to KeyValuePair<uint, SFPModule>, so the
                    // snapshot list passed above must hold pairs of that type, not bare modules.
                    tSFP.SFPs.ModulesByIndex.CollectionChanged += ModulesByIndex_CollectionChanged;

                    // Each existing entry is routed once through Diag_Added, and the slot setters
                    // it reaches bring their displays up to date during this call.
                    IDiagnostics tDiag = (IDiagnostics)_Item;
                    // Diagnostic entries that already exist are bound here. Later ones come
                    // through the CollectionChanged subscription below.
                    Diagnostics_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, tDiag.Diagnostics.ToList()));
                    tDiag.Diagnostics.CollectionChanged += Diagnostics_CollectionChanged;

                    IMatrixAvailable tMx = (IMatrixAvailable)_Item;
                    // The same snapshot-then-subscribe order as the other two collections. The
                    // live subscription goes through the INotifyCollectionChanged interface.
                    OutputPorts_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, tMx.MatrixSwitch.OutputPorts.ToList()));
                    ((INotifyCollectionChanged)tMx.MatrixSwitch.OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;

                    // The handler is subscribed only after all three collections are wired, so the
                    // synthetic refresh below is the first property update this panel handles for
                    // the new device.
                    _Item.PropertyChanged += _Item_PropertyChanged;
                    // A synthetic property name that fills every MCU and firmware field in one
                    // pass. Without it, the fields would stay "Unknown" until each property next
                    // changes.
                    _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_refresh"));
                }
            }
        }

        /// <summary>
        /// All three dictionaries are keyed by front-panel port number 17..32, matching the names
        /// in the XAML.
        /// </summary>
        private Dictionary<uint, BTF1_41_DebugView.SFP_tracker> SFPs = new Dictionary<uint, BTF1_41_DebugView.SFP_tracker>();
        /// <summary>
        /// Keyed by port number. Each tracker is bound to the child controls of the RC17..RC32
        /// control with the same number.
        /// </summary>
        private Dictionary<uint, BTF1_41_DebugView.RC_tracker> RCs = new Dictionary<uint, BTF1_41_DebugView.RC_tracker>();
        /// <summary>
        /// Each entry wraps the RCs tracker with the same key, so RCs must be filled before this
        /// dictionary is.
        /// </summary>
        private Dictionary<uint, BTF1_41_DebugView.TelnetOutputPort_Tracker> Outputs = new Dictionary<uint, BTF1_41_DebugView.TelnetOutputPort_Tracker>();

        /// <summary>
        /// The brushes come from shared MainWindow properties, so every panel uses the same health
        /// colours.
        /// </summary>
        private Brush InitOK { get { return MainWindow.DebugView_InitOK; } }
        /// <summary>
        /// These getters read MainWindow on every access, so the panel's own boxes use the current
        /// brush at each update. The trackers receive the brush references read once in the
        /// constructor.
        /// </summary>
        private Brush InitWarning { get { return MainWindow.DebugView_InitWarning; } }
        private Brush InitFailed { get { return MainWindow.DebugView_InitFailed; } }

        /// <summary>
        /// Trackers are created here, once, for ports 17..32. Every handler indexes these
        /// dictionaries directly, so a port missing here would throw on its first event.
        /// </summary>
        public BTF1_41_DaughterBoard_SFP16v0_DebugView()
        {
            // This must run before anything below. The named XAML controls such as BoxSFP17 and
            // RC17 are assigned inside it, and the trackers are built from them.
            InitializeComponent();

            // Arguments for each port: the three brushes, the box, then the operation, comm-error,
            // software LOS and hardware LOS controls. All five control names carry the port
            // number, so adding or renumbering a port means changing every name together.
            SFPs[17] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP17, SFP17_Operation, SFP17_COMMErr, SFP17_LOS_SW, SFP17_LOS_HW);
            SFPs[18] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP18, SFP18_Operation, SFP18_COMMErr, SFP18_LOS_SW, SFP18_LOS_HW);
            SFPs[19] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP19, SFP19_Operation, SFP19_COMMErr, SFP19_LOS_SW, SFP19_LOS_HW);
            SFPs[20] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP20, SFP20_Operation, SFP20_COMMErr, SFP20_LOS_SW, SFP20_LOS_HW);
            SFPs[21] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP21, SFP21_Operation, SFP21_COMMErr, SFP21_LOS_SW, SFP21_LOS_HW);
            SFPs[22] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP22, SFP22_Operation, SFP22_COMMErr, SFP22_LOS_SW, SFP22_LOS_HW);
            SFPs[23] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP23, SFP23_Operation, SFP23_COMMErr, SFP23_LOS_SW, SFP23_LOS_HW);
            SFPs[24] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP24, SFP24_Operation, SFP24_COMMErr, SFP24_LOS_SW, SFP24_LOS_HW);
            SFPs[25] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP25, SFP25_Operation, SFP25_COMMErr, SFP25_LOS_SW, SFP25_LOS_HW);
            SFPs[26] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP26, SFP26_Operation, SFP26_COMMErr, SFP26_LOS_SW, SFP26_LOS_HW);
            SFPs[27] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP27, SFP27_Operation, SFP27_COMMErr, SFP27_LOS_SW, SFP27_LOS_HW);
            SFPs[28] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP28, SFP28_Operation, SFP28_COMMErr, SFP28_LOS_SW, SFP28_LOS_HW);
            SFPs[29] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP29, SFP29_Operation, SFP29_COMMErr, SFP29_LOS_SW, SFP29_LOS_HW);
            SFPs[30] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP30, SFP30_Operation, SFP30_COMMErr, SFP30_LOS_SW, SFP30_LOS_HW);
            SFPs[31] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP31, SFP31_Operation, SFP31_COMMErr, SFP31_LOS_SW, SFP31_LOS_HW);
            SFPs[32] = new BTF1_41_DebugView.SFP_tracker(InitOK, InitWarning, InitFailed, BoxSFP32, SFP32_Operation, SFP32_COMMErr, SFP32_LOS_SW, SFP32_LOS_HW);

            // Reclocker designators do not follow port order. For example, port 17 is U6 and port
            // 18 is U5.
            RC17.Title.Text = "Reclocker U6";
            RC18.Title.Text = "Reclocker U5";
            RC19.Title.Text = "Reclocker U13";
            RC20.Title.Text = "Reclocker U14";
            RC21.Title.Text = "Reclocker U22";
            RC22.Title.Text = "Reclocker U21";
            RC23.Title.Text = "Reclocker U29";
            RC24.Title.Text = "Reclocker U30";
            RC25.Title.Text = "Reclocker U10";
            RC26.Title.Text = "Reclocker U9";
            RC27.Title.Text = "Reclocker U17";
            RC28.Title.Text = "Reclocker U18";
            RC29.Title.Text = "Reclocker U25";
            RC30.Title.Text = "Reclocker U26";
            RC31.Title.Text = "Reclocker U33";
            RC32.Title.Text = "Reclocker U34";
            // Each reclocker tracker receives the child controls of its RC control. The Title set
            // above is only a label and is not passed in.
            RCs[17] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC17.Box, RC17.InitOk, RC17.DDO0_Mute, RC17.DDO0_Disable, RC17.DDO0_Bypass, RC17.Errors, RC17.Dev_Id, RC17.PRI_CD, RC17.Lock, RC17.Sleep, RC17.Rate);
            RCs[18] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC18.Box, RC18.InitOk, RC18.DDO0_Mute, RC18.DDO0_Disable, RC18.DDO0_Bypass, RC18.Errors, RC18.Dev_Id, RC18.PRI_CD, RC18.Lock, RC18.Sleep, RC18.Rate);
            RCs[19] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC19.Box, RC19.InitOk, RC19.DDO0_Mute, RC19.DDO0_Disable, RC19.DDO0_Bypass, RC19.Errors, RC19.Dev_Id, RC19.PRI_CD, RC19.Lock, RC19.Sleep, RC19.Rate);
            RCs[20] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC20.Box, RC20.InitOk, RC20.DDO0_Mute, RC20.DDO0_Disable, RC20.DDO0_Bypass, RC20.Errors, RC20.Dev_Id, RC20.PRI_CD, RC20.Lock, RC20.Sleep, RC20.Rate);
            RCs[21] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC21.Box, RC21.InitOk, RC21.DDO0_Mute, RC21.DDO0_Disable, RC21.DDO0_Bypass, RC21.Errors, RC21.Dev_Id, RC21.PRI_CD, RC21.Lock, RC21.Sleep, RC21.Rate);
            RCs[22] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC22.Box, RC22.InitOk, RC22.DDO0_Mute, RC22.DDO0_Disable, RC22.DDO0_Bypass, RC22.Errors, RC22.Dev_Id, RC22.PRI_CD, RC22.Lock, RC22.Sleep, RC22.Rate);
            RCs[23] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC23.Box, RC23.InitOk, RC23.DDO0_Mute, RC23.DDO0_Disable, RC23.DDO0_Bypass, RC23.Errors, RC23.Dev_Id, RC23.PRI_CD, RC23.Lock, RC23.Sleep, RC23.Rate);
            RCs[24] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC24.Box, RC24.InitOk, RC24.DDO0_Mute, RC24.DDO0_Disable, RC24.DDO0_Bypass, RC24.Errors, RC24.Dev_Id, RC24.PRI_CD, RC24.Lock, RC24.Sleep, RC24.Rate);
            RCs[25] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC25.Box, RC25.InitOk, RC25.DDO0_Mute, RC25.DDO0_Disable, RC25.DDO0_Bypass, RC25.Errors, RC25.Dev_Id, RC25.PRI_CD, RC25.Lock, RC25.Sleep, RC25.Rate);
            RCs[26] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC26.Box, RC26.InitOk, RC26.DDO0_Mute, RC26.DDO0_Disable, RC26.DDO0_Bypass, RC26.Errors, RC26.Dev_Id, RC26.PRI_CD, RC26.Lock, RC26.Sleep, RC26.Rate);
            RCs[27] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC27.Box, RC27.InitOk, RC27.DDO0_Mute, RC27.DDO0_Disable, RC27.DDO0_Bypass, RC27.Errors, RC27.Dev_Id, RC27.PRI_CD, RC27.Lock, RC27.Sleep, RC27.Rate);
            RCs[28] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC28.Box, RC28.InitOk, RC28.DDO0_Mute, RC28.DDO0_Disable, RC28.DDO0_Bypass, RC28.Errors, RC28.Dev_Id, RC28.PRI_CD, RC28.Lock, RC28.Sleep, RC28.Rate);
            RCs[29] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC29.Box, RC29.InitOk, RC29.DDO0_Mute, RC29.DDO0_Disable, RC29.DDO0_Bypass, RC29.Errors, RC29.Dev_Id, RC29.PRI_CD, RC29.Lock, RC29.Sleep, RC29.Rate);
            RCs[30] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC30.Box, RC30.InitOk, RC30.DDO0_Mute, RC30.DDO0_Disable, RC30.DDO0_Bypass, RC30.Errors, RC30.Dev_Id, RC30.PRI_CD, RC30.Lock, RC30.Sleep, RC30.Rate);
            RCs[31] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC31.Box, RC31.InitOk, RC31.DDO0_Mute, RC31.DDO0_Disable, RC31.DDO0_Bypass, RC31.Errors, RC31.Dev_Id, RC31.PRI_CD, RC31.Lock, RC31.Sleep, RC31.Rate);
            RCs[32] = new BTF1_41_DebugView.RC_tracker(InitOK, InitWarning, InitFailed, RC32.Box, RC32.InitOk, RC32.DDO0_Mute, RC32.DDO0_Disable, RC32.DDO0_Bypass, RC32.Errors, RC32.Dev_Id, RC32.PRI_CD, RC32.Lock, RC32.Sleep, RC32.Rate);

            // Each output tracker drives the reclocker tracker of the same port number.
            Outputs[17] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[17]);
            Outputs[18] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[18]);
            Outputs[19] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[19]);
            Outputs[20] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[20]);
            Outputs[21] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[21]);
            Outputs[22] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[22]);
            Outputs[23] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[23]);
            Outputs[24] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[24]);
            Outputs[25] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[25]);
            Outputs[26] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[26]);
            Outputs[27] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[27]);
            Outputs[28] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[28]);
            Outputs[29] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[29]);
            Outputs[30] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[30]);
            Outputs[31] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[31]);
            Outputs[32] = new BTF1_41_DebugView.TelnetOutputPort_Tracker(RCs[32]);
        }

        /// <summary>
        /// Rebuilds the MCU box colour from the texts now shown in the STM32 fields and from the
        /// U69 temperature slot, not from the device itself. Callers therefore set the text first
        /// and call this afterwards. Any field check can raise large_error, and only the
        /// temperature warning raises small_error.
        /// </summary>
        private void Update_MCU_BackGround()
        {
            bool large_error = false;
            bool small_error = false;

            // The listed device name is accepted, and so is "0x0000 Unknown". Any other device
            // text counts as a large error.
            if (STM32_Device.Text == "0x0000 Unknown")
            {
                STM32_Device.FontWeight = FontWeights.Normal;
                STM32_Revision.FontWeight = FontWeights.Normal;
            }
            else if (STM32_Device.Text == "STM32F101/STM32F102/STM32F103 medium-density device")
            {
                STM32_Device.FontWeight = FontWeights.Normal;
                STM32_Revision.FontWeight = FontWeights.Normal;
            }
            else
            {
                STM32_Device.FontWeight = FontWeights.Bold;
                large_error = true;
                STM32_Device.FontWeight = FontWeights.Normal;
            }

            // Only the exact text "64K FLASH" passes. "Unknown" fails, so a missing MCU always
            // colours the box as failed.
            if (STM32_FlashSize.Text != "64K FLASH")
            {
                // Bold marks a field that failed. Each field's weight is set on its own, so
                // several can be bold at once.
                STM32_FlashSize.FontWeight = FontWeights.Bold;
                large_error = true;
            }
            else
            {
                STM32_FlashSize.FontWeight = FontWeights.Normal;
            }

            // Fault takes precedence over warning. No temperature entry at all counts as a large
            // error.
            if (prop_U69_temp != null)
            {
                // Both comparisons are strict, so a reading equal to a limit does not cross it.
                // For example, with fault max 85 and warning max 70, a reading of 70 is normal, 71
                // to 85 give a warning, and 86 gives a fault.
                if (prop_U69_temp.ValueInteger > prop_U69_temp.IntegerFaultMaxValue)
                {
                    STM32_Temp.FontWeight = FontWeights.Bold;
                    large_error = true;
                }
                else if (prop_U69_temp.ValueInteger > prop_U69_temp.IntegerWarningMaxValue)
                {
                    STM32_Temp.FontWeight = FontWeights.Bold;
                    small_error = true;
                }
                else
                {
                    STM32_Temp.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                STM32_Temp.FontWeight = FontWeights.Bold;
                large_error = true;
            }


            // Any large error gives the failed colour, even when small errors are also present.
            if (large_error)
            {
                BoxMCU.Fill = InitFailed;
            }
            else if (small_error)
            {
                BoxMCU.Fill = InitWarning;
            }
            else
            {
                BoxMCU.Fill = InitOK;
            }
        }

        /// <summary>
        /// Rebuilds the firmware box from the model and serial texts on screen and from the
        /// device's PCB version number. Each failing check sets large_error, and any one of them
        /// colours the box as failed.
        /// </summary>
        private void Update_Firmware_BackGround()
        {
            bool large_error = false;
            bool small_error = false;

            // Only the model text "SFP16v0" passes. For example, "Unknown" after a clear fails.
            if (FlashConfig_Model.Text == "SFP16v0")
            {
                FlashConfig_Model.FontWeight = FontWeights.Normal;
            }
            else
            {
                FlashConfig_Model.FontWeight = FontWeights.Bold;
                large_error = true;
            }

            // A serial shorter than 5 characters fails. For example, "1234" fails and "12345"
            // passes.
            if (FlashConfig_PCBSerial.Text == "Unknown" || FlashConfig_PCBSerial.Text.Length < 5)
            {
                // Also reached for "Unknown". That text is seven characters long and would pass
                // the length test on its own, so the equality test is what makes the cleared value
                // fail.
                FlashConfig_PCBSerial.FontWeight = FontWeights.Bold;
                large_error = true;
            }
            else
            {
                FlashConfig_PCBSerial.FontWeight = FontWeights.Normal;
            }

            // With no device attached, the PCB version cannot be read and counts as a large error.
            if (_Item == null)
            {
                FlashConfig_PCBVersion.FontWeight = FontWeights.Bold;
                large_error = true;
            }
            else
            {
                // Version 0 and negative values fail. Versions 1 and up pass, even those
                // version_to_string labels "Unknown".
                if (_Item.btf1x_right_pcb_version < 1)
                {
                    // This check reads the device's number, not the FlashConfig_PCBVersion text.
                    // The colour follows the number even while the text shows a label or
                    // "Unknown".
                    FlashConfig_PCBVersion.FontWeight = FontWeights.Bold;
                    large_error = true;
                }
                else
                {
                    FlashConfig_PCBVersion.FontWeight = FontWeights.Normal;
                }
            }

            // The same precedence as the MCU box: failed over warning over OK.
            if (large_error)
            {
                BoxFirmware.Fill = InitFailed;
            }
            else if (small_error)
            {
                BoxFirmware.Fill = InitWarning;
            }
            else
            {
                BoxFirmware.Fill = InitOK;
            }
        }

        /// <summary>
        /// Null and empty text both show as "Unknown", which the background checks then treat as a
        /// failure.
        /// </summary>
        private string string_or_unknown(string input)
        {
            // Used for every device string shown in the MCU and firmware fields. For example, null
            // and "" both return "Unknown", while a single space is returned as it is.
            if (input == null)
            {
                return "Unknown";
            }
            else if (input == "")
            {
                return "Unknown";
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Only versions 1 and 2 have names. Any other value keeps its number, so 3 shows as "3
        /// Unknown".
        /// </summary>
        private string version_to_string(int input)
        {
            // Any other number keeps its digits, 0 and negatives included. For example, 0 gives "0
            // Unknown" and -1 gives "-1 Unknown".
            if (input == 1)
            {
                return "V1.0_201912";
            }
            else if (input == 2)
            {
                return "V1.1_202002";
            }
            else
            {
                return input.ToString() + " Unknown";
            }
        }

        /// <summary>
        /// Each if compares e.PropertyName with an exact, case-sensitive string, and the ifs do not
        /// exclude one another. A name that matches none changes nothing. The sender is ignored,
        /// and every branch reads the current _Item. Single-field branches rewrite one text and
        /// rerun the matching background check, while the two synthetic names rewrite the whole
        /// set.
        /// </summary>
        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events can arrive after detaching, and every branch below reads _Item.
            if (_Item == null)
            {
                return;
            }

            if (e.PropertyName == "right.MCU_Dev")
            {
                // A null or empty MCU_Dev becomes "Unknown". That is neither of the two accepted
                // device texts, so it colours the MCU box as failed.
                STM32_Device.Text = string_or_unknown(((ISTM32)_Item.right).MCU_Dev);
                Update_MCU_BackGround();
            }

            if (e.PropertyName == "right.MCU_RevCode")
            {
                // The revision text is only displayed. Update_MCU_BackGround has no pass rule for
                // it beyond font weight, so this call just keeps the colour current.
                STM32_Revision.Text = string_or_unknown(((ISTM32)_Item.right).MCU_RevCode);
                Update_MCU_BackGround();
            }

            // Each of the three UID words is printed as 8 uppercase hex digits, giving 24
            // characters. For example, 0x1A becomes "0000001A".
            if (e.PropertyName == "right.STM32_UIDw0" || e.PropertyName == "right.STM32_UIDw1" || e.PropertyName == "right.STM32_UIDw2")
            {
                // Unlike the refresh branch, this one prints a zero word as digits. For example,
                // the words 0x1A, 0 and 0x2B give "0000001A000000000000002B". A change to any one
                // of the three names rebuilds all 24 characters from the current words.
                STM32_UniqeId.Text = ((ISTM32)_Item.right).STM32_UIDw0.ToString("X8") + ((ISTM32)_Item.right).STM32_UIDw1.ToString("X8") + ((ISTM32)_Item.right).STM32_UIDw2.ToString("X8");
                Update_MCU_BackGround();
            }

            if (e.PropertyName == "right.MCU_Storage")
            {
                STM32_FlashSize.Text = string_or_unknown(((ISTM32)_Item.right).MCU_Storage);
                Update_MCU_BackGround();
            }

            if (e.PropertyName == "btf1x_right_model")
            {
                FlashConfig_Model.Text = string_or_unknown(_Item.btf1x_right_model);
                Update_Firmware_BackGround();
            }

            if (e.PropertyName == "btf1x_right_pcb_serialnumber")
            {
                FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_right_pcb_serialnumber);
                Update_Firmware_BackGround();
            }

            if (e.PropertyName == "btf1x_right_pcb_version")
            {
                // For example, 2 shows "V1.1_202002" and 5 shows "5 Unknown". The colour still
                // comes from the number, so 5 passes.
                FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_right_pcb_version);
                Update_Firmware_BackGround();
            }

            // A null log disables the button and unchecks it, which also hides the log box through
            // the Unchecked handler. A non-null log replaces the text box contents.
            if (e.PropertyName == "btf1x_debuglog_right_daughterboard")
            {
                btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_right_daughterboard != null;
                if (!btnViewBootLog.IsEnabled)
                {
                    btnViewBootLog.IsChecked = false;
                }
                else
                {
                    // The whole text is replaced with the device's current log on each change. The
                    // button's checked state, and with it the log's visibility, is left as it was.
                    ViewBootLog.Text = _Item.btf1x_debuglog_right_daughterboard;
                }
            }

            if (e.PropertyName == "debuginfo_refresh")
            {
                // Reads every field straight from the device in one pass. When right is null, all
                // four MCU fields become "Unknown". "Unknown" fails the flash-size test, so the
                // MCU box is coloured as failed.
                if (_Item.right != null)
                {
                    STM32_Device.Text = string_or_unknown(((ISTM32)_Item.right).MCU_Dev);
                    STM32_Revision.Text = string_or_unknown(((ISTM32)_Item.right).MCU_RevCode);
                    // The UID is shown only when all three words are nonzero. If any word is zero,
                    // the whole UID reads "Unknown".
                    if (((ISTM32)_Item.right).STM32_UIDw0 != 0 && ((ISTM32)_Item.right).STM32_UIDw1 != 0 && ((ISTM32)_Item.right).STM32_UIDw2 != 0)
                    {
                        STM32_UniqeId.Text = ((ISTM32)_Item.right).STM32_UIDw0.ToString("X8") + ((ISTM32)_Item.right).STM32_UIDw1.ToString("X8") + ((ISTM32)_Item.right).STM32_UIDw2.ToString("X8");
                    }
                    else
                    {
                        STM32_UniqeId.Text = "Unknown";
                    }
                    STM32_FlashSize.Text = string_or_unknown(((ISTM32)_Item.right).MCU_Storage);
                }
                else
                {
                    STM32_Device.Text = "Unknown";
                    STM32_Revision.Text = "Unknown";
                    STM32_UniqeId.Text = "Unknown";
                    STM32_FlashSize.Text = "Unknown";
                }
                // One background check runs after all four fields are set, so the colour reflects
                // the whole set rather than a half-updated one.
                Update_MCU_BackGround();

                // The firmware fields follow the same pattern: fill them all, then run one check.
                // The boot log lines repeat the single-property branch for
                // btf1x_debuglog_right_daughterboard.
                FlashConfig_Model.Text = string_or_unknown(_Item.btf1x_right_model);
                FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_right_pcb_serialnumber);
                FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_right_pcb_version);
                btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_right_daughterboard != null;
                if (!btnViewBootLog.IsEnabled)
                {
                    btnViewBootLog.IsChecked = false;
                }
                else
                {
                    ViewBootLog.Text = _Item.btf1x_debuglog_right_daughterboard;
                }
                Update_Firmware_BackGround();
            }

            // The Item setter makes this call while the outgoing device is still in _Item.
            if (e.PropertyName == "debuginfo_clear")
            {
                // Recomputes the MCU colour from the STM32 texts and the temperature slot as they
                // stand at this point.
                Update_MCU_BackGround();

                // Resetting these to "Unknown" makes Update_Firmware_BackGround colour the box as
                // failed.
                FlashConfig_Model.Text = "Unknown";
                FlashConfig_PCBSerial.Text = "Unknown";
                FlashConfig_PCBVersion.Text = "Unknown";
                btnViewBootLog.IsEnabled = false;
                // Unchecking also collapses the boot log view.
                btnViewBootLog.IsChecked = false;
                Update_Firmware_BackGround();
            }
        }

        /// <summary>
        /// Ports arrive as TelnetOutputPort items. Add hands each in-range port, with its
        /// debug_GS12150 result, to the tracker with the same id. Remove and Reset hand that
        /// tracker nulls. Replace and Move match no case and change nothing.
        /// </summary>
        private void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The foreach casts each item, so anything in NewItems that is not a
                    // TelnetOutputPort throws InvalidCastException.
                    foreach (TelnetObjectBTF1x.TelnetOutputPort TOP in e.NewItems)
                    {
                        // This panel handles only ports 17..32. Other ids belong elsewhere and are
                        // skipped, which also keeps the dictionary lookup inside its keys.
                        if (TOP.Id >= 17 && TOP.Id <= 32)
                        {
                            // debug_GS12150 is called here, once per port, when the port is added.
                            // Later property changes on the port do not call it again from this
                            // method.
                            Outputs[TOP.Id].SetPort(TOP, TOP.debug_GS12150());
                        }
                    }
                    break;

                // Remove and Reset share one path, and both walk e.OldItems. When a device is
                // detached, the Item setter fills that list with the full port list.
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (TelnetObjectBTF1x.TelnetOutputPort TOP in e.OldItems)
                    {
                        if (TOP.Id >= 17 && TOP.Id <= 32)
                        {
                            // Passing null detaches the tracker from the port and its reclocker
                            // data.
                            Outputs[TOP.Id].SetPort(null, null);
                        }
                    }
                    break;
            }
        }
        #region
        /// <summary>
        /// Every diagnostic slot in this region follows one pattern. A backing field; a setter that
        /// moves the PropertyChanged subscription from the old entry to the new one and syncs the
        /// display at once; and a handler that updates the text and reruns the box check. A chip's
        /// Init and CommErr slots share one check, so a change in either recolours the box.
        /// </summary>
        private DiagnosticsEntry _prop_U41_Init = null;
        private DiagnosticsEntry prop_U41_Init
        {
            get { return _prop_U41_Init; }
            set
            {
                // Assigning the same entry twice returns early. Without this, the handler would be
                // attached twice and every update would run twice.
                if (_prop_U41_Init == value)
                    return;

                // Detach from the previous entry first, so a replaced entry no longer drives this
                // display.
                if (_prop_U41_Init != null)
                {
                    _prop_U41_Init.PropertyChanged -= _prop_U41_Init_PropertyChanged;
                }

                _prop_U41_Init = value;

                if (_prop_U41_Init != null)
                {
                    _prop_U41_Init.PropertyChanged += _prop_U41_Init_PropertyChanged;
                    // Sync with the entry's current value right away. Otherwise the display waits
                    // for the next change notification.
                    _prop_U41_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
                }
                else
                {
                    // With no entry, the background check sees null and colours the box as failed.
                    Update_U41_Background();
                    // Unchecked because with no entry there is no init result to show. The
                    // background call just above has already coloured the box as failed, since
                    // this slot is now null.
                    U41_InitOk.IsChecked = false;
                }
            }
        }
        private void _prop_U41_Init_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                // Init OK is checked only when the value equals both IntegerFaultMinValue and
                // IntegerFaultMaxValue. In effect, min, max and value must all be the same number.
                U41_InitOk.IsChecked = _prop_U41_Init.ValueInteger == _prop_U41_Init.IntegerFaultMinValue && _prop_U41_Init.ValueInteger == _prop_U41_Init.IntegerFaultMaxValue;
                // Recomputed on every value change, because the box depends on this entry and the
                // CommErr slot together. For example, with min 1 and max 1, a value of 1 checks
                // the box and 0 unchecks it.
                Update_U41_Background();
            }
        }

        /// <summary>
        /// The comm-error slot for U41. Its Value string is shown as it is and, once init has
        /// passed, decides between OK and warning.
        /// </summary>
        private DiagnosticsEntry _prop_U41_CommErr = null;
        private DiagnosticsEntry prop_U41_CommErr
        {
            get { return _prop_U41_CommErr; }
            set
            {
                // With this early return, repeating an Add for an entry the slot already holds
                // neither subscribes twice nor resyncs the display.
                if (_prop_U41_CommErr == value)
                    return;

                if (_prop_U41_CommErr != null)
                {
                    _prop_U41_CommErr.PropertyChanged -= _prop_U41_CommErr_PropertyChanged;
                }

                _prop_U41_CommErr = value;

                if (_prop_U41_CommErr != null)
                {
                    _prop_U41_CommErr.PropertyChanged += _prop_U41_CommErr_PropertyChanged;
                    // Syncs with "Value" because that is the only name the handler reacts to. Any
                    // other name would leave the text unset until the next change.
                    _prop_U41_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Update_U41_Background();
                    // "Unkn" marks a missing entry. The call just above has already coloured the
                    // box as failed.
                    U41_ComErrors.Text = "Unkn";
                }
            }
        }
        private void _prop_U41_CommErr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Only Value changes are acted on. Other property changes on this entry do nothing
                // here.
                U41_ComErrors.Text = _prop_U41_CommErr.Value;
                Update_U41_Background();
            }
        }

        private void Update_U41_Background()
        {
            // If either entry has not arrived yet, the box is shown as failed rather than left
            // blank.
            if (prop_U41_Init != null && prop_U41_CommErr != null)
            {
                // The exact inverse of the Init OK check. If the value differs from either bound,
                // the box is coloured as failed, whatever the comm error count.
                if (prop_U41_Init.ValueInteger != prop_U41_Init.IntegerFaultMinValue || prop_U41_Init.ValueInteger != prop_U41_Init.IntegerFaultMaxValue)
                {
                    // For example, with min and max both 1, a value of 1 moves on to the
                    // comm-error test, where "0" gives OK and "3" gives a warning. A value of 0
                    // gives failed whatever the count.
                    BoxU41.Fill = InitFailed;
                    return;
                }
                // This is a string comparison. Only the exact text "0" counts as no errors, so
                // "00" or " 0" shows a warning.
                BoxU41.Fill = prop_U41_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU41.Fill = InitFailed;
            }
        }

        /// <summary>
        /// U45's Init slot. It behaves like U41's, with its own check box and
        /// Update_U45_Background, and is filled from OptionIndex 2052.
        /// </summary>
        private DiagnosticsEntry _prop_U45_Init = null;
        private DiagnosticsEntry prop_U45_Init
        {
            get { return _prop_U45_Init; }
            set
            {
                if (_prop_U45_Init == value)
                    return;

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
                    Update_U45_Background();
                    U45_InitOk.IsChecked = false;
                }
            }
        }
        private void _prop_U45_Init_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U45_InitOk.IsChecked = _prop_U45_Init.ValueInteger == _prop_U45_Init.IntegerFaultMinValue && _prop_U45_Init.ValueInteger == _prop_U45_Init.IntegerFaultMaxValue;
                Update_U45_Background();
            }
        }

        /// <summary>
        /// U45's comm-error slot, filled from OptionIndex 2053. The same rules as U41's, shown in
        /// U45_ComErrors.
        /// </summary>
        private DiagnosticsEntry _prop_U45_CommErr = null;
        private DiagnosticsEntry prop_U45_CommErr
        {
            get { return _prop_U45_CommErr; }
            set
            {
                if (_prop_U45_CommErr == value)
                    return;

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
                    Update_U45_Background();
                    U45_ComErrors.Text = "Unkn";
                }
            }
        }
        private void _prop_U45_CommErr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                U45_ComErrors.Text = _prop_U45_CommErr.Value;
                Update_U45_Background();
            }
        }

        /// <summary>
        /// The same rule as Update_U41_Background. A missing slot, or an init value off its limits,
        /// gives failed. Otherwise a comm-error text of "0" gives OK and anything else a warning.
        /// </summary>
        private void Update_U45_Background()
        {
            if (prop_U45_Init != null && prop_U45_CommErr != null)
            {
                if (prop_U45_Init.ValueInteger != prop_U45_Init.IntegerFaultMinValue || prop_U45_Init.ValueInteger != prop_U45_Init.IntegerFaultMaxValue)
                {
                    BoxU45.Fill = InitFailed;
                    return;
                }
                BoxU45.Fill = prop_U45_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU45.Fill = InitFailed;
            }
        }

        /// <summary>
        /// U74's Init slot, filled from OptionIndex 2048. It behaves like the U41 one.
        /// </summary>
        private DiagnosticsEntry _prop_U74_Init = null;
        private DiagnosticsEntry prop_U74_Init
        {
            get { return _prop_U74_Init; }
            set
            {
                if (_prop_U74_Init == value)
                    return;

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
                    Update_U74_Background();
                    U74_InitOk.IsChecked = false;
                }
            }
        }
        private void _prop_U74_Init_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U74_InitOk.IsChecked = _prop_U74_Init.ValueInteger == _prop_U74_Init.IntegerFaultMinValue && _prop_U74_Init.ValueInteger == _prop_U74_Init.IntegerFaultMaxValue;
                Update_U74_Background();
            }
        }

        /// <summary>
        /// U74's comm-error slot, filled from OptionIndex 2049.
        /// </summary>
        private DiagnosticsEntry _prop_U74_CommErr = null;
        private DiagnosticsEntry prop_U74_CommErr
        {
            get { return _prop_U74_CommErr; }
            set
            {
                if (_prop_U74_CommErr == value)
                    return;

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
                    U74_ComErrors.Text = "Unkn";
                }
            }
        }
        private void _prop_U74_CommErr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                U74_ComErrors.Text = _prop_U74_CommErr.Value;
                Update_U74_Background();
            }
        }

        /// <summary>
        /// The same three-way rule, applied to BoxU74.
        /// </summary>
        private void Update_U74_Background()
        {
            if (prop_U74_Init != null && prop_U74_CommErr != null)
            {
                if (prop_U74_Init.ValueInteger != prop_U74_Init.IntegerFaultMinValue || prop_U74_Init.ValueInteger != prop_U74_Init.IntegerFaultMaxValue)
                {
                    BoxU74.Fill = InitFailed;
                    return;
                }
                BoxU74.Fill = prop_U74_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU74.Fill = InitFailed;
            }
        }

        /// <summary>
        /// The U69 temperature slot has no box of its own. It feeds STM32_Temp and the temperature
        /// test inside Update_MCU_BackGround, where a null slot counts as a large error.
        /// </summary>
        private DiagnosticsEntry _prop_U69_temp = null;
        private DiagnosticsEntry prop_U69_temp
        {
            get { return _prop_U69_temp; }
            set
            {
                if (_prop_U69_temp == value)
                    return;

                if (_prop_U69_temp != null)
                {
                    _prop_U69_temp.PropertyChanged -= _prop_U69_temp_PropertyChanged;
                }

                _prop_U69_temp = value;

                if (_prop_U69_temp != null)
                {
                    _prop_U69_temp.PropertyChanged += _prop_U69_temp_PropertyChanged;
                    // Temperature is keyed on ValueIntegerFormated, not ValueInteger, because the
                    // text shown is the formatted value.
                    _prop_U69_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
                }
                else
                {
                    // The MCU colour is not recomputed here. It picks up the null slot at the next
                    // MCU field or temperature update.
                    STM32_Temp.Text = "Unkn";
                }
            }
        }

        private void _prop_U69_temp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueIntegerFormated")
            {
                // The text comes from ValueIntegerFormated, while the threshold test reads
                // ValueInteger, so the text and the colour come from two properties of the same
                // entry.
                STM32_Temp.Text = _prop_U69_temp.ValueIntegerFormated;
                Update_MCU_BackGround();
            }
            // Threshold changes can flip the MCU colour without any change in the reading.
            if (e.PropertyName == "IntegerFaultMaxValue" || e.PropertyName == "IntegerWarningMaxValue")
            {
                Update_MCU_BackGround();
            }
        }
        /// <summary>
        /// U73's Init slot, filled from OptionIndex 2054. It behaves like the U41 one.
        /// </summary>
        private DiagnosticsEntry _prop_U73_Init = null;
        private DiagnosticsEntry prop_U73_Init
        {
            get { return _prop_U73_Init; }
            set
            {
                if (_prop_U73_Init == value)
                    return;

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
                    Update_U73_Background();
                    U73_InitOk.IsChecked = false;
                }
            }
        }
        private void _prop_U73_Init_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueInteger")
            {
                U73_InitOk.IsChecked = _prop_U73_Init.ValueInteger == _prop_U73_Init.IntegerFaultMinValue && _prop_U73_Init.ValueInteger == _prop_U73_Init.IntegerFaultMaxValue;
                Update_U73_Background();
            }
        }

        /// <summary>
        /// U73's comm-error slot, filled from OptionIndex 2055.
        /// </summary>
        private DiagnosticsEntry _prop_U73_CommErr = null;
        private DiagnosticsEntry prop_U73_CommErr
        {
            get { return _prop_U73_CommErr; }
            set
            {
                if (_prop_U73_CommErr == value)
                    return;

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
                    Update_U73_Background();
                    U73_ComErrors.Text = "Unkn";
                }
            }
        }
        private void _prop_U73_CommErr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                U73_ComErrors.Text = _prop_U73_CommErr.Value;
                Update_U73_Background();
            }
        }

        /// <summary>
        /// The same three-way rule, applied to BoxU73.
        /// </summary>
        private void Update_U73_Background()
        {
            if (prop_U73_Init != null && prop_U73_CommErr != null)
            {
                if (prop_U73_Init.ValueInteger != prop_U73_Init.IntegerFaultMinValue || prop_U73_Init.ValueInteger != prop_U73_Init.IntegerFaultMaxValue)
                {
                    BoxU73.Fill = InitFailed;
                    return;
                }
                BoxU73.Fill = prop_U73_CommErr.Value == "0" ? InitOK : InitWarning;
            }
            else
            {
                BoxU73.Fill = InitFailed;
            }
        }

        /// <summary>
        /// The insertion-event slot, filled from OptionIndex 2096. Unlike the chip slots, a missing
        /// entry leaves BoxI2C transparent rather than failed.
        /// </summary>
        private DiagnosticsEntry _Insertion_DE = null;
        private DiagnosticsEntry Insertion_DE
        {
            get { return _Insertion_DE; }
            set
            {
                if (_Insertion_DE == value)
                    return;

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
                    // Colour rule: a value at or below IntegerWarningMaxValue gives InitOK, a value
                    // at or below IntegerMaxValue gives InitWarning, and anything above gives
                    // InitFailed. For example, with warning max 10 and max 100, a value of 50
                    // gives InitWarning.
                    BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                        (_Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed);
                }
                else
                {
                    InsertionEvents.Text = "Events: unknown";
                    // Transparent shows "no data" as distinct from the failed colour used
                    // elsewhere.
                    BoxI2C.Fill = Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Three property names are handled here. A change to IntegerFaultMaxValue, or to any other
        /// property, is ignored.
        /// </summary>
        private void _Insertion_DE_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                InsertionEvents.Text = "Events: " + _Insertion_DE.Value + " pkts/sec";
                // The same three-way colour rule as in the setter. It is repeated here so that a
                // value change recolours the box.
                BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                        (_Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed);
            }
            else if (e.PropertyName == "IntegerWarningMaxValue" || e.PropertyName == "IntegerMaxValue")
            {
                // A change to either limit can move the colour even when the value stays the same,
                // so the box is re-evaluated.
                BoxI2C.Fill = _Insertion_DE.ValueInteger <= _Insertion_DE.IntegerWarningMaxValue ? InitOK :
                        (_Insertion_DE.ValueInteger <= _Insertion_DE.IntegerMaxValue ? InitWarning : InitFailed);
            }
        }
        /// <summary>
        /// Indexes not listed fall through the switch and are ignored. A second entry with an index
        /// already in use replaces the first, because the slot setter detaches the old entry.
        /// </summary>
        private void Diag_Added(DiagnosticsEntry DE)
        {
            // Maps diagnostic option indexes to display slots. The reclocker entries come in
            // groups of four: one Init/CommErr pair for a port in 17..24, then one pair for the
            // port 8 higher. For example, 2056 and 2057 are port 17, and 2058 and 2059 are port
            // 25.
            switch (DE.OptionIndex)
            {
                // Index 29 is the diagnostic ID given in the class summary. It feeds the MCU
                // temperature test.
                case 29: prop_U69_temp = DE; break;

                case 2096: Insertion_DE = DE; break;

                // The chip entries use 2048..2055 in Init/CommErr pairs, in the order U74, U41,
                // U45, U73.
                case 2048: prop_U74_Init = DE; break;
                case 2049: prop_U74_CommErr = DE; break;
                case 2050: prop_U41_Init = DE; break;
                case 2051: prop_U41_CommErr = DE; break;
                case 2052: prop_U45_Init = DE; break;
                case 2053: prop_U45_CommErr = DE; break;
                case 2054: prop_U73_Init = DE; break;
                case 2055: prop_U73_CommErr = DE; break;

                // The reclocker grouping as a formula: for a port p in 17..24, the group starts at
                // 2056 + 4 × (p − 17). For example, port 20 gives 2068 and 2069 for itself, and
                // 2070 and 2071 for port 28.
                case 2056: RCs[17].prop_Init = DE; break;
                case 2057: RCs[17].prop_CommErr = DE; break;
                case 2058: RCs[25].prop_Init = DE; break;
                case 2059: RCs[25].prop_CommErr = DE; break;

                case 2060: RCs[18].prop_Init = DE; break;
                case 2061: RCs[18].prop_CommErr = DE; break;
                case 2062: RCs[26].prop_Init = DE; break;
                case 2063: RCs[26].prop_CommErr = DE; break;

                case 2064: RCs[19].prop_Init = DE; break;
                case 2065: RCs[19].prop_CommErr = DE; break;
                case 2066: RCs[27].prop_Init = DE; break;
                case 2067: RCs[27].prop_CommErr = DE; break;

                case 2068: RCs[20].prop_Init = DE; break;
                case 2069: RCs[20].prop_CommErr = DE; break;
                case 2070: RCs[28].prop_Init = DE; break;
                case 2071: RCs[28].prop_CommErr = DE; break;

                case 2072: RCs[21].prop_Init = DE; break;
                case 2073: RCs[21].prop_CommErr = DE; break;
                case 2074: RCs[29].prop_Init = DE; break;
                case 2075: RCs[29].prop_CommErr = DE; break;

                case 2076: RCs[22].prop_Init = DE; break;
                case 2077: RCs[22].prop_CommErr = DE; break;
                case 2078: RCs[30].prop_Init = DE; break;
                case 2079: RCs[30].prop_CommErr = DE; break;

                case 2080: RCs[23].prop_Init = DE; break;
                case 2081: RCs[23].prop_CommErr = DE; break;
                case 2082: RCs[31].prop_Init = DE; break;
                case 2083: RCs[31].prop_CommErr = DE; break;

                case 2084: RCs[24].prop_Init = DE; break;
                case 2085: RCs[24].prop_CommErr = DE; break;
                case 2086: RCs[32].prop_Init = DE; break;
                case 2087: RCs[32].prop_CommErr = DE; break;

                // SFP read-error index = 1552 + (port - 17). For example, port 20 maps to 1555.
                case 1552: SFPs[17].DiagReadError = DE; break;
                case 1553: SFPs[18].DiagReadError = DE; break;
                case 1554: SFPs[19].DiagReadError = DE; break;
                case 1555: SFPs[20].DiagReadError = DE; break;

                case 1556: SFPs[21].DiagReadError = DE; break;
                case 1557: SFPs[22].DiagReadError = DE; break;
                case 1558: SFPs[23].DiagReadError = DE; break;
                case 1559: SFPs[24].DiagReadError = DE; break;

                case 1560: SFPs[25].DiagReadError = DE; break;
                case 1561: SFPs[26].DiagReadError = DE; break;
                case 1562: SFPs[27].DiagReadError = DE; break;
                case 1563: SFPs[28].DiagReadError = DE; break;

                case 1564: SFPs[29].DiagReadError = DE; break;
                case 1565: SFPs[30].DiagReadError = DE; break;
                case 1566: SFPs[31].DiagReadError = DE; break;
                case 1567: SFPs[32].DiagReadError = DE; break;
            }
        }
        /// <summary>
        /// A slot is cleared by index alone, without checking that it holds DE. If two entries
        /// shared an index, removing either one would empty the slot.
        /// </summary>
        private void Diag_Removed(DiagnosticsEntry DE)
        {
            // This must mirror Diag_Added index for index. Setting a slot to null detaches its
            // handler and resets the display.
            switch (DE.OptionIndex)
            {
                case 29: prop_U69_temp = null; break;

                case 2096: Insertion_DE = null; break;

                case 2048: prop_U74_Init = null; break;
                case 2049: prop_U74_CommErr = null; break;
                case 2050: prop_U41_Init = null; break;
                case 2051: prop_U41_CommErr = null; break;
                case 2052: prop_U45_Init = null; break;
                case 2053: prop_U45_CommErr = null; break;
                case 2054: prop_U73_Init = null; break;
                case 2055: prop_U73_CommErr = null; break;

                case 2056: RCs[17].prop_Init = null; break;
                case 2057: RCs[17].prop_CommErr = null; break;
                case 2058: RCs[25].prop_Init = null; break;
                case 2059: RCs[25].prop_CommErr = null; break;

                case 2060: RCs[18].prop_Init = null; break;
                case 2061: RCs[18].prop_CommErr = null; break;
                case 2062: RCs[26].prop_Init = null; break;
                case 2063: RCs[26].prop_CommErr = null; break;

                case 2064: RCs[19].prop_Init = null; break;
                case 2065: RCs[19].prop_CommErr = null; break;
                case 2066: RCs[27].prop_Init = null; break;
                case 2067: RCs[27].prop_CommErr = null; break;

                case 2068: RCs[20].prop_Init = null; break;
                case 2069: RCs[20].prop_CommErr = null; break;
                case 2070: RCs[28].prop_Init = null; break;
                case 2071: RCs[28].prop_CommErr = null; break;

                case 2072: RCs[21].prop_Init = null; break;
                case 2073: RCs[21].prop_CommErr = null; break;
                case 2074: RCs[29].prop_Init = null; break;
                case 2075: RCs[29].prop_CommErr = null; break;

                case 2076: RCs[22].prop_Init = null; break;
                case 2077: RCs[22].prop_CommErr = null; break;
                case 2078: RCs[30].prop_Init = null; break;
                case 2079: RCs[30].prop_CommErr = null; break;

                case 2080: RCs[23].prop_Init = null; break;
                case 2081: RCs[23].prop_CommErr = null; break;
                case 2082: RCs[31].prop_Init = null; break;
                case 2083: RCs[31].prop_CommErr = null; break;

                case 2084: RCs[24].prop_Init = null; break;
                case 2085: RCs[24].prop_CommErr = null; break;
                case 2086: RCs[32].prop_Init = null; break;
                case 2087: RCs[32].prop_CommErr = null; break;

                // The SFP read-error slots are cleared with the same 1552 + (port − 17) rule that
                // Diag_Added uses.
                case 1552: SFPs[17].DiagReadError = null; break;
                case 1553: SFPs[18].DiagReadError = null; break;
                case 1554: SFPs[19].DiagReadError = null; break;
                case 1555: SFPs[20].DiagReadError = null; break;

                case 1556: SFPs[21].DiagReadError = null; break;
                case 1557: SFPs[22].DiagReadError = null; break;
                case 1558: SFPs[23].DiagReadError = null; break;
                case 1559: SFPs[24].DiagReadError = null; break;

                case 1560: SFPs[25].DiagReadError = null; break;
                case 1561: SFPs[26].DiagReadError = null; break;
                case 1562: SFPs[27].DiagReadError = null; break;
                case 1563: SFPs[28].DiagReadError = null; break;

                case 1564: SFPs[29].DiagReadError = null; break;
                case 1565: SFPs[30].DiagReadError = null; break;
                case 1566: SFPs[31].DiagReadError = null; break;
                case 1567: SFPs[32].DiagReadError = null; break;
            }
        }
        /// <summary>
        /// Replace and Move match no case and are ignored. Reset is handled together with Remove
        /// and walks e.OldItems.
        /// </summary>
        private void Diagnostics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each entry is routed by OptionIndex. Indexes not listed in Diag_Added are
                    // ignored.
                    foreach (DiagnosticsEntry DE in e.NewItems)
                    {
                        // Entries are routed through Diag_Added one at a time, so a batch add
                        // behaves like a series of single adds.
                        Diag_Added(DE);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (DiagnosticsEntry DE in e.OldItems)
                    {
                        Diag_Removed(DE);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// SFP's track via index.
        /// </summary>
        private void SFP_Removed(SFPModule SM)
        {

            // Only ports 17..32 have trackers here. Other indexes are skipped, which keeps the
            // dictionary lookup inside its keys.
            if (SM.PortIndex < 17)
                return;
            if (SM.PortIndex > 32)
                return;
            // The tracker is cleared by port index alone, without checking that it holds SM.
            // Removing any module reported for this port empties that port's tracker.
            SFPs[SM.PortIndex].SM = null;
        }
        private void SFP_Added(SFPModule SM)
        {
            if (SM.PortIndex < 17)
                return;
            if (SM.PortIndex > 32)
                return;
            // A later module with the same PortIndex replaces the one the tracker holds.
            SFPs[SM.PortIndex].SM = SM;
        }
        /// <summary>
        /// Replace and Move are ignored here, as in the other collection handlers. This method
        /// serves both the live subscription and the Item setter's replays, which pass a null
        /// sender.
        /// </summary>
        private void ModulesByIndex_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Add and Remove both go through SFP_Added and SFP_Removed, which skip ports
                // outside 17..32.
                case NotifyCollectionChangedAction.Add:
                    // ModulesByIndex reports KeyValuePair items, not bare modules. The port is
                    // taken from the module's PortIndex, not from the key.
                    foreach (KeyValuePair<uint, SFPModule> KVP in e.NewItems)
                    {
                        SFPModule SM = KVP.Value;
                        SFP_Added(SM);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (KeyValuePair<uint, SFPModule> KVP in e.OldItems)
                    {
                        SFPModule SM = KVP.Value;
                        SFP_Removed(SM);
                    }
                    break;
            }
        }
        /// <summary>
        /// Does nothing while no device is attached.
        /// </summary>
        private void Button_Unlock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The call goes to the device attached at the moment of the click. Nothing in this
            // panel changes as a direct result.
            if (_Item != null)
                _Item.UnlockDebug();
        }
        /// <summary>
        /// Does nothing while no device is attached.
        /// </summary>
        private void Button_Lock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_Item != null)
                _Item.LockDebug();
        }

        /// <summary>
        /// Both visibility handlers run for user clicks and also for code that sets IsChecked, such
        /// as the property handler when the boot log becomes null.
        /// </summary>
        private void BtnViewBootLog_Checked(object sender, RoutedEventArgs e)
        {
            ViewBootLog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapsed, unlike Hidden, also removes the box from layout.
        /// </summary>
        private void BtnViewBootLog_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewBootLog.Visibility = Visibility.Collapsed;
        }

        private void ViewBootLog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the boot log box inside the canvas. If the box is taller than the space below
            // the button, it is moved up so its bottom meets the canvas bottom. For example, with
            // canvas height 1100 and button top 820 there are 280 units of room, so a 400-high box
            // is placed at top 700.
            double Top = Canvas.GetTop(btnViewBootLog);
            // MasterCanvas.Height is the height set explicitly on the canvas. If that height or
            // the button's Canvas.Top were unset, it would be NaN in WPF, so the comparison below
            // would be false and the else branch would run.
            double Bottom = MasterCanvas.Height - Top;

            if (e.NewSize.Height > Bottom)
            {
                // If the box is taller than the whole canvas, the top goes negative. For example,
                // a 1200-high box in an 1100-high canvas is placed at top −100.
                Canvas.SetTop(ViewBootLog, MasterCanvas.Height - e.NewSize.Height);
            }
            else
            {
                // When the box fits, its top lines up with the top of the button.
                Canvas.SetTop(ViewBootLog, Top);
            }
        }
    }
}
