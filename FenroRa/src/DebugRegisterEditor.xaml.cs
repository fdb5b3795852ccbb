/*
 * Edits one debug register as a 16-bit index and value pair, with one row of editors for each bit
 * field. SelectedItemChanged fills the index and value text boxes from a register and rebuilds the
 * grid rows. It keeps the created controls in Data so the next call can remove them. Each row's
 * editor writes its field back into the value text box by parsing that text, replacing the field's
 * bits and reformatting it, so edits build up in the text rather than in the register object.
 * Button_Click parses both text boxes and raises Commit with the pair only when both succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for DebugRegisterEditor.xaml
    /// </summary>
    public partial class DebugRegisterEditor : UserControl
    {
        /// <summary>
        /// Controls of the rows now in TheGrid; each call to SelectedItemChanged removes these from
        /// the grid and refills the list.
        /// </summary>
        private List<DataPoint> Data = new List<DataPoint>();

        public DebugRegisterEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the field rows for NewValue. Passing null only clears the rows, and the index
        /// and value text boxes keep their previous text.
        /// </summary>
        public void SelectedItemChanged(DebugRegistersView.Register NewValue)
        {
            int CurrentRow = 0;
            // Remove the previous register's rows first; otherwise they would stay in the grid and
            // overlap the new rows placed in the same row numbers.
            foreach(DataPoint D in Data)
            {
                TheGrid.Children.Remove(D.L);
                TheGrid.Children.Remove(D.S);
                TheGrid.Children.Remove(D.C);
            }
            Data.Clear();
            if(NewValue == null)
            {
                return;
            }
            RegInput.Text = "0x" + NewValue.RealIndex.ToString("x4");
            ValueInput.Text = "0x" + NewValue.RealValue.ToString("x4");
            foreach (DebugRegistersView.SubRegister SR in NewValue.SubRegisters)
            {
                TextBlock L = new TextBlock();
                TextBlock S = new TextBlock();
                Control C;
                // Extract the field: shift it down to bit 0, then mask it to its width of
                // BitSliceHigh - BitSliceLow + 1 bits. For bits 7:4 the mask is 0xffff >> 12 =
                // 0xf, so a value of 0x00A5 gives 0xA.
                int Val = NewValue.RealValue>>SR.BitSliceLow;
                Val &= 0xffff>>(15- (SR.BitSliceHigh - SR.BitSliceLow));
                L.Text = SR.Name; L.Margin = new Thickness(1, 1, 10, 1);
                S.Margin = new Thickness(1, 1, 10, 1);
                // A single-bit field shows one bit number, and a wider one shows high:low, e.g.
                // 7:4.
                if (SR.BitSliceHigh == SR.BitSliceLow)
                {
                    S.Text = SR.BitSliceHigh.ToString();
                }
                else
                {
                    S.Text = SR.BitSliceHigh.ToString() + ":" + SR.BitSliceLow.ToString();
                }
                switch (SR.VisualizeHint)
                {
                    case DebugRegistersView.SubRegister.eVisualizeHint.Boolean:
                        {
                            CheckBox CB = new CheckBox();
                            // The initial state is set before the handlers are attached, so
                            // filling the row does not rewrite the value text.
                            CB.IsChecked = Val!=0;
                            // Checking the box sets bit BitSliceLow in the parsed value text;
                            // Int32Converter accepts decimal or 0x-prefixed hex. The result is
                            // written back as four-digit hex when RegInput starts with 0x,
                            // otherwise as decimal. A parse error is swallowed and leaves the text
                            // unchanged.
                            CB.Checked += delegate(object a, RoutedEventArgs b)
                            {
                                try
                                {
                                    int v = (int)new Int32Converter().ConvertFromString(ValueInput.Text);
                                    v |= 1 << SR.BitSliceLow;
                                    if (RegInput.Text.Length >= 2 && RegInput.Text.Substring(0, 2) == "0x")
                                    {
                                        ValueInput.Text = "0x" + v.ToString("x4");
                                    }
                                    else
                                    {
                                        ValueInput.Text = v.ToString();
                                    }
                                }
                                catch { }
                            };
                            // Clears the same bit, with the same parsing and output format as the
                            // Checked handler.
                            CB.Unchecked += delegate(object a, RoutedEventArgs b)
                            {
                                try
                                {
                                    int v = (int)new Int32Converter().ConvertFromString(ValueInput.Text);
                                    v &= ~(1 << SR.BitSliceLow);
                                    if (RegInput.Text.Length >= 2 && RegInput.Text.Substring(0, 2) == "0x")
                                    {
                                        ValueInput.Text = "0x" + v.ToString("x4");
                                    }
                                    else
                                    {
                                        ValueInput.Text = v.ToString();
                                    }
                                }
                                catch { }
                            };
                            C = CB;
                        }
                        break;
                    case DebugRegistersView.SubRegister.eVisualizeHint.Enumeration:
                        {
                            // Stays null when no enumeration key equals the field value, which
                            // leaves the combo box with no selection.
                            ComboBoxItem Selected=null;
                            ComboBox CB = new ComboBox();
                            foreach (KeyValuePair<uint, string> KVP in SR.Enumeration)
                            {
                                ComboBoxItem CBI = new ComboBoxItem();
                                // The key is kept as the item's Tag and shifted into place when
                                // the item is picked.
                                CBI.Tag = (int)KVP.Key;
                                CBI.Content = KVP.Value;
                                CB.Items.Add(CBI);
                                if((int)KVP.Key == Val)
                                {
                                    Selected = CBI;
                                }
                            }
                            if (Selected != null)
                            {
                                CB.SelectedItem = Selected;
                            }
                            CB.SelectionChanged += delegate(object a,SelectionChangedEventArgs b)
                            {
                                try
                                {
                                    int v = (int)new Int32Converter().ConvertFromString(ValueInput.Text);
                                    // m covers the field in place: for bits 5:3 it is 0xffff >> 13
                                    // = 7, shifted left by 3 to 0x38. The field bits are cleared,
                                    // then the selected key is ORed in at BitSliceLow.
                                    int m = 0xffff>>(15-(SR.BitSliceHigh-SR.BitSliceLow))<<SR.BitSliceLow;
                                    v &= ~m;
                                    v |= ((int)(((ComboBoxItem)(CB.SelectedItem)).Tag)) << SR.BitSliceLow;
                                    if (RegInput.Text.Length >= 2 && RegInput.Text.Substring(0, 2) == "0x")
                                    {
                                        ValueInput.Text = "0x" + v.ToString("x4");
                                    }
                                    else
                                    {
                                        ValueInput.Text = v.ToString();
                                    }
                                }
                                catch { }
                            };
                            C = CB;
                        }
                        break;
                    case DebugRegistersView.SubRegister.eVisualizeHint.Numeric:
                    default:
                        {
                            NumericTextbox NT = new NumericTextbox();
                            NT.Minimum = 0;
                            // Limits input to what the field can hold, e.g. 15 for a 4-bit field.
                            NT.Maximum = 0xffff >> (15 - (SR.BitSliceHigh - SR.BitSliceLow));
                            NT.Value = Val;
                            NT.MinWidth = 80;
                            // Attached after Value is set, so the initial value does not trigger a
                            // write. Replaces the field bits in the value text with the new number
                            // and formats the result as the other handlers do.
                            NT.ValueChanged += delegate(object a, RoutedPropertyChangedEventArgs<object> b)
                            {
                                try
                                {
                                    int v = (int)new Int32Converter().ConvertFromString(ValueInput.Text);
                                    int m = 0xffff >> (15 - (SR.BitSliceHigh - SR.BitSliceLow)) << SR.BitSliceLow;
                                    v &= ~m;
                                    v |= NT.Value << SR.BitSliceLow;
                                    if (RegInput.Text.Length >= 2 && RegInput.Text.Substring(0, 2) == "0x")
                                    {
                                        ValueInput.Text = "0x" + v.ToString("x4");
                                    }
                                    else
                                    {
                                        ValueInput.Text = v.ToString();
                                    }
                                }
                                catch { }
                            };
                            C = NT;
                        }
                        break;
                }
                // The label takes column 0 by default, the bit range column 1 and the editor
                // column 2, with one row per field in SubRegisters order.
                TheGrid.Children.Add(L); TheGrid.Children.Add(S); TheGrid.Children.Add(C);
                Grid.SetRow(L, CurrentRow); Grid.SetRow(S, CurrentRow); Grid.SetRow(C, CurrentRow);
                Grid.SetColumn(S, 1); Grid.SetColumn(C, 2);
                // Recorded so the next SelectedItemChanged call can remove these controls.
                Data.Add(new DataPoint(L,S,C));
                CurrentRow++;
            }
        }

        /// <summary>
        /// Holds the label, the bit-range text and the editor of one grid row.
        /// </summary>
        private struct DataPoint
        {
            public readonly TextBlock L, S;
            public readonly Control C;

            public DataPoint(TextBlock L, TextBlock S, Control C)
            {
                this.L = L;
                this.S = S;
                this.C = C;
            }
        }

        /// <summary>
        /// Raised by Button_Click with the register index as Key and the value as Value.
        /// </summary>
        public event EventHandler<KeyValuePair<ushort, ushort>> Commit;

        /// <summary>
        /// Parses the two text boxes independently, so each gets its own red or transparent border,
        /// then raises Commit only if both parsed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ushort Index=0;
            ushort Value=0;
            bool Errors = false;
            try
            {
                // An empty field counts as zero, and its text is replaced to show that.
                if (RegInput.Text == "") RegInput.Text = "0x0000";
                // Text longer than two characters that starts with 0x is parsed as hex without the
                // prefix; anything else, including a bare 0x, is parsed as decimal. Text that is
                // not a number or lies outside 0 to 65535 fails and turns the border red.
                if (RegInput.Text.Length > 2 && RegInput.Text.Substring(0, 2) == "0x")
                {
                    Index = ushort.Parse(RegInput.Text.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    Index = ushort.Parse(RegInput.Text, System.Globalization.CultureInfo.InvariantCulture);
                }
                RegBorder.BorderBrush = Brushes.Transparent;
            }
            catch
            {
                Errors = true;
                RegBorder.BorderBrush = Brushes.Red;
            }
            try
            {
                // Follows the same rules as the index: empty means 0x0000, a 0x prefix means hex,
                // anything else decimal, within 0 to 65535.
                if (ValueInput.Text == "") ValueInput.Text = "0x0000";
                if (ValueInput.Text.Length > 2 && ValueInput.Text.Substring(0, 2) == "0x")
                {
                    Value = ushort.Parse(ValueInput.Text.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    Value = ushort.Parse(ValueInput.Text, System.Globalization.CultureInfo.InvariantCulture);
                }
                ValueBorder.BorderBrush = Brushes.Transparent;
            }
            catch
            {
                Errors = true;
                ValueBorder.BorderBrush = Brushes.Red;
            }
            // Nothing is raised when either field failed or when no handler is attached.
            if(!Errors && Commit != null)
            {
                Commit(this, new KeyValuePair<ushort, ushort>(Index, Value));
            }
        }
    }
}
