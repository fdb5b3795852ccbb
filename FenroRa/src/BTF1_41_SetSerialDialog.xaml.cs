using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Asks for the password, serial number and PCB version of a BTF1-41 (MainWindow's SETSERIAL
    /// chord). The PCB versions are the ones the BTF1-41 debug view names.
    /// </summary>
    public partial class BTF1_41_SetSerialDialog : Window
    {
        public BTF1_41_SetSerialDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A preset password sends focus to the serial number field.
        /// </summary>
        public string Password
        {
            get { return UIPassword.Text; }
            set
            {
                UIPassword.Text = value;
                if (UIPassword.Text != "") UISN.Focus();
                else UIPassword.Focus();
            }
        }

        public string SerialNumber { get { return UISN.Text; } }

        /// <summary>
        /// The unit's pcb_version code of the chosen entry.
        /// </summary>
        public int PCBVersion { get { return int.Parse((string)((ComboBoxItem)UIVersion.SelectedItem).Tag); } }

        public void Clear()
        {
            UIPassword.Clear();
            UISN.Clear();
        }

        /// <summary>
        /// OK closes the dialog only when both fields hold text; otherwise the empty one gets focus.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (UIPassword.Text == "") UIPassword.Focus();
            else if (UISN.Text == "") UISN.Focus();
            else DialogResult = true;
        }
    }
}
