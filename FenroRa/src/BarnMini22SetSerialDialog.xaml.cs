using System.Windows;

namespace FenroRa
{
    /// <summary>
    /// Asks for the password, serial number and PCB version MainWindow's SETSERIAL chord sends to
    /// a BarnMini22.
    /// </summary>
    public partial class BarnMini22SetSerialDialog : Window
    {
        public BarnMini22SetSerialDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A preset password sends focus to the password field, an empty one to the serial number.
        /// </summary>
        public string Password
        {
            get { return UIPassword.Text; }
            set
            {
                UIPassword.Text = value;
                if (UIPassword.Text != "")
                    UIPassword.Focus();
                else
                    UISN.Focus();
            }
        }

        public string SerialNumber => UISN.Text;

        /// <summary>
        /// The list index is the code the device reports as pcb_version: 1 V16_201807,
        /// 2 V10_201811, 3 V20_202203.
        /// </summary>
        public byte PCBVersion => (byte)UIVersion.SelectedIndex;

        public void Clear()
        {
            UIPassword.Clear();
            UISN.Clear();
        }

        /// <summary>
        /// OK closes only when both fields hold text; otherwise focus moves to the other field.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (UIPassword.Text == "" || UISN.Text == "")
            {
                if (UIPassword.IsFocused)
                    UISN.Focus();
                else if (UISN.IsFocused)
                    UIPassword.Focus();
            }
            else
                DialogResult = true;
        }
    }
}
