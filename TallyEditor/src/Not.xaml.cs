/*
 * Provides an editor block that negates a single child expression held in the ChildUI1 slot. When
 * the slot's Child changes, Child1 moves its subscription to the new child's Item. The child's
 * BooleanValue and Expression changes are passed on as this block's inverted value and wrapped
 * expression "!(...)". An empty slot evaluates to true and serialises as "!()".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using CaldaDor;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for Not.xaml
    /// </summary>
    public partial class Not : UserControl, IBooleanExpression, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ExpressionContainer Owner;

        /// <summary>
        /// The palette template hides the child slot's status display.
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer c = new ExpressionContainer();
            Not Not = new Not();
            c.Item = Not;
            c.IsFactory = true;
            Not.ChildUI1.ShowStatus = false;
            return c;
        }

        /// <summary>
        /// The inner text is handed to the child slot's ParseString along with the GPIO, matrix and
        /// input-port sources it needs to build the nested expression.
        /// </summary>
        public static ExpressionContainer NewExpression(String Input, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I)
        {
            ExpressionContainer c = new ExpressionContainer();
            Not not = new Not();
            not.ChildUI1.ParseString(Input, G, M, I);
            c.Item = not;
            return c;
        }

        public bool IsTargetOnly
        {
            get
            {
                return false;
            }
        }

        private ExpressionContainer _Child1 = null;
        /// <summary>
        /// The setter removes the handler from the old child's Item before attaching it to the new
        /// one, so a replaced child can no longer change this block's value. It then recomputes the
        /// value and announces both Child1 and Expression.
        /// </summary>
        public ExpressionContainer Child1
        {
            get { return _Child1; }
            private set
            {
                if (_Child1 == value)
                    return;

                if (_Child1 != null)
                    _Child1.Item.PropertyChanged -= Childx_Item_PropertyChanged;

                _Child1 = value;

                if (_Child1 != null)
                    _Child1.Item.PropertyChanged += Childx_Item_PropertyChanged;

                UpdateBooleanValue();
                NotifyPropertyChanged("Child1");
                NotifyPropertyChanged("Expression");
            }
        }

        /// <summary>
        /// A child value change recomputes the negation; a child expression change is raised again
        /// as this block's Expression, so it reaches enclosing blocks.
        /// </summary>
        void Childx_Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BooleanValue")
                UpdateBooleanValue();
            if (e.PropertyName == "Expression")
                NotifyPropertyChanged("Expression");
        }

        bool _BooleanValue;
        public bool BooleanValue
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

        /// <summary>
        /// A missing child counts as false, so an empty Not is true.
        /// </summary>
        private void UpdateBooleanValue()
        {
            bool bv = false;

            if (Child1 != null)
                bv = Child1.Item.BooleanValue;

            BooleanValue = !bv;
        }

        private void UpdateChild1()
        {
            Child1 = ChildUI1.Child;
        }

        public string Expression
        {
            get
            {
                if (Child1 != null)
                    return "!(" + Child1.Item.Expression + ")";

                return "!()";
            }
        }

        /// <summary>
        /// Creates a new empty Not; the current child is not copied.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer c = new ExpressionContainer();
            Not Not = new Not();
            c.Item = Not;
            return c;
        }

        /// <summary>
        /// The owner is also handed to the child slot, so the nested expression reaches the same
        /// container.
        /// </summary>
        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
            ChildUI1.Owner = owner;
        }

        /// <summary>
        /// The slot handler is attached before the first UpdateChild1, so the initial child and
        /// every later one are picked up.
        /// </summary>
        public Not()
        {
            InitializeComponent();
            ChildUI1.PropertyChanged += ChildUI1_PropertyChanged;
            UpdateChild1();
            UpdateBooleanValue();
        }

        void ChildUI1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child")
                UpdateChild1();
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


        /// <summary>
        /// Disposes the nested child expression too and detaches from the slot, so the whole
        /// subtree is released together.
        /// </summary>
        public void Dispose()
        {
            Owner = null;
            if (_Child1 != null)
            {
                _Child1.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child1 = null;
            }
            if (ChildUI1 != null)
            {
                if (ChildUI1.Child != null)
                {
                    ChildUI1.Child.Dispose();
                    ChildUI1.Child = null;
                    ChildUI1.Owner = null;
                }
                ChildUI1.PropertyChanged -= ChildUI1_PropertyChanged;
                ChildUI1 = null;
            }
        }
    }
}
