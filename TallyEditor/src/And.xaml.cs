/*
 * Models a two-input AND for the expression editor. Two slot controls from the XAML, ChildUI1 and
 * ChildUI2, each hold an optional child expression container. When a slot reports a new Child, the
 * matching Child1 or Child2 property moves its subscription to that child's item. From then on,
 * changes to the child's BooleanValue recompute this node's value, and changes to its Expression
 * are re-raised upward. The combined value is true only when both children exist and are true, and
 * the expression text nests both child texts. Static helpers build either a palette template or an
 * instance parsed from text, and mouse events are passed on to the owning container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for And.xaml
    /// </summary>
    public partial class And : UserControl, IBooleanExpression
    {
        /// <summary>
        /// Set only through SetOwner; the mouse handlers below call into it.
        /// </summary>
        private ExpressionContainer Owner;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Parent nodes listen for the "BooleanValue" and "Expression" names raised here.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Builds a palette template: the container is marked IsFactory and both slots hide their
        /// status display.
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer EC = new ExpressionContainer();
            And A = new And();
            EC.Item = A;
            EC.IsFactory = true;
            A.ChildUI1.ShowStatus = false;
            A.ChildUI2.ShowStatus = false;
            return EC;
        }

        public static ExpressionContainer NewExpression(String Input, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I)
        {
            ExpressionContainer EC = new ExpressionContainer();
            And A = new And();
            string Remainder;
            string SubRemainder;
            ExpressionChild.Parse_Divide_Arguments(Input, out Remainder, out SubRemainder);
            A.ChildUI1.ParseString(Remainder, G, M, I);
            A.ChildUI2.ParseString(SubRemainder, G, M, I);
            EC.Item = A;
            return EC;
        }

        public bool IsTargetOnly
        {
            get { return false; }
        }

        private ExpressionContainer _Child1;
        /// <summary>
        /// Mirrors ChildUI1.Child. The setter detaches the handler from the old item before
        /// attaching it to the new one, so a removed child no longer drives this node.
        /// </summary>
        public ExpressionContainer Child1
        {
            get { return _Child1; }
            private set
            {
                // Assigning the same container returns early, so the handler is never attached
                // twice to one item.
                if (_Child1 == value)
                    return;
                if (_Child1 != null)
                {
                    _Child1.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                }

                _Child1 = value;

                if (_Child1 != null)
                {
                    _Child1.Item.PropertyChanged += Childx_Item_PropertyChanged;
                }

                // The value is recomputed before "Child1" and "Expression" are raised, so
                // listeners to those names already see the updated BooleanValue.
                UpdateBooleanValue();
                NotifyPropertyChanged("Child1");
                NotifyPropertyChanged("Expression");
            }
        }

        private ExpressionContainer _Child2;
        /// <summary>
        /// Same pattern as Child1, for the second slot.
        /// </summary>
        public ExpressionContainer Child2
        {
            get { return _Child2; }
            private set
            {
                if (_Child2 == value)
                    return;
                if (_Child2 != null)
                {
                    _Child2.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                }

                _Child2 = value;

                if (_Child2 != null)
                {
                    _Child2.Item.PropertyChanged += Childx_Item_PropertyChanged;
                }

                UpdateBooleanValue();
                NotifyPropertyChanged("Child2");
                NotifyPropertyChanged("Expression");
            }
        }

        /// <summary>
        /// Both children share this handler. UpdateBooleanValue reads both children, so it does not
        /// matter which one sent the event.
        /// </summary>
        private void Childx_Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BooleanValue")
                UpdateBooleanValue();
            if (e.PropertyName == "Expression")
                NotifyPropertyChanged("Expression");
        }


        private bool _BooleanValue;
        public bool BooleanValue
        {
            get { return _BooleanValue; }
            private set
            {
                // An unchanged result raises nothing, so a parent AND is not re-evaluated
                // needlessly.
                if (_BooleanValue == value)
                    return;
                _BooleanValue = value;
                NotifyPropertyChanged("BooleanValue");
            }
        }

        /// <summary>
        /// A missing child counts as false: with Child1 true and Child2 empty, the result is false.
        /// </summary>
        private void UpdateBooleanValue()
        {
            bool b1 = false;
            bool b2 = false;

            if (Child1 != null)
                b1 = Child1.Item.BooleanValue;
            if (Child2 != null)
                b2 = Child2.Item.BooleanValue;
            BooleanValue = b1 && b2;
        }


        private void UpdateChild1()
        {
            Child1 = ChildUI1.Child;
        }

        private void UpdateChild2()
        {
            Child2 = ChildUI2.Child;
        }

        public String Expression
        {
            get
            {
                // Empty slots contribute empty text: children "A" and "B" give "&(A,B)", and no
                // children give "&(,)".
                return "&(" +
                    (Child1 != null ? Child1.Item.Expression : "") +
                    "," +
                    (Child2 != null ? Child2.Item.Expression : "") +
                    ")";
            }
        }



        /// <summary>
        /// Handlers are attached before the initial UpdateChild calls so that later slot changes
        /// are caught. Those calls then pick up whatever the slots hold after InitializeComponent.
        /// </summary>
        public And()
        {
            InitializeComponent();
            ChildUI1.PropertyChanged += ChildUI1_PropertyChanged;
            ChildUI2.PropertyChanged += ChildUI2_PropertyChanged;
            UpdateChild1();
            UpdateChild2();
        }

        void ChildUI1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child")
                UpdateChild1();
        }

        void ChildUI2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child")
                UpdateChild2();
        }

        /// <summary>
        /// Instance counterpart of CreateFactory, called on a template: it returns a fresh And in a
        /// container that is not marked IsFactory.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer EC = new ExpressionContainer();
            And IT = new And();
            EC.Item = IT;
            EC.Item = IT;
            return EC;
        }

        /// <summary>
        /// Also passes the owner down to both slots.
        /// </summary>
        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
            ChildUI1.Owner = owner;
            ChildUI2.Owner = owner;
        }

        /// <summary>
        /// Owner must already be set through SetOwner when these handlers run.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Owner.OnMouseMove(sender, e);
        }

        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Owner.OnMouseUp(sender, e);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Owner.OnMouseDown(sender, e);
        }

        /// <summary>
        /// Clears the owner, unhooks the child item handlers, disposes and clears each slot's
        /// child, detaches the slot handlers and drops the slot references. Every step checks for
        /// null first.
        /// </summary>
        public void Dispose()
        {
            Owner = null;
            if (_Child1 != null)
            {
                _Child1.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child1 = null;
            }
            if (_Child2 != null)
            {
                _Child2.Item.PropertyChanged -= Childx_Item_PropertyChanged;
                _Child2 = null;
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
            if (ChildUI2 != null)
            {
                if (ChildUI2.Child != null)
                {
                    ChildUI2.Child.Dispose();
                    ChildUI2.Child = null;
                    ChildUI2.Owner = null;
                }
                ChildUI2.PropertyChanged -= ChildUI2_PropertyChanged;
                ChildUI2 = null;
            }
        }
    }
}
