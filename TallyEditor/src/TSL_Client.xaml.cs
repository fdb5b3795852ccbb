/*
 * A WPF control that serves as one term of a boolean expression, and whose value is one inbound
 * tally state of one TSL tally client taken from an IGPIOs source. _Value1 picks the client and
 * _Value2 picks the inbound index. CB1 lists the client keys and CB2 lists the inbound entries of
 * the chosen client. The control watches GPIO's TSLTallyClients_Present flag, then the outer
 * per-client dictionaries, and points the Active_* fields at the inner dictionaries for _Value1.
 * State changes update StatusLabel and BooleanValue. IgnoreChanges keeps programmatic combo box
 * rebuilds from overwriting the stored selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Helpers;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for TSL_Client.xaml
    /// </summary>
    public partial class TSL_Client : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the present flag and the three client dictionaries; the constructor
        /// dereferences it, so it must not be null, and Dispose detaches and clears it.
        /// </summary>
        private IGPIOs GPIO;
        /// <summary>
        /// Client key and inbound index key, both stored zero-based; the combo boxes show them plus
        /// one.
        /// </summary>
        private UInt32 _Value1;
        private UInt32 _Value2;
        /// <summary>
        /// Held only while GPIO reports clients present; its keys fill CB1.
        /// </summary>
        private ObservableDictionary<UInt32, String> TSLTallyClient_ID;
        /// <summary>
        /// Outer dictionaries are keyed by client and inner ones by inbound index; they are held
        /// under the same presence rule as the ID dictionary.
        /// </summary>
        private ObservableDictionary<UInt32, ObservableDictionary<UInt32, String>> TSLTallyClients_InBound_Label;
        private ObservableDictionary<UInt32, ObservableDictionary<UInt32, EGPIO_State>> TSLTallyClients_InBound_State;
        /// <summary>
        /// The inner dictionaries for the client _Value1. They are looked up again whenever an
        /// outer dictionary changes or the client selection changes, and they stay null when that
        /// client has no entry.
        /// </summary>
        private ObservableDictionary<UInt32, String> Active_TSLTallyClient_InBound_Label;
        private ObservableDictionary<UInt32, EGPIO_State> Active_TSLTallyClient_InBound_State;

        #region property BooleanValue
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; it is set only from
        /// RecheckValue and CB2_SelectionChanged.
        /// </summary>
        private Boolean _BooleanValue;
        public Boolean BooleanValue
        {
            get { return _BooleanValue; }
            private set
            {
                if (_BooleanValue == value)
                    return;
                _BooleanValue = value;
                NotifyPropertyChanged("BooleanValue");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Builds a template container with client 0 and index 0 and marks it IsFactory; the new
        /// control still subscribes to GPIO like any other instance.
        /// </summary>
        public static ExpressionContainer CreateFactory(IGPIOs GPIO)
        {
            ExpressionContainer ExprContainer = new ExpressionContainer();

            TSL_Client newElement = new TSL_Client(GPIO, 0, 0);
            ExprContainer.Item = newElement;
            ExprContainer.IsFactory = true;

            return ExprContainer;
        }

        /// <summary>
        /// UInt32.Parse throws on text that is empty, negative, non-numeric or above
        /// UInt32.MaxValue. For example, arguments "2" and "5" give client 2 and index 5, which
        /// round-trips to the Expression "C(2,5)".
        /// </summary>
        public static ExpressionContainer NewExpression(String Input, IGPIOs GPIO)
        {
            ExpressionContainer ExprContainer = new ExpressionContainer();
            String Argument1, Argument2;

            ExpressionChild.Parse_Divide_Arguments(Input, out Argument1, out Argument2);

            TSL_Client newElement = new TSL_Client(GPIO, UInt32.Parse(Argument1), UInt32.Parse(Argument2));
            ExprContainer.Item = newElement;

            return ExprContainer;
        }

        public bool IsTargetOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Each handler is removed before its field is nulled, so the GPIO-owned collections stop
        /// calling into this control; Active dictionaries are included because they hold their own
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (TSLTallyClient_ID != null)
            {
                TSLTallyClient_ID.CollectionChanged -= TSLTallyClient_ID_CollectionChanged;
                TSLTallyClient_ID = null;
            }

            if (TSLTallyClients_InBound_Label != null)
            {
                TSLTallyClients_InBound_Label.CollectionChanged -= TSLTallyClient_InBound_Label_CollectionChanged;
                TSLTallyClients_InBound_Label = null;
            }

            if (TSLTallyClients_InBound_State != null)
            {
                TSLTallyClients_InBound_State.CollectionChanged -= TSLTallyClient_InBound_State_CollectionChanged;
                TSLTallyClients_InBound_State = null;
            }

            if (Active_TSLTallyClient_InBound_Label != null)
            {
                Active_TSLTallyClient_InBound_Label.CollectionChanged -= Active_TSLTallyClient_InBound_Label_CollectionChanged;
                Active_TSLTallyClient_InBound_Label = null;
            }

            if (Active_TSLTallyClient_InBound_State != null)
            {
                Active_TSLTallyClient_InBound_State.CollectionChanged -= Active_TSLTallyClient_InBound_State_CollectionChanged;
                Active_TSLTallyClient_InBound_State = null;
            }

            if (GPIO != null)
            {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }

            Owner = null;
        }

        /// <summary>
        /// Any action on the outer state dictionary re-resolves the inner dictionary for _Value1.
        /// The old subscription is removed first, so there is never more than one. If the client is
        /// absent, the field stays null and ResetCB2 leaves CB2 empty.
        /// </summary>
        private void TSLTallyClient_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Active_TSLTallyClient_InBound_State != null)
            {
                Active_TSLTallyClient_InBound_State.CollectionChanged -= Active_TSLTallyClient_InBound_State_CollectionChanged;
                Active_TSLTallyClient_InBound_State = null;
            }

            if (TSLTallyClients_InBound_State.ContainsKey(this._Value1))
            {
                Active_TSLTallyClient_InBound_State = TSLTallyClients_InBound_State[this._Value1];
                Active_TSLTallyClient_InBound_State.CollectionChanged += Active_TSLTallyClient_InBound_State_CollectionChanged;
            }

            ResetCB2();
        }

        /// <summary>
        /// Mirrors the state handler for labels; a label change alone can leave CB2 empty while the
        /// state field is still null.
        /// </summary>
        private void TSLTallyClient_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Active_TSLTallyClient_InBound_Label != null)
            {
                Active_TSLTallyClient_InBound_Label.CollectionChanged -= Active_TSLTallyClient_InBound_Label_CollectionChanged;
                Active_TSLTallyClient_InBound_Label = null;
            }

            if (TSLTallyClients_InBound_Label.ContainsKey(this._Value1))
            {
                Active_TSLTallyClient_InBound_Label = TSLTallyClients_InBound_Label[this._Value1];
                Active_TSLTallyClient_InBound_Label.CollectionChanged += Active_TSLTallyClient_InBound_Label_CollectionChanged;
            }

            ResetCB2();
        }

        /// <summary>
        /// True while the control is constructed or a combo box is rebuilt. With it set, the
        /// SelectionChanged handlers do not copy programmatic selections into _Value1 or _Value2,
        /// do not raise Expression, and skip casting a null SelectedItem after Items.Clear.
        /// </summary>
        private bool IgnoreChanges = true;

        /// <summary>
        /// The flag is set before InitializeComponent, so any selection event raised during
        /// construction leaves the passed values untouched.
        /// </summary>
        public TSL_Client(IGPIOs GPIO, UInt32 Value1, UInt32 Value2)
        {
            IgnoreChanges = true;

            InitializeComponent();

            this.GPIO = GPIO;

            _Value1 = Value1;
            _Value2 = Value2;

            GPIO.PropertyChanged += GPIO_PropertyChanged;

            // Syncs once at start-up; when clients are present this fills CB1 and CB2 straight
            // away.
            UpdateTSLTallyClientPresent();

            IgnoreChanges = false;
        }

        /// <summary>
        /// Only the presence flag matters; the dictionaries are taken when it turns true and
        /// dropped when it turns false.
        /// </summary>
        private void GPIO_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TSLTallyClients_Present")
            {
                UpdateTSLTallyClientPresent();
            }
        }

        /// <summary>
        /// Detaches both Active dictionaries, then replays the outer handlers with a synthetic Add
        /// so they re-resolve for the current _Value1. Labels are handled first, so CB2 is rebuilt
        /// twice, and the first rebuild leaves it empty because the state field is still null at
        /// that point.
        /// </summary>
        private void UpdateActiveTSLTallyClient()
        {
            if (Active_TSLTallyClient_InBound_Label != null)
            {
                Active_TSLTallyClient_InBound_Label.CollectionChanged -= Active_TSLTallyClient_InBound_Label_CollectionChanged;
                Active_TSLTallyClient_InBound_Label = null;
            }
            if (Active_TSLTallyClient_InBound_State != null)
            {
                Active_TSLTallyClient_InBound_State.CollectionChanged -= Active_TSLTallyClient_InBound_State_CollectionChanged;
                Active_TSLTallyClient_InBound_State = null;
            }

            if (TSLTallyClients_InBound_Label != null)
            {
                TSLTallyClient_InBound_Label_CollectionChanged(TSLTallyClients_InBound_Label, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, TSLTallyClients_InBound_Label.ToList()));
            }
            if (TSLTallyClients_InBound_State != null)
            {
                TSLTallyClient_InBound_State_CollectionChanged(TSLTallyClients_InBound_State, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, TSLTallyClients_InBound_State.ToList()));
            }


        }

        /// <summary>
        /// The dictionaries are taken only if not already held, so repeated true notifications do
        /// not add duplicate handlers. The ID handler is replayed with a synthetic Add to fill CB1,
        /// which has no other trigger at start-up.
        /// </summary>
        private void UpdateTSLTallyClientPresent()
        {
            if (GPIO.TSLTallyClients_Present)
            {
                if (TSLTallyClient_ID == null)
                {
                    TSLTallyClient_ID = GPIO.TSLTallyClients_ID;
                    TSLTallyClient_ID.CollectionChanged += TSLTallyClient_ID_CollectionChanged;
                    TSLTallyClient_ID_CollectionChanged(TSLTallyClient_ID, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, TSLTallyClient_ID.ToList()));
                }

                if (TSLTallyClients_InBound_Label == null)
                {
                    TSLTallyClients_InBound_Label = GPIO.TSLTallyClients_InBound_Label;
                    TSLTallyClients_InBound_Label.CollectionChanged += TSLTallyClient_InBound_Label_CollectionChanged;
                }

                if (TSLTallyClients_InBound_State == null)
                {
                    TSLTallyClients_InBound_State = GPIO.TSLTallyClients_InBound_State;
                    TSLTallyClients_InBound_State.CollectionChanged += TSLTallyClient_InBound_State_CollectionChanged;
                }

                UpdateActiveTSLTallyClient();
            }
            else
            {
                // On absence, every subscription is removed, down to the Active ones, so no GPIO
                // collection still references the control.
                if (TSLTallyClient_ID != null)
                {
                    TSLTallyClient_ID.CollectionChanged -= TSLTallyClient_ID_CollectionChanged;
                    TSLTallyClient_ID = null;
                }

                if (TSLTallyClients_InBound_Label != null)
                {
                    TSLTallyClients_InBound_Label.CollectionChanged -= TSLTallyClient_InBound_Label_CollectionChanged;
                    TSLTallyClients_InBound_Label = null;
                }

                if (TSLTallyClients_InBound_State != null)
                {
                    TSLTallyClients_InBound_State.CollectionChanged -= TSLTallyClient_InBound_State_CollectionChanged;
                    TSLTallyClients_InBound_State = null;
                }

                if (Active_TSLTallyClient_InBound_Label != null)
                {
                    Active_TSLTallyClient_InBound_Label.CollectionChanged -= Active_TSLTallyClient_InBound_Label_CollectionChanged;
                    Active_TSLTallyClient_InBound_Label = null;
                }
                if (Active_TSLTallyClient_InBound_State != null)
                {
                    Active_TSLTallyClient_InBound_State.CollectionChanged -= Active_TSLTallyClient_InBound_State_CollectionChanged;
                    Active_TSLTallyClient_InBound_State = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds CB1 from the client IDs with the tag set to the raw key. If _Value1 is not
        /// among them, an "Unknown Client" entry keeps the stored choice visible. For example, keys
        /// {0,1} with _Value1=3 give "Client 1", "Client 2" and the selected "Unknown Client 4".
        /// Setting SelectedItem runs CB1_SelectionChanged under IgnoreChanges, which rebuilds CB2
        /// without changing _Value1.
        /// </summary>
        private void ResetCB1()
        {
            ComboBoxItem activeItem = null;

            IgnoreChanges = true;

            CB1.Items.Clear();
            foreach (KeyValuePair<UInt32, String> pair in TSLTallyClient_ID)
            {
                ComboBoxItem item = new ComboBoxItem();
                String strValue = "Client " + (pair.Key + 1).ToString();
                item.Content = strValue;
                item.Tag = pair.Key;
                if (pair.Key == _Value1)
                {
                    activeItem = item;
                }
                CB1.Items.Add(item);
            }
            if (activeItem == null)
            {
                ComboBoxItem item = new ComboBoxItem();
                String strValue = "Unknown Client " + (_Value1 + 1).ToString();
                item.Content = strValue;
                item.Tag = _Value1;
                activeItem = item;
                CB1.Items.Add(item);
            }
            CB1.SelectedItem = activeItem;

            IgnoreChanges = false;
        }

        /// <summary>
        /// Replace and Move are ignored because CB1 shows only keys.
        /// </summary>
        private void TSLTallyClient_ID_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    {
                        ResetCB1();
                    }
                    break;
            }
        }
        /// <summary>
        /// Lists entries only when both the state and label dictionaries of the client are
        /// resolved; keys come from the state dictionary, and a label is appended when one exists.
        /// For example, states {0,1}, label {1:"Cam"} and _Value2=1 give "1" and the selected "2 -
        /// Cam". A missing _Value2 adds "Unknown - N", with N = _Value2+1.
        /// </summary>
        private void ResetCB2()
        {
            ComboBoxItem activeItem = null;

            IgnoreChanges = true;

            CB2.Items.Clear();
            if (Active_TSLTallyClient_InBound_Label != null && Active_TSLTallyClient_InBound_State != null)
            {
                foreach (KeyValuePair<UInt32, EGPIO_State> pair in Active_TSLTallyClient_InBound_State)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    String strValue = (pair.Key + 1).ToString();
                    if (Active_TSLTallyClient_InBound_Label != null && Active_TSLTallyClient_InBound_Label.ContainsKey(pair.Key))
                    {
                        strValue += " - " + Active_TSLTallyClient_InBound_Label[pair.Key];
                    }
                    item.Content = strValue;
                    item.Tag = pair.Key;
                    if (pair.Key == _Value2)
                    {
                        activeItem = item;
                    }
                    CB2.Items.Add(item);
                }
                if (activeItem == null)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    String strValue = "Unknown - " + (_Value2 + 1).ToString();
                    item.Content = strValue;
                    item.Tag = _Value2;
                    activeItem = item;
                    CB2.Items.Add(item);
                }
                CB2.SelectedItem = activeItem;
            }

            // The flag is reset before RecheckValue, so the status shown always follows a
            // completed rebuild.
            IgnoreChanges = false;

            RecheckValue();
        }

        /// <summary>
        /// Any state other than Clear counts as set and true. If _Value2 is not a key, StatusLabel
        /// and BooleanValue keep their previous values.
        /// </summary>
        private void RecheckValue()
        {
            if (Active_TSLTallyClient_InBound_State != null && Active_TSLTallyClient_InBound_State.ContainsKey(this._Value2))
            {
                StatusLabel.Content = (Active_TSLTallyClient_InBound_State[this._Value2] == EGPIO_State.Clear) ? "clear" : "set";
                BooleanValue = (Active_TSLTallyClient_InBound_State[this._Value2] != EGPIO_State.Clear);
            }
        }

        /// <summary>
        /// Replace means an existing index changed state, so only the value is rechecked; Add,
        /// Remove and Reset change the key set and rebuild CB2.
        /// </summary>
        private void Active_TSLTallyClient_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    {
                        ResetCB2();
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        RecheckValue();
                    }
                    break;
            }
        }
        /// <summary>
        /// Labels only decorate entries listed from the state dictionary, so without it there is
        /// nothing to rebuild.
        /// </summary>
        private void Active_TSLTallyClient_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    {
                        if (Active_TSLTallyClient_InBound_State != null)
                        {
                            ResetCB2();
                        }
                    }
                    break;
            }
        }

        #region INamedExpression
        /// <summary>
        /// Uses the raw zero-based keys, unlike the one-based text in the combo boxes; "Client 1"
        /// with entry "3" yields "C(0,2)".
        /// </summary>
        public String Expression
        {
            get
            {
                return "C(" + _Value1.ToString() + "," + _Value2.ToString() + ")";
            }
        }
        #endregion

        #region IExpressionChild Members
        /// <summary>
        /// Returns an independent copy with the same selection and its own GPIO subscriptions;
        /// unlike CreateFactory, it does not set IsFactory.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer ExprContainer = new ExpressionContainer();

            TSL_Client newElement = new TSL_Client(GPIO, _Value1, _Value2);

            ExprContainer.Item = newElement;
            return ExprContainer;
        }

        /// <summary>
        /// Container that receives forwarded mouse events; the handlers dereference it, so SetOwner
        /// must run before the control gets mouse input.
        /// </summary>
        ExpressionContainer Owner;
        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
        }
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
        #endregion

        /// <summary>
        /// The tag is stored only for a user selection. CB2 is checked because the handler can run
        /// before that field is assigned. The client's inner dictionaries are then re-resolved and
        /// CB2 rebuilt, and Expression is raised only for user changes.
        /// </summary>
        private void CB1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                _Value1 = (UInt32)((ComboBoxItem)CB1.SelectedItem).Tag;
            }
            if (CB2 != null)
            {
                UpdateActiveTSLTallyClient();

                ResetCB2();
            }
            if (!IgnoreChanges)
            {
                NotifyPropertyChanged("Expression");
            }
        }

        /// <summary>
        /// Stores the chosen index for a user selection and refreshes the status like RecheckValue.
        /// Expression is raised only when the index exists in the client's state dictionary, so
        /// picking an "Unknown" entry updates _Value2 silently.
        /// </summary>
        private void CB2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                _Value2 = (UInt32)((ComboBoxItem)CB2.SelectedItem).Tag;
            }
            if (Active_TSLTallyClient_InBound_State != null && Active_TSLTallyClient_InBound_State.ContainsKey(this._Value2))
            {
                StatusLabel.Content = (Active_TSLTallyClient_InBound_State[this._Value2] == EGPIO_State.Clear) ? "clear" : "set";
                BooleanValue = (Active_TSLTallyClient_InBound_State[this._Value2] != EGPIO_State.Clear);
                if (!IgnoreChanges)
                {
                    NotifyPropertyChanged("Expression");
                }
            }
        }
    }
}
