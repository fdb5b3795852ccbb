/*
 * Two WPF dialogs display save-file data for a TelnetObject.ISaveFileData and then pass it back
 * through SpawnAndQueueLoadFileData. TelnetLoadDialog gets its data from a file the user picks: it
 * reads the bytes, passes them to LoadFileData, calls ApplyDefaultLoad and then enables Commit.
 * TelnetLoadEditDialog starts from a clone of data handed to its constructor. In both dialogs,
 * assigning Data rebinds IncludeList and ExportView, and Commit closes with DialogResult true.
 * Holding exactly Ctrl+Alt while typing ADVANCED sets the shared MainWindow.Advanced flag and
 * reveals the showAdvanced toggle.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace FenroRa
{
    using TelnetLoadSave = TelnetObject.SaveFileData;

    /// <summary>
    /// Interaction logic for TelnetLoadDialog.xaml
    /// </summary>
    public partial class TelnetLoadDialog : Window, INotifyPropertyChanged
    {
        #region Models

        /// <summary>
        /// Assigning null clears both views, because the null-conditional reads give null to
        /// ItemsSource and Lines.
        /// </summary>
        public TelnetLoadSave Data
        {
            get => _Data;
            private set
            {
                _Data = value;
                IncludeList.ItemsSource = _Data?.Includes;
                ExportView.Lines = _Data?.Lines;
            }
        }
        #endregion

        #region Binding Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Static, so every TelnetLoadDialog shares one picker; it is created on the first Load
        /// click and starts in the user's Personal folder.
        /// </summary>
        static private OpenFileDialog openFileDialog;


        TelnetObject.ISaveFileData TelnetDataObject;
        TelnetLoadSave _Data;

        /// <summary>
        /// Letters typed while Ctrl+Alt are held; any key released without exactly those modifiers
        /// empties it.
        /// </summary>
        string buffer = "";

        public TelnetLoadDialog(TelnetObject.ISaveFileData TelnetDataObject)
        {
            // Set before InitializeComponent so the bindings declared in XAML resolve against this
            // window from the start.
            DataContext = this;

            this.TelnetDataObject = TelnetDataObject;

            InitializeComponent();

            if (MainWindow.Advanced)
                showAdvanced.Visibility = Visibility.Visible;
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (openFileDialog == null)
            {
                openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // Load stays disabled while the picker is open and the file is parsed, and is enabled
            // again below whether the load succeeded, failed or was cancelled.
            LoadButton.IsEnabled = false;
            openFileDialog.Filter = "TXT files|*.txt|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
                try
                {
                    // If reading, parsing or ApplyDefaultLoad throws, the code never reaches the
                    // Data assignment, so the previously shown data and Commit state stay
                    // unchanged.
                    TelnetLoadSave loaded = TelnetDataObject.LoadFileData(File.ReadAllBytes(openFileDialog.FileName));
                    loaded.ApplyDefaultLoad();
                    Data = loaded;

                    CommitButton.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failure: " + ex.Message, "Load failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            LoadButton.IsEnabled = true;
        }

        private void CommitButton_Click(object sender, RoutedEventArgs e)
        {
            // Queues whatever the last successful load stored in Data.
            TelnetDataObject.SpawnAndQueueLoadFileData(Data);
            DialogResult = true;
        }

        private void showAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first is needed because the preview's Lines setter ignores the same
            // collection, so re-assigning it alone would not redraw the lines after Advanced
            // changes.
            ExportView.Lines = null;
            if (Data != null)
                Data.Advanced = showAdvanced.IsChecked.Value;
            ExportView.Lines = _Data?.Lines;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Shift or Windows held alongside Ctrl+Alt also resets the buffer.
            if (e.KeyboardDevice.Modifiers != (ModifierKeys.Alt | ModifierKeys.Control))
            {
                buffer = "";
                return;
            }

            try
            {
                // Key names are appended as they are released, for example A, D, V, A, N, C, E, D
                // gives "ADVANCED". Any extra key pressed first makes the buffer longer, so it can
                // never match until a reset.
                buffer += e.Key.ToString().ToUpperInvariant();
                if (buffer == "ADVANCED")
                {
                    MainWindow.Advanced = true;
                    showAdvanced.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Interaction logic for TelnetLoadEditDialog.xaml
    /// </summary>
    public partial class TelnetLoadEditDialog : Window, INotifyPropertyChanged
    {

        #region Models
        public TelnetLoadSave Data
        {
            get => _Data;
            private set
            {
                _Data = value;
                IncludeList.ItemsSource = _Data?.Includes;
                ExportView.Lines = _Data?.Lines;
            }
        }
        #endregion

        #region Binding Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        TelnetObject.ISaveFileData TelnetDataObject;

        TelnetLoadSave _Data;

        string buffer = "";

        public TelnetLoadEditDialog(TelnetObject.ISaveFileData TelnetDataObject, TelnetLoadSave ImportedData)
        {
            DataContext = this;

            this.TelnetDataObject = TelnetDataObject;

            InitializeComponent();


            // Works on a Clone of ImportedData rather than on the passed object.
            Data = (TelnetLoadSave)ImportedData.Clone();


            if (MainWindow.Advanced)
                showAdvanced.Visibility = Visibility.Visible;
        }

        private void CommitButton_Click(object sender, RoutedEventArgs e)
        {
            TelnetDataObject.SpawnAndQueueLoadFileData(_Data);
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void showAdvanced_Click(object sender, RoutedEventArgs e)
        {
            ExportView.Lines = null;
            // No null check here, unlike TelnetLoadDialog, because the constructor always assigns
            // Data.
            Data.Advanced = showAdvanced.IsChecked.Value;
            ExportView.Lines = _Data?.Lines;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != (ModifierKeys.Alt | ModifierKeys.Control))
            {
                buffer = "";
                return;
            }

            try
            {
                buffer += e.Key.ToString().ToUpperInvariant();
                if (buffer == "ADVANCED")
                {
                    MainWindow.Advanced = true;
                    showAdvanced.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }
    }
}
