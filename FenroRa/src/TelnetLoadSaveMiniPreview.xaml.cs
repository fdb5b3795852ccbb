/*
 * Draws a 10-pixel-wide column of 10x10 rectangles on TheCanvas, one per item in the assigned
 * Lines collection, filled light green for included lines and transparent otherwise. The Lines
 * setter subscribes to the collection and replays its contents as an Add event.
 * _Lines_CollectionChanged keeps Lookup, the canvas children and each line's PropertyChanged
 * subscription in step, then restacks the rectangles in collection order. Line_PropertyChanged
 * recolours one rectangle when that line's Included value changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TelnetLoadSaveMiniPreview.xaml
    /// </summary>
    public partial class TelnetLoadSaveMiniPreview : UserControl
    {
        private ObservableCollection<TelnetObject.SaveFileData.Line> _Lines;

        public ObservableCollection<TelnetObject.SaveFileData.Line> Lines
        {
            set
            {
                if (_Lines == value) return;
                if (_Lines != null)
                {
                    _Lines.CollectionChanged -= _Lines_CollectionChanged;
                    // A synthetic Reset removes every rectangle and unhooks every old line before
                    // the old collection is dropped, so those lines stop updating this control.
                    _Lines_CollectionChanged(_Lines, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _Lines = null;
                }

                _Lines = value;

                if ((_Lines != null)&&(Lookup != null))
                {
                    _Lines.CollectionChanged += _Lines_CollectionChanged;
                    // Replays the whole new collection as one Add, so lines already present get a
                    // rectangle and a subscription.
                    _Lines_CollectionChanged(_Lines,new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,_Lines));
                }
            }
        }

        private void _Lines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                // Reset carries no item list, so cleanup walks Lookup instead, and returns before
                // the restacking step.
                case NotifyCollectionChangedAction.Reset:
                    foreach(KeyValuePair<TelnetObject.SaveFileData.Line,Rectangle> kvp in Lookup)
                    {
                        kvp.Key.PropertyChanged -= Line_PropertyChanged; 
                        TheCanvas.Children.Remove(kvp.Value);
                    }
                    Lookup.Clear();
                    return;
                case NotifyCollectionChangedAction.Add:
                    foreach (TelnetObject.SaveFileData.Line jj in e.NewItems)
                    {
                        Rectangle oo = new Rectangle();
                        oo.Width = 10;
                        oo.Height = 10;
                        jj.PropertyChanged += Line_PropertyChanged;
                        oo.Fill = Inc_To_Brush(jj.Included);
                        // Dictionary.Add throws on a Line already present, so each line instance
                        // can appear only once.
                        Lookup.Add(jj, oo);
                        TheCanvas.Children.Add(oo);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach(TelnetObject.SaveFileData.Line ll in e.OldItems)
                    {
                        if(Lookup.ContainsKey(ll))
                        {
                            TheCanvas.Children.Remove(Lookup[ll]);
                            Lookup.Remove(ll);
                            ll.PropertyChanged -= Line_PropertyChanged;
                        }
                        else
                        {
                            // A removed line with no rectangle is skipped; execution pauses only
                            // when a debugger is attached.
                            if (Debugger.IsAttached) Debugger.Break();
                        }
                    }
                    break;
            };

            //Now fix their order and the height of the canvas
            TheCanvas.Height = Lookup.Count()*10;
            // Each rectangle's top is its index times 10, so the third line lands at 20. Move and
            // Replace also reach this step without touching Lookup.
            int i = 0;
            foreach(TelnetObject.SaveFileData.Line ll in _Lines)
            {
                Canvas.SetTop(Lookup[ll], i);
                i += 10;
            }
        }


        private Brush Inc_To_Brush(TelnetObject.SaveFileData.eIncluded e)
        {
            // A line with neither CanInclude flag is transparent. Otherwise either Included flag
            // makes it green: CanInclude|Included gives LightGreen, CanInclude alone gives
            // Transparent.
            if ((e & (TelnetObject.SaveFileData.eIncluded.CanInclude | TelnetObject.SaveFileData.eIncluded.CanIncludedAdvanced))==0) return Brushes.Transparent;
            if ((e & (TelnetObject.SaveFileData.eIncluded.Included | TelnetObject.SaveFileData.eIncluded.IncludedAdvanced)) != 0) return Brushes.LightGreen;
            return Brushes.Transparent;
        }

        private void Line_PropertyChanged(object _sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TelnetObject.SaveFileData.Line l = (TelnetObject.SaveFileData.Line)_sender;
            // Only Included affects the colour; other property names are ignored.
            if(e.PropertyName == "Included")
            {
                Lookup[l].Fill = Inc_To_Brush(l.Included);
            }
        }

        /// <summary>
        /// Maps each shown line to its rectangle and marks which lines hold a PropertyChanged
        /// subscription.
        /// </summary>
        private Dictionary<TelnetObject.SaveFileData.Line,Rectangle> Lookup = new Dictionary<TelnetObject.SaveFileData.Line, Rectangle>();
        
        public TelnetLoadSaveMiniPreview()
        {
            MinWidth = 10;
            MaxWidth = 10;
            Width = 10;
            // TheCanvas exists only after InitializeComponent, so its width is set afterwards,
            // matching the 10-pixel control.
            InitializeComponent();
            TheCanvas.Width = 10;
        }
    }
}
