/*
 * Dialog that collects a password and a serial number; OK closes it with a true DialogResult only
 * when both are filled, and callers then read Password and SerialNumber.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05SetSerialDialog.xaml
    /// </summary>
    public partial class BarnMini05SetSerialDialog : Window
    {
        public BarnMini05SetSerialDialog()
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

                // A non-empty prefilled password moves focus to the password box; an empty one
                // moves it to the serial number box.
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

        public void Clear()
        {
            UIPassword.Clear();
            UISN.Clear();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // While either field is empty, the dialog stays open and focus moves from whichever
            // box has it to the other; if neither box has focus, focus doesn't move.
            if (UIPassword.Text == "" || UISN.Text == "")
            {
                if (UIPassword.IsFocused)
                {
                    UISN.Focus();
                }
                else if (UISN.IsFocused)
                {
                    UIPassword.Focus();
                }
            }
            else
            {
                // Setting DialogResult on a window shown with ShowDialog closes it.
                DialogResult = true;
            }
        }
    }
}
