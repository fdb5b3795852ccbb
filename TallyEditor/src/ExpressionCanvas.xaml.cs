/*
 * Hosts expression containers on a Canvas, TheCanvas, together with a recycle-bin container. The
 * drag handlers read a four-part payload. Dropping a template creates a new instance at the
 * pointer. Dragging an existing item moves it live to the nearest free spot, unless the pointer is
 * over another item. After a drag, DragAndDropComplete starts a fast timer that nudges overlapping
 * items apart one pixel at a time until a tick moves nothing. The canvas grows to enclose every
 * item while keeping the control's aspect ratio, with the bin pinned to the bottom-right corner. A
 * second timer feeds a rising counter to the faders of output items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for ExpressionCanvas.xaml
    /// </summary>
    public partial class ExpressionCanvas : UserControl, IDisposable
    {
        /// <summary>
        /// Tick count for the fading timer; it only ever increases and is passed to each fader as
        /// is.
        /// </summary>
        int counter = 0;

        /// <summary>
        /// Fading timer. Its TimeSpan(2000000) is in 100-nanosecond ticks, so it fires every 0.2 s.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer2;

        /// <summary>
        /// Reaches only containers placed directly on TheCanvas. Items of the three output types
        /// get the counter; all other items are ignored.
        /// </summary>
        private void TimerFadingCallback(object sender, EventArgs e)
        {
            counter++;
            foreach (var c in TheCanvas.Children)
            {
                if (c is ExpressionContainer)
                {
                    ExpressionContainer E = (ExpressionContainer)c;
                    if (E.Item is GPO)
                    {
                        ((GPO)E.Item).SetFader(counter);
                    }
                    if (E.Item is TSLTallyServerOutBound)
                    {
                        ((TSLTallyServerOutBound)E.Item).SetFader(counter);
                    }
                    if (E.Item is TSLTallyClientOutBound)
                    {
                        ((TSLTallyClientOutBound)E.Item).SetFader(counter);
                    }
                }
            }
        }


        /// <summary>
        /// Sets up the bin and starts the fading timer. The bin is repositioned whenever its size
        /// changes.
        /// </summary>
        public ExpressionCanvas()
        {
            InitializeComponent();
            RecycleBinContainer.CanvasParent = this;
            RecycleBinContainer.Item = new RecycleBin();
            RecycleBinContainer.SizeChanged += RecycleBinContainer_SizeChanged;
                                               
            
            dispatcherTimer2 = new System.Windows.Threading.DispatcherTimer(new TimeSpan(2000000), System.Windows.Threading.DispatcherPriority.Normal, TimerFadingCallback, this.Dispatcher);
            dispatcherTimer2.Start();
        }

        private void RecycleBinContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UserControl_SizeChanged_Common(true);

        }


        /// <summary>
        /// Places E at (X, Y) only if its rectangle, at its current actual size, overlaps no other
        /// container's rectangle. It returns false without moving E if there is any overlap.
        /// </summary>
        private bool TestAndMove(List<ExpressionContainer> Children, ExpressionContainer E, double X, double Y)
        {
            Rect ER = new Rect(X, Y, E.ActualWidth, E.ActualHeight);
            for (int t = 0; t < Children.Count(); t++)
            {
                ExpressionContainer K = Children[t];
                Rect KR = new Rect(Canvas.GetLeft(K), Canvas.GetTop(K), K.ActualWidth, K.ActualHeight);
                if (ER.IntersectsWith(KR))
                {
                    return false;
                }
            }
            Canvas.SetLeft(E, X);
            Canvas.SetTop(E, Y);
            return true;
        }

        /// <summary>
        /// Reparents E onto this canvas if needed, then searches outward from TargetPosition. Step
        /// d tries +d and -d on X, then +d and -d on Y. For example, if (100,50) is blocked, the
        /// tries are (101,50), (99,50), (100,51), (100,49), then the same with a step of 2. The
        /// first free spot wins.
        /// </summary>
        private void Move(Point TargetPosition, ExpressionContainer E)
        {
            int SearchDistance = 1;

            // An item taken out of an expression slot is cleared from that slot and added to this
            // canvas. An item coming from another canvas is removed there first.
            if (E.ExpressionParent != null)
            {
                E.ExpressionParent.Child = null;
                E.CanvasParent = this;
                TheCanvas.Children.Add(E);
            }
            else if (E.CanvasParent != null && E.CanvasParent != this)
            {
                E.CanvasParent.TheCanvas.Children.Remove(E);
                E.CanvasParent = this;
                TheCanvas.Children.Add(E);
            }

            // E itself is left out so it does not collide with its own current position.
            List<ExpressionContainer> Children = new List<ExpressionContainer>();
            foreach (var c in TheCanvas.Children)
            {
                if (c is ExpressionContainer)
                {
                    ExpressionContainer K = (ExpressionContainer)c;
                    if (K != E)
                        Children.Add(K);
                }
            }
            if (TestAndMove(Children, E, TargetPosition.X, TargetPosition.Y))
                return;
            while (true)
            {
                if (TestAndMove(Children, E, TargetPosition.X + SearchDistance, TargetPosition.Y))
                    return;
                if (TestAndMove(Children, E, TargetPosition.X - SearchDistance, TargetPosition.Y))
                    return;
                if (TestAndMove(Children, E, TargetPosition.X, TargetPosition.Y + SearchDistance))
                    return;
                if (TestAndMove(Children, E, TargetPosition.X, TargetPosition.Y - SearchDistance))
                    return;
                SearchDistance++;
            }
        }

        /// <summary>
        /// Shared by enter, over and drop. The payload must carry a bool "Factory", a string
        /// "Expression", an ExpressionContainer "Object" and a Point "Position", which is the grab
        /// offset inside the dragged element. Any other payload gets DragDropEffects.None.
        /// </summary>
        private void PolygonFrame_DragCommon(DragEventArgs e, bool expandFactory)
        {
            object isFactoryObj = e.Data.GetData("Factory", false);
            object expr = e.Data.GetData("Expression", false);
            object obj = e.Data.GetData("Object", false);
            object ptr = e.Data.GetData("Position", false);
            if (isFactoryObj is bool && expr is String &&

                obj is ExpressionContainer &&
                ptr is Point)
            {
                bool isFactory = (bool)isFactoryObj;
                String Expression = (String)expr;
                ExpressionContainer EC = (ExpressionContainer)obj;
                Point p = (Point)ptr;

                ExpressionContainer C = EC;
                Point WhereInElement = p;
                Point where = e.GetPosition(TheCanvas);

                // A template creates a copy only on drop. During enter and over it just reports
                // the allowed effects.
                if (isFactory)
                {
                    // new instance
                    if (expandFactory)
                    {
                        ExpressionContainer NewEC = C.Item.Factory();
                        NewEC.CanvasParent = this;
                        TheCanvas.Children.Add(NewEC);
                         // The offset keeps the grab point under the pointer: with the pointer at
                         // (300,200) and a grab at (20,10), the new item sits at (280,190).
                         Canvas.SetLeft(NewEC, where.X - WhereInElement.X);
                        Canvas.SetTop(NewEC, where.Y - WhereInElement.Y);

                        // Grows the canvas if the new item extends past it; the bin is left where
                        // it is.
                        UserControl_SizeChanged_Common(false);
                    }
                }
                else
                {
                    // If the pointer is over any other top-level container, the drag is refused
                    // here. The item is not moved and the effect is None.
                    foreach (var c in TheCanvas.Children)
                    {
                        if (c is ExpressionContainer)
                        {
                            ExpressionContainer K = (ExpressionContainer)c;
                            if (K != C)
                            {
                                var X = K.InputHitTest(e.GetPosition(K));
                                if (X != null)
                                {
                                    e.Effects = DragDropEffects.None;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                    // Existing items are moved on every DragOver as well as on drop, so they
                    // follow the pointer live.
                    Move(new Point(where.X - WhereInElement.X, where.Y - WhereInElement.Y), C);
                }
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void PolygonFrame_DragEnter(object _sender, DragEventArgs e)
        {
            PolygonFrame_DragCommon(e, false);
        }

        private void PolygonFrame_DragOver(object _sender, DragEventArgs e)
        {
            PolygonFrame_DragCommon(e, false);
        }

        /// <summary>
        /// The leave event is only marked handled; no state is changed.
        /// </summary>
        private void PolygonFrame_DragLeave(object _sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void PolygonFrame_Drop(object sender, DragEventArgs e)
        {
            PolygonFrame_DragCommon(e, true);
        }


        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UserControl_SizeChanged_Common(true);
        }

        public void CheckCanvasSize()
        {
            UserControl_SizeChanged_Common(false);
        }

        /// <summary>
        /// Computes the canvas size. It starts from the control's own size and grows to reach the
        /// right and bottom edge of every item. When MoveRecycleBin is true, the bin is left out
        /// because it is placed at the corner afterwards.
        /// </summary>
        private void UserControl_SizeChanged_Common(bool MoveRecycleBin)
        {
            double MinWidth = ActualWidth;
            double MinHeight = ActualHeight;
            double ratio;
            bool extend = false;
            // A dimension below 1 (for example before layout) would give a zero or infinite ratio,
            // so 1 is used instead.
            if (MinWidth < 1 || MinHeight < 1)
                ratio = 1;
            else
                ratio = MinWidth / MinHeight;

            foreach (var c in TheCanvas.Children)
            {
                if (!MoveRecycleBin || c != RecycleBinContainer)
                {
                    UIElement r = c as UIElement;
                    if (r != null)
                    {
                        FrameworkElement e = c as FrameworkElement;
                        if (e != null)
                        {
                            UIElement Triangle = r;
                            FrameworkElement Expr = e;
                            // These use Width, Height and Canvas Left/Top. A value that is not set
                            // is NaN, which fails both comparisons, so that item does not extend
                            // the canvas.
                            double possiblex = Canvas.GetLeft(Triangle) + Expr.Width;
                            if (possiblex > MinWidth)
                            {
                                MinWidth = possiblex;
                                extend = true;
                            }
                            double possibley = Canvas.GetTop(Triangle) + Expr.Height;
                            if (possibley > MinHeight)
                            {
                                MinHeight = possibley;
                                extend = true;
                            }
                        }
                    }
                }
            }
            // Only after growing is the other dimension enlarged to keep the ratio. For a control
            // of 800x400 (ratio 2) with an item reaching x=1000, the size becomes 1000x500.
            if (extend)
            {
                if (MinWidth / ratio > MinHeight)
                    MinHeight = MinWidth / ratio;
                if (MinHeight * ratio > MinWidth)
                    MinWidth = MinHeight * ratio;
            }

            TheCanvas.Width = MinWidth;
            TheCanvas.Height = MinHeight;
            if (MoveRecycleBin)
            {
                // The bin is measured with unlimited space so that DesiredSize is valid before it
                // is placed flush with the bottom-right corner.
                RecycleBinContainer.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Canvas.SetLeft(RecycleBinContainer, TheCanvas.Width - RecycleBinContainer.DesiredSize.Width);
                Canvas.SetTop(RecycleBinContainer, TheCanvas.Height - RecycleBinContainer.DesiredSize.Height);
            }
        }

        /// <summary>
        /// Stacks loaded items down the left edge, 90 units apart, at x=2. A caller index of 2 puts
        /// the item at y=180.
        /// </summary>
        public void AddItem(ExpressionContainer EC, int AddedItemCounter)
        {
            EC.CanvasParent = this;
            TheCanvas.Children.Add(EC);
            Canvas.SetLeft(EC, 2);
            Canvas.SetTop(EC, 90 * AddedItemCounter++);
        }

        public void ClearItems()
        {
            // The containers are gathered first so that disposing them does not change
            // TheCanvas.Children while it is being enumerated. The bin is kept.
            List<ExpressionContainer> Temp = new List<ExpressionContainer>();
            foreach (var c in TheCanvas.Children)
            {
                if (c is ExpressionContainer)
                {
                    ExpressionContainer K = (ExpressionContainer)c;
                    if (K != RecycleBinContainer)
                        Temp.Add(K);
                }
            }
            foreach (ExpressionContainer c in Temp)
            {
                c.Dispose();
            }
            Temp.Clear();
        }

        private System.Windows.Threading.DispatcherTimer dispatcherTimer1 = null;

        /// <summary>
        /// The timer is created once and reused. Its TimeSpan(50000) is 5 ms, and it stops itself
        /// in TimerCallback once nothing moves.
        /// </summary>
        public void DragAndDropComplete()
        {
            if (dispatcherTimer1 == null)
                dispatcherTimer1 = new System.Windows.Threading.DispatcherTimer(new System.TimeSpan(50000), System.Windows.Threading.DispatcherPriority.Normal, TimerCallback, this.Dispatcher);
            dispatcherTimer1.Start();
        }

        /// <summary>
        /// One tick of the overlap relaxation. It makes up to three passes, with MinMove set to 1,
        /// 10 and then 30. A later pass runs only if the previous one moved something, so deeply
        /// overlapping items can move up to 3 pixels per tick. Each move is 1 pixel, so items
        /// separate visibly over many ticks.
        /// </summary>
        private void TimerCallback(object sender, EventArgs e)
        {
            bool ItemMoved = false;

            // The bin is also on TheCanvas, so it takes part like any other item.
            List<ExpressionContainer> Children = new List<ExpressionContainer>();
            foreach (var c in TheCanvas.Children)
            {
                if (c is ExpressionContainer)
                {
                    ExpressionContainer K = (ExpressionContainer)c;
                    Children.Add(K);
                }
            }

            // pass go back to start and proceed forward... 
            for (int pass = 1; pass <= 3; pass++)
            {
                int MinMove = 1;
                switch (pass)
                {
                    case 1:
                        MinMove = 1;
                        break;
                    case 2:
                        MinMove = 10;
                        break;
                    case 3:
                        MinMove = 30;
                        break;
                }
                // now make a pass through for everything that's on the canvas
                bool PassMoved = false;
                for (int a = 0; a < Children.Count(); a++)
                {
                    ExpressionContainer EC1 = Children[a];
                    // Items still being dragged are never pushed, and they are never used as
                    // obstacles.
                    if (!EC1.IsDragSource)
                    {
                        double Left1 = Canvas.GetLeft(EC1);
                        double Top1 = Canvas.GetTop(EC1);
                        // Nudges items near or past the top or left edge inward by 1 pixel. Pass 1
                        // acts below 2. Passes 2 and 3 act only below -7 and -27, which are
                        // off-canvas cases.
                        if (Left1 < 2 && Left1 < 3 - MinMove)
                        {
                            Canvas.SetLeft(EC1, ++Left1);
                            PassMoved = true;
                        }
                        if (Top1 < 2 && Top1 < 3 - MinMove)
                        {
                            Canvas.SetTop(EC1, ++Top1);
                            PassMoved = true;
                        }
                        // Each pair is compared once, with a 5-pixel margin around each box. Left1
                        // and Top1 are read before this loop, so several pair pushes in one pass
                        // all start from the same position.
                        for (int b = a + 1; b < Children.Count(); b++)
                        {
                            ExpressionContainer EC2 = Children[b];
                            if (!EC2.IsDragSource)
                            {
                                double Left2 = Canvas.GetLeft(EC2);
                                double Top2 = Canvas.GetTop(EC2);
                                // EC1's top-left corner lies inside EC2's box plus margin. dleft
                                // and dtop are how far EC1 must go to clear it right or down, and
                                // EC1 moves along the shorter one. For example, with EC2 at
                                // (100,100) and size 50x30, and EC1 at (120,110): dleft is 35 and
                                // dtop is 25. EC1 moves down if 25 > MinMove, which holds in
                                // passes 1 and 2.
                                if (Left1 >= Left2 && Left1 <= Left2 + EC2.ActualWidth + 5 && Top1 >= Top2 && Top1 <= Top2 + EC2.ActualHeight + 5)
                                {
                                    double dleft = Left2 + EC2.ActualWidth + 5 - Left1;
                                    double dtop = Top2 + EC2.ActualHeight + 5 - Top1;
                                    if (dleft > dtop)
                                    {
                                        if (dtop > MinMove)
                                        {
                                            Canvas.SetTop(EC1, Top1 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                    else
                                    {
                                        if (dleft > MinMove)
                                        {
                                            Canvas.SetLeft(EC1, Left1 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                }
                                else if (Left2 >= Left1 && Left2 <= Left1 + EC1.ActualWidth + 5 && Top2 >= Top1 && Top2 <= Top1 + EC1.ActualHeight + 5)
                                {
                                    // Mirror case: EC2's top-left corner is inside EC1's box, so
                                    // EC2 is the one pushed.
                                    double dleft = Left1 + EC1.ActualWidth + 5 - Left2;
                                    double dtop = Top1 + EC1.ActualHeight + 5 - Top2;
                                    if (dleft > dtop)
                                    {
                                        if (dtop > MinMove)
                                        {
                                            Canvas.SetTop(EC2, Top2 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                    else
                                    {
                                        if (dleft > MinMove)
                                        {
                                            Canvas.SetLeft(EC2, Left2 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                }
                                else if (Left1 >= Left2 && Left1 <= Left2 + EC2.ActualWidth + 5 &&
                                    Top1 + EC1.ActualHeight + 5 >= Top2 && Top1 + EC1.ActualHeight <= Top2 + EC2.ActualHeight + 5)
                                {
                                    // EC1's left edge lies within EC2's width span, and EC1's
                                    // bottom edge lies within EC2's height span plus margin. EC2
                                    // is pushed down by the remaining vertical overlap.
                                    double dtop = Top2 + EC2.ActualHeight + 5 - (Top1 + EC1.ActualHeight);
                                    if (dtop > MinMove)
                                    {
                                        Canvas.SetTop(EC2, Top2 + 1);
                                        PassMoved = true;
                                    }
                                }
                                else if (Left2 >= Left1 && Left2 <= Left1 + EC1.ActualWidth + 5 &&
                                     Top2 + EC2.ActualHeight + 5 >= Top1 && Top2 + EC2.ActualHeight <= Top1 + EC1.ActualHeight + 5)
                                {
                                    // Mirror of the previous case, with EC1 pushed down.
                                    double dtop = Top1 + EC1.ActualHeight + 5 - (Top2 + EC2.ActualHeight);
                                    if (dtop > MinMove)
                                    {
                                        Canvas.SetTop(EC1, Top1 + 1);
                                        PassMoved = true;
                                    }
                                }
                                else if (Left1 + EC1.ActualWidth + 5 >= Left2 && Left1 + EC1.ActualWidth <= Left2 + EC2.ActualWidth + 5 &&
                                     Top1 >= Top2 && Top1 <= Top2 + EC2.ActualHeight + 5)
                                {
                                    // EC1's right edge reaches into EC2's width span and EC1's top
                                    // lies within EC2's height span. If dleft is below dtop, EC2
                                    // shifts right when dtop exceeds MinMove. Otherwise EC1 shifts
                                    // down when dleft exceeds MinMove.
                                    double dleft = Left1 + EC1.ActualWidth + 5 - Left2;
                                    double dtop = Top2 + EC2.ActualHeight + 5 - Top1;
                                    if (dleft < dtop)
                                    {
                                        if (dtop > MinMove)
                                        {
                                            Canvas.SetLeft(EC2, Left2 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                    else if (dleft > MinMove)
                                    {
                                        Canvas.SetTop(EC1, Top1 + 1);
                                        PassMoved = true;
                                    }
                                }
                                else if (Left2 + EC2.ActualWidth + 5 >= Left1 && Left2 + EC2.ActualWidth <= Left1 + EC1.ActualWidth + 5 &&
                                     Top2 >= Top1 && Top2 <= Top1 + EC1.ActualHeight + 5)
                                {
                                    // Mirror of the previous case, with the roles of EC1 and EC2
                                    // swapped.
                                    double dleft = Left2 + EC2.ActualWidth + 5 - Left1;
                                    double dtop = Top1 + EC1.ActualHeight + 5 - Top2;
                                    if (dleft < dtop)
                                    {
                                        if (dtop > MinMove)
                                        {
                                            Canvas.SetLeft(EC1, Left1 + 1);
                                            PassMoved = true;
                                        }
                                    }
                                    else if (dleft > MinMove)
                                    {
                                        Canvas.SetTop(EC2, Top2 + 1);
                                        PassMoved = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // A pass that moves nothing ends the tick, so the larger thresholds are skipped.
                if (!PassMoved)
                    break;
                ItemMoved = true;
            }
            // A tick with no movement means the layout has settled, so the timer stops until the
            // next drag completes.
            if (!ItemMoved)
            {
                dispatcherTimer1.Stop();
                return;
            }
            // Moved items may now reach past the canvas edge, so the size is rechecked.
            CheckCanvasSize();
        }




        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Standard dispose pattern: disposedValue makes repeat calls do nothing. Both timers are
        /// stopped so their callbacks no longer run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (dispatcherTimer1 != null)
                    {
                        dispatcherTimer1.Stop();
                        dispatcherTimer1 = null;
                    }

                    if (dispatcherTimer2 != null)
                    {
                        dispatcherTimer2.Stop();
                        dispatcherTimer2 = null;
                    }
                    // Unlike ClearItems, this also disposes the bin. The list is built first so
                    // that disposal happens outside the enumeration of TheCanvas.Children.
                    List<ExpressionContainer> Temp = new List<ExpressionContainer>();
                    foreach (var c in TheCanvas.Children)
                    {
                        if (c is ExpressionContainer)
                        {
                            ExpressionContainer K = (ExpressionContainer)c;
                            Temp.Add(K);
                        }
                    }
                    for(int i = 0; i < Temp.Count(); i++)
                    {
                        Temp[i].Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
