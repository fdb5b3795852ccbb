using System;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace FenroRa
{
    using TelnetLoadSave = TelnetObject.SaveFileData;

    /// <summary>
    /// Save side of TelnetLoadDialog: the includes pick what goes into the file, the preview
    /// shows the lines, and Save writes the included lines, one per line, as the device's
    /// settings text that the load dialog reads back.
    /// </summary>
    public partial class TelnetSaveDialog : Window
    {
        static private SaveFileDialog saveFileDialog;

        readonly TelnetLoadSave Data;

        public TelnetSaveDialog(TelnetLoadSave Data)
        {
            this.Data = Data;
            InitializeComponent();
            IncludeList.ItemsSource = Data.Includes;
            ExportView.Lines = Data.Lines;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (saveFileDialog == null)
            {
                saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            saveFileDialog.Filter = "TXT files|*.txt|All files (*.*)|*.*";
            if (saveFileDialog.ShowDialog() != true)
                return;

            StringBuilder Text = new StringBuilder();
            foreach (TelnetLoadSave.Line Line in Data.Lines)
                if ((Line.Included & (TelnetLoadSave.eIncluded.Included | TelnetLoadSave.eIncluded.IncludedAdvanced)) != 0)
                    Text.Append(Line.Text).Append('\n');
            try
            {
                File.WriteAllText(saveFileDialog.FileName, Text.ToString(), Encoding.ASCII);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure: " + ex.Message, "Save failed", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
