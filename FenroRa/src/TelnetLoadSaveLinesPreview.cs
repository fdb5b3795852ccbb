/*
 * A UserControl lists save-file lines in theList and mirrors the same collection into a
 * TelnetLoadSaveMiniPreview named PART_Preview, which it finds in the list's visual tree. The
 * lookup runs once on Loaded, after the template exists. On Unloaded the link is dropped by
 * detaching the mini preview's lines. A value converter maps each line's eIncluded flags to one of
 * three TextBlock styles.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TelnetLoadSaveLinesPreview.xaml
    /// </summary>
    public partial class TelnetLoadSaveLinesPreview : UserControl
    {

        /// <summary>
        /// The one collection shared by theList and the linked mini preview.
        /// </summary>
        ObservableCollection<TelnetObject.SaveFileData.Line> _Lines;


        TelnetLoadSaveMiniPreview _Part_Preview;



        /// <summary>
        /// Depth-first search that returns the first descendant FrameworkElement whose Name
        /// matches, testing each child before descending into it. The level parameter is only
        /// passed along; it does not limit depth.
        /// </summary>
        public static FrameworkElement FindNamed(DependencyObject obj, string Name, int level)
        {
            if (obj == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child != null && child is FrameworkElement && ((child as FrameworkElement).Name != null && (child as FrameworkElement).Name == Name))
                        return (FrameworkElement)child;

                    var childItem = FindNamed(child, Name, level + 1);

                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Also depth-first, but it tests the node itself and does not descend below
        /// PART_ScrollContentPresenter. A PART_Preview inside the scrolled item content is
        /// therefore never returned, only one in the surrounding template.
        /// </summary>
        public static FrameworkElement Find_Part_Preview(DependencyObject obj)
        {
            if (obj == null) return null;

            if (obj is FrameworkElement)
            {
                FrameworkElement fe = (FrameworkElement)obj;
                if (fe.Name == "PART_Preview") return fe;
                if (fe.Name == "PART_ScrollContentPresenter") return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var childItem = Find_Part_Preview(VisualTreeHelper.GetChild(obj, i));

                if (childItem != null) return childItem;
            }
            return null;
        }

        public ObservableCollection<TelnetObject.SaveFileData.Line> Lines
        {

            set
            {
                // Re-assigning the same reference does nothing; callers set null first to force a
                // refresh.
                if (_Lines == value) return;
                _Lines = value;
                theList.ItemsSource = _Lines;
                if (_Part_Preview != null)
                    _Part_Preview.Lines = _Lines;
            }
        }


        private TelnetLoadSaveMiniPreview Part_Preview
        {
            set
            {
                if (_Part_Preview == value) return;
                // The old preview's Lines are cleared before switching, so a detached preview
                // stops showing this control's collection.
                if (_Part_Preview != null)
                    _Part_Preview.Lines = null;
                _Part_Preview = value;
                if (_Part_Preview != null)
                    _Part_Preview.Lines = _Lines;
            }
        }

        public TelnetLoadSaveLinesPreview()
        {
            // Both handlers unsubscribe themselves, so each runs at most once per instance; after
            // an unload and reload, the preview is not looked up again.
            Loaded += MyListView_Loaded;
            Unloaded += MyListView_Unloaded;


            InitializeComponent();
        }


        private void MyListView_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= MyListView_Unloaded;

            Part_Preview = null;
        }

        private void MyListView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MyListView_Loaded;

            // The as-cast yields null if the named element is another type, which leaves no
            // preview linked.
            if (_Part_Preview == null) Part_Preview = Find_Part_Preview(theList) as TelnetLoadSaveMiniPreview;
        }
    }


    public class IncludedStyleConverterForeground : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The three styles are built once per converter and reused for every conversion.
        /// </summary>
        Style StyleIncluded = new Style(typeof(TextBlock));
        Style StyleNotIncluded = new Style(typeof(TextBlock));
        Style StyleNeverIncluded = new Style(typeof(TextBlock));

        public IncludedStyleConverterForeground()
        {
            StyleIncluded.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.LightGreen));
            StyleNotIncluded.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Gray));
            StyleNeverIncluded.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.DarkGray));
            StyleNeverIncluded.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Strikethrough));
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Order matters. Without either Can flag, the value gets the strikethrough style even
            // when an Included bit is set. Otherwise any Included bit gives green, and anything
            // else gives gray.
            if (((TelnetObject.SaveFileData.eIncluded)value & (TelnetObject.SaveFileData.eIncluded.CanInclude | TelnetObject.SaveFileData.eIncluded.CanIncludedAdvanced)) == 0)
                return StyleNeverIncluded;
            if (((TelnetObject.SaveFileData.eIncluded)value & (TelnetObject.SaveFileData.eIncluded.Included | TelnetObject.SaveFileData.eIncluded.IncludedAdvanced)) != 0)
                return StyleIncluded;
            return StyleNotIncluded;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; the flags cannot be set back from a style.
            throw new NotSupportedException();
        }
    }
}
