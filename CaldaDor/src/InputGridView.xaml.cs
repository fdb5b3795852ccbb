/*
 * Shows one grid row per input port of an IInputPorts source, up to 32 rows. Each row has a
 * read-only name, an editable custom label, views for external and internal equalizer and
 * reclocker and an analyzer, and a destination picker when a matrix is present. The constructor
 * builds every row's controls once, collapsed. Assigning InputPorts subscribes to the source and
 * its port collection, and each collection change refills the rows in ascending port Id order and
 * rebuilds InputHeadersLookup, the port-to-row map the other methods read. UpdateColums applies
 * the capability flags to columns, and IgnoreChanges mutes the label handlers during refills.
 */
using static CaldaDor.Matrix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaldaDor
{
    /// <summary>
    /// Interaction logic for InputGridView.xaml
    /// </summary>
    public partial class InputGridView : UserControl
    {
        /// <summary>
        /// Maps each shown port to its 0-based row index; the grid row is one higher. It is rebuilt
        /// from scratch on every collection change. A label's Tag is non-null only while its port
        /// has an entry here, which lets the edit handlers index this map without a check.
        /// </summary>
        private readonly Dictionary<InputPort, int> InputHeadersLookup = new Dictionary<InputPort, int>();
        /// <summary>
        /// Ports whose PropertyChanged this view has hooked, so each is hooked once and only hooked
        /// ports are unhooked. Its count also gates the rebuild: when it is empty, no rows are
        /// filled.
        /// </summary>
        private readonly List<InputPort> InputSignalTracker = new List<InputPort>();

        /// <summary>
        /// Number of prebuilt rows. Every per-row array below has this length and the rebuild
        /// indexes them by row, so the source is expected to hold at most this many ports.
        /// </summary>
        private const int MaxInputs = 32;

        /// <summary>
        /// Set while the rebuild writes texts and items, so the TextChanged, KeyUp and focus
        /// handlers do nothing and these writes are not taken as user edits.
        /// </summary>
        private bool IgnoreChanges = false;

        private readonly Border[] BackgroundBorders = new Border[MaxInputs];
        private readonly TextBlock[] Names = new TextBlock[MaxInputs];
        private readonly TextBox[] Labels = new TextBox[MaxInputs];
        /// <summary>
        /// Dirty flag per row. TextChanged sets it when the user types; a commit or a rewrite from
        /// the port clears it. A commit writes only when it is set.
        /// </summary>
        private readonly bool[] LabelChanged = new bool[MaxInputs];
        private readonly HardwareTypeInstanceView[] ExtEQs = new HardwareTypeInstanceView[MaxInputs];
        private readonly HardwareTypeInstanceView[] ExtRCs = new HardwareTypeInstanceView[MaxInputs];
        private readonly HardwareTypeInstanceView[] IntEQs = new HardwareTypeInstanceView[MaxInputs];
        private readonly HardwareTypeInstanceView[] IntRCs = new HardwareTypeInstanceView[MaxInputs];
        private readonly HardwareTypeInstanceView[] Analyzers = new HardwareTypeInstanceView[MaxInputs];
        private readonly InputPortSignalSourceView[] Destinations = new InputPortSignalSourceView[MaxInputs];

        /// <summary>
        /// Creates the controls for all 32 rows once, each collapsed and unbound; later work only
        /// rebinds them and shows or hides them, never adds or removes controls.
        /// </summary>
        public InputGridView()
        {
            InitializeComponent();

            // One auto-height row per input. Grid row 0 holds the headers, so input row r sits at
            // grid row r + 1.
            for (int row = 0 ; row < MaxInputs ; row++)
            {
                RowDefinition rowDef = new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) };
                mainGrid.RowDefinitions.Add(rowDef);
            }

            // Looked up with 'as', so a missing resource gives a null style rather than an
            // exception.
            System.Windows.Style stlDf = System.Windows.Application.Current.Resources["theDefaultBorderStyle"] as System.Windows.Style;
            System.Windows.Style stlAl = System.Windows.Application.Current.Resources["theAlternateBorderStyle"] as System.Windows.Style;

            for (int row = 0 ; row < MaxInputs ; row++)
            {
                // Odd rows take the default style and even rows the alternate one, which gives
                // striped rows. The border spans all 13 columns and is added before the row's
                // other controls, so it draws beneath them.
                BackgroundBorders[row] = new Border{ Style = (row % 2 == 1) ? stlDf : stlAl };
                mainGrid.Children.Add(BackgroundBorders[row]);
                Grid.SetColumn(BackgroundBorders[row], 0);
                Grid.SetColumnSpan(BackgroundBorders[row], 13);
                Grid.SetRow(BackgroundBorders[row], row + 1);  // +1 to allow for headers

                Names[row] = new TextBlock
                {
                    Name                = "Name_" + row.ToString(),
                    Foreground          = System.Windows.Application.Current.Resources["TextBrush"] as System.Windows.Media.Brush,
                    Padding             = new System.Windows.Thickness(2, 1, 3, 1),
                    VerticalAlignment   = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Visibility          = System.Windows.Visibility.Collapsed
                };
                mainGrid.Children.Add(Names[row]);
                Grid.SetColumn(Names[row], 0);
                Grid.SetRow(Names[row], row + 1);  // +1 to allow for headers

                Labels[row] = new TextBox
                {
                    Name                = "Label_" + row.ToString(),
                    Width               = 150,  // Pixels 
                    Padding             = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalAlignment   = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Visibility          = System.Windows.Visibility.Collapsed,
                };
                // Both focus events commit the label; the second call finds the dirty flag already
                // cleared and writes nothing.
                Labels[row].LostFocus += InputGridView_LostFocus;
                Labels[row].LostKeyboardFocus += InputGridView_LostKeyboardFocus;
                Labels[row].TextChanged += InputGridView_TextChanged;
                Labels[row].KeyUp += InputGridView_KeyUp;
                Labels[row].ToolTip = "Add \\ to the name to make a group";
                mainGrid.Children.Add(Labels[row]);
                Grid.SetColumn(Labels[row], 1);
                Grid.SetRow(Labels[row], row + 1);  // +1 to allow for headers

                ExtEQs[row] = new HardwareTypeInstanceView
                {
                    Name                        = "ExtEQs_" + row.ToString(),
                    Padding                     = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalContentAlignment    = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Stretch,
                    Visibility                  = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(ExtEQs[row]);
                // Data controls use the even columns 2 to 12; columns 3, 5, 7, 9 and 11 get no
                // control here.
                Grid.SetColumn(ExtEQs[row], 2);
                Grid.SetRow(ExtEQs[row], row + 1);  // +1 to allow for headers

                ExtRCs[row] = new HardwareTypeInstanceView
                {
                    Name                        = "ExtRCs_" + row.ToString(),
                    Padding                     = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalContentAlignment    = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Stretch,
                    Visibility                  = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(ExtRCs[row]);
                Grid.SetColumn(ExtRCs[row], 4);
                Grid.SetRow(ExtRCs[row], row + 1);  // +1 to allow for headers

                IntEQs[row] = new HardwareTypeInstanceView
                {
                    Name                        = "IntEQs_" + row.ToString(),
                    Padding                     = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalContentAlignment    = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Stretch,
                    Visibility                  = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(IntEQs[row]);
                Grid.SetColumn(IntEQs[row], 6);
                Grid.SetRow(IntEQs[row], row + 1);  // +1 to allow for headers

                IntRCs[row] = new HardwareTypeInstanceView
                {
                    Name                        = "IntEQs_" + row.ToString(),
                    Padding                     = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalContentAlignment    = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Stretch,
                    Visibility                  = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(IntRCs[row]);
                Grid.SetColumn(IntRCs[row], 8);
                Grid.SetRow(IntRCs[row], row + 1);  // +1 to allow for headers

                Analyzers[row] = new HardwareTypeInstanceView
                {
                    Name                        = "Analyzers_" + row.ToString(),
                    Padding                     = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalContentAlignment    = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Stretch,
                    Visibility                  = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(Analyzers[row]);
                Grid.SetColumn(Analyzers[row], 10);
                Grid.SetRow(Analyzers[row], row + 1);  // +1 to allow for headers

                Destinations[row] = new InputPortSignalSourceView
                {
                    Name                = "InputPort_Destinations_" + row.ToString(),
                    Width               = 140,  // Pixels 
                    Padding             = new System.Windows.Thickness(0, 1, 0, 1),
                    VerticalAlignment   = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Visibility          = System.Windows.Visibility.Collapsed,
                };
                mainGrid.Children.Add(Destinations[row]);
                Grid.SetColumn(Destinations[row], 12);
                Grid.SetRow(Destinations[row], row + 1);  // +1 to allow for headers
            }

            // _InputPorts is still null at this point, so this returns at once; column visibility
            // is first applied when InputPorts is assigned.
            UpdateColums();
        }

        /// <summary>
        /// Shows or hides one column's per-row controls. When enabled, element i shows only if some
        /// port currently occupies row i (ContainsValue scans the map), so unused rows stay
        /// collapsed. When disabled, every element collapses. The caller sets the header.
        /// </summary>
        private void UpdateColumn(System.Windows.UIElement[] ar, bool en)
        {
            if (en)
            {
                for (int i = 0 ; i < ar.Count() ; i++)
                {
                    ar[i].Visibility = InputHeadersLookup.ContainsValue(i) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                for (int i = 0 ; i < ar.Count() ; i++)
                {
                    ar[i].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Applies the source's capability flags to each header and its column; without a source it
        /// changes nothing.
        /// </summary>
        private void UpdateColums()
        {
            if (_InputPorts == null)
            { return; }

            HeadExtEq.Visibility        = _InputPorts.HaveInputExtEq    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(ExtEQs, _InputPorts.HaveInputExtEq);
            HeadExtRc.Visibility        = _InputPorts.HaveInputExtRc    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(ExtRCs, _InputPorts.HaveInputExtRc);
            HeadIntEq.Visibility        = _InputPorts.HaveInputIntEq    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(IntEQs, _InputPorts.HaveInputIntEq);
            HeadIntRC.Visibility        = _InputPorts.HaveInputIntRc    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(IntRCs, _InputPorts.HaveInputIntRc);
            HeadAnalyzer.Visibility     = _InputPorts.HaveInputAnalyzer ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(Analyzers, _InputPorts.HaveInputAnalyzer);
            HeadMatrix.Visibility       = _InputPorts.HaveMatrix        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpdateColumn(Destinations, _InputPorts.HaveMatrix);

            // Special for matrix only with no partner
            if (!(_InputPorts.HaveInputExtEq || _InputPorts.HaveInputExtRc || _InputPorts.HaveInputIntEq || _InputPorts.HaveInputIntRc || _InputPorts.HaveInputAnalyzer))
            {
                // The check ignores HaveMatrix. A source with only HaveMatrix true therefore ends
                // with both the ExtEq and matrix columns visible, and a source with every flag
                // false shows the ExtEq column alone.
                HeadExtEq.Visibility = System.Windows.Visibility.Visible;
                UpdateColumn(ExtEQs, true);
            }
        }

        /// <summary>
        /// Refreshes the columns only for the five per-input hardware flags; any other property
        /// name, HaveMatrix included, is ignored here.
        /// </summary>
        private void MatrixChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInputPorts.HaveInputExtEq) || e.PropertyName == nameof(IInputPorts.HaveInputExtRc) || e.PropertyName == nameof(IInputPorts.HaveInputIntEq) || e.PropertyName == nameof(IInputPorts.HaveInputIntRc) || e.PropertyName == nameof(IInputPorts.HaveInputAnalyzer))
            {
                UpdateColums();
            }
        }

        /// <summary>
        /// Current source. It is null until InputPorts is assigned, and UpdateColums returns early
        /// while it is null.
        /// </summary>
        private IInputPorts _InputPorts;
        /// <summary>
        /// Write-only. A new source replaces the old one only after the old one is fully detached:
        /// its handlers are removed, the rows cleared and its subscription turned off. Assigning
        /// the same instance does nothing; assigning null leaves an empty grid.
        /// </summary>
        public IInputPorts InputPorts
        {
            set
            {
                if (_InputPorts == value)
                { return; }

                if (_InputPorts != null)
                {
                    _InputPorts.PropertyChanged -= MatrixChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_InputPorts.InputPorts).CollectionChanged -= InputPorts_CollectionChanged;
                    // A synthetic Remove of all current ports unhooks each tracked port and
                    // empties the tracker; with the tracker empty, the rebuild fills no rows and
                    // collapses all 32.
                    InputPorts_CollectionChanged(_InputPorts.InputPorts, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, _InputPorts.InputPorts.ToList()));
                    _InputPorts.SetSubscription(this, false, false);
                }

                _InputPorts = value;

                if (_InputPorts != null)
                {
                    _InputPorts.PropertyChanged += MatrixChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)_InputPorts.InputPorts).CollectionChanged += InputPorts_CollectionChanged;
                    // A synthetic Add of every port hooks each one and fills the rows, so the grid
                    // matches the source without waiting for a real collection event.
                    InputPorts_CollectionChanged(_InputPorts.InputPorts, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _InputPorts.InputPorts.ToList()));
                    // The subscription starts out matching the control's current visibility;
                    // UserControl_IsVisibleChanged keeps it in step afterwards.
                    _InputPorts.SetSubscription(this, IsVisible, false);
                }

                // Runs after the rows are filled, because UpdateColumn shows a row's control only
                // when InputHeadersLookup has an entry for that row.
                UpdateColums();
            }
        }

        /// <summary>
        /// Keeps the per-port subscriptions in step with the collection, then rebuilds every row
        /// from the source's full collection, not from the event's items. Only Add and Remove touch
        /// subscriptions. For other actions such as Reset, Replace or Move, the tracker is left as
        /// it is and the rows are still rebuilt.
        /// </summary>
        private void InputPorts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (InputPort p in e.OldItems)
                {
                    if (InputSignalTracker.Contains(p))
                    {
                        p.PropertyChanged -= InputPort_PropertyChanged;
                        InputSignalTracker.Remove(p);
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (InputPort p in e.NewItems)
                {
                    // The Contains check keeps a port from being hooked twice, which would deliver
                    // each of its changes twice.
                    if (!InputSignalTracker.Contains(p))
                    {
                        p.PropertyChanged += InputPort_PropertyChanged;
                        InputSignalTracker.Add(p);
                    }
                }
            }

            // The SortedList orders rows by ascending Id whatever the collection order: ports with
            // Ids 7, 2 and 5 fill rows 0, 1 and 2 as 2, 5, 7. SortedList.Add throws
            // ArgumentException if two ports share an Id.
            SortedList<uint, InputPort> inputs = new SortedList<uint, InputPort>();
            if (InputSignalTracker.Count() != 0)
            {
                foreach (InputPort port in _InputPorts.InputPorts)
                {
                    inputs.Add(port.Id, port);
                }
            }

            // Stays set until the end of the method, so the label writes below neither mark rows
            // dirty nor trigger commits.
            IgnoreChanges = true;

            // Need to update the headers to check if we need to show the boxes ...
            InputHeadersLookup.Clear();

            int row = 0;
            foreach (KeyValuePair<uint, InputPort> kvp in inputs)
            {
                var inp = kvp.Value;

                InputHeadersLookup.Add(inp, row);
                Names[row].Text = inp.Name;
                ExtEQs[row].Item = inp.ExtEqualizer;
                ExtRCs[row].Item = inp.ExtReclocker;
                IntEQs[row].Item = inp.IntEqualizer;
                IntRCs[row].Item = inp.IntReclocker;
                Analyzers[row].Item = inp.Analyzer;
                if (_InputPorts.HaveMatrix)
                {
                    Destinations[row].SetItems(inp, _InputPorts.OutputPorts);
                }
                else
                {
                    // Without a matrix, the destination picker is given no items.
                    Destinations[row].SetItems(null, null);
                }

                // The label is reset to the stored name and marked clean, so the rebuild discards
                // any uncommitted typing in this row.
                LabelChanged[row] = false;
                // Tag links the text box to its port; the edit handlers read the port from here.
                Labels[row].Tag = inp;
                Labels[row].Text = inp.Customname;

                Names[row].Visibility   = System.Windows.Visibility.Visible;
                Labels[row].Visibility  = System.Windows.Visibility.Visible;

                // These steps only show controls whose flag is on. When a flag is off, the control
                // keeps its previous visibility, and UpdateColums settles it.
                if (_InputPorts.HaveInputExtEq)
                {
                    ExtEQs[row].Visibility = System.Windows.Visibility.Visible;
                }

                if (_InputPorts.HaveInputExtRc)
                {
                    ExtRCs[row].Visibility = System.Windows.Visibility.Visible;
                }

                if (_InputPorts.HaveInputIntEq)
                {
                    IntEQs[row].Visibility = System.Windows.Visibility.Visible;
                }

                if (_InputPorts.HaveInputIntRc)
                {
                    IntRCs[row].Visibility = System.Windows.Visibility.Visible;
                }

                if (_InputPorts.HaveInputAnalyzer)
                {
                    Analyzers[row].Visibility = System.Windows.Visibility.Visible;
                }

                if (_InputPorts.HaveMatrix)
                {
                    Destinations[row].Visibility = System.Windows.Visibility.Visible;
                }

                row = row + 1;
            }

            // Rows past the last port are unbound and collapsed. The label text is not cleared,
            // but with a null Tag the edit handlers ignore that box.
            for (; row < MaxInputs ; row++)
            {
                Names[row].Text = "";
                Labels[row].Tag = null;
                ExtEQs[row].Item = null;
                ExtRCs[row].Item = null;
                IntEQs[row].Item = null;
                IntRCs[row].Item = null;
                Analyzers[row].Item = null;
                Destinations[row].SetItems(null, null);

                Names[row].Visibility       = System.Windows.Visibility.Collapsed;
                Labels[row].Visibility      = System.Windows.Visibility.Collapsed;
                ExtEQs[row].Visibility      = System.Windows.Visibility.Collapsed;
                ExtRCs[row].Visibility      = System.Windows.Visibility.Collapsed;
                IntEQs[row].Visibility      = System.Windows.Visibility.Collapsed;
                IntRCs[row].Visibility      = System.Windows.Visibility.Collapsed;
                Analyzers[row].Visibility   = System.Windows.Visibility.Collapsed;
                Destinations[row].Visibility = System.Windows.Visibility.Collapsed;
            }

            IgnoreChanges = false;
        }

        /// <summary>
        /// Escape restores the stored name and Return commits. The restore writes Text while
        /// IgnoreChanges is false, so TextChanged marks the row dirty and a later focus loss writes
        /// the same name back.
        /// </summary>
        private void InputGridView_KeyUp(object sender, KeyEventArgs e)
        {
            if (IgnoreChanges)
            { return; }
            TextBox tb = (TextBox)sender;
            InputPort Input = (InputPort)tb.Tag;
            if (Input != null)
            {
                if (e.Key == Key.Escape)
                {
                    tb.Text = Input.Customname;
                    return;
                }
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    InputGridView_CommitNameUser(tb);
                }
            }
        }

        /// <summary>
        /// Writes the text to the port's Customname only if the row is dirty, clearing the flag
        /// before the write. The row is found through InputHeadersLookup, which holds the Tag's
        /// port whenever Tag is set.
        /// </summary>
        private void InputGridView_CommitNameUser(TextBox sender)
        {
            if (IgnoreChanges)
            { return; }
            InputPort Input = (InputPort)sender.Tag;
            if (Input != null)
            {
                if (LabelChanged[InputHeadersLookup[Input]])
                {
                    LabelChanged[InputHeadersLookup[Input]] = false;
                    Input.Customname = sender.Text;
                }
            }
        }

        private void InputGridView_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IgnoreChanges)
            { return; }
            TextBox tb = (TextBox)sender;
            InputGridView_CommitNameUser(tb);
        }

        private void InputGridView_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IgnoreChanges)
            { return; }
            TextBox tb = (TextBox)sender;
            InputGridView_CommitNameUser(tb);
        }

        /// <summary>
        /// Any user change to a bound label marks its row dirty; unused rows have a null Tag and
        /// are skipped.
        /// </summary>
        private void InputGridView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreChanges)
            { return; }
            InputPort input = (InputPort)((TextBox)sender).Tag;
            if (input != null)
            {
                LabelChanged[InputHeadersLookup[input]] = true;
            }
        }

        /// <summary>
        /// Mirrors name changes made elsewhere into the grid. Writing the label text here raises
        /// TextChanged, so the row's dirty flag is cleared after it: the text equals the stored
        /// name.
        /// </summary>
        private void InputPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InputPort param = (InputPort)sender;
            if (e.PropertyName == nameof(InputPort.Name))
            {
                // Ports that are tracked but not currently in a row are ignored.
                if (InputHeadersLookup.ContainsKey(param))
                {
                    // Update the text box value if changed by some other mechanism ...
                    Names[InputHeadersLookup[param]].Text = param.Name;
                }
            }
            else if (e.PropertyName == nameof(InputPort.Customname))
            {
                if (InputHeadersLookup.ContainsKey(param))
                {
                    // Update the text box value if changed by some other mechanism ...
                    Labels[InputHeadersLookup[param]].Text = param.Customname;
                    LabelChanged[InputHeadersLookup[param]] = false;
                }
            }
        }

        /// <summary>
        /// Keeps the source's subscription for this view in step with whether the control is
        /// visible; without a source, nothing is done.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_InputPorts != null)
            {
                _InputPorts.SetSubscription(this, this.IsVisible, false);
            }
        }
    }
}
