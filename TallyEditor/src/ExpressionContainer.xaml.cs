/*
 * Wraps one boolean-expression element in a framed WPF control, resizing itself and redrawing a
 * polygon outline whenever that element is set or changes size. A container hangs either in an
 * ExpressionChild slot or directly on an ExpressionCanvas, and the two parent setters break into
 * the debugger when a non-null parent is assigned while either link is already set. Mouse down
 * arms a drag; the next mouse move starts a copy drag for factory containers or a move drag
 * otherwise, then asks the nearest ancestor canvas to recheck its size. Dispose detaches from
 * whichever parent holds the container and then disposes the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for ExpressionContainer.xaml
    /// </summary>
    public partial class ExpressionContainer : UserControl, IDisposable
    {
        #region Properties

        public ExpressionContainer()
        {
            InitializeComponent();
            // Starting size before any item is set; the control and its inner canvas are kept the
            // same size here and in UpdatePolygon.
            Height = CanvasContainer.Height = 23;
            Width = CanvasContainer.Width = 53;
        }

        /// <summary>
        /// As pixels
        /// </summary>
        private const int BorderPx = 2;

        private ExpressionChild _ExpressionParent;

        private ExpressionCanvas _CanvasParent;

        private IBooleanExpression _Item;

        private FrameworkElement _ItemUI;

        public bool IsDragSource;

        private bool AllowDrag;

        public bool IsFactory { get; set; }

        public bool CanNotBeDeleted { get; set; }

        /// <summary>
        /// Goes one level up, to the container that owns the slot this one sits in, or null when it
        /// is not in a slot; UpdateCanvasSize climbs through this.
        /// </summary>
        public ExpressionContainer ExpressionParentsContainer
        {
            get
            {
                return _ExpressionParent ==null?null:_ExpressionParent.Owner;
            }
        }

        public ExpressionChild ExpressionParent
        {
            get { return _ExpressionParent; }
            // Null can always be assigned to clear the link; a non-null value assigned while
            // either parent is set still gets stored after the debugger break.
            set
            {
                if(value != null)
                {
                    if(_ExpressionParent != null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    if(_CanvasParent != null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                _ExpressionParent = value;
            }
        }

        public ExpressionCanvas CanvasParent
        {
            get { return _CanvasParent; }
            set
            {
                if(value != null)
                {
                    if(_ExpressionParent != null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    if(_CanvasParent != null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                _CanvasParent = value;
            }
        }

        public IBooleanExpression Item
        {
            get { return _Item; }
            set
            {
                // Assigning the current item again is a no-op, so its UI is not removed and
                // re-added and its owner is not reset.
                if (value == _Item)
                {
                    return;
                }

                // The old item is unhooked from the resize handler, taken off the canvas and
                // released from ownership before it is replaced.
                if (_Item!=null)
                {
                    _ItemUI.SizeChanged -= Item_SizeChanged;
                    CanvasContainer.Children.Remove(_ItemUI);
                    _Item.SetOwner(null);
                }
                _Item = value;
                if (_Item!=null)
                {
                    // The item object itself is the visual placed on the canvas.
                    _ItemUI = _Item as FrameworkElement;
                    _ItemUI.SizeChanged += Item_SizeChanged;
                    CanvasContainer.Children.Add(_ItemUI);
                    // Offset 4 is the 2 px frame plus 2 px padding.
                    Canvas.SetTop(_ItemUI, BorderPx+2);     // frame + padding

                    _Item.SetOwner(this);
                    UpdatePolygon();
                }
            }
        }

        private void Item_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePolygon();
        }

        private void UpdatePolygon()
        {
            PolygonFrame.Fill = (_ItemUI as UserControl).Background;
            PolygonFrame.StrokeThickness = BorderPx;
            // Target-only items get a rectangle; other items get a hexagon whose pointed ends are
            // each half the item's height wide.
            if (_Item.IsTargetOnly)
            {
                CanvasContainer.MinHeight = _ItemUI.MinHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                CanvasContainer.MinWidth = _ItemUI.MinWidth + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                // Example: an item 40 wide and 15 high gives a height of 15+8=23 and a width of
                // 40+8=48.
                Height = CanvasContainer.Height = _ItemUI.ActualHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                Width = CanvasContainer.Width = _ItemUI.ActualWidth + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding

                Canvas.SetLeft(_ItemUI, BorderPx + 2); // frame + padding

                // Corners sit 1 px inside the canvas edge so the outline stays within its bounds.
                PointCollection LocalPoints = new PointCollection
                {
                    new Point(0,0),
                    new Point(0,CanvasContainer.Height-1),
                    new Point(CanvasContainer.Width-1,CanvasContainer.Height-1),
                    new Point(CanvasContainer.Width-1,0),
                };
                PolygonFrame.Points = LocalPoints;
            }
            else
            {
                CanvasContainer.MinHeight = _ItemUI.MinHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                // An unbounded item height leaves the container unbounded too.
                if(double.IsPositiveInfinity(_ItemUI.MaxHeight))
                {
                    CanvasContainer.MaxHeight = double.PositiveInfinity;
                }
                else
                {
                    CanvasContainer.MaxHeight = _ItemUI.MaxHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                }
                Height = CanvasContainer.Height = _ItemUI.ActualHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding
                // The item height is added to the width to make room for the two pointed ends; a
                // 40x15 item gives 23 high and 40+15+8=63 wide.
                Width = CanvasContainer.Width = _ItemUI.ActualWidth + _ItemUI.ActualHeight + BorderPx+2 + BorderPx+2; // frame + padding plus frame + padding

                // For a 15 px high item this is 7.5+4=11.5, clearing the left point and the frame.
                Canvas.SetLeft(_ItemUI, _ItemUI.ActualHeight / 2 + BorderPx + 2); // frame + padding

                PointCollection LocalPoints = new PointCollection ();
                // With a 15 px high item in a 63x23 canvas, half is 7.5 and the points run
                // (7.5,0), (0,11.5), (7.5,22), (54.5,22), (62,11.5), (54.5,0).
                double half = _ItemUI.ActualHeight / 2;
                LocalPoints.Add(new Point(half, 0));
                LocalPoints.Add(new Point(0, CanvasContainer.Height / 2));
                LocalPoints.Add(new Point(half, CanvasContainer.Height - 1));
                LocalPoints.Add(new Point(CanvasContainer.Width - half - 1, CanvasContainer.Height - 1));
                LocalPoints.Add(new Point(CanvasContainer.Width - 1, CanvasContainer.Height / 2));
                LocalPoints.Add(new Point(CanvasContainer.Width - half - 1, 0));
                PolygonFrame.Points = LocalPoints;
            }

            // Only a container placed directly on a canvas tells that canvas its size changed.
            if(_CanvasParent != null)
            {
                _CanvasParent.DragAndDropComplete();
            }
        }

        #endregion

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A drag starts only after OnMouseDown has armed it. The data carries the factory
            // flag, the expression, this container and the grab point relative to it.
            if (AllowDrag != false)
            {
                var Data = new DataObject();
                Data.SetData("Factory", IsFactory);
                Data.SetData("Expression", Item.Expression);
                Data.SetData("Object", this);
                Data.SetData("Position", e.GetPosition(this));

                PolygonFrame.Stroke = Brushes.OrangeRed;
                if(IsFactory)
                {
                    IsDragSource = true;
                    // DoDragDrop blocks until the drop ends, so IsDragSource is true only while
                    // the drag is in progress.
                    DragDrop.DoDragDrop(this, Data, DragDropEffects.Copy);

                    IsDragSource = false;
                }
                else
                {
                    IsDragSource = true;
                    DragDrop.DoDragDrop(this, Data, DragDropEffects.Move);

                    IsDragSource = false;
                    // Only a moved container tells its canvas the drag is done; a factory copy
                    // leaves the canvas alone.
                    if (_CanvasParent != null)
                    {
                        _CanvasParent.DragAndDropComplete();
                    }
                }
                PolygonFrame.Stroke = Brushes.AliceBlue;
                // Disarming stops further mouse movement from starting another drag before the
                // next press.
                AllowDrag = false;
                e.Handled = true;

                UpdateCanvasSize();
            }
        }

        /// <summary>
        /// The ExpressionParent's height or the ExpressionContainer.Canvas.Height may have changed
        /// </summary>
        private void UpdateCanvasSize()
        {
            // Climbs the owning containers until one sits on a canvas, and only that canvas
            // rechecks its size; nothing happens if the chain ends without one.
            for (ExpressionContainer EParent = this; EParent != null; EParent = EParent.ExpressionParentsContainer)
            {
                if (EParent.CanvasParent != null)
                {
                    EParent.CanvasParent.CheckCanvasSize();
                    return;
                }
            }
        }

        private bool FirstTime = true;

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The drag is armed only when the left button alone is pressed; any other combination
            // disarms it.
            AllowDrag = e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released;
            e.Handled = true;
        }

        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            AllowDrag = false;
            e.Handled = true;
        }

        /// <summary>
        /// Removes the container from its slot by clearing the slot's child, or else takes it off
        /// the canvas and clears the link.
        /// </summary>
        public void Dispose()
        {
            if (ExpressionParent!=null)
            {
                ExpressionParent.Child = null;
            }
            else if(CanvasParent !=null)
            {
                CanvasParent.TheCanvas.Children.Remove(this);
                CanvasParent = null;
            }

            if(_Item != null)
            {
                // The field is cleared before the item is disposed through a local, so this
                // container no longer refers to the item during its disposal.
                var D = _Item;
                _Item = null;
                D.Dispose();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The size check runs on the first Loaded event only; later reloads of the control
            // skip it.
            if (FirstTime)
            {
                UpdateCanvasSize();
                FirstTime = false;
            }
        }
    }
}
