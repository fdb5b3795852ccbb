/*
 * Lays out one grid row per output port below a header row that stays in place, recording every
 * element it adds in RowElements so the next rebuild removes exactly those. Rebuild tears
 * everything down first: it removes the row elements, disposes the changeover dialogs, unhooks
 * each tracked port and drops every row definition except the first, then reads the Have* flags
 * again. The OutputPorts setter moves the event hooks and the port subscription from the old
 * source to the new one, and visibility changes turn that subscription on or off. Sync choices go
 * to the ports as requests, and label edits go through a two-way binding.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using static CaldaDor.Matrix;

namespace CaldaDor
{
    /// <summary>
    /// "Outputs" tab: one row per output port in Id order with its name, its editable label
    /// (Enter or focus loss commits, Escape reverts), its modules, sync source, automatic
    /// changeover and matrix source. Each column shows only when the device has it. Rows are
    /// rebuilt whenever the ports, the flags or a port's modules change.
    /// </summary>
    public partial class OutputGridView : UserControl
    {
        private IOutputPorts _OutputPorts;
        /// <summary>
        /// Every element placed through AddCell, so Rebuild takes out only these and leaves the
        /// header row's children alone.
        /// </summary>
        private readonly List<UIElement> RowElements = new List<UIElement>();
        /// <summary>
        /// Ports whose PropertyChanged is hooked, kept so Rebuild can unhook them before hooking
        /// the current ports again; without this, a port would trigger one extra Rebuild per
        /// earlier rebuild.
        /// </summary>
        private readonly List<OutputPort> TrackedPorts = new List<OutputPort>();
        /// <summary>
        /// Dialogs created for the current rows, disposed at the start of each rebuild because new
        /// ones replace them.
        /// </summary>
        private readonly List<AutomaticChangeoverDialog> Changeovers = new List<AutomaticChangeoverDialog>();

        public OutputGridView()
        {
            InitializeComponent();
            // Runs with no source yet, so every optional header starts collapsed and no rows are
            // built.
            Rebuild();
        }

        public IOutputPorts OutputPorts
        {
            set
            {
                if (_OutputPorts == value) { return; }
                if (_OutputPorts != null)
                {
                    _OutputPorts.PropertyChanged -= OutputPorts_PropertyChanged;
                    ((INotifyCollectionChanged)_OutputPorts.OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;
                    // Passing (this, false, false) ends this view's subscription on the old source
                    // before the new one is taken.
                    _OutputPorts.SetSubscription(this, false, false);
                }
                _OutputPorts = value;
                if (_OutputPorts != null)
                {
                    _OutputPorts.PropertyChanged += OutputPorts_PropertyChanged;
                    ((INotifyCollectionChanged)_OutputPorts.OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;
                    // Only output updates are asked for, and only while the control is shown; if
                    // it is hidden now, UserControl_IsVisibleChanged subscribes later.
                    _OutputPorts.SetSubscription(this, false, IsVisible);
                }
                Rebuild();
            }
        }

        /// <summary>
        /// Only the Have* flags change the columns.
        /// </summary>
        private void OutputPorts_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name, which can stand for all properties, does not rebuild here.
            if (e.PropertyName != null && e.PropertyName.StartsWith("Have"))
            {
                Rebuild();
            }
        }

        private void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Name and Customname reach the row through bindings, so only module and changeover
        /// changes need new rows.
        /// </summary>
        private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OutputPort.IntReclocker):
                case nameof(OutputPort.IntCableDriver):
                case nameof(OutputPort.ExtReclocker):
                case nameof(OutputPort.ExtCableDriver):
                case nameof(OutputPort.AutomaticChangeover):
                    Rebuild();
                    break;
            }
        }

        private void Rebuild()
        {
            foreach (var Element in RowElements)
            {
                mainGrid.Children.Remove(Element);
            }
            RowElements.Clear();
            foreach (var Dialog in Changeovers)
            {
                Dialog.Dispose();
            }
            Changeovers.Clear();
            foreach (var Port in TrackedPorts)
            {
                Port.PropertyChanged -= Port_PropertyChanged;
            }
            TrackedPorts.Clear();
            // Row definition 0 holds the headers, so removal stops at one definition.
            while (mainGrid.RowDefinitions.Count > 1)
            {
                mainGrid.RowDefinitions.RemoveAt(1);
            }

            var p = _OutputPorts;
            HeadIntRc.Visibility = p != null && p.HaveOutputIntRc ? Visibility.Visible : Visibility.Collapsed;
            HeadIntCD.Visibility = p != null && p.HaveOutputIntCD ? Visibility.Visible : Visibility.Collapsed;
            HeadExtRc.Visibility = p != null && p.HaveOutputExtRc ? Visibility.Visible : Visibility.Collapsed;
            HeadExtCD.Visibility = p != null && p.HaveOutputExtCD ? Visibility.Visible : Visibility.Collapsed;
            HeadSync.Visibility = p != null && p.HaveOutputSyncSource ? Visibility.Visible : Visibility.Collapsed;
            HeadChangeover.Visibility = p != null && p.HaveAutomaticChangeover ? Visibility.Visible : Visibility.Collapsed;
            HeadMatrix.Visibility = p != null && p.HaveMatrix ? Visibility.Visible : Visibility.Collapsed;
            // With no source, the headers are hidden and no rows are built.
            if (p == null) { return; }

            Style stlDf = Application.Current.Resources["theDefaultBorderStyle"] as Style;
            Style stlAl = Application.Current.Resources["theAlternateBorderStyle"] as Style;

            int Row = 1;  // row 0 holds the headers
            foreach (OutputPort Port in p.OutputPorts.OrderBy(o => o.Id))
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The background spans all ten columns and is added before the cells, so they draw
                // over it; row 1 gets the alternate style, row 2 the default, and so on.
                AddCell(new Border { Style = (Row % 2 == 0) ? stlDf : stlAl }, Row, 0, 10);

                var Name = new TextBlock
                {
                    Foreground = Application.Current.Resources["TextBrush"] as System.Windows.Media.Brush,
                    Padding = new Thickness(2, 1, 3, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Name.SetBinding(TextBlock.TextProperty, new Binding(nameof(OutputPort.Name)) { Source = Port, Mode = BindingMode.OneWay });
                AddCell(Name, Row, 0);

                var Label = new TextBox
                {
                    Width = 150,
                    Padding = new Thickness(0, 1, 0, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = "Add \\ to the name to make a group",
                };
                // With LostFocus, Customname is not written on each keystroke; Label_KeyUp also
                // commits it on Enter.
                Label.SetBinding(TextBox.TextProperty, new Binding(nameof(OutputPort.Customname)) { Source = Port, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                Label.KeyUp += Label_KeyUp;
                AddCell(Label, Row, 1);

                // Each module keeps its fixed column, whichever other columns are shown.
                if (p.HaveOutputIntRc) { AddCell(new HardwareTypeInstanceView { Item = Port.IntReclocker }, Row, 2); }
                if (p.HaveOutputIntCD) { AddCell(new HardwareTypeInstanceView { Item = Port.IntCableDriver }, Row, 3); }
                if (p.HaveOutputExtRc) { AddCell(new HardwareTypeInstanceView { Item = Port.ExtReclocker }, Row, 4); }
                if (p.HaveOutputExtCD) { AddCell(new HardwareTypeInstanceView { Item = Port.ExtCableDriver }, Row, 5); }

                if (p.HaveOutputSyncSource)
                {
                    // Tag carries the port, so Sync_SelectionChanged knows which output the choice
                    // is for.
                    var Sync = new ComboBox { ItemsSource = Port.SyncPorts, DisplayMemberPath = nameof(InputPort.Name), Tag = Port, VerticalAlignment = VerticalAlignment.Center };
                    // OneWay, so the box shows what the device reports, and a user choice becomes
                    // a request instead of a write.
                    Sync.SetBinding(ComboBox.SelectedItemProperty, new Binding(nameof(OutputPort.SyncSelection)) { Source = Port, Mode = BindingMode.OneWay });
                    Sync.SelectionChanged += Sync_SelectionChanged;
                    AddCell(Sync, Row, 6);
                }

                // The device can have changeover while this output returns null; then the cell
                // stays empty.
                if (p.HaveAutomaticChangeover && Port.AutomaticChangeover != null)
                {
                    var Dialog = new AutomaticChangeoverDialog { Item = Port.AutomaticChangeover };
                    Changeovers.Add(Dialog);
                    AddCell(new Expander { Header = "Settings", Content = Dialog }, Row, 7);
                }

                if (p.HaveMatrix) { AddCell(new OutputPortSignalSourceView { Item = Port, VerticalAlignment = VerticalAlignment.Center }, Row, 8); }

                // Hooked here and recorded, so the next Rebuild unhooks it.
                Port.PropertyChanged += Port_PropertyChanged;
                TrackedPorts.Add(Port);
                Row++;
            }
        }

        private void AddCell(UIElement Element, int Row, int Column, int ColumnSpan = 1)
        {
            mainGrid.Children.Add(Element);
            Grid.SetRow(Element, Row);
            Grid.SetColumn(Element, Column);
            Grid.SetColumnSpan(Element, ColumnSpan);
            RowElements.Add(Element);
        }

        private void Label_KeyUp(object sender, KeyEventArgs e)
        {
            // The Customname binding set on the label when its row was built.
            var Binding = BindingOperations.GetBindingExpression((TextBox)sender, TextBox.TextProperty);
            if (e.Key == Key.Return)
            {
                // Enter writes the typed label to Customname at once, without waiting for focus
                // loss.
                Binding.UpdateSource();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape reloads Customname into the box, dropping the text not yet written.
                Binding.UpdateTarget();
            }
        }

        /// <summary>
        /// The selection follows SyncSelection, so only a choice that differs from it is a request.
        /// </summary>
        private void Sync_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var Sync = (ComboBox)sender;
            var Port = (OutputPort)Sync.Tag;
            // No request when nothing is selected, or when the device already reports the selected
            // input: if the device reports input 3, the binding selects input 3, which equals
            // SyncSelection, so nothing is sent.
            if (Sync.SelectedItem is InputPort Selected && Selected != Port.SyncSelection)
            {
                Port.RequestNewSyncSelection(Selected);
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the tab ends output updates for this view, and showing it asks for them
            // again.
            _OutputPorts?.SetSubscription(this, false, IsVisible);
        }
    }
}
