/*
 * Edits one outbound tally slot, index _Value, of one client: the control shows the slot's state,
 * user label, script, script-enabled flag and polarity, and sends the user's edits back as
 * requests through GPIO. Incoming values arrive through CollectionChanged handlers on per-client
 * observable dictionaries taken from GPIO. These handlers write into the UI while IgnoreChanges is
 * true, so the UI change handlers do not send the same value back as a new request. Script and
 * label edits create request objects that stay in pending lists until they report Deleted; while a
 * list is non-empty, incoming values of that kind are not applied. Dispose must be called to
 * unhook every handler this control registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallyEditor {

    public partial class TSLTallyClientOutBound : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged {

        /// <summary>
        /// Set by SetOwner; the mouse handlers forward to it, so SetOwner must be called before the
        /// control gets mouse events.
        /// </summary>
        private ExpressionContainer Owner;
        private uint ClientID;
        private IGPIOs GPIO;
        private CaldaDor.Matrix Matrix;
        private CaldaDor.IInputPorts InputPorts;
        /// <summary>
        /// Zero-based slot index, used as the key into every per-client dictionary and shown
        /// one-based in the name label.
        /// </summary>
        private readonly uint _Value;
        /// <summary>
        /// These five dictionaries stay null until UpdateTSLTallyClientPresent attaches them, and
        /// they are set back to null when detached.
        /// </summary>
        private Helpers.ObservableDictionary<uint, EGPIO_State> _TSLTallyClient_OutBound_State;
        private Helpers.ObservableDictionary<uint, string> _TSLTallyClient_OutBound_Label;
        private Helpers.ObservableDictionary<uint, string> _TSLTallyClient_OutBound_Script;
        private Helpers.ObservableDictionary<uint, bool> _TSLTallyClient_OutBound_ScriptEnabled;
        private Helpers.ObservableDictionary<uint, EGPIO_Script_Polarity> _TSLTallyClient_OutBound_ScriptPolarity;
        private ExpressionContainer _Child;
        /// <summary>
        /// True during construction and while incoming values are written into the UI;
        /// UpdateExpression and the UI event handlers check it so those writes send no requests.
        /// </summary>
        private bool IgnoreChanges;

        /// <summary>
        /// Pending script requests; each one leaves the list when it raises PropertyChanged for
        /// "Deleted". While this list has entries, ParseString ignores incoming scripts.
        /// </summary>
        private readonly List<Helpers.IDeleted> TSLTallyClient_OutBound_Script_Requests = new List<Helpers.IDeleted>();
        private readonly List<Helpers.IDeleted> TSLTallyClient_OutBound_Label_Requests = new List<Helpers.IDeleted>();
        /// <summary>
        /// True when the current script text is empty; SetFader reads it.
        /// </summary>
        private bool ScriptEmpty = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TSLTallyClientOutBound(IGPIOs GPIO, uint ClientID, uint Value, CaldaDor.Matrix M, CaldaDor.IInputPorts I) {
            // Kept true until setup ends, so UI events raised by InitializeComponent or by loading
            // the current values send no requests.
            IgnoreChanges = true;
            this.GPIO = GPIO;
            this.ClientID = ClientID;
            Matrix = M;
            InputPorts = I;
            _Value = Value;
            InitializeComponent();
            // Shown one-based: a Value of 0 gives "OutBound.1".
            TheName.Content = "OutBound." + (Value + 1u).ToString();
            GPIO.PropertyChanged += GPIO_PropertyChanged;
            ChildUI.PropertyChanged += ChildUI_PropertyChanged;
            // Reads GPIO at once, so GPIO must not be null here.
            UpdateTSLTallyClientPresent();
            IgnoreChanges = false;
        }

        /// <summary>
        /// Blinks the label red when a script exists but scripting is off. With counter 3 it is red
        /// and with 4 and 5 it is white, so it is red one tick in three. When scripting is on, or
        /// the script is empty, it stays white.
        /// </summary>
        internal void SetFader(int counter) {
            if (ScriptingEnabled.IsChecked.Value) {
                ScriptEnabledLabel.Foreground = Brushes.White;
                return;
            }
            if (ScriptEmpty) {
                ScriptEnabledLabel.Foreground = Brushes.White;
                return;
            }
            switch (counter % 3) {
                case 0:
                    ScriptEnabledLabel.Foreground = Brushes.Red;
                    break;
                case 1:
                case 2:
                    ScriptEnabledLabel.Foreground = Brushes.White;
                    break;
            }
        }

        public bool BooleanValue {
            get {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the ChildUI tree from the script text and updates ScriptEmpty. This is skipped
        /// while any script request of this control is pending, so the tree keeps the user's edit
        /// until the server side has taken it.
        /// </summary>
        public void ParseString(string NewScript, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I) {
            if (TSLTallyClient_OutBound_Script_Requests.Count == 0) {
                ChildUI.Clear();
                ChildUI.ParseString(NewScript, G, M, I);
                ScriptEmpty = NewScript == "";
            }
        }

        public bool IsTargetOnly {
            get {
                return true;
            }
        }

        public ExpressionContainer Child {
            get {
                return _Child;
            }
            // Moves the "Expression" subscription from the old item to the new one, then calls
            // UpdateExpression. That sends the new script unless IgnoreChanges is set. Assigning
            // the current value does nothing.
            private set {
                if (_Child == value) {
                    return;
                }
                if (_Child != null) {
                    _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                }
                _Child = value;
                if (_Child != null) {
                    _Child.Item.PropertyChanged += Childx_Item_PropertyChanged;
                }
                UpdateExpression();
            }
        }

        /// <summary>
        /// Only "Expression" changes of the child item cause the script to be sent again.
        /// </summary>
        private void Childx_Item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Expression") {
                UpdateExpression();
            }
        }

        /// <summary>
        /// Unhooks every handler this control added and disposes the ChildUI subtree. After this,
        /// GPIO is null, so UpdateExpression and the UI handlers send nothing.
        /// </summary>
        public void Dispose() {
            if (TSLTallyClient_OutBound_Script_Requests != null) {
                foreach (Helpers.IDeleted request in TSLTallyClient_OutBound_Script_Requests) {
                    ((INotifyPropertyChanged)request).PropertyChanged -= TSLTallyClient_OutBound_Script_Requests_PropertyChanged;
                }
                TSLTallyClient_OutBound_Script_Requests.Clear();
            }
            if (TSLTallyClient_OutBound_Label_Requests != null) {
                foreach (Helpers.IDeleted request in TSLTallyClient_OutBound_Label_Requests) {
                    ((INotifyPropertyChanged)request).PropertyChanged -= TSLTallyClient_OutBound_Label_Requests_PropertyChanged;
                }
                TSLTallyClient_OutBound_Label_Requests.Clear();
            }
            if (_Child != null) {
                _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child = null;
            }
            if (ChildUI != null) {
                ChildUI.PropertyChanged -= ChildUI_PropertyChanged;
                if (ChildUI.Child != null) {
                    ChildUI.Child.Dispose();
                    ChildUI.Child = null;
                    ChildUI.Owner = null;
                }
            }
            Owner = null;
            if (GPIO != null) {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }
            if (_TSLTallyClient_OutBound_Script != null) {
                _TSLTallyClient_OutBound_Script.CollectionChanged -= TSLTallyClient_OutBound_Script_CollectionChanged;
                _TSLTallyClient_OutBound_Script = null;
            }
            if (_TSLTallyClient_OutBound_State != null) {
                _TSLTallyClient_OutBound_State.CollectionChanged -= TSLTallyClient_OutBound_State_CollectionChanged;
                _TSLTallyClient_OutBound_State = null;
            }
            if (_TSLTallyClient_OutBound_Label != null) {
                _TSLTallyClient_OutBound_Label.CollectionChanged -= TSLTallyClient_OutBound_Label_CollectionChange;
                _TSLTallyClient_OutBound_Label = null;
            }
            if (_TSLTallyClient_OutBound_ScriptEnabled != null) {
                _TSLTallyClient_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyClient_OutBound_ScriptEnabled_CollectionChanged;
                _TSLTallyClient_OutBound_ScriptEnabled = null;
            }
            if (_TSLTallyClient_OutBound_ScriptPolarity != null) {
                _TSLTallyClient_OutBound_ScriptPolarity.CollectionChanged -= TSLTallyClient_OutBound_ScriptPolarity_CollectionChanged;
                _TSLTallyClient_OutBound_ScriptPolarity = null;
            }
            Matrix = null;
            InputPorts = null;
        }

        /// <summary>
        /// Builds a separate control for the same client and slot, wrapped in a container that
        /// cannot be deleted. The new control registers its own handlers and needs its own Dispose.
        /// </summary>
        public ExpressionContainer Factory() {
            ExpressionContainer container = new ExpressionContainer();
            TSLTallyClientOutBound item = new TSLTallyClientOutBound(GPIO, ClientID, _Value, Matrix, InputPorts);
            container.Item = item;
            container.CanNotBeDeleted = true;
            return container;
        }

        public string Expression {
            get {
                // With no child expression the script is the empty string, which also makes
                // ScriptEmpty true in UpdateExpression.
                if (Child == null) {
                    return "";
                }
                return Child.Item.Expression;
            }
        }

        private void ChildUI_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // ChildUI raises "Child" when its root expression is set or removed. Copying it into
            // Child moves the subscription and sends the script.
            if (e.PropertyName == "Child") {
                Child = ChildUI.Child;
            }
        }

        /// <summary>
        /// Sends the current expression as a script request and tracks the request in the pending
        /// list. ScriptEmpty follows the sent text so SetFader reacts at once. With GPIO null
        /// nothing is sent, and ScriptEmpty becomes true.
        /// </summary>
        public void UpdateExpression() {
            if (IgnoreChanges) {
                return;
            }
            if (GPIO != null) {
                string expression = Expression;
                ScriptEmpty = expression == "";
                TSLTallyClient_OutBound_Script_Requests.Add(GPIO.TSLTallyClients_OutBound_Request_Script(ClientID, _Value, expression, TSLTallyClient_OutBound_Script_Requests_PropertyChanged));
                return;
            }
            ScriptEmpty = true;
        }

        /// <summary>
        /// When a request reports "Deleted", it is unhooked and removed from the list. The Contains
        /// check skips requests that are no longer tracked, such as after Dispose has cleared the
        /// list. Once the list is empty, ParseString applies incoming scripts again.
        /// </summary>
        private void TSLTallyClient_OutBound_Script_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Deleted") {
                Helpers.IDeleted request = (Helpers.IDeleted)sender;
                if (TSLTallyClient_OutBound_Script_Requests.Contains(request)) {
                    ((INotifyPropertyChanged)request).PropertyChanged -= TSLTallyClient_OutBound_Script_Requests_PropertyChanged;
                    TSLTallyClient_OutBound_Script_Requests.Remove(request);
                }
            }
        }

        /// <summary>
        /// Same bookkeeping for label requests; an empty list lets incoming labels reach UserLabel
        /// again.
        /// </summary>
        private void TSLTallyClient_OutBound_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Deleted") {
                Helpers.IDeleted request = (Helpers.IDeleted)sender;
                if (TSLTallyClient_OutBound_Label_Requests.Contains(request)) {
                    ((INotifyPropertyChanged)request).PropertyChanged -= TSLTallyClient_OutBound_Label_Requests_PropertyChanged;
                    TSLTallyClient_OutBound_Label_Requests.Remove(request);
                }
            }
        }

        private void GPIO_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "TSLTallyClients_Present") {
                UpdateTSLTallyClientPresent();
            }
        }

        /// <summary>
        /// The label dictionary is attached once and is not detached here. The other four are
        /// attached together when clients become present, keyed on State being null, and detached
        /// when they are absent. Each attach calls its handler with a made-up Add of all current
        /// entries, so the UI is filled at once instead of waiting for the next change.
        /// </summary>
        private void UpdateTSLTallyClientPresent() {
            UserLabel.Visibility = Visibility.Visible;
            if (_TSLTallyClient_OutBound_Label == null) {
                _TSLTallyClient_OutBound_Label = GPIO.TSLTallyClients_OutBound_Label[ClientID];
                _TSLTallyClient_OutBound_Label.CollectionChanged += TSLTallyClient_OutBound_Label_CollectionChange;
                // The label handler ignores the event arguments and reads the dictionary directly,
                // so this call only triggers a refresh.
                TSLTallyClient_OutBound_Label_CollectionChange(_TSLTallyClient_OutBound_Label, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_TSLTallyClient_OutBound_Label.ToList()));
            }
            if (GPIO.TSLTallyClients_Present) {
                if (_TSLTallyClient_OutBound_State == null) {
                    _TSLTallyClient_OutBound_State = GPIO.TSLTallyClients_OutBound_State[ClientID];
                    _TSLTallyClient_OutBound_State.CollectionChanged += TSLTallyClient_OutBound_State_CollectionChanged;
                    TSLTallyClient_OutBound_State_CollectionChanged(_TSLTallyClient_OutBound_State, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_TSLTallyClient_OutBound_State.ToList()));

                    _TSLTallyClient_OutBound_Script = GPIO.TSLTallyClients_OutBound_Script[ClientID];
                    _TSLTallyClient_OutBound_Script.CollectionChanged += TSLTallyClient_OutBound_Script_CollectionChanged;
                    // The script handler reads e.NewItems, so the current script reaches the tree
                    // only through this made-up Add listing all current entries.
                    TSLTallyClient_OutBound_Script_CollectionChanged(_TSLTallyClient_OutBound_Script, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_TSLTallyClient_OutBound_Script.ToList()));

                    _TSLTallyClient_OutBound_ScriptEnabled = GPIO.TSLTallyClients_OutBound_ScriptEnabled[ClientID];
                    _TSLTallyClient_OutBound_ScriptEnabled.CollectionChanged += TSLTallyClient_OutBound_ScriptEnabled_CollectionChanged;
                    TSLTallyClient_OutBound_ScriptEnabled_CollectionChanged(_TSLTallyClient_OutBound_ScriptEnabled, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_TSLTallyClient_OutBound_ScriptEnabled.ToList()));

                    _TSLTallyClient_OutBound_ScriptPolarity = GPIO.TSLTallyClients_OutBound_ScriptPolarity[ClientID];
                    _TSLTallyClient_OutBound_ScriptPolarity.CollectionChanged += TSLTallyClient_OutBound_ScriptPolarity_CollectionChanged;
                    TSLTallyClient_OutBound_ScriptPolarity_CollectionChanged(_TSLTallyClient_OutBound_ScriptPolarity, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_TSLTallyClient_OutBound_ScriptPolarity.ToList()));
                }
            } else {
                if (_TSLTallyClient_OutBound_Script != null) {
                    _TSLTallyClient_OutBound_Script.CollectionChanged -= TSLTallyClient_OutBound_Script_CollectionChanged;
                    _TSLTallyClient_OutBound_Script = null;
                }
                if (_TSLTallyClient_OutBound_State != null) {
                    _TSLTallyClient_OutBound_State.CollectionChanged -= TSLTallyClient_OutBound_State_CollectionChanged;
                    _TSLTallyClient_OutBound_State = null;
                }
                if (_TSLTallyClient_OutBound_ScriptEnabled != null) {
                    _TSLTallyClient_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyClient_OutBound_ScriptEnabled_CollectionChanged;
                    _TSLTallyClient_OutBound_ScriptEnabled = null;
                }
                if (_TSLTallyClient_OutBound_ScriptPolarity != null) {
                    _TSLTallyClient_OutBound_ScriptPolarity.CollectionChanged -= TSLTallyClient_OutBound_ScriptPolarity_CollectionChanged;
                    _TSLTallyClient_OutBound_ScriptPolarity = null;
                }
            }
        }

        private void TSLTallyClient_OutBound_Label_CollectionChange(object sender, NotifyCollectionChangedEventArgs e) {
            // Not applied while a label request is pending, so text being typed is not
            // overwritten. IgnoreChanges stops TextChanged from sending the value straight back.
            if (_TSLTallyClient_OutBound_Label.ContainsKey(_Value) && TSLTallyClient_OutBound_Label_Requests.Count == 0) {
                IgnoreChanges = true;
                UserLabel.Text = _TSLTallyClient_OutBound_Label[_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Only added entries whose key is this slot are parsed, and removals are ignored.
        /// IgnoreChanges keeps the Child change from the parse from being sent back as a new script
        /// request.
        /// </summary>
        private void TSLTallyClient_OutBound_Script_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (KeyValuePair<uint, string> item in e.NewItems) {
                    if (item.Key == _Value) {
                        IgnoreChanges = true;
                        ParseString(item.Value, GPIO, Matrix, InputPorts);
                        IgnoreChanges = false;
                    }
                }
            }
        }

        private void TSLTallyClient_OutBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_TSLTallyClient_OutBound_State.ContainsKey(_Value)) {
                // Clear shows "clear" and any other state shows "set"; a slot with no entry shows
                // "?".
                TheStatus.Content = _TSLTallyClient_OutBound_State[_Value] == EGPIO_State.Clear ? "clear" : "set";
                return;
            }
            TheStatus.Content = "?";
        }

        private void TSLTallyClient_OutBound_ScriptEnabled_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_TSLTallyClient_OutBound_ScriptEnabled.ContainsKey(_Value)) {
                IgnoreChanges = true;
                // IgnoreChanges keeps ScriptingEnabled_Checked from sending this value back.
                ScriptingEnabled.IsChecked = _TSLTallyClient_OutBound_ScriptEnabled[_Value];
                IgnoreChanges = false;
            }
        }

        private void TSLTallyClient_OutBound_ScriptPolarity_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_TSLTallyClient_OutBound_ScriptPolarity.ContainsKey(_Value)) {
                IgnoreChanges = true;
                // The enum value is used as the combo box index, so the item order in UIPolarity
                // must match the order of EGPIO_Script_Polarity.
                UIPolarity.SelectedIndex = (int)_TSLTallyClient_OutBound_ScriptPolarity[_Value];
                IgnoreChanges = false;
            }
        }

        public void SetOwner(ExpressionContainer owner) {
            Owner = owner;
            // ChildUI gets the same owner as this control.
            ChildUI.Owner = owner;
        }

        /// <summary>
        /// Mouse events are handed to the owning container, with the original sender and arguments.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e) {
            Owner.OnMouseMove(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e) {
            Owner.OnMouseUp(sender, e);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e) {
            Owner.OnMouseDown(sender, e);
        }

        private void ScriptingEnabled_Checked(object sender, RoutedEventArgs e) {
            if (!IgnoreChanges && GPIO != null) {
                // Sends the box's current IsChecked value. Unlike label and script edits, no
                // request object is kept for it.
                GPIO.TSLTallyClients_OutBound_Request_ScriptEnabled(ClientID, _Value, ScriptingEnabled.IsChecked.Value);
            }
        }

        private void UserLabel_TextChanged(object sender, TextChangedEventArgs e) {
            if (!IgnoreChanges && GPIO != null) {
                // Each text change sends a request and adds it to the pending list. Incoming
                // labels are then held back until every one of these requests reports Deleted.
                TSLTallyClient_OutBound_Label_Requests.Add(GPIO.TSLTallyClients_OutBound_Request_Label(ClientID, _Value, UserLabel.Text, TSLTallyClient_OutBound_Label_Requests_PropertyChanged));
            }
        }

        private void UIPolarity_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!IgnoreChanges && GPIO != null) {
                // The selected index is cast back to the polarity enum, using the same
                // index-to-value mapping as the incoming handler.
                GPIO.TSLTallyClients_OutBound_Request_ScriptPolarity(ClientID, _Value, (EGPIO_Script_Polarity)UIPolarity.SelectedIndex);
            }
        }
    }
}
