using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05UMDClientColorSelectorView.xaml
    /// </summary>
    public partial class BarnMini05UMDClientColorSelectorView : UserControl, INotifyPropertyChanged
    {
        private bool IgnoreChanges = false;

        /// <summary>
        /// Comma-separated colour codes, one for each index 0 to 15. Missing fields count as 0,
        /// fields past the sixteenth are ignored, and a non-numeric field makes int.Parse throw.
        /// Only indices whose colour differs are pushed to the selectors. The string is stored as
        /// given: "1,2" sets index 0 to Red and index 1 to Green, leaves the rest Off, and Value
        /// stays "1,2". Setting Value raises no PropertyChanged.
        /// </summary>
        public string Value
        {
            get { return _Value; }
            set
            {
                string[] stringArray = value.Split(XdataSplitter);
                for (uint index = 0; index < 16; index++)
                {
                    int color = 0;
                    if (index < stringArray.Count())
                        color = int.Parse(stringArray[index]);
                    if(!_color_array.ContainsKey(index) || (int)(_color_array[index])!= color)
                        Color_from_device(index, (BarnMini05.UMDClient.eTallyColor)color);
                }
                _Value = value;            
            }
        }
        /// <summary>
        /// Colour codes index ColorList directly, so only 0 to 3 are accepted. IgnoreChanges stops
        /// the resulting SelectionChanged from reporting the value back as a user change.
        /// </summary>
        private void Color_from_device(uint index,BarnMini05.UMDClient.eTallyColor color)
        {
            IgnoreChanges = true;
            _color_array[index] = color;
                            // Each selector's name is its index written in binary, so UI0101 is
                            // index 5.
                            switch (index)
                            {
                case 0 : UI0000.SelectedItem = ColorList[(int)color]; break;
                case 1 : UI0001.SelectedItem = ColorList[(int)color]; break;
                case 2 : UI0010.SelectedItem = ColorList[(int)color]; break;
                case 3 : UI0011.SelectedItem = ColorList[(int)color]; break;
                case 4 : UI0100.SelectedItem = ColorList[(int)color]; break;
                case 5 : UI0101.SelectedItem = ColorList[(int)color]; break;
                case 6 : UI0110.SelectedItem = ColorList[(int)color]; break;
                case 7 : UI0111.SelectedItem = ColorList[(int)color]; break;
                case 8 : UI1000.SelectedItem = ColorList[(int)color]; break;
                case 9 : UI1001.SelectedItem = ColorList[(int)color]; break;
                case 10: UI1010.SelectedItem = ColorList[(int)color]; break;
                case 11: UI1011.SelectedItem = ColorList[(int)color]; break;
                case 12: UI1100.SelectedItem = ColorList[(int)color]; break;
                case 13: UI1101.SelectedItem = ColorList[(int)color]; break;
                case 14: UI1110.SelectedItem = ColorList[(int)color]; break;
                case 15: UI1111.SelectedItem = ColorList[(int)color]; break;
            }
            IgnoreChanges = false;
        }
        /// <summary>
        /// Only a real change made in a selector rebuilds Value, always with all sixteen fields,
        /// and raises PropertyChanged.
        /// </summary>
        private void Color_from_controller(uint index, BarnMini05.UMDClient.eTallyColor color)
        {
            if(!IgnoreChanges)            
            {
                if(!_color_array.ContainsKey(index) || _color_array[index] != color)
                {
                    _color_array[index] = color;
                    _Value = Xdata_string(_color_array);
                    NotifyPropertyChanged("Value");
                }
            }
        }
        private Dictionary<uint, BarnMini05.UMDClient.eTallyColor> _color_array = new Dictionary<uint, BarnMini05.UMDClient.eTallyColor>();
        private string _Value = "";
        /// <summary>
        /// Absent indices are written as 0. With only index 0 set to 3, the result is "3" followed
        /// by fifteen ",0".
        /// </summary>
        private string Xdata_string(Dictionary<uint, BarnMini05.UMDClient.eTallyColor> source)
        {
            string txt = "";
            for (uint i = 0; i < 16; i++)
            {
                if (i != 0)
                    txt += ",";
                if (source.ContainsKey(i))
                    txt += ((int)source[i]).ToString();
                else txt += "0";
            }
            return txt;
        }

        public BarnMini05UMDClientColorSelectorView()
        {
            InitializeComponent();
            // Each item's Key equals its position in the list, which Color_from_device relies on
            // when it indexes by colour code.
            ColorList = new List<ColorItem> {
                            new ColorItem(0, "Off",Brushes.Black, Brushes.White),
                            new ColorItem(1, "Red", Brushes.Red,Brushes.White),
                            new ColorItem(2, "Green",Brushes.Green,Brushes.Black),
                            new ColorItem(3, "Amber", Brushes.Orange,Brushes.Black)
                        };
            UI0000.ItemsSource = ColorList;
            UI0001.ItemsSource = ColorList;
            UI0010.ItemsSource = ColorList;
            UI0011.ItemsSource = ColorList;
            UI0100.ItemsSource = ColorList;
            UI0101.ItemsSource = ColorList;
            UI0110.ItemsSource = ColorList;
            UI0111.ItemsSource = ColorList;
            UI1000.ItemsSource = ColorList;
            UI1001.ItemsSource = ColorList;
            UI1010.ItemsSource = ColorList;
            UI1011.ItemsSource = ColorList;
            UI1100.ItemsSource = ColorList;
            UI1101.ItemsSource = ColorList;
            UI1110.ItemsSource = ColorList;
            UI1111.ItemsSource = ColorList;
            // Tags are boxed ints; UI_SelectionChanged unboxes them as int before converting to
            // uint.
            UI0000.Tag = 0;
            UI0001.Tag = 1;
            UI0010.Tag = 2;
            UI0011.Tag = 3;
            UI0100.Tag = 4;
            UI0101.Tag = 5;
            UI0110.Tag = 6;
            UI0111.Tag = 7;
            UI1000.Tag = 8;
            UI1001.Tag = 9;
            UI1010.Tag = 10;
            UI1011.Tag = 11;
            UI1100.Tag = 12;
            UI1101.Tag = 13;
            UI1110.Tag = 14;
            UI1111.Tag = 15;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private static readonly char[] XdataSplitter = ",".ToCharArray();

        private void UI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox sender_UI = (ComboBox)sender;
            // A cleared selection reports nothing.
            if (sender_UI.SelectedItem!=null)
                Color_from_controller((uint)(int)sender_UI.Tag, (BarnMini05.UMDClient.eTallyColor)(((ColorItem)sender_UI.SelectedItem).Key));
        }
        
        private class ColorItem
        {
            public uint Key { get; set; }
            public Brush BackgroundBrush { get; set; }
            public Brush ForegroundBrush { get; set; }
            public string Label { get; set; }
            public ColorItem(uint Key,string Label,Brush Background, Brush Foreground)
            {
                this.Key = Key;
                this.Label = Label;
                this.BackgroundBrush = Background;
                this.ForegroundBrush = Foreground;
            }
        }
        private List<ColorItem> ColorList = new List<ColorItem>();
    }
}
