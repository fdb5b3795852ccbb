/*
 * Defines an abstract automatic-changeover model and a WPF user control that edits one. The model
 * holds a mode, a timeout, a status, switch-back settings, and, per input, a role plus three
 * sensitivity flags. Assigning Item tears down any previous per-input rows and builds one grid row
 * per input, holding a label, a role combo box and three check boxes, each tagged with its input
 * index. Control events write edits back through the model's setters. The model's PropertyChanged
 * notifications push the top-level values back into the fixed controls, and clearing Item, which
 * Dispose also does, unhooks these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Helpers;

namespace CaldaDor
{
	/// <summary>
	/// Subclasses supply storage for every setting, while this base supplies port lookup and change
	/// notification. InputPorts is not assigned here, so a subclass must set it before
	/// GetInputCount or GetInputPort runs.
	/// </summary>
	public abstract class AutomaticChangeover : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// The role of an input, shown in the dialog as "(not used)", "Backup" or "Main" through
		/// EnabledList.
		/// </summary>
		public enum EEnabled { Disabled = 0, Selected = 1, SelectedMain = 2 }
		public enum EOperationMode { Disabled = 0, Enabled = 1, TemporaryDisabled = 2 }
		public enum EStatus { Normal = 0, Degraded = 1, Failed = 2 }

		/// <summary>
		/// The dialog passes the same index i to GetInputPort and to every per-input getter and
		/// setter.
		/// </summary>
		protected System.Collections.ObjectModel.ReadOnlyObservableCollection<Matrix.InputPort> InputPorts;


		public abstract EOperationMode OperationMode { get; set; }
		public abstract int Timeout { get;  set; }
		public abstract EStatus Status { get; }

		public abstract bool SwitchBackEnabled { get; set; }
		public abstract int SwitchBackTimeout { get; set; }

		public abstract EEnabled GetInputEnabled(int index);
		public abstract void SetInputEnabled(int index, EEnabled Enabled);

		public abstract bool GetInputSensitiveLOS(int index);
		public abstract void SetInputSensitiveLOS(int index, bool Active);

		public abstract bool GetInputSensitiveAnalyzerLock(int index);
		public abstract void SetInputSensitiveAnalyzerLock(int index, bool Active);

		public abstract bool GetInputSensitiveAnalyzerErrors(int index);
		public abstract void SetInputSensitiveAnalyzerErrors(int index, bool Active);

		public virtual int GetInputCount()
		{
			return InputPorts.Count();
		}

		/// <summary>
		/// Rebuilds a list sorted by Id on every call, so index means position in ascending Id
		/// order, not collection order. For example, ports with Ids 7, 3, 5 give index 0 as Id 3
		/// and index 2 as Id 7. Duplicate Ids make Add throw, and an index outside the count makes
		/// ElementAt throw.
		/// </summary>
		public virtual Matrix.InputPort GetInputPort(int index)
		{
			SortedList<uint, Matrix.InputPort> _d = new SortedList<uint, Matrix.InputPort>();
			foreach (Matrix.InputPort _port in InputPorts)
				_d.Add(_port.Id, _port);

			return _d.ElementAt(index).Value;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The dialog matches these names as literal strings, so subclasses must pass the exact
		/// property name.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}




		public void Dispose()
		{
			Dispose(true);
		}

		~AutomaticChangeover()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only drops the port collection reference, whatever the value of disposing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			InputPorts = null;
		}
	}



	public partial class AutomaticChangeoverDialog : UserControl, IDisposable
	{
		private Label[] lblNames;
		private ComboBox[] cbEnabled;
		private CheckBox[] cbLOS;
		private CheckBox[] cbALock;
		private CheckBox[] cbAErrors;
		/// <summary>
		/// Shared as ItemsSource by every per-input combo box, which shows Value and uses Key as
		/// the selected value.
		/// </summary>
		public readonly Dictionary<AutomaticChangeover.EEnabled, string> EnabledList = new Dictionary<AutomaticChangeover.EEnabled, string>() { { AutomaticChangeover.EEnabled.Disabled, "(not used)" }, { AutomaticChangeover.EEnabled.Selected, "Backup" }, { AutomaticChangeover.EEnabled.SelectedMain, "Main" } };

		private AutomaticChangeover _item;
		/// <summary>
		/// The setter is the only accessor, so a new model is attached by assignment and detached
		/// by assigning null.
		/// </summary>
		public AutomaticChangeover Item
		{
			set
			{
				// Reassigning the same model does nothing, so its rows are not rebuilt.
				if (_item == value)
					return;

				// Unsubscribes the old model and every dynamic control's handler, so neither side
				// keeps updating the other after the switch.
				if (_item != null)
				{
					_item.PropertyChanged -= Item_PropertyChanged;
					_item = null;

					foreach (Label lbl in lblNames)
						mainGrid.Children.Remove(lbl);

					foreach (ComboBox cb in cbEnabled)
					{
						mainGrid.Children.Remove(cb);
						cb.SelectionChanged -= Enabled_SelectionChanged;
					}

					foreach (CheckBox cb in cbLOS)
					{
						mainGrid.Children.Remove(cb);
						cb.Checked -= LOS_Checked;
						cb.Unchecked -= LOS_Checked;
					}

					foreach (CheckBox cb in cbALock)
					{
						mainGrid.Children.Remove(cb);
						cb.Checked -= ALock_Checked;
						cb.Unchecked -= ALock_Checked;
					}

					foreach (CheckBox cb in cbAErrors)
					{
						mainGrid.Children.Remove(cb);
						cb.Checked -= AErrors_Checked;
						cb.Unchecked -= AErrors_Checked;
					}

					lblNames = null;
					cbEnabled = null;
					cbLOS = null;
					cbALock = null;
					cbAErrors = null;

					// Borders are not kept in an array, so they are found by type. ToList copies
					// them first because removing while enumerating Children would fail.
					foreach (Border border in mainGrid.Children.OfType<Border>().ToList())
						mainGrid.Children.Remove(border);
					// Keeps the first row definition, which this code never adds; per-input rows
					// always start at row 1.
					while (mainGrid.RowDefinitions.Count > 1)
						mainGrid.RowDefinitions.RemoveAt(1);
				}

				_item = null;

				if (value != null)
				{
					value.PropertyChanged += Item_PropertyChanged;

					TBTimeout.Value = value.Timeout;
					TBSwitchBackTimeout.Value = value.SwitchBackTimeout;
					CBEnabled.SelectedItem = CBEnabledSource.GetEntry(value.OperationMode);
					CBStatus.SelectedItem = CBStatusSource.GetEntry(value.Status);
					CBSwitchBackEnabled.SelectedItem = CBSwitchBackEnabledSource.GetEntry(value.SwitchBackEnabled);

					_item = value;


					// Slot i of each array belongs to the same input, whose index the handlers
					// recover from Tag.
					int _inputCount = _item.GetInputCount();
					lblNames = new Label[_inputCount];
					cbEnabled = new ComboBox[_inputCount];
					cbLOS = new CheckBox[_inputCount];
					cbALock = new CheckBox[_inputCount];
					cbAErrors = new CheckBox[_inputCount];

					// Input i goes in grid row i + 1, below the kept first row.
					for (int i = 0; i < _inputCount; i++)
					{
						RowDefinition _rowDef = new RowDefinition
						{
							Height = new GridLength(1, GridUnitType.Auto),
						};

						mainGrid.RowDefinitions.Add(_rowDef);
					}

					// A missing resource yields null through "as", which leaves that border with
					// no style.
					Style _Style = Application.Current.Resources["theDefaultBorderStyle"] as Style;
					Style _AlternateStyle = Application.Current.Resources["theAlternateBorderStyle"] as Style;

					for (int i = 0; i < _inputCount; i++)
					{
						// Even indexes get the default style and odd ones the alternate, so inputs
						// 0 and 2 match while input 1 differs.
						Border border = new Border
						{
							Style = (i % 2 == 0 ? _Style : _AlternateStyle),
						};
						mainGrid.Children.Add(border);
						Grid.SetRow(border, i + 1);
						// The border spans all five columns and is added before the row's
						// controls, so it draws behind them.
						Grid.SetColumnSpan(border, 5);

						lblNames[i] = new Label
						{
							Content = _item.GetInputPort(i).Name + ": " + _item.GetInputPort(i).Customname,
						};
						mainGrid.Children.Add(lblNames[i]);
						Grid.SetColumn(lblNames[i], 0);
						Grid.SetRow(lblNames[i], i + 1);

						cbEnabled[i] = new ComboBox
						{
							ItemsSource = EnabledList,
							DisplayMemberPath = "Value",
							SelectedValuePath = "Key",
							SelectedItem = EnabledList.GetEntry(_item.GetInputEnabled(i)),
						};
						mainGrid.Children.Add(cbEnabled[i]);
						Grid.SetColumn(cbEnabled[i], 1);
						Grid.SetRow(cbEnabled[i], i + 1);

						// The handler is attached only after SelectedItem was set in the
						// initializer, so the initial selection is not written back to the model.
						cbEnabled[i].SelectionChanged += Enabled_SelectionChanged;
						// Handlers read this index to know which input to update; the check boxes
						// below use the same scheme.
						cbEnabled[i].Tag = i;




						//LOS
						cbLOS[i] = new CheckBox
						{
							IsChecked = _item.GetInputSensitiveLOS(i),
							VerticalAlignment = System.Windows.VerticalAlignment.Center,
							HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
						};
						mainGrid.Children.Add(cbLOS[i]);
						Grid.SetColumn(cbLOS[i], 2);
						Grid.SetRow(cbLOS[i], i + 1);

						// One handler serves both Checked and Unchecked and reads IsChecked, so
						// either transition stores the new state.
						cbLOS[i].Checked += LOS_Checked;
						cbLOS[i].Unchecked += LOS_Checked;
						cbLOS[i].Tag = i;

						//Analyzer lock
						cbALock[i] = new CheckBox
						{
							IsChecked = _item.GetInputSensitiveAnalyzerLock(i),
							VerticalAlignment = System.Windows.VerticalAlignment.Center,
							HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
						};
						mainGrid.Children.Add(cbALock[i]);
						Grid.SetColumn(cbALock[i], 3);
						Grid.SetRow(cbALock[i], i + 1);

						cbALock[i].Checked += ALock_Checked;
						cbALock[i].Unchecked += ALock_Checked;
						cbALock[i].Tag = i;

						//Analyzer errors
						cbAErrors[i] = new CheckBox
						{
							IsChecked = _item.GetInputSensitiveAnalyzerErrors(i),
							VerticalAlignment = System.Windows.VerticalAlignment.Center,
							HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
						};
						mainGrid.Children.Add(cbAErrors[i]);
						Grid.SetColumn(cbAErrors[i], 4);
						Grid.SetRow(cbAErrors[i], i + 1);

						cbAErrors[i].Checked += AErrors_Checked;
						cbAErrors[i].Unchecked += AErrors_Checked;
						cbAErrors[i].Tag = i;
					}
				}
			}
		}

		private void AErrors_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			int _index = (int)cb.Tag;
			_item.SetInputSensitiveAnalyzerErrors(_index, cb.IsChecked.Value);
		}

		private void ALock_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			int _index = (int)cb.Tag;
			_item.SetInputSensitiveAnalyzerLock(_index, cb.IsChecked.Value);
		}

		private void LOS_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			int _index = (int)cb.Tag;
			_item.SetInputSensitiveLOS(_index, cb.IsChecked.Value);
		}

		private void Enabled_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			int _index = (int)cb.Tag;
			// The cast works because the items come from a dictionary, so each one is a
			// KeyValuePair.
			KeyValuePair<AutomaticChangeover.EEnabled, string> selectedItem = (KeyValuePair<AutomaticChangeover.EEnabled, string>)cb.SelectedItem;
			_item.SetInputEnabled(_index, selectedItem.Key);
		}

		/// <summary>
		/// Only top-level values are refreshed here; per-input controls do not react to
		/// notifications. Setting these controls fires their change handlers, which write the same
		/// value back into the model. CBStatus has no such handler.
		/// </summary>
		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Timeout")
				TBTimeout.Value = _item.Timeout;
			else if (e.PropertyName == "SwitchBackTimeout")
				TBSwitchBackTimeout.Value = _item.SwitchBackTimeout;
			else if (e.PropertyName == "OperationMode")
				CBEnabled.SelectedItem = CBEnabledSource.GetEntry(_item.OperationMode);
			else if (e.PropertyName == "Status")
				CBStatus.SelectedItem = CBStatusSource.GetEntry(_item.Status);
			else if (e.PropertyName == "SwitchBackEnabled")
				CBSwitchBackEnabled.SelectedItem = CBSwitchBackEnabledSource.GetEntry(_item.SwitchBackEnabled);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~AutomaticChangeoverDialog()
		{
			Dispose(false);
		}

		/// <summary>
		/// When disposing, clearing Item runs the full teardown. Any exception is swallowed,
		/// breaking into the debugger only if one is attached. The finalizer path does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					Item = null;
				}
			}
			catch
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Labels for the operation-mode combo box; Status and SwitchBackEnabled get matching maps
		/// below.
		/// </summary>
		private readonly Dictionary<AutomaticChangeover.EOperationMode, string> CBEnabledSource = new Dictionary<AutomaticChangeover.EOperationMode, string>() { { AutomaticChangeover.EOperationMode.Disabled, "Disabled" }, { AutomaticChangeover.EOperationMode.Enabled, "Enabled" }, { AutomaticChangeover.EOperationMode.TemporaryDisabled, "Temporary disabled" } };
		private readonly Dictionary<AutomaticChangeover.EStatus, string> CBStatusSource = new Dictionary<AutomaticChangeover.EStatus, string>() { { AutomaticChangeover.EStatus.Normal, "Normal" }, { AutomaticChangeover.EStatus.Degraded, "Degraded" }, { AutomaticChangeover.EStatus.Failed, "Failed" } };
		private readonly Dictionary<bool, string> CBSwitchBackEnabledSource = new Dictionary<bool, string>() { { false, "Disabled" }, { true, "Enabled" } };


		/// <summary>
		/// The fixed combo boxes show each dictionary's Value and select by Key, matching how the
		/// model values are looked up.
		/// </summary>
		public AutomaticChangeoverDialog()
		{
			InitializeComponent();

			CBEnabled.ItemsSource = CBEnabledSource;
			CBEnabled.DisplayMemberPath = "Value";
			CBEnabled.SelectedValuePath = "Key";

			CBStatus.ItemsSource = CBStatusSource;
			CBStatus.DisplayMemberPath = "Value";
			CBStatus.SelectedValuePath = "Key";

			CBSwitchBackEnabled.ItemsSource = CBSwitchBackEnabledSource;
			CBSwitchBackEnabled.DisplayMemberPath = "Value";
			CBSwitchBackEnabled.SelectedValuePath = "Key";
		}

		/// <summary>
		/// Ignores changes while no model is attached, including those made while a new model is
		/// being loaded.
		/// </summary>
		private void TBTimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_item != null)
				_item.Timeout = TBTimeout.Value;
		}

		private void TBSwitchBackTimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_item != null)
				_item.SwitchBackTimeout = TBSwitchBackTimeout.Value;
		}

		/// <summary>
		/// Converts the selected dictionary entry back to its mode key before storing it in the
		/// model.
		/// </summary>
		private void CBEnabled_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_item != null)
				_item.OperationMode = ((KeyValuePair<AutomaticChangeover.EOperationMode, string>)CBEnabled.SelectedItem).Key;
		}

		/// <summary>
		/// Works the same way for the true/false switch-back choice.
		/// </summary>
		private void CBSwitchBackEnabled_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_item != null)
				_item.SwitchBackEnabled = ((KeyValuePair<bool, string>)CBSwitchBackEnabled.SelectedItem).Key;
		}
	}
}
