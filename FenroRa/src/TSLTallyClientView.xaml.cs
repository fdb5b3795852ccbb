/*
 * Shows and edits one TSL tally client taken from an IGPIOs source: its status text, its host,
 * port and protocol, and up to 64 inbound and 64 outbound rows, each with a label and a Set/Clear
 * state, plus a scripting flag on outbound rows. SetItems binds the control through the GPIOs
 * setter. The setter caches this client's observable dictionaries, loads every row while
 * IgnoreChanges is held, and then attaches CollectionChanged handlers that keep the rows and panel
 * heights in step. User edits never write to those dictionaries. They call request methods on the
 * source, and label and host requests are kept in lists until they report "Deleted". IgnoreChanges
 * is the shared flag that separates updates made by code from user edits. Outbound rows can be
 * opened eight at a time in a script editor, which replaces the GPIO panel until Button_Click
 * brings it back.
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
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TallyEditor;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TSLTallyClientView.xaml
    /// </summary>
    public partial class TSLTallyClientView : UserControl
    {
        /// <summary>
        /// Bound source; null means nothing is shown. The setter compares new values against it, so
        /// assigning the same instance again does nothing.
        /// </summary>
        IGPIOs _GPIOs;
        CaldaDor.Matrix _Matrix;
        IInputPorts _InputPorts;
        /// <summary>
        /// Row count per direction. Every *_Changed and *_Hide method returns without effect for a
        /// key at or above this value, so only indexes 0 to 63 are ever displayed.
        /// </summary>
        const uint MaxGPIO = 64;
        /// <summary>
        /// Shared guard. While it is true, change events raised by code (label text, script
        /// checkboxes, host fields) send no requests, and the status and host collection handlers
        /// return early. Methods that raise it save and restore the previous value, so calls nested
        /// inside the setter's load leave it true.
        /// </summary>
        bool IgnoreChanges;
        /// <summary>
        /// This and the following six dictionaries are cached from _GPIOs for the bound ClientID,
        /// so the same instances can have their handlers detached when the source changes.
        /// </summary>
        ObservableDictionary<uint, string> _TSLTallyClients_Status;
        ObservableDictionary<uint, string> _TSLTallyClients_Host;
        ObservableDictionary<uint, EGPIO_State> _TSLTallyClientX_InBound_State;
        ObservableDictionary<uint, string> _TSLTallyClientX_InBound_Label;
        ObservableDictionary<uint, EGPIO_State> _TSLTallyClientX_OutBound_State;
        ObservableDictionary<uint, bool> _TSLTallyClientX_OutBound_ScriptEnabled;
        ObservableDictionary<uint, string> _TSLTallyClientX_OutBound_Label;
        /// <summary>
        /// Index into the per-client collections of the source; only SetItems changes it.
        /// </summary>
        uint ClientID;

        /// <summary>
        /// Collects the ExpressionContainer children into a separate list first, because removing
        /// from Children while enumerating it would throw. Any other children of ToolBox are left
        /// in place.
        /// </summary>
        void ToolBox_Clear()
        {
            List<ExpressionContainer> rem = new List<ExpressionContainer>();
            foreach (object child in ToolBox.Children)
                if (child is ExpressionContainer)
                    rem.Add((ExpressionContainer)child);
            foreach (ExpressionContainer child in rem)
            {
                child.Dispose();
                ToolBox.Children.Remove(child);
            }
        }
        /// <summary>
        /// Write-only binding point. It discards any open script editor, detaches handlers and
        /// pending label requests from the old source, caches the new client's dictionaries, loads
        /// all rows with IgnoreChanges held, and attaches handlers only at the end. A null value
        /// collapses the panels instead.
        /// </summary>
        IGPIOs GPIOs
        {
            set
            {
                // Returns early for the same instance, so moving the same source to another
                // ClientID needs a null assignment first; SetItems does this.
                if (value == _GPIOs)
                    return;
                ToolBox_Clear();
                Editor.ClearItems();
                UIGPIO.Visibility = Visibility.Visible;
                UIEditor.Visibility = Visibility.Collapsed;
                if (_GPIOs != null)
                {
                    _TSLTallyClients_Status.CollectionChanged -= _TSLTallyClients_Status_CollectionChanged;
                    _TSLTallyClients_Host.CollectionChanged -= _TSLTallyClients_Host_CollectionChanged;
                    _TSLTallyClientX_InBound_Label.CollectionChanged -= TSLTallyClientX_InBound_Label_CollectionChanged;
                    _TSLTallyClientX_InBound_State.CollectionChanged -= TSLTallyClientX_InBound_State_CollectionChanged;
                    _TSLTallyClientX_OutBound_Label.CollectionChanged -= TSLTallyClientX_OutBound_Label_CollectionChanged;
                    _TSLTallyClientX_OutBound_State.CollectionChanged -= TSLTallyClientX_OutBound_State_CollectionChanged;
                    _TSLTallyClientX_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyClientX_OutBound_ScriptEnabled_CollectionChanged;
                    // Reset to -1 so the next load's State_Changed calls grow the panels again
                    // from nothing.
                    BiggestGPI = -1;
                    BiggestGPO = -1;
                    GPOEditScriptButton1.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton2.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton3.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton4.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton5.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton6.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton7.Visibility = Visibility.Collapsed;
                    GPOEditScriptButton8.Visibility = Visibility.Collapsed;
                    // Pending label requests from the old source are detached and forgotten. Their
                    // later "Deleted" notifications no longer reach this view, and they no longer
                    // hold back incoming label text.
                    for (int i = 0; i < GPO_Views.Count(); i++)
                    {
                        foreach (IDeleted q in GPO_Views[i].Label_Requests)
                            q.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
                        GPO_Views[i].Label_Requests.Clear();
                    }
                    for (int i = 0; i < GPI_Views.Count(); i++)
                    {
                        foreach (IDeleted q in GPI_Views[i].Label_Requests)
                            q.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
                        GPI_Views[i].Label_Requests.Clear();
                    }
                }
                _GPIOs = value;
                if (value != null)
                {
                    // Each per-client collection is read at index ClientID; status and host are
                    // shared dictionaries keyed by client.
                    _TSLTallyClients_Status = _GPIOs.TSLTallyClients_Status;
                    _TSLTallyClients_Host = _GPIOs.TSLTallyClients_Port_Host_Protocol;
                    _TSLTallyClientX_InBound_State = _GPIOs.TSLTallyClients_InBound_State[ClientID];
                    _TSLTallyClientX_InBound_Label = _GPIOs.TSLTallyClients_InBound_Label[ClientID];
                    _TSLTallyClientX_OutBound_State = _GPIOs.TSLTallyClients_OutBound_State[ClientID];
                    _TSLTallyClientX_OutBound_ScriptEnabled = _GPIOs.TSLTallyClients_OutBound_ScriptEnabled[ClientID];
                    _TSLTallyClientX_OutBound_Label = _GPIOs.TSLTallyClients_OutBound_Label[ClientID];
                    // Held through the load so that writing label text, checkbox states and host
                    // fields does not send those values back to the source as new requests.
                    IgnoreChanges = true;
                    for (uint i = 0; i < MaxGPIO; i++)
                    {
                        GPI_Views[i].UserLabel.IsEnabled = true;
                        GPO_Views[i].UserLabel.IsEnabled = true;
                        // During this load a row becomes visible when its state entry exists,
                        // whether or not a label entry does, and a missing label is written as
                        // empty text. The collection handlers later require both entries before
                        // showing a row.
                        if (_TSLTallyClientX_InBound_State.ContainsKey(i))
                            TSLTallyClientX_InBound_State_Changed(i, value.TSLTallyClients_InBound_State[ClientID][i]);
                        else
                            GPI_Views[i].UI.Visibility = Visibility.Collapsed;
                        if (_TSLTallyClientX_InBound_Label.ContainsKey(i))
                            TSLTallyClientX_InBound_Label_Changed(i, value.TSLTallyClients_InBound_Label[ClientID][i]);
                        else
                            TSLTallyClientX_InBound_Label_Changed(i, "");
                        if (_TSLTallyClientX_OutBound_State.ContainsKey(i))
                            TSLTallyClientX_OutBound_State_Changed(i, value.TSLTallyClients_OutBound_State[ClientID][i]);
                        else
                            GPO_Views[i].UI.Visibility = Visibility.Collapsed;
                        // The checkbox is enabled first. ScriptEnabled_Changed then sets its value
                        // and disables Set/Clear when scripting is on; a missing entry counts as
                        // off.
                        GPO_Views[i].ScriptEnabled.IsEnabled = true;
                        if (_TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(i))
                            TSLTallyClientX_OutBound_ScriptEnabled_Changed(i, value.TSLTallyClients_OutBound_ScriptEnabled[ClientID][i]);
                        else
                            TSLTallyClientX_OutBound_ScriptEnabled_Changed(i, false);
                        if (_TSLTallyClientX_OutBound_Label.ContainsKey(i))
                            TSLTallyClientX_OutBound_Label_Changed(i, value.TSLTallyClients_OutBound_Label[ClientID][i]);
                        else
                            TSLTallyClientX_OutBound_Label_Changed(i, "");
                    }
                    // Attached only after the load, so no change event reaches these handlers
                    // while rows are half filled. The unbind path above detaches exactly these
                    // seven.
                    _TSLTallyClients_Status.CollectionChanged += _TSLTallyClients_Status_CollectionChanged;
                    _TSLTallyClients_Host.CollectionChanged += _TSLTallyClients_Host_CollectionChanged;
                    _TSLTallyClientX_InBound_Label.CollectionChanged += TSLTallyClientX_InBound_Label_CollectionChanged;
                    _TSLTallyClientX_InBound_State.CollectionChanged += TSLTallyClientX_InBound_State_CollectionChanged;
                    _TSLTallyClientX_OutBound_Label.CollectionChanged += TSLTallyClientX_OutBound_Label_CollectionChanged;
                    _TSLTallyClientX_OutBound_State.CollectionChanged += TSLTallyClientX_OutBound_State_CollectionChanged;
                    _TSLTallyClientX_OutBound_ScriptEnabled.CollectionChanged += TSLTallyClientX_OutBound_ScriptEnabled_CollectionChanged;
                    // The host value has the form "host;port;protocol". For example, parts H,
                    // "8900" and "tcp" give HostUI H, PortUI 8900 and protocol index 0, and any
                    // protocol other than "tcp" selects index 1. Fewer than three parts or a
                    // non-numeric port throws inside the try and is swallowed, and fields written
                    // before the failing part keep their new values.
                    string[] split = _TSLTallyClients_Host[ClientID].Split(';');
                    try
                    {
                        HostUI.Text = split[0];
                        PortUI.Value = int.Parse(split[1]);
                        ProtocolUI.SelectedIndex = (split[2] == "tcp") ? 0 : 1;
                    }
                    catch { }
                    StatusUI.Text = _GPIOs.TSLTallyClients_Status[ClientID];
                    // Released only here. HostUI_TextChanged still ran its validation while the
                    // fields were loaded, but Push_Host_Port_Protocol returned early.
                    IgnoreChanges = false;
                }
                else // clear system
                {
                    // The cached dictionaries are dropped and both panels shrink to 10 high with
                    // their line ends at 8, the same empty layout the constructor sets.
                    _TSLTallyClients_Status = null;
                    _TSLTallyClients_Host = null;
                    _TSLTallyClientX_InBound_State = null;
                    _TSLTallyClientX_InBound_Label = null;
                    _TSLTallyClientX_OutBound_State = null;
                    _TSLTallyClientX_OutBound_ScriptEnabled = null;
                    _TSLTallyClientX_OutBound_Label = null;
                    GPIUI.Height = 10;
                    GPOUI.Height = 10;
                    GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 8);
                    GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 8);
                    GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 8);
                    GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 8);
                    for (uint i = 0; i < MaxGPIO; i++)
                    {
                        GPI_Views[i].UI.Visibility = Visibility.Collapsed;
                        GPO_Views[i].UI.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Only additions and replacements for this ClientID update the text; a removal leaves the
        /// last status on screen.
        /// </summary>
        private void _TSLTallyClients_Status_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IgnoreChanges)
                return;
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                    if (kvp.Key == ClientID)
                        StatusUI.Text = kvp.Value;
        }
        /// <summary>
        /// Uses the same parsing as the setter. IgnoreChanges is held while the fields are written,
        /// so their change handlers do not push the received value back as a new request.
        /// </summary>
        private void _TSLTallyClients_Host_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IgnoreChanges)
                return;
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                    if (kvp.Key == ClientID)
                    {
                        string[] split = kvp.Value.Split(';');
                        IgnoreChanges = true;
                        try
                        {
                            HostUI.Text = split[0];
                            PortUI.Value = int.Parse(split[1]);
                            ProtocolUI.SelectedIndex = (split[2] == "tcp") ? 0 : 1;
                        }
                        catch { }
                        IgnoreChanges = false;
                    }
        }
        /// <summary>
        /// Collapses one inbound row, then recomputes BiggestGPI as the highest index from 0 up to
        /// the old BiggestGPI that is still in both the state and the label dictionaries, or -1 if
        /// none is. Example: with entries left only for 0 and 2, BiggestGPI becomes 2, the height
        /// 150 and the line ends 148.
        /// </summary>
        void TSLTallyClientX_InBound_Hide(uint key)
        {
            int bigGPI = -1;
            if (key >= MaxGPIO)
                return;
            GPI_Views[key].UI.Visibility = Visibility.Collapsed;
            // The comparison mixes uint and int and is carried out as long, so when BiggestGPI is
            // -1 the loop body never runs.
            for (uint i = 0; i <= BiggestGPI; i++)
                if (_TSLTallyClientX_InBound_State.ContainsKey(i) && _TSLTallyClientX_InBound_Label.ContainsKey(i))
                    bigGPI = (int)i;
            BiggestGPI = bigGPI;
            // Each row takes 50 units; a BiggestGPI of -1 gives a height of 0.
            GPIUI.Height = 50 + BiggestGPI * 50;
            GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 + BiggestGPI * 50);
            GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 + BiggestGPI * 50);
        }
        /// <summary>
        /// Shows an inbound row and paints its state. The panel only grows here, when key exceeds
        /// BiggestGPI; shrinking happens only in TSLTallyClientX_InBound_Hide. Example: key 3 with
        /// BiggestGPI at -1 sets height 200 and line ends 198.
        /// </summary>
        void TSLTallyClientX_InBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO)
                return;
            if (key > BiggestGPI)
            {
                BiggestGPI = (int)key;
                GPIUI.Height = 50 + BiggestGPI * 50;
                GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 + BiggestGPI * 50);
                GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 + BiggestGPI * 50);
            }
            GPI_Views[key].UI.Visibility = Visibility.Visible;
            // The Set and Clear text blocks sit at the same position and only the matching one is
            // visible. A state that is neither hides both, while Fill uses Tally_Set for anything
            // that is not Clear.
            GPI_Views[key]._Set.Visibility = (state == EGPIO_State.Set) ? Visibility.Visible : Visibility.Hidden;
            GPI_Views[key]._Clear.Visibility = (state == EGPIO_State.Clear) ? Visibility.Visible : Visibility.Hidden;
            GPI_Views[key].SwitchUI.Fill = (state == EGPIO_State.Clear) ? Resources["Tally_Clear"] as Brush : Resources["Tally_Set"] as Brush;
        }

        /// <summary>
        /// An inbound row is shown only once both its state and its label exist. Whichever
        /// collection receives its entry second triggers the display, and a removal from either
        /// collection hides the row.
        /// </summary>
        void TSLTallyClientX_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.OldItems)
                        TSLTallyClientX_InBound_Hide(kvp.Key);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.NewItems)
                        if (_TSLTallyClientX_InBound_Label.ContainsKey(kvp.Key))
                            TSLTallyClientX_InBound_State_Changed(kvp.Key, kvp.Value);
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.NewItems)
                        if (_TSLTallyClientX_InBound_Label.ContainsKey(kvp.Key))
                        {
                            // On Add the label is written first, then State_Changed makes the row
                            // visible.
                            TSLTallyClientX_InBound_Label_Changed(kvp.Key, _TSLTallyClientX_InBound_Label[kvp.Key]);
                            TSLTallyClientX_InBound_State_Changed(kvp.Key, kvp.Value);
                        }
                    break;
            } 
        }
        /// <summary>
        /// Skipped while this row has outstanding label requests, so an incoming value does not
        /// replace the text while the user's own label requests are pending. IgnoreChanges is
        /// raised during the write so TextChanged does not turn the value into a new request.
        /// </summary>
        void TSLTallyClientX_InBound_Label_Changed(uint key, string Value)
        {
            if (key >= MaxGPIO)
                return;
            if (GPI_Views[key].Label_Requests.Count() == 0)
            {
                bool _IgnoreChanges = IgnoreChanges;
                IgnoreChanges = true;
                GPI_Views[key].UserLabel.Text = Value;
                IgnoreChanges = _IgnoreChanges;
            }
        }
        /// <summary>
        /// Mirror of the inbound state handler with the roles of the two dictionaries swapped; a
        /// row still needs both entries to appear.
        /// </summary>
        private void TSLTallyClientX_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<uint, string> kvp in e.OldItems)
                        TSLTallyClientX_InBound_Hide(kvp.Key);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                        if (_TSLTallyClientX_InBound_State.ContainsKey(kvp.Key))
                            TSLTallyClientX_InBound_Label_Changed(kvp.Key, kvp.Value);
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                        if (_TSLTallyClientX_InBound_State.ContainsKey(kvp.Key))
                        {
                            TSLTallyClientX_InBound_Label_Changed(kvp.Key, kvp.Value);
                            TSLTallyClientX_InBound_State_Changed(kvp.Key, _TSLTallyClientX_InBound_State[kvp.Key]);
                        }
                    break;
            }
        }
        /// <summary>
        /// Outbound counterpart of TSLTallyClientX_InBound_Hide. A row counts only if it is present
        /// in all three outbound dictionaries. Unlike State_Changed, this sets each edit-script
        /// button both ways. Example: BiggestGPO falling from 20 to 9 keeps buttons 1 and 2 and
        /// collapses button 3.
        /// </summary>
        void TSLTallyClientX_OutBound_Hide(uint key)
        {
            int bigGPO = -1;
            if (key >= MaxGPIO)
                return;
            GPO_Views[key].UI.Visibility = Visibility.Collapsed;
            for (uint i = 0; i <= BiggestGPO; i++)
                if (_TSLTallyClientX_OutBound_State.ContainsKey(i) && _TSLTallyClientX_OutBound_Label.ContainsKey(i) && _TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(i))
                    bigGPO = (int)i;
            BiggestGPO = bigGPO;
            GPO_AdjustTotalHeight();
            // Button n covers outputs 8(n-1) to 8n-1 and appears once BiggestGPO reaches the first
            // index of its group.
            GPOEditScriptButton1.Visibility = (BiggestGPO >= 0) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton2.Visibility = (BiggestGPO >= 8) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton3.Visibility = (BiggestGPO >= 16) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton4.Visibility = (BiggestGPO >= 24) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton5.Visibility = (BiggestGPO >= 32) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton6.Visibility = (BiggestGPO >= 40) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton7.Visibility = (BiggestGPO >= 48) ? Visibility.Visible : Visibility.Collapsed;
            GPOEditScriptButton8.Visibility = (BiggestGPO >= 56) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Shows an outbound row and may grow the panel and reveal more edit-script buttons. It
        /// never collapses any; only TSLTallyClientX_OutBound_Hide does.
        /// </summary>
        void TSLTallyClientX_OutBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO)
                return;
            // Saved and restored rather than cleared, so a call made during the setter's load
            // leaves IgnoreChanges true afterwards.
            bool _IgnoreChanges = IgnoreChanges;
            IgnoreChanges = true;
            if (key > BiggestGPO)
            {
                BiggestGPO = (int)key;
                GPO_AdjustTotalHeight();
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
            GPO_Views[key]._Set.Visibility = (state == EGPIO_State.Set) ? Visibility.Visible : Visibility.Hidden;
            GPO_Views[key]._Clear.Visibility = (state == EGPIO_State.Clear) ? Visibility.Visible : Visibility.Hidden;
            GPO_Views[key].SwitchUI.Fill = (state == EGPIO_State.Clear) ? Resources["Tally_Clear"] as Brush : Resources["Tally_Set"] as Brush;
            IgnoreChanges = _IgnoreChanges;
        }

        /// <summary>
        /// An outbound row needs state, label and script flag before it appears. On Add all three
        /// are applied, whichever collection triggered it, and a removal from any of the three
        /// hides the row.
        /// </summary>
        void TSLTallyClientX_OutBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.OldItems)
                        TSLTallyClientX_OutBound_Hide(kvp.Key);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.NewItems)
                        if (_TSLTallyClientX_OutBound_Label.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(kvp.Key))
                            TSLTallyClientX_OutBound_State_Changed(kvp.Key, kvp.Value);
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<uint, EGPIO_State> kvp in e.NewItems)
                        if (_TSLTallyClientX_OutBound_Label.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(kvp.Key))
                        {
                            TSLTallyClientX_OutBound_State_Changed(kvp.Key, kvp.Value);
                            TSLTallyClientX_OutBound_Label_Changed(kvp.Key, _TSLTallyClientX_OutBound_Label[kvp.Key]);
                            TSLTallyClientX_OutBound_ScriptEnabled_Changed(kvp.Key, _TSLTallyClientX_OutBound_ScriptEnabled[kvp.Key]);
                        }
                    break;
            }
        }
        /// <summary>
        /// Same rule as the inbound label: no write while label requests for this row are pending,
        /// and IgnoreChanges is held during the write.
        /// </summary>
        void TSLTallyClientX_OutBound_Label_Changed(uint key, string Value)
        {
            if (key >= MaxGPIO)
                return;
            if (GPO_Views[key].Label_Requests.Count() == 0)
            {
                bool _IgnoreChanges = IgnoreChanges;
                IgnoreChanges = true;
                GPO_Views[key].UserLabel.Text = Value;
                IgnoreChanges = _IgnoreChanges;
            }
        }

        private void TSLTallyClientX_OutBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<uint, string> kvp in e.OldItems)
                        TSLTallyClientX_OutBound_Hide(kvp.Key);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                        if (_TSLTallyClientX_OutBound_State.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(kvp.Key))
                            TSLTallyClientX_OutBound_Label_Changed(kvp.Key, kvp.Value);
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<uint, string> kvp in e.NewItems)
                        if (_TSLTallyClientX_OutBound_State.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_ScriptEnabled.ContainsKey(kvp.Key))
                        {
                            TSLTallyClientX_OutBound_Label_Changed(kvp.Key, kvp.Value);
                            TSLTallyClientX_OutBound_State_Changed(kvp.Key, _TSLTallyClientX_OutBound_State[kvp.Key]);
                            TSLTallyClientX_OutBound_ScriptEnabled_Changed(kvp.Key, _TSLTallyClientX_OutBound_ScriptEnabled[kvp.Key]);
                        }
                    break;
            }
        }
        /// <summary>
        /// Setting IsChecked raises Checked or Unchecked; because IgnoreChanges is held,
        /// GPIO_GPO_ScriptEnabled_Checked sends no request. While scripting is on, the manual Set
        /// and Clear buttons are disabled.
        /// </summary>
        void TSLTallyClientX_OutBound_ScriptEnabled_Changed(uint key, bool Enabled)
        {
            if (key >= MaxGPIO)
                return;
            bool _IgnoreChanges = IgnoreChanges;
            IgnoreChanges = true;
            GPO_Views[key].ScriptEnabled.IsChecked = Enabled;
            GPO_Views[key].Clear.IsEnabled = !Enabled;
            GPO_Views[key].Set.IsEnabled = !Enabled;
            IgnoreChanges = _IgnoreChanges;
        }
        private void TSLTallyClientX_OutBound_ScriptEnabled_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                        foreach (KeyValuePair<uint, bool> kvp in e.OldItems)
                            TSLTallyClientX_OutBound_Hide(kvp.Key);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        foreach (KeyValuePair<uint, bool> kvp in e.NewItems)
                            if (_TSLTallyClientX_OutBound_State.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_Label.ContainsKey(kvp.Key))
                                TSLTallyClientX_OutBound_ScriptEnabled_Changed(kvp.Key, kvp.Value);
                        break;
                    case NotifyCollectionChangedAction.Add:
                        foreach (KeyValuePair<uint, bool> kvp in e.NewItems)
                            if (_TSLTallyClientX_OutBound_State.ContainsKey(kvp.Key) && _TSLTallyClientX_OutBound_Label.ContainsKey(kvp.Key))
                            {
                                TSLTallyClientX_OutBound_ScriptEnabled_Changed(kvp.Key, kvp.Value);
                                TSLTallyClientX_OutBound_Label_Changed(kvp.Key, _TSLTallyClientX_OutBound_Label[kvp.Key]);
                                TSLTallyClientX_OutBound_State_Changed(kvp.Key, _TSLTallyClientX_OutBound_State[kvp.Key]);
                            }
                        break;
                }
        }
        /// <summary>
        /// Outbound panel layout: 30 units base, 50 per row, 25 more if the source supports
        /// scripts, and 20 per visible edit-script button, with the buttons stacked from
        /// BiggestGPO*50+50. Example: BiggestGPO 10 with scripts gives buttons 40, height
        /// 30+500+25+40=595, line ends 593, button 1 at 550 and button 2 at 570. BiggestGPO -1
        /// without scripts gives -20, clamped to 0.
        /// </summary>
        void GPO_AdjustTotalHeight()
        {
            // _GPIOs can be null here when a hide runs after unbinding; in that case no script
            // space is reserved.
            int scripts = ((_GPIOs != null) && _GPIOs.GPIO_GPOSupportsScripts) ? 25 : 0;
            int buttons = 0;
            if (BiggestGPO >= 0)
                buttons = 20;
            if (BiggestGPO >= 8)
                buttons = 40;
            if (BiggestGPO >= 16)
                buttons = 60;
            if (BiggestGPO >= 24)
                buttons = 80;
            if (BiggestGPO >= 32)
                buttons = 100;
            if (BiggestGPO >= 40)
                buttons = 120;
            if (BiggestGPO >= 48)
                buttons = 140;
            if (BiggestGPO >= 56)
                buttons = 160;
            GPOUI.Height = Math.Max(0, 30 + (BiggestGPO * 50) + scripts + buttons);
            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 28 + (BiggestGPO * 50) + scripts + buttons);
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 28 + (BiggestGPO * 50) + scripts + buttons);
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
        /// Public binding entry. A source that reports no TSL tally clients breaks into an attached
        /// debugger and is then treated as null, and the matrix and input ports are dropped with
        /// it.
        /// </summary>
        public void SetItems(IGPIOs GPIOs, uint ClientID, CaldaDor.Matrix Matrix, IInputPorts inputPorts)
        {
            if ((GPIOs != null) && !GPIOs.TSLTallyClients_Present)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                GPIOs = null;
                Matrix = null;
                inputPorts = null;
            }
            _Matrix = Matrix;
            _InputPorts = inputPorts;
            // The setter ignores the same instance, so a ClientID change first unbinds; the new
            // client's dictionaries are then cached and the handlers moved even when the source
            // object is unchanged.
            if (this.ClientID != ClientID)
                this.GPIOs = null;
            // ClientID must be assigned before the setter runs, because it reads the per-client
            // collections at this index.
            this.ClientID = ClientID;
            this.GPIOs = GPIOs;
        }
        /// <summary>
        /// Controls of one inbound row. Label_Requests holds the label requests still outstanding
        /// for that row.
        /// </summary>
        struct GPI_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;
            public Button Clear, Set;
            public TextBlock _Clear, _Set;
            public List<IDeleted> Label_Requests;
        };
        /// <summary>
        /// Builds one hidden inbound row at top 5+index*50 (index 3 gives 155) with a 1-based
        /// caption (index 0 gives "InBound.1"). Tags carry the index as a boxed uint?, which the
        /// handlers read back. The struct is a value, so it is stored into GPI_Views only after all
        /// its fields are set.
        /// </summary>
        void Create_InBound_View(uint index)
        {
            uint? _index = index;           
            GPI_View v = new GPI_View();
            v.UI = new Canvas();
            v.UI.Visibility = Visibility.Collapsed;
            v.MainLabel = new TextBlock();
            v.MainLabel.Text = "InBound." + (index + 1).ToString();
            v.UI.Children.Add(v.MainLabel);
            Canvas.SetLeft(v.MainLabel, 2);
            Canvas.SetTop(v.MainLabel, 10);
            v.UserLabel = new TextBox();
            v.UserLabel.Tag = _index;
            v.UserLabel.Width = 108;
            v.UserLabel.Height = 21;
            v.UserLabel.ToolTip = "Label";
            v.UserLabel.TextChanged += UserLabel_GPI_TextChanged;
            v.UI.Children.Add(v.UserLabel);
            Canvas.SetLeft(v.UserLabel, 66);
            Canvas.SetTop(v.UserLabel, 8);
            v.Clear = new Button();
            v.Clear.Tag = _index;
            v.Clear.Click += GPI_Clear_Click;
            v.Clear.Width = 40;
            v.Clear.Content = "Clear";
            v.UI.Children.Add(v.Clear);
            Canvas.SetTop(v.Clear, 2);
            Canvas.SetLeft(v.Clear, 179);
            v.Set = new Button();
            v.Set.Tag = _index;
            v.Set.Click += GPI_Set_Click;
            v.Set.Width = 40;
            v.Set.Content = "Set";
            v.UI.Children.Add(v.Set);
            Canvas.SetTop(v.Set, 20);
            Canvas.SetLeft(v.Set, 179);
            v.SwitchUI = new Ellipse();
            v.SwitchUI.Height = 15;
            v.SwitchUI.Width = 15;
            v.SwitchUI.Fill = Resources["Tally_Clear"] as Brush;
            v.SwitchUI.Stroke = Resources["Tally_MainBrush"] as Brush;
            v.UI.Children.Add(v.SwitchUI);
            Canvas.SetTop(v.SwitchUI, 10);
            Canvas.SetLeft(v.SwitchUI, 230);
            v._Set = new TextBlock();
            v._Set.Text = "Set";
            v.UI.Children.Add(v._Set);
            Canvas.SetTop(v._Set, 8);
            Canvas.SetLeft(v._Set, 250);
            v._Clear = new TextBlock();
            v._Clear.Text = "Clear";
            v.UI.Children.Add(v._Clear);
            Canvas.SetTop(v._Clear, 8);
            Canvas.SetLeft(v._Clear, 250);
            GPIUI.Children.Add(v.UI);
            Canvas.SetTop(v.UI, 5 + index * 50);
            v.Label_Requests = new List<IDeleted>();
            GPI_Views[index] = v;
        }
        /// <summary>
        /// Same layout as the inbound row, plus a scripting checkbox; the row canvas is 38 high and
        /// placed at 5+index*50.
        /// </summary>
        void Create_OutBound_View(uint index)
        {
            uint? _index = index;
            GPO_View v = new GPO_View();
            v.UI = new Canvas();
            v.UI.Height = 38;
            v.UI.Visibility = Visibility.Collapsed;
            v.MainLabel = new TextBlock();
            v.MainLabel.Text = "OutBound." + (index + 1).ToString();
            v.UI.Children.Add(v.MainLabel);
            Canvas.SetTop(v.MainLabel, 2);
            v.UserLabel = new TextBox();
            v.UserLabel.Tag = _index;
            v.UserLabel.Width = 108;
            v.UserLabel.Height = 21;
            v.UserLabel.ToolTip = "Label";
            v.UserLabel.TextChanged += UserLabel_GPO_TextChanged;
            v.UI.Children.Add(v.UserLabel);
            Canvas.SetTop(v.UserLabel, 3);
            Canvas.SetLeft(v.UserLabel, 75);
            v.ScriptEnabled = new CheckBox();
            v.ScriptEnabled.Tag = _index;
            // Checked and Unchecked share one handler, which sends the current IsChecked value.
            v.ScriptEnabled.Checked += GPIO_GPO_ScriptEnabled_Checked;
            v.ScriptEnabled.Unchecked += GPIO_GPO_ScriptEnabled_Checked;
            v.ScriptEnabled.Content = "Scripting Enabled";
            v.UI.Children.Add(v.ScriptEnabled);
            Canvas.SetTop(v.ScriptEnabled, 23);
            v.SwitchUI = new Ellipse();
            v.SwitchUI.Height = 15;
            v.SwitchUI.Width = 15;
            v.SwitchUI.Fill = Resources["Tally_Clear"] as Brush;
            v.SwitchUI.Stroke = Resources["Tally_MainBrush"] as Brush;
            v.UI.Children.Add(v.SwitchUI);
            Canvas.SetTop(v.SwitchUI, 10);
            Canvas.SetLeft(v.SwitchUI, 234);
            v.Clear = new Button();
            v.Clear.Tag = _index;
            v.Clear.Click += GPO_Clear_Click;
            v.Clear.Width = 40;
            v.Clear.Content = "Clear";
            v.UI.Children.Add(v.Clear);
            Canvas.SetTop(v.Clear, 2);
            Canvas.SetLeft(v.Clear, 188);
            v.Set = new Button();
            v.Set.Tag = _index;
            v.Set.Click += GPO_Set_Click;
            v.Set.Width = 40;
            v.Set.Content = "Set";
            v.UI.Children.Add(v.Set);
            Canvas.SetTop(v.Set, 20);
            Canvas.SetLeft(v.Set, 188);
            v._Clear = new TextBlock();
            v._Clear.Text = "Clear";
            v.UI.Children.Add(v._Clear);
            Canvas.SetTop(v._Clear, 8);
            Canvas.SetLeft(v._Clear, 256);
            v._Set = new TextBlock();
            v._Set.Text = "Set";
            v.UI.Children.Add(v._Set);
            Canvas.SetTop(v._Set, 8);
            Canvas.SetLeft(v._Set, 256);
            GPOUI.Children.Add(v.UI);
            Canvas.SetTop(v.UI, 5 + index * 50);
            v.Label_Requests = new List<IDeleted>();
            GPO_Views[index] = v;
        }
        /// <summary>
        /// Each text change that is not suppressed sends a label request and keeps the returned
        /// object until it reports "Deleted". While any such object is held, incoming labels for
        /// that row are not written into the box.
        /// </summary>
        void UserLabel_GPI_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                TextBox tb = (sender as TextBox);
                if (_GPIOs != null)
                {
                    // The row index comes from the Tag set in Create_InBound_View.
                    uint index = ((uint?)(tb.Tag)).Value;
                    GPI_Views[index].Label_Requests.Add(_GPIOs.TSLTallyClients_InBound_Request_Label(ClientID, index, tb.Text, GPI_Views_Label_Requests_PropertyChanged));
                }
            }
        }
        void UserLabel_GPO_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                TextBox tb = (sender as TextBox);
                if (_GPIOs != null)
                {
                    uint index = ((uint?)(tb.Tag)).Value;
                    GPO_Views[index].Label_Requests.Add(_GPIOs.TSLTallyClients_OutBound_Request_Label(ClientID, index, tb.Text, GPO_Views_Label_Requests_PropertyChanged));
                }
            }
        }
        /// <summary>
        /// Removes a finished request from whichever row holds it, detaches this handler and stops
        /// at the first match. Other property names are ignored.
        /// </summary>
        private void GPI_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted item = (IDeleted)sender;
                for (int i = 0; i < GPI_Views.Count(); i++)
                    if (GPI_Views[i].Label_Requests.Contains(item))
                    {
                        item.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
                        GPI_Views[i].Label_Requests.Remove(item);
                        break;
                    }
            }
        }
        private void GPO_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted item = (IDeleted)sender;
                for (int i = 0; i < GPO_Views.Count(); i++)
                    if (GPO_Views[i].Label_Requests.Contains(item))
                    {
                        item.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
                        GPO_Views[i].Label_Requests.Remove(item);
                        break;
                    }
            }
        }
        /// <summary>
        /// Highest inbound index currently shown, or -1 when none is; it sets the inbound panel
        /// height.
        /// </summary>
        int BiggestGPI = -1;
        GPI_View[] GPI_Views = new GPI_View[MaxGPIO];
        struct GPO_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;
            public CheckBox ScriptEnabled;
            public Button Clear, Set;
            public TextBlock _Clear, _Set;
            public List<IDeleted> Label_Requests;
        };
        /// <summary>
        /// Highest outbound index currently shown, or -1; it sets the panel height, the button
        /// positions and which edit-script buttons are visible.
        /// </summary>
        int BiggestGPO = -1;
        GPO_View[] GPO_Views = new GPO_View[MaxGPIO];
        /// <summary>
        /// False while the HostUI text fails validation; Push_Host_Port_Protocol sends nothing
        /// until it passes.
        /// </summary>
        bool HostUIOK = true;
        /// <summary>
        /// Outstanding host/port/protocol requests, each removed when it reports "Deleted".
        /// </summary>
        public List<IDeleted> Host_Port_Protocol_Requests = new List<IDeleted>();
        /// <summary>
        /// Builds all 64 inbound and 64 outbound rows hidden, with IgnoreChanges held so events
        /// raised during construction send nothing. It then applies the empty layout: panels 10
        /// high, line ends at 8 and every edit-script button collapsed.
        /// </summary>
        public TSLTallyClientView()
        {
            IgnoreChanges = true;
            InitializeComponent();
            for (uint i = 0; i < MaxGPIO; i++)
            {
                Create_InBound_View(i);
                Create_OutBound_View(i);
            }
            BiggestGPI = -1;
            GPIUI.Height = 10;
            GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 8);
            GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 8);
            BiggestGPO = -1;
            GPOUI.Height = 10;
            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 8);
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 8);
            GPOEditScriptButton1.Visibility = Visibility.Collapsed;
            GPOEditScriptButton2.Visibility = Visibility.Collapsed;
            GPOEditScriptButton3.Visibility = Visibility.Collapsed;
            GPOEditScriptButton4.Visibility = Visibility.Collapsed;
            GPOEditScriptButton5.Visibility = Visibility.Collapsed;
            GPOEditScriptButton6.Visibility = Visibility.Collapsed;
            GPOEditScriptButton7.Visibility = Visibility.Collapsed;
            GPOEditScriptButton8.Visibility = Visibility.Collapsed;
            IgnoreChanges = false;
        }

        /// <summary>
        /// The Set and Clear buttons only send a state request. The row's display changes only when
        /// the source's state dictionary reports the change through the collection handlers.
        /// </summary>
        private void GPI_Set_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint index = ((uint?)((sender as Button).Tag)).Value;
                _GPIOs.TSLTallyClients_InBound_Request_State(ClientID, index, EGPIO_State.Set);
            }
        }
        private void GPI_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint index = ((uint?)((sender as Button).Tag)).Value;
                _GPIOs.TSLTallyClients_InBound_Request_State(ClientID, index, EGPIO_State.Clear);
            }
        }
        private void GPO_Set_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint index = ((uint?)((sender as Button).Tag)).Value;
                _GPIOs.TSLTallyClients_OutBound_Request_State(ClientID, index, EGPIO_State.Set);
            }
        }
        private void GPO_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_GPIOs != null)
            {
                uint index = ((uint?)((sender as Button).Tag)).Value;
                _GPIOs.TSLTallyClients_OutBound_Request_State(ClientID, index, EGPIO_State.Clear);
            }
        }
        /// <summary>
        /// Sends the checkbox's new value unless the change came from code under IgnoreChanges.
        /// </summary>
        private void GPIO_GPO_ScriptEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (!IgnoreChanges && (_GPIOs != null))
            {
                CheckBox cb = sender as CheckBox;
                uint index = ((uint?)((sender as CheckBox).Tag)).Value;
                _GPIOs.TSLTallyClients_OutBound_Request_ScriptEnabled(ClientID, index, cb.IsChecked.Value);
            }
        }

        /// <summary>
        /// Leaves the script editor: disposes the toolbox containers, clears the editor items and
        /// shows the GPIO panel again.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ToolBox_Clear();
            Editor.ClearItems();
            UIGPIO.Visibility = Visibility.Visible;
            UIEditor.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// First is the lowest and Last the highest outbound index included; e.g. (8, 15) edits
        /// OutBound.9 to 16. Only rows present in the state dictionary get an editor
        /// item, in dictionary order.
        /// </summary>
        private void GPOEditScriptButtonx_Click(int First, int Last)
        {
            // Editor items are added in the enumeration order of the state dictionary, with
            // priority starting at 0 and rising by one for each item added.
            int priority = 0;
            // The toolbox is filled with the factories for the tokens the source lists as
            // supported for scripting, built with the current matrix and input ports.
            foreach (ExpressionContainer child in ExpressionChild.CreateFactories(_GPIOs.TSLTallyClients_ScriptSupportedTokens, _GPIOs, _Matrix, _InputPorts))
            {
                child.Margin = new Thickness(5);
                ToolBox.Children.Add(child);
            }
            foreach (KeyValuePair<uint, EGPIO_State> GPIO in _GPIOs.TSLTallyClients_OutBound_State[ClientID])
                if ((GPIO.Key >= First) && (GPIO.Key <= Last))
                {
                    ExpressionContainer bc = new ExpressionContainer();
                    // Each editor item wraps one outbound row of this client, identified by its
                    // dictionary key.
                    TSLTallyClientOutBound b = new TSLTallyClientOutBound(_GPIOs, ClientID, GPIO.Key, _Matrix, _InputPorts);
                    bc.Item = b;
                    Editor.AddItem(bc, priority++);
                }
            UIGPIO.Visibility = Visibility.Collapsed;
            UIEditor.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Each of the eight buttons opens eight consecutive outbound indexes, 8(n-1) to 8n-1 for
        /// button n.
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

        /// <summary>
        /// Sends host, port and protocol as one "host;port;protocol" string. It sends nothing while
        /// the host text is invalid, while changes are suppressed, or when no source is bound.
        /// </summary>
        void Push_Host_Port_Protocol()
        {
            if (!HostUIOK)
                return;
            if (IgnoreChanges)
                return;
            if (_GPIOs != null)
            {
                // Held during the request, so any host collection update raised while the call
                // runs is skipped by the host handler instead of rewriting the fields being
                // edited.
                IgnoreChanges = true;
                // Lowercased so the value can match the "tcp" comparison used when the host string
                // is read back.
                string protocol = (string)((ComboBoxItem)(ProtocolUI.SelectedItem)).Content;
                Host_Port_Protocol_Requests.Add(_GPIOs.TSLTallyClients_Request_Port_Host_Protocol(ClientID, HostUI.Text + ";" + PortUI.Value.ToString() + ";" + protocol.ToLower(), Host_Port_Protocol_Requests_PropertyChanged));
                IgnoreChanges = false;
            }
        }
        private void Host_Port_Protocol_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted item = (IDeleted)sender;
                if (Host_Port_Protocol_Requests.Contains(item))
                {
                    item.PropertyChanged -= Host_Port_Protocol_Requests_PropertyChanged;
                    Host_Port_Protocol_Requests.Remove(item);
                }
            }
        }
        /// <summary>
        /// The host is accepted when it is empty, or when it is made only of digits, '.' and ':'
        /// and IPAddress.Parse succeeds. Any other character stops the scan and marks it invalid,
        /// and a parse exception does the same through the catch. The border turns red when
        /// invalid, and Push_Host_Port_Protocol is called in every case, returning early when
        /// invalid.
        /// </summary>
        private void HostUI_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string txt = HostUI.Text;
                HostUIOK = true;
                if (txt != "")
                {
                    foreach (char c in txt)
                        if ((c >= '0') && (c <= '9'))
                        { }
                        else if (c == '.')
                        { }
                        else if (c == ':')
                        { }
                        else
                        {
                            HostUIOK = false;
                            break;
                        }
                    if (HostUIOK)
                        System.Net.IPAddress.Parse(txt);
                }
            }
            catch { HostUIOK = false; }
            if (HostUIOK)
                HostUIBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            else
                HostUIBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            Push_Host_Port_Protocol();
        }
        /// <summary>
        /// A port or protocol change sends the whole triple again, subject to the same checks as a
        /// host change.
        /// </summary>
        private void PortUI_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Push_Host_Port_Protocol();
        }

        private void ProtocolUI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Push_Host_Port_Protocol();
        }
    }
}
