/*
 * A WPF user control that works as a boolean expression: it tests whether a chosen matrix output
 * port currently takes its source from a chosen input port. The constructor stores the wanted
 * output and input ids and subscribes to the matrix's port collections. It then fills both combo
 * boxes by calling those same collection handlers, which rebuild a list again whenever its
 * collection changes. Combo box selections write the chosen ids back, raise an "Expression" change
 * notice and call UpdateStatus. UpdateStatus compares the output's Source with the chosen input to
 * set the label and BooleanValue. Dispose removes the event subscriptions, and mouse events go to
 * the container given by SetOwner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using CaldaDor;
using System.Collections.Specialized;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for MatrixIs.xaml
    /// </summary>
    public partial class MatrixIs : UserControl, IBooleanExpression, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; with no handler attached nothing happens.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        bool _BooleanValue;
        /// <summary>
        /// True while the selected output's source matches the selected input; the setter returns
        /// early on an unchanged value, so repeated UpdateStatus calls with the same result raise
        /// no event.
        /// </summary>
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
        /// Maps each listed port to its combo box item so a name change can update the shown text;
        /// both maps are rebuilt whenever their port collection changes.
        /// </summary>
        private Dictionary<CaldaDor.Matrix.InputPort, ComboBoxItem> InputPortList = new Dictionary<CaldaDor.Matrix.InputPort, ComboBoxItem>();
        private Dictionary<CaldaDor.Matrix.OutputPort, ComboBoxItem> OutputPortList = new Dictionary<CaldaDor.Matrix.OutputPort, ComboBoxItem>();

        private readonly CaldaDor.Matrix Matrix;
        private ExpressionContainer Owner;
        /// <summary>
        /// Starts true so that selections made while the constructor fills the combo boxes do not
        /// write back into the stored ids.
        /// </summary>
        private bool IgnoreChanges = true;

        public static ExpressionContainer CreateFactory(CaldaDor.Matrix Matrix)
        {
            ExpressionContainer c = new ExpressionContainer();
            // The palette entry is seeded with the first port of each collection in its own order.
            // The combo boxes list ports sorted by Id, so this may not be the top entry. Without
            // ports the seed is 0.
            c.Item = new MatrixIs(Matrix, Matrix.OutputPorts.FirstOrDefault()?.Id ?? 0, Matrix.InputPorts.FirstOrDefault()?.Id ?? 0);
            c.IsFactory = true;
            return c;
        }

        /// <summary>
        /// Parse_Divide_Arguments splits Input into a left and a right part; the left becomes the
        /// output id and the right the input id, matching the M(output,input) order of Expression.
        /// For parts "3" and "5" the control watches output 3 and input 5; UInt32.Parse throws on
        /// text that is not an unsigned number.
        /// </summary>
        public static ExpressionContainer NewExpression(String Input, CaldaDor.Matrix Matrix)
        {
            ExpressionContainer c = new ExpressionContainer();
            String l, r;
            ExpressionChild.Parse_Divide_Arguments(Input, out l, out r);
            MatrixIs MatrixIs = new MatrixIs(
                Matrix, UInt32.Parse(l),
                UInt32.Parse(r)
            );
            c.Item = MatrixIs;
            return c;
        }

        public bool IsTargetOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The ids are stored before the handlers run because the rebuild handlers select the items
        /// whose Id equals them.
        /// </summary>
        public MatrixIs(CaldaDor.Matrix Matrix, UInt32 OutputValue, UInt32 InputValue)
        {
            _InputValue = InputValue;
            _OutputValue = OutputValue;
            this.Matrix = Matrix;
            InitializeComponent();
            ((INotifyCollectionChanged)Matrix.InputPorts).CollectionChanged += InputPorts_CollectionChanged;
            ((INotifyCollectionChanged)Matrix.OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;
            // Inputs are filled first so SelectedInput is already set when the output handler's
            // UpdateStatus compares against it.
            InputPorts_CollectionChanged(Matrix.InputPorts, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, Matrix.InputPorts.ToList()));
            OutputPorts_CollectionChanged(Matrix.OutputPorts, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, Matrix.OutputPorts.ToList()));

            // From here on, combo box selections update _OutputValue and _InputValue.
            IgnoreChanges = false;
        }

        /// <summary>
        /// Both sides fall back to NoSourceInstance, so an output with no source matches the
        /// "unset" input choice. Example: output 2 sourced from input 5 gives "Set" with input 5
        /// chosen and "Unset" with input 4. Without a selected output it does nothing, leaving the
        /// label as the rebuild handlers cleared it.
        /// </summary>
        private void UpdateStatus()
        {
            if (SelectedOutput != null)
            {
                StatusLabel.Content = ((SelectedOutput.Source ?? CaldaDor.Matrix.InputPort.NoSourceInstance) == (SelectedInput ?? CaldaDor.Matrix.InputPort.NoSourceInstance)) ? "Set" : "Unset";
                BooleanValue = (SelectedOutput.Source ?? CaldaDor.Matrix.InputPort.NoSourceInstance) == (SelectedInput ?? CaldaDor.Matrix.InputPort.NoSourceInstance);
            }
        }

        /// <summary>
        /// Rebuilds CB1 from scratch whatever the event arguments say. It detaches all old
        /// handlers, drops the selection, lists ports sorted by Id and reselects the one whose Id
        /// equals _OutputValue. If no port has that id, nothing is selected and the label stays
        /// empty.
        /// </summary>
        private void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var opl in OutputPortList)
                opl.Key.PropertyChanged -= OutputPort_PropertyChanged;

            OutputPortList.Clear();

            if (SelectedOutput != null)
            {
                SelectedOutput.PropertyChanged -= SelectedOutput_PropertyChanged;
                SelectedOutput = null;
            }

            ComboBoxItem s = null;
            CB1.Items.Clear();
            StatusLabel.Content = "";

            if (Matrix.OutputPorts.Count() != 0)
            {
                foreach (var op in Matrix.OutputPorts.OrderBy(n => n.Id))
                {
                    ComboBoxItem i = new ComboBoxItem() { Content = op.Name + " - " + op.Customname, Tag = op };
                    CB1.Items.Add(i);
                    op.PropertyChanged += OutputPort_PropertyChanged;
                    OutputPortList.Add(op, i);
                    if (op.Id == _OutputValue)
                    {
                        s = i;
                        SelectedOutput = op;
                        SelectedOutput.PropertyChanged += SelectedOutput_PropertyChanged;
                    }
                }
            }

            UpdateStatus();

            // Selecting the item raises CB1_SelectionChanged; after construction that handler
            // rereads the same port, so _OutputValue is unchanged and no "Expression" notice is
            // raised.
            if (s != null)
            {
                CB1.SelectedItem = s;
                s = null;
            }
        }

        /// <summary>
        /// Same rebuild for CB2, with an extra leading "unset" item whose Tag is null and which
        /// stands for input id 0. It is preselected when _InputValue is 0, but a port whose Id is
        /// also 0 would replace it because ports are checked afterwards.
        /// </summary>
        private void InputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var ipl in InputPortList)
                ipl.Key.PropertyChanged -= InputPort_PropertyChanged;

            InputPortList.Clear();

            ComboBoxItem s = null;
            CB2.Items.Clear();
            StatusLabel.Content = "";

            SelectedInput = null;
            ComboBoxItem u = new ComboBoxItem() { Content = "unset" };
            CB2.Items.Add(u);
            if (_InputValue == 0)
                s = u;

            if (Matrix.InputPorts.Count() != 0)
            {
                foreach (var op in Matrix.InputPorts.OrderBy(n => n.Id))
                {
                    ComboBoxItem i = new ComboBoxItem() { Content = op.Name + " - " + op.Customname, Tag = op };
                    CB2.Items.Add(i);
                    op.PropertyChanged += InputPort_PropertyChanged;
                    InputPortList.Add(op, i);
                    if (op.Id == _InputValue)
                    {
                        s = i;
                        SelectedInput = op;
                    }
                }
            }

            UpdateStatus();

            if (s != null)
            {
                CB2.SelectedItem = s;
                s = null;
            }
        }

        /// <summary>
        /// Ports currently picked in CB1 and CB2; null means no output is picked, or the "unset"
        /// input.
        /// </summary>
        CaldaDor.Matrix.OutputPort SelectedOutput = null;
        CaldaDor.Matrix.InputPort SelectedInput = null;

        /// <summary>
        /// Only a Source change can alter the result, and this handler is attached to the selected
        /// output only.
        /// </summary>
        void SelectedOutput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Source")
                UpdateStatus();
        }

        /// <summary>
        /// Keeps the item text in step with the port's names; the ContainsKey check skips ports
        /// that are no longer listed.
        /// </summary>
        void InputPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CaldaDor.Matrix.InputPort op = ((CaldaDor.Matrix.InputPort)sender);
            if (e.PropertyName == "Customname" || e.PropertyName == "Name")
                if (InputPortList.ContainsKey(op))
                    InputPortList[op].Content = op.Name + " - " + op.Customname;
        }

        /// <summary>
        /// Output counterpart of InputPort_PropertyChanged, updating CB1's item text.
        /// </summary>
        void OutputPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CaldaDor.Matrix.OutputPort op = ((CaldaDor.Matrix.OutputPort)sender);
            if (e.PropertyName == "Customname" || e.PropertyName == "Name")
                if (OutputPortList.ContainsKey(op))
                    OutputPortList[op].Content = op.Name + " - " + op.Customname;
        }

        /// <summary>
        /// Removes every subscription made on the matrix collections and ports, since those event
        /// sources hold references to this control while subscribed. Afterwards Owner is null, so
        /// forwarded mouse events would fail.
        /// </summary>
        public void Dispose()
        {
            Owner = null;

            ((INotifyCollectionChanged)Matrix.InputPorts).CollectionChanged -= InputPorts_CollectionChanged;
            ((INotifyCollectionChanged)Matrix.OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;

            if (InputPortList != null)
            {
                foreach (var ipl in InputPortList)
                    ipl.Key.PropertyChanged -= InputPort_PropertyChanged;
                InputPortList.Clear();
                InputPortList = null;
            }

            if (OutputPortList != null)
            {
                foreach (var opl in OutputPortList)
                    opl.Key.PropertyChanged -= OutputPort_PropertyChanged;
                OutputPortList.Clear();
                OutputPortList = null;
            }

            if (SelectedOutput != null)
            {
                SelectedOutput.PropertyChanged -= SelectedOutput_PropertyChanged;
                SelectedOutput = null;
            }
        }

        /// <summary>
        /// Built from the stored ids, not from the current selections: output 3 with input 5 gives
        /// "M(3,5)", and an unset input gives "M(3,0)".
        /// </summary>
        public string Expression
        {
            get
            {
                return "M(" + _OutputValue.ToString() + "," + _InputValue.ToString() + ")";
            }
        }

        /// <summary>
        /// Returns a new control with the same ids, without the IsFactory flag that CreateFactory
        /// sets.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer c = new ExpressionContainer();
            c.Item = new MatrixIs(Matrix, _OutputValue, _InputValue);
            return c;
        }

        public void SetOwner(ExpressionContainer owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// These three handlers pass mouse events to the owning container, which SetOwner must have
        /// set first.
        /// </summary>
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
        /// Ids of the watched output and input; 0 as an input means "unset".
        /// </summary>
        private uint _OutputValue;
        private uint _InputValue;

        /// <summary>
        /// After construction, moves the Source subscription to the newly chosen output, stores its
        /// id and raises "Expression" only when the id changed. UpdateStatus runs even while
        /// IgnoreChanges is true.
        /// </summary>
        private void CB1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                if (SelectedOutput != null)
                {
                    SelectedOutput.PropertyChanged -= SelectedOutput_PropertyChanged;
                    SelectedOutput = null;
                }

                if (CB1.SelectedItem != null)
                {
                    SelectedOutput = (CaldaDor.Matrix.OutputPort)((ComboBoxItem)CB1.SelectedItem).Tag;
                    if (_OutputValue != SelectedOutput.Id)
                    {
                        _OutputValue = SelectedOutput.Id;
                        NotifyPropertyChanged("Expression");
                    }
                    SelectedOutput.PropertyChanged += SelectedOutput_PropertyChanged;
                }
            }
            UpdateStatus();
        }

        /// <summary>
        /// Same for inputs, except that picking "unset" (null Tag) stores id 0. Input ports need no
        /// Source subscription because the result depends only on the output's Source.
        /// </summary>
        private void CB2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreChanges)
            {
                if (SelectedInput != null)
                {
                    SelectedInput = null;
                }

                if (CB2.SelectedItem != null)
                {
                    if (((ComboBoxItem)CB2.SelectedItem).Tag == null)
                    {
                        SelectedInput = null;
                        if (_InputValue != 0)
                        {
                            _InputValue = 0;
                            NotifyPropertyChanged("Expression");
                        }
                    }
                    else
                    {
                        SelectedInput = (CaldaDor.Matrix.InputPort)((ComboBoxItem)CB2.SelectedItem).Tag;
                        if (_InputValue != SelectedInput.Id)
                        {
                            _InputValue = SelectedInput.Id;
                            NotifyPropertyChanged("Expression");
                        }
                    }
                }
            }
            UpdateStatus();
        }
    }
}
