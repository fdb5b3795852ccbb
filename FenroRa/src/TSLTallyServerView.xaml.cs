/*
 * Mirrors an IGPIOs object's tally-server inbound and outbound channels, up to 64 of each, as rows
 * of WPF controls, and turns user edits into requests sent back to that object. The constructor
 * builds every row once, hidden. Assigning the GPIOs property, normally through SetItems, detaches
 * from the previous object and caches the new object's five observable dictionaries. It replays
 * their current contents through the *_Changed methods, then subscribes to their Add/Replace
 * notifications and to PropertyChanged for the port, status and client texts. A row becomes
 * visible when its key appears in a state dictionary, and each panel grows to fit the highest key
 * seen. IgnoreChanges is raised around code-driven control writes so the TextChanged and Checked
 * handlers do not echo model values back as requests.
 */
using CaldaDor;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TallyEditor;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TSLTallyServerView.xaml
    /// </summary>
    public partial class TSLTallyServerView : UserControl
    {
        /// <summary>
        /// Builds all 64 inbound and 64 outbound rows and leaves both panels in their empty layout:
        /// height 10, line segments at Y 8, and all eight edit-script buttons hidden.
        /// </summary>
        public TSLTallyServerView()
        {
            InitializeComponent();

            // Rows are created here once and reused for every GPIOs object, because the setter
            // only changes their content and visibility; GPI_Views and GPO_Views must be filled
            // before any assignment.
            for (uint a = 0; a < MaxGPIO; a++)
            {
                Create_InBound_View(a);
                Create_OutBound_View(a);
            }

            // -1 means no channel shown yet, so any key from 0 up exceeds it in the
            // *_State_Changed methods and grows the panel; height 10 and Y 8 are the same
            // collapsed values the setter restores for null.
            BiggestGPI = -1;
            GPIUI.Height = 10;
            GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 8d);
            GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 8d);

            BiggestGPO = -1;
            GPOUI.Height = 10;
            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 8d);
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 8d);

            GPOEditScriptButton1.Visibility = Visibility.Hidden;
            GPOEditScriptButton2.Visibility = Visibility.Hidden;
            GPOEditScriptButton3.Visibility = Visibility.Hidden;
            GPOEditScriptButton4.Visibility = Visibility.Hidden;
            GPOEditScriptButton5.Visibility = Visibility.Hidden;
            GPOEditScriptButton6.Visibility = Visibility.Hidden;
            GPOEditScriptButton7.Visibility = Visibility.Hidden;
            GPOEditScriptButton8.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Removes and disposes only the ExpressionContainer children of ToolBox; they are gathered
        /// into a separate list first because removing from Children while enumerating it would
        /// break the enumeration.
        /// </summary>
        void ToolBox_Clear()
        {
            List<ExpressionContainer> Containers = new List<ExpressionContainer>();
            foreach (var a in ToolBox.Children)
                if (a is ExpressionContainer b)
                    Containers.Add(b);

            foreach (var a in Containers)
            {
                a.Dispose();
                ToolBox.Children.Remove(a);
            }
        }

        /// <summary>
        /// The currently shown object; the five dictionary fields below cache its collections so
        /// the setter detaches handlers from the exact instances it subscribed to.
        /// </summary>
        IGPIOs _GPIOs;
        CaldaDor.Matrix _Matrix;
        CaldaDor.IInputPorts _InputPorts;
        /// <summary>
        /// Rows per direction; every *_Changed method ignores keys at or above this value, and keys
        /// are 0-based.
        /// </summary>
        const uint MaxGPIO = 64;
        ObservableDictionary<uint, EGPIO_State> _TSLTallyServer_InBound_State = null;
        ObservableDictionary<uint, string> _TSLTallyServer_InBound_Label = null;
        ObservableDictionary<uint, EGPIO_State> _TSLTallyServer_OutBound_State = null;
        ObservableDictionary<uint, bool> _TSLTallyServer_OutBound_ScriptEnabled = null;
        ObservableDictionary<uint, string> _TSLTallyServer_OutBound_Label = null;
        /// <summary>
        /// True while this code writes into TextBoxes or CheckBoxes, so UserLabel_*_TextChanged and
        /// GPIO_GPO_ScriptEnabled_Checked skip sending a request for a value that came from the
        /// model.
        /// </summary>
        bool IgnoreChanges = false;
        /// <summary>
        /// Highest inbound and outbound key shown so far, or -1; they only grow until the setter
        /// resets them, and they drive panel heights and edit-button visibility.
        /// </summary>
        int BiggestGPI = -1;
        int BiggestGPO = -1;

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise, any open editor is closed, the old
        /// object is detached, and the new one is replayed with its subscriptions attached last.
        /// Null clears and hides everything.
        /// </summary>
        IGPIOs GPIOs
        {
            set
            {
                if (value == _GPIOs)
                    return;

                // An open script editor belongs to the old object, so the toolbox and editor are
                // emptied and the GPIO panel is shown again.
                ToolBox_Clear();
                Editor.ClearItems();

                UIGPIO.Visibility = Visibility.Visible;
                UIEditor.Visibility = Visibility.Hidden;

                // The cached dictionary fields were set together with _GPIOs, so they are non-null
                // whenever a previous object exists.
                if (_GPIOs != null)
                {
                    _TSLTallyServer_InBound_Label.CollectionChanged -= TSLTallyServer_InBound_Label_CollectionChanged;
                    _TSLTallyServer_InBound_State.CollectionChanged -= TSLTallyServer_InBound_State_CollectionChanged;
                    _TSLTallyServer_OutBound_Label.CollectionChanged -= TSLTallyServer_OutBound_Label_CollectionChanged;
                    _TSLTallyServer_OutBound_State.CollectionChanged -= TSLTallyServer_OutBound_State_CollectionChanged;
                    _TSLTallyServer_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged;
                    _GPIOs.PropertyChanged -= GPIOs_PropertyChanged;

                    // Maxima restart at -1 so the new object's keys rebuild the layout; heights
                    // are recomputed when that object's first state key is shown.
                    BiggestGPI = -1;
                    BiggestGPO = -1;
                    GPOEditScriptButton1.Visibility = Visibility.Hidden;
                    GPOEditScriptButton2.Visibility = Visibility.Hidden;
                    GPOEditScriptButton3.Visibility = Visibility.Hidden;
                    GPOEditScriptButton4.Visibility = Visibility.Hidden;
                    GPOEditScriptButton5.Visibility = Visibility.Hidden;
                    GPOEditScriptButton6.Visibility = Visibility.Hidden;
                    GPOEditScriptButton7.Visibility = Visibility.Hidden;
                    GPOEditScriptButton8.Visibility = Visibility.Hidden;

                    // Pending label requests of the old object are detached and dropped, since a
                    // non-empty Label_Requests list would otherwise block label updates from the
                    // new object in the *_Label_Changed methods.
                    for (int a = 0; a < GPO_Views.Count(); a++)
                    {
                        foreach (var b in GPO_Views[a].Label_Requests)
                            b.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;

                        GPO_Views[a].Label_Requests.Clear();
                    }

                    for (int a = 0; a < GPI_Views.Count(); a++)
                    {
                        foreach (var b in GPI_Views[a].Label_Requests)
                            b.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;

                        GPI_Views[a].Label_Requests.Clear();
                    }
                }

                _GPIOs = value;

                if (value != null)
                {
                    _TSLTallyServer_InBound_State = _GPIOs.TSLTallyServer_InBound_State;
                    _TSLTallyServer_InBound_Label = _GPIOs.TSLTallyServer_InBound_Label;
                    _TSLTallyServer_OutBound_State = _GPIOs.TSLTallyServer_OutBound_State;
                    _TSLTallyServer_OutBound_ScriptEnabled = _GPIOs.TSLTallyServer_OutBound_ScriptEnabled;
                    _TSLTallyServer_OutBound_Label = _GPIOs.TSLTallyServer_OutBound_Label;

                    // Covers the replay; the *_Changed methods also raise and clear the flag
                    // around their own control writes.
                    IgnoreChanges = true;

                    for (uint a = 0; a < MaxGPIO; a++)
                    {
                        GPI_Views[a].UserLabel.IsEnabled = true;
                        GPO_Views[a].UserLabel.IsEnabled = true;

                        // A key present in the state dictionary shows its row and can grow the
                        // panel; an absent key keeps the row hidden even if the previous object
                        // had shown it.
                        if (value.TSLTallyServer_InBound_State.ContainsKey(a))
                            TSLTallyServer_InBound_State_Changed(a, value.TSLTallyServer_InBound_State[a]);
                        else
                            GPI_Views[a].UI.Visibility = Visibility.Hidden;

                        // A missing label is replayed as an empty string so text left from the
                        // previous object does not remain in the box.
                        if (value.TSLTallyServer_InBound_Label.ContainsKey(a))
                            TSLTallyServer_InBound_Label_Changed(a, value.TSLTallyServer_InBound_Label[a]);
                        else
                            TSLTallyServer_InBound_Label_Changed(a, "");

                        if (value.TSLTallyServer_OutBound_State.ContainsKey(a))
                            TSLTallyServer_OutBound_State_Changed(a, value.TSLTallyServer_OutBound_State[a]);
                        else
                            GPO_Views[a].UI.Visibility = Visibility.Hidden;

                        GPO_Views[a].ScriptEnabled.IsEnabled = true;

                        // A missing entry counts as scripting off, which also re-enables that
                        // row's Set and Clear buttons.
                        if (value.TSLTallyServer_OutBound_ScriptEnabled.ContainsKey(a))
                            TSLTallyServer_OutBound_ScriptEnabled_Changed(a, value.TSLTallyServer_OutBound_ScriptEnabled[a]);
                        else
                            TSLTallyServer_OutBound_ScriptEnabled_Changed(a, false);

                        if (value.TSLTallyServer_OutBound_Label.ContainsKey(a))
                            TSLTallyServer_OutBound_Label_Changed(a, value.TSLTallyServer_OutBound_Label[a]);
                        else
                            TSLTallyServer_OutBound_Label_Changed(a, "");
                    }

                    // Subscriptions are attached only after the snapshot above has been replayed,
                    // so later notifications arrive as changes on top of it.
                    _TSLTallyServer_InBound_Label.CollectionChanged += TSLTallyServer_InBound_Label_CollectionChanged;
                    _TSLTallyServer_InBound_State.CollectionChanged += TSLTallyServer_InBound_State_CollectionChanged;
                    _TSLTallyServer_OutBound_Label.CollectionChanged += TSLTallyServer_OutBound_Label_CollectionChanged;
                    _TSLTallyServer_OutBound_State.CollectionChanged += TSLTallyServer_OutBound_State_CollectionChanged;
                    _TSLTallyServer_OutBound_ScriptEnabled.CollectionChanged += TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged;

                    // Initial text values; GPIOs_PropertyChanged keeps them current from here on.
                    tbTCPPort.Text = _GPIOs.TSLTallyServer_TCPPort.ToString();
                    tbUDPPort.Text = _GPIOs.TSLTallyServer_UDPPort.ToString();
                    tbTCPStatus.Text = _GPIOs.TSLTallyServer_TCPStatus;
                    tbUDPStatus.Text = _GPIOs.TSLTallyServer_UDPStatus;
                    tbClients.Text = _GPIOs.TSLTallyServer_Clients;

                    _GPIOs.PropertyChanged += GPIOs_PropertyChanged;

                    IgnoreChanges = false;
                }
                else
                {
                    // With no object the view is emptied: caches cleared, panels collapsed to
                    // their constructor layout, every row hidden.
                    _TSLTallyServer_InBound_State = null;
                    _TSLTallyServer_InBound_Label = null;
                    _TSLTallyServer_OutBound_State = null;
                    _TSLTallyServer_OutBound_ScriptEnabled = null;
                    _TSLTallyServer_OutBound_Label = null;

                    GPIUI.Height = 10;
                    GPOUI.Height = 10;

                    GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 8d);
                    GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 8d);
                    GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 8d);
                    GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 8d);

                    for (uint a = 0; a < MaxGPIO; a++)
                    {
                        GPI_Views[a].UI.Visibility = Visibility.Hidden;
                        GPO_Views[a].UI.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each of the five known properties into its text box and ignores other names; it
        /// reads _GPIOs, which the setter keeps valid by detaching this handler before replacing
        /// it.
        /// </summary>
        void GPIOs_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IGPIOs.TSLTallyServer_TCPPort))
                tbTCPPort.Text = _GPIOs.TSLTallyServer_TCPPort.ToString();
            else if (e.PropertyName == nameof(IGPIOs.TSLTallyServer_UDPPort))
                tbUDPPort.Text = _GPIOs.TSLTallyServer_UDPPort.ToString();
            else if (e.PropertyName == nameof(IGPIOs.TSLTallyServer_TCPStatus))
                tbTCPStatus.Text = _GPIOs.TSLTallyServer_TCPStatus;
            else if (e.PropertyName == nameof(IGPIOs.TSLTallyServer_UDPStatus))
                tbUDPStatus.Text = _GPIOs.TSLTallyServer_UDPStatus;
            else if (e.PropertyName == nameof(IGPIOs.TSLTallyServer_Clients))
                tbClients.Text = _GPIOs.TSLTallyServer_Clients;
        }

        /// <summary>
        /// Public entry point. An object whose TSLTallyServer_Present is false breaks into an
        /// attached debugger and is then handled as a clear: all three arguments become null.
        /// Matrix and ports are stored even when GPIOs is the same instance and the setter returns
        /// early.
        /// </summary>
        public void SetItems(IGPIOs GPIOs, CaldaDor.Matrix Matrix, CaldaDor.IInputPorts inputPorts)
        {
            if (GPIOs != null && !GPIOs.TSLTallyServer_Present)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();

                GPIOs = null;
                Matrix = null;
                inputPorts = null;
            }

            _Matrix = Matrix;
            _InputPorts = inputPorts;
            this.GPIOs = GPIOs;
        }

        /// <summary>
        /// Controls of one inbound row. Label_Requests holds the row's pending label-change
        /// requests; while it is non-empty, model label updates are not written into UserLabel, so
        /// the user's typing is not overwritten. Rows are changed in place through GPI_Views[key].
        /// </summary>
        struct GPI_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;
            public Button Clear;
            public Button Set;
            public TextBlock _Clear;
            public TextBlock _Set;

            public List<IDeleted> Label_Requests;
        }

        /// <summary>
        /// Same layout as GPI_View, plus the ScriptEnabled checkbox, which turns manual Set and
        /// Clear off while it is checked.
        /// </summary>
        struct GPO_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;
            public CheckBox ScriptEnabled;
            public Button Clear;
            public Button Set;
            public TextBlock _Clear;
            public TextBlock _Set;

            public List<IDeleted> Label_Requests;
        }

        /// <summary>
        /// Indexed by channel key 0 to 63 and filled by the constructor.
        /// </summary>
        GPI_View[] GPI_Views = new GPI_View[MaxGPIO];
        GPO_View[] GPO_Views = new GPO_View[MaxGPIO];

        /// <summary>
        /// Shows the row and grows the panel to the highest key. Example: key 3 sets BiggestGPI to
        /// 3, height to 50 + 3*50 = 200 and both segments to Y 198, covering the row placed at 5 +
        /// 3*50 = 155. High shows the _Set text and Low shows _Clear; any other state hides both
        /// and gets the Tally_Set brush.
        /// </summary>
        private void TSLTallyServer_InBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO) return;

            if (key > BiggestGPI)
            {
                BiggestGPI = (int)key;
                GPIUI.Height = 50 + (BiggestGPI * 50);

                GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 + (BiggestGPI * 50));
                GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 + (BiggestGPI * 50));
            }

            GPI_Views[key].UI.Visibility = Visibility.Visible;
            GPI_Views[key]._Set.Visibility = state == EGPIO_State.High ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            GPI_Views[key]._Clear.Visibility = state == EGPIO_State.Low ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            GPI_Views[key].SwitchUI.Fill = Resources[state == EGPIO_State.Low ? "Tally_Clear" : "Tally_Set"] as System.Windows.Media.Brush;
        }

        /// <summary>
        /// Only Add and Replace are handled, with each item cast to KeyValuePair&lt;uint,
        /// EGPIO_State&gt;; Remove and Reset leave rows as they are.
        /// </summary>
        private void TSLTallyServer_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var a in e.NewItems)
                    {
                        var b = (KeyValuePair<uint, EGPIO_State>)a;

                        TSLTallyServer_InBound_State_Changed(b.Key, b.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Skipped while the row has outstanding label requests, keeping the user's in-progress
        /// text; the flag stops the write from creating a new request.
        /// </summary>
        private void TSLTallyServer_InBound_Label_Changed(uint key, string Value)
        {
            if (key >= MaxGPIO) return;

            if (GPI_Views[key].Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                GPI_Views[key].UserLabel.Text = Value;
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Same Add/Replace handling as the state handler, with string values.
        /// </summary>
        private void TSLTallyServer_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var a in e.NewItems)
                    {
                        var b = (KeyValuePair<uint, string>)a;

                        TSLTallyServer_InBound_Label_Changed(b.Key, b.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Grows the outbound panel and reveals edit-script buttons, one per block of eight keys.
        /// Example: key 10 sets BiggestGPO to 10, so buttons 1 and 2 become visible. Shown buttons
        /// stay visible until the setter resets them.
        /// </summary>
        private void TSLTallyServer_OutBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO) return;

            IgnoreChanges = true;

            if (key > BiggestGPO)
            {
                BiggestGPO = (int)key;
                GPO_AdjustTotalHeight();

                // BiggestGPO is at least 0 here because it was just set from a key, so button 1
                // appears with the first outbound key shown.
                if (BiggestGPO >= 0)
                    GPOEditScriptButton1.Visibility = Visibility.Visible;

                if (BiggestGPO >= 8)
                    GPOEditScriptButton2.Visibility = Visibility.Visible;

                if (BiggestGPO >= 16)
                    GPOEditScriptButton3.Visibility = Visibility.Visible;

                if (BiggestGPO >= 24)
                    GPOEditScriptButton4.Visibility = Visibility.Visible;

                if (BiggestGPO >= 32)
                    GPOEditScriptButton5.Visibility = Visibility.Visible;

                if (BiggestGPO >= 40)
                    GPOEditScriptButton6.Visibility = Visibility.Visible;

                if (BiggestGPO >= 48)
                    GPOEditScriptButton7.Visibility = Visibility.Visible;

                if (BiggestGPO >= 56)
                    GPOEditScriptButton8.Visibility = Visibility.Visible;
            }

            GPO_Views[key].UI.Visibility = Visibility.Visible;
            GPO_Views[key]._Set.Visibility = state == EGPIO_State.High ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            GPO_Views[key]._Clear.Visibility = state == EGPIO_State.Low ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            GPO_Views[key].SwitchUI.Fill = Resources[state == EGPIO_State.Low ? "Tally_Clear" : "Tally_Set"] as System.Windows.Media.Brush;

            IgnoreChanges = false;
        }

        /// <summary>
        /// Only Add and Replace are handled; removed outbound keys keep their rows.
        /// </summary>
        private void TSLTallyServer_OutBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var a in e.NewItems)
                    {
                        var b = (KeyValuePair<uint, EGPIO_State>)a;

                        TSLTallyServer_OutBound_State_Changed(b.Key, b.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors the inbound version: skipped while label requests are pending, and flagged so
        /// the write is not sent back.
        /// </summary>
        private void TSLTallyServer_OutBound_Label_Changed(uint key, string Value)
        {
            if (key >= MaxGPIO) return;

            if (GPO_Views[key].Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                GPO_Views[key].UserLabel.Text = Value;
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Only Add and Replace are handled, with each item cast to KeyValuePair&lt;uint,
        /// string&gt;.
        /// </summary>
        private void TSLTallyServer_OutBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var a in e.NewItems)
                    {
                        var b = (KeyValuePair<uint, string>)a;

                        TSLTallyServer_OutBound_Label_Changed(b.Key, b.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// When scripting is enabled, the manual Set and Clear buttons are disabled; the flag keeps
        /// the IsChecked write from firing a new request through the Checked/Unchecked handler.
        /// </summary>
        private void TSLTallyServer_OutBound_ScriptEnabled_Changed(uint key, bool Enabled)
        {
            if (key >= MaxGPIO) return;

            IgnoreChanges = true;
            GPO_Views[key].ScriptEnabled.IsChecked = Enabled;
            GPO_Views[key].Clear.IsEnabled = !Enabled;
            GPO_Views[key].Set.IsEnabled = !Enabled;
            IgnoreChanges = false;
        }

        /// <summary>
        /// Only Add and Replace are handled, with each item cast to KeyValuePair&lt;uint, bool&gt;.
        /// </summary>
        private void TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var a in e.NewItems)
                    {
                        var b = (KeyValuePair<uint, bool>)a;

                        TSLTallyServer_OutBound_ScriptEnabled_Changed(b.Key, b.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Recomputes outbound panel height from BiggestGPO, a 25 px band when the object supports
        /// GPO scripts, and 20 px per visible edit button. Example: BiggestGPO 10 with scripts
        /// gives 30 + 500 + 25 + 40 = 595, segments at Y 593, and buttons at 550 and 570. It is
        /// called only after BiggestGPO has become at least 0.
        /// </summary>
        void GPO_AdjustTotalHeight()
        {
            int GPOSupportsScriptsSize = _GPIOs != null && _GPIOs.GPIO_GPOSupportsScripts ? 25 : 0;

            int EditScriptButtonsSize = 0;

            if (BiggestGPO >= 0)
                EditScriptButtonsSize = 20;

            if (BiggestGPO >= 8)
                EditScriptButtonsSize = 40;

            if (BiggestGPO >= 16)
                EditScriptButtonsSize = 60;

            if (BiggestGPO >= 24)
                EditScriptButtonsSize = 80;

            if (BiggestGPO >= 32)
                EditScriptButtonsSize = 100;

            if (BiggestGPO >= 40)
                EditScriptButtonsSize = 120;

            if (BiggestGPO >= 48)
                EditScriptButtonsSize = 140;

            if (BiggestGPO >= 56)
                EditScriptButtonsSize = 160;

            GPOUI.Height = 30 + (BiggestGPO * 50) + GPOSupportsScriptsSize + EditScriptButtonsSize;

            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 28 + (BiggestGPO * 50) + GPOSupportsScriptsSize + EditScriptButtonsSize);
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 28 + (BiggestGPO * 50) + GPOSupportsScriptsSize + EditScriptButtonsSize);

            // Edit buttons stack 20 px apart, starting 50 px below the top of the last row's slot;
            // hidden buttons are positioned too.
            Canvas.SetTop(GPOEditScriptButton1, (BiggestGPO * 50) + 50);
            Canvas.SetTop(GPOEditScriptButton2, (BiggestGPO * 50) + 50 + 20);
            Canvas.SetTop(GPOEditScriptButton3, (BiggestGPO * 50) + 50 + 40);
            Canvas.SetTop(GPOEditScriptButton4, (BiggestGPO * 50) + 50 + 60);
            Canvas.SetTop(GPOEditScriptButton5, (BiggestGPO * 50) + 50 + 80);
            Canvas.SetTop(GPOEditScriptButton6, (BiggestGPO * 50) + 50 + 100);
            Canvas.SetTop(GPOEditScriptButton7, (BiggestGPO * 50) + 50 + 120);
            Canvas.SetTop(GPOEditScriptButton8, (BiggestGPO * 50) + 50 + 140);
        }

        /// <summary>
        /// Builds one hidden inbound row at Y 5 + index*50. The displayed name is 1-based, so key 0
        /// shows "InBound.1". The _Set and _Clear text blocks share one spot, and the state method
        /// shows at most one of them.
        /// </summary>
        void Create_InBound_View(uint index)
        {
            // The key is stored in each control's Tag, and handlers read it back with a (uint?)
            // cast.
            uint? key = index;
            GPI_View V;

            V.UI = new Canvas();
            V.UI.Visibility = Visibility.Hidden;

            V.MainLabel = new TextBlock();
            V.MainLabel.Text = "InBound." + (index + 1);
            V.UI.Children.Add(V.MainLabel);
            Canvas.SetLeft(V.MainLabel, 2);
            Canvas.SetTop(V.MainLabel, 10);

            V.UserLabel = new TextBox();
            V.UserLabel.Tag = key;
            V.UserLabel.Width = 108;
            V.UserLabel.Height = 21;
            V.UserLabel.ToolTip = "Label";
            V.UserLabel.TextChanged += UserLabel_GPI_TextChanged;
            V.UI.Children.Add(V.UserLabel);
            Canvas.SetLeft(V.UserLabel, 66);
            Canvas.SetTop(V.UserLabel, 8);

            V.Clear = new Button();
            V.Clear.Tag = key;
            V.Clear.Click += GPI_Clear_Click;
            V.Clear.Width = 40;
            V.Clear.Content = "Clear";
            V.UI.Children.Add(V.Clear);
            Canvas.SetTop(V.Clear, 2);
            Canvas.SetLeft(V.Clear, 179);

            V.Set = new Button();
            V.Set.Tag = key;
            V.Set.Click += GPI_Set_Click;
            V.Set.Width = 40;
            V.Set.Content = "Set";
            V.UI.Children.Add(V.Set);
            Canvas.SetTop(V.Set, 20);
            Canvas.SetLeft(V.Set, 179);

            V.SwitchUI = new Ellipse();
            V.SwitchUI.Height = 15;
            V.SwitchUI.Width = 15;
            // The initial fill is the Low brush until a state is shown.
            V.SwitchUI.Fill = Resources["Tally_Clear"] as System.Windows.Media.Brush;
            V.SwitchUI.Stroke = Resources["Tally_MainBrush"] as System.Windows.Media.Brush;
            V.UI.Children.Add(V.SwitchUI);
            Canvas.SetTop(V.SwitchUI, 10);
            Canvas.SetLeft(V.SwitchUI, 230);

            V._Set = new TextBlock();
            V._Set.Text = "Set";
            V.UI.Children.Add(V._Set);
            Canvas.SetTop(V._Set, 8);
            Canvas.SetLeft(V._Set, 250);

            V._Clear = new TextBlock();
            V._Clear.Text = "Clear";
            V.UI.Children.Add(V._Clear);
            Canvas.SetTop(V._Clear, 8);
            Canvas.SetLeft(V._Clear, 250);

            GPIUI.Children.Add(V.UI);
            Canvas.SetTop(V.UI, 5 + (index * 50));

            V.Label_Requests = new List<IDeleted>();

            GPI_Views[index] = V;
        }

        /// <summary>
        /// Builds one hidden outbound row at Y 5 + index*50, with a 1-based name. Checked and
        /// Unchecked both go to one handler, which reads IsChecked to tell them apart.
        /// </summary>
        void Create_OutBound_View(uint index)
        {
            uint? key = index;
            GPO_View V;

            V.UI = new Canvas();
            V.UI.Height = 38;
            V.UI.Visibility = Visibility.Hidden;

            V.MainLabel = new TextBlock();
            V.MainLabel.Text = "OutBound." + (index + 1);
            V.UI.Children.Add(V.MainLabel);
            Canvas.SetTop(V.MainLabel, 2);

            V.UserLabel = new TextBox();
            V.UserLabel.Tag = key;
            V.UserLabel.Width = 108;
            V.UserLabel.Height = 21;
            V.UserLabel.ToolTip = "Label";
            V.UserLabel.TextChanged += UserLabel_GPO_TextChanged;
            V.UI.Children.Add(V.UserLabel);
            Canvas.SetTop(V.UserLabel, 3);
            Canvas.SetLeft(V.UserLabel, 75);

            V.ScriptEnabled = new CheckBox();
            V.ScriptEnabled.Tag = key;
            V.ScriptEnabled.Checked += GPIO_GPO_ScriptEnabled_Checked;
            V.ScriptEnabled.Unchecked += GPIO_GPO_ScriptEnabled_Checked;
            V.ScriptEnabled.Content = "Scripting Enabled";
            V.UI.Children.Add(V.ScriptEnabled);
            Canvas.SetTop(V.ScriptEnabled, 23);

            V.SwitchUI = new Ellipse();
            V.SwitchUI.Height = 15;
            V.SwitchUI.Width = 15;
            V.SwitchUI.Fill = Resources["Tally_Clear"] as System.Windows.Media.Brush;
            V.SwitchUI.Stroke = Resources["Tally_MainBrush"] as System.Windows.Media.Brush;
            V.UI.Children.Add(V.SwitchUI);
            Canvas.SetTop(V.SwitchUI, 10);
            Canvas.SetLeft(V.SwitchUI, 234);

            V.Clear = new Button();
            V.Clear.Tag = key;
            V.Clear.Click += GPO_Clear_Click;
            V.Clear.Width = 40;
            V.Clear.Content = "Clear";
            V.UI.Children.Add(V.Clear);
            Canvas.SetTop(V.Clear, 2);
            Canvas.SetLeft(V.Clear, 188);

            V.Set = new Button();
            V.Set.Tag = key;
            V.Set.Click += GPO_Set_Click;
            V.Set.Width = 40;
            V.Set.Content = "Set";
            V.UI.Children.Add(V.Set);
            Canvas.SetTop(V.Set, 20);
            Canvas.SetLeft(V.Set, 188);

            V._Clear = new TextBlock();
            V._Clear.Text = "Clear";
            V.UI.Children.Add(V._Clear);
            Canvas.SetTop(V._Clear, 8);
            Canvas.SetLeft(V._Clear, 250 + 6);

            V._Set = new TextBlock();
            V._Set.Text = "Set";
            V.UI.Children.Add(V._Set);
            Canvas.SetTop(V._Set, 8);
            Canvas.SetLeft(V._Set, 250 + 6);

            GPOUI.Children.Add(V.UI);
            Canvas.SetTop(V.UI, 5 + (index * 50));

            V.Label_Requests = new List<IDeleted>();

            GPO_Views[index] = V;
        }

        /// <summary>
        /// Each text change from the user sends a label request and keeps the returned IDeleted in
        /// the row's list. The handler passed along is the one later detached from that request's
        /// PropertyChanged.
        /// </summary>
        private void UserLabel_GPI_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                var T = sender as TextBox;
                if (_GPIOs != null)
                {
                    uint key = ((uint?)(T.Tag)).Value;

                    GPI_Views[key].Label_Requests.Add(_GPIOs.TSLTallyServer_InBound_Request_Label(key, T.Text, GPI_Views_Label_Requests_PropertyChanged));
                }
            }
        }

        /// <summary>
        /// Outbound counterpart of UserLabel_GPI_TextChanged, using the GPO request list and
        /// handler.
        /// </summary>
        private void UserLabel_GPO_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                var T = sender as TextBox;
                if (_GPIOs != null)
                {
                    uint key = ((uint?)(T.Tag)).Value;

                    GPO_Views[key].Label_Requests.Add(_GPIOs.TSLTallyServer_OutBound_Request_Label(key, T.Text, GPO_Views_Label_Requests_PropertyChanged));
                }
            }
        }

        /// <summary>
        /// When a request reports Deleted, finds the inbound row holding it, detaches this handler
        /// and removes it, stopping at the first match. Once a row's list is empty, model label
        /// updates are written to its box again.
        /// </summary>
        private void GPI_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDeleted.Deleted))
            {
                IDeleted Request = (IDeleted)sender;

                for (int a = 0; a < GPI_Views.Count(); a++)
                {
                    if (GPI_Views[a].Label_Requests.Contains(Request))
                    {
                        Request.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
                        GPI_Views[a].Label_Requests.Remove(Request);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Outbound counterpart of the inbound Deleted handler above.
        /// </summary>
        private void GPO_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDeleted.Deleted))
            {
                IDeleted Request = (IDeleted)sender;

                for (int a = 0; a < GPO_Views.Count(); a++)
                {
                    if (GPO_Views[a].Label_Requests.Contains(Request))
                    {
                        Request.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
                        GPO_Views[a].Label_Requests.Remove(Request);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Set and Clear only send a request; the row's display changes when the model's state
        /// dictionary reports the new value.
        /// </summary>
        private void GPI_Set_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint key = ((uint?)((Button)sender).Tag).Value;
                _GPIOs.TSLTallyServer_InBound_Request_State(key, EGPIO_State.High);
            }
        }

        private void GPI_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint key = ((uint?)((Button)sender).Tag).Value;
                _GPIOs.TSLTallyServer_InBound_Request_State(key, EGPIO_State.Low);
            }
        }

        private void GPO_Set_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint key = ((uint?)((Button)sender).Tag).Value;
                _GPIOs.TSLTallyServer_OutBound_Request_State(key, EGPIO_State.High);
            }
        }

        private void GPO_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint key = ((uint?)((Button)sender).Tag).Value;
                _GPIOs.TSLTallyServer_OutBound_Request_State(key, EGPIO_State.Low);
            }
        }

        /// <summary>
        /// Ignored during code-driven writes. Otherwise sends the checkbox's checked value, and the
        /// row's buttons change when the model reports it back.
        /// </summary>
        private void GPIO_GPO_ScriptEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                if (_GPIOs != null)
                {
                    var T = (CheckBox)sender;
                    uint key = ((uint?)(T.Tag)).Value;

                    _GPIOs.TSLTallyServer_OutBound_Request_ScriptEnabled(key, T.IsChecked.Value);
                }
            }
        }

        /// <summary>
        /// Leaves the script editor the same way the setter does: disposes toolbox containers,
        /// clears the editor and shows the GPIO panel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ToolBox_Clear();
            Editor.ClearItems();

            UIGPIO.Visibility = Visibility.Visible;
            UIEditor.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the editor for the outbound keys from First to Last, both inclusive. Only keys
        /// present in the state collection get an entry, in that collection's enumeration order.
        /// </summary>
        private void GPOEditScriptButtonx_Click(int First, int Last)
        {
            // Index numbers the added items consecutively, so gaps in keys leave no gaps in editor
            // positions; keys 8 and 10 in block 8 to 15 get positions 0 and 1.
            int Index = 0;

            // _GPIOs is used without a null check; the buttons that call this are shown only while
            // an object is set. The toolbox is not cleared here, because closing through
            // Button_Click or the setter clears it.
            List<ExpressionContainer> Containers = ExpressionChild.CreateFactories(_GPIOs.TSLTallyServer_ScriptSupportedTokens, _GPIOs, _Matrix, _InputPorts);
            foreach (var a in Containers)
            {
                a.Margin = new Thickness(5);
                ToolBox.Children.Add(a);
            }

            foreach (var a in _GPIOs.TSLTallyServer_OutBound_State)
            {
                if (a.Key >= First && a.Key <= Last)
                {
                    ExpressionContainer Container = new ExpressionContainer();
                    var V = new TSLTallyServerOutBound(_GPIOs, a.Key, _Matrix, _InputPorts);
                    Container.Item = V;
                    Editor.AddItem(Container, Index++);
                }
            }

            UIGPIO.Visibility = Visibility.Hidden;
            UIEditor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Button n covers keys 8(n-1) to 8(n-1)+7, the same block whose first key makes it visible
        /// in TSLTallyServer_OutBound_State_Changed.
        /// </summary>
        private void GPOEditScriptButton1_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(0, 7);
        }

        private void GPOEditScriptButton2_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(8, 15);
        }

        private void GPOEditScriptButton3_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(16, 23);
        }

        private void GPOEditScriptButton4_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(24, 31);
        }

        private void GPOEditScriptButton5_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(32, 39);
        }

        private void GPOEditScriptButton6_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(40, 47);
        }

        private void GPOEditScriptButton7_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(48, 55);
        }

        private void GPOEditScriptButton8_Click(object sender, RoutedEventArgs e)
        {
            GPOEditScriptButtonx_Click(56, 63);
        }
    }
}
