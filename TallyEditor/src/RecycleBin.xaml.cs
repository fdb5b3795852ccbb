/*
 * A drop target that never acts as a source: BooleanValue is false, Expression is empty,
 * IsTargetOnly is true and Factory gives null. It wraps a single slot, ChildUI, which becomes a
 * recycle bin when an owner is attached. Mouse events are passed to that owner, drag events are
 * passed to the slot, and Dispose disposes whatever the slot holds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CaldaDor;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for RecycleBin.xaml
    /// </summary>
    public partial class RecycleBin : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
    {
        private ExpressionContainer Owner = null;

        /// <summary>
        /// No code here raises this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool BooleanValue
        {
            get
            {
                return false;
            }
        }

        public bool IsTargetOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No copy of the bin is ever produced; callers receive null.
        /// </summary>
        public ExpressionContainer Factory()
        {
            return null;
        }

        public ExpressionContainer Child
        {
            get
            {
                return ChildUI.Child;
            }
        }

        public string Expression
        {
            get
            {
                return "";
            }
        }

        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
            ChildUI.Owner = owner;
            // The slot takes the recycle-bin role only once an owner is set, not at construction.
            ChildUI.IsRecycleBin = true;
        }

        public RecycleBin()
        {
            InitializeComponent();
            ChildUI.ShowStatus = false;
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

        public void Dispose()
        {
            Owner = null;

            // Only the child held by the slot is disposed; the slot itself, its owner when empty,
            // and the ChildUI reference are left as they are.
            if ((ChildUI != null) && (ChildUI.Child != null))
            {
                ChildUI.Child.Dispose();
                ChildUI.Child = null;
                ChildUI.Owner = null;
            }
        }

        // These enable DragEnter, DragOver, etc. on the ExpressionChild, from children, which ordinarily would not
        public void PolygonFrame_DragEnter(object _sender, DragEventArgs e)
        {
            // When the slot does not allow drops, the event is not passed on at all.
            if (ChildUI.AllowDrop) ChildUI.PolygonFrame_DragEnter(_sender, e);
        }

        public void PolygonFrame_DragOver(object _sender, DragEventArgs e)
        {
            if (ChildUI.AllowDrop) ChildUI.PolygonFrame_DragOver(_sender, e);
        }

        public void PolygonFrame_DragLeave(object _sender, DragEventArgs e)
        {
            if (ChildUI.AllowDrop) ChildUI.PolygonFrame_DragLeave(_sender, e);
        }

        public void PolygonFrame_Drop(object _sender, DragEventArgs e)
        {
            if (ChildUI.AllowDrop) ChildUI.PolygonFrame_Drop(_sender, e);
        }
    }
}
