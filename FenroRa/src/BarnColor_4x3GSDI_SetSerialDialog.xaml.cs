/*
 * A dialog that collects a password, a serial number and a PCB version; the caller reads the three
 * properties after the dialog closes with true. OK accepts only when both text fields hold text.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnColor_4x3GSDI_SetSerialDialog.xaml
    /// </summary>
    public partial class BarnColor_4x3GSDI_SetSerialDialog : Window
    {
        public BarnColor_4x3GSDI_SetSerialDialog()
        {
            InitializeComponent();
        }

        public string Password
        {
            get
            {
                return UIPassword.Text;
            }
            set
            {
                UIPassword.Text = value;
                if (UIPassword.Text != "")
                {
                    UIPassword.Focus();
                }
                else
                {
                    UISN.Focus();
                }
            }
        }

        public string SerialNumber
        {
            get
            {
                return UISN.Text;
            }
        }

        public byte PCBVersion
        {
            get
            {
                // The version is the selected position cast to byte, so the fifth entry gives 4;
                // with nothing selected, -1 becomes 255.
                return (byte)UIVersion.SelectedIndex;
            }
        }

        public void Clear()
        {
            UIPassword.Clear();
            UISN.Clear();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // When a field is empty, focus moves to whichever box does not have it; if neither box
            // has focus, the click does nothing.
            if (UIPassword.Text == "" || UISN.Text == "")
            {
                if (UIPassword.IsFocused)
                {
                    UISN.Focus();
                    return;
                }
                if (UISN.IsFocused)
                {
                    UIPassword.Focus();
                    return;
                }
                
            }
            else
            {
                this.DialogResult = true;
            }
        }
    }
}
