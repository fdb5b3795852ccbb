/*
 * Shows and edits the settings of one output, picked by the index _Value, against a shared IGPIOs
 * object. The constructor subscribes to GPIO property changes, and UpdateGPIOPresent attaches to
 * GPIO's shared observable dictionaries while GPIO_Present or GPIO_LabelsPresent is true. On
 * attaching, it replays their current contents as an Add event so the controls fill at once, and
 * later changes refresh them the same way. User edits go back as request calls on IGPIOs. Script,
 * label and toggle-timeout requests return IDeleted tokens, kept in lists until each raises
 * "Deleted"; while a list is non-empty, incoming values of that kind are not written to the UI.
 * IgnoreChanges stops handlers from echoing programmatic UI updates back as requests.
 */
using CaldaDor;
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Matrix = CaldaDor.Matrix;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for GPO.xaml
    /// </summary>
    public partial class GPO : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Container hosting this control, set through SetOwner; the mouse handlers forward to it
        /// without a null check.
        /// </summary>
        private ExpressionContainer Owner;
        private IGPIOs GPIO;
        private Matrix Matrix;
        private IInputPorts InputPorts;
        /// <summary>
        /// Tokens for script requests sent by UpdateExpression, each removed when it reports
        /// "Deleted"; while any remain, ParseString leaves the child editor alone so an incoming
        /// script does not replace the tree being edited.
        /// </summary>
        private readonly List<IDeleted> GPIO_GPO_Script_Requests = new List<IDeleted>();
        /// <summary>
        /// Tokens for label requests; while any remain, GPIO_GPO_Label_CollectionChanged does not
        /// overwrite the text box.
        /// </summary>
        private readonly List<IDeleted> GPIO_GPO_Label_Requests = new List<IDeleted>();
        /// <summary>
        /// Tokens for toggle-timeout requests; while any remain,
        /// GPO_Toggle_TimeOut_CollectionChanged does not move the slider.
        /// </summary>
        private readonly List<IDeleted> GPO_Toggle_TimeOut_Requests = new List<IDeleted>();
        /// <summary>
        /// Index of this output, used as the key into each dictionary and in each request; the
        /// caption shows it plus one, so index 0 reads "GPO.1".
        /// </summary>
        private readonly uint _Value;
        /// <summary>
        /// These point at GPIO's shared dictionaries only while the matching presence flag is true,
        /// and are null otherwise; each handler below reads only the entry for _Value.
        /// </summary>
        private ObservableDictionary<uint, EGPIO_State> GPIO_GPO_State;
        private ObservableDictionary<uint, string> GPIO_GPO_Label;
        private ObservableDictionary<uint, string> GPIO_GPO_Script;
        private ObservableDictionary<uint, bool> GPIO_GPO_ScriptEnabled;
        private ObservableDictionary<uint, EGPIO_Script_Polarity> GPIO_GPO_ScriptPolarity;
        private ObservableDictionary<uint, uint> GPO_Toggle_TimeOut;
        private ObservableDictionary<uint, string> GPO_Function;
        private ObservableDictionary<uint, uint> GPO_OneShot_Status;
        /// <summary>
        /// True when the current script text is empty; SetFader keeps the label white in that case.
        /// </summary>
        private bool ScriptEmpty = true;
        /// <summary>
        /// Set while code writes to controls or rebuilds the child, so change handlers return early
        /// instead of sending requests, and UpdateExpression does nothing.
        /// </summary>
        private bool IgnoreChanges;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Blinks the script label while a script exists but scripting is off: counter values 0, 3,
        /// 6 give red and the rest white, e.g. counter 7 gives 7 % 3 = 1, so white. A checked box
        /// or an empty script keeps it white.
        /// </summary>
        internal void SetFader(int counter)
        {
            if (this.ScriptingEnabled.IsChecked == true)
            {
                ScriptEnabledLabel.Foreground = Brushes.White;
                return;
            }

            if (ScriptEmpty)
            {
                ScriptEnabledLabel.Foreground = Brushes.White;
                return;
            }


            // A negative counter gives a negative remainder in C#, e.g. -1 % 3 = -1, which matches
            // no case and leaves the colour as it was.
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
        /// <summary>
        /// This node never evaluates to true and is only a target in the expression tree.
        /// </summary>
        public bool BooleanValue => false;
        /// <summary>
        /// Clears and rebuilds the child editor from script text, passing the dependencies through,
        /// but only when no script request is pending; ScriptEmpty is updated only in that case.
        /// </summary>
        public void ParseString(string NewScript, IGPIOs G, Matrix M, IInputPorts I)
        {
            if (GPIO_GPO_Script_Requests.Count == 0)
            {
                this.ChildUI.Clear();
                this.ChildUI.ParseString(NewScript, G, M, I);
                ScriptEmpty = NewScript == "";
            }
        }
        public bool IsTargetOnly => true;
        #region Child
        private ExpressionContainer _Child;
        /// <summary>
        /// Mirrors ChildUI.Child. The setter moves the Expression subscription from the old child's
        /// Item to the new one, then calls UpdateExpression, which sends the script unless
        /// IgnoreChanges is set. Assigning the same instance again does nothing.
        /// </summary>
        public ExpressionContainer Child
        {
            get => _Child;
            private set
            {
                if (_Child == value) return;
                if (_Child != null)
                {
                    _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                }

                _Child = value;
                if (_Child != null)
                {
                    _Child.Item.PropertyChanged += Childx_Item_PropertyChanged;
                }
                UpdateExpression();
            }
        }
        /// <summary>
        /// Only the "Expression" property triggers a resend; other property names from the child
        /// item are ignored.
        /// </summary>
        private void Childx_Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Expression")
            {
                UpdateExpression();
            }
        }
        #endregion
        #region Functions
        /// <summary>
        /// Detaches handlers from request tokens, the child, ChildUI, GPIO and the shared
        /// dictionaries, disposes ChildUI's nested child and nulls the references, so the shared
        /// GPIO object no longer keeps this control alive through its events.
        /// </summary>
        public void Dispose()
        {
            if (GPIO_GPO_Script_Requests != null)
            {
                foreach (IDeleted E in GPIO_GPO_Script_Requests)
                {
                    E.PropertyChanged -= GPIO_GPO_Script_Request_PropertyChanged;
                }
                GPIO_GPO_Script_Requests.Clear();
            }

            if (GPIO_GPO_Label_Requests != null)
            {
                foreach (IDeleted E in GPIO_GPO_Label_Requests)
                {
                    E.PropertyChanged -= GPIO_GPO_Label_Requests_PropertyChanged;
                }
                GPIO_GPO_Label_Requests.Clear();
            }

            if (_Child != null)
            {
                _Child.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child = null;
            }

            if (ChildUI != null)
            {
                ChildUI.PropertyChanged -= ChildUI_PropertyChanged;
                // The nested child is disposed and unlinked from ChildUI together with ChildUI's
                // owner; if ChildUI has no child, its owner is left set.
                if (ChildUI.Child != null)
                {
                    ChildUI.Child.Dispose();
                    ChildUI.Child = null;
                    ChildUI.Owner = null;
                }
            }

            Owner = null;
            if (GPIO != null)
            {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }
            if (GPIO_GPO_Script != null)
            {
                GPIO_GPO_Script.CollectionChanged -= GPIO_GPO_Script_CollectionChanged;
                GPIO_GPO_Script = null;
            }
            if (GPIO_GPO_State != null)
            {
                GPIO_GPO_State.CollectionChanged -= GPIO_GPO_State_CollectionChanged;
                GPIO_GPO_State = null;
            }
            if (GPIO_GPO_Label != null)
            {
                GPIO_GPO_Label.CollectionChanged -= GPIO_GPO_Label_CollectionChanged;
                GPIO_GPO_Label = null;
            }
            if (GPIO_GPO_ScriptEnabled != null)
            {
                GPIO_GPO_ScriptEnabled.CollectionChanged -= GPIO_GPO_ScriptEnabled_CollectionChanged;
                GPIO_GPO_ScriptEnabled = null;
            }
            if (GPIO_GPO_ScriptPolarity != null)
            {
                GPIO_GPO_ScriptPolarity.CollectionChanged -= GPIO_GPO_ScriptPolarity_CollectionChanged;
                GPIO_GPO_ScriptPolarity = null;
            }
            if (GPO_Toggle_TimeOut != null)
            {
                GPO_Toggle_TimeOut.CollectionChanged -= GPO_Toggle_TimeOut_CollectionChanged;
                GPO_Toggle_TimeOut = null;
            }
            if (GPO_Function != null)
            {
                GPO_Function.CollectionChanged -= GPO_Function_CollectionChanged;
                GPO_Function = null;
            }
            if (GPO_OneShot_Status != null)
            {
                GPO_OneShot_Status.CollectionChanged -= GPO_OneShot_Status_CollectionChanged;
                GPO_OneShot_Status = null;
            }
            Matrix = null;
            InputPorts = null;
        }

        /// <summary>
        /// Builds a fresh control for the same output index and dependencies, wrapped in a
        /// container marked CanNotBeDeleted; the new control runs its own constructor and so makes
        /// its own subscriptions.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer res = new ExpressionContainer();
            GPO og = new GPO(this.GPIO, _Value, Matrix, InputPorts);
            res.Item = og;
            res.CanNotBeDeleted = true;

            return res;
        }

        /// <summary>
        /// Script text of the current child expression, or an empty string when there is no child.
        /// </summary>
        public string Expression => Child == null ? "" : Child.Item.Expression;
        /// <summary>
        /// GPIO must be non-null, since it is dereferenced here without a check. IgnoreChanges
        /// stays true for the whole setup, so the initial replay in UpdateGPIOPresent can fill
        /// controls and rebuild the child without sending anything back. InitializeComponent has to
        /// run before the named controls are touched.
        /// </summary>
        public GPO(IGPIOs GPIO, uint Value, Matrix M, IInputPorts I)
        {
            IgnoreChanges = true;
            this.GPIO = GPIO;
            this.Matrix = M;
            this.InputPorts = I;
            this._Value = Value;
            InitializeComponent();
            TheName.Content = $"GPO.{Value + 1}";


            GPIO.PropertyChanged += GPIO_PropertyChanged;

            this.ChildUI.PropertyChanged += ChildUI_PropertyChanged;

            Update_FunctionsVisibility();
            UpdateGPIOPresent();
            IgnoreChanges = false;
        }

        /// <summary>
        /// Relays ChildUI's "Child" changes into the Child property, which moves the subscription
        /// and resends the script.
        /// </summary>
        private void ChildUI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child")
            {
                this.Child = ChildUI.Child;
            }
        }

        /// <summary>
        /// Sends the current expression for this output and stores the returned token. Each call
        /// adds one token, so quick successive edits can leave several pending until each reports
        /// "Deleted". Without GPIO the script is just treated as empty.
        /// </summary>
        public void UpdateExpression()
        {
            if (IgnoreChanges) return;
            if (GPIO != null)
            {
                string S = Expression;
                ScriptEmpty = S == "";
                GPIO_GPO_Script_Requests.Add(GPIO.GPIO_GPO_Request_Script(_Value, S, GPIO_GPO_Script_Request_PropertyChanged));
            }
            else
            {
                ScriptEmpty = true;
            }
        }
        /// <summary>
        /// Drops a script token once it reports "Deleted"; the Contains check skips tokens that are
        /// not, or no longer, in the list.
        /// </summary>
        private void GPIO_GPO_Script_Request_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted A = (IDeleted)sender;
                if (GPIO_GPO_Script_Requests.Contains(A))
                {
                    A.PropertyChanged -= GPIO_GPO_Script_Request_PropertyChanged;
                    GPIO_GPO_Script_Requests.Remove(A);
                }
            }
        }

        private void GPIO_GPO_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted A = (IDeleted)sender;
                if (GPIO_GPO_Label_Requests.Contains(A))
                {
                    A.PropertyChanged -= GPIO_GPO_Label_Requests_PropertyChanged;
                    GPIO_GPO_Label_Requests.Remove(A);
                }
            }
        }



        /// <summary>
        /// Only the two presence flags matter; any other property change on GPIO is ignored here.
        /// </summary>
        private void GPIO_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GPIO_Present" || e.PropertyName == "GPIO_LabelsPresent")
            {
                UpdateGPIOPresent();
            }
        }

        /// <summary>
        /// Shows the function selector when any mode is supported and enables each item by its own
        /// flag. Items 0, 1 and 2 are read as Normal, Toggle and OneShot, so their order in the
        /// markup must stay as it is.
        /// </summary>
        public void Update_FunctionsVisibility()
        {
            this.UIFunction.Visibility = GPIO.GPO_Function_Supports_Normal || GPIO.GPO_Function_Supports_OneShot || GPIO.GPO_Function_Supports_Toggle ? Visibility.Visible : Visibility.Collapsed;
            ((ComboBoxItem)UIFunction.Items[0]).IsEnabled = GPIO.GPO_Function_Supports_Normal;
            ((ComboBoxItem)UIFunction.Items[1]).IsEnabled = GPIO.GPO_Function_Supports_Toggle;
            ((ComboBoxItem)UIFunction.Items[2]).IsEnabled = GPIO.GPO_Function_Supports_OneShot;
        }

        /// <summary>
        /// Attaches to or detaches from GPIO's dictionaries according to the two presence flags.
        /// The null checks keep repeated calls from subscribing twice, and each fresh attach
        /// replays the existing entries as one Add event. Labels are handled apart from the other
        /// dictionaries.
        /// </summary>
        private void UpdateGPIOPresent()
        {
            UserLabel.Visibility = GPIO.GPIO_LabelsPresent ? Visibility.Visible : Visibility.Collapsed;
            if (GPIO.GPIO_LabelsPresent)
            {
                UserLabel.Visibility = Visibility.Visible;
                if (GPIO_GPO_Label == null)
                {
                    GPIO_GPO_Label = GPIO.GPIO_GPO_Label;
                    GPIO_GPO_Label.CollectionChanged += GPIO_GPO_Label_CollectionChanged;
                    GPIO_GPO_Label_CollectionChanged(GPIO_GPO_Label,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            GPIO_GPO_Label.ToList()));
                }
            }
            else
            {
                UserLabel.Visibility = Visibility.Hidden;
                if (GPIO_GPO_Label != null)
                {
                    GPIO_GPO_Label.CollectionChanged -= GPIO_GPO_Label_CollectionChanged;
                    GPIO_GPO_Label = null;
                }
            }
            // Only GPIO_GPO_State is null-checked, so the other dictionaries are attached together
            // with it. The last three may be null on GPIO and are hooked only when present.
            if (GPIO.GPIO_Present)
            {
                if (GPIO_GPO_State == null)
                {
                    GPIO_GPO_State = GPIO.GPIO_GPO_State;
                    GPIO_GPO_State.CollectionChanged += GPIO_GPO_State_CollectionChanged;
                    GPIO_GPO_State_CollectionChanged(GPIO_GPO_State,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            GPIO_GPO_State.ToList()));

                    GPIO_GPO_Script = GPIO.GPIO_GPO_Script;
                    GPIO_GPO_Script.CollectionChanged += GPIO_GPO_Script_CollectionChanged;
                    GPIO_GPO_Script_CollectionChanged(GPIO_GPO_Script,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            GPIO_GPO_Script.ToList()));

                    GPIO_GPO_ScriptEnabled = GPIO.GPIO_GPO_ScriptEnabled;
                    GPIO_GPO_ScriptEnabled.CollectionChanged += GPIO_GPO_ScriptEnabled_CollectionChanged;
                    GPIO_GPO_ScriptEnabled_CollectionChanged(GPIO_GPO_ScriptEnabled,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            GPIO_GPO_ScriptEnabled.ToList()));

                    GPIO_GPO_ScriptPolarity = GPIO.GPIO_GPO_ScriptPolarity;
                    GPIO_GPO_ScriptPolarity.CollectionChanged += GPIO_GPO_ScriptPolarity_CollectionChanged;
                    GPIO_GPO_ScriptPolarity_CollectionChanged(GPIO_GPO_ScriptPolarity,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            GPIO_GPO_ScriptPolarity.ToList()));


                    GPO_Toggle_TimeOut = GPIO.GPO_Toggle_TimeOut;
                    if (GPO_Toggle_TimeOut != null)
                    {
                        GPO_Toggle_TimeOut.CollectionChanged += GPO_Toggle_TimeOut_CollectionChanged;
                        GPO_Toggle_TimeOut_CollectionChanged(GPO_Toggle_TimeOut,
                            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                                System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                                GPO_Toggle_TimeOut.ToList()));
                    }

                    GPO_Function = GPIO.GPO_Function;
                    if (GPO_Function != null)
                    {
                        GPO_Function.CollectionChanged += GPO_Function_CollectionChanged;
                        GPO_Function_CollectionChanged(GPO_Function,
                            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                                System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                                GPO_Function.ToList()));
                    }

                    GPO_OneShot_Status = GPIO.GPO_OneShot_Status;
                    if (GPO_OneShot_Status != null)
                    {
                        GPO_OneShot_Status.CollectionChanged += GPO_OneShot_Status_CollectionChanged;
                        GPO_OneShot_Status_CollectionChanged(GPO_OneShot_Status,
                            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                                System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                                GPO_OneShot_Status.ToList()));
                    }
                }
            }
            else
            {
                if (GPIO_GPO_Script != null)
                {
                    GPIO_GPO_Script.CollectionChanged -= GPIO_GPO_Script_CollectionChanged;
                    GPIO_GPO_Script = null;
                }
                if (GPIO_GPO_State != null)
                {
                    GPIO_GPO_State.CollectionChanged -= GPIO_GPO_State_CollectionChanged;
                    GPIO_GPO_State = null;
                }
                if (GPIO_GPO_ScriptEnabled != null)
                {
                    GPIO_GPO_ScriptEnabled.CollectionChanged -= GPIO_GPO_ScriptEnabled_CollectionChanged;
                    GPIO_GPO_ScriptEnabled = null;
                }
                if (GPIO_GPO_ScriptPolarity != null)
                {
                    GPIO_GPO_ScriptPolarity.CollectionChanged -= GPIO_GPO_ScriptPolarity_CollectionChanged;
                    GPIO_GPO_ScriptPolarity = null;
                }
                if (GPO_Toggle_TimeOut != null)
                {
                    GPO_Toggle_TimeOut.CollectionChanged -= GPO_Toggle_TimeOut_CollectionChanged;
                    GPO_Toggle_TimeOut = null;
                }
                if (GPO_Function != null)
                {
                    GPO_Function.CollectionChanged -= GPO_Function_CollectionChanged;
                    GPO_Function = null;
                }
                if (GPO_OneShot_Status != null)
                {
                    GPO_OneShot_Status.CollectionChanged -= GPO_OneShot_Status_CollectionChanged;
                    GPO_OneShot_Status = null;
                }
            }
        }

        /// <summary>
        /// Background of the one-shot reset button, saved the first time a status arrives, before
        /// it can turn red, so it can be put back.
        /// </summary>
        Brush UIOneShotResetDefaultBrush;

        /// <summary>
        /// A status of 1 turns the reset button red; any other value restores the saved background.
        /// A missing key changes nothing.
        /// </summary>
        private void GPO_OneShot_Status_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPO_OneShot_Status.ContainsKey(_Value))
            {
                if (UIOneShotResetDefaultBrush == null)
                    UIOneShotResetDefaultBrush = UIOneShotReset.Background;

                UIOneShotReset.Background = GPO_OneShot_Status[_Value] == 1 ? Brushes.Red : UIOneShotResetDefaultBrush;
            }
        }

        /// <summary>
        /// Maps the function name to a selector index; an unknown string leaves the selection as it
        /// is. IgnoreChanges stops the resulting SelectionChanged from sending the function back.
        /// </summary>
        private void GPO_Function_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPO_Function.ContainsKey(_Value))
            {
                IgnoreChanges = true;
                switch (GPO_Function[_Value])
                {
                    case "normal":
                        UIFunction.SelectedIndex = (int)EGPO_Function.Normal;
                        break;
                    case "toggle":
                        UIFunction.SelectedIndex = (int)EGPO_Function.Toggle;
                        break;
                    case "oneshot":
                        UIFunction.SelectedIndex = (int)EGPO_Function.OneShot;
                        break;
                }
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Copies the stored timeout into the slider unless a timeout request of ours is still
        /// pending.
        /// </summary>
        private void GPO_Toggle_TimeOut_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPO_Toggle_TimeOut.ContainsKey(_Value) && GPO_Toggle_TimeOut_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                UIToggleSpeed.Value = (int)GPO_Toggle_TimeOut[_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Copies the stored label into the text box unless a label request is pending, so typing
        /// is not overwritten by an older value.
        /// </summary>
        private void GPIO_GPO_Label_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPIO_GPO_Label.ContainsKey(_Value) && GPIO_GPO_Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                UserLabel.Text = GPIO_GPO_Label[_Value];
                IgnoreChanges = false;
            }
        }
        /// <summary>
        /// Unlike the other handlers, this reads e.NewItems as KeyValuePair&lt;uint, string&gt;
        /// entries and reacts only to the one keyed by _Value. Under IgnoreChanges, the Child
        /// setter's UpdateExpression returns early, so the received script is not sent straight
        /// back.
        /// </summary>
        private void GPIO_GPO_Script_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (KeyValuePair<uint, string> E in e.NewItems)
                {
                    if (E.Key == this._Value)
                    {
                        IgnoreChanges = true;
                        this.ParseString(E.Value, GPIO, Matrix, InputPorts);
                        IgnoreChanges = false;
                    }
                }
            }
        }
        /// <summary>
        /// State 0 shows "open", any other value "close", and a missing entry "?".
        /// </summary>
        private void GPIO_GPO_State_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPIO_GPO_State.ContainsKey(_Value))
            {
                TheStatus.Content = GPIO_GPO_State[_Value] == 0 ? "open" : "close";
            }
            else
            {
                TheStatus.Content = "?";
            }
        }

        /// <summary>
        /// Sets the checkbox from the stored flag; IgnoreChanges keeps ScriptingEnabled_Checked
        /// from sending it back.
        /// </summary>
        private void GPIO_GPO_ScriptEnabled_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPIO_GPO_ScriptEnabled.ContainsKey(_Value))
            {
                IgnoreChanges = true;
                this.ScriptingEnabled.IsChecked = GPIO_GPO_ScriptEnabled[_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// The selector index is the polarity's integer value, the same cast
        /// UIPolarity_SelectionChanged uses in the other direction.
        /// </summary>
        private void GPIO_GPO_ScriptPolarity_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GPIO_GPO_ScriptPolarity.ContainsKey(_Value))
            {
                IgnoreChanges = true;
                this.UIPolarity.SelectedIndex = (int)GPIO_GPO_ScriptPolarity[_Value];
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// Sets the owner on both this control and ChildUI; call it before mouse events can reach
        /// the handlers below.
        /// </summary>
        public void SetOwner(ExpressionContainer owner)
        {
            this.Owner = owner;
            this.ChildUI.Owner = owner;
        }

        /// <summary>
        /// Mouse events go to the owning container, which handles moving and dragging in the tree.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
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
        /// Sends the checkbox state with no token, so incoming ScriptEnabled updates are always
        /// applied to the checkbox.
        /// </summary>
        private void ScriptingEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (IgnoreChanges || GPIO == null) return;
            GPIO.GPIO_GPO_Request_ScriptEnabled(_Value, ScriptingEnabled.IsChecked.Value);
        }

        /// <summary>
        /// Each text change sends the whole label and stores a token, so typing five characters
        /// leaves up to five pending requests.
        /// </summary>
        private void UserLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreChanges || GPIO == null) return;
            GPIO_GPO_Label_Requests.Add(GPIO.GPIO_GPO_Request_Label(_Value, UserLabel.Text, GPIO_GPO_Label_Requests_PropertyChanged));
        }

        /// <summary>
        /// Sends the selected index cast to EGPIO_Script_Polarity.
        /// </summary>
        private void UIPolarity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IgnoreChanges || GPIO == null) return;
            GPIO.GPIO_GPO_Request_ScriptPolarity(_Value, (EGPIO_Script_Polarity)UIPolarity.SelectedIndex);
        }
        /// <summary>
        /// Not gated by IgnoreChanges, since a click only comes from the user.
        /// </summary>
        private void UIOneShotReset_Click(object sender, RoutedEventArgs e)
        {
            if (GPIO == null) return;
            GPIO.GPO_Function_OneShot_Reset(_Value);
        }

        private void GPO_Toggle_TimeOut_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted A = (IDeleted)sender;
                if (GPO_Toggle_TimeOut_Requests.Contains(A))
                {
                    A.PropertyChanged -= GPO_Toggle_TimeOut_Requests_PropertyChanged;
                    GPO_Toggle_TimeOut_Requests.Remove(A);
                }
            }
        }

        /// <summary>
        /// Sends the slider value cast to uint, e.g. 250 becomes 250, and stores the token so
        /// incoming timeouts wait until it reports "Deleted".
        /// </summary>
        private void UIToggleSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IgnoreChanges || GPIO == null) return;
            GPO_Toggle_TimeOut_Requests.Add(GPIO.GPO_Request_Toggle_TimeOut(_Value, (uint)UIToggleSpeed.Value, GPO_Toggle_TimeOut_Requests_PropertyChanged));
        }

        /// <summary>
        /// The visibility work runs even under IgnoreChanges, so remote changes also show the right
        /// controls. The null checks cover the event firing before these controls are assigned, as
        /// can happen during InitializeComponent. Switching to Toggle loads the stored timeout into
        /// the slider; when IgnoreChanges is false, that raises UIToggleSpeed_ValueChanged and
        /// sends a timeout request.
        /// </summary>
        private void UIFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UIToggleSpeed != null)
            {
                if (UIFunction.SelectedIndex == (int)EGPO_Function.Toggle)
                {
                    if (GPO_Toggle_TimeOut != null && GPO_Toggle_TimeOut.ContainsKey(_Value))
                        UIToggleSpeed.Value = (int)GPO_Toggle_TimeOut[_Value];
                }

                UIToggleSpeed.Visibility = UIFunction.SelectedIndex == (int)EGPO_Function.Toggle ? Visibility.Visible : Visibility.Collapsed;
            }

            if (UIOneShotReset != null)
            {
                UIOneShotReset.Visibility = UIFunction.SelectedIndex == (int)EGPO_Function.OneShot ? Visibility.Visible : Visibility.Collapsed;
            }

            // Requests go only for user changes. The names sent match those mapped in
            // GPO_Function_CollectionChanged, and the null callback means no token is tracked for
            // function changes.
            if (IgnoreChanges || GPIO == null) return;
            if (UIFunction.SelectedIndex == (int)EGPO_Function.Normal)
            {
                GPIO.GPO_Request_Function(_Value, "normal", null);
            }
            if (UIFunction.SelectedIndex == (int)EGPO_Function.Toggle)
            {
                GPIO.GPO_Request_Function(_Value, "toggle", null);
            }
            if (UIFunction.SelectedIndex == (int)EGPO_Function.OneShot)
            {
                GPIO.GPO_Request_Function(_Value, "oneshot", null);
            }
        }
        #endregion
    }
}
