using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;

using Helpers;

using static FenroRa.BarnMini05;

namespace FenroRa
{
	/// <summary>
	/// Interaction logic for BarnMini05TSLClientView.xaml
	/// </summary>
	public partial class BarnMini05TSLClientView : UserControl
	{
		// A bit of smart alerting here. Most of that code was just copied from other classes, but it basically attaches the class to a
		// property in the XAML code using the getter/setter in a dependancy property. This specific one is for the view object.
		private static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(TallyClient), typeof(BarnMini05TSLClientView), new UIPropertyMetadata(ItemChangedCallback));

		/// <summary>Callback from the XAMLversion of this class for when the ItmeProperty is changed. We use this to call
		/// the internal _Item property setter that also manages the current class binding.</summary>
		/// <param name="d">the view whose item changed</param>
		/// <param name="e">the old and new item</param>
		private static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BarnMini05TSLClientView)d)._Item = e.NewValue as TallyClient;
		}

		/// <summary>
		/// True only while client events are being copied into controls. The SelectionChanged and
		/// ValueChanged handlers then skip writing back, which would otherwise echo each change to
		/// the client.
		/// </summary>
		private bool IgnoreChanges = false;
		internal TallyClient __Item;	// The client currently shown; set through _Item.

		// A nice little utility that allows us to synchronise this ContentControl with the calling class using INotify. Thus
		// we do not need to keep passing it the class everytime we want to set or change a peice of infomation. It now
		// sits between the indervidule XAML item and the XAML of this class.
		private TallyClient _Item
		{
			// Switching clients detaches the old one, fills every control while __Item is still
			// null, and only then stores and attaches the new one. The UI handlers all check
			// __Item != null, so the values pushed here do not get written back to the client.
			set
			{
				// Without this guard, setting the same client again would detach its handlers and
				// reload every control for nothing.
				if (value == __Item) return; // if we are switching to ourselves, do nothing

				// if there was a previous item, deregister all eventhandlers
				if (__Item != null)
				{
					__Item.PropertyChanged -= __Item_PropertyChanged;

					__Item.TallyInput.CollectionChanged -= TallyInput_CollectionChanged;
					__Item.TallyOutput.CollectionChanged -= TallyOutput_CollectionChanged;
				}

				// set item to nothing
				__Item = null;

				// if the new item is not nothing
				if (value != null)
				{
					// manually pass all values in the class, because the INotify doesnt inherit down the item chain
					UIGroupBox.Header = "Client " + (value.Id+1).ToString();
					UIRemoteHost.Text = value.Host.ToString();
					UIRemotePort.Value = value.Port;
					UITransport.SelectedItem = Transports.GetEntry((int)value.Transport);

					// Key 0 is "Tally output 1". A slot missing from the dictionary shows as
					// CLEAR.
					TallyOutput1GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(0) == true ? (int)value.TallyOutput[0] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput2GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(1) == true ? (int)value.TallyOutput[1] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput3GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(2) == true ? (int)value.TallyOutput[2] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput4GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(3) == true ? (int)value.TallyOutput[3] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput5GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(4) == true ? (int)value.TallyOutput[4] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput6GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(5) == true ? (int)value.TallyOutput[5] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput7GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(6) == true ? (int)value.TallyOutput[6] : (int)TallyClient.eTallyOutput.CLEAR);
					TallyOutput8GPI.SelectedItem = Outputs.GetEntry(value.TallyOutput.ContainsKey(7) == true ? (int)value.TallyOutput[7] : (int)TallyClient.eTallyOutput.CLEAR);

					// A GPO missing from the dictionary shows as CLEAR, which is labelled "Not
					// Connected".
					GPO0TallyInput.SelectedItem = Inputs.GetEntry(value.TallyInput.ContainsKey(0) == true ? (int)value.TallyInput[0] : (int)TallyClient.eTallyInput.CLEAR);
					GPO1TallyInput.SelectedItem = Inputs.GetEntry(value.TallyInput.ContainsKey(1) == true ? (int)value.TallyInput[1] : (int)TallyClient.eTallyInput.CLEAR);
					GPO2TallyInput.SelectedItem = Inputs.GetEntry(value.TallyInput.ContainsKey(2) == true ? (int)value.TallyInput[2] : (int)TallyClient.eTallyInput.CLEAR);
					GPO3TallyInput.SelectedItem = Inputs.GetEntry(value.TallyInput.ContainsKey(3) == true ? (int)value.TallyInput[3] : (int)TallyClient.eTallyInput.CLEAR);

					UIConnectionStatus.Text = value.Status;


					// and set our local variable to the new incoming class
					__Item = value;

					// and register yourself on the INotify event
					__Item.PropertyChanged += __Item_PropertyChanged;

					// Handlers are attached only after the controls hold the new values. Events
					// that arrive earlier are not seen, and the values read above cover them.
					__Item.TallyInput.CollectionChanged += TallyInput_CollectionChanged;
					__Item.TallyOutput.CollectionChanged += TallyOutput_CollectionChanged;
				}
			}
		}

		/// <summary>Handle change events from the underlying classes</summary>
		/// <param name="sender">the client that changed</param>
		/// <param name="e">the name of the changed property</param>
		private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Setting a control here raises its change handler. Without this flag the handler
			// would write the same value back to the client.
			IgnoreChanges = true; // V. important part so we dont create a loop

			if(e.PropertyName == "Host")
			{
				// The text is replaced only when it parses to a different address. An equal
				// address in another spelling keeps the user's text. While the text does not
				// parse, the exception is swallowed and the box is left as typed.
				System.Net.IPAddress uiVal = System.Net.IPAddress.Any;
				try
				{
					uiVal = System.Net.IPAddress.Parse(UIRemoteHost.Text);
					if(!uiVal.Equals(__Item.Host)) UIRemoteHost.Text = __Item.Host.ToString();
				}
				catch {}
			}
			else if(e.PropertyName == "Port") UIRemotePort.Value = __Item.Port;
			else if(e.PropertyName == "Transport") UITransport.SelectedItem = Transports.GetEntry((int)__Item.Transport);
			else if(e.PropertyName == "Status") UIConnectionStatus.Text = __Item.Status;

			IgnoreChanges = false;
		}

		/// <summary>Track new incoming messages from the client to autoupdate the GUI.</summary>
		/// <param name="sender">the changed collection</param>
		/// <param name="e">Change entries</param>
		private void TallyOutput_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The SelectedItem assignments below raise TallyOutputXGPI_SelectionChanged. That
			// handler would send the same value back as a request.
			IgnoreChanges = true; // REALLY important part!

			// Only Add and Replace update the combos. Remove and Reset leave the last shown
			// selection.
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
					// Keys 0..7 map to outputs 1..8. Any other key is ignored.
					foreach (KeyValuePair<uint, TallyClient.eTallyOutput> ent in e.NewItems)
					{
						switch(ent.Key)
						{
							case 0: TallyOutput1GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 1: TallyOutput2GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 2: TallyOutput3GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 3: TallyOutput4GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;

							case 4: TallyOutput5GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 5: TallyOutput6GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 6: TallyOutput7GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
							case 7: TallyOutput8GPI.SelectedItem = Outputs.GetEntry((int)ent.Value); break;
						}
					}
				break;
			}

			IgnoreChanges = false; // don't forget this!
		}

		/// <summary>Track new incoming messages from the client to autoupdate the GUI.</summary>
		/// <param name="sender">the changed collection</param>
		/// <param name="e">Change entries</param>
		private void TallyInput_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			IgnoreChanges = true; // REALLY important part!

			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
					// Keys 0..3 map to GPO 0..3. Any other key is ignored.
					foreach (KeyValuePair<uint, TallyClient.eTallyInput> ent in e.NewItems)
					{
						switch (ent.Key)
						{
							case 0: GPO0TallyInput.SelectedItem = Inputs.GetEntry((int)ent.Value); break;
							case 1: GPO1TallyInput.SelectedItem = Inputs.GetEntry((int)ent.Value); break;
							case 2: GPO2TallyInput.SelectedItem = Inputs.GetEntry((int)ent.Value); break;
							case 3: GPO3TallyInput.SelectedItem = Inputs.GetEntry((int)ent.Value); break;
						}
					}
				break;
			}

			IgnoreChanges = false; // don't forget this!
		}

		/// <summary>Public accessors for the XAMLified varient of the class</summary>
		public TallyClient Item { get { return (TallyClient)GetValue(ItemProperty); } set { SetValue(ItemProperty, value); } }

		/// <summary>
		/// Keyed by the enum's int value and shared as ItemsSource by every combo of one kind.
		/// Items are KeyValuePair&lt;int, string&gt;, which the selection handlers cast back.
		/// </summary>
		Dictionary<int, string> Transports;
		Dictionary<int, string> Outputs;
		Dictionary<int, string> Inputs;

		/// <summary>
		/// The dictionaries must be built here, because _Item's setter looks up entries in them.
		/// </summary>
		public BarnMini05TSLClientView()
		{
			this.InitializeComponent();

			Transports = new Dictionary<int, string>();
			// The label is the enum name in lower case, e.g. TCP gives "tcp".
			Transports[(int)TallyClient.eTransport.TCP] = TallyClient.eTransport.TCP.ToString().ToLower();
			Transports[(int)TallyClient.eTransport.UDP] = TallyClient.eTransport.UDP.ToString().ToLower();
			UITransport.ItemsSource = Transports;
			UITransport.SelectedValuePath = "Key";
			UITransport.DisplayMemberPath = "Value";

			Outputs = new Dictionary<int, string>();
			// An underscore becomes a dot, e.g. GPI_1 gives "GPI.1".
			Outputs[(int)TallyClient.eTallyOutput.GPI_1] = TallyClient.eTallyOutput.GPI_1.ToString().Replace('_', '.');
			Outputs[(int)TallyClient.eTallyOutput.GPI_2] = TallyClient.eTallyOutput.GPI_2.ToString().Replace('_', '.');
			Outputs[(int)TallyClient.eTallyOutput.GPI_3] = TallyClient.eTallyOutput.GPI_3.ToString().Replace('_', '.');
			Outputs[(int)TallyClient.eTallyOutput.GPI_4] = TallyClient.eTallyOutput.GPI_4.ToString().Replace('_', '.');
			
			Outputs[(int)TallyClient.eTallyOutput.GPI_1_INVERSE] = "GPI.1 (inverse)";
			Outputs[(int)TallyClient.eTallyOutput.GPI_2_INVERSE] = "GPI.2 (inverse)";
			Outputs[(int)TallyClient.eTallyOutput.GPI_3_INVERSE] = "GPI.3 (inverse)";
			Outputs[(int)TallyClient.eTallyOutput.GPI_4_INVERSE] = "GPI.4 (inverse)";

			Outputs[(int)TallyClient.eTallyOutput.CLEAR] = "Clear";
			Outputs[(int)TallyClient.eTallyOutput.SET] = "Set";

			TallyOutput1GPI.ItemsSource = Outputs;
			TallyOutput1GPI.SelectedValuePath = "Key";
			TallyOutput1GPI.DisplayMemberPath = "Value";
	
			TallyOutput2GPI.ItemsSource = Outputs;
			TallyOutput2GPI.SelectedValuePath = "Key";
			TallyOutput2GPI.DisplayMemberPath = "Value";

			TallyOutput3GPI.ItemsSource = Outputs;
			TallyOutput3GPI.SelectedValuePath = "Key";
			TallyOutput3GPI.DisplayMemberPath = "Value";

			TallyOutput4GPI.ItemsSource = Outputs;
			TallyOutput4GPI.SelectedValuePath = "Key";
			TallyOutput4GPI.DisplayMemberPath = "Value";



			TallyOutput5GPI.ItemsSource = Outputs;
			TallyOutput5GPI.SelectedValuePath = "Key";
			TallyOutput5GPI.DisplayMemberPath = "Value";

			TallyOutput6GPI.ItemsSource = Outputs;
			TallyOutput6GPI.SelectedValuePath = "Key";
			TallyOutput6GPI.DisplayMemberPath = "Value";

			TallyOutput7GPI.ItemsSource = Outputs;
			TallyOutput7GPI.SelectedValuePath = "Key";
			TallyOutput7GPI.DisplayMemberPath = "Value";

			TallyOutput8GPI.ItemsSource = Outputs;
			TallyOutput8GPI.SelectedValuePath = "Key";
			TallyOutput8GPI.DisplayMemberPath = "Value";


			Inputs = new Dictionary<int, string>();
			Inputs[(int)TallyClient.eTallyInput.TALLY_1] = "Tally 1";
			Inputs[(int)TallyClient.eTallyInput.TALLY_2] = "Tally 2";
			Inputs[(int)TallyClient.eTallyInput.TALLY_3] = "Tally 3";
			Inputs[(int)TallyClient.eTallyInput.TALLY_4] = "Tally 4";
			Inputs[(int)TallyClient.eTallyInput.TALLY_5] = "Tally 5";
			Inputs[(int)TallyClient.eTallyInput.TALLY_6] = "Tally 6";
			Inputs[(int)TallyClient.eTallyInput.TALLY_7] = "Tally 7";
			Inputs[(int)TallyClient.eTallyInput.TALLY_8] = "Tally 8";

			Inputs[(int)TallyClient.eTallyInput.CLEAR] = "Not Connected";

			GPO0TallyInput.ItemsSource = Inputs;
			GPO0TallyInput.SelectedValuePath = "Key";
			GPO0TallyInput.DisplayMemberPath = "Value";

			GPO1TallyInput.ItemsSource = Inputs;
			GPO1TallyInput.SelectedValuePath = "Key";
			GPO1TallyInput.DisplayMemberPath = "Value";

			GPO2TallyInput.ItemsSource = Inputs;
			GPO2TallyInput.SelectedValuePath = "Key";
			GPO2TallyInput.DisplayMemberPath = "Value";

			GPO3TallyInput.ItemsSource = Inputs;
			GPO3TallyInput.SelectedValuePath = "Key";
			GPO3TallyInput.DisplayMemberPath = "Value";


			// Tag holds the zero-based slot sent with TallyOutput_Request_Value. It must agree
			// with the keys used in the setter and in TallyOutput_CollectionChanged.
			TallyOutput1GPI.Tag = 0;
			TallyOutput2GPI.Tag = 1;
			TallyOutput3GPI.Tag = 2;
			TallyOutput4GPI.Tag = 3;
			
			TallyOutput5GPI.Tag = 4;
			TallyOutput6GPI.Tag = 5;
			TallyOutput7GPI.Tag = 6;
			TallyOutput8GPI.Tag = 7;


			// Tag holds the zero-based GPO index. It must agree with the keys used in
			// TallyInput_CollectionChanged.
			GPO0TallyInput.Tag = 0;
			GPO1TallyInput.Tag = 1;
			GPO2TallyInput.Tag = 2;
			GPO3TallyInput.Tag = 3;
		}

		private void UIRemoteHost_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				System.Net.IPAddress uiVal = System.Net.IPAddress.Any;
				// Empty text counts as IPAddress.Any rather than an error. Text that does not
				// parse turns the border red and leaves the client's Host unchanged.
				if(UIRemoteHost.Text != "") uiVal = System.Net.IPAddress.Parse(UIRemoteHost.Text);
				UIRemoteHostError.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

				if(__Item != null && !IgnoreChanges) __Item.Host = uiVal;
			}
			catch { UIRemoteHostError.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red); }
		}

		private void UIRemotePort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if(__Item != null && !IgnoreChanges) __Item.Port = (ushort)UIRemotePort.Value;
		}

		private void UITransport_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The transport enum is rebuilt from the selected dictionary key.
			if(__Item != null && !IgnoreChanges) __Item.Transport = (BarnMini05.TallyClient.eTransport)(UITransport.SelectedItem as KeyValuePair<int, string>?).Value.Key;
		}

		private void TallyOutputXGPI_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (__Item != null && !IgnoreChanges)
			{
				KeyValuePair<int, string> val = (KeyValuePair<int, string>)((ComboBox)sender).SelectedItem;
				BarnMini05.TallyClient.eTallyOutput state = (BarnMini05.TallyClient.eTallyOutput)val.Key;
				// Tag holds a boxed int, so it is unboxed as int before the uint conversion.
				// Unboxing straight to uint would throw InvalidCastException.
				__Item.TallyOutput_Request_Value((uint)(int)((ComboBox)sender).Tag, state);
			}
		}

		private void GPOXTallyInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (__Item != null && !IgnoreChanges)
			{
				KeyValuePair<int, string> val = (KeyValuePair<int, string>)((ComboBox)sender).SelectedItem;
				BarnMini05.TallyClient.eTallyInput state = (BarnMini05.TallyClient.eTallyInput)val.Key;
				__Item.TallyInput_Request_Value((uint)(int)((ComboBox)sender).Tag, state);
			}
		}
	}
}
