/*
 * Shows one general-purpose input as a term in a boolean expression. The user picks an input from
 * a combo box, and the control's value is true while that input's state is anything other than
 * open. It listens to the GPIO provider for presence changes, and while GPIO is present it also
 * listens to the provider's label and state dictionaries. Added, removed or reset states and any
 * label change rebuild the combo box, while a replaced state only refreshes the selected input.
 * Mouse events go to the owning ExpressionContainer, so SetOwner must be called before the control
 * gets mouse input.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Helpers;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for GPI.xaml
    /// </summary>
    public partial class GPI : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;      // Interface : INotifyPropertyChanged
        /// <summary>
        /// Starts true so that selection changes raised while the constructor first fills the combo
        /// box do not overwrite _Value; ResetCB also sets it around each rebuild.
        /// </summary>
        private bool IgnoreChanges = true;
        private bool _BooleanValue;
        private ExpressionContainer Owner;
        private IGPIOs GPIO;
        /// <summary>
        /// Zero-based input key; the combo box shows it as Key + 1.
        /// </summary>
        private uint _Value;
        /// <summary>
        /// Holds the provider's dictionary only while subscribed to it, and is null while GPIO is
        /// absent or after Dispose.
        /// </summary>
        private ObservableDictionary<uint, string> GPIO_GPI_Labels;
        private ObservableDictionary<uint, EGPIO_State> GPIO_GPI_States;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool BooleanValue 
        {
            get
            {
                return _BooleanValue;
            }
            private set
            {
                // Raises PropertyChanged only on a real change, so repeated refreshes with the
                // same state stay silent.
                if (_BooleanValue == value) return;
                
                _BooleanValue = value;
                NotifyPropertyChanged("BooleanValue");
            }
        }

        public static ExpressionContainer CreateFactory(IGPIOs GPIO)
        {
            ExpressionContainer Ex = new ExpressionContainer();
            // Preselects the first state key; if the dictionary is empty, FirstOrDefault yields a
            // default pair, so the key is 0.
            GPI gpi = new GPI(GPIO, GPIO.GPIO_GPI_State.FirstOrDefault().Key);
            Ex.Item = gpi;
            Ex.IsFactory = true;
            return Ex;
        }

        public static ExpressionContainer NewExpression(string Input, IGPIOs GPIO)
        {
            ExpressionContainer Ex = new ExpressionContainer();
            // Input must be a plain unsigned number; uint.Parse throws on text such as "G(3)",
            // "-1" or an empty string.
            GPI gpi = new GPI(GPIO,uint.Parse(Input));
            Ex.Item = gpi;
            return Ex;

        }

        public bool IsTargetOnly => false;

        /// <summary>
        /// Detaches every handler so the provider's collections and events no longer reference this
        /// control.
        /// </summary>
        public void Dispose()
        {
            if (GPIO_GPI_States != null)
            {
                GPIO_GPI_States.CollectionChanged -= GPIO_GPI_State_CollectionChanged;
                GPIO_GPI_States = null;
            }
            if (GPIO_GPI_Labels != null)
            {
                GPIO_GPI_Labels.CollectionChanged -= GPIO_GPI_Labels_CollectionChanged;
                GPIO_GPI_Labels = null;
            }
            if (GPIO != null)
            {
                GPIO.PropertyChanged -= GPIO_PropertyChanged;
                GPIO = null;
            }
            Owner = null;
        }


        public GPI(IGPIOs GPIO,uint Value)
        {
            InitializeComponent();
            this.GPIO = GPIO;
            _Value = Value;

            // Subscribes before the first check so later presence changes are seen; that first
            // check runs while IgnoreChanges is still true.
            GPIO.PropertyChanged += GPIO_PropertyChanged;
            UpdateGPIOPresent();
            IgnoreChanges = false;

        }

        private void GPIO_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GPIO_Present") UpdateGPIOPresent();
        }

        private void UpdateGPIOPresent()
        {
            if (GPIO.GPIO_Present)
            {
                if (GPIO_GPI_Labels == null)
                {
                    // Labels are attached before states, so the first rebuild, started by the
                    // synthetic Add below, already shows them.
                    GPIO_GPI_Labels = GPIO.GPIO_GPI_Label;
                    GPIO_GPI_Labels.CollectionChanged += GPIO_GPI_Labels_CollectionChanged;
                }
                if (GPIO_GPI_States == null)
                {
                    GPIO_GPI_States = GPIO.GPIO_GPI_State;
                    GPIO_GPI_States.CollectionChanged += GPIO_GPI_State_CollectionChanged;
                    // Raises a synthetic Add with the current entries so ResetCB builds the list
                    // as soon as the states are attached.
                    GPIO_GPI_State_CollectionChanged(GPIO_GPI_States, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, GPIO_GPI_States.ToList()));
                }
            } else
            {
                // When GPIO goes away the handlers are removed, but the combo box keeps its last
                // items and the value is not changed.
                if (GPIO_GPI_Labels != null)
                {
                    GPIO_GPI_Labels.CollectionChanged -= GPIO_GPI_Labels_CollectionChanged;
                    GPIO_GPI_Labels = null;
                }
                if (GPIO_GPI_States != null)
                {
                    GPIO_GPI_States.CollectionChanged -= GPIO_GPI_State_CollectionChanged;
                    GPIO_GPI_States = null;
                }
            }
        }

        private void ResetCB()
        {
            ComboBoxItem XSelect = null;
            IgnoreChanges = true;
            // Clearing the items raises SelectionChanged with no selected item; IgnoreChanges
            // being true keeps that from casting a null item.
            CB.Items.Clear();
            foreach (KeyValuePair<uint,EGPIO_State> kvp in GPIO_GPI_States)
            {
                ComboBoxItem CBI = new ComboBoxItem();
                // For example, key 0 shows "1", or "1 - Door" if its label is "Door".
                string strLabel = (kvp.Key + 1).ToString();
                if (GPIO_GPI_Labels != null && GPIO_GPI_Labels.ContainsKey(kvp.Key))
                {
                    strLabel = strLabel + " - " + GPIO_GPI_Labels[kvp.Key];
                }
                CBI.Content = strLabel;
                CBI.Tag = kvp.Key;
                if (kvp.Key == _Value) XSelect = CBI;
                CB.Items.Add(CBI);
            }
            // If _Value is no longer a key, nothing is selected, but _Value is kept so the
            // expression text does not change.
            if (XSelect != null) CB.SelectedItem = XSelect;
            IgnoreChanges = false;
            if (GPIO_GPI_States.ContainsKey(_Value))
            {
                StatusLabel.Content = (GPIO_GPI_States[_Value] == EGPIO_State.open) ? "open" : "close";
                BooleanValue = (GPIO_GPI_States[_Value] != EGPIO_State.open);

            }
        }

        private void RecheckValue()
        {
            if (GPIO_GPI_States.ContainsKey(_Value))
            {
                StatusLabel.Content = (GPIO_GPI_States[_Value] == EGPIO_State.open) ? "open" : "close";
                BooleanValue = (GPIO_GPI_States[_Value] != EGPIO_State.open);
            }
        }

        /// <summary>
        /// Replace means one input's state changed in place, so only the selected input's status
        /// needs refreshing. Move leaves both the keys and the selection unchanged.
        /// </summary>
        private void GPIO_GPI_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch ( e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    ResetCB();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RecheckValue();
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
               
            }
        }

        private void GPIO_GPI_Labels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    // Labels can change while states are not attached, and ResetCB needs the state
                    // dictionary.
                    if (GPIO_GPI_States != null)
                    {
                        ResetCB();
                    }
                    break;
                    

            }
        }

        public string Expression
        {
            get
            {
                // For example, _Value 3 gives "G(3)".
                return "G(" + _Value.ToString() + ")";
            }
        }

        public ExpressionContainer Factory()
        {
            ExpressionContainer Ex = new ExpressionContainer();
            // Copies the GPIO source and selected key into a new, non-factory container.
            GPI gpi = new GPI(GPIO, _Value);
            Ex.Item = gpi;
            return Ex;
        }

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

        private void CB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a user-driven change takes the new key from the item's Tag; during a rebuild
            // the stored key stays.
            if (!IgnoreChanges)
                _Value = (uint)((ComboBoxItem)CB.SelectedItem).Tag;
            if (GPIO_GPI_States != null && GPIO_GPI_States.ContainsKey(_Value))
            {
                StatusLabel.Content = (GPIO_GPI_States[_Value] == EGPIO_State.open) ? "open" : "close";
                BooleanValue = (GPIO_GPI_States[_Value] != EGPIO_State.open);
                // Only user edits report a changed Expression, so rebuilds and state updates do
                // not look like edits.
                if (!IgnoreChanges)
                    NotifyPropertyChanged("Expression");     
            }
        }
    }
}
