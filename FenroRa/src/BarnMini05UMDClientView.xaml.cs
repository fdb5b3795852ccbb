/*
 * Shows one UMD client of a BarnMini05 as an editing panel: its host, port, transport, status,
 * four tally outputs, display number, brightness and six Xdata fields. Setting Item loads every
 * control from the new client before storing it and subscribing, and later client changes arrive
 * through __Item_PropertyChanged and TallyOutput_CollectionChanged, which each update one control.
 * Both handlers hold IgnoreChanges while they write, and the GUI handlers check it, so values that
 * came from the client are not sent back to it. The expand buttons open a popup selector whose
 * Value changes go to the Xdata field named by its Tag, and closing the popup detaches it again.
 */
using CaldaDor;
using UMDClient = FenroRa.BarnMini05.UMDClient;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FenroRa
{
	public partial class BarnMini05UMDClientView : System.Windows.Controls.UserControl
	{
		public BarnMini05.UMDClient Item
		{
			set
			{
				// Setting the same client again does nothing, so its handlers are never attached
				// twice.
				if (value == _Item) return;
				
				if (_Item != null)
				{
					// A new delegate for the same method and target compares equal to the one
					// added below, so these lines remove the earlier subscriptions and the old
					// client stops updating this view.
					_Item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(__Item_PropertyChanged);
					_Item.TallyOutput.CollectionChanged -= new NotifyCollectionChangedEventHandler(TallyOutput_CollectionChanged);
				}

				// _Item stays null while the controls are loaded, so every GUI handler that fires
				// during the load sees no client and writes nothing back.
				_Item = null;

				if (value != null)
				{
					// Id is shown one-based: a client with Id 0 is headed "Client 1".
					UIGroupBox.Header = "Client " + (value.Id + 1);
					UIRemoteHost.Text = value.Host.ToString();
					UIRemotePort.Value = (int)value.Port;
					UITransport.SelectedItem = Transports.GetEntry((int)value.Transport);
					UIConnectionStatus.Text = value.Status;
					// The four boxes show TallyOutput keys 0 to 3. The indexer is only read after
					// ContainsKey finds the key, and a missing key selects entry 8 of Outputs
					// instead.
					TallyOutput1GPI.SelectedItem = Outputs.GetEntry(((Dictionary<uint, BarnMini05.TallyClient.eTallyOutput>)value.TallyOutput).ContainsKey(0) ? (int)value.TallyOutput[(uint)0] : 8);
					TallyOutput2GPI.SelectedItem = Outputs.GetEntry(((Dictionary<uint, BarnMini05.TallyClient.eTallyOutput>)value.TallyOutput).ContainsKey(1) ? (int)value.TallyOutput[(uint)1] : 8);
					TallyOutput3GPI.SelectedItem = Outputs.GetEntry(((Dictionary<uint, BarnMini05.TallyClient.eTallyOutput>)value.TallyOutput).ContainsKey(2) ? (int)value.TallyOutput[(uint)2] : 8);
					TallyOutput4GPI.SelectedItem = Outputs.GetEntry(((Dictionary<uint, BarnMini05.TallyClient.eTallyOutput>)value.TallyOutput).ContainsKey(3) ? (int)value.TallyOutput[(uint)3] : 8);
					UIDisplay.Value = value.Display;
					UIBrightness.SelectedItem = Brightness.GetEntry((int)value.Brightness);
					UIXdata.IsChecked = value.XData;
					LeftDisplayLeftTally.Text = value.XdataLeftDisplayLeftTally;
					LeftDisplayText.Text = value.XdataLeftDisplayText;
					LeftDisplayRightTally.Text = value.XdataLeftDisplayRightTally;
					RightDisplayLeftTally.Text = value.XdataRightDisplayLeftTally;
					RightDisplayText.Text = value.XdataRightDisplayText;
					RightDisplayRightTally.Text = value.XdataRightDisplayRightTally;

					// The client is stored and subscribed only after every control holds its
					// values.
					_Item = value;
					_Item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(__Item_PropertyChanged);
					_Item.TallyOutput.CollectionChanged += new NotifyCollectionChangedEventHandler(TallyOutput_CollectionChanged);
				}
			}
		}

		#region Events
		/// <summary>
		/// Each client property name updates only its own control, and a name not listed changes
		/// nothing. IgnoreChanges stays set for the whole update so that the controls' change
		/// handlers don't write the value back to the client.
		/// </summary>
		private void __Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			IgnoreChanges = true;

			if (e.PropertyName == "Host")
			{
				try
				{
					// The text is replaced only when it parses to a different address, so text
					// that already means the client's address is left as the user typed it. If the
					// box holds text that doesn't parse, Parse throws and the catch leaves the box
					// unchanged.
					if (!IPAddress.Parse(UIRemoteHost.Text).Equals(_Item.Host))
						UIRemoteHost.Text = _Item.Host.ToString();
				}
				catch { }
			}
			else if (e.PropertyName == "Port")
				UIRemotePort.Value = (int)_Item.Port;
			else if (e.PropertyName == "Transport")
				UITransport.SelectedItem = Transports.GetEntry((int)_Item.Transport);
			else if (e.PropertyName == "Status")
				UIConnectionStatus.Text = _Item.Status;
			else if (e.PropertyName == "Display")
				UIDisplay.Value = _Item.Display;
			else if (e.PropertyName == "Brightness")
				UIBrightness.SelectedItem = Brightness.GetEntry((int)_Item.Brightness);
			else if (e.PropertyName == "XData")
				UIXdata.IsChecked = _Item.XData;
			else if (e.PropertyName == "XdataLeftDisplayLeftTally")
				LeftDisplayLeftTally.Text = _Item.XdataLeftDisplayLeftTally;
			else if (e.PropertyName == "XdataLeftDisplayText")
				LeftDisplayText.Text = _Item.XdataLeftDisplayText;
			else if (e.PropertyName == "XdataLeftDisplayRightTally")
				LeftDisplayRightTally.Text = _Item.XdataLeftDisplayRightTally;
			else if (e.PropertyName == "XdataRightDisplayLeftTally")
				RightDisplayLeftTally.Text = _Item.XdataRightDisplayLeftTally;
			else if (e.PropertyName == "XdataRightDisplayText")
				RightDisplayText.Text = _Item.XdataRightDisplayText;
			else if (e.PropertyName == "XdataRightDisplayRightTally")
				RightDisplayRightTally.Text = _Item.XdataRightDisplayRightTally;

			IgnoreChanges = false;
		}

		/// <summary>
		/// Only Add and Replace change a box. Each new pair with key 0 to 3 selects its value in
		/// the matching box, while other keys, removals and resets leave the boxes as they are.
		/// </summary>
		private void TallyOutput_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			IgnoreChanges = true;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, BarnMini05.TallyClient.eTallyOutput> item in e.NewItems)
					{
						switch (item.Key)
						{
							case 0:
								TallyOutput1GPI.SelectedItem = Outputs.GetEntry((int)item.Value);
								break;
							case 1:
								TallyOutput2GPI.SelectedItem = Outputs.GetEntry((int)item.Value);
								break;
							case 2:
								TallyOutput3GPI.SelectedItem = Outputs.GetEntry((int)item.Value);
								break;
							case 3:
								TallyOutput4GPI.SelectedItem = Outputs.GetEntry((int)item.Value);
								break;
						}
					}
					break;
			}

			IgnoreChanges = false;
		}
		#endregion

		#region Construction
		/// <summary>
		/// Set only while the two client handlers write into controls. The GUI handlers then skip
		/// writing to the client, although the Xdata text handlers still clear their error border.
		/// </summary>
		bool IgnoreChanges = false;
		/// <summary>
		/// The client shown. It is null until Item is set and while the setter loads the controls,
		/// and every GUI handler checks it.
		/// </summary>
		internal UMDClient _Item;

		/// <summary>
		/// Each table maps an enum value, cast to int, to its label. The combo boxes use Key as the
		/// selected value and Value as the text, and the selection handlers cast SelectedItem back
		/// to KeyValuePair&lt;int, string&gt; to recover the enum.
		/// </summary>
		Dictionary<int, string> Transports;
		Dictionary<int, string> Outputs;
		Dictionary<int, string> Brightness;

		public BarnMini05UMDClientView()
		{
			InitializeComponent();

			Transports = new Dictionary<int, string>();
			Transports[(int)UMDClient.eTransport.tcp] = "tcp";
			Transports[(int)UMDClient.eTransport.udp] = "udp";
			UITransport.ItemsSource = Transports;
			UITransport.SelectedValuePath = "Key";
			UITransport.DisplayMemberPath = "Value";

			Outputs = new Dictionary<int, string>();
			// All four tally output boxes share the same ten choices.
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_1] = "GPI.1";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_2] = "GPI.2";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_3] = "GPI.3";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_4] = "GPI.4";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_1_INVERSE] = "GPI.1 (inverse)";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_2_INVERSE] = "GPI.2 (inverse)";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_3_INVERSE] = "GPI.3 (inverse)";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.GPI_4_INVERSE] = "GPI.4 (inverse)";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.CLEAR] = "Clear";
			Outputs[(int)BarnMini05.TallyClient.eTallyOutput.SET] = "Set";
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

			Brightness = new Dictionary<int, string>();
			Brightness[(int)UMDClient.eBrightness.MIN] = "0";
			Brightness[(int)UMDClient.eBrightness.V1Q] = "1/7";
			Brightness[(int)UMDClient.eBrightness.V2Q] = "1/2";
			Brightness[(int)UMDClient.eBrightness.MAX] = "1";
			UIBrightness.ItemsSource = Brightness;
			UIBrightness.SelectedValuePath = "Key";
			UIBrightness.DisplayMemberPath = "Value";

			// Tag holds the TallyOutput key each box edits, so box 1 writes key 0.
			// TallyOutputXGPI_SelectionChanged reads it back as a boxed int.
			TallyOutput1GPI.Tag = 0;
			TallyOutput2GPI.Tag = 1;
			TallyOutput3GPI.Tag = 2;
			TallyOutput4GPI.Tag = 3;
		}
		#endregion

		#region GUI
		/// <summary>
		/// Empty text stands for IPAddress.Any. Text that parses clears the red border and, unless
		/// IgnoreChanges is set, becomes the client's Host. Text that doesn't parse throws, the
		/// border turns red and Host keeps its last value.
		/// </summary>
		private void UIRemoteHost_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				IPAddress ip = IPAddress.Any;
				if (UIRemoteHost.Text != "") ip = IPAddress.Parse(UIRemoteHost.Text);
				UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Transparent);
				if (_Item != null && !IgnoreChanges) _Item.Host = ip;
			}
			catch
			{
				UIRemoteHostError.BorderBrush = new SolidColorBrush(Colors.Red);
			}
		}

		private void UIRemotePort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_Item != null && !IgnoreChanges)
				_Item.Port = (ushort)UIRemotePort.Value;
		}

		private void UITransport_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_Item != null && !IgnoreChanges)
				_Item.Transport = (UMDClient.eTransport)((KeyValuePair<int, string>)UITransport.SelectedItem).Key;
		}

		/// <summary>
		/// All four tally boxes share this handler, and the sender's Tag picks the key. The change
		/// is passed to TallyOutput_Request_Value rather than written into TallyOutput, so the box
		/// is only changed by the client again when TallyOutput_CollectionChanged reports that key.
		/// </summary>
		private void TallyOutputXGPI_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_Item != null && !IgnoreChanges)
			{
				ComboBox cb = (ComboBox)sender;
				var item = (KeyValuePair<int, string>)cb.SelectedItem;
				_Item.TallyOutput_Request_Value((uint)((int?)cb.Tag).Value, (BarnMini05.TallyClient.eTallyOutput)item.Key);
			}
		}

		private void UIDisplay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_Item != null && !IgnoreChanges)
				_Item.Display = (ushort)UIDisplay.Value;
		}

		private void UIBrightness_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_Item != null && !IgnoreChanges)
			{
				ComboBox cb = (ComboBox)sender;
				var item = (KeyValuePair<int, string>)cb.SelectedItem;
				_Item.Brightness = (UMDClient.eBrightness)item.Key;
			}
		}

		private void UIXdata_Click(object sender, RoutedEventArgs e)
		{
			if (_Item != null && !IgnoreChanges)
				_Item.XData = UIXdata.IsChecked.Value;
		}

		/// <summary>
		/// Each of the six Xdata text handlers follows this pattern with its own border. A user
		/// edit is assigned to the client, and if the setter throws the border turns red and the
		/// text stays in the box. Text written while IgnoreChanges is set came from the client, so
		/// its border is simply cleared.
		/// </summary>
		private void LeftDisplayLeftTally_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataLeftDisplayLeftTally = LeftDisplayLeftTally.Text;
						ErrorBorderLLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderLLT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderLLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		private void LeftDisplayText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataLeftDisplayText = LeftDisplayText.Text;
						ErrorBorderLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderLT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		private void LeftDisplayRightTally_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataLeftDisplayRightTally = LeftDisplayRightTally.Text;
						ErrorBorderLRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderLRT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderLRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		private void RightDisplayLeftTally_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataRightDisplayLeftTally = RightDisplayLeftTally.Text;
						ErrorBorderRLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderRLT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderRLT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		private void RightDisplayText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataRightDisplayText = RightDisplayText.Text;
						ErrorBorderRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderRT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		private void RightDisplayRightTally_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_Item != null)
			{
				if (!IgnoreChanges)
				{
					try
					{
						_Item.XdataRightDisplayRightTally = RightDisplayRightTally.Text;
						ErrorBorderRRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
					}
					catch
					{
						ErrorBorderRRT.BorderBrush = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					ErrorBorderRRT.BorderBrush = System.Windows.Media.Brushes.Transparent;
				}
			}
		}

		/// <summary>
		/// Positions 0 to 5 run left-tally, text and right-tally of the left display, then the same
		/// three of the right display, and AC_PropertyChanged uses the same numbering.
		/// </summary>
		private void ButtonExpandLLT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 0, _Item.XdataLeftDisplayLeftTally);
		}

		private void ButtonExpandLT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 1, _Item.XdataLeftDisplayText);
		}

		private void ButtonExpandLRT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 2, _Item.XdataLeftDisplayRightTally);
		}

		private void ButtonExpandRLT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 3, _Item.XdataRightDisplayLeftTally);
		}

		private void ButtonExpandRT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 4, _Item.XdataRightDisplayText);
		}

		private void ButtonExpandRRT_Click(object sender, RoutedEventArgs e)
		{
			ButtonExpand_Click(sender, 5, _Item.XdataRightDisplayRightTally);
		}

		/// <summary>
		/// Builds a popup holding a selector view inside a yellow border, placed at the clicked
		/// button. The selector starts from the field's current value and carries the position in
		/// its Tag, and popup.Tag keeps a reference to it.
		/// </summary>
		private void ButtonExpand_Click(object sender, int position, string initial_value)
		{
			Popup popup = new Popup();
			Border border = new Border();
			BarnMini05UMDClientColorSelectorView cv = new BarnMini05UMDClientColorSelectorView();
			cv.Tag = position;
			cv.Value = initial_value;
			cv.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AC_PropertyChanged);
			
			border.BorderThickness = new Thickness(1.0);
			border.BorderBrush = Brushes.Yellow;
			border.Child = cv;

			popup.Child = border;
			popup.PlacementTarget = sender as UIElement;
			popup.IsOpen = true;
			// With StaysOpen false, WPF closes the popup when the user clicks outside it, and that
			// raises Closed.
			popup.StaysOpen = false;
			popup.Closed += new System.EventHandler(Popup_Closed);
			popup.Tag = cv;
		}

		/// <summary>
		/// Each Value change of an open selector is written at once to the client field picked by
		/// its Tag. The matching text box follows only when the client raises PropertyChanged for
		/// that field.
		/// </summary>
		void AC_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			BarnMini05UMDClientColorSelectorView cv = (BarnMini05UMDClientColorSelectorView)sender;
			if (e.PropertyName == "Value")
			{
				switch ((int)cv.Tag)
				{
					case 0:
						_Item.XdataLeftDisplayLeftTally = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
					case 1:
						_Item.XdataLeftDisplayText = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
					case 2:
						_Item.XdataLeftDisplayRightTally = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
					case 3:
						_Item.XdataRightDisplayLeftTally = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
					case 4:
						_Item.XdataRightDisplayText = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
					case 5:
						_Item.XdataRightDisplayRightTally = ((BarnMini05UMDClientColorSelectorView)sender).Value;
						break;
				}
			}
		}

		/// <summary>
		/// Takes apart the popup's border and selector chain built by ButtonExpand_Click and
		/// removes both handlers, so a closed selector can no longer write to the client.
		/// </summary>
		void Popup_Closed(object sender, EventArgs e)
		{
			Popup p = sender as Popup;
			Border b = p.Child as Border;
			BarnMini05UMDClientColorSelectorView cv = b.Child as BarnMini05UMDClientColorSelectorView;

			p.Child = null;
			b.Child = null;
			cv.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(AC_PropertyChanged);
			p.Closed -= new System.EventHandler(Popup_Closed);
		}
		#endregion
	}
}
