/*
 * Provides a tally-editor expression element bound to one inbound TSL tally server entry,
 * identified by an unsigned key. While the GPIO source reports the server present, the control
 * subscribes to the GPIO's shared state and label dictionaries, rebuilds its combo box from them,
 * and exposes the chosen entry's state as BooleanValue. GPIO property changes attach or detach
 * those subscriptions, and dictionary changes either rebuild the list or just recheck the current
 * key. SetOwner must be called before mouse events arrive, and Dispose removes every subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using Helpers;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for TSL_Server.xaml
    /// </summary>
    public partial class TSL_Server : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _BooleanValue;
        /// <summary>
        /// Gets whether the TSL server is active
        /// </summary>
        public bool BooleanValue
        {
            get
            {
                return this._BooleanValue;
            }

            private set
            {
                // Listeners are notified only on an actual change, so repeated rechecks with the
                // same state raise nothing.
                if (this._BooleanValue != value)
                {
                    this._BooleanValue = value;
                    this.NotifyPropertyChanged("BooleanValue");
                }
            }
        }

        /// <summary>
        /// Returns a factory to create a new TSL expression object
        /// </summary>
        public static ExpressionContainer CreateFactory(IGPIOs GPIO)
        {
            ExpressionContainer New = new ExpressionContainer();
            // Builds the palette item from the first registered key; on an empty dictionary
            // FirstOrDefault yields a default pair, so the key falls back to 0.
            var newObj = new TSL_Server(GPIO, GPIO.TSLTallyServer_InBound_State.FirstOrDefault().Key);
            New.Item = newObj;
            New.IsFactory = true;
            return (New);
        }

        /// <summary>
        /// Instatiates a new TSL expression object given input, in this case, a string from the UI
        /// </summary>
        public static ExpressionContainer NewExpression(string Input, IGPIOs GPIO)
        {
            ExpressionContainer New = new ExpressionContainer();
            // Input must be a plain unsigned decimal number, otherwise UInt32.Parse throws before
            // any control is built.
            var newObj = new TSL_Server(GPIO, UInt32.Parse(Input));
            New.Item = newObj;

            return (New);
        }


        private ExpressionContainer Owner;
        private IGPIOs GPIO;
        private UInt32 _Value;

        public bool IsTargetOnly { get { return false; } }

        private ObservableDictionary<UInt32, string> TSLTallyServer_InBound_Label;
        private ObservableDictionary<UInt32, EGPIO_State> TSLTallyServer_InBound_State;

        public void Dispose()
        {
            // Unsubscribing from the shared GPIO collections and events keeps them from holding
            // this control alive or calling into it after disposal.
            if (TSLTallyServer_InBound_State != null)
            {
                TSLTallyServer_InBound_State.CollectionChanged -= TSLTallyServer_InBound_State_CollectionChanged;
                TSLTallyServer_InBound_State = null;
            }
            if (TSLTallyServer_InBound_Label != null)
            {
                TSLTallyServer_InBound_Label.CollectionChanged -= TSLTallyServer_InBound_Label_CollectionChanged;
                TSLTallyServer_InBound_Label = null;
            }
            if (GPIO != null)
            {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }

            Owner = null;
        }

        /// <summary>
        /// Starts true so selection events raised while the control is still being built do not
        /// overwrite _Value; the constructor clears it once setup is done.
        /// </summary>
        private bool IgnoreChanges = true;

        /// <summary>
        /// Initializes a new instance of the TSL_Server class.
        /// </summary>
        public TSL_Server(IGPIOs GPIO, UInt32 Value)
        {
            InitializeComponent();

            this.GPIO = GPIO;
            this._Value = Value;

            this.GPIO.PropertyChanged += GPIO_PropertyChanged;
            // Attaches to the server collections right away if the server is already present,
            // which also fills the combo box.
            this.UpdateTSLTallyServerPresent();

            this.IgnoreChanges = false;
        }

        private void GPIO_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TSLTallyServer_Present") this.UpdateTSLTallyServerPresent();
        }

        /// <summary>
        /// Updates internal state when presence of the TSL server changes
        /// </summary>
        private void UpdateTSLTallyServerPresent()
        {
            // if exists, update assignments
            if (this.GPIO.TSLTallyServer_Present == true)
            {
                // The null checks make attachment happen once, so repeated presence notifications
                // do not stack duplicate handlers.
                if (TSLTallyServer_InBound_Label == null)
                {
                    TSLTallyServer_InBound_Label = this.GPIO.TSLTallyServer_InBound_Label;
                    TSLTallyServer_InBound_Label.CollectionChanged += TSLTallyServer_InBound_Label_CollectionChanged;
                }

                if (TSLTallyServer_InBound_State == null)
                {
                    // Labels are attached before states so the rebuild triggered just below can
                    // already show label text.
                    TSLTallyServer_InBound_State = this.GPIO.TSLTallyServer_InBound_State;
                    TSLTallyServer_InBound_State.CollectionChanged += TSLTallyServer_InBound_State_CollectionChanged;
                    // Raises a synthetic Add carrying every existing entry, which routes through
                    // the normal handler and calls ResetCB to populate the list.
                    this.TSLTallyServer_InBound_State_CollectionChanged(this.TSLTallyServer_InBound_State, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<KeyValuePair<UInt32, EGPIO_State>>(this.TSLTallyServer_InBound_State)));
                }
            }
            else
            {
                // if does not exist, remove
                if (TSLTallyServer_InBound_Label != null)
                {
                    this.TSLTallyServer_InBound_Label.CollectionChanged -= TSLTallyServer_InBound_Label_CollectionChanged;
                    this.TSLTallyServer_InBound_Label = null;
                }
                if (TSLTallyServer_InBound_State != null)
                {
                    this.TSLTallyServer_InBound_State.CollectionChanged -= TSLTallyServer_InBound_State_CollectionChanged;
                    this.TSLTallyServer_InBound_State = null;
                }
            }
        }

        private void ResetCB()
        {
            ComboBoxItem SelectedItem = null;

            // Suppresses the user-selection path while items are cleared and re-added, so
            // intermediate selections cannot replace _Value.
            this.IgnoreChanges = true;
            this.CB.Items.Clear();
            foreach (var registered_State in this.TSLTallyServer_InBound_State)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // Shown numbers are one-based: key 0 with label "Cam" becomes "1 - Cam", while Tag
                // keeps the raw key 0.
                String label = (registered_State.Key + 1).ToString();
                if (this.TSLTallyServer_InBound_Label != null && this.TSLTallyServer_InBound_Label.ContainsKey(registered_State.Key))
                {
                    label += " - " + this.TSLTallyServer_InBound_Label[registered_State.Key];
                }
                cbi.Content = label;
                cbi.Tag = registered_State.Key;
                // Reselects the entry matching _Value; if the key is no longer registered, nothing
                // is selected and _Value stays unchanged.
                if (registered_State.Key == this._Value) SelectedItem = cbi;
                this.CB.Items.Add(cbi);
            }

            if (SelectedItem != null) this.CB.SelectedItem = SelectedItem;
            this.IgnoreChanges = false;

            // Only eClear reads as false and "clear"; any other state counts as "set". If _Value
            // is not registered, the label and BooleanValue keep their previous values.
            if (this.TSLTallyServer_InBound_State.ContainsKey(this._Value))
            {
                this.StatusLabel.Content = (this.TSLTallyServer_InBound_State[this._Value] == EGPIO_State.eClear ? "clear" : "set");
                this.BooleanValue = this.TSLTallyServer_InBound_State[this._Value] != EGPIO_State.eClear;
            }
        }

        private void RecheckValue()
        {
            // A Replace only changes the state of an existing key, so the list is left alone and
            // just the current key is re-evaluated.
            if (this.TSLTallyServer_InBound_State.ContainsKey(this._Value))
            {
                this.StatusLabel.Content = (this.TSLTallyServer_InBound_State[this._Value] == EGPIO_State.eClear ? "clear" : "set");
                this.BooleanValue = this.TSLTallyServer_InBound_State[this._Value] != EGPIO_State.eClear;
            }
        }

        // recheck / reset combobox
        private void TSLTallyServer_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Added, removed or reset keys change which entries exist, so the whole list is
                // rebuilt.
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    this.ResetCB();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    this.RecheckValue();
                    break;
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        // reset combobox only
        private void TSLTallyServer_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    // ResetCB walks the state dictionary, so label changes are applied only once
                    // states are attached.
                    if (this.TSLTallyServer_InBound_State != null)
                    {
                        this.ResetCB();
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }


        public string Expression
        {
            get
            {
                // The serialized form uses the raw key, e.g. _Value 3 gives "S(3)" although the
                // combo box shows it as "4".
                return "S(" + this._Value.ToString() + ")";
            }
        }

        /// <summary>
        /// Returns a factory method to instantiate a new TSL expression object
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer New = new ExpressionContainer();
            // Copies the GPIO source and current key into a fresh control; unlike CreateFactory,
            // the result is not marked as a factory.
            var newObj = new TSL_Server(this.GPIO, this._Value);
            New.Item = newObj;

            return (New);
        }

        public void SetOwner(ExpressionContainer owner)
        {
            this.Owner = owner;
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Mouse handlers forward to the owning container and rely on SetOwner having been
            // called; after Dispose, Owner is null.
            this.Owner.OnMouseMove(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Owner.OnMouseUp(sender, e);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Owner.OnMouseDown(sender, e);
        }

        private void CB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user-driven changes store the new key; Tag holds the UInt32 key that ResetCB
            // assigned.
            if (this.IgnoreChanges == false)
            {
                this._Value = (UInt32)((ComboBoxItem)this.CB.SelectedItem).Tag;
            }

            // The status refresh runs even during programmatic selection, but Expression is
            // announced only for user changes to a registered key.
            if (this.TSLTallyServer_InBound_State != null)
            {
                if (this.TSLTallyServer_InBound_State.ContainsKey(this._Value))
                {
                    this.StatusLabel.Content = (this.TSLTallyServer_InBound_State[this._Value] == EGPIO_State.eClear ? "clear" : "set");
                    this.BooleanValue = this.TSLTallyServer_InBound_State[this._Value] != EGPIO_State.eClear;

                    if (this.IgnoreChanges == false)
                    {
                        this.NotifyPropertyChanged("Expression");
                    }
                }
            }


        }
    }
}
