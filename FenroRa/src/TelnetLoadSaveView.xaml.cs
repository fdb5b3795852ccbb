/*
 * Gives save and load buttons for the held save-data item. Save builds the save data on a worker
 * thread, then shows the save dialog back on the UI thread. Load shows its dialog directly. Both
 * buttons stay disabled while either action runs.
 */
using System.Windows;
using System.Windows.Controls;
using Helpers;

namespace FenroRa
{
	/// <summary>
	/// Interaction logic for TelnetLoadSaveView.xaml
	/// </summary>
	public partial class TelnetLoadSaveView : UserControl
	{
		/// <summary>
		/// Write-only; the same value is ignored and null clears the item.
		/// </summary>
		public TelnetObject.ISaveFileData Item
		{
			set
			{
				if (value == _Item)
				{
					return;
				}
				_Item = null;
				if (value != null)
				{
					_Item = value;
				}
			}
		}

		public TelnetLoadSaveView()
		{
			InitializeComponent();
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			if (_Item == null) return;
			SaveButton.IsEnabled = false;
			LoadButton.IsEnabled = false;

			(new System.Threading.Thread(() => {
				TelnetObject.SaveFileData SaveData = null;
				try
				{
					// If generating or applying defaults throws, SaveData stays null, so no dialog
					// appears but the buttons are still re-enabled.
					SaveData = _Item.GenerateSaveFileData();
					SaveData.ApplyDefaultSave();
				}
				catch { }

				try
				{
					// The dialog and buttons belong to the UI thread, so the worker must go
					// through the Dispatcher.
					this.Dispatcher.Invoke(() =>
					{
						if (SaveData != null)
						{
							new TelnetSaveDialog(SaveData)
							{
								Owner = Window.GetWindow(this)
							}.ShowDialog();
						}

						SaveButton.IsEnabled = true;
						LoadButton.IsEnabled = true;
					});
				}
				catch { }
			})).Start();


		}

		private void LoadButton_Click(object sender, RoutedEventArgs e)
		{
			if (_Item == null) return;
			SaveButton.IsEnabled = false;
			LoadButton.IsEnabled = false;

			var LoadOptions = new TelnetLoadDialog(_Item)
			{
				Owner = Window.GetWindow(this)
			};

			// ShowDialog blocks until the dialog closes, so the buttons come back only afterwards.
			var Result = LoadOptions.ShowDialog().Value;

			SaveButton.IsEnabled = true;
			LoadButton.IsEnabled = true;
		}

		internal TelnetObject.ISaveFileData _Item;
	}
}
