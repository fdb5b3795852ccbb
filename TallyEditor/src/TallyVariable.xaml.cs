/*
 * A leaf expression that names one of 32 zero-based tally numbers. The constructor fills CB with
 * items tagged 0 to 31 and preselects the item matching the given value. Later selection changes
 * write the chosen tag into _TallyValue and announce a new Expression. BooleanValue starts false
 * and nothing in this class sets it. Mouse events go to the owner.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for TallyVariable.xaml
    /// </summary>
    public partial class TallyVariable : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        private bool _BooleanValue = false;
        private ExpressionContainer Owner = null;

        /// <summary>
        /// Zero-based index; the label shown for it is one higher.
        /// </summary>
        private uint _TallyValue;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The palette entry always starts at tally 0.
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer F = new ExpressionContainer();
            TallyVariable A = new TallyVariable(0);
            F.Item = A;
            F.IsFactory = true;
            return F;
        }
        public bool BooleanValue
        {
            get
            {
                return _BooleanValue;
            }
            private set
            {
                if (_BooleanValue == value) return;
                _BooleanValue = value;
                NotifyPropertyChanged("BooleanValue");
            }
        }

        public bool IsTargetOnly
        {
            get
            {
                return (false);
            }
        }

        /// <summary>
        /// Stays true while the constructor fills and preselects CB, so any SelectionChanged raised
        /// then is ignored and _TallyValue keeps the value that was passed in.
        /// </summary>
        private bool IgnoreChanges = true;
        public TallyVariable(uint TallyValue)
        {
            _TallyValue = TallyValue;
            InitializeComponent();
            ComboBoxItem Target = null;
            // Removes any existing items, so CB holds exactly the 32 generated entries.
            CB.Items.Clear();
            for (uint i = 0; i < 32; i++)
            {
                ComboBoxItem CBI = new ComboBoxItem();
                // The label is one-based while the Tag holds the uint index: Tag 0 shows "1 - Some
                // label".
                CBI.Content = (1 + i).ToString() + " - " + "Some label";
                CBI.Tag = i;
                CB.Items.Add(CBI);
                if (i == _TallyValue) Target = CBI;
            }
            // A value of 32 or more matches no item, so nothing is selected, but Expression still
            // uses the passed value; for example 40 gives "Tally_Variabel.40".
            if (Target != null) CB.SelectedItem = Target;
            IgnoreChanges = false;
        }

        /// <summary>
        /// Only the owner link is released; there are no subscriptions to undo.
        /// </summary>
        public void Dispose()
        {
            Owner = null;
        }

        public string Expression
        {
            get
            {
                // For example, the item shown as "5 - Some label" has index 4 and yields
                // "Tally_Variabel.4".
                return "Tally_Variabel." + _TallyValue.ToString();
            }
        }

        public ExpressionContainer Factory()
        {
            ExpressionContainer F = new ExpressionContainer();
            // The copy keeps the current tally index but is not flagged IsFactory.
            TallyVariable A = new TallyVariable(_TallyValue);
            F.Item = A;
            return F;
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
            if (!IgnoreChanges)
            {
                // The Tag is unboxed as uint because the constructor stored a uint.
                _TallyValue = (uint)(((ComboBoxItem)CB.SelectedItem).Tag);
                NotifyPropertyChanged("Expression");
            }
        }
    }
}
