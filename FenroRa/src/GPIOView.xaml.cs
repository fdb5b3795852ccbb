/*
 * Builds and drives a WPF panel that mirrors a device's general-purpose inputs and outputs, with
 * up to 64 of each. Every input and output gets its own row showing a drawn switch for open or
 * closed and an editable label, and output rows add Open, Close and Reset buttons plus a scripting
 * checkbox. The constructor creates all 128 rows collapsed. SetItems then hands in an IGPIOs
 * source, and its setter unhooks the previous source, pushes the new source's current state into
 * the rows and subscribes to its observable collections and property changes. Incoming changes
 * show rows, grow each panel to fit the highest index seen and redraw the switch, while user edits
 * go back to the source as requests. IgnoreChanges is raised around programmatic control updates
 * so their change events are not echoed back, and a second view for script editing is filled by
 * the edit button and torn down when leaving it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TallyEditor;
using Helpers;
using CaldaDor;

namespace FenroRa
{
	/// <summary>
	/// UserControl for configuring the tally's GPIO system.
	/// </summary>
	public partial class GPIOView : UserControl
	{
		#region IGPIOs
		/// <summary>
		/// Highest input index made visible so far, -1 when none; GPIO_GPI_State_Changed grows the
		/// panel only when a reported key exceeds it.
		/// </summary>
		int BiggestGPI = -1;
		int BiggestGPO = -1;

		/// <summary>
		/// Row views indexed by GPIO number, one per index from 0 to MaxGPIO-1, all filled by the
		/// constructor. The elements are structs, but every field is a reference to a WPF element
		/// or list, so writing through GPI_Views[key].Field changes the shared UI object.
		/// </summary>
		GPI_View[] GPI_Views = new GPI_View[MaxGPIO];
		GPO_View[] GPO_Views = new GPO_View[MaxGPIO];

		/// <summary>
		/// Elements of one input row: the row canvas, its fixed and editable labels, the ref and
		/// gnd captions, and a small switch glyph in which closed_1 (a vertical bar) and open_1 (a
		/// slanted blade) are shown one at a time, with closed_2 and open_2 as the matching
		/// captions.
		/// </summary>
		struct GPI_View
		{
			public Canvas UI;
			public TextBlock MainLabel;
			public TextBox UserLabel;

			public TextBlock Ref;
			public TextBlock Gnd;

			public Canvas SwitchUI;
			public Rectangle A;
			public Rectangle B;
			public Rectangle C;
			public Rectangle D;
			public Ellipse E;
			public Ellipse F;
			public Rectangle closed_1;
			public Line open_1;

			public TextBlock closed_2;
			public TextBlock open_2;

			/// <summary>
			/// Label requests sent to the source from this row that have not yet reported Deleted;
			/// while any remain, labels arriving from the source are not written into UserLabel, so
			/// they cannot replace text the user is still typing.
			/// </summary>
			public List<IDeleted> Label_Requests;
		}

		/// <summary>
		/// Elements of one output row; the same switch glyph as GPI_View but drawn at the left end
		/// of its canvas, plus a scripting checkbox and Open, Close and Reset buttons, where Reset
		/// sits on Open's spot and replaces Open and Close for one-shot scripted outputs.
		/// </summary>
		struct GPO_View
		{
			public Canvas UI;
			public TextBlock MainLabel;
			public TextBox UserLabel;

			public Canvas SwitchUI;
			public Rectangle A;
			public Rectangle B;
			public Rectangle C;
			public Rectangle D;
			public Ellipse E;
			public Ellipse F;
			public Rectangle closed_1;
			public Line open_1;

			public CheckBox ScriptEnabled;
			public Button Close;
			public Button Open;
			public Button Reset;

			public TextBlock closed_2;
			public TextBlock open_2;

			public List<IDeleted> Label_Requests;
		}

		/// <summary>
		/// Builds the collapsed canvas for one input and stores it in GPI_Views[index]. The caption
		/// is 1-based, so index 0 reads GPI.1.
		/// </summary>
		void Create_GPI_View(uint index)
		{
			// Boxed into Tag as uint?; a nullable that has a value boxes as a plain uint, which is
			// why handlers can read Tag back either with "as uint?" or with a direct (uint) cast.
			uint?	_Index	= index;

			GPI_View	NewGPIElement = new GPI_View();

			NewGPIElement.UI = new Canvas();
			// Rows stay hidden until the source reports a state for this index.
			NewGPIElement.UI.Visibility = Visibility.Collapsed;

			NewGPIElement.MainLabel = new TextBlock();
			NewGPIElement.MainLabel.Text = "GPI." + (index + 1).ToString();
			NewGPIElement.UI.Children.Add(NewGPIElement.MainLabel);
			Canvas.SetLeft(NewGPIElement.MainLabel, 2);
			Canvas.SetTop(NewGPIElement.MainLabel, 10);

			NewGPIElement.UserLabel = new TextBox();
			NewGPIElement.UserLabel.Tag = _Index;
			NewGPIElement.UserLabel.Width = 108;
			NewGPIElement.UserLabel.Height = 21;
			NewGPIElement.UserLabel.ToolTip = "Label";
			// Fires on every keystroke; the handler sends a label request unless IgnoreChanges is
			// set.
			NewGPIElement.UserLabel.TextChanged += UserLabel_GPI_TextChanged;
			NewGPIElement.UI.Children.Add(NewGPIElement.UserLabel);
			Canvas.SetLeft(NewGPIElement.UserLabel, 36);
			Canvas.SetTop(NewGPIElement.UserLabel, 8);

			NewGPIElement.Ref = new TextBlock();
			NewGPIElement.Ref.Text = "ref";
			NewGPIElement.UI.Children.Add(NewGPIElement.Ref);
			Canvas.SetLeft(NewGPIElement.Ref, 147);
			Canvas.SetTop(NewGPIElement.Ref, 0);

			NewGPIElement.Gnd = new TextBlock();
			NewGPIElement.Gnd.Text = "gnd";
			NewGPIElement.UI.Children.Add(NewGPIElement.Gnd);
			Canvas.SetLeft(NewGPIElement.Gnd, 147);
			Canvas.SetTop(NewGPIElement.Gnd, 16);

			// Switch glyph in a 60 by 20 canvas: A and B are the top and bottom rails, C and D the
			// stubs reaching the contacts E and F at x 48, and the gap between the contacts (y 4
			// to 14) is bridged by closed_1 or left open by open_1.
			NewGPIElement.SwitchUI = new Canvas();
			NewGPIElement.SwitchUI.Height = 20;
			NewGPIElement.SwitchUI.Width = 60;

			NewGPIElement.A = new Rectangle();
			NewGPIElement.A.Width = 50;
			NewGPIElement.A.Height = 1;
			NewGPIElement.A.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.A);

			NewGPIElement.B = new Rectangle();
			NewGPIElement.B.Width = 50;
			NewGPIElement.B.Height = 1;
			NewGPIElement.B.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.B);
			Canvas.SetTop(NewGPIElement.B, 19);

			NewGPIElement.C = new Rectangle();
			NewGPIElement.C.Width = 1;
			NewGPIElement.C.Height = 5;
			NewGPIElement.C.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.C);
			Canvas.SetLeft(NewGPIElement.C, 49);

			NewGPIElement.D = new Rectangle();
			NewGPIElement.D.Width = 1;
			NewGPIElement.D.Height = 6;
			NewGPIElement.D.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.D);
			Canvas.SetTop(NewGPIElement.D, 14);
			Canvas.SetLeft(NewGPIElement.D, 49);

			NewGPIElement.E = new Ellipse();
			NewGPIElement.E.Width = 3;
			NewGPIElement.E.Height = 3;
			NewGPIElement.E.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.E);
			Canvas.SetTop(NewGPIElement.E, 4);
			Canvas.SetLeft(NewGPIElement.E, 48);

			NewGPIElement.F = new Ellipse();
			NewGPIElement.F.Width = 3;
			NewGPIElement.F.Height = 3;
			NewGPIElement.F.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.F);
			Canvas.SetTop(NewGPIElement.F, 13);
			Canvas.SetLeft(NewGPIElement.F, 48);

			NewGPIElement.closed_1 = new Rectangle();
			NewGPIElement.closed_1.Width = 1;
			NewGPIElement.closed_1.Height = 10;
			NewGPIElement.closed_1.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.closed_1);
			Canvas.SetTop(NewGPIElement.closed_1, 4);
			Canvas.SetLeft(NewGPIElement.closed_1, 49);

			// Line from (0,0) to (5,10) placed at x 44, so its lower end meets the contact column
			// and it reads as a blade tilted away from the bar.
			NewGPIElement.open_1 = new Line();
			NewGPIElement.open_1.Width = 5;
			NewGPIElement.open_1.Height = 10;
			NewGPIElement.open_1.X1 = 0;
			NewGPIElement.open_1.Y1 = 0;
			NewGPIElement.open_1.X2 = 5;
			NewGPIElement.open_1.Y2 = 10;
			NewGPIElement.open_1.Stroke = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.open_1);
			Canvas.SetTop(NewGPIElement.open_1, 4);
			Canvas.SetLeft(NewGPIElement.open_1, 44);

			NewGPIElement.UI.Children.Add(NewGPIElement.SwitchUI);
			Canvas.SetTop(NewGPIElement.SwitchUI, 7);
			Canvas.SetLeft(NewGPIElement.SwitchUI, 178);

			// closed_2 and open_2 share one position; the state handlers make only the caption
			// matching the current state visible.
			NewGPIElement.closed_2 = new TextBlock();
			NewGPIElement.closed_2.Text = "Closed";
			NewGPIElement.UI.Children.Add(NewGPIElement.closed_2);
			Canvas.SetTop(NewGPIElement.closed_2, 6);
			Canvas.SetLeft(NewGPIElement.closed_2, 238);

			NewGPIElement.open_2 = new TextBlock();
			NewGPIElement.open_2.Text = "Open";
			NewGPIElement.UI.Children.Add(NewGPIElement.open_2);
			Canvas.SetTop(NewGPIElement.open_2, 6);
			Canvas.SetLeft(NewGPIElement.open_2, 238);

			GPIUI.Children.Add(NewGPIElement.UI);
			// Rows are spaced 50 apart starting at 5, so index 2 sits at top 105.
			Canvas.SetTop(NewGPIElement.UI, 5 + (index * 50));

			NewGPIElement.Label_Requests = new List<IDeleted>();

			GPI_Views[index] = NewGPIElement;
		}

		/// <summary>
		/// Output counterpart of Create_GPI_View, adding the scripting checkbox and three command
		/// buttons. Each control carries the boxed index in Tag, so one shared handler per control
		/// kind can tell which output was used.
		/// </summary>
		void Create_GPO_View(uint index)
		{
			uint?	_Index	= index;

			GPO_View	NewGPIElement = new GPO_View();

			NewGPIElement.UI = new Canvas();
			NewGPIElement.UI.Height = 38;
			NewGPIElement.UI.Visibility = Visibility.Collapsed;

			NewGPIElement.MainLabel = new TextBlock();
			NewGPIElement.MainLabel.Text = "GPO." + (index + 1).ToString();
			NewGPIElement.UI.Children.Add(NewGPIElement.MainLabel);
			Canvas.SetTop(NewGPIElement.MainLabel, 2);

			NewGPIElement.UserLabel = new TextBox();
			NewGPIElement.UserLabel.Tag = _Index;
			NewGPIElement.UserLabel.Width = 108;
			NewGPIElement.UserLabel.Height = 21;
			NewGPIElement.UserLabel.ToolTip = "Label";
			NewGPIElement.UserLabel.TextChanged += UserLabel_GPO_TextChanged;
			NewGPIElement.UI.Children.Add(NewGPIElement.UserLabel);
			Canvas.SetTop(NewGPIElement.UserLabel, 0);
			Canvas.SetLeft(NewGPIElement.UserLabel, 43);

			NewGPIElement.ScriptEnabled = new CheckBox();
			NewGPIElement.ScriptEnabled.Tag = _Index;
			// Checked and Unchecked share one handler, which reads IsChecked to get the new value.
			NewGPIElement.ScriptEnabled.Checked += GPIO_GPO_ScriptEnabled_Checked;
			NewGPIElement.ScriptEnabled.Unchecked += GPIO_GPO_ScriptEnabled_Checked;
			NewGPIElement.ScriptEnabled.Content = "Scripting Enabled";
			NewGPIElement.UI.Children.Add(NewGPIElement.ScriptEnabled);
			Canvas.SetTop(NewGPIElement.ScriptEnabled, 20);

			NewGPIElement.SwitchUI = new Canvas();
			NewGPIElement.SwitchUI.Height = 20;
			NewGPIElement.SwitchUI.Width = 60;

			// Here the rails start at x 8 and the contacts and blade sit at the left end, so the
			// glyph is mirrored compared with the input row.
			NewGPIElement.A = new Rectangle();
			NewGPIElement.A.Width = 50;
			NewGPIElement.A.Height = 1;
			NewGPIElement.A.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.A);
			Canvas.SetLeft(NewGPIElement.A, 8);

			NewGPIElement.B = new Rectangle();
			NewGPIElement.B.Width = 50;
			NewGPIElement.B.Height = 1;
			NewGPIElement.B.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.B);
			Canvas.SetTop(NewGPIElement.B, 19);
			Canvas.SetLeft(NewGPIElement.B, 8);

			NewGPIElement.C = new Rectangle();
			NewGPIElement.C.Width = 1;
			NewGPIElement.C.Height = 5;
			NewGPIElement.C.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.C);
			Canvas.SetLeft(NewGPIElement.C, 8);

			NewGPIElement.D = new Rectangle();
			NewGPIElement.D.Width = 1;
			NewGPIElement.D.Height = 6;
			NewGPIElement.D.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.D);
			Canvas.SetTop(NewGPIElement.D, 14);
			Canvas.SetLeft(NewGPIElement.D, 8);

			NewGPIElement.E = new Ellipse();
			NewGPIElement.E.Width = 3;
			NewGPIElement.E.Height = 3;
			NewGPIElement.E.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.E);
			Canvas.SetTop(NewGPIElement.E, 4);
			Canvas.SetLeft(NewGPIElement.E, 7);

			NewGPIElement.F = new Ellipse();
			NewGPIElement.F.Width = 3;
			NewGPIElement.F.Height = 3;
			NewGPIElement.F.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.F);
			Canvas.SetTop(NewGPIElement.F, 13);
			Canvas.SetLeft(NewGPIElement.F, 7);

			NewGPIElement.closed_1 = new Rectangle();
			NewGPIElement.closed_1.Width = 1;
			NewGPIElement.closed_1.Height = 10;
			NewGPIElement.closed_1.Fill = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.closed_1);
			Canvas.SetTop(NewGPIElement.closed_1, 4);
			Canvas.SetLeft(NewGPIElement.closed_1, 8);

			NewGPIElement.open_1 = new Line();
			NewGPIElement.open_1.Width = 5;
			NewGPIElement.open_1.Height = 10;
			NewGPIElement.open_1.X1 = 0;
			NewGPIElement.open_1.Y1 = 0;
			NewGPIElement.open_1.X2 = 5;
			NewGPIElement.open_1.Y2 = 10;
			NewGPIElement.open_1.Stroke = ((Brush)this.Resources["GPIO_MainBrush"]);
			NewGPIElement.SwitchUI.Children.Add(NewGPIElement.open_1);
			Canvas.SetTop(NewGPIElement.open_1, 4);
			Canvas.SetLeft(NewGPIElement.open_1, 3);

			NewGPIElement.UI.Children.Add(NewGPIElement.SwitchUI);
			Canvas.SetTop(NewGPIElement.SwitchUI, 8);
			Canvas.SetLeft(NewGPIElement.SwitchUI, 242);

			NewGPIElement.Open = new Button();
			NewGPIElement.Open.Tag = _Index;
			NewGPIElement.Open.Click += GPO_Open_Click;
			NewGPIElement.Open.Width = 40;
			NewGPIElement.Open.Content = "Open";
			NewGPIElement.UI.Children.Add(NewGPIElement.Open);
			Canvas.SetTop(NewGPIElement.Open, 2);
			Canvas.SetLeft(NewGPIElement.Open, 153);

			NewGPIElement.Close = new Button();
			NewGPIElement.Close.Tag = _Index;
			NewGPIElement.Close.Click += GPO_Close_Click;
			NewGPIElement.Close.Width = 40;
			NewGPIElement.Close.Content = "Close";
			NewGPIElement.UI.Children.Add(NewGPIElement.Close);
			Canvas.SetTop(NewGPIElement.Close, 20);
			Canvas.SetLeft(NewGPIElement.Close, 153);

			// Starts collapsed on top of Open; GPIO_GPO_Function_Changed swaps it in for Open and
			// Close.
			NewGPIElement.Reset = new Button();
			NewGPIElement.Reset.Tag = _Index;
			NewGPIElement.Reset.Click += Reset_Click;
			NewGPIElement.Reset.Width = 40;
			NewGPIElement.Reset.Height = 30;
			NewGPIElement.Reset.Content = "Reset";
			NewGPIElement.Reset.Visibility = Visibility.Collapsed;
			NewGPIElement.UI.Children.Add(NewGPIElement.Reset);
			Canvas.SetTop(NewGPIElement.Reset, 2);
			Canvas.SetLeft(NewGPIElement.Reset, 153);

			NewGPIElement.closed_2 = new TextBlock();
			NewGPIElement.closed_2.Text = "Closed";
			NewGPIElement.UI.Children.Add(NewGPIElement.closed_2);
			Canvas.SetTop(NewGPIElement.closed_2, 8);
			Canvas.SetLeft(NewGPIElement.closed_2, 203);

			NewGPIElement.open_2 = new TextBlock();
			NewGPIElement.open_2.Text = "Open";
			NewGPIElement.UI.Children.Add(NewGPIElement.open_2);
			Canvas.SetTop(NewGPIElement.open_2, 8);
			Canvas.SetLeft(NewGPIElement.open_2, 203);

			GPOUI.Children.Add(NewGPIElement.UI);
			Canvas.SetTop(NewGPIElement.UI, 5 + (index * 50));

			NewGPIElement.Label_Requests = new List<IDeleted>();

			GPO_Views[index] = NewGPIElement;
		}

		/// <summary>
		/// Asks the source to reset the one-shot output whose index is in the clicked button's Tag.
		/// </summary>
		void Reset_Click(object sender, RoutedEventArgs e)
		{
			_GPIOs.GPO_Function_OneShot_Reset(((sender as Button).Tag as uint?).Value);
		}

		/// <summary>
		/// Forwards each label edit as a request and keeps the returned IDeleted handle in the
		/// row's Label_Requests. It passes GPI_Views_Label_Requests_PropertyChanged as the
		/// callback, which drops the handle once it reports Deleted. Edits made while IgnoreChanges
		/// is set, or with no source, are not sent.
		/// </summary>
		void UserLabel_GPI_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IgnoreChanges)
			{
				TextBox Changed = (sender as TextBox);
				if (_GPIOs != null)
				{
					uint	index = (Changed.Tag as uint?).Value;
					GPI_Views[index].Label_Requests.Add(_GPIOs.GPIO_GPI_Request_Label( index, Changed.Text, GPI_Views_Label_Requests_PropertyChanged ));
				}
			}
		}

		/// <summary>
		/// Output counterpart of UserLabel_GPI_TextChanged, tracking its requests in GPO_Views.
		/// </summary>
		void UserLabel_GPO_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IgnoreChanges)
			{
				TextBox Changed = (sender as TextBox);
				if (_GPIOs != null)
				{
					uint	index = (Changed.Tag as uint?).Value;
					GPO_Views[index].Label_Requests.Add( _GPIOs.GPIO_GPO_Request_Label( index, Changed.Text, GPO_Views_Label_Requests_PropertyChanged ) );
				}
			}
		}

		/// <summary>
		/// Runs when a pending label request changes. On Deleted it finds the row holding that
		/// request, unsubscribes itself, removes the handle and stops at the first match. Once a
		/// row's list is empty, GPIO_GPI_Label_Changed again writes source labels into its text
		/// box.
		/// </summary>
		private void GPI_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IDeleted.Deleted))
			{
				IDeleted Request = (IDeleted)sender;
				for (int i=0; i<GPI_Views.Count(); i++)
					if (GPI_Views[i].Label_Requests.Contains(Request))
					{
						Request.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
						GPI_Views[i].Label_Requests.Remove(Request);
						return;
					}
			}
		}

		/// <summary>
		/// Output counterpart of GPI_Views_Label_Requests_PropertyChanged, searching GPO_Views.
		/// </summary>
		private void GPO_Views_Label_Requests_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IDeleted.Deleted))
			{
				IDeleted Request = (IDeleted)sender;
				for (int i=0; i<GPO_Views.Count(); i++)
					if (GPO_Views[i].Label_Requests.Contains(Request))
					{
						Request.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
						GPO_Views[i].Label_Requests.Remove(Request);
						return;
					}
			}
		}
#endregion
		/// <summary>
		/// Keys of UILedModes are the values written to IGPIOs.GPIOLED; its values are the captions
		/// shown in UILED. After all rows are created, both panels start empty at height 10 with
		/// their line segments at Y 8, the same layout the GPIOs setter restores when the source is
		/// cleared.
		/// </summary>
		public GPIOView()
		{
			UILedModes = new Dictionary<string, string>();
			UILedModes.Add(@"GPO", "GPO");
			UILedModes.Add(@"!GPO", "GPO inverse");
			UILedModes.Add(@"GPI", "GPI");
			UILedModes.Add(@"!GPI", "GPI inverse");

			InitializeComponent();

			for (uint i=0; i<MaxGPIO; i++)
			{
				Create_GPI_View(i);
				Create_GPO_View(i);
			}

			// Points at KeyValuePair's Key and Value, so the combo box shows the caption while
			// SelectedItem is the whole pair.
			UILED.ItemsSource = UILedModes;
			UILED.SelectedValuePath = nameof(KeyValuePair<string, string>.Key);
			UILED.DisplayMemberPath = nameof(KeyValuePair<string, string>.Value);

			BiggestGPI = -1;
			GPIUI.Height = 10;
			GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 40 - 32);
			GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 40 - 32);

			BiggestGPO = -1;
			GPOUI.Height = 10;
			GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 40 - 32);
			GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 40 - 32);
		}

		/// <summary>
		/// Requests the closed state for the output in the button's Tag. The handler changes no UI
		/// itself; the row redraws when the source reports the state through GPIO_GPO_State.
		/// </summary>
		private void GPO_Close_Click(object sender, RoutedEventArgs e)
		{
			if (_GPIOs != null)
			{
				uint index = (uint)(sender as Button).Tag;
				_GPIOs.GPIO_GPO_Request_State( index, EGPIO_State.Closed);
			}
		}

		/// <summary>
		/// Open counterpart of GPO_Close_Click.
		/// </summary>
		private void GPO_Open_Click(object sender, RoutedEventArgs e)
		{
			if (_GPIOs != null)
			{
				uint index = (uint)(sender as Button).Tag;
				_GPIOs.GPIO_GPO_Request_State( index, EGPIO_State.Open );
			}
		}

		/// <summary>
		/// Writes the chosen key back to the source; it is skipped while IgnoreChanges is set, so
		/// selections made from source data are not echoed.
		/// </summary>
		private void UILED_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_GPIOs != null && !IgnoreChanges)
				_GPIOs.GPIOLED = ((KeyValuePair<string, string>)UILED.SelectedItem).Key;
		}

		/// <summary>
		/// Sends the checkbox's new value as a request for the output in its Tag. Enabling or
		/// disabling Open and Close is left to GPIO_GPO_ScriptEnabled_Changed when the source
		/// reports the flag.
		/// </summary>
		private void GPIO_GPO_ScriptEnabled_Checked(object sender, RoutedEventArgs e)
		{
			if (!IgnoreChanges && _GPIOs != null)
			{
				CheckBox ThisOne = (CheckBox)sender;
				uint index = (uint)ThisOne.Tag;
				_GPIOs.GPIO_GPO_Request_ScriptEnabled( index, ThisOne.IsChecked.Value );
			}
		}

		/// <summary>
		/// Only Add and Replace events carry NewItems, so removals and resets return early. Each
		/// new entry's key is the output whose Reset colour is refreshed.
		/// </summary>
		void GPO_OneShot_Status_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems == null)
				return;
			foreach (KeyValuePair<uint, uint> Changed in e.NewItems)
				GPIO_GPO_OneShot_Status_Changed( Changed.Key );
		}

		/// <summary>
		/// Refreshes which command buttons each changed output shows; GPIO_GPO_Function_Changed
		/// reads the function text from the source again itself.
		/// </summary>
		void GPO_Function_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems == null)
				return;
			foreach (KeyValuePair<uint, string> Changed in e.NewItems)
				GPIO_GPO_Function_Changed( Changed.Key );
		}

		/// <summary>
		/// Collects the ExpressionContainer children first and only then disposes and removes them,
		/// because removing from Children while enumerating it would invalidate the enumerator.
		/// Children of other types stay in ToolBox.
		/// </summary>
		void ToolBox_Clear()
		{
			List<ExpressionContainer>	ToDispose = new List<ExpressionContainer>();
			foreach (object child in ToolBox.Children)
				if (child is ExpressionContainer)
					ToDispose.Add(child as ExpressionContainer);

			foreach (ExpressionContainer _child in ToDispose)
			{
				_child.Dispose();
				ToolBox.Children.Remove(_child);
			}
		}

		IGPIOs _GPIOs = null;
		/// <summary>
		/// Kept only to be handed to the script editor's factories and GPO entries.
		/// </summary>
		CaldaDor.Matrix _Matrix;
		IInputPorts _InputPorts;
		/// <summary>
		/// Switching sources first returns to the GPIO view and discards toolbox and editor
		/// contents, then unhooks the old source, hooks the new one and redraws. Assigning the
		/// instance already held does nothing, so a repeated SetItems call with the same source
		/// leaves the current view alone.
		/// </summary>
		private IGPIOs GPIOs
		{
			set
			{
				if (value == _GPIOs)
					return;

				ToolBox_Clear();
				Editor.ClearItems();		// Discard edit state as well

				UIGPIO.Visibility = Visibility.Visible;
				UIEditor.Visibility = Visibility.Collapsed;

				// Unsubscribing every handler from the old source keeps its later events from
				// redrawing rows that now show another source.
				if (_GPIOs != null)
				{
					_GPIOs.GPIO_GPI_Label.CollectionChanged -= GPIO_GPI_Label_CollectionChanged;
					_GPIOs.GPIO_GPI_State.CollectionChanged -= GPIO_GPI_State_CollectionChanged;
					_GPIOs.GPIO_GPO_Label.CollectionChanged -= GPO_Label_CollectionChanged;
					_GPIOs.GPIO_GPO_State.CollectionChanged -= GPIO_GPO_State_CollectionChanged;
					_GPIOs.GPIO_GPO_ScriptEnabled.CollectionChanged -= GPIO_GPO_ScriptEnabled_CollectionChanged;
					// The function and one-shot collections are subscribed only when normal
					// functions are supported, so they are unsubscribed only then. A failure here
					// is swallowed, breaking into the debugger only if one is attached.
					if (_GPIOs.GPO_Function_Supports_Normal)
					{
						try
						{
							_GPIOs.GPO_Function.CollectionChanged -= GPO_Function_CollectionChanged;
							_GPIOs.GPO_OneShot_Status.CollectionChanged -= GPO_OneShot_Status_CollectionChanged;
						}
						catch
						{
							if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
						}
					}

					_GPIOs.PropertyChanged -= __Item_PropertyChanged;

					// Indexes restart at -1 so the new source's first reported keys size the
					// panels again.
					BiggestGPI = -1;
					BiggestGPO = -1;
					// Pending label requests belong to the old source; their callbacks are
					// detached and the lists emptied, so the new source's labels are displayed at
					// once.
					for (int i=0; i<GPO_Views.Count(); i++)
					{
						foreach (IDeleted req in GPO_Views[i].Label_Requests)
						{
							req.PropertyChanged -= GPO_Views_Label_Requests_PropertyChanged;
						}
						GPO_Views[i].Label_Requests.Clear();
					}
					for (int i=0; i<GPI_Views.Count(); i++)
					{
						foreach (IDeleted _req in GPI_Views[i].Label_Requests)
						{
							_req.PropertyChanged -= GPI_Views_Label_Requests_PropertyChanged;
						}
						GPI_Views[i].Label_Requests.Clear();
					}
				}

				_GPIOs = value;

				if (value != null)
				{
					// Raised for the initial sync so text boxes and checkboxes filled from the
					// source do not send requests back.
					IgnoreChanges = true;

					for (uint i = 0; i < MaxGPIO; i++)
					{
						GPI_Views[i].UserLabel.IsEnabled = value.GPIO_LabelsPresent;
						GPO_Views[i].UserLabel.IsEnabled = value.GPIO_LabelsPresent;

						// Indexes the source does not report stay hidden, and a missing label or
						// script flag is shown as empty or unchecked.
						if (value.GPIO_GPI_State.ContainsKey(i))
						{
							GPIO_GPI_State_Changed( i, value.GPIO_GPI_State[i] );
						}
						else
						{
							GPI_Views[i].UI.Visibility = Visibility.Collapsed;
						}

						if (value.GPIO_GPI_Label.ContainsKey(i))
						{
							GPIO_GPI_Label_Changed( i, value.GPIO_GPI_Label[i] );
						}
						else
						{
							GPIO_GPI_Label_Changed( i, "" );
						}

						if (value.GPIO_GPO_State.ContainsKey(i))
						{
							GPIO_GPO_State_Changed( i, value.GPIO_GPO_State[i] );
						}
						else
						{
							GPO_Views[i].UI.Visibility = Visibility.Collapsed;
						}

						GPO_Views[i].ScriptEnabled.IsEnabled = _GPIOs.GPIO_GPOSupportsScripts;
						if (value.GPIO_GPO_ScriptEnabled.ContainsKey(i))
						{
							GPIO_GPO_ScriptEnabled_Changed(i, value.GPIO_GPO_ScriptEnabled[i]);
						}
						else
						{
							GPIO_GPO_ScriptEnabled_Changed( i, false );
						}

						if (value.GPIO_GPO_Label.ContainsKey(i))
						{
							GPIO_GPO_Label_Changed( i, value.GPIO_GPO_Label[i] );
						}
						else
						{
							GPIO_GPO_Label_Changed( i, "" );
						}

						// Reset colour is refreshed only when one-shot is supported and a status
						// exists for this index; the choice of buttons was already updated through
						// GPIO_GPO_ScriptEnabled_Changed above.
						if (value.GPO_Function_Supports_OneShot && value.GPO_OneShot_Status.ContainsKey(i))
						{
							GPIO_GPO_OneShot_Status_Changed(i);
						}
					}

					// Raised again because the helpers called in the loop clear IgnoreChanges when
					// they finish; without this the selection below would write GPIOLED straight
					// back to the source.
					IgnoreChanges = true;
					UILED.SelectedItem = UILedModes.GetEntry(value.GPIOLED);

					// Subscriptions are added only after the current state has been drawn.
					_GPIOs.GPIO_GPI_Label.CollectionChanged += GPIO_GPI_Label_CollectionChanged;
					_GPIOs.GPIO_GPI_State.CollectionChanged += GPIO_GPI_State_CollectionChanged;
					_GPIOs.GPIO_GPO_Label.CollectionChanged += GPO_Label_CollectionChanged;
					_GPIOs.GPIO_GPO_State.CollectionChanged += GPIO_GPO_State_CollectionChanged;
					_GPIOs.GPIO_GPO_ScriptEnabled.CollectionChanged += GPIO_GPO_ScriptEnabled_CollectionChanged;
					if (_GPIOs.GPO_Function_Supports_Normal)
					{
						_GPIOs.GPO_Function.CollectionChanged += GPO_Function_CollectionChanged;
						_GPIOs.GPO_OneShot_Status.CollectionChanged += GPO_OneShot_Status_CollectionChanged;
					}
					_GPIOs.PropertyChanged += __Item_PropertyChanged;

					// The edit button and the LED chooser appear only when the source reports
					// support for them.
					GPOEditScriptButton.Visibility = _GPIOs.GPIO_GPOSupportsScripts ? Visibility.Visible : Visibility.Collapsed;
					LEDUI.Visibility = _GPIOs.GPIOLEDPresent ? Visibility.Visible : Visibility.Collapsed;

					IgnoreChanges = false;
				}
				else
				{
					// With no source both panels shrink back to the empty layout and every row is
					// hidden.
					GPIUI.Height = 10;
					GPOUI.Height = 10;

					GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 40 - 32);
					GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 40 - 32);

					GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 40 - 32);
					GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 40 - 32);

					for (uint i = 0; i < MaxGPIO; i++)
					{
						GPI_Views[i].UI.Visibility = Visibility.Collapsed;
						GPO_Views[i].UI.Visibility = Visibility.Collapsed;
					}

					GPOEditScriptButton.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Matrix and input ports are stored before the source is assigned, so the script editor
		/// opened later has them; the property setter then does the whole resubscribe and redraw.
		/// </summary>
		public void SetItems(IGPIOs GPIOs, CaldaDor.Matrix Matrix, IInputPorts inputPorts )
		{
			_Matrix = Matrix;
			_InputPorts = inputPorts;
			this.GPIOs = GPIOs;
		}

		/// <summary>
		/// Static, so shared by every instance: the first Reset background seen, captured before
		/// any red is applied and used to restore the normal look when a one-shot status returns to
		/// 0.
		/// </summary>
		static Brush OrigBrush;
		/// <summary>
		/// Length of both row arrays; every index coming from the source is checked against it, and
		/// larger ones are ignored.
		/// </summary>
		private const uint MaxGPIO = 64;
		/// <summary>
		/// Set while the view itself writes into controls, so that their change events do not
		/// forward requests to the source.
		/// </summary>
		bool IgnoreChanges;
		Dictionary<string, string> UILedModes;

		/// <summary>
		/// Reacts to source property changes by name. A change of GPIO_GPOSupportsScripts toggles
		/// the edit button and the checkboxes and recomputes the output panel height, since script
		/// support adds 25. A change of GPO_Function_Supports_Normal attaches or detaches the
		/// function and one-shot subscriptions and refreshes buttons and Reset colour for every
		/// output with a state.
		/// </summary>
		private void __Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IgnoreChanges = true;
			if (e.PropertyName == nameof(IGPIOs.GPIOLED))
			{
				UILED.SelectedItem = UILedModes.GetEntry(_GPIOs.GPIOLED);
			}
			if (e.PropertyName == nameof(IGPIOs.GPIO_GPOSupportsScripts))
			{
				GPOEditScriptButton.Visibility = _GPIOs.GPIO_GPOSupportsScripts ? Visibility.Visible : Visibility.Collapsed;
				for (uint i = 0; i < MaxGPIO; i++)
				{
					GPO_Views[i].ScriptEnabled.IsEnabled = _GPIOs.GPIO_GPOSupportsScripts;
				}
				GPO_AdjustTotalHeight();
			}
			if (e.PropertyName == nameof(IGPIOs.GPIO_LabelsPresent))
			{
				for (uint i = 0; i < MaxGPIO; i++)
				{
					GPI_Views[i].UserLabel.IsEnabled = _GPIOs.GPIO_LabelsPresent;
					GPO_Views[i].UserLabel.IsEnabled = _GPIOs.GPIO_LabelsPresent;
				}
			}
			if (e.PropertyName == nameof(IGPIOs.GPO_Function_Supports_Normal))
			{
				try
				{
					if (_GPIOs.GPO_Function_Supports_Normal)
					{
						_GPIOs.GPO_Function.CollectionChanged += GPO_Function_CollectionChanged;
						_GPIOs.GPO_OneShot_Status.CollectionChanged += GPO_OneShot_Status_CollectionChanged;
					}
					else
					{
						_GPIOs.GPO_Function.CollectionChanged -= GPO_Function_CollectionChanged;
						_GPIOs.GPO_OneShot_Status.CollectionChanged -= GPO_OneShot_Status_CollectionChanged;
					}
					// Output states are iterated because their keys are the outputs that have
					// visible rows.
					foreach (KeyValuePair<uint, EGPIO_State> item in _GPIOs.GPIO_GPO_State)
					{
						GPIO_GPO_Function_Changed( item.Key );
						GPIO_GPO_OneShot_Status_Changed( item.Key );
					}
				}
				catch
				{
					if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
				}
			}
			IgnoreChanges = false;
		}

		/// <summary>
		/// Only Add and Replace are handled; a removed state leaves its row as it was.
		/// </summary>
		private void GPIO_GPI_State_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, EGPIO_State> Changed in e.NewItems)
						GPIO_GPI_State_Changed( Changed.Key, Changed.Value );
					break;
			}
		}

		private void GPIO_GPI_Label_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, string> Changed in e.NewItems)
						GPIO_GPI_Label_Changed( Changed.Key, Changed.Value );
					break;
			}
		}

		/// <summary>
		/// Shows the input row and draws its state. When key exceeds BiggestGPI, the panel grows to
		/// 50 + key*50 and the line segments end 2 above that, so key 3 gives height 200 and Y 198.
		/// A state that is neither Closed nor Open hides both the bar and the blade and both
		/// captions.
		/// </summary>
		private void GPIO_GPI_State_Changed(uint key, EGPIO_State state)
		{
			if (key >= MaxGPIO)
				return;

			if (key > BiggestGPI)
			{
				BiggestGPI = (int)key;
				GPIUI.Height = 50 + (BiggestGPI * 50);
				GPILineSegment2.Point = new Point(GPILineSegment2.Point.X, 48 + (BiggestGPI * 50));
				GPILineSegment3.Point = new Point(GPILineSegment3.Point.X, 48 + (BiggestGPI * 50));
			}

			GPI_Views[key].UI.Visibility = Visibility.Visible;
			GPI_Views[key].closed_1.Visibility = GPI_Views[key].closed_2.Visibility = (state == EGPIO_State.Closed)
																					? Visibility.Visible : Visibility.Hidden;
			GPI_Views[key].open_1.Visibility = GPI_Views[key].open_2.Visibility = (state == EGPIO_State.Open)
																					? Visibility.Visible : Visibility.Hidden;
		}

		private void GPIO_GPO_State_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, EGPIO_State> Changed in e.NewItems)
						GPIO_GPO_State_Changed( Changed.Key, Changed.Value );
					break;
			}
		}

		private void GPIO_GPO_ScriptEnabled_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, bool> Changed in e.NewItems)
						GPIO_GPO_ScriptEnabled_Changed( Changed.Key, Changed.Value );
					break;
			}
		}

		private void GPO_Label_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (KeyValuePair<uint, string> Changed in e.NewItems)
						GPIO_GPO_Label_Changed( Changed.Key, Changed.Value );
					break;
			}
		}

		/// <summary>
		/// Uses the input height rule plus 25 when scripts are supported, leaving room for
		/// GPOEditScriptButton directly below the last row. With BiggestGPO 3 and scripts, that
		/// gives height 225, segments at 223 and the button at 200. With BiggestGPO -1 it gives
		/// height 25 or 0 and the button at 0.
		/// </summary>
		void GPO_AdjustTotalHeight()
		{
			int AddRows = (_GPIOs != null && _GPIOs.GPIO_GPOSupportsScripts) ? 25 : 0;
			GPOUI.Height = 50 + (BiggestGPO * 50) + AddRows;
			GPOLineSegment2.Point = new Point(GPOLineSegment2.Point.X, 48 + (BiggestGPO * 50) + AddRows);
			GPOLineSegment3.Point = new Point(GPOLineSegment3.Point.X, 48 + (BiggestGPO * 50) + AddRows);
			Canvas.SetTop(GPOEditScriptButton, (BiggestGPO * 50) + 50);
		}

		/// <summary>
		/// Output counterpart of GPIO_GPI_State_Changed, sizing the panel through
		/// GPO_AdjustTotalHeight.
		/// </summary>
		private void GPIO_GPO_State_Changed(uint key, EGPIO_State state)
		{
			if (key >= MaxGPIO)
				return;

			IgnoreChanges = true;

			if (key > BiggestGPO)
			{
				BiggestGPO = (int)key;
				GPO_AdjustTotalHeight();
			}

			GPO_Views[key].UI.Visibility = Visibility.Visible;
			GPO_Views[key].closed_1.Visibility = GPO_Views[key].closed_2.Visibility = (state == EGPIO_State.Closed)
																					? Visibility.Visible : Visibility.Hidden;
			GPO_Views[key].open_1.Visibility = GPO_Views[key].open_2.Visibility = (state == EGPIO_State.Open)
																					? Visibility.Visible : Visibility.Hidden;

			IgnoreChanges = false;
		}

		/// <summary>
		/// Reset replaces Open and Close only when the source supports one-shot functions, lists
		/// "oneshot" as this output's function and has scripting enabled for it. Any missing entry
		/// falls back to showing Open and Close.
		/// </summary>
		private void GPIO_GPO_Function_Changed(uint key)
		{
			if (key >= MaxGPIO)
				return;

			IgnoreChanges = true;

			if (_GPIOs.GPO_Function_Supports_OneShot && _GPIOs.GPO_Function.ContainsKey(key) && _GPIOs.GPO_Function[key] == "oneshot" && _GPIOs.GPIO_GPO_ScriptEnabled.ContainsKey(key) && _GPIOs.GPIO_GPO_ScriptEnabled[key])
			{
				GPO_Views[key].Reset.Visibility = Visibility.Visible;
				GPO_Views[key].Close.Visibility = Visibility.Collapsed;
				GPO_Views[key].Open.Visibility = Visibility.Collapsed;
			}
			else
			{
				GPO_Views[key].Reset.Visibility = Visibility.Collapsed;
				GPO_Views[key].Close.Visibility = Visibility.Visible;
				GPO_Views[key].Open.Visibility = Visibility.Visible;
			}

			IgnoreChanges = false;
		}

		/// <summary>
		/// Colours Reset red while the one-shot status is nonzero and restores OrigBrush at 0; it
		/// does nothing when the source holds no status for the key.
		/// </summary>
		private void GPIO_GPO_OneShot_Status_Changed(uint key )
		{
			if (key >= MaxGPIO)
				return;

			if (_GPIOs.GPO_OneShot_Status.ContainsKey(key))
			{
				// Captured the first time through, before any button has been painted red, so it
				// holds the default background.
				if (OrigBrush == null)
					OrigBrush = GPO_Views[key].Reset.Background;

				GPO_Views[key].Reset.Background = (_GPIOs.GPO_OneShot_Status[key] == 0) ? OrigBrush : Brushes.Red;
			}
		}

		/// <summary>
		/// Mirrors the script flag in the checkbox under IgnoreChanges, so the Checked handler does
		/// not send it back. It disables manual Open and Close while the flag is set, then rechecks
		/// which buttons to show, since the one-shot choice depends on this flag.
		/// </summary>
		private void GPIO_GPO_ScriptEnabled_Changed(uint key, bool Enabled )
		{
			if (key >= MaxGPIO)
				return;

			IgnoreChanges = true;
			GPO_Views[key].ScriptEnabled.IsChecked = Enabled;
			GPO_Views[key].Close.IsEnabled = !Enabled;
			GPO_Views[key].Open.IsEnabled = !Enabled;
			IgnoreChanges = false;

			GPIO_GPO_Function_Changed( key );
		}

		/// <summary>
		/// Writes a source label into the text box only when no request from this row is pending.
		/// IgnoreChanges stops that write from being sent back as a new request.
		/// </summary>
		private void GPIO_GPI_Label_Changed(uint key, string Value)
		{
			if (key >= MaxGPIO)
				return;

			if (GPI_Views[key].Label_Requests.Count() == 0)
			{
				IgnoreChanges = true;
				GPI_Views[key].UserLabel.Text = Value;
				IgnoreChanges = false;
			}
		}

		/// <summary>
		/// Output counterpart of GPIO_GPI_Label_Changed.
		/// </summary>
		private void GPIO_GPO_Label_Changed(uint key, string Value)
		{
			if (key >= MaxGPIO)
				return;

			if (GPO_Views[key].Label_Requests.Count() == 0)
			{
				IgnoreChanges = true;
				GPO_Views[key].UserLabel.Text = Value;
				IgnoreChanges = false;
			}
		}

		/// <summary>
		/// Opens the script editor. The toolbox gets one container per factory built from the
		/// tokens the source supports, and the editor gets one GPO row per output in
		/// GPIO_GPO_State, numbered from 0 in enumeration order. The GPIO view stays hidden until
		/// Button_Click or a source change switches back.
		/// </summary>
		private void GPOEditScriptButton_Click(object sender, RoutedEventArgs e)
		{
			int RowIndex = 0;

			foreach (ExpressionContainer item in ExpressionChild.CreateFactories(_GPIOs.GPIO_GPOScriptSupportedTokens, _GPIOs,_Matrix, _InputPorts ))
			{
				item.Margin = new Thickness(5);
				ToolBox.Children.Add(item);
			}

			foreach (KeyValuePair<uint, EGPIO_State> GPO_State in _GPIOs.GPIO_GPO_State)
			{
				ExpressionContainer Holder = new ExpressionContainer();
				GPO Entry = new GPO(_GPIOs, GPO_State.Key, _Matrix, _InputPorts);
				Holder.Item = Entry;
				Editor.AddItem( Holder, RowIndex++ );
			}

			UIGPIO.Visibility = Visibility.Collapsed;
			UIEditor.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Leaves the script editor with the same teardown as a source change: toolbox containers
		/// are disposed, editor rows cleared and the GPIO view shown again.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			ToolBox_Clear();
			Editor.ClearItems();		// Discard edit state as well

			UIGPIO.Visibility = Visibility.Visible;
			UIEditor.Visibility = Visibility.Collapsed;
		}
	}
}
