using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FenroRa
{
    /// <summary>
    /// A text field for a host address; its drop-down offers the addresses known to belong to
    /// devices (KnownIPAddresses). The owner reads Text and parses it.
    /// </summary>
    public partial class IPAddressEntry : UserControl
    {
        public IPAddressEntry()
        {
            InitializeComponent();
            TheBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => TextChanged?.Invoke(this, e)));
        }

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return TheBox.Text; }
            set { TheBox.Text = value; }
        }

        public void ReadOnly()
        {
            TheBox.IsEnabled = false;
        }

        public void ReadWrite()
        {
            TheBox.IsEnabled = true;
        }

        private void TheBox_DropDownOpened(object sender, System.EventArgs e)
        {
            string Current = TheBox.Text;
            TheBox.ItemsSource = KnownIPAddresses.ConvertAll(a => a.ToString());
            TheBox.Text = Current;
        }
    }
}
