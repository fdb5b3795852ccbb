/*
 * A WPF control that shows up to 64 inbound and 64 outbound tally rows for one ITallies source,
 * read through four observable dictionaries of state and label keyed by index. The constructor
 * builds every row up front, hidden, and SetItems attaches a source: it replays the entries
 * already in the dictionaries, then subscribes to their CollectionChanged events. State entries
 * show or collapse a row, switch its Set/Clear text and ellipse brush, and track the highest shown
 * index, which sets the height of the GPIUI or GPOUI canvas and the end points of two line
 * segments. Typing in a row's label box sends a label request to the source, and Set/Clear buttons
 * send outbound state requests. Pending label requests are kept per row until each reports
 * "Deleted", and while any are pending, labels coming back from the source are not written into
 * that row's box. IgnoreChanges is raised while code writes into the boxes so that those writes
 * are not sent back as requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using Helpers;

using TallyEditor;
using System.ComponentModel;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for TalliesView.xaml
    /// </summary>
    public partial class TalliesView : UserControl
    {
        /// <summary>
        /// The attached source, or null when none is attached; the GPIOs setter compares a new
        /// value against it and detaches the old one.
        /// </summary>
        ITallies _Tallies;

        /// <summary>
        /// Fixed number of rows per side; every state and label handler silently drops keys at or
        /// above this value.
        /// </summary>
        const uint MaxGPIO = 64;

        /// <summary>
        /// These are taken from the source when it is attached, and the handlers are unsubscribed
        /// from these same instances when it is detached.
        /// </summary>
        ObservableDictionary<uint, EGPIO_State> _Tallies_InBound_State;
        ObservableDictionary<uint, String> _Tallies_InBound_Label;

        ObservableDictionary<uint, EGPIO_State> _Tallies_OutBound_State;
        ObservableDictionary<uint, String> _Tallies_OutBound_Label;



        /// <summary>
        /// While true, TextChanged on the label boxes does not create label requests; TextChanged
        /// fires inside a Text assignment, so setting this flag around the write is enough.
        /// </summary>
        bool IgnoreChanges = false;

        /// <summary>
        /// One inbound row: a canvas holding the fixed label, an editable label box, a state
        /// ellipse and two text blocks placed at the same spot, of which the state handler shows at
        /// most one.
        /// </summary>
        struct GPI_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;
            public TextBlock _Clear;
            public TextBlock _Set;

            /// <summary>
            /// Label requests from this row's box that the source has not yet marked "Deleted";
            /// while the list is non-empty, incoming labels for the row are not written into the
            /// box.
            /// </summary>
            public List<IDeleted> Label_Requests;
        }

        GPI_View[] GPI_Views = new GPI_View[MaxGPIO];

        /// <summary>
        /// Outbound row; unlike the inbound row it has Set and Clear buttons whose Tag holds the
        /// row index.
        /// </summary>
        struct GPO_View
        {
            public Canvas UI;
            public TextBlock MainLabel;
            public TextBox UserLabel;
            public Ellipse SwitchUI;

            public Button Clear;
            public Button Set;

            public TextBlock _Clear;
            public TextBlock _Set;

            public List<IDeleted> Label_Requests;
        }

        GPO_View[] GPO_Views = new GPO_View[MaxGPIO];


        /// <summary>
        /// The order of steps matters: the old source is unhooked first, then the new one's
        /// existing entries are replayed, and only then are its events subscribed, so each existing
        /// key is applied once.
        /// </summary>
        ITallies GPIOs { set
            {
                // Assigning the same source again returns early, so handlers are never subscribed
                // twice.
                if (value == _Tallies)
                    return;
                if (_Tallies != null)
                {
                    _Tallies_InBound_Label.CollectionChanged -= Tallies_InBound_Label_CollectionChanged;
                    _Tallies_InBound_State.CollectionChanged -= Tallies_InBound_State_CollectionChanged;
                    _Tallies_OutBound_Label.CollectionChanged -= Tallies_OutBound_Label_CollectionChanged;
                    _Tallies_OutBound_State.CollectionChanged -= Tallies_OutBound_State_CollectionChanged;

                    // Reset so that the replay below raises the highest index again from the keys
                    // present in the new source.
                    BiggestGPI = -1;
                    BiggestGPO = -1;

                    // Pending requests from the old source are forgotten and no longer listened
                    // to, so a late "Deleted" from them cannot change any row.
                    for (int i = 0; i< GPO_Views.Count(); ++i)
                    {
                        foreach (IDeleted ID in GPO_Views[i].Label_Requests)
                            ID.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;

                        GPO_Views[i].Label_Requests.Clear();
                    }

                    for (int i = 0; i < GPI_Views.Count(); ++i)
                    {
                        foreach (IDeleted ID in GPI_Views[i].Label_Requests)
                            ID.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;

                        GPI_Views[i].Label_Requests.Clear();
                    }

                }
                _Tallies = value;
                if (value != null)
                {
                    // Raised for the whole replay so that the label writes below are not sent back
                    // as requests.
                    IgnoreChanges = true;

                    for (uint i=0; i< MaxGPIO; ++i)
                    {
                        GPI_Views[i].UserLabel.IsEnabled = true;
                        GPO_Views[i].UserLabel.IsEnabled = true;
                    }

                    _Tallies_InBound_State = value.Tallies_InBound_State;
                    _Tallies_InBound_Label = value.Tallies_InBound_Label;

                    _Tallies_OutBound_State = value.Tallies_OutBound_State;
                    _Tallies_OutBound_Label = value.Tallies_OutBound_Label;

                    // A key that is present shows the row and applies its state; a missing key
                    // hides the row. A missing label writes an empty string, which now reaches the
                    // box because the request lists were just cleared.
                    for (uint i=0; i< MaxGPIO; ++i)
                    {
                        if (_Tallies_InBound_State.ContainsKey(i))
                            Tallies_InBound_State_Changed(i, _Tallies_InBound_State[i]);
                        else
                            GPI_Views[i].UI.Visibility = Visibility.Hidden;
                        if (_Tallies_InBound_Label.ContainsKey(i))
                            Tallies_InBound_Label_Changed(i, _Tallies_InBound_Label[i]);
                        else
                            Tallies_InBound_Label_Changed(i, "");

                        if (_Tallies_OutBound_State.ContainsKey(i))
                            Tallies_OutBound_State_Changed(i, _Tallies_OutBound_State[i]);
                        else
                            GPO_Views[i].UI.Visibility = Visibility.Hidden;
                        if (_Tallies_OutBound_Label.ContainsKey(i))
                            Tallies_OutBound_Label_Changed(i, _Tallies_OutBound_Label[i]);
                        else
                            Tallies_OutBound_Label_Changed(i, "");
                    }
                    // Subscribed after the replay, so changes from now on come only through these
                    // events.
                    _Tallies_InBound_Label.CollectionChanged += Tallies_InBound_Label_CollectionChanged;
                    _Tallies_InBound_State.CollectionChanged += Tallies_InBound_State_CollectionChanged;

                    _Tallies_OutBound_Label.CollectionChanged += Tallies_OutBound_Label_CollectionChanged;
                    _Tallies_OutBound_State.CollectionChanged += Tallies_OutBound_State_CollectionChanged;

                    IgnoreChanges = false;
                }
                else
                {
                    // With no source, both canvases drop to 10 and the line end points to 8, the
                    // same empty layout the constructor sets, and every row is hidden.
                    GPIUI.Height = 50 - 40;
                    GPOUI.Height = 50 - 40;
                    GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 - 40);
                    GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 48 - 40);
                    GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 - 40);
                    GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 48 - 40);
                    for (uint i=0; i< MaxGPIO; ++i)
                    {
                        GPI_Views[i].UI.Visibility = Visibility.Hidden;
                        GPO_Views[i].UI.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Public entry point; passing null detaches the current source.
        /// </summary>
        public void SetItems(ITallies GPIOs)
        {
            this.GPIOs = GPIOs;
        }


        /// <summary>
        /// Highest inbound index shown, or -1 when none has been shown yet; GPI_AdjustTotalHeight
        /// reads it.
        /// </summary>
        int BiggestGPI = -1;

        private void Tallies_InBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO)
                return;

            // The height only grows here; it shrinks only in Tallies_InBound_State_Removed.
            if (key > BiggestGPI)
            {
                BiggestGPI = (int)key;
                GPI_AdjustTotalHeight();
            }

            GPI_Views[(int)key].UI.Visibility = Visibility.Visible;

            // Set shows only the "Set" text and Cleared only the "Clear" text; any other state
            // hides both while the ellipse takes the Tally_Set brush, because only Cleared selects
            // Tally_Clear.
            GPI_Views[(int)key]._Set.Visibility = state == EGPIO_State.Set ? Visibility.Visible : Visibility.Hidden;
            GPI_Views[(int)key]._Clear.Visibility = state == EGPIO_State.Cleared ? Visibility.Visible : Visibility.Hidden;

            GPI_Views[(int)key].SwitchUI.Fill = this.Resources[(state == EGPIO_State.Cleared) ? "Tally_Clear" : "Tally_Set"] as Brush;
        }
        /// <summary>
        /// Collapses the row, then rescans for the highest row that is Visible; rows still Hidden
        /// from creation do not count. If no row is left visible, biggest stays 0, so the canvas
        /// keeps one row's height (50), not the empty 10. Example: rows 0, 3 and 7 are visible and
        /// 7 is removed, so BiggestGPI becomes 3 and the height becomes 200.
        /// </summary>
        private void Tallies_InBound_State_Removed(uint key)
        {
            if (key >= MaxGPIO)
                return;
            IgnoreChanges = true;

            GPI_Views[(int)key].UI.Visibility = Visibility.Collapsed;

            int biggest = 0;
            for (int i=0; i< MaxGPIO; ++i)
            {
                if (GPI_Views[i].UI.Visibility == Visibility.Visible)
                    biggest = i;
            }
            BiggestGPI = biggest;

            GPI_AdjustTotalHeight();



            IgnoreChanges = false;

            
        }
        /// <summary>
        /// Rows sit at top 5 + 50·i, so the canvas needs 50 per row up to the highest one. Example:
        /// BiggestGPI 2 gives a height of 150 and line end points at y 148.
        /// </summary>
        void GPI_AdjustTotalHeight()
        {
            GPIUI.Height = 50 + (BiggestGPI * 50);
            GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 + (BiggestGPI * 50));
            GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 + (BiggestGPI * 50));
        }

        /// <summary>
        /// Remove collapses rows, and Add and Replace apply the new state; other actions such as
        /// Reset are ignored. The items are cast to KeyValuePair&lt;uint, EGPIO_State&gt;, so the
        /// dictionary must report them in that form.
        /// </summary>
        private void Tallies_InBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (var Entry in e.OldItems)
                    {
                        var E = (KeyValuePair<uint, EGPIO_State>)Entry;
                        Tallies_InBound_State_Removed(E.Key);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var Entry in e.NewItems)
                    {
                        var E = (KeyValuePair<uint, EGPIO_State>)Entry;
                        Tallies_InBound_State_Changed(E.Key, E.Value);
                    }
                    break;

            }
        }

        /// <summary>
        /// Skips the write while the user has requests pending, so the source cannot overwrite text
        /// that is still being sent. The flag around the assignment stops the write from coming
        /// back as a new request.
        /// </summary>
        private void Tallies_InBound_Label_Changed(uint key, String Value)
        {
            if (key >= MaxGPIO)
                return;

            if (GPI_Views[(int)key].Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                GPI_Views[(int)key].UserLabel.Text = Value;
                IgnoreChanges = false;
            }
        }
        /// <summary>
        /// A Remove of a label is not handled, so the box keeps its last text.
        /// </summary>
        private void Tallies_InBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var Entry in e.NewItems)
                    {
                        var E = (KeyValuePair<uint, String>)Entry;
                        Tallies_InBound_Label_Changed(E.Key, E.Value);
                    }
                    break;
            }
        }


        /// <summary>
        /// Mirrors Tallies_InBound_State_Changed for outbound rows, with the same Set/Clear display
        /// rule and brush choice.
        /// </summary>
        private void Tallies_OutBound_State_Changed(uint key, EGPIO_State state)
        {
            if (key >= MaxGPIO)
                return;

            IgnoreChanges = true;


            if (key > BiggestGPO)
            {
                BiggestGPO = (int)key;
                GPO_AdjustTotalHeight();
            }

            GPO_Views[(int)key].UI.Visibility = Visibility.Visible;

            GPO_Views[(int)key]._Set.Visibility = state == EGPIO_State.Set ? Visibility.Visible : Visibility.Hidden;
            GPO_Views[(int)key]._Clear.Visibility = state == EGPIO_State.Cleared ? Visibility.Visible : Visibility.Hidden;

            GPO_Views[(int)key].SwitchUI.Fill = this.Resources[(state == EGPIO_State.Cleared) ? "Tally_Clear" : "Tally_Set"] as Brush;

            IgnoreChanges = false;
        }
        /// <summary>
        /// Same removal and rescan as the inbound side, including the one-row height when nothing
        /// stays visible.
        /// </summary>
        private void Tallies_OutBound_State_Removed(uint key)
        {
            if (key >= MaxGPIO)
                return;
            IgnoreChanges = true;

            GPO_Views[(int)key].UI.Visibility = Visibility.Collapsed;

            int biggest = 0;
            for (int i = 0; i < MaxGPIO; ++i)
            {
                if (GPO_Views[i].UI.Visibility == Visibility.Visible)
                    biggest = i;
            }
            BiggestGPO = biggest;

            GPO_AdjustTotalHeight();


            IgnoreChanges = false;

            
        }
        /// <summary>
        /// Same dispatch as the inbound state handler: Remove collapses, Add and Replace apply, and
        /// other actions are ignored.
        /// </summary>
        private void Tallies_OutBound_State_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (var Entry in e.OldItems)
                    {
                        var E = (KeyValuePair<uint, EGPIO_State>)Entry;
                        Tallies_OutBound_State_Removed(E.Key);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var Entry in e.NewItems)
                    {
                        var E = (KeyValuePair<uint, EGPIO_State>)Entry;
                        Tallies_OutBound_State_Changed(E.Key, E.Value);
                    }
                    break;
            }

        }

        /// <summary>
        /// Same rule as the inbound label: the box is written only when no outbound request for
        /// that row is pending.
        /// </summary>
        private void Tallies_OutBound_Label_Changed(uint key, String Value)
        {
            if (key >= MaxGPIO)
                return;

            if (GPO_Views[(int)key].Label_Requests.Count() == 0)
            {
                IgnoreChanges = true;
                GPO_Views[(int)key].UserLabel.Text = Value;
                IgnoreChanges = false;
            }
        }

        /// <summary>
        /// As on the inbound side, only Add and Replace are applied.
        /// </summary>
        private void Tallies_OutBound_Label_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var Entry in e.NewItems)
                    {
                        var E = (KeyValuePair<uint, String>)Entry;
                        Tallies_OutBound_Label_Changed(E.Key, E.Value);
                    }
                    break;
            }


        }


        /// <summary>
        /// Highest outbound index shown, or -1 when none has been shown yet; it works the same way
        /// as BiggestGPI.
        /// </summary>
        int BiggestGPO = -1;

        /// <summary>
        /// Same sizing as the inbound side: 50 + 50·BiggestGPO, with line end points 2 less.
        /// </summary>
        void GPO_AdjustTotalHeight()
        {
            GPOUI.Height = 50 + (BiggestGPO * 50);
            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 48 + (BiggestGPO * 50));
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 48 + (BiggestGPO * 50));
        }

        /// <summary>
        /// Called once per index from the constructor. It builds a hidden row at top 5 + 50·index
        /// inside GPIUI; for example, index 0 sits at top 5 and is labelled "InBound.1" because the
        /// display number is one-based.
        /// </summary>
        void Create_InBound_View(uint index)
        {
            uint copy = index;

            GPI_View item = new GPI_View();
            item.UI = new Canvas();
            item.UI.Visibility = Visibility.Hidden;

            item.MainLabel = new TextBlock();
            item.MainLabel.Text = "InBound." + (index + 1).ToString();
            item.UI.Children.Add(item.MainLabel);
            Canvas.SetLeft(item.MainLabel, 2);
            Canvas.SetTop(item.MainLabel, 10);

            item.UserLabel = new TextBox();
            // The index is boxed as a uint, and UserLabel_GPI_TextChanged unboxes it with (uint),
            // so the Tag must keep that exact type.
            item.UserLabel.Tag = copy;
            item.UserLabel.Width = 108;
            item.UserLabel.Height = 21;
            item.UserLabel.ToolTip = "Label";
            item.UserLabel.TextChanged += UserLabel_GPI_TextChanged;
            item.UI.Children.Add(item.UserLabel);
            Canvas.SetLeft(item.UserLabel, 66);
            Canvas.SetTop(item.UserLabel, 8);

            item.SwitchUI = new Ellipse();
            item.SwitchUI.Height = 15;
            item.SwitchUI.Width = 15;
            item.SwitchUI.Fill = this.Resources["Tally_Clear"] as Brush;
            item.SwitchUI.Stroke = this.Resources["Tally_MainBrush"] as Brush;
            item.UI.Children.Add(item.SwitchUI);

            Canvas.SetTop(item.SwitchUI, 10);
            Canvas.SetLeft(item.SwitchUI, 66 + 100 + 25);

            // "Set" and "Clear" share one position; the state handler decides which one, if any,
            // is visible.
            item._Set = new TextBlock();
            item._Set.Text = "Set";
            item.UI.Children.Add(item._Set);
            Canvas.SetTop(item._Set, 8);
            Canvas.SetLeft(item._Set, 66 + 100 + 45);

            item._Clear = new TextBlock();
            item._Clear.Text = "Clear";
            item.UI.Children.Add(item._Clear);
            Canvas.SetTop(item._Clear, 8);
            Canvas.SetLeft(item._Clear, 66 + 100 + 45);

            GPIUI.Children.Add(item.UI);
            Canvas.SetTop(item.UI, 5 + index * 50);

            // The list must exist before the GPIOs setter runs, because detaching iterates it for
            // every row.
            item.Label_Requests = new List<IDeleted>();
            GPI_Views[index] = item;
        }
        /// <summary>
        /// Outbound counterpart of Create_InBound_View, with a 38-high row canvas, the Clear button
        /// at top 2 and the Set button below it at top 20.
        /// </summary>
        void Create_OutBound_View(uint index)
        {
            uint copy = index;

            GPO_View item = new GPO_View();
            item.UI = new Canvas();
            item.UI.Height = 48 - 10;
            item.UI.Visibility = Visibility.Hidden;

            item.MainLabel = new TextBlock();
            item.MainLabel.Text = "OutBound." + (index + 1).ToString();
            item.UI.Children.Add(item.MainLabel);
            Canvas.SetTop(item.MainLabel, 2);

            item.UserLabel = new TextBox();
            item.UserLabel.Tag = copy;
            item.UserLabel.Width = 108;
            item.UserLabel.Height = 21;
            item.UserLabel.ToolTip = "Label";
            item.UserLabel.TextChanged += UserLabel_GPO_TextChanged;
            item.UI.Children.Add(item.UserLabel);
            Canvas.SetTop(item.UserLabel, 3);
            Canvas.SetLeft(item.UserLabel, 75);

            item.SwitchUI = new Ellipse();
            item.SwitchUI.Height = 15;
            item.SwitchUI.Width = 15;
            item.SwitchUI.Fill = this.Resources["Tally_Clear"] as Brush;
            item.SwitchUI.Stroke = this.Resources["Tally_MainBrush"] as Brush;
            item.UI.Children.Add(item.SwitchUI);

            Canvas.SetTop(item.SwitchUI, 10);
            Canvas.SetLeft(item.SwitchUI, 75 + 100 + 50 + 9);

            // Both buttons carry the row index as a uint Tag, which the click handlers unbox.
            item.Clear = new Button();
            item.Clear.Tag = copy;
            item.Clear.Click += GPO_Clear_Click;
            item.Clear.Width = 40;
            item.Clear.Content = "Clear";
            item.UI.Children.Add(item.Clear);
            Canvas.SetTop(item.Clear, 2);
            Canvas.SetLeft(item.Clear, 75 + 113);

            item.Set = new Button();
            item.Set.Tag = copy;
            item.Set.Click += GPO_Set_Click;
            item.Set.Width = 40;
            item.Set.Content = "Set";
            item.UI.Children.Add(item.Set);
            Canvas.SetTop(item.Set, 20);
            Canvas.SetLeft(item.Set, 75 + 113);

            item._Clear = new TextBlock();
            item._Clear.Text = "Clear";
            item.UI.Children.Add(item._Clear);
            Canvas.SetTop(item._Clear, 8);
            Canvas.SetLeft(item._Clear, 75 + 113 + 68);

            item._Set = new TextBlock();
            item._Set.Text = "Set";
            item.UI.Children.Add(item._Set);
            Canvas.SetTop(item._Set, 8);
            Canvas.SetLeft(item._Set, 75 + 113 + 68);

            GPOUI.Children.Add(item.UI);
            Canvas.SetTop(item.UI, 5 + index * 50);

            item.Label_Requests = new List<IDeleted>();
            GPO_Views[index] = item;
        }




        /// <summary>
        /// Every edit that is not suppressed sends the box's full current text, so each keystroke
        /// adds one request to the row's list. The completion handler passed in is the one that the
        /// GPIOs setter later removes from each request's PropertyChanged. With no source attached,
        /// edits are not sent.
        /// </summary>
        void UserLabel_GPI_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreChanges)
                return;
            var TB = sender as TextBox;
            if (_Tallies != null)
            {
                uint index = (uint)TB.Tag;
                GPI_Views[index].Label_Requests.Add(_Tallies.Tallies_InBound_Request_Label(index, TB.Text, GPI_Views_Label_Requests_PropertyChanged));
            }
        }

        /// <summary>
        /// Outbound counterpart of UserLabel_GPI_TextChanged, using the same Tag and request rules.
        /// </summary>
        void UserLabel_GPO_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreChanges)
                return;
            var TB = sender as TextBox;
            if (_Tallies != null)
            {
                uint index = (uint)TB.Tag;
                GPO_Views[index].Label_Requests.Add(_Tallies.Tallies_OutBound_Request_Label(index, TB.Text, GPO_Views_Label_Requests_PropertyChanged));
            }
    }

    /// <summary>
    /// When a request reports "Deleted", it is unsubscribed and removed from the first row holding
    /// it. Once a row's list is empty, later labels from the source are written into its box again;
    /// the box is not refreshed at that moment.
    /// </summary>
    private void GPI_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted K = (IDeleted)sender;
                for (int i=0; i< GPI_Views.Count(); ++i)
                {
                    if (GPI_Views[i].Label_Requests.Contains(K))
                    {
                        K.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
                        GPI_Views[i].Label_Requests.Remove(K);
                        return;
                    }
                }
            }

        }
        /// <summary>
        /// Outbound counterpart: it clears finished requests from GPO_Views in the same way.
        /// </summary>
        private void GPO_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Deleted")
            {
                IDeleted K = (IDeleted)sender;
                for (int i = 0; i < GPO_Views.Count(); ++i)
                {
                    if (GPO_Views[i].Label_Requests.Contains(K))
                    {
                        K.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
                        GPO_Views[i].Label_Requests.Remove(K);
                        return;
                    }
                }
            }

        }





        /// <summary>
        /// Builds all 64 rows per side before anything is attached, then applies the empty layout
        /// (heights 10, line end points 8), which the GPIOs setter restores when given null.
        /// </summary>
        public TalliesView()
        {
            InitializeComponent();

            for (uint i = 0; i < MaxGPIO; ++i)
            {
                Create_InBound_View(i);
                Create_OutBound_View(i);
            }

            BiggestGPI = -1;
            GPIUI.Height = 50 - 40;
            GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 - 40);
            GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 - 40);

            BiggestGPO = -1;
            GPOUI.Height = 50 - 40;
            GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 48 - 40);
            GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 48 - 40);



        }

        /// <summary>
        /// Only sends the request; the row itself changes when the source updates the outbound
        /// state dictionary and Tallies_OutBound_State_Changed runs.
        /// </summary>
        private void GPO_Set_Click(object sender, RoutedEventArgs e)
        {
            if (_Tallies != null)
            {
                var B = sender as Button;
                uint Index = (uint)B.Tag;
                _Tallies.Tallies_OutBound_Request_State(Index, EGPIO_State.Set); 
            }
        }
        /// <summary>
        /// Same as GPO_Set_Click but requests Cleared.
        /// </summary>
        private void GPO_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_Tallies != null)
            {
                var B = sender as Button;
                uint Index = (uint)B.Tag;
                _Tallies.Tallies_OutBound_Request_State(Index, EGPIO_State.Cleared); 
            }
        }


    }
}
