/*
 * A user control that shows how many output ports currently use a given input port as their
 * source, and can open a popup built from that port and the output ports. SetItems stores the
 * input port and the collection. It subscribes to each port's PropertyChanged and to the
 * collection's CollectionChanged, so SourcesChanged recounts and relabels whenever a source or the
 * membership changes. The popup's content is detached and disposed when the popup closes.
 */
namespace CaldaDor
{
    using System;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using static CaldaDor.Matrix;

    /// <summary>
    /// Interaction logic for InputPortSignalSourceView.xaml
    /// </summary>
    public partial class InputPortSignalSourceView : UserControl
    {
        public InputPortSignalSourceView()
        {
            this.InitializeComponent();
        }

        private InputPort _Source;
        private ReadOnlyObservableCollection<OutputPort> _OutputPorts;

        public void SetItems(InputPort Source, ReadOnlyObservableCollection<OutputPort> value)
        {
            // The port is replaced on every call, but the label is recounted only when the
            // collection reference also changes.
            _Source = Source;

            if (!object.ReferenceEquals(_OutputPorts, value))
            {
                // Unhook the previous collection and its ports so they stop triggering recounts
                // here.
                if (_OutputPorts != null)
                {
                    foreach (OutputPort val in _OutputPorts)
                        val.PropertyChanged -= OutputPortX_PropertyChanged;
                    ((INotifyCollectionChanged)_OutputPorts).CollectionChanged -= _OutputPorts_CollectionChanged;
                }

                _OutputPorts = value;

                if (_OutputPorts != null)
                {
                    foreach (OutputPort val in _OutputPorts)
                        val.PropertyChanged += OutputPortX_PropertyChanged;
                    ((INotifyCollectionChanged)_OutputPorts).CollectionChanged += _OutputPorts_CollectionChanged;
                    // The label is refreshed only for a non-null collection; passing null leaves
                    // the last text in place.
                    SourcesChanged();
                }
            }
        }

        private void OutputPortX_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only a change of an output port's Source can change the count; other property
            // changes are ignored.
            if (e.PropertyName == nameof(OutputPort.Source))
            {
                SourcesChanged();
            }
        }

        private void _OutputPorts_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Remove and Replace carry OldItems; detaching them keeps removed ports from
                // triggering recounts. Per-item and whole-step exceptions are swallowed, so the
                // recount at the end still runs.
                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (Object OldItem in e.OldItems)
                    {
                        try
                        {
                            ((OutputPort)OldItem).PropertyChanged -= OutputPortX_PropertyChanged;
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (Object NewItem in e.NewItems)
                    {
                        try
                        {
                            ((OutputPort)NewItem).PropertyChanged += OutputPortX_PropertyChanged;
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
            // Recount after every collection change, whatever the action.
            this.SourcesChanged();
        }

        private void SourcesChanged()
        {
            // Matches by reference, not equality. For example, if two of three output ports point
            // at the stored port, the label reads "2 destinations"; one gives "1 destination" and
            // none gives "0 destinations".
            Int32 Sources = 0;
            foreach (OutputPort val in _OutputPorts)
                if (object.ReferenceEquals(val.Source, _Source))
                    Sources++;
            LblInfo.Content = Sources == 1 ? "1 destination" : Sources.ToString() + " destinations";
        }

        private void BtnDotDotDot_Click(Object sender, RoutedEventArgs e)
        {
            // A new popup is built on each click, with its content in a scroll viewer and placed
            // at the clicked element.
            Popup Popup = new Popup();
            ScrollViewer ScrollViewer = new ScrollViewer();
            InputPortSignalSourcePopup Content = new InputPortSignalSourcePopup(_Source, _OutputPorts);
            ScrollViewer.Content = Content;
            Popup.Child = ScrollViewer;
            Popup.PlacementTarget = sender as UIElement;
            Popup.IsOpen = true;
            // StaysOpen false closes the popup on a click outside it, which raises Closed.
            Popup.StaysOpen = false;
            Popup.Closed += new EventHandler(Popup_Closed);
            Popup.Tag = Content;
        }

        private void Popup_Closed(Object sender, EventArgs e)
        {
            Popup Popup = sender as Popup;
            ScrollViewer ScrollViewer = Popup.Child as ScrollViewer;
            InputPortSignalSourcePopup Content = ScrollViewer.Content as InputPortSignalSourcePopup;
            // Detach the content from the popup and the scroll viewer before disposing it.
            // Removing the Closed handler drops the popup's delegate reference back to this
            // control.
            Popup.Child = null;
            ScrollViewer.Content = null;
            Content.Dispose();
            Popup.Closed -= Popup_Closed;
        }
    }
}
