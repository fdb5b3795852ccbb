/*
 * A WPF control that edits one outbound TSL tally server channel, chosen by a zero-based index. It
 * mirrors five observable dictionaries held by the GPIO object: label, state, script,
 * script-enabled and polarity. When entries for its index change, it refreshes its widgets. User
 * edits go back through the GPIO request methods. Script text comes from a nested expression
 * editor (ChildUI), and pending label and script requests are kept until they raise "Deleted", so
 * server updates don't overwrite local edits. The IgnoreChanges flag stops the control from
 * sending back values it has just received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml.Serialization;
using Helpers;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for TSLTallyServerOutBound.xaml
    /// </summary>
    public partial class TSLTallyServerOutBound : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the colour of the script label on each tick. It stays white while scripting is
        /// enabled or the script is empty. Otherwise it blinks red one tick in three: counters 0
        /// and 3 give red, 1, 2, 4 and 5 give white. A negative counter gives a remainder of -1 or
        /// -2 in C#, which matches no case and leaves the colour unchanged.
        /// </summary>
        internal void SetFader(int counter)
        {
            if (ScriptingEnabled.IsChecked == true)
            {
                ScriptEnabledLabel.Foreground = Brushes.White;
            }
            else if (ScriptEmpty)
            {
                ScriptEnabledLabel.Foreground = Brushes.White;
            }
            else
            {
                switch (counter % 3)
                {
                    case 0:
                        ScriptEnabledLabel.Foreground = Brushes.Red;
                        break;
                    case 1:
                    case 2:
                        ScriptEnabledLabel.Foreground = Brushes.White;
                        break;
                }
            }
        }

        #region dummy
        /// <summary>
        /// Always false, since this control is a target (IsTargetOnly) and not a value source.
        /// </summary>
        public bool BooleanValue
        {
            get => false;
        }

        /// <summary>
        /// Rebuilds the nested editor from script text, clearing it before parsing. While any
        /// script request is still pending, incoming text is ignored, so the editor keeps the
        /// user's version until every pending request has raised "Deleted".
        /// </summary>
        public void ParseString(string NewScript, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I)
        {
            if (TSLTallyServer_OutBound_Script_Requests.Count == 0)
            {
                ChildUI.Clear();
                ChildUI.ParseString(NewScript, G, M, I);
                ScriptEmpty = NewScript == "";
            }
        }

        public bool IsTargetOnly => true;

        private ExpressionContainer? _Child;
        /// <summary>
        /// Moves the Expression subscription from the old item to the new one, then pushes the
        /// script. Assigning the same instance returns early, so there is no duplicate subscription
        /// and no resend.
        /// </summary>
        public ExpressionContainer? Child
        {
            get => _Child;
            private set
            {
                if (_Child == value) return;
                if (_Child != null) _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child = value;
                if (_Child != null) _Child.Item.PropertyChanged += Childx_Item_PropertyChanged;
                UpdateExpression();
            }
        }
        /// <summary>
        /// Only changes to Expression resend the script; other property changes of the child are
        /// ignored.
        /// </summary>
        private void Childx_Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Expression") UpdateExpression();
        }
        /// <summary>
        /// Unsubscribes from every request, collection, child and GPIO event before dropping the
        /// references, so the shared GPIO dictionaries stop calling back into a discarded control.
        /// The request lists are emptied after unsubscribing, and the nested editor's child is
        /// disposed and detached from its owner.
        /// </summary>
        public void Dispose()
        {
            if (TSLTallyServer_OutBound_Script_Requests != null)
            {
                foreach (IDeleted i in TSLTallyServer_OutBound_Script_Requests)
                {
                    i.PropertyChanged -= TSLTallyServer_OutBound_Script_Requests_PropertyChanged;
                }
                TSLTallyServer_OutBound_Script_Requests.Clear();
            }
            if (TSLTallyServer_OutBound_Label_Requests != null)
            {
                foreach (IDeleted i in TSLTallyServer_OutBound_Label_Requests)
                {
                    i.PropertyChanged -= TSLTallyServer_OutBound_Label_Requests_PropertyChanged;
                }
                TSLTallyServer_OutBound_Label_Requests.Clear();
            }
            if (_Child != null)
            {
                _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child = null;
            }
            if (ChildUI != null)
            {
                ChildUI.PropertyChanged -= ChildUI_PropertyChanged;
                if (ChildUI.Child != null)
                {
                    ChildUI.Child.Dispose();
                    ChildUI.Child = null;
                    ChildUI.Owner = null;
                }
            }
            if (Owner != null)
            {
                Owner = null;
            }
            if (GPIO != null)
            {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }
            if (_TSLTallyServer_OutBound_Script != null)
            {
                _TSLTallyServer_OutBound_Script.CollectionChanged -= TSLTallyServer_OutBound_Script_CollectionChanged;
                _TSLTallyServer_OutBound_Script = null;
            }
            if (_TSLTallyServer_OutBound_State != null)
            {
                _TSLTallyServer_OutBound_State.CollectionChanged -= TSLTallyServer_OutBound_State_CollectionChanged;
                _TSLTallyServer_OutBound_State = null;
            }
            if (_TSLTallyServer_OutBound_Label != null)
            {
                _TSLTallyServer_OutBound_Label.CollectionChanged -= TSLTallyServer_OutBound_Label_CollectionChange;
                _TSLTallyServer_OutBound_Label = null;
            }
            if (_TSLTallyServer_OutBound_ScriptEnabled != null)
            {
                _TSLTallyServer_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged;
                _TSLTallyServer_OutBound_ScriptEnabled = null;
            }
            if (_TSLTallyServer_OutBound_ScriptPolarity != null)
            {
                _TSLTallyServer_OutBound_ScriptPolarity.CollectionChanged -= TSLTallyServer_OutBound_ScriptPolarity_CollectionChanged;
                _TSLTallyServer_OutBound_ScriptPolarity = null;
            }
            Matrix = null;
            InputPorts = null;
        }

        /// <summary>
        /// Builds a fresh control for the same channel, GPIO, matrix and input ports, wrapped in a
        /// container marked as not deletable.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer x = new ExpressionContainer();
            TSLTallyServerOutBound i = new TSLTallyServerOutBound(GPIO, _Value, Matrix, InputPorts);
            x.Item = i;
            x.CanNotBeDeleted = true;
            return x;
        }
        /// <summary>
        /// Empty when there is no child, otherwise the child's expression text. An empty result
        /// marks the script as empty in UpdateExpression.
        /// </summary>
        public string Expression
        {
            get
            {
                if (Child == null) return "";
                return Child.Item.Expression;
            }
        }
        #endregion
        /// <summary>
        /// Script requests returned by the GPIO object that have not yet raised "Deleted". While
        /// this list is non-empty, ParseString ignores incoming scripts.
        /// </summary>
        private readonly List<IDeleted> TSLTallyServer_OutBound_Script_Requests = new List<IDeleted>();
        /// <summary>
        /// Label requests still pending. While this list is non-empty, server label updates are not
        /// copied into the text box.
        /// </summary>
        private readonly List<IDeleted> TSLTallyServer_OutBound_Label_Requests = new List<IDeleted>();
        private IGPIOs? GPIO = null;
        private CaldaDor.Matrix? Matrix = null;
        private CaldaDor.IInputPorts? InputPorts = null;
        /// <summary>
        /// Zero-based channel key used for every dictionary lookup and request; it is shown
        /// one-based, so 0 appears as "OutBound.1".
        /// </summary>
        private readonly uint _Value;
        /// <summary>
        /// Read by SetFader to decide whether the label blinks.
        /// </summary>
        private bool ScriptEmpty = true;

        /// <summary>
        /// References to the GPIO dictionaries. The label dictionary is attached on the first
        /// presence update. The other four are attached only while the server is present and are
        /// set back to null when it goes away.
        /// </summary>
        private Helpers.ObservableDictionary<uint, EGPIO_State>? _TSLTallyServer_OutBound_State = null;
        private Helpers.ObservableDictionary<uint, string>? _TSLTallyServer_OutBound_Label = null;
        private Helpers.ObservableDictionary<uint, string>? _TSLTallyServer_OutBound_Script = null;
        private Helpers.ObservableDictionary<uint, bool>? _TSLTallyServer_OutBound_ScriptEnabled = null;
        private Helpers.ObservableDictionary<uint, EGPIO_Script_Polarity>? _TSLTallyServer_OutBound_ScriptPolarity = null;

        /// <summary>
        /// GPIO must not be null, because it is dereferenced to subscribe. IgnoreChanges stays true
        /// for the whole initial sync, so filling the label, checkbox and polarity doesn't send
        /// requests back to GPIO.
        /// </summary>
        public TSLTallyServerOutBound(IGPIOs? GPIO, uint Value, CaldaDor.Matrix? M, CaldaDor.IInputPorts? I)
        {
            IgnoreChanges = true;
            this.GPIO = GPIO;
            this.Matrix = M;
            this.InputPorts = I;
            _Value = Value;
            // InitializeComponent must run before any named element such as TheName or ChildUI is
            // touched.
            InitializeComponent();
            TheName.Content = "OutBound." + (Value + 1);
            GPIO!.PropertyChanged += GPIO_PropertyChanged;
            ChildUI.PropertyChanged += ChildUI_PropertyChanged;
            // Does the first sync right away instead of waiting for a presence change.
            UpdateTSLTallyServerPresent();
            IgnoreChanges = false;
        }
        /// <summary>
        /// Forwards the nested editor's new child to the Child setter, which then resends the
        /// script.
        /// </summary>
        private void ChildUI_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child") Child = ChildUI.Child;
        }
        /// <summary>
        /// Does nothing while IgnoreChanges is set, such as during construction or while a received
        /// script is parsed. Otherwise it sends the current expression as the channel's script. It
        /// records the returned request, with a handler that drops it again on "Deleted". With no
        /// GPIO, the script only counts as empty.
        /// </summary>
        public void UpdateExpression()
        {
            if (!IgnoreChanges)
            {
                if (GPIO != null)
                {
                    string _Script = Expression;
                    ScriptEmpty = _Script == "";
                    TSLTallyServer_OutBound_Script_Requests.Add(GPIO.TSLTallyServer_OutBound_Request_Script(_Value, _Script, TSLTallyServer_OutBound_Script_Requests_PropertyChanged));
                }
                else ScriptEmpty = true;
            }
        }
        /// <summary>
        /// Removes a finished script request and unhooks from it. The Contains check ignores
        /// senders not in the list, so a repeated "Deleted" notice does nothing. Once the list is
        /// empty, server scripts are parsed again.
        /// </summary>
        private void TSLTallyServer_OutBound_Script_Requests_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted? i = sender as IDeleted;
                if (TSLTallyServer_OutBound_Script_Requests.Contains(i!))
                {
                    i!.PropertyChanged -= TSLTallyServer_OutBound_Script_Requests_PropertyChanged;
                    TSLTallyServer_OutBound_Script_Requests.Remove(i!);
                }
            }
        }
        /// <summary>
        /// Same clean-up for label requests; after the last one is removed, server label changes
        /// are shown again.
        /// </summary>
        private void TSLTallyServer_OutBound_Label_Requests_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted? i = sender as IDeleted;
                if (TSLTallyServer_OutBound_Label_Requests.Contains(i!))
                {
                    i!.PropertyChanged -= TSLTallyServer_OutBound_Label_Requests_PropertyChanged;
                    TSLTallyServer_OutBound_Label_Requests.Remove(i!);
                }
            }
        }
        /// <summary>
        /// Only changes to TSLTallyServer_Present matter here; other GPIO properties are ignored.
        /// </summary>
        private void GPIO_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TSLTallyServer_Present")
            {
                UpdateTSLTallyServerPresent();
            }
        }
        /// <summary>
        /// Attaches the label dictionary once and keeps it regardless of presence. When the server
        /// is present, it attaches the other four dictionaries together; the State null check
        /// guards all four. When absent, it detaches them, so the next presence reattaches and
        /// resyncs.
        /// </summary>
        private void UpdateTSLTallyServerPresent()
        {
            UserLabel.Visibility = Visibility.Visible;
            if (_TSLTallyServer_OutBound_Label == null)
            {
                _TSLTallyServer_OutBound_Label = GPIO!.TSLTallyServer_OutBound_Label;
                _TSLTallyServer_OutBound_Label.CollectionChanged += TSLTallyServer_OutBound_Label_CollectionChange;
                // A synthetic Add event carrying a snapshot of all current entries fills the
                // widget right away, without waiting for a real change.
                TSLTallyServer_OutBound_Label_CollectionChange(_TSLTallyServer_OutBound_Label, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _TSLTallyServer_OutBound_Label.ToList()));
            }
            if (GPIO!.TSLTallyServer_Present)
            {
                if (_TSLTallyServer_OutBound_State == null)
                {
                    _TSLTallyServer_OutBound_State = GPIO!.TSLTallyServer_OutBound_State;
                    _TSLTallyServer_OutBound_State.CollectionChanged += TSLTallyServer_OutBound_State_CollectionChanged;
                    TSLTallyServer_OutBound_State_CollectionChanged(_TSLTallyServer_OutBound_State, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _TSLTallyServer_OutBound_State.ToList()));
                    _TSLTallyServer_OutBound_Script = GPIO!.TSLTallyServer_OutBound_Script;
                    _TSLTallyServer_OutBound_Script.CollectionChanged += TSLTallyServer_OutBound_Script_CollectionChanged;
                    TSLTallyServer_OutBound_Script_CollectionChanged(_TSLTallyServer_OutBound_Script, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _TSLTallyServer_OutBound_Script.ToList()));
                    _TSLTallyServer_OutBound_ScriptEnabled = GPIO!.TSLTallyServer_OutBound_ScriptEnabled;
                    _TSLTallyServer_OutBound_ScriptEnabled.CollectionChanged += TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged;
                    TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged(_TSLTallyServer_OutBound_ScriptEnabled, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _TSLTallyServer_OutBound_ScriptEnabled.ToList()));
                    _TSLTallyServer_OutBound_ScriptPolarity = GPIO!.TSLTallyServer_OutBound_ScriptPolarity;
                    _TSLTallyServer_OutBound_ScriptPolarity.CollectionChanged += TSLTallyServer_OutBound_ScriptPolarity_CollectionChanged;
                    TSLTallyServer_OutBound_ScriptPolarity_CollectionChanged(_TSLTallyServer_OutBound_ScriptPolarity, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _TSLTallyServer_OutBound_ScriptPolarity.ToList()));
                }
            }
            else
            {
                if (_TSLTallyServer_OutBound_Script != null)
                {
                    _TSLTallyServer_OutBound_Script.CollectionChanged -= TSLTallyServer_OutBound_Script_CollectionChanged;
                    _TSLTallyServer_OutBound_Script = null;
                }
                if (_TSLTallyServer_OutBound_State != null)
                {
                    _TSLTallyServer_OutBound_State.CollectionChanged -= TSLTallyServer_OutBound_State_CollectionChanged;
                    _TSLTallyServer_OutBound_State = null;
                }
                if (_TSLTallyServer_OutBound_ScriptEnabled != null)
                {
                    _TSLTallyServer_OutBound_ScriptEnabled.CollectionChanged -= TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged;
                    _TSLTallyServer_OutBound_ScriptEnabled = null;
                }
                if (_TSLTallyServer_OutBound_ScriptPolarity != null)
                {
                    _TSLTallyServer_OutBound_ScriptPolarity.CollectionChanged -= TSLTallyServer_OutBound_ScriptPolarity_CollectionChanged;
                    _TSLTallyServer_OutBound_ScriptPolarity = null;
                }
            }
        }

        /// <summary>
        /// Ignores the event details and reads the current entry for this channel, so any kind of
        /// change leads to a full refresh. IgnoreChanges around the assignment stops
        /// UserLabel_TextChanged from sending the received text back as a new request.
        /// </summary>
        private void TSLTallyServer_OutBound_Label_CollectionChange(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_TSLTallyServer_OutBound_Label!.ContainsKey(_Value) && TSLTallyServer_OutBound_Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                UserLabel.Text = _TSLTallyServer_OutBound_Label![_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Uses only NewItems, so removals don't touch the editor. Each new item is cast to
        /// KeyValuePair&lt;uint, string&gt;, and only the entry for this channel is parsed.
        /// IgnoreChanges stops the rebuilt child from sending its script straight back through
        /// UpdateExpression.
        /// </summary>
        private void TSLTallyServer_OutBound_Script_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (KeyValuePair<uint, string> i in e.NewItems)
                {
                    if (i.Key == _Value)
                    {
                        IgnoreChanges = true;
                        ParseString(i.Value, GPIO, Matrix, InputPorts);
                        IgnoreChanges = false;
                    }
                }
            }
        }
        /// <summary>
        /// Shows "clear" for EGPIO_State.Clear, "set" for any other value, and "?" when the channel
        /// has no entry.
        /// </summary>
        private void TSLTallyServer_OutBound_State_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_TSLTallyServer_OutBound_State!.ContainsKey(_Value))
            {
                TheStatus.Content = "" + (((EGPIO_State)_TSLTallyServer_OutBound_State[_Value] == EGPIO_State.Clear) ? "clear" : "set");
            }
            else
            {
                TheStatus.Content = "?";
            }
        }
        /// <summary>
        /// Copies the stored flag into the checkbox under IgnoreChanges, so
        /// ScriptingEnabled_Checked doesn't echo it back.
        /// </summary>
        private void TSLTallyServer_OutBound_ScriptEnabled_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_TSLTallyServer_OutBound_ScriptEnabled!.ContainsKey(_Value))
            {
                IgnoreChanges = true;
                ScriptingEnabled.IsChecked = _TSLTallyServer_OutBound_ScriptEnabled[_Value];
                IgnoreChanges = false;
            }
        }
        /// <summary>
        /// Uses the polarity enum's integer value as the combo box index, so the item order must
        /// match the enum. The reverse cast is in UIPolarity_SelectionChanged.
        /// </summary>
        private void TSLTallyServer_OutBound_ScriptPolarity_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_TSLTallyServer_OutBound_ScriptPolarity!.ContainsKey(_Value))
            {
                IgnoreChanges = true;
                UIPolarity.SelectedIndex = (int)_TSLTallyServer_OutBound_ScriptPolarity![_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Set while the control writes values it received, so its own change handlers don't send
        /// requests.
        /// </summary>
        private bool IgnoreChanges;
        /// <summary>
        /// Set by SetOwner. The mouse handlers call it without a null check, so it must be set
        /// before mouse events arrive.
        /// </summary>
        private ExpressionContainer Owner = null;
        /// <summary>
        /// Passes the owner on to the nested editor as well, so both parts report to the same
        /// container.
        /// </summary>
        public void SetOwner(ExpressionContainer owner)
        {
            this.Owner = owner;
            ChildUI.Owner = owner;
        }
        /// <summary>
        /// Mouse events are forwarded to the owning container.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Owner.OnMouseMove(sender, e);
        }
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Owner.OnMouseUp(sender, e);
        }
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Owner.OnMouseDown(sender, e);
        }
        /// <summary>
        /// Sends the checkbox state straight to GPIO. Unlike label and script edits, no request is
        /// tracked.
        /// </summary>
        private void ScriptingEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (!IgnoreChanges && GPIO != null)
            {
                GPIO.TSLTallyServer_OutBound_Request_ScriptEnabled(_Value, (bool)ScriptingEnabled.IsChecked!);
            }
        }
        /// <summary>
        /// Each text change adds a label request, so typing several characters leaves several
        /// pending requests. Server label updates stay blocked until all of them have raised
        /// "Deleted".
        /// </summary>
        private void UserLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IgnoreChanges && GPIO != null)
            {
                TSLTallyServer_OutBound_Label_Requests.Add(GPIO.TSLTallyServer_OutBound_Request_Label(_Value, UserLabel.Text, TSLTallyServer_OutBound_Label_Requests_PropertyChanged));
            }
        }
        /// <summary>
        /// Casts the selected index back to the polarity enum, so index 0 maps to the enum member
        /// whose value is 0.
        /// </summary>
        private void UIPolarity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreChanges && GPIO != null)
            {
                GPIO.TSLTallyServer_OutBound_Request_ScriptPolarity(_Value, (EGPIO_Script_Polarity)UIPolarity.SelectedIndex);
            }
        }
    }
}
