using libemnema;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : System.Windows.Window, IInvoker
    {
        #region SetSerial secret kit

        /// <summary>
        /// Letters typed while exactly Ctrl+Alt is held, upper-cased and appended in Window_KeyUp;
        /// releasing any key without that modifier pair empties it. Being static, it is shared by
        /// every MainWindow instance.
        /// </summary>
        private static string buffer = "";

        /// <summary>
        /// The last password confirmed in each serial-number dialog, one per device type, kept for
        /// the lifetime of the window so the next dialog of that type opens prefilled. Each is
        /// updated only when its dialog returns true.
        /// </summary>
        private string BM05SetSerialLastPassword = "";
        private string BarnColor_4x3G_SDI_SetSerialLastPassword = "";
        private string BarnColor_4xEthPoE_SetSerialLastPassword = "";
        private string BarnColor_4xSFP_Flex_SetSerialDialog_SetSerialLastPassword = "";
        private string BM22SetSerialLastPassword = "";
        private string BTF141SetSerialLastPassword = "";

        #endregion
        /// <summary>
        /// Status brushes assigned in the constructor, so they stay null until the first MainWindow
        /// is built, and each later window replaces them.
        /// </summary>
        public static Brush DebugView_InitOK;
        public static Brush DebugView_InitWarning;
        public static Brush DebugView_InitFailed;

        //
        // Set while the expanders (VersionChecker, SNMP Traps Receiver and Multicast Search Scope) are restored from the registry,
        // so we can avoid writing to the registry when we do that.
        //
        private readonly bool IgnoreExpanderEvents;

        /// <summary>
        /// Set only by the SHOWSTATS key sequence and never cleared; it decides whether a selected
        /// BarnMini05 also shows TabBM05Stats.
        /// </summary>
        private bool ShowStats = false;

        // Previously selected item, so we can unhook its property changed handlers.
        private object SelectedItemOld = null;
        // GPIO needs to know the matrix too
        private TallyEditor.IGPIOs IGPIOsItem = null;

        /// <summary>
        /// Lets MainWindow_Closing dispose the selection, manager and traps receiver only once,
        /// even if Closing fires again.
        /// </summary>
        private bool ClosedAlready = false;

        /// <summary>
        /// Created in the constructor before InitializeComponent and shared with the child
        /// controls; set privately only.
        /// </summary>
        public TornetraDeviceManager manager { get; private set; }
        public LibEmNeMa emnema { get; private set; }
        /// <summary>
        /// Stays null if opening the registry key in the constructor throws, because that exception
        /// is swallowed.
        /// </summary>
        public RegistryKey RegistryKeyBase { get; private set; } = null;

        /// <summary>
        /// emnema.EventInvoker is set to this window, so LibEmNeMa can route delegates through
        /// here. Dispatcher.Invoke is synchronous: the calling thread waits until the UI thread has
        /// run the delegate and gets its return value.
        /// </summary>
        object IInvoker.Invoke(Delegate d)
        {
            return this.Dispatcher.Invoke(d);
        }

        /// <summary>
        /// True when the caller is on a thread other than the one that owns this window's
        /// Dispatcher, so the caller must go through Invoke.
        /// </summary>
        bool IInvoker.InvokeRequired => !this.Dispatcher.CheckAccess();

        #region BTF41DebugRegisterStuff
        /// <summary>
        /// Stored in the Tag of each entry of the BTF41DebugRegisterSelectIc combo box. ICtype
        /// selects the write method in BTF41DebugRegisters_Editor_Commit, Port is passed to that
        /// method, and Registers is what the register view shows once the entry is picked.
        /// </summary>
        private class BTF41DebugRegisterSelectedIc
        {
            public readonly uint ICtype;
            public readonly int Port;
            /// <summary>
            /// Filled when the combo box entry is built, by the debug_* call on the device, and not
            /// fetched again when the entry is selected.
            /// </summary>
            public readonly System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register> Registers;

            public BTF41DebugRegisterSelectedIc(uint ICtype, int Port, System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register> Registers)
            {
                this.ICtype = ICtype;
                this.Port = Port;
                this.Registers = Registers;
            }
        }
        #endregion

        /// <summary>
        /// showdebug comes from the showdebug.txt file, the ShowDebug registry value or the
        /// SHOWDEBUG key sequence; fandebug comes only from FANDEBUG. Neither is cleared once set.
        /// </summary>
        bool showdebug = false;
        bool fandebug = false;
        /// <summary>
        /// Static flag that the ADVANCED key sequence sets to true; this file only writes it.
        /// </summary>
        public static bool Advanced = false;
        /// <summary>
        /// One tab and view per TSL tally client id, created the first time an id is seen in
        /// Update_GPIO and then reused. Entries are never removed; tabs of clients the current item
        /// lacks are only collapsed.
        /// </summary>
        private readonly Dictionary<uint, TallyClientUI> TallyClientUIs = new Dictionary<uint, TallyClientUI>();



        /// <summary>
        /// A struct, so TallyClientUIs[key] returns a copy; this is harmless because code only
        /// reads Tab and View through it, and those are references to the same controls.
        /// </summary>
        struct TallyClientUI
        {
            public uint Client;
            public TabItem Tab;
            public TSLTallyClientView View;
        }
        /// <summary>
        /// Order matters: the debug flags and the registry key must exist before the manager is
        /// built, the named XAML controls exist only after InitializeComponent, and emnema is
        /// enabled only once every control has its references.
        /// </summary>
        public MainWindow()
        {
            //
            // If .NET crashes who knows what state the program will be in afterwards,
            // so just close it.
            //
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


            // Fixed RGB colours: dark green for OK, dark red for failed, orange for warning.
            DebugView_InitOK = new SolidColorBrush(Color.FromRgb(40, 120, 40));
            DebugView_InitFailed = new SolidColorBrush(Color.FromRgb(128, 20, 20));
            DebugView_InitWarning = new SolidColorBrush(Color.FromRgb(220, 150, 20));

            // Teardown of the selection, manager and traps receiver happens in MainWindow_Closing;
            // emnema is shut down later in OnClosed.
            Closing += MainWindow_Closing;

            // Any exception while opening the registry is swallowed and RegistryKeyBase keeps its
            // null initial value.
            try
            {
                // Software is opened writable, and CreateSubKey opens an existing subkey or
                // creates a missing one, so repeated starts reuse the same two-level key.
                RegistryKey tornetraRegistryKey = Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("Tornetra Technologies");
                RegistryKeyBase = tornetraRegistryKey.CreateSubKey("BarnStudio-1.0");
            }
            catch (Exception ex)
            {

            }

            // Directory.GetCurrentDirectory gives the process working directory, so the file is
            // only found when the program is started with that folder as its working directory.
            // The name match ignores case, so SHOWDEBUG.TXT also counts.
            try
            {
                //
                // Check if a showdebug file exists in the application directory
                // If it does, then enable debugging
                //
                foreach (var fn in Directory.EnumerateFiles(Directory.GetCurrentDirectory()))
                {
                    if (string.Equals(Path.GetFileName(fn), "showdebug.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        showdebug = true;
                    }
                }
            }
            catch
            {

            }
            // Only a DWORD-style int is honoured; any nonzero value turns debug on. The OR means
            // the registry can add debug but can never turn off a switch already set by the file.
            if (RegistryKeyBase.GetValue("ShowDebug") is int v) showdebug |= v != 0;

            // emnema gets this window as its invoker before the manager receives it, so any events
            // it raises can be marshalled to the UI thread.
            emnema = new LibEmNeMa();
            emnema.EventInvoker = this;
            manager = new TornetraDeviceManager(RegistryKeyBase);
            manager.emnema = emnema;

            // The controls named in XAML (TrapsReceiver, Selection, QV, VC and the rest) are null
            // until this call, so all wiring below must come after it.
            InitializeComponent();
            
            // The traps receiver shares the device manager and persists its own settings under the
            // same registry key.
            TrapsReceiver.Manager = manager;
            TrapsReceiver.RegistryKeyBase = RegistryKeyBase;

            // The search scope of each interface is restored from the registry as the interfaces
            // appear, which starts once emnema is enabled below.
            NetworkSelectionUI.RegistryKeyBase = RegistryKeyBase;
            NetworkSelectionUI.emnema = emnema;

            // Selection owns the device list; its SelectedItem drives everything in
            // Selection_PropertyChanged.
            Selection.Manager = manager;
            Selection.RegistryKeyBase = RegistryKeyBase;


            QV.Manager = manager;
            QV.RegistryKeyBase = RegistryKeyBase;


            //
            // Restore the expanders (VersionChecker, SNMP Traps Receiver and Multicast Search Scope)
            // from the registry, without writing their state back while doing so.
            //
            IgnoreExpanderEvents = true;
            // Only int values are applied; a missing or differently typed value leaves the
            // expander as declared in XAML. Setting IsExpanded raises Expanded or Collapsed, whose
            // handlers see IgnoreExpanderEvents and skip the registry write.
            if (RegistryKeyBase.GetValue("VersionCheckerExpanded") is int e1)
            {
                VC.IsExpanded = e1 != 0;
            }
            if (RegistryKeyBase.GetValue("SNMPTrapsReceiverExpanded") is int e2)
            {
                SNMPTrapReceiverExpander.IsExpanded = e2 != 0;
            }
            if (RegistryKeyBase.GetValue("MulticastSearchScopeExpanded") is int e3)
            {
                MulticastSearchScopeExpander.IsExpanded = e3 != 0;
            }
            // From here on, user-driven expand and collapse events are written to the registry
            // again; the field is readonly, so this is its final value.
            IgnoreExpanderEvents = false;
            // Set defaults for the traps debug radios.
            btnTrapsThisDeviceOnly.IsChecked = true;

            Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            this.Title = "BarnStudio v" + version.ToString();

            // Enabled only after NetworkSelectionUI and the other controls have emnema and the
            // registry key, so whatever it starts finds them ready.
            emnema.Enabled = true;

            // MatrixUI is handed to Selection before the handler is hooked. The manual call with
            // "SelectedItem" then syncs every tab with the selection as it is now, so device tabs
            // start collapsed when nothing is selected.
            Selection.IntelligentMatrix = MatrixUI;
            Selection.PropertyChanged += Selection_PropertyChanged;
            Selection_PropertyChanged(Selection, new System.ComponentModel.PropertyChangedEventArgs("SelectedItem"));


            // The version checker gets the live device-container collection and can ask the window
            // to close through its Shutdown event.
            VC.RegistryKeyBase = RegistryKeyBase;
            VC.TornetraDevices = manager.TornetraDeviceContainerCollection;
            VC.Shutdown += VC_Shutdown;
        }

        /// <summary>
        /// Raised by VC; Close runs MainWindow_Closing and then OnClosed, as any other close does.
        /// </summary>
        private void VC_Shutdown()
        {
            this.Close();
        }

        /// <summary>
        /// The network tab appears for an INetworkConfig item or whenever an emnema device is
        /// selected. The 802.1x authentication panel needs an INetworkConfig whose
        /// EmNeMa8021xSupported is true.
        /// </summary>
        private void Selection_PropertyChanged_UpdateNetworkTab()
        {
            if (Selection.SelectedItem is INetworkConfig || Selection.SelectedEmnemaDevice != null)
            {
                TabNetwork.Visibility = Visibility.Visible;
                Network8021xAuthenticationUI.Visibility = Selection.SelectedItem is INetworkConfig s1 && s1.EmNeMa8021xSupported ? Visibility.Visible : Visibility.Collapsed;
                // The as cast yields null for an emnema-only selection, so the configuration panel
                // then has no item even though the tab shows.
                Network8021xConfigurationUI.Item = Selection.SelectedItem as INetworkConfig;
            }
            else
            {
                // Before a tab is collapsed, the TabControl is moved to TabBasicInfo if it was on
                // that tab, so it never keeps showing a hidden tab. The same check-then-collapse
                // pattern is repeated for every optional tab in this file.
                if (Tabs.SelectedItem == TabNetwork)
                {
                    Tabs.SelectedItem = TabBasicInfo;
                }
                TabNetwork.Visibility = Visibility.Collapsed;
                Network8021xAuthenticationUI.Visibility = Visibility.Collapsed;
                Network8021xConfigurationUI.Item = null;
            }
        }

        /// <summary>
        /// Appends entries only and never clears; both callers empty BTF41DebugRegisterSelectIc
        /// first. The matrix entry plus RC ports 1 to 16 make 17 entries; BNCTest adds 16 more
        /// (33), HDBNCv1 adds an EQ/RC and a CD/RC entry for each port 17 to 32 (49), and SFP16v0
        /// adds RC ports 17 to 32 (33).
        /// </summary>
        private void Update_BTF41DebugRegisterSelectIc_Content(TelnetObjectBTF1x BTF1x)
        {
            //
            // Update the selectic table
            //
            BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "Matrix", Tag = new BTF41DebugRegisterSelectedIc(21036, 0, BTF1x.debug_M21036()) });

            // These ports use ICtype 12150, so edits on them go to BTF1_41_GS12150 with the port
            // number.
            for (int I = 1; I <= 16; I++)
            {
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #" + I.ToString(), Tag = new BTF41DebugRegisterSelectedIc(12150, I, BTF1x.debug_GS12150(I)) });
            }
            // Board-specific extra entries. Each debug_* call runs now, while the list is being
            // built, so its register collection is fixed in the Tag.
            if (BTF1x.btf1x_right_model == "BNCTest")
            {
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #17", Tag = new BTF41DebugRegisterSelectedIc(12150, 17, BTF1x.debug_GS12150(17)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #18", Tag = new BTF41DebugRegisterSelectedIc(12554, 18, BTF1x.debug_M23554(18)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD Port #19", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23145(19)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #19", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23428(19)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #20", Tag = new BTF41DebugRegisterSelectedIc(12341, 20, BTF1x.debug_GS12341(20)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD/RC Port #21", Tag = new BTF41DebugRegisterSelectedIc(12381, 21, BTF1x.debug_GS12281(21)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #22", Tag = new BTF41DebugRegisterSelectedIc(12554, 22, BTF1x.debug_M23554(22)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD Port #22", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23145(22)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #22", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23428(22)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #23", Tag = new BTF41DebugRegisterSelectedIc(12554, 23, BTF1x.debug_M23554(23)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD Port #23", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23145(23)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #23", Tag = new BTF41DebugRegisterSelectedIc(23145, 19, BTF1x.debug_M23428(23)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #24", Tag = new BTF41DebugRegisterSelectedIc(12341, 24, BTF1x.debug_GS12341(24)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD/RC Port #24", Tag = new BTF41DebugRegisterSelectedIc(12381, 24, BTF1x.debug_GS12281(24)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #25", Tag = new BTF41DebugRegisterSelectedIc(12341, 25, BTF1x.debug_GS12341(25)) });
                BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD/RC Port #25", Tag = new BTF41DebugRegisterSelectedIc(12381, 21, BTF1x.debug_GS12281(25)) });

                // Moves the debug tab control to TabBTF41Debug only when it is showing something
                // outside the BTF41 group, so a user already on one of those tabs stays there.
                if (DebugTabs.SelectedItem != TabBTF41Debug && DebugTabs.SelectedItem != TabBTF41DebugRegisters)
                {
                    DebugTabs.SelectedItem = TabBTF41Debug;
                }
            }


            // HDBNCv1 gets its own daughter-board debug tab and two register entries per extra
            // port. For any other model that tab is hidden and its item released.
            if (BTF1x.btf1x_right_model == "HDBNCv1")
            {
                BTF41_DaughterBoard_HDBNCv1_Debug.Item = BTF1x;
                TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Visible;

                for (int I = 17; I <= 32; I++)
                {
                    BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "EQ/RC Port #" + I.ToString(), Tag = new BTF41DebugRegisterSelectedIc(12341, I, BTF1x.debug_GS12341(I)) });
                    BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "CD/RC Port #" + I.ToString(), Tag = new BTF41DebugRegisterSelectedIc(12281, I, BTF1x.debug_GS12281(I)) });
                }
                // The HDBNCv1 tab is part of the group that counts as already on BTF41, so it is
                // not replaced when it is the current tab.
                if (DebugTabs.SelectedItem != TabBTF41Debug
                    && DebugTabs.SelectedItem != TabBTF41DebugRegisters
                    && DebugTabs.SelectedItem != TabBTF41_DaughterBoard_HDBNCv1_Debug)
                {
                    DebugTabs.SelectedItem = TabBTF41Debug;
                }
            }
            else
            {
                BTF41_DaughterBoard_HDBNCv1_Debug.Item = null;
                TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Collapsed;
            }
            // SFP16v0 handling mirrors HDBNCv1, with a single RC entry per port 17 to 32 and its
            // own daughter-board tab.
            if (BTF1x.btf1x_right_model == "SFP16v0")
            {
                BTF41_DaughterBoard_SFP16v0_Debug.Item = BTF1x;
                TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Visible;

                for (int I = 17; I <= 32; I++)
                {
                    BTF41DebugRegisterSelectIc.Items.Add(new ComboBoxItem() { Content = "RC Port #" + I.ToString(), Tag = new BTF41DebugRegisterSelectedIc(12150, I, BTF1x.debug_GS12150(I)) });
                }
                TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Visible;
                if (DebugTabs.SelectedItem != TabBTF41Debug
                    && DebugTabs.SelectedItem != TabBTF41DebugRegisters
                    && DebugTabs.SelectedItem != TabBTF41_DaughterBoard_SFP16v0_Debug)
                {
                    DebugTabs.SelectedItem = TabBTF41Debug;
                }
            }

            else
            {
                BTF41_DaughterBoard_SFP16v0_Debug.Item = null;
                TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Casts without checking, so it must only run while SelectedItem is an IMatrixAvailable.
        /// Both callers ensure this: the selection branch tests it, and the matrix handler is only
        /// ever hooked on such items.
        /// </summary>
        private void Selection_PropertyChanged_MatrixLocked()
        {
            var Matrix = ((IMatrixAvailable)(Selection.SelectedItem)).MatrixSwitch;
            // Three states: Collapsed when the matrix has no lockdown at all (no space taken),
            // Hidden when it has lockdown at level 0 (space kept, so the layout does not jump),
            // Visible at any nonzero level.
            if (Matrix.HaveLockDown)
            {
                if (Matrix.LockDownLevel != 0)
                {
                    MatrixLockDown.Visibility = Visibility.Visible;
                }
                else
                {
                    MatrixLockDown.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                MatrixLockDown.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hooked on the current item's MatrixSwitch; it ignores every property except the two that
        /// affect the lockdown indicator.
        /// </summary>
        private void Selection_SelectedItem_MatrixSwitch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HaveLockDown" || e.PropertyName == "LockDownLevel")
            {
                Selection_PropertyChanged_MatrixLocked();
            }
        }

        /// <summary>
        /// Central handler for Selection. Three property names are acted on, and any call ends with
        /// UpdateTrapsDebugSource. It is also called directly with a null sender to force a full
        /// refresh after a debug key sequence.
        /// </summary>
        private void Selection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedEmnemaDevice")
            {
                // SupportsEmnema uses the same test as the network tab: INetworkConfig item or a
                // non-null emnema device.
                BasicInfoViewUI.EmnemaDevice = Selection.SelectedEmnemaDevice;
                BasicInfoViewUI.SupportsEmnema = Selection.SelectedItem is INetworkConfig || Selection.SelectedEmnemaDevice != null;
                NetworkStatusUI.Emnema = Selection.SelectedEmnemaDevice;
                NetworkConfigurationUI.Emnema = Selection.SelectedEmnemaDevice;

                Selection_PropertyChanged_UpdateNetworkTab();
            }
            else if (e.PropertyName == "SelectedTornetraDeviceContainer")
            {
                // The null-conditional gives LogUI a null item when no container is selected.
                LogUI.Item = Selection.SelectedTornetraDeviceContainer?.EmNeMaLogTable;
            }
            else if (e.PropertyName == "SelectedItem")
            {
                // Handlers are moved only when the object really changes, so the forced refreshes
                // with an unchanged item do not subscribe the same handlers twice.
                if (SelectedItemOld != Selection.SelectedItem)
                {
                    // Unhook from the old item
                    if (SelectedItemOld is INotifyPropertyChanged OldINPC)
                    {
                        // The matrix handler is unhooked only inside the INotifyPropertyChanged
                        // test, matching how it is hooked below, so hooks and unhooks stay paired.
                        if (SelectedItemOld is IMatrixAvailable OldIMA)
                        {
                            OldIMA.MatrixSwitch.PropertyChanged -= Selection_SelectedItem_MatrixSwitch_PropertyChanged;
                        }
                        OldINPC.PropertyChanged -= Selection_SelectedItem_PropertyChanged;
                    }

                    // Update the old item
                    SelectedItemOld = Selection.SelectedItem;

                    // Hook into the new one
                    if (SelectedItemOld is INotifyPropertyChanged NewINPC)
                    {
                        if (SelectedItemOld is IMatrixAvailable NewIMA)
                        {
                            NewIMA.MatrixSwitch.PropertyChanged += Selection_SelectedItem_MatrixSwitch_PropertyChanged;
                        }
                        NewINPC.PropertyChanged += Selection_SelectedItem_PropertyChanged;
                    }
                }

                // The basic-info, status and configuration panels always follow the selection,
                // including a null one.
                BasicInfoViewUI.Item = Selection.SelectedItem;
                BasicInfoViewUI.SupportsEmnema = Selection.SelectedItem is INetworkConfig || Selection.SelectedEmnemaDevice != null;
                NetworkStatusUI.TornetraDevice = Selection.SelectedItem;
                NetworkConfigurationUI.TornetraDevice = Selection.SelectedItem;

                Selection_PropertyChanged_UpdateNetworkTab();

                //
                // Matrix and input tabs for devices that can have them
                //
                if (Selection.SelectedItem is CaldaDor.IInputPorts || Selection.SelectedItem is IMatrixAvailable)
                {
                    CaldaDor.IInputPorts NewItem = Selection.SelectedItem as CaldaDor.IInputPorts;

                    InputPortsUI.InputPorts = NewItem;
                    TabInputs.Visibility = Visibility.Visible;
                }
                else
                {
                    InputPortsUI.InputPorts = null;
                    if (Tabs.SelectedItem == TabInputs)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabInputs.Visibility = Visibility.Collapsed;
                }
                // Same rule as inputs: a matrix-only item shows the tab with a null OutputPorts.
                if (Selection.SelectedItem is CaldaDor.IOutputPorts || Selection.SelectedItem is IMatrixAvailable)
                {
                    CaldaDor.IOutputPorts NewItem = Selection.SelectedItem as CaldaDor.IOutputPorts;
                    OutputPortsUI.OutputPorts = NewItem;
                    TabOutputs.Visibility = Visibility.Visible;
                }
                else
                {
                    OutputPortsUI.OutputPorts = null;
                    if (Tabs.SelectedItem == TabOutputs)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabOutputs.Visibility = Visibility.Collapsed;
                }
                // The lock indicator is set before MatrixUI gets the switch; the cast inside
                // Selection_PropertyChanged_MatrixLocked is covered by this test.
                if (Selection.SelectedItem is IMatrixAvailable)
                {
                    Selection_PropertyChanged_MatrixLocked();
                    TabMatrix.Visibility = Visibility.Visible;
                    MatrixUI.MatrixSwitch = ((IMatrixAvailable)Selection.SelectedItem).MatrixSwitch;
                }
                else
                {
                    if (Tabs.SelectedItem == TabMatrix)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabMatrix.Visibility = Visibility.Collapsed;
                    MatrixUI.MatrixSwitch = null;
                }

                // The SFP module list comes from the item's SFPs object;
                // SFPSelectionUI_PropertyChanged then mirrors the picked module into the property
                // view.
                if (Selection.SelectedItem is ISFP)
                {
                    SFPSelectionUI.SFPs = ((ISFP)Selection.SelectedItem).SFPs;
                    TabSFPs.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabSFPs)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabSFPs.Visibility = Visibility.Collapsed;
                    SFPSelectionUI.SFPs = null;
                }

                // Trap targets, firmware upload, auth DB, firmware status and diagnostics below
                // each follow one rule: show the tab and bind the item when it implements the
                // interface, otherwise leave the tab, collapse it and unbind.
                if (Selection.SelectedItem is ITrapsTargetList)
                {
                    TrapsTargetViewUI.Item = (ITrapsTargetList)Selection.SelectedItem;
                    TabSNMPTraps.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabSNMPTraps)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabSNMPTraps.Visibility = Visibility.Collapsed;
                    TrapsTargetViewUI.Item = null;
                }

                if (Selection.SelectedItem is FirmwareUpload.IFirmwareUpload)
                {
                    FirmwareUploadUI.Item = Selection.SelectedItem;
                    TabFirmwareLoad.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabFirmwareLoad)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabFirmwareLoad.Visibility = Visibility.Collapsed;
                    FirmwareUploadUI.Item = null;
                }

                if (Selection.SelectedItem is IAuthDB)
                {
                    AuthDBUI.Item = (IAuthDB)Selection.SelectedItem;
                    TabAuthDB.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabAuthDB)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabAuthDB.Visibility = Visibility.Collapsed;
                    AuthDBUI.Item = null;
                }

                if (Selection.SelectedItem is IFirmwareStatus)
                {
                    FirmwareUpgradeUI.Item = (IFirmwareStatus)Selection.SelectedItem;
                    TabFirmwareUpgrade.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabFirmwareUpgrade)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabFirmwareUpgrade.Visibility = Visibility.Collapsed;
                    FirmwareUpgradeUI.Item = null;
                }

                if (Selection.SelectedItem is IDiagnostics)
                {
                    TabDiagnostics.Visibility = Visibility.Visible;
                    DiagnosticsUI.Item = (IDiagnostics)Selection.SelectedItem;
                }
                else
                {
                    if (Tabs.SelectedItem == TabDiagnostics)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabDiagnostics.Visibility = Visibility.Collapsed;
                    DiagnosticsUI.Item = null;
                }

                //
                // Quick hook for the BM05.
                //
                if (Selection.SelectedItem is BarnMini05 BM05)
                {
                    TabUMDServer.Visibility = Visibility.Visible;
                    TabUMDClients.Visibility = Visibility.Visible;
                    TabTSLServer.Visibility = Visibility.Visible;
                    TabTSLClients.Visibility = Visibility.Visible;
                    TabPingClients.Visibility = Visibility.Visible;
                    TabUART.Visibility = Visibility.Visible;
                    if (ShowStats)
                    {
                        TabBM05Stats.Visibility = Visibility.Visible;
                    }
                    
                    UARTUI.Item = (BarnMini05)Selection.SelectedItem;
                    UMDServer.Item = (BarnMini05)Selection.SelectedItem;
                    UMDClients.Item = (BarnMini05)Selection.SelectedItem;
                    TSLServer.Item = (BarnMini05)Selection.SelectedItem;
                    PingClients.Item = (BarnMini05)Selection.SelectedItem;
                    TSLClients.Item = (BarnMini05)Selection.SelectedItem;
                    BM05Stats.Item = (BarnMini05)Selection.SelectedItem;


                    // The UMDv50 clients tab needs at least one client; the "UMDv50Clients"
                    // property change re-runs the same test later.
                    if (BM05.UMDv50Clients.Count != 0)
                    {
                        TabUMDv50Clients.Visibility = Visibility.Visible;
                        UMDv50Clients.Item = (BarnMini05)Selection.SelectedItem;
                    }
                    else
                    {
                        TabUMDv50Clients.Visibility = Visibility.Collapsed;
                        if (Tabs.SelectedItem == TabUMDv50Clients)
                        {
                            Tabs.SelectedItem = TabBasicInfo;
                        }
                    }
                }
                else
                {
                    // Every BarnMini05 tab is checked here, so the TabControl falls back to
                    // TabBasicInfo before the group is collapsed.
                    if (Tabs.SelectedItem == TabUMDServer
                        || Tabs.SelectedItem == TabUMDv50Clients
                        || Tabs.SelectedItem == TabUMDClients
                        || Tabs.SelectedItem == TabTSLServer
                        || Tabs.SelectedItem == TabTSLClients
                        || Tabs.SelectedItem == TabPingClients
                        || Tabs.SelectedItem == TabUART
                        || Tabs.SelectedItem == TabBM05Stats)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabUMDServer.Visibility = Visibility.Collapsed;
                    TabUMDClients.Visibility = Visibility.Collapsed;
                    TabUMDv50Clients.Visibility = Visibility.Collapsed;
                    TabTSLServer.Visibility = Visibility.Collapsed;
                    TabTSLClients.Visibility = Visibility.Collapsed;
                    TabPingClients.Visibility = Visibility.Collapsed;
                    TabUART.Visibility = Visibility.Collapsed;
                    TabBM05Stats.Visibility = Visibility.Collapsed;

                    UARTUI.Item = null;
                    UMDServer.Item = null;
                    UMDClients.Item = null;
                    UMDv50Clients.Item = null;
                    TSLServer.Item = null;
                    PingClients.Item = null;
                    TSLClients.Item = null;
                    BM05Stats.Item = null;
                }

                // Load/save of telnet file data is offered to any item implementing
                // TelnetObject.ISaveFileData.
                if (Selection.SelectedItem is TelnetObject.ISaveFileData)
                {
                    ItemLoadSave.Item = Selection.SelectedItem as TelnetObject.ISaveFileData;
                    TabTelnetLoadSave.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabTelnetLoadSave)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabTelnetLoadSave.Visibility = Visibility.Collapsed;
                    ItemLoadSave.Item = null;
                }

                // Services must also be non-null; the "Services" property change re-runs this test
                // when the device fills it in later.
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x && BTF1x.Services != null)
                {
                    ServicesUI.Item = Selection.SelectedItem as TelnetObjectBTF1x;
                    TabServices.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabServices)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabServices.Visibility = Visibility.Collapsed;
                    ServicesUI.Item = null;
                }

                // Needs showdebug, and on every selection of a BarnMini05 it forces the debug tab
                // control onto that device's debug tab.
                if (Selection.SelectedItem is BarnMini05 BM05Debug && showdebug)
                {
                    TabBarnMini05Debug.Visibility = Visibility.Visible;
                    BarnMini05Debug.Item = BM05Debug;
                    DebugTabs.SelectedItem = TabBarnMini05Debug;
                }
                else
                {
                    TabBarnMini05Debug.Visibility = Visibility.Collapsed;
                    BarnMini05Debug.Item = null;
                }

                // Unlike the other device debug blocks this one has no showdebug test; the
                // surrounding TabDebug is still shown only with showdebug. Index 1 selects the
                // chip instance passed as 1 to DebugSubmit in the BarnMini11 commit handlers.
                if (Selection.SelectedItem is BarnMini11 BM11)
                {
                    BarnMini11_12341_1.Registers = BM11.GS12341s[1];
                    BarnMini11_12281_1.Registers = BM11.GS12281s[1];
                    TabBarnMini11_12341_1.Visibility = Visibility.Visible;
                    TabBarnMini11_12281_1.Visibility = Visibility.Visible;
                    if (DebugTabs.SelectedItem != TabBarnMini11_12341_1 && DebugTabs.SelectedItem != TabBarnMini11_12281_1)
                    {
                            DebugTabs.SelectedItem = TabBarnMini11_12341_1;
                    }
                
                }
                else
                {
                    TabBarnMini11_12341_1.Visibility = Visibility.Collapsed;
                    TabBarnMini11_12281_1.Visibility = Visibility.Collapsed;
                    BarnMini11_12341_1.Registers = null;
                    BarnMini11_12281_1.Registers = null;
                }

                // BarnMini22 debug shows the general debug tab plus two reclocker register tabs,
                // and switches to the general one unless one of the three is already selected.
                if (Selection.SelectedItem is BarnMini22 BM22 && showdebug)
                {
                    BarnMini22Debug.Item = BM22;
                    BM12_Debug_RX1_TX2.Registers = BM22.DebugReclocker_RX1_TX2;
                    BM12_Debug_RX2_TX1.Registers = BM22.DebugReclocker_RX2_TX1;
                    TabBarnMini22Debug.Visibility = Visibility.Visible;
                    TabBarnMini22ReclockerDebugRX1_TX2.Visibility = Visibility.Visible;
                    TabBarnMini22ReclockerDebugRX2_TX1.Visibility = Visibility.Visible;
                    if (DebugTabs.SelectedItem != TabBarnMini22Debug && DebugTabs.SelectedItem != TabBarnMini22ReclockerDebugRX1_TX2 && DebugTabs.SelectedItem != TabBarnMini22ReclockerDebugRX2_TX1)
                    {
                        DebugTabs.SelectedItem = TabBarnMini22Debug;
                    }
                }
                else
                {
                    BM12_Debug_RX1_TX2.Registers = null;
                    BM12_Debug_RX2_TX1.Registers = null;
                    BarnMini22Debug.Item = null;
                    TabBarnMini22Debug.Visibility = Visibility.Collapsed;
                    TabBarnMini22ReclockerDebugRX1_TX2.Visibility = Visibility.Collapsed;
                    TabBarnMini22ReclockerDebugRX2_TX1.Visibility = Visibility.Collapsed;
                }

                // Indices 1 to 4 of GS3241s and GS3281s feed the eight register tabs, matching the
                // instance numbers 1 to 4 used by the BarnColor4x3GSDI commit handlers.
                if (Selection.SelectedItem is BarnColor_4x3G_SDI BC43GSDI && showdebug)
                {
                    BarnColor4x3GSDIDebug.Item = BC43GSDI;
                    BarnColor4x3GSDI3241_1.Registers = BC43GSDI.GS3241s[1];
                    BarnColor4x3GSDI3241_2.Registers = BC43GSDI.GS3241s[2];
                    BarnColor4x3GSDI3241_3.Registers = BC43GSDI.GS3241s[3];
                    BarnColor4x3GSDI3241_4.Registers = BC43GSDI.GS3241s[4];
                    BarnColor4x3GSDI3281_1.Registers = BC43GSDI.GS3281s[1];
                    BarnColor4x3GSDI3281_2.Registers = BC43GSDI.GS3281s[2];
                    BarnColor4x3GSDI3281_3.Registers = BC43GSDI.GS3281s[3];
                    BarnColor4x3GSDI3281_4.Registers = BC43GSDI.GS3281s[4];
                    TabBarnColor4x3GSDI.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3241_1.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3241_2.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3241_3.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3241_4.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3281_1.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3281_2.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3281_3.Visibility = Visibility.Visible;
                    TabBarnColor4x3GSDI3281_4.Visibility = Visibility.Visible;
                    if (DebugTabs.SelectedItem != TabBarnColor4x3GSDI
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3241_1
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3241_2
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3241_3
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3241_4
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3281_1
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3281_2
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3281_3
                        && DebugTabs.SelectedItem != TabBarnColor4x3GSDI3281_4)
                    {
                        DebugTabs.SelectedItem = TabBarnColor4x3GSDI;
                    }
                }
                else
                {
                    TabBarnColor4x3GSDI.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3241_1.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3241_2.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3241_3.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3241_4.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3281_1.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3281_2.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3281_3.Visibility = Visibility.Collapsed;
                    TabBarnColor4x3GSDI3281_4.Visibility = Visibility.Collapsed;
                    BarnColor4x3GSDIDebug.Item = null;
                    BarnColor4x3GSDI3241_1.Registers = null;
                    BarnColor4x3GSDI3241_2.Registers = null;
                    BarnColor4x3GSDI3241_3.Registers = null;
                    BarnColor4x3GSDI3241_4.Registers = null;
                    BarnColor4x3GSDI3281_1.Registers = null;
                    BarnColor4x3GSDI3281_2.Registers = null;
                    BarnColor4x3GSDI3281_3.Registers = null;
                    BarnColor4x3GSDI3281_4.Registers = null;
                }

                // Each BarnColor debug tab needs showdebug and is brought to the front when the
                // device is selected.
                if (Selection.SelectedItem is BarnColor_4xEthPoE BC4xEthPoE && showdebug)
                {
                    BarnColor4xEthPoEDebug.Item = BC4xEthPoE;
                    TabBarnColor4xEthPoE.Visibility = Visibility.Visible;
                    if (DebugTabs.SelectedItem != TabBarnColor4xEthPoE)
                    {
                        DebugTabs.SelectedItem = TabBarnColor4xEthPoE;
                    }
                }
                else
                {
                    TabBarnColor4xEthPoE.Visibility = Visibility.Collapsed;
                    BarnColor4xEthPoEDebug.Item = null;
                }

                if (Selection.SelectedItem is BarnColor_4xSFP_Flex BC4xSFPFlex && showdebug)
                {
                    BarnColor4xSFPFlexDebug.Item = BC4xSFPFlex;
                    TabBarnColor4xSFPFlex.Visibility = Visibility.Visible;
                    if (DebugTabs.SelectedItem != TabBarnColor4xSFPFlex)
                    {
                        DebugTabs.SelectedItem = TabBarnColor4xSFPFlex;
                    }
                }
                else
                {
                    TabBarnColor4xSFPFlex.Visibility = Visibility.Collapsed;
                    BarnColor4xSFPFlexDebug.Item = null;
                }

                // Emptied on every selection pass while debug is on, so the list never mixes
                // entries from two devices; the block below then refills it for a BTF1-41.
                if (showdebug)
                {
                    BTF41DebugRegisterSelectIc.Items.Clear();
                }

                // Both the model string "BTF1-41" and showdebug are required;
                // Update_BTF41DebugRegisterSelectIc_Content also handles the daughter-board tabs
                // and their selection.
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x41 && BTF1x41.firmwareModel == "BTF1-41" && showdebug)
                {
                    BTF41Debug.Item = BTF1x41;
                    TabBTF41Debug.Visibility = Visibility.Visible;
                    TabBTF41DebugRegisters.Visibility = Visibility.Visible;

                    Update_BTF41DebugRegisterSelectIc_Content(BTF1x41);

                    // For the three daughter-board models the helper has already chosen the debug
                    // tab, so only the other models are handled here.
                    if (BTF1x41.btf1x_right_model != "BNCTest" && BTF1x41.btf1x_right_model != "HDBNCv1" && BTF1x41.btf1x_right_model != "SFP16v0" &&
                        DebugTabs.SelectedItem != TabBTF41Debug &&
                        DebugTabs.SelectedItem != TabBTF41DebugRegisters)
                    {
                        DebugTabs.SelectedItem = TabBTF41Debug;
                    }
                }
                else
                {
                    // Clears all four BTF41 debug tabs and their items, including both
                    // daughter-board tabs.
                    TabBTF41Debug.Visibility = Visibility.Collapsed;
                    TabBTF41DebugRegisters.Visibility = Visibility.Collapsed;
                    TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Collapsed;
                    TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Collapsed;

                    BTF41Debug.Item = null;
                    BTF41_DaughterBoard_SFP16v0_Debug.Item = null;
                    BTF41_DaughterBoard_HDBNCv1_Debug.Item = null;
                }
                // TabDebug appears only for device types that put something on it, and only with
                // showdebug; otherwise the TabControl leaves it first.
                if (
                    (Selection.SelectedItem is TelnetObjectBTF1x BTF11 && BTF11.firmwareModel == "BTF1-41") ||
                    (Selection.SelectedItem is BarnColor_4x3G_SDI BC) ||
                    (Selection.SelectedItem is BarnColor_4xEthPoE BCEP) ||
                    (Selection.SelectedItem is BarnColor_4xSFP_Flex BCSF) ||
                    ((Selection.SelectedItem) is BarnMini05) ||
                    ((Selection.SelectedItem) is BarnMini11) || ((Selection.SelectedItem) is BarnMini22))
                {
                    if (showdebug)
                    {
                        TabDebug.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (Tabs.SelectedItem == TabDebug)
                        {
                            Tabs.SelectedItem = TabBasicInfo;
                        }
                        TabDebug.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (Tabs.SelectedItem == TabDebug)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabDebug.Visibility = Visibility.Collapsed;
                }

                // The fan debug tab needs any TelnetObjectBTF1x plus the FANDEBUG key sequence.
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x11 && (fandebug))
                {
                    TabFanDebug.Visibility = Visibility;
                    BTF1_41_FanDebug.Item = Selection.SelectedItem as TelnetObjectBTF1x;
                }
                else
                {
                    if (Tabs.SelectedItem == TabFanDebug)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    BTF1_41_FanDebug.Item = null;
                    TabFanDebug.Visibility = Visibility.Collapsed;
                }

                // The eye view needs non-null GS12eyeBuffers; the "GS12eyeBuffers" property change
                // repeats this test when the buffers arrive later.
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x444 && BTF1x444.GS12eyeBuffers != null)
                {
                    GS12EyeTab.Visibility = Visibility.Visible;
                    GS12Eye0.GS12EyeBuffers = BTF1x444.GS12eyeBuffers;
                }
                else
                {
                    if (Tabs.SelectedItem == GS12EyeTab)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    GS12EyeTab.Visibility = Visibility.Collapsed;
                    GS12Eye0.GS12EyeBuffers = null;
                }

                Update_AA_MADI_Cards();

                // The as cast unbinds the alarm view with null when the item is not an
                // AlarmDevice.
                TheAlarmDeviceView.Item = Selection.SelectedItem as AlarmDevice;
                if (Selection.SelectedItem is AlarmDevice)
                {
                    TabAlarmDeviceView.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabAlarmDeviceView)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabAlarmDeviceView.Visibility = Visibility.Collapsed;
                }
                // Tallies-only items get their own tab; SetItems(null) releases the previous item.
                if (Selection.SelectedItem is TallyEditor.ITallies TalliesOnly)
                {
                    TabTalliesOnly.Visibility = Visibility.Visible;
                    TalliesOnlyUI.SetItems(TalliesOnly);
                }
                else
                {
                    if (Tabs.SelectedItem == TabTalliesOnly)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabTalliesOnly.Visibility = Visibility.Collapsed;
                    TalliesOnlyUI.SetItems(null);
                }
                // Runs last because it reads the matrix and input ports of the item that has just
                // been bound.
                Update_GPIO();
            }

            // Runs for every property name, so the trap diagnostics list follows both the radios
            // and the current selection.
            UpdateTrapsDebugSource();
        }

        /// <summary>
        /// Always unhooks from the previous IGPIOs item before reading the new one, so repeated
        /// calls never stack handlers. The current matrix and input ports, null when the item lacks
        /// them, go to each tally view. It is re-run when GPIO_Present, TSLTallyServer_Present or
        /// TSLTallyClients_Present changes.
        /// </summary>
        private void Update_GPIO()
        {
            if (IGPIOsItem != null)
            {
                IGPIOsItem.PropertyChanged -= IGPIOsItem_PropertyChanged;
            }
            IGPIOsItem = Selection.SelectedItem as TallyEditor.IGPIOs;
            CaldaDor.Matrix Matrix = null;
            CaldaDor.IInputPorts InputPorts = null;

            if (IGPIOsItem != null)
            {
                IGPIOsItem.PropertyChanged += IGPIOsItem_PropertyChanged;
            }
            if (Selection.SelectedItem is IMatrixAvailable MEMatrix)
            {
                Matrix = MEMatrix.MatrixSwitch;
            }
            if (Selection.SelectedItem is CaldaDor.IInputPorts MEInputPorts)
            {
                InputPorts = MEInputPorts;
            }
            // The outer Tallies tab shows when at least one of GPIO, TSL server or TSL clients is
            // present; otherwise everything is collapsed in the final else.
            if (IGPIOsItem != null && (IGPIOsItem.GPIO_Present || IGPIOsItem.TSLTallyServer_Present || IGPIOsItem.TSLTallyClients_Present))
            {
                //
                // GPIO tab.
                //
                TabTallies.Visibility = Visibility.Visible;

                // Visible sub-tabs in the order they are handled, used at the end to keep a valid
                // sub-tab selected.
                List<TabItem> TPresent = new List<TabItem>();


                if (IGPIOsItem.GPIO_Present)
                {
                    TabGPIO.Visibility = Visibility.Visible;
                    GPIOUI.SetItems(IGPIOsItem, Matrix, InputPorts);
                    TPresent.Add(TabGPIO);
                }
                else
                {
                    TabGPIO.Visibility = Visibility.Collapsed;
                }

                //
                // TSL Tally Server tab.
                //
                if (IGPIOsItem.TSLTallyServer_Present)
                {
                    TabTSLTallyServer.Visibility = Visibility.Visible;
                    TSLTallyServerUI.SetItems(IGPIOsItem, Matrix, InputPorts);
                    TPresent.Add(TabTSLTallyServer);
                }
                else
                {
                    TabTSLTallyServer.Visibility = Visibility.Collapsed;
                }

                //
                // TSL Tally Clients tabs.
                //
                if (IGPIOsItem.TSLTallyClients_Present)
                {
                    //
                    // Update the list
                    //
                    foreach (var TSL in IGPIOsItem.TSLTallyClients_ID)
                    {
                        if (!TallyClientUIs.ContainsKey(TSL.Key))
                        {
                            TallyClientUI NewUI = new TallyClientUI();
                            NewUI.Client = TSL.Key;
                            NewUI.Tab = new TabItem();
                            NewUI.Tab.Header = "TSL Client " + (TSL.Key + 1).ToString();
                            NewUI.View = new TSLTallyClientView();
                            NewUI.Tab.Content = NewUI.View;

                            TalliesTab.Items.Add(NewUI.Tab);

                            TallyClientUIs[TSL.Key] = NewUI;
                        }
                    }

                    // Walks every tab built so far, not just the current item's ids: ids the item
                    // has are shown and bound, the rest are collapsed and given a null item.
                    // Reading through the indexer only touches the shared Tab and View references,
                    // so the dictionary is not changed during the loop.
                    foreach (var TSL in TallyClientUIs)
                    {
                        if (IGPIOsItem.TSLTallyClients_ID.ContainsKey(TSL.Key))
                        {
                            TallyClientUIs[TSL.Key].Tab.Visibility = Visibility.Visible;
                            TPresent.Add(TallyClientUIs[TSL.Key].Tab);
                            TallyClientUIs[TSL.Key].View.SetItems(IGPIOsItem, TSL.Key, Matrix, InputPorts);
                        }
                        else
                        {
                            TallyClientUIs[TSL.Key].Tab.Visibility = Visibility.Collapsed;
                            TallyClientUIs[TSL.Key].View.SetItems(null, 0, null, null);
                        }
                    }
                }
                else
                {
                    foreach (var TSL in TallyClientUIs)
                    {
                        TallyClientUIs[TSL.Key].Tab.Visibility = Visibility.Collapsed;
                        TallyClientUIs[TSL.Key].View.SetItems(null, 0, null, null);
                    }
                }

                // Keeps the user's sub-tab while it is still present; otherwise selects the first
                // present one. If TPresent is empty the selection is left unchanged.
                if (TalliesTab.SelectedItem != null && TPresent.Contains((TabItem)TalliesTab.SelectedItem))
                {

                }
                else
                {
                    if (TPresent.Count > 0)
                    {
                        TalliesTab.SelectedItem = TPresent[0];
                    }
                }
            }
            else
            {
                // The client sub-tabs are not touched here; collapsing TabTallies hides them along
                // with GPIO and the TSL server.
                if (Tabs.SelectedItem == TabTallies)
                {
                    Tabs.SelectedItem = TabBasicInfo;
                }
                GPIOUI.SetItems(null, null, null);
                TSLTallyServerUI.SetItems(null, null, null);

                TabTallies.Visibility = Visibility.Collapsed;
                TabGPIO.Visibility = Visibility.Collapsed;
                TabTSLTallyServer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hooked on the current IGPIOs item; GPIO_Present arrives through
        /// Selection_SelectedItem_PropertyChanged instead.
        /// </summary>
        private void IGPIOsItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TSLTallyClients_Present" || e.PropertyName == "TSLTallyServer_Present")
            {
                Update_GPIO();
            }
        }

        /// <summary>
        /// Two passes: first each card present on an IAPI1_Cards item makes its tab visible and
        /// binds it, while any absent card nulls its view. Then each view left with a null item has
        /// its tab collapsed, moving the TabControl off it first. A tab that is already collapsed
        /// is left alone.
        /// </summary>
        private void Update_AA_MADI_Cards()
        {
            // Card properties can change after selection, which is why "AA_MADI_0" and "AA_MADI_1"
            // changes call this again.
            if (Selection.SelectedItem is AA_MADI.IAPI1_Cards AACards)
            {

                if (AACards.AA_MADI_0 != null)
                {
                    TabAA_MADI_0.Visibility = Visibility.Visible;
                    UIAA_MADI_0.Item = AACards.AA_MADI_0;
                }
                else
                {
                    UIAA_MADI_0.Item = null;
                }
                if (AACards.AA_MADI_1 != null)
                {
                    TabAA_MADI_1.Visibility = Visibility.Visible;
                    UIAA_MADI_1.Item = AACards.AA_MADI_1;
                }
                else
                {
                    UIAA_MADI_1.Item = null;
                }
            }
            else
            {
                UIAA_MADI_0.Item = null;
                UIAA_MADI_1.Item = null;
            }
            if (UIAA_MADI_0.Item == null)
            {
                if (TabAA_MADI_0.Visibility == Visibility.Visible)
                {
                    //
                    // Tab has to be hidden
                    //
                    if (Tabs.SelectedItem == TabAA_MADI_0)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabAA_MADI_0.Visibility = Visibility.Collapsed;
                }
            }
            if (UIAA_MADI_1.Item == null)
            {
                if (TabAA_MADI_1.Visibility == Visibility.Visible)
                {
                    //
                    // Tab has to be hidden
                    //
                    if (Tabs.SelectedItem == TabAA_MADI_1)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabAA_MADI_1.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Receives property changes of the selected item (hooked when it implements
        /// INotifyPropertyChanged) and redoes only the part of the selection refresh that the
        /// property affects. Names not listed fall through to the TelnetObjectBTF1x branch at the
        /// end.
        /// </summary>
        private void Selection_SelectedItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AA_MADI_0")
            {
                Update_AA_MADI_Cards();
            }
            else if (e.PropertyName == "AA_MADI_1")
            {
                Update_AA_MADI_Cards();
            }
            else if (e.PropertyName == "GPIO_Present")
            {
                Update_GPIO();
            }
            else if (e.PropertyName == "GS12eyeBuffers")
            {

                // Same test as in the selection handler, repeated because the buffers may only be
                // set after the device is selected.
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x && BTF1x.GS12eyeBuffers != null)
                {
                    GS12EyeTab.Visibility = Visibility.Visible;
                    GS12Eye0.GS12EyeBuffers = BTF1x.GS12eyeBuffers;
                }
                else
                {
                    if (Tabs.SelectedItem == GS12EyeTab)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    GS12EyeTab.Visibility = Visibility.Collapsed;
                    GS12Eye0.GS12EyeBuffers = null;
                }
            }
            else if (e.PropertyName == "Services")
            {
                if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x && BTF1x.Services != null)
                {
                    ServicesUI.Item = Selection.SelectedItem as TelnetObjectBTF1x;
                    TabServices.Visibility = Visibility.Visible;
                }
                else
                {
                    if (Tabs.SelectedItem == TabServices)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                    TabServices.Visibility = Visibility.Collapsed;
                    ServicesUI.Item = null;
                }
            }
            else if (e.PropertyName == "UMDv50Clients")
            {
                // Count greater than zero here and not zero in the selection handler are the same
                // test; leaving the tab only happens when it is the current one.
                if (Selection.SelectedItem is BarnMini05 BM05 && BM05.UMDv50Clients.Count > 0)
                {
                    TabUMDv50Clients.Visibility = Visibility.Visible;
                    UMDv50Clients.Item = (BarnMini05)Selection.SelectedItem;
                }
                else
                {
                    TabUMDv50Clients.Visibility = Visibility.Collapsed;
                    if (Tabs.SelectedItem == TabUMDv50Clients)
                    {
                        Tabs.SelectedItem = TabBasicInfo;
                    }
                }
            }
            else if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x)
            {
                // Both property checks below sit inside this showdebug test, so with debug off
                // neither change is acted on here.
                if (showdebug)
                {
                    // The combo box is emptied first, as on selection, so a model change lists
                    // the new board's entries only.
                    if (e.PropertyName == "btf1x_right_model")
                    {
                        BTF41DebugRegisterSelectIc.Items.Clear();
                        Update_BTF41DebugRegisterSelectIc_Content(BTF1x);
                        // Only one daughter-board tab exists at a time; if the debug tab control
                        // was on the other board's tab it jumps to the new board's tab.
                        if (BTF1x.btf1x_right_model == "SFP16v0")
                        {
                            BTF41_DaughterBoard_SFP16v0_Debug.Item = BTF1x;
                            TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Visible;

                            BTF41_DaughterBoard_HDBNCv1_Debug.Item = null;
                            TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Collapsed;
                            if (DebugTabs.SelectedItem == TabBTF41_DaughterBoard_HDBNCv1_Debug)
                            {
                                DebugTabs.SelectedItem = TabBTF41_DaughterBoard_SFP16v0_Debug;
                            }
                        }
                        else if (BTF1x.btf1x_right_model == "HDBNCv1")
                        {
                            BTF41_DaughterBoard_HDBNCv1_Debug.Item = BTF1x;
                            TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Visible;

                            BTF41_DaughterBoard_SFP16v0_Debug.Item = null;
                            TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Collapsed;
                            if (DebugTabs.SelectedItem == TabBTF41_DaughterBoard_SFP16v0_Debug)
                            {
                                DebugTabs.SelectedItem = TabBTF41_DaughterBoard_HDBNCv1_Debug;
                            }
                        }
                        else
                        {
                            // A model with no daughter-board tab sends the debug tab control back
                            // to TabBTF41Debug before both board tabs are hidden.
                            if (DebugTabs.SelectedItem == TabBTF41_DaughterBoard_SFP16v0_Debug ||
                                DebugTabs.SelectedItem == TabBTF41_DaughterBoard_HDBNCv1_Debug)
                            {
                                DebugTabs.SelectedItem = TabBTF41Debug;
                            }

                            BTF41_DaughterBoard_HDBNCv1_Debug.Item = null;
                            TabBTF41_DaughterBoard_HDBNCv1_Debug.Visibility = Visibility.Collapsed;

                            BTF41_DaughterBoard_SFP16v0_Debug.Item = null;
                            TabBTF41_DaughterBoard_SFP16v0_Debug.Visibility = Visibility.Collapsed;
                        }
                    }
                    if (e.PropertyName == "EmNeMa8021xSupported")
                    {
                        // Same visibility rule as in Selection_PropertyChanged_UpdateNetworkTab,
                        // recomputed when the item's 802.1x support changes.
                        Network8021xAuthenticationUI.Visibility = Selection.SelectedItem is INetworkConfig s1 && s1.EmNeMa8021xSupported ? Visibility.Visible : Visibility.Collapsed;
                        Network8021xConfigurationUI.Item = Selection.SelectedItem as INetworkConfig;
                    }
                }
            }
        }

        /// <summary>
        /// Breaks into an attached debugger, appends the exception to a crash log in the user's
        /// temp folder and then shuts the application down. The shutdown is in finally, so it
        /// happens even if writing the log fails.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            try
            {
                // FileMode.Append creates the file when missing and keeps earlier crash entries.
                Stream output = File.Open(Path.GetTempPath() + "/BarnStudio.CrashLog.txt", FileMode.Append);

                var ex = (Exception)e.ExceptionObject;

                string stackResult = ex.Message + "\r\n" + ex.StackTrace + "\r\n";
                var myByte = Encoding.UTF8.GetBytes(stackResult);
                output.Write(myByte, 0, myByte.Length);
                // Only one level of InnerException is written; any deeper chain is not walked.
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;

                    stackResult = "Inner: " + ex.Message + "\r\n" + ex.StackTrace + "\r\n";
                    myByte = Encoding.UTF8.GetBytes(stackResult);
                    output.Write(myByte, 0, myByte.Length);
                }


                // A blank line separates this crash entry from the next one in the same file.
                stackResult = "\r\n";
                myByte = Encoding.UTF8.GetBytes(stackResult);
                output.Write(myByte, 0, myByte.Length);
                output.Close();
            }
            finally
            {
                // Application.Current.Shutdown must run on the UI thread; from another thread,
                // Dispatcher.Invoke blocks until it has run there.
                if (this.Dispatcher.CheckAccess())
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                    
                }
            }
        }
        /// <summary>
        /// Converts a System.Drawing bitmap by saving it in its own RawFormat into memory and
        /// loading those bytes as a WPF BitmapImage. The Seek back to the start is needed because
        /// Save leaves the position at the end, and BitmapImage reads from the current position.
        /// The stream is handed over as StreamSource and not disposed here.
        /// </summary>
        public static BitmapImage ToBitmapImage(System.Drawing.Bitmap image)
        {
            var ms = new System.IO.MemoryStream();
            image.Save(ms, image.RawFormat);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();

            return bi;
        }

        /// <summary>
        /// Setting SelectedItem to null first makes Selection_PropertyChanged unhook this window's
        /// handlers and unbind the panels before the objects behind them are disposed.
        /// ClosedAlready is set before the disposals, so a failed attempt is not retried.
        /// Exceptions are swallowed so the window can still close.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!ClosedAlready)
            {
                try
                {
                    ClosedAlready = true;
                    Selection.SelectedItem = null;
                    Selection.Dispose();
                    manager.Dispose();
                    TrapsReceiver.Dispose();
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// emnema is disabled before the base close logic runs and disposed after it. Exceptions
        /// are swallowed so closing always completes, with a debugger break when one is attached.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                emnema.Enabled = false;
                base.OnClosed(e);
                // Don't touch the IInvoker after this.
                emnema.Dispose();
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
        /// Per-device mode shows the selected SNMPObject's own trap list, or nothing for other
        /// items; otherwise the receiver-wide list is shown.
        /// </summary>
        private void UpdateTrapsDebugSource()
        {
            if (btnTrapsThisDeviceOnly.IsChecked == true)
            {
                if (Selection.SelectedItem is SNMPObject sel)
                {
                    TrapsDebug.DiagnosticList = sel.TrapsDiagnosticList;
                }
                else
                {
                    TrapsDebug.DiagnosticList = null;
                }
            }
            else
            {
                TrapsDebug.DiagnosticList = TrapsReceiver.DiagnosticList;
            }
        }

        /// <summary>
        /// Keeps the two radios mutually exclusive: checking this one clears the other, and the
        /// else branch restores the other when this one ends up unchecked.
        /// </summary>
        private void btnTrapsDebugAllDevices_Checked(object sender, RoutedEventArgs e)
        {
            if (btnTrapsDebugAllDevices.IsChecked == true)
            {
                btnTrapsThisDeviceOnly.IsChecked = false;
            }
            else
            {
                btnTrapsThisDeviceOnly.IsChecked = true;
            }

            UpdateTrapsDebugSource();
        }

        /// <summary>
        /// Mirror of btnTrapsDebugAllDevices_Checked with the two buttons swapped.
        /// </summary>
        private void btnTrapsThisDeviceOnly_Checked(object sender, RoutedEventArgs e)
        {
            if (btnTrapsThisDeviceOnly.IsChecked == true)
            {
                btnTrapsDebugAllDevices.IsChecked = false;
            }
            else
            {
                btnTrapsDebugAllDevices.IsChecked = true;
            }

            UpdateTrapsDebugSource();
        }

        /// <summary>
        /// The modifiers must be exactly Ctrl+Alt: any key-up without them, including releasing
        /// Ctrl or Alt, clears the buffer. A match needs the whole buffer to equal a word, and a
        /// match does not clear it, so a wrong letter or a second word needs a release first. For
        /// example, holding Ctrl+Alt and typing D, E, B, U, G builds "DEBUG".
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != (ModifierKeys.Alt | ModifierKeys.Control))
            {
                buffer = "";
                return;
            }

            // Failures are swallowed, for example typing DEBUG while no item is selected.
            try
            {
                buffer += e.Key.ToString().ToUpperInvariant();

                if (buffer == "DEBUG")
                {
                    // The selected item decides what its own debug unlock does.
                    Selection.SelectedItem.UnlockDebug();
                }
                else if (buffer == "SETSERIAL")
                {
                    // The first type that matches picks the dialog. Each dialog opens prefilled
                    // with the last password for that type. On OK, the password is stored and the
                    // request is sent; Clear runs whether the dialog was confirmed or cancelled.
                    if (Selection.SelectedItem is BarnColor_4x3G_SDI BC43GSDI)
                    {
                        var d = new BarnColor_4x3GSDI_SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BarnColor_4x3G_SDI_SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BarnColor_4x3G_SDI_SetSerialLastPassword = d.Password;

                            // BarnColor devices take the serial number and PCB version in a single
                            // request.
                            BC43GSDI.SerialNumber_Request(BarnColor_4x3G_SDI_SetSerialLastPassword, d.SerialNumber, d.PCBVersion);
                        }
                        d.Clear();
                    }
                    else if (Selection.SelectedItem is BarnColor_4xEthPoE BC4xEPOE)
                    {
                        var d = new BarnColor_4xEthPoE_SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BarnColor_4xEthPoE_SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BarnColor_4xEthPoE_SetSerialLastPassword = d.Password;

                            BC4xEPOE.SerialNumber_Request(BarnColor_4xEthPoE_SetSerialLastPassword, d.SerialNumber, d.PCBVersion);
                        }
                        d.Clear();
                    }
                    else if (Selection.SelectedItem is BarnColor_4xSFP_Flex BC4xSFPFlex)
                    {
                        var d = new BarnColor_4xSFP_Flex_SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BarnColor_4xSFP_Flex_SetSerialDialog_SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BarnColor_4xSFP_Flex_SetSerialDialog_SetSerialLastPassword = d.Password;

                            BC4xSFPFlex.SerialNumber_Request(BarnColor_4xSFP_Flex_SetSerialDialog_SetSerialLastPassword, d.SerialNumber, d.PCBVersion);
                        }
                        d.Clear();
                    }
                    else if (Selection.SelectedItem is BarnMini05 BM05)
                    {
                        var d = new BarnMini05SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BM05SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BM05SetSerialLastPassword = d.Password;

                            // BarnMini05 gets the serial number only; its dialog's PCB version is
                            // not read.
                            BM05.SerialNumber_Request(BM05SetSerialLastPassword, d.SerialNumber);
                        }
                        d.Clear();
                    }
                    else if (Selection.SelectedItem is BarnMini22 BM22)
                    {
                        var d = new BarnMini22SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BM22SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BM22SetSerialLastPassword = d.Password;

                            // BarnMini22 and BTF1-41 send the serial number and the PCB version as
                            // two separate requests, both with the same password.
                            BM22.SerialNumber_Request(BM22SetSerialLastPassword, d.SerialNumber);
                            BM22.PCBVersion_Request(BM22SetSerialLastPassword, d.PCBVersion);
                        }
                        d.Clear();
                    }
                    else if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x && BTF1x.firmwareModel == "BTF1-41")
                    {
                        var d = new BTF1_41_SetSerialDialog
                        {
                            Owner = Window.GetWindow(this),
                            Password = BTF141SetSerialLastPassword
                        };
                        if (d.ShowDialog() ?? false)
                        {
                            BTF141SetSerialLastPassword = d.Password;

                            BTF1x.SerialNumber_Request(BTF141SetSerialLastPassword, d.SerialNumber);
                            BTF1x.PCBVersion_Request(BTF141SetSerialLastPassword, d.PCBVersion);
                        }
                        d.Clear();
                    }
                }
                else if (buffer == "SHOWSTATS")
                {
                    // The forced refresh keeps the same SelectedItem, so no handlers are rehooked;
                    // it only recomputes which tabs show.
                    ShowStats = true;

                    Selection_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("SelectedItem"));
                }
                else if (buffer == "SHOWDEBUG")
                {
                    // Turns debug on for the rest of the session and refreshes the tabs, with the
                    // same effect as showdebug.txt at startup.
                    showdebug = true;

                    Selection_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("SelectedItem"));
                }
                else if (buffer == "AAMADI")
                {
                    // Applies to both card views whatever is selected.
                    UIAA_MADI_0.EnableDebug();
                    UIAA_MADI_1.EnableDebug();
                }
                else if (buffer == "FANDEBUG")
                {
                    // Acts only the first time. It shows the fan tab at once for a selected
                    // TelnetObjectBTF1x; later selections are handled by the fandebug check in
                    // Selection_PropertyChanged.
                    if (fandebug == false)
                    {
                        fandebug = true;

                        if(Selection.SelectedItem is TelnetObjectBTF1x BTF1x)
                        {
                            TabFanDebug.Visibility = Visibility;
                            BTF1_41_FanDebug.Item = Selection.SelectedItem as TelnetObjectBTF1x;
                        }
                    }
                }
                else if (buffer == "ADVANCED")
                {
                    Advanced = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds one tab-separated line per present module in SortedModules order (vendor, part
        /// number, serial number, production date and lot), each ending in CRLF, so two present
        /// modules give two lines. The text stays empty when the item is not an ISFP or no module
        /// is present.
        /// </summary>
        private void SFPCopyInformation_Click(object sender, RoutedEventArgs e)
        {
            string Text = "";
            if (Selection.SelectedItem is ISFP SFP)
            {
                foreach (var x in SFP.SFPs.SortedModules)
                {
                    if (x.Present)
                    {
                        Text += x.Vendor + "\t" + x.PartNumber + "\t" + x.SerialNumber + "\t" + x.ProductionDateAndLot + "\r\n";
                    }
                }
            }
            Clipboard.SetText(Text);
        }

        /// <summary>
        /// Mirrors the module picked in the SFP list into the property view.
        /// </summary>
        private void SFPSelectionUI_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedModule")
            {
                SFPPropViewUI.SFPModule = SFPSelectionUI.SelectedModule;
            }
        }

        /// <summary>
        /// The expander handlers below each write 1 when expanded and 0 when collapsed as a DWORD,
        /// which is what the constructor reads back. They skip the write while IgnoreExpanderEvents
        /// is set during that restore.
        /// </summary>
        private void SNMPTrapReceiverExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (!IgnoreExpanderEvents)
            {
                RegistryKeyBase.SetValue("SNMPTrapsReceiverExpanded", 0, RegistryValueKind.DWord);
            }
        }

        private void SNMPTrapReceiverExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!IgnoreExpanderEvents)
            {
                RegistryKeyBase.SetValue("SNMPTrapsReceiverExpanded", 1, RegistryValueKind.DWord);
            }
        }

        private void MulticastSearchScopeExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (!IgnoreExpanderEvents)
            {
                RegistryKeyBase.SetValue("MulticastSearchScopeExpanded", 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Same rule as the other expander handlers, tested with == false instead of !.
        /// </summary>
        private void MulticastSearchScopeExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (IgnoreExpanderEvents == false)
            {
                RegistryKeyBase.SetValue("MulticastSearchScopeExpanded", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// VersionCheckerExpanded is restored from the VC expander in the constructor.
        /// </summary>
        private void VC_Collapsed(object sender, RoutedEventArgs e)
        {
            if (!IgnoreExpanderEvents)
            {
                RegistryKeyBase.SetValue("VersionCheckerExpanded", 0, RegistryValueKind.DWord);
            }
        }

        private void VC_Expanded(object sender, RoutedEventArgs e)
        {
            if (!IgnoreExpanderEvents)
            {
                RegistryKeyBase.SetValue("VersionCheckerExpanded", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Each register view forwards its selected register to the editor paired with it: the same
        /// chip family and the same instance number.
        /// </summary>
        private void BarnColor4x3GSDI3241_1_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3241_1_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3241_2_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3241_2_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3241_3_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3241_3_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3241_4_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3241_4_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3281_1_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3281_1_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3281_2_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3281_2_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3281_3_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3281_3_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnColor4x3GSDI3281_4_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnColor4x3GSDI3281_4_Editor.SelectedItemChanged(NewValue);
        }

        /// <summary>
        /// Commit handlers pass the editor's key/value pair to DebugSubmit with the chip label and
        /// the instance index 1 to 4 that the view was bound to. They do nothing if the selected
        /// item is no longer a BarnColor_4x3G_SDI.
        /// </summary>
        private void BarnColor4x3GSDI3241_1_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3241", 1, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3241_2_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3241", 2, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3241_3_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3241", 3, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3241_4_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3241", 4, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3281_1_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3281", 1, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3281_2_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3281", 2, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3281_3_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3281", 3, e.Key, e.Value);
            }
        }

        private void BarnColor4x3GSDI3281_4_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnColor_4x3G_SDI SDI)
            {
                SDI.DebugSubmit("3281", 4, e.Key, e.Value);
            }
        }

        /// <summary>
        /// The BarnMini11 views pair with their editors the same way; both use instance 1, as bound
        /// in the selection handler.
        /// </summary>
        private void BarnMini11_12341_1_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnMini11_12341_1_Editor.SelectedItemChanged(NewValue);
        }

        private void BarnMini11_12281_1_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BarnMini11_12281_1_Editor.SelectedItemChanged(NewValue);
        }

        /// <summary>
        /// Sends the edit only while a BarnMini11 is still selected, with chip label "12341" and
        /// instance 1.
        /// </summary>
        private void BarnMini11_12341_1_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnMini11 BM11)
            {
                BM11.DebugSubmit("12341", 1, e.Key, e.Value);
            }
        }

        private void BarnMini11_12281_1_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            if (Selection.SelectedItem is BarnMini11 BM11)
            {
                BM11.DebugSubmit("12281", 1, e.Key, e.Value);
            }
        }

        /// <summary>
        /// A null selection, as after Items.Clear, empties both the register view and the editor.
        /// Otherwise the view is switched to the entry's registers, and the editor is then given
        /// whatever the view now reports as selected. The Tag cast relies on every entry having
        /// been built by Update_BTF41DebugRegisterSelectIc_Content.
        /// </summary>
        private void BTF41DebugRegisterSelectIc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var Item = BTF41DebugRegisterSelectIc.SelectedItem as ComboBoxItem;
            if (Item == null)
            {
                BTF41DebugRegisters.Registers = null;
                BTF41DebugRegisters_Editor.SelectedItemChanged(null);
            }
            else
            {
                BTF41DebugRegisterSelectedIc BRD = Item.Tag as BTF41DebugRegisterSelectedIc;
                BTF41DebugRegisters.Registers = BRD.Registers;
                BTF41DebugRegisters_Editor.SelectedItemChanged(BTF41DebugRegisters.SelectedItem);
            }
        }

        /// <summary>
        /// Passes the register picked in the BTF41 register view straight to its editor.
        /// </summary>
        private void BTF41DebugRegisters_SelectedItemChanged(object sender, DebugRegistersView.Register NewValue)
        {
            BTF41DebugRegisters_Editor.SelectedItemChanged(NewValue);
        }

        /// <summary>
        /// Routes the edited key/value pair by the chosen entry's ICtype: 12281, 12341 and 12150
        /// are sent with the entry's port, and 21036 is sent without one. Any other ICtype matches
        /// no case and sends nothing.
        /// </summary>
        private void BTF41DebugRegisters_Editor_Commit(object sender, KeyValuePair<ushort, ushort> e)
        {
            var ItemRegister = BTF41DebugRegisterSelectIc.SelectedItem as ComboBoxItem;
            if (Selection.SelectedItem is TelnetObjectBTF1x BTF1x && ItemRegister != null)
            {
                BTF41DebugRegisterSelectedIc ICData = ItemRegister.Tag as BTF41DebugRegisterSelectedIc;
                switch (ICData.ICtype)
                {
                    case 12281:
                        BTF1x.BTF1_41_GS12281(ICData.Port, e.Key, e.Value);
                        break;
                    case 12341:
                        BTF1x.BTF1_41_GS12341(ICData.Port, e.Key, e.Value);
                        break;
                    case 12150:
                        BTF1x.BTF1_41_GS12150(ICData.Port, e.Key, e.Value);
                        break;
                    case 21036:
                        BTF1x.BTF1_41_M21036(e.Key, e.Value);
                        break;
                }
            }
        }
    }
}
