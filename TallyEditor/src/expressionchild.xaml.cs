/*
 * A WPF slot control that holds at most one ExpressionContainer, builds that child from a
 * prefix-coded text form, draws a hexagonal frame sized around it, and shows the child's boolean
 * value as text. Assigning Child detaches any previous child, hooks the new one's size and
 * BooleanValue change events, and redraws the frame, so the layout and the label follow the child.
 * An empty slot accepts drags that carry a factory or an existing expression, while a filled slot
 * sets AllowDrop false and turns drags away. With IsRecycleBin set, the slot disposes dropped
 * expressions instead of adopting them. CreateFactories turns a space-separated token list into
 * palette entries for such drags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for ExpressionChild.xaml
    /// </summary>

    public partial class ExpressionChild : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised by the Child setter so bindings see the new child.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Inset of the child on the canvas; the canvas is twice this larger than the child in each
        /// direction.
        /// </summary>
        private const int BorderPxChild = 4;
        /// <summary>
        /// Stroke thickness of the grey outline drawn only while the slot is empty.
        /// </summary>
        private const int BorderPxNoChild = 3;

        /// <summary>
        /// Maps each space-separated token to a factory container, in token order. Unknown tokens
        /// are skipped, and a repeated token yields a repeated entry. G, M, L, C and S add nothing
        /// when the object they need is null, so "| &amp; G" with null GPIOs yields only the Or and
        /// And factories.
        /// </summary>
        public static List<ExpressionContainer> CreateFactories(string SupportsTokens, IGPIOs GPIOs, CaldaDor.Matrix Matrix, CaldaDor.IInputPorts? inputPorts)
        {
            List<ExpressionContainer> list = new();
            foreach (string x in SupportsTokens.Split(SplitterCharsSpace, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (x)
                {
                    case "|":
                        list.Add(Or.CreateFactory());
                        break;
                    case "&":
                        list.Add(And.CreateFactory());
                        break;
                    case "!":
                        list.Add(Not.CreateFactory());
                        break;
                    case "G":
                        // G also needs GPIO_GPI_State, whereas C and S check only GPIOs itself.
                        if (GPIOs!=null && GPIOs.GPIO_GPI_State != null)
                        {
                            list.Add(GPI.CreateFactory(GPIOs));
                        }
                        break;
                    case "M":
                        if (Matrix != null)
                        {
                            list.Add(MatrixIs.CreateFactory(Matrix));
                        }
                        break;
                    case "L":
                        if (inputPorts != null)
                        {                            
                            list.Add(LOS.CreateFactory(inputPorts));
                        }

                        break;
                    case "C":
                        if (GPIOs != null)
                        {
                            list.Add(TSL_Client.CreateFactory(GPIOs));
                        }
                        break;

                    case "S":
                        if (GPIOs != null)
                        {
                            list.Add(TSL_Server.CreateFactory(GPIOs));
                        }
                        break;

                }

            }
            return list;
        }

        private bool _ShowStatus = true;

        public bool IsRecycleBin { get; set; }

        public ExpressionChild()
        {
            InitializeComponent();
            UpdatePolygonEmpty();
            UpdateBooleanValue();
        }

        /// <summary>
        /// Dispatches on a two-character prefix such as "&amp;(" plus a trailing ")". It passes the
        /// inner text, Substring(2, Length-3), to that type's NewExpression along with the
        /// dependencies it takes. For example, "!(True)" (7 chars) gives the inner text "True".
        /// Empty input returns and leaves Child unchanged.
        /// </summary>
        public void ParseString(string Input, IGPIOs G, CaldaDor.Matrix M, CaldaDor.IInputPorts I)
        {
            if (Input == ""){ return; }


            // The minimum lengths differ by prefix. "!(" only needs more than 2 chars, so "!()"
            // passes an empty inner string, while M and C need more than 5.
            if (Input.Count() > 3 && Input.Substring(0, 2) == "|(" && Input.EndsWith(")"))
            {
                Child = Or.NewExpression(Input.Substring(2, Input.Count() - 3),G,M,I);
            }
            else if (Input.Count() > 3 && Input.Substring(0, 2) == "&(" && Input.EndsWith(")"))
            {
                Child = And.NewExpression(Input.Substring(2, Input.Count()-3), G, M, I);
            }
            else if (Input.Count() > 2 && Input.Substring(0, 2) == "!(" && Input.EndsWith(")"))
            {
                Child = Not.NewExpression(Input.Substring(2, Input.Count()-3), G, M, I);
            }
            else if (Input.Count() > 3 && Input.Substring(0, 2) == "G(" && Input.EndsWith(")"))
            {
                Child = GPI.NewExpression(Input.Substring(2, Input.Count()-3), G);
            }
            else if (Input.Count() > 5 && Input.Substring(0, 2) == "M(" && Input.EndsWith(")"))
            {
                Child = MatrixIs.NewExpression(Input.Substring(2, Input.Count() - 3), M);
            }
            else if (Input.Count() > 3 && Input.Substring(0, 2) == "L(" && Input.EndsWith(")"))
            {
                Child = LOS.NewExpression(Input.Substring(2, Input.Count() - 3), I);
            }
            else if (Input.Count() > 5 && Input.Substring(0, 2) == "C(" && Input.EndsWith(")"))
            {
                Child = TSL_Client.NewExpression(Input.Substring(2, Input.Count() - 3), G);
            }
            else if (Input.Count() > 3 && Input.Substring(0, 2) == "S(" && Input.EndsWith(")"))
            {
                Child = TSL_Server.NewExpression(Input.Substring(2, Input.Count() - 3), G);
            }
            else if (Input == "False")
            {
                Child = Open.NewExpression();
            }
            else if (Input == "True")
            {
                Child = Close.NewExpression();
            }
            else
            {
                _ = new Exception("Parse error: " + Input);
            }
        }

        static char[] SplitterCharsSpace = new char[] { ' ' };

        /// <summary>
        /// Splits at the first comma outside parentheses, copying the parentheses themselves. For
        /// example, "G(1),|(a,b)" gives part1 "G(1)" and part2 "|(a,b)", because the inner comma
        /// sits at depth 1 and is copied. With no top-level comma, part2 stays empty.
        /// </summary>
        internal static void Parse_Divide_Arguments(string Input, out string part1, out string part2)
        {
            bool bPart2 = false;
            part1 = "";
            part2 = "";
            int depth = 0;

            foreach (char c in Input)
            {
                if (c == '(')
                {
                    ++depth;
                }
                else if (c == ')')
                {
                    --depth;
                }
                else if (c == ',' && depth == 0)
                {
                    // A second top-level comma means more than two arguments, which is rejected.
                    if (bPart2) { throw new Exception("Unexpected ,"); }
                    bPart2 = true;
                    continue;
                }

                if (bPart2)
                {
                    part2 += c.ToString();
                }
                else
                {
                    part1 += c.ToString();
                }
            }
        }

        private ExpressionContainer? _Child = null;

        public ExpressionContainer? Child
        {
            get
            {
                return _Child;
            }
            set
            {
                // Reassigning the same instance returns early, so event handlers are never
                // subscribed twice.
                if (Child == value)
                {
                    return;
                }

                // The old child is unhooked, loses its parent and leaves the canvas, but it is not
                // disposed, so it can be re-homed elsewhere.
                if (_Child != null)
                {
                    _Child.Item.PropertyChanged -= Item_PropertyChanged;

                    _Child.ExpressionParent = null;
                    _Child.SizeChanged -= Child_SizeChanged;
                    CanvasContainer.Children.Remove(_Child);
                    _Child = null;
                }

                _Child = value;

                if (_Child != null)
                {
                    // The incoming child is expected to be detached already. The drop handler does
                    // this by setting the previous parent's Child to null, which clears
                    // ExpressionParent above.
                    if (_Child.ExpressionParent != null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    _Child.ExpressionParent = this;
                    _Child.SizeChanged += Child_SizeChanged;

                    CanvasContainer.Children.Add(_Child);
                    // Left is set by UpdatePolygon, which runs next.
                    Canvas.SetTop(_Child, BorderPxChild); // no need for Left, will adjust

                    // Mirrors the unsubscribe above, so only the current child's BooleanValue
                    // changes refresh the label.
                    _Child.Item.PropertyChanged += Item_PropertyChanged;

                    UpdatePolygon();
                }
                else
                {
                    UpdatePolygonEmpty();
                }

                // Runs for both branches, so a cleared slot shows "(undefined)" again.
                UpdateBooleanValue();

                NotifyPropertyChanged(nameof(Child));

            }
        }

        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the child's item are ignored.
            if (e.PropertyName == nameof(IBooleanExpression.BooleanValue))
            {
                UpdateBooleanValue();
            }
        }


        public bool ShowStatus
        {
            get
            {
                return _ShowStatus;
            }
            // Hidden rather than Collapsed keeps the label's layout space, so the surrounding
            // layout does not shift.
            set
            {
                if (_ShowStatus == value) { return; }
                _ShowStatus = value;
                if (_ShowStatus)
                {
                    BooleanLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    BooleanLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        private void UpdateBooleanValue()
        {
            // The empty-slot text, also set by the constructor.
            if (_Child == null)
            {
                BooleanLabel.Text = "(undefined)";
                return;
            }

            BooleanLabel.Text = _Child.Item.BooleanValue ? "True" : "False";
        }

        /// <summary>
        /// Start of the ancestor walk in DropOk through ExpressionParentsContainer.
        /// </summary>
        public ExpressionContainer? Owner { get; set; }

        /// <summary>
        /// The frame is recomputed whenever the child's rendered size changes.
        /// </summary>
        private void Child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePolygon();
        }

        /// <summary>
        /// Requires a non-null _Child. The canvas is the child plus 4 px on each side. A 100x30
        /// child gives a 108x38 canvas, HalfWidth 15, and points (15,0), (0,19), (15,37), (92,37),
        /// (107,19), (92,0): a bar with pointed ends.
        /// </summary>
        private void UpdatePolygon()
        {
            CanvasContainer.MinHeight = CanvasContainer.MaxHeight = CanvasContainer.Height = _Child.ActualHeight + BorderPxChild*2;
            CanvasContainer.MinWidth = CanvasContainer.MaxWidth = CanvasContainer.Width = _Child.ActualWidth + BorderPxChild*2;

            PolygonFrame.Fill = Brushes.Black;
            PolygonFrame.Stroke = null;

            Canvas.SetLeft(_Child, BorderPxChild);

            PointCollection PointList = new();
            // Half the child's height, not width; it sets how far each pointed end reaches inward.
            double HalfWidth = _Child.ActualHeight / 2;

            PointList.Add(new Point(HalfWidth, 0));
            PointList.Add(new Point(0, CanvasContainer.Height / 2));
            PointList.Add(new Point(HalfWidth, CanvasContainer.Height - 1));
            // The -1 keeps the right and bottom edges inside the canvas.
            PointList.Add(new Point(CanvasContainer.Width - HalfWidth - 1, CanvasContainer.Height - 1));
            PointList.Add(new Point(CanvasContainer.Width - 1, CanvasContainer.Height / 2));
            PointList.Add(new Point(CanvasContainer.Width - HalfWidth - 1, 0));

            PolygonFrame.Points = PointList;

            // A filled slot refuses drops; the drag handlers return early when AllowDrop is false.
            AllowDrop = false;
        }

        /// <summary>
        /// Fixed 30x50 canvas (8+22 by 8+42) with HalfWidth 15, giving points (15,0), (0,15),
        /// (15,29), (34,29), (49,15), (34,0).
        /// </summary>
        private void UpdatePolygonEmpty()
        {
            CanvasContainer.MinHeight = CanvasContainer.MaxHeight = CanvasContainer.Height = BorderPxChild * 2 + 22;
            CanvasContainer.MinWidth = CanvasContainer.MaxWidth = CanvasContainer.Width = BorderPxChild * 2 + 42;


            PolygonFrame.Fill = Brushes.Black;
            // The grey outline marks the slot as an open drop target.
            PolygonFrame.Stroke = Brushes.DarkGray;
            PolygonFrame.StrokeThickness = BorderPxNoChild;

            PointCollection PointList = new();
            double HalfWidth = 15;

            PointList.Add(new Point(HalfWidth, 0));
            PointList.Add(new Point(0, CanvasContainer.Height / 2));
            PointList.Add(new Point(HalfWidth, CanvasContainer.Height - 1));
            PointList.Add(new Point(CanvasContainer.Width - HalfWidth - 1, CanvasContainer.Height - 1));
            PointList.Add(new Point(CanvasContainer.Width - 1, CanvasContainer.Height / 2));
            PointList.Add(new Point(CanvasContainer.Width - HalfWidth - 1, 0));

            PolygonFrame.Points = PointList;
            AllowDrop = true;
        }

        public void PolygonFrame_DragEnter(object _sender, DragEventArgs e)
        {
            PolygonFrame_DragDropCommon(e, false);
        }

        /// <summary>
        /// Walks from Owner up through ExpressionParentsContainer and rejects a target that is this
        /// slot's own ancestor, which would nest an expression inside itself. The recycle-bin and
        /// target-only checks sit inside the loop, so with a null Owner the loop never runs and
        /// every target is accepted.
        /// </summary>
        private bool DropOk(ExpressionContainer Target)
        {
            for (ExpressionContainer? n = Owner; n != null; n = n.ExpressionParentsContainer)
            {
                // The recycle bin refuses expressions marked CanNotBeDeleted.
                if (IsRecycleBin && Target.CanNotBeDeleted) { return false; }
                if (Target.Item.IsTargetOnly) { return false; }
                if (n == Target) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Shared by enter, over and drop; expandFactory is true only for the drop. A drag must
        /// carry a bool under "Factory", a string under "Expression" and the ExpressionContainer
        /// under "Object". Enter and over only highlight the frame blue, except when an existing
        /// expression is moved into a normal slot.
        /// </summary>
        private void PolygonFrame_DragDropCommon(DragEventArgs e, bool expandFactory)
        {
            object o1 = e.Data.GetData("Factory", false);
            object o2 = e.Data.GetData("Expression", false);
            object o3 = e.Data.GetData("Object", false);

            // This returns before setting Effects, unlike the rejection path at the end.
            if (AllowDrop == false)
            {
                return; // olddrag leave happens immediately 
            }

            if (o1 is bool)
            {
                bool bFactory = (bool)o1;

                if (o2 is string)
                {
                    if (o3 is ExpressionContainer expression)
                    {
                        if (DropOk(expression))
                        {
                            if (bFactory)
                            {
                                if (!IsRecycleBin)
                                {
                                    // A factory entry only makes a fresh expression on drop;
                                    // hovering just highlights the frame. The recycle bin ignores
                                    // factories but still reports the drag as accepted.
                                    if (expandFactory)
                                    {
                                        Child = expression.Item.Factory();
                                    }
                                    else
                                    {
                                        PolygonFrame.Fill = Brushes.Blue;
                                    }
                                }
                            }
                            else
                            {
                                if (IsRecycleBin)
                                {
                                    // The dropped expression is disposed, and the frame goes back
                                    // to black from the hover highlight.
                                    if (expandFactory)
                                    {
                                        expression.Dispose();
                                        PolygonFrame.Fill = Brushes.Black;
                                    }
                                    else
                                    {
                                        PolygonFrame.Fill = Brushes.Blue;
                                    }
                                }
                                else
                                {
                                    // This move runs on enter and over as well as on drop. The
                                    // expression is detached from its previous slot or free canvas
                                    // and then adopted. The slot then fills and sets AllowDrop
                                    // false, so later events for it return early.
                                    if (expression.ExpressionParent != null)
                                    {
                                        expression.ExpressionParent.Child = null;
                                    }
                                    else if (expression.CanvasParent != null)
                                    {
                                        expression.CanvasParent.TheCanvas.Children.Remove(expression);
                                        expression.CanvasParent = null;
                                    }
                                    Child = expression;
                                }
                            }

                            // Accepted drags report both Move and Copy; the source decides which
                            // applies.
                            e.Effects = DragDropEffects.Move | DragDropEffects.Copy;
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
            // Any drag that lacks one of the three data formats, or that fails DropOk, is marked
            // as not droppable.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        public void PolygonFrame_DragOver(object _sender, DragEventArgs e)
        {
            PolygonFrame_DragDropCommon(e, false);
        }

        public void PolygonFrame_DragLeave(object _sender, DragEventArgs e)
        {
            // A slot filled during hover must keep its black filled frame, so leave does nothing
            // there.
            if (AllowDrop == false)
            {
                return; // olddrag leave happens immediately 
            }
            // Removes the blue hover highlight set by enter and over.
            PolygonFrame.Fill = Brushes.Black;
            e.Handled = true;
        }
        public void PolygonFrame_Drop(object sender, DragEventArgs e)
        {
            PolygonFrame_DragDropCommon(e, true);
        }

        /// <summary>
        /// Disposes the current child, if any; Child is not reassigned here.
        /// </summary>
        public void Clear()
        {
            if (_Child!=null)
            {
                _Child.Dispose();
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Set after the first Dispose call, so later calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Only the disposing path releases the child, through Clear.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Clear();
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
