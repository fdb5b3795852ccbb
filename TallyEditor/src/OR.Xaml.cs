/*
 * Combines two child expressions with a logical OR and shows them in two slots, ChildUI1 and
 * ChildUI2. When a slot raises a "Child" change, the constructor's handlers copy the slot's child
 * into Child1 or Child2. Those setters move the PropertyChanged subscription to the new child's
 * Item, recompute BooleanValue and announce "Expression". After that, a child's "BooleanValue"
 * change triggers a recompute here and its "Expression" change is passed upward. Mouse events go
 * to the owner set by SetOwner, and Dispose detaches every subscription and disposes the children
 * held in the slots.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for Or.xaml
    /// </summary>
    public partial class Or : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by SetOwner and cleared by Dispose; the mouse handlers forward through it.
        /// </summary>
        private ExpressionContainer Owner = null;

        /// <summary>
        /// The child items this control is subscribed to, kept apart from the slots so the previous
        /// child can be unsubscribed when a slot's child is replaced.
        /// </summary>
        private ExpressionContainer _Child1 = null;
        private ExpressionContainer _Child2 = null;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds a palette entry: unlike Factory, the container is flagged IsFactory and both
        /// slots hide their status display.
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer F = new ExpressionContainer();
            Or A = new Or();
            F.Item = A;
            F.IsFactory = true;
            A.ChildUI1.ShowStatus = false;
            A.ChildUI2.ShowStatus = false;
            return F;
        }

        public static ExpressionContainer NewExpression(string Input, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I)
        {
            ExpressionContainer E = new ExpressionContainer();
            Or A = new Or();
            String Child1_Text, Child2_Text;
            ExpressionChild.Parse_Divide_Arguments(Input, out Child1_Text, out Child2_Text);
            A.ChildUI1.ParseString(Child1_Text, G, M, I);
            A.ChildUI2.ParseString(Child2_Text, G, M, I);
            E.Item = A;
            return E;
        }

        /// <summary>
        /// Both children share this handler, and the sender is not checked because
        /// UpdateBooleanValue rereads both children; property names other than these two are
        /// ignored.
        /// </summary>
        private void Childx_Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BooleanValue") UpdateBooleanValue();
            if (e.PropertyName == "Expression") NotifyPropertyChanged("Expression");
        }

        /// <summary>
        /// An OR can be used as a source, whereas RecycleBin returns true here.
        /// </summary>
        public bool IsTargetOnly
        {
            get
            {
                return (false);
            }
        }

        public ExpressionContainer Child1
        {
            get { return _Child1; }
            private set
            {
                // Assigning the same container again returns early, so it causes no resubscription
                // and no notifications.
                if (_Child1 == value) return;
                // The old child is unsubscribed before the field is replaced, so a removed child
                // no longer drives this OR; a non-null container is assumed to have a non-null
                // Item.
                if (_Child1 != null) { _Child1.Item.PropertyChanged -= Childx_Item_PropertyChanged; }
                _Child1 = value;
                if (_Child1 != null) { _Child1.Item.PropertyChanged += Childx_Item_PropertyChanged; }
                // The value is recomputed before "Expression" is raised, so listeners reacting to
                // the new expression already see the updated BooleanValue.
                UpdateBooleanValue();
                NotifyPropertyChanged("Child1");
                NotifyPropertyChanged("Expression");
            }
        }

        /// <summary>
        /// Mirrors Child1 for the second slot.
        /// </summary>
        public ExpressionContainer Child2
        {
            get { return _Child2; }
            private set
            {
                if (_Child2 == value) return;
                if (_Child2 != null) { _Child2.Item.PropertyChanged -= Childx_Item_PropertyChanged; }
                _Child2 = value;
                if (_Child2 != null) { _Child2.Item.PropertyChanged += Childx_Item_PropertyChanged; }
                UpdateBooleanValue();
                NotifyPropertyChanged("Child2");
                NotifyPropertyChanged("Expression");
            }
        }

        private bool _BooleanValue = false;
        public bool BooleanValue
        {
            get
            {
                return _BooleanValue;
            }
            private set
            {
                // Notifications go upward only on a real change: if C1 is true and C2 turns from
                // false to true, the OR stays true and nothing is raised.
                if (_BooleanValue == value) return;
                _BooleanValue = value;
                NotifyPropertyChanged("BooleanValue");
            }
        }

        private void UpdateBooleanValue()
        {
            // A missing child counts as false: with only Child1 set and true the result is true,
            // and with both slots empty it is false.
            bool C1 = false, C2 = false;
            if (Child1 != null) C1 = Child1.Item.BooleanValue;
            if (Child2 != null) C2 = Child2.Item.BooleanValue;
            BooleanValue = C1 | C2;
        }

        private void UpdateChild1()
        {
            // Going through the Child1 setter runs its subscription and notification logic.
            Child1 = ChildUI1.Child;
        }

        private void UpdateChild2()
        {
            Child2 = ChildUI2.Child;
        }

        public string Expression
        {
            get
            {
                // An empty slot contributes an empty string: Child1 "A" with no Child2 gives
                // "|(A,)", and an OR nested in the first slot gives "|(|(A,B),C)".
                return "|(" + (Child1 != null ? Child1.Item.Expression : "") + "," + (Child2 != null ? Child2.Item.Expression : "") + ")";
            }
        }

        public Or()
        {
            // InitializeComponent must run first so that ChildUI1 and ChildUI2 exist before
            // handlers are attached.
            InitializeComponent();
            ChildUI1.PropertyChanged += ChildUI1_PropertyChanged;
            ChildUI2.PropertyChanged += ChildUI2_PropertyChanged;
            // Pulls each slot's current child immediately, so a child already present at
            // construction is picked up without waiting for a "Child" change.
            UpdateChild1();
            UpdateChild2();
        }

        private void ChildUI1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child") UpdateChild1();
        }

        private void ChildUI2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Child") UpdateChild2();
        }

        /// <summary>
        /// Creates an empty OR in a new container; the children are not copied, and unlike
        /// CreateFactory it leaves IsFactory unset and the slot status shown.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer F = new ExpressionContainer();
            Or A = new Or();
            F.Item = A;
            return F;
        }

        /// <summary>
        /// Both slots get the same owner as this control.
        /// </summary>
        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
            ChildUI1.Owner = owner;
            ChildUI2.Owner = owner;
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
        /// Child-item subscriptions are removed and _Child1/_Child2 cleared first. If clearing a
        /// slot's Child raises "Child" while the slot handler is still attached, UpdateChild1 then
        /// assigns null to an already null field and returns early. A second call finds every field
        /// null and does nothing.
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
                // The slot handler is detached only after the slot's child has been cleared.
                ChildUI2.PropertyChanged -= ChildUI2_PropertyChanged;
                ChildUI2 = null;
            }
        }
    }
}
