/*
 * Provides a tally-editor expression element that picks one of 127 UMD displays and one of four
 * tally lines, with no external data source. The constructor fills both combo boxes and preselects
 * the given values, and each later user selection updates the matching field and announces a new
 * Expression. BooleanValue keeps its default false, since nothing in the class sets it. Mouse
 * events are forwarded to the owner set through SetOwner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Helpers;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for UMD_Server.xaml
    /// </summary>
    public partial class UMD_Server : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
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
        public bool BooleanValue
        {
            get
            {
                return this._BooleanValue;
            }

            private set
            {
                if (this._BooleanValue != value)
                {
                    this._BooleanValue = value;
                    this.NotifyPropertyChanged("BooleanValue");
                }
            }
        }

        /// <summary>
        /// Creates a new instance of a UMD_Server expression object
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer New = new ExpressionContainer();
            // The palette item defaults to display 0 and the first tally.
            UMD_Server newObj = new UMD_Server(0, 0);
            New.Item = newObj;
            New.IsFactory = true;
            return (New);
        }


        private ExpressionContainer Owner;

        public bool IsTargetOnly { get { return false; } }

        private UInt32 _DisplayValue;
        private UInt32 _TallyValue;

        /// <summary>
        /// The readonly field can still be cleared inside the constructor; it stays true while the
        /// combo boxes are filled so the preselection does not fire the update handlers.
        /// </summary>
        private readonly bool IgnoreChanges = true;

        /// <summary>
        /// Initializes a new instance of the UMD_Server class.
        /// </summary>
        public UMD_Server(UInt32 DisplayValue, UInt32 TallyValue)
        {
            this._DisplayValue = DisplayValue;
            this._TallyValue = TallyValue;

            this.InitializeComponent();

            ComboBoxItem SelectedItem = null;

            this.CB1.Items.Clear();
            // Displays are numbered from 0 to 126; a DisplayValue of 127 or more matches no item,
            // so nothing is preselected.
            for (UInt32 displ = 0; displ < 127; displ++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = "Display " + displ.ToString();
                cbi.Tag = displ;
                this.CB1.Items.Add(cbi);
                if (displ == this._DisplayValue) SelectedItem = cbi;

            }

            if (SelectedItem != null)
            {
                this.CB1.SelectedItem = SelectedItem;
                // Clearing the reference prevents a display item from being applied to the tally
                // combo box when no tally value matches.
                SelectedItem = null;
            }

            this.CB2.Items.Clear();
            for (UInt32 tal = 0; tal < 4; tal++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // Tally lines are shown one-based: Tag 0 is labelled "Tally 1", Tag 3 "Tally 4".
                cbi.Content = "Tally " + (tal + 1).ToString();
                cbi.Tag = tal;
                this.CB2.Items.Add(cbi);
                if (tal == this._TallyValue) SelectedItem = cbi;
            }

            if (SelectedItem != null) this.CB2.SelectedItem = SelectedItem;

            this.IgnoreChanges = false;
        }

        public void Dispose()
        {
            this.Owner = null;
        }

        public string Expression
        {
            get
            {
                // Uses the zero-based values, e.g. display 5 with "Tally 3" selected serializes as
                // "UMD_Server.5.2".
                return "UMD_Server." + this._DisplayValue.ToString() + "." + this._TallyValue.ToString();
            }
        }

        /// <summary>
        /// Returns a factory method to instantiate a new expression object
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer New = new ExpressionContainer();
            // Copies the current display and tally selections into a fresh control; the result is
            // not marked as a factory.
            UMD_Server newObj = new UMD_Server(this._DisplayValue, this._TallyValue);
            New.Item = newObj;

            return (New);
        }


        public void SetOwner(ExpressionContainer owner)
        {
            this.Owner = owner;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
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

        private void CB1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IgnoreChanges == false)
            {
                // Tag holds the UInt32 set during construction, so the unboxing cast matches its
                // type.
                this._DisplayValue = (UInt32)((ComboBoxItem)this.CB1.SelectedItem).Tag;
                this.NotifyPropertyChanged("Expression");
            }
        }

        private void CB2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IgnoreChanges == false)
            {
                this._TallyValue = (UInt32)((ComboBoxItem)this.CB2.SelectedItem).Tag;
                this.NotifyPropertyChanged("Expression");
            }
        }
    }
}
