/*
 * Shows one SFPModuleProperty as an editable widget chosen by its ValueType, and writes user edits
 * back to it. The bindable Item dependency property passes each new value to RealItem. RealItem
 * moves the PropertyChanged subscription from the old property to the new one and redraws at once.
 * RealItem_PropertyChanged then puts one of four widgets, all built once in the constructor, into
 * ChildPlacement and loads them from the property. Edits flow back through the small change
 * handlers and TextBox_CommitText, which write to Item only when the widget matches the current
 * ValueType.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CaldaDor
{
    /// <summary>
    /// Interaction logic for SFPModulePropertyView.xaml
    /// </summary>
    public partial class SFPModulePropertyView : UserControl
    {
        #region Subscription Update
        /// <summary>
        /// Item Property for subscribing to properties of a SFPModule
        /// </summary>
        private static readonly DependencyProperty ItemProperty =
          DependencyProperty.Register("Item", typeof(SFPModules.SFPModule.SFPModuleProperty), typeof(SFPModulePropertyView),
          new UIPropertyMetadata(new PropertyChangedCallback(ItemChangedCallback)));

        /// <summary>
        /// Change Handler for the change callback on Item Property
        /// </summary>
        private static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SFPModulePropertyView)d).RealItem = e.NewValue as SFPModules.SFPModule.SFPModuleProperty;
        }

        /// <summary>
        /// Property for get/set subscription To an I2CProperty from a device
        /// </summary>
        public SFPModules.SFPModule.SFPModuleProperty Item
        {
            get { return (SFPModules.SFPModule.SFPModuleProperty)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        #endregion

        #region RealItem Property
        /// <summary>
        /// Private Property for get to Actual signal on connected device.
        /// This is to be able to perform subscription clean-up when signal changes
        /// </summary>
        private SFPModules.SFPModule.SFPModuleProperty _realItem;

        /// <summary>
        ///  Source for Item is a itemsource and might be binded to a new signal while control is active
        /// therefor a subscription clean-up is needed. 
        /// </summary>
        private SFPModules.SFPModule.SFPModuleProperty RealItem
        {
            // Swaps subscriptions in a fixed order: detach the handler from the old property,
            // store the new one, attach to it, then redraw once so the widget shows the new
            // property even if it never raises PropertyChanged.
            set
            {
                // Assigning the same property again does nothing, which also keeps the handler
                // from being subscribed twice to one object.
                if (_realItem == value) return;
                if (_realItem != null) _realItem.PropertyChanged -= new PropertyChangedEventHandler(RealItem_PropertyChanged);
                _realItem = value;
                if (_realItem != null) _realItem.PropertyChanged += new PropertyChangedEventHandler(RealItem_PropertyChanged);
                // Calls the handler directly. For null it passes a null sender, which makes the
                // handler empty ChildPlacement. The "dummy" name is never inspected, because the
                // handler redraws from every field whichever property changed.
                RealItem_PropertyChanged(_realItem, _realItem != null ? new PropertyChangedEventArgs("dummy") : null);
            }
        }
        #endregion

        #region eventhandler after subscription on property and event for PropertyChanged
        //-----------------------------------------------------------------------------
        // Register to updates from the DeviceProperty
        // Reset Widget accordingly to get notified of change when user changes Value of Widget
        //-----------------------------------------------------------------------------
        private bool IgnoreChanges = false;

        /// <summary>
        /// Eventhandler after subscription on property and event for PropertyChanged on Property
        /// </summary>
        private void RealItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set only while a text box focus-loss commit runs. Writing to Item there can raise
            // PropertyChanged, and returning here keeps the handler from resetting the text box
            // during that write.
            if (IgnoreChanges)
                return;

            // A null sender comes from the RealItem setter when the item is cleared, and the view
            // then shows nothing.
            if (sender == null)
            {
                ChildPlacement.Child = null;
                return;
            }

            // Each branch first puts the matching widget into ChildPlacement, then loads the value
            // and the enabled state, so a read-only property shows a disabled widget.
            switch (_realItem.ValueType)
            {
                #region each ValueType
                case TorneTraProperty.EValueType.Boolean:
                    ChildPlacement.Child = ValueCheckBox;
                    ValueCheckBox.IsEnabled = _realItem.Writable;
                    ValueCheckBox.IsChecked = _realItem.ValueBoolean;
                    break;

                case TorneTraProperty.EValueType.Enum:
                    ChildPlacement.Child = ValueComboBox;
                    ValueComboBox.IsEnabled = _realItem.Writable;
                    ValueComboBox.ItemsSource = _realItem.Enums;
                    ValueComboBox.DisplayMemberPath = "Label";
                    // Maps the stored integer to a list position by matching EnumEntry.Index,
                    // because indexes need not equal positions. For example, entries with Index 0,
                    // 5 and 9 and a ValueInteger of 5 select position 1. With no match,
                    // SelectedIndex keeps its previous value. Setting SelectedIndex can raise
                    // SelectionChanged, whose handler writes the same index back to Item.
                    for (int i = 0; i < _realItem.Enums.Count; i++)
                    {
                        if (_realItem.Enums[i].Index == _realItem.ValueInteger)
                        {
                            ValueComboBox.SelectedIndex = i;
                        }
                    }
                    break;

                case TorneTraProperty.EValueType.Integer:
                    {
                        String SuffixText = "";
                        // A computed reading is shown beside the number only when the raw value is
                        // scaled or shifted, or when the property is read-only and so has no
                        // editable box showing it.
                        if ((_realItem.IntegerOffset != 0) || (_realItem.IntegerScale != 1.0M) || (!_realItem.Writable))
                        {
                            // The display value is the raw value times the scale, plus the offset.
                            // For example, ValueInteger 200, IntegerScale 0.5 and IntegerOffset 10
                            // give 110.
                            decimal ix = (_realItem.ValueInteger * _realItem.IntegerScale) + (_realItem.IntegerOffset);
                            // G5 rounds to five significant digits and switches to exponent form
                            // once a number needs six integer digits, so larger values are printed
                            // in full instead; for example, 123456 prints as 123456.
                            if (ix > 10000)
                            {
                                SuffixText = ix.ToString();
                            }
                            else
                            {
                                SuffixText = ix.ToString("G5");
                            }
                        }
                        SuffixText = SuffixText + " " + _realItem.IntegerSuffix;

                        ChildPlacement.Child = ValueNumericStackPanel;
                        // A writable integer gets the NumericTextbox, bounded by IntegerMinValue
                        // and IntegerMaxValue. A read-only one collapses the box and leaves only
                        // the suffix text.
                        if (_realItem.Writable)
                        {
                            ValueNumeric.Visibility = Visibility.Visible;

                            ValueNumeric.Minimum = _realItem.IntegerMinValue;
                            ValueNumeric.Maximum = _realItem.IntegerMaxValue;
                            ValueNumeric.Minimum = _realItem.IntegerMinValue;
                            ValueNumeric.Maximum = _realItem.IntegerMaxValue;
                            ValueNumeric.Value = _realItem.ValueInteger;
                            ValueNumeric.IsEnabled = _realItem.Writable;
                        }
                        else
                        {
                            ValueNumeric.Visibility = Visibility.Collapsed;
                        }
                        if (SuffixText != "")
                        {
                            ValueNumericSuffix.Text = " " + SuffixText;
                        }
                        else
                        {
                            ValueNumericSuffix.Text = "";
                        }
                    }
                    break;

                case TorneTraProperty.EValueType.String:
                case TorneTraProperty.EValueType.IPv6:
                case TorneTraProperty.EValueType.IP:
                case TorneTraProperty.EValueType.IPv4Net:
                case TorneTraProperty.EValueType.IPv6Net:
                case TorneTraProperty.EValueType.IPNet:
                // IPv4 has no label here and reaches TextBox_SetValueFromSource through default,
                // like every other type not handled above.
                default:
                    TextBox_SetValueFromSource();
                    break;
                #endregion
            }
        }

        private void TextBox_SetValueFromSource()
        {
            switch (_realItem.ValueType)
            {
                case TorneTraProperty.EValueType.IPv4:
                case TorneTraProperty.EValueType.IPv6:
                case TorneTraProperty.EValueType.IP:
                    ChildPlacement.Child = ValueTextBox;
                    ValueTextBox.Text = _realItem.ValueIP.ToString();
                    ValueTextBox.IsEnabled = _realItem.Writable;
                    break;

                case TorneTraProperty.EValueType.IPv4Net:
                case TorneTraProperty.EValueType.IPv6Net:
                case TorneTraProperty.EValueType.IPNet:
                    ChildPlacement.Child = ValueTextBox;
                    ValueTextBox.Text = _realItem.ValueIP.ToString() + "/" + _realItem.ValueIPPrefix.ToString();
                    ValueTextBox.IsEnabled = _realItem.Writable;
                    break;

                case TorneTraProperty.EValueType.String:
                default:
                    ChildPlacement.Child = ValueTextBox;
                    ValueTextBox.Text = _realItem.Value;
                    ValueTextBox.IsEnabled = _realItem.Writable;
                    break;
            }
        }
        #endregion

        #region Widgets to use dependant on valuetype
        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly CheckBox ValueCheckBox;

        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly StackPanel ValueNumericStackPanel;

        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly TextBlock ValueNumericSuffix;

        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly NumericTextbox ValueNumeric;

        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly ComboBox ValueComboBox;

        /// <summary>
        /// Widget on where to place the eventual child dependant on valuetype of property
        /// </summary>
        private readonly TextBox ValueTextBox;
        #endregion

        /// <summary>
        /// Builds the reusable widgets once in code. None of them is shown until
        /// RealItem_PropertyChanged places one in ChildPlacement, and their event handlers are
        /// wired here.
        /// </summary>
        public SFPModulePropertyView()
        {
            InitializeComponent();

            ValueCheckBox = new CheckBox();
            ValueCheckBox.VerticalAlignment = VerticalAlignment.Center;
            ValueCheckBox.HorizontalAlignment = HorizontalAlignment.Center;
            // Checked and Unchecked share one handler, because it simply copies IsChecked to the
            // property in either case.
            ValueCheckBox.Checked += new RoutedEventHandler(ValueCheckBox_Checked);
            ValueCheckBox.Unchecked += new RoutedEventHandler(ValueCheckBox_Checked);

            ValueNumeric = new NumericTextbox();
            ValueNumeric.MinWidth = 100;
            ValueNumeric.ValueChanged += new NumericTextbox.ValueChangeEvent(ValueNumeric_ValueChanged);

            ValueNumericSuffix = new TextBlock();

            // The numeric editor and its suffix text sit side by side in one horizontal panel,
            // which is placed as a single child.
            ValueNumericStackPanel = new StackPanel();
            ValueNumericStackPanel.Orientation = Orientation.Horizontal;
            ValueNumericStackPanel.Children.Add(ValueNumeric);
            ValueNumericStackPanel.Children.Add(ValueNumericSuffix);

            ValueComboBox = new ComboBox();
            ValueComboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            ValueComboBox.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            ValueComboBox.SelectionChanged += new SelectionChangedEventHandler(ValueComboBox_SelectionChanged);

            ValueTextBox = new TextBox();
            ValueTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            ValueTextBox.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            ValueTextBox.TextChanged += new TextChangedEventHandler(ValueTextBox_TextChanged);
            ValueTextBox.LostFocus += new RoutedEventHandler(ValueTextBox_LostFocus);
            // Both LostFocus and LostKeyboardFocus commit, so the value is written whichever focus
            // change comes first; the second commit parses the same text again.
            ValueTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(ValueTextBox_LostKeyboardFocus);
            ValueTextBox.KeyUp += new KeyEventHandler(ValueTextBox_KeyUp);
        }

        /// <summary>
        /// Escape reloads the text from the property and discards the edit. Enter or Return commits
        /// without needing a focus change. Other keys do nothing here, since validation runs from
        /// TextChanged.
        /// </summary>
        private void ValueTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                TextBox_SetValueFromSource();
            }
            else if ((e.Key == Key.Enter) || (e.Key == Key.Return))
            {
                TextBox_CommitText(true);
            }
        }

        /// <summary>
        /// Raises IgnoreChanges around the commit, so PropertyChanged raised by this write does not
        /// redraw the control while it is losing focus.
        /// </summary>
        private void ValueTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IgnoreChanges = true;
            TextBox_CommitText(true);
            IgnoreChanges = false;
        }

        /// <summary>
        /// The same guarded commit as the keyboard focus handler, for the logical focus event.
        /// </summary>
        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IgnoreChanges = true;
            TextBox_CommitText(true);
            IgnoreChanges = false;
        }

        /// <summary>
        /// Runs on every keystroke with Commit false. Address types are parsed only to colour the
        /// border red or clear it, and nothing is written to Item.
        /// </summary>
        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox_CommitText(false);
        }

        /// <summary>
        /// Checks the text box against Item.ValueType and, when Commit is true and parsing
        /// succeeds, writes the result to Item. Types that do not use the text box return at once.
        /// String is written without checks and only on commit. Any parse or range failure is
        /// caught and shown as a red border on ChildPlacement, and Item is left unchanged.
        /// </summary>
        private void TextBox_CommitText(bool Commit)
        {
            if (Item == null)
                return;
            switch (Item.ValueType)
            {
                default:
                    return;

                case TorneTraProperty.EValueType.String:
                    if (Commit)
                    {
                        Item.Value = ValueTextBox.Text;
                    }
                    break;

                case TorneTraProperty.EValueType.IPv4:
                case TorneTraProperty.EValueType.IPv6:
                case TorneTraProperty.EValueType.IP:
                    try
                    {
                        // IPAddress.Parse accepts both families, so the checks below narrow the
                        // result to what the ValueType allows. For example, "::1" entered for an
                        // IPv4 property throws and lands in the catch.
                        System.Net.IPAddress NewValue = System.Net.IPAddress.Parse(ValueTextBox.Text);
                        if ((Item.ValueType == TorneTraProperty.EValueType.IPv4) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            throw new Exception("Only IPv4 is allowed");
                        }
                        if ((Item.ValueType == TorneTraProperty.EValueType.IPv6) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6))
                        {
                            throw new Exception("Only IPv6 is allowed");
                        }
                        if ((Item.ValueType == TorneTraProperty.EValueType.IP) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            throw new Exception("Only IPv4 and IPv6 is allowed");
                        }
                        if (Commit)
                        {
                            Item.ValueIP = NewValue;
                        }
                        // A transparent border marks valid text. Resetting it here clears a
                        // previously red border once the text parses.
                        ChildPlacement.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    }
                    catch
                    {
                        ChildPlacement.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    break;

                case TorneTraProperty.EValueType.IPv4Net:
                case TorneTraProperty.EValueType.IPv6Net:
                case TorneTraProperty.EValueType.IPNet:
                    try
                    {
                        String[] Split = ValueTextBox.Text.Split(new Char[] { '/' });
                        int PrefixLength = Int32.Parse(Split[1]);
                        System.Net.IPAddress NewValue = System.Net.IPAddress.Parse(Split[0]);

                        if ((Item.ValueType == TorneTraProperty.EValueType.IPv4Net) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            throw new Exception("Only IPv4 is allowed");
                        }
                        if ((Item.ValueType == TorneTraProperty.EValueType.IPv6Net) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6))
                        {
                            throw new Exception("Only IPv6 is allowed");
                        }
                        if ((Item.ValueType == TorneTraProperty.EValueType.IPNet) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) && (NewValue.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            throw new Exception("Only IPv4 and IPv6 is allowed");
                        }
                        if (NewValue.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            if ((PrefixLength < 0) || (PrefixLength > 32))
                            {
                                throw new ArgumentOutOfRangeException("Prefix for IPv4 must be between 0 and 32 inclusivly");
                            }
                        }
                        if (NewValue.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        {
                            if ((PrefixLength < 0) || (PrefixLength > 128))
                            {
                                throw new ArgumentOutOfRangeException("Prefix for IPv6 must be between 0 and 128 inclusivly");
                            }
                        }
                        // Address and prefix are written only after both pass every check, so Item
                        // never receives half of a bad entry.
                        if (Commit)
                        {
                            Item.ValueIP = NewValue;
                            Item.ValueIPPrefix = PrefixLength;
                        }
                        ChildPlacement.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    }
                    catch
                    {
                        ChildPlacement.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes back only while the property is an Enum and something is selected, so clearing or
        /// reloading the list stores nothing. The entry's Index is stored, not its list position.
        /// </summary>
        private void ValueComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((Item.ValueType == TorneTraProperty.EValueType.Enum) && (ValueComboBox.SelectedItem != null))
            {
                Item.ValueInteger = (ValueComboBox.SelectedItem as TorneTraProperty.EnumEntry).Index;
            }
        }

        /// <summary>
        /// Only Integer properties take the numeric editor's value, so the shared widget cannot
        /// overwrite a property of another type.
        /// </summary>
        private void ValueNumeric_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Item.ValueType == TorneTraProperty.EValueType.Integer)
            {
                Item.ValueInteger = ValueNumeric.Value;
            }
        }

        /// <summary>
        /// Passes IsChecked straight through to ValueBoolean for both the checked and the unchecked
        /// event, and only while the property is Boolean.
        /// </summary>
        private void ValueCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Item.ValueType == TorneTraProperty.EValueType.Boolean)
            {
                Item.ValueBoolean = ValueCheckBox.IsChecked;
            }
        }
    }
}
