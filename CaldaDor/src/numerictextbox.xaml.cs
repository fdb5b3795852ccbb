/*
 * A WPF control that holds an integer clamped between Minimum and Maximum, shows it in a text box
 * with up and down buttons, and displays a suffix label. Typed text goes through TextChanged,
 * which parses it and assigns Value. The Value setter clamps the number, rewrites the text, keeps
 * the caret in place, and raises PropertyChanged and ValueChanged. The buttons and arrow keys only
 * rewrite the text, so they reach Value through the same TextChanged path. Minimum and Maximum
 * both start at zero, so they must be set before Value can hold any other number.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CaldaDor
{
    public partial class NumericTextbox : UserControl, INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string _Suffix;
		public string Suffix
		{
			get
			{
				return _Suffix;
			}
			set
            {
				// A null suffix is stored as an empty string, so the equality check and the label
				// agree.
				var value2 = value ?? "";

                if (_Suffix == value2)
				{
					return;
				}

				_Suffix = value2;
				UISuffix.Content = value2;

				NotifyPropertyChanged("Suffix");
			}
		}

		private int _MinValue;
		public int Minimum
		{
			get
			{
				return _MinValue;
			}
			set
			{
				if (_MinValue == value)
				{
					return;
				}

				_MinValue = value;

				NotifyPropertyChanged("Minimum");
			}
		}

		private int _MaxValue;
		public int Maximum
		{
			get
			{
				return _MaxValue;
			}
			set
			{
				if (_MaxValue == value)
				{
					return;
				}

				_MaxValue = value;

				NotifyPropertyChanged("Maximum");
			}
		}

		private int _Value;

		public delegate void ValueChangeEvent(object sender, RoutedPropertyChangedEventArgs<object> e);
		public event ValueChangeEvent ValueChanged;

		public int Value
		{
			get
			{
				return _Value;
			}
			set
			{
				if (_Value == value)
				{
					return;
				}

				// Clamping example: with Minimum 0 and Maximum 10, assigning 15 gives 10.
				int value2 = value;
				if (value2 > _MaxValue)
				{
					value2 = _MaxValue;
				}
				if (value2 < _MinValue)
				{
					value2 = _MinValue;
				}
				// The clamped result equals the current value, for example typing 15 while Value
				// is already 10. The text is reset to the stored number and the caret moves to the
				// end, and no events are raised.
				if (value2 == _Value)
				{
					if (this.NTBTextBox.Text != this._Value.ToString())
					{
						this.NTBTextBox.Text = this._Value.ToString();
						this.NTBTextBox.CaretIndex = this.NTBTextBox.Text.Count();
					}
					return;
				}

				int prevValue = _Value;
				_Value = value2;

                // The caret is read before the text is rewritten. A caret that was at the end
                // stays at the end even if the number's length changes.
                int caretIndex = this.NTBTextBox.CaretIndex;
                bool caretAtEnd = caretIndex == this.NTBTextBox.Text.Count();
                

                // This assignment re-enters TextChanged, which parses the same number and assigns
                // it back to Value. That nested call returns at the first equality check.
                this.NTBTextBox.Text = this._Value.ToString();

				if (caretAtEnd)
				{
					this.NTBTextBox.CaretIndex = this.NTBTextBox.Text.Count();
				}
				else
				{
					this.NTBTextBox.CaretIndex = caretIndex;
				}

				NotifyPropertyChanged("Value");

				this.ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(prevValue, value2));
			}
		}

        /// <summary>
        /// Holds the last text that parsed as an int, so invalid edits can be reverted to it.
        /// </summary>
        string PreviousOK = "";

		//NumericTextbox
		//
		//This Textbox is for only Numeric Input. Allows you to add the posibility to Scroll through the numbers by touching the arrows.

		public NumericTextbox()
		{
			InitializeComponent();

			NTBTextBox.Text = "0";
		}

		private void NTBButtonUP_Click(object sender, RoutedEventArgs e)
		{
			int NumValue;
			if (NTBTextBox.Text != "")
			{
				// The text is expected to parse here, because TextChanged replaces anything
				// int.TryParse rejects.
				NumValue = Convert.ToInt32(NTBTextBox.Text);
			}
			else
			{
				NumValue = 0;
			}

			// The new text is not assigned to Value directly; TextChanged parses it and sets
			// Value.
			if (NumValue < _MaxValue)
			{
				int caretIndex = NTBTextBox.CaretIndex;
				bool caretAtEnd = caretIndex == NTBTextBox.Text.Count();

                NTBTextBox.Text = Convert.ToString(NumValue + 1);

				if (caretAtEnd)
				{
					NTBTextBox.CaretIndex = NTBTextBox.Text.Count();
				}
				else
				{
					NTBTextBox.CaretIndex = caretIndex;
				}
			}
		}

		private void NTBButtonDown_Click(object sender, RoutedEventArgs e)
		{
			int NumValue;
			if (NTBTextBox.Text != "")
			{
				NumValue = Convert.ToInt32(NTBTextBox.Text);
			}
			else
			{
				NumValue = 0;
			}

			if (NumValue > _MinValue)
			{
				int caretIndex = NTBTextBox.CaretIndex;
				bool caretAtEnd = caretIndex == NTBTextBox.Text.Count();

				NTBTextBox.Text = Convert.ToString(NumValue - 1);

				if (caretAtEnd)
				{
					NTBTextBox.CaretIndex = NTBTextBox.Text.Count();
				}
				else
				{
					NTBTextBox.CaretIndex = caretIndex;
				}
			}
		}

		private void NTBTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				// The arrow key fires the button's Click handler, then reflection calls Button's
				// non-public IsPressed setter so the button looks pressed. PreviewKeyUp clears
				// that state.
				NTBButtonUP.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				var method = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
				if (method != null)
					method.Invoke(NTBButtonUP, new object[] { true });
			}

			if (e.Key == Key.Down)
			{
				NTBButtonDown.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				var method = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
				if (method != null)
					method.Invoke(NTBButtonDown, new object[] { true });
			}
		}

		private void NTBTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{

			if (e.Key == Key.Up)
			{
				var method = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
				if (method != null)
					method.Invoke(NTBButtonUP, new object[] { false });;
			}
			if (e.Key == Key.Down)
			{
				var method = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
				if (method != null)
					method.Invoke(NTBButtonDown, new object[] { false });;
			}
		}

		private void NTBTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			int NumValue = 0;
			if (NTBTextBox.Text != "")
			{
				// Reverting re-raises TextChanged with the last valid text. Empty text skips
				// parsing and leaves NumValue at 0, which the Value setter then clamps.
				if (!int.TryParse(NTBTextBox.Text, out NumValue))
				{
					NTBTextBox.Text = PreviousOK;
					return;

				}
				else
				{
					PreviousOK = NTBTextBox.Text;

					int.TryParse(NTBTextBox.Text, out NumValue);

				}
			}

			this.Value = NumValue;
		}
	}
}
