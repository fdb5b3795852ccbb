/*
 * Provides a WPF control that acts as a boolean expression term: the user picks an input port from
 * a combo box, and the control reports whether that port's hardware detects a signal. The
 * constructor fills the combo box from the shared port collection and rebuilds it on every change
 * to that collection. Each rebuild subscribes to every port's name changes and to the four signal
 * sources of the port whose Id equals _InputValue. Signal changes flow through
 * Update_SignalDetected into StatusLabel and BooleanValue. Selection changes update _InputValue
 * and raise a change of Expression, and Dispose removes all of these subscriptions.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CaldaDor;
using System.Collections.Generic;
using Matrix = CaldaDor.Matrix;
using System.Collections.Specialized;

namespace TallyEditor
{
	public partial class LOS : UserControl, IBooleanExpression, IDisposable, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		bool _BooleanValue = false;
		/// <summary>
		/// Raises a change only when the value actually flips, so repeated signal updates with the
		/// same result stay silent.
		/// </summary>
		public bool BooleanValue { get => _BooleanValue; private set { if (_BooleanValue != value) { _BooleanValue = value; NotifyPropertyChanged("BooleanValue"); } } }
		#region Factory
		/// <summary>
		/// Receives the mouse events forwarded by the handlers below; SetOwner must be called
		/// before any of them fire, and Dispose clears it.
		/// </summary>
		private ExpressionContainer Owner;
		readonly IInputPorts InputPorts;

		public static ExpressionContainer CreateFactory(IInputPorts InputPorts)
		{
			ExpressionContainer expressionContainer = new ExpressionContainer();

			// The seed is the first port in collection order, which is not necessarily the lowest
			// Id; without ports it is 0.
			LOS ctrl = new LOS(InputPorts, InputPorts.InputPorts.FirstOrDefault()?.Id ?? 0);
			expressionContainer.Item = ctrl;
			// Only instances made here are marked as factories; NewExpression and Factory leave
			// IsFactory unset.
			expressionContainer.IsFactory = true;

			return expressionContainer;
		}

		/// <summary>
		/// Rebuilds a term from its text form. Input must be decimal text of a uint, or uint.Parse
		/// throws, and it becomes the port Id to select, so "7" gives Expression "L(7)".
		/// </summary>
		public static ExpressionContainer NewExpression(string Input, IInputPorts InputPorts)
		{
			ExpressionContainer expressionContainer = new ExpressionContainer();

			LOS ctrl = new LOS(InputPorts, uint.Parse(Input));
			expressionContainer.Item = ctrl;

			return expressionContainer;
		}

		public bool IsTargetOnly => false;
		#endregion

		/// <summary>
		/// Maps each listed port to its combo box entry so that a rename can update the right entry
		/// text; it is rebuilt in full on each collection change.
		/// </summary>
		Dictionary<Matrix.InputPort, ComboBoxItem> InputPortList = new Dictionary<Matrix.InputPort, ComboBoxItem>();
		Matrix.InputPort SelectedPort = null;
		/// <summary>
		/// Id of the chosen port; if it names no port in the collection, nothing is selected.
		/// </summary>
		uint _InputValue;
		/// <summary>
		/// True only while the constructor fills the combo box, so the selection made there does
		/// not run CB_SelectionChanged; being readonly, it can be cleared only in the constructor.
		/// </summary>
		readonly bool IgnoreChanges = true;

		public LOS(IInputPorts InputPorts, uint InputValue)
		{
			_InputValue = InputValue;
			this.InputPorts = InputPorts;
			InitializeComponent();

			((INotifyCollectionChanged)InputPorts.InputPorts).CollectionChanged += InputPorts_CollectionChanged;
			// Runs the handler once by hand to fill the combo box; the handler ignores the event
			// arguments and always rebuilds from the whole collection.
			InputPorts_CollectionChanged(InputPorts.InputPorts, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, InputPorts.InputPorts.ToList()));

			IgnoreChanges = false;
		}

		private void InputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Drops the old subscriptions before re-adding them below, so a port that stays in the
			// collection is not subscribed twice.
			foreach (KeyValuePair<Matrix.InputPort, ComboBoxItem> v in InputPortList)
			{
				v.Key.PropertyChanged -= V_PropertyChanged;
			}

			if (SelectedPort != null)
			{
				SelectedPort.ExtEqualizer.PropertyChanged -= ExtEqualizer_PropertyChanged;
				SelectedPort.IntEqualizer.PropertyChanged -= IntEqualizer_PropertyChanged;
				SelectedPort.ExtReclocker.PropertyChanged -= ExtReclocker_PropertyChanged;
				SelectedPort.IntReclocker.PropertyChanged -= IntReclocker_PropertyChanged;
				SelectedPort = null;
			}
			InputPortList.Clear();

			ComboBoxItem SelectedComboBox = null;

			CB.Items.Clear();

			// Cleared before the loop; if no port has an Id equal to _InputValue, the label stays
			// empty and BooleanValue keeps its last value.
			StatusLabel.Content = "";

			// ToArray takes a snapshot before sorting, so entries appear in ascending Id order
			// whatever the collection order is.
			foreach (Matrix.InputPort v in InputPorts.InputPorts.ToArray().OrderBy(n => n.Id))
			{
				ComboBoxItem cbi = new ComboBoxItem()
				{
					Content = v.Name + " - " + v.Customname,
					Tag = v
				};

				CB.Items.Add(cbi);
				v.PropertyChanged += V_PropertyChanged;
				InputPortList.Add(v, cbi);
            
				if (v.Id == _InputValue)
				{
					SelectedComboBox = cbi;

					SelectedPort = v;
					SelectedPort.ExtEqualizer.PropertyChanged += ExtEqualizer_PropertyChanged;
					SelectedPort.IntEqualizer.PropertyChanged += IntEqualizer_PropertyChanged;
					SelectedPort.ExtReclocker.PropertyChanged += ExtReclocker_PropertyChanged;
					SelectedPort.IntReclocker.PropertyChanged += IntReclocker_PropertyChanged;
					Update_SignalDetected();
				}
			}
		
			// Once the constructor has finished, setting the selection here fires
			// CB_SelectionChanged, which resubscribes the same port and raises an Expression
			// change.
			if (SelectedComboBox != null)
			{
				CB.SelectedItem = SelectedComboBox;
				SelectedComboBox = null;
			}
		}

		/// <summary>
		/// Picks the first usable signal source in the order internal reclocker, internal
		/// equalizer, external reclocker, external equalizer, where usable means non-null with a
		/// HardwareType.Id other than 1. HasSignal shows "LOS" and sets BooleanValue true. NoSignal
		/// shows "no LOS" and any other value shows "unknown", and both set it false. With no port
		/// or no usable source, the label is "unknown" and the value is false.
		/// </summary>
		private void Update_SignalDetected()
		{
			if (SelectedPort != null)
			{
				if (SelectedPort.IntReclocker != null && SelectedPort.IntReclocker.HardwareType.Id != 1)
				{
					switch (SelectedPort.IntReclocker.SignalDetected)
					{
						case CaldaDor.HardwareTypeInstance.ESignalDetected.NoSignal: StatusLabel.Content = "no LOS"; break;
						case CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal: StatusLabel.Content = "LOS"; break;
						default: StatusLabel.Content = "unknown"; break;
					}
					BooleanValue = SelectedPort.IntReclocker.SignalDetected == CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal;
				}
				else if (SelectedPort.IntEqualizer != null && SelectedPort.IntEqualizer.HardwareType.Id != 1)
				{
					switch (SelectedPort.IntEqualizer.SignalDetected)
					{
						case CaldaDor.HardwareTypeInstance.ESignalDetected.NoSignal: StatusLabel.Content = "no LOS"; break;
						case CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal: StatusLabel.Content = "LOS"; break;
						default: StatusLabel.Content = "unknown"; break;
					}
					BooleanValue = SelectedPort.IntEqualizer.SignalDetected == CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal;
				}
				else if (SelectedPort.ExtReclocker != null && SelectedPort.ExtReclocker.HardwareType.Id != 1)
				{
					switch (SelectedPort.ExtReclocker.SignalDetected)
					{
						case CaldaDor.HardwareTypeInstance.ESignalDetected.NoSignal: StatusLabel.Content = "no LOS"; break;
						case CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal: StatusLabel.Content = "LOS"; break;
						default: StatusLabel.Content = "unknown"; break;
					}
					BooleanValue = SelectedPort.ExtReclocker.SignalDetected == CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal;
				}
				else if (SelectedPort.ExtEqualizer != null && SelectedPort.ExtEqualizer.HardwareType.Id != 1)
				{
					switch (SelectedPort.ExtEqualizer.SignalDetected)
					{
						case CaldaDor.HardwareTypeInstance.ESignalDetected.NoSignal: StatusLabel.Content = "no LOS"; break;
						case CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal: StatusLabel.Content = "LOS"; break;
						default: StatusLabel.Content = "unknown"; break;
					}
					BooleanValue = SelectedPort.ExtEqualizer.SignalDetected == CaldaDor.HardwareTypeInstance.ESignalDetected.HasSignal;
				}
				else { StatusLabel.Content = "unknown"; BooleanValue = false; }
			}
			else { StatusLabel.Content = "unknown"; BooleanValue = false; }

		}

		/// <summary>
		/// Each of the four handlers reacts only to SignalDetected and re-evaluates every source,
		/// since the source that changed may rank below the one currently in use.
		/// </summary>
		private void ExtEqualizer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SignalDetected") Update_SignalDetected();
		}

		private void IntEqualizer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SignalDetected") Update_SignalDetected();
		}

		private void ExtReclocker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SignalDetected") Update_SignalDetected();
		}

		private void IntReclocker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SignalDetected") Update_SignalDetected();
		}

		/// <summary>
		/// Keeps an entry's text in step with a port's renaming; for example, Name "IN1" and
		/// Customname "Cam" give "IN1 - Cam". Ports missing from InputPortList are ignored.
		/// </summary>
		private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Matrix.InputPort input = (Matrix.InputPort)sender;
			if (e.PropertyName == "Customname" || e.PropertyName == "Name")
			{
				if(InputPortList.ContainsKey(input))
				{
					InputPortList[input].Content = input.Name + " - " + input.Customname;
				}
			}
		}

		/// <summary>
		/// Setting InputPortList to null lets a second call skip the collection unsubscription, and
		/// the SelectedPort check does the same for the signal handlers.
		/// </summary>
		public void Dispose()
		{
			Owner = null;

			if (InputPortList != null)
			{
				((INotifyCollectionChanged)InputPorts.InputPorts).CollectionChanged -= InputPorts_CollectionChanged;

				foreach (KeyValuePair<Matrix.InputPort, ComboBoxItem> v in InputPortList)
				{
					v.Key.PropertyChanged -= V_PropertyChanged;
				}
				InputPortList.Clear();

				InputPortList = null;
			}

			if (SelectedPort != null)
			{
				SelectedPort.ExtEqualizer.PropertyChanged -= ExtEqualizer_PropertyChanged;
				SelectedPort.IntEqualizer.PropertyChanged -= IntEqualizer_PropertyChanged;
				SelectedPort.ExtReclocker.PropertyChanged -= ExtReclocker_PropertyChanged;
				SelectedPort.IntReclocker.PropertyChanged -= IntReclocker_PropertyChanged;
				SelectedPort = null;
			}
		}




		/// <summary>
		/// Text form of this term, with the selected port Id wrapped as L(...); for example, Id 12
		/// gives "L(12)", which NewExpression can parse back.
		/// </summary>
		public string Expression
		{
			get
			{
				return "L(" + _InputValue.ToString() + ")";
			}
		}

		/// <summary>
		/// Makes a fresh control for the same port collection and port Id; Owner is not carried
		/// over.
		/// </summary>
		public ExpressionContainer Factory()
		{
			ExpressionContainer expressionContainer = new ExpressionContainer();

			LOS ctrl = new LOS(InputPorts, _InputValue);
			expressionContainer.Item = ctrl;

			return expressionContainer;
		}

		public void SetOwner(ExpressionContainer owner)
		{
			Owner = owner;
		}

		/// <summary>
		/// The three mouse handlers pass their events straight to Owner.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			Owner.OnMouseMove(sender, e);
		}

		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			Owner.OnMouseUp(sender, e);
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			Owner.OnMouseDown(sender, e);
		}

		/// <summary>
		/// Runs for user picks and for the selection set by each rebuild after construction. It
		/// moves the four signal subscriptions to the newly chosen port, stores its Id and
		/// announces a new Expression. With nothing selected, as right after CB.Items.Clear, the
		/// label becomes "unknown".
		/// </summary>
		private void CB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IgnoreChanges)
			{
				if (SelectedPort != null)
				{
					SelectedPort.ExtEqualizer.PropertyChanged -= ExtEqualizer_PropertyChanged;
					SelectedPort.IntEqualizer.PropertyChanged -= IntEqualizer_PropertyChanged;
					SelectedPort.ExtReclocker.PropertyChanged -= ExtReclocker_PropertyChanged;
					SelectedPort.IntReclocker.PropertyChanged -= IntReclocker_PropertyChanged;
					SelectedPort = null;
				}

				if (CB.SelectedItem != null)
				{
					SelectedPort = (Matrix.InputPort)(CB.SelectedItem as ComboBoxItem).Tag;
					_InputValue = SelectedPort.Id;

					SelectedPort.ExtEqualizer.PropertyChanged += ExtEqualizer_PropertyChanged;
					SelectedPort.IntEqualizer.PropertyChanged += IntEqualizer_PropertyChanged;
					SelectedPort.ExtReclocker.PropertyChanged += ExtReclocker_PropertyChanged;
					SelectedPort.IntReclocker.PropertyChanged += IntReclocker_PropertyChanged;

					NotifyPropertyChanged("Expression");
				}

				Update_SignalDetected();
			}
		}
	}
}
