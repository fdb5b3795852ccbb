using System.Windows;

namespace FenroRa
{
    /// <summary>
    /// Asks for the new password of one account of the device's access list (AuthDBList).
    /// </summary>
    public partial class AuthDBListSetPassword : Window
    {
        public AuthDBListSetPassword()
        {
            InitializeComponent();
            UIPassword.Focus();
        }

        public void SetUsername(string UserName)
        {
            UIUsername.Content = UserName;
        }

        public string Password
        {
            get
            {
                return UIPassword.Password;
            }
        }

        public void Clear()
        {
            UIPassword.Clear();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
