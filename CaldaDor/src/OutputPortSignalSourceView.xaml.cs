/*
 * Shows the output port's Source in SourceUI and keeps it up to date. The Item setter moves the
 * PropertyChanged subscription from the old port to the new one and fills SourceUI at once. The
 * handler refreshes SourceUI only when Source is announced.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace CaldaDor
{
    /// <summary>
    /// Shows which input an output is routed from, following the output's Source.
    /// </summary>
    public partial class OutputPortSignalSourceView : UserControl
    {
        public OutputPortSignalSourceView()
        {
            InitializeComponent();
        }

        private Matrix.OutputPort _Item;
        public Matrix.OutputPort Item
        {
            get => _Item;
            set
            {
                // Assigning the same port again returns early, so the handler is never attached
                // twice to one port.
                if (_Item == value) { return; }
                if (_Item != null) { _Item.PropertyChanged -= Item_PropertyChanged; }
                _Item = value;
                if (_Item != null) { _Item.PropertyChanged += Item_PropertyChanged; }
                SourceUI.Content = _Item?.Source;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Matrix.OutputPort.Source))
            {
                SourceUI.Content = _Item.Source;
            }
        }
    }
}
