using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroRa
{
    /// <summary>
    /// A text box whose owner checks the text in TextChanged and reports the result in ErrorMsg:
    /// a non-empty message turns the border red and shows the message below.
    /// </summary>
    public partial class TextBoxWithValidationWithoutBinding : UserControl
    {
        private readonly Brush NormalBorderBrush;

        public TextBoxWithValidationWithoutBinding()
        {
            InitializeComponent();
            NormalBorderBrush = TheBox.BorderBrush;
        }

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return TheBox.Text; }
            set { TheBox.Text = value; }
        }

        public string ErrorMsg
        {
            get { return TheError.Text; }
            set
            {
                TheError.Text = value ?? "";
                bool Error = TheError.Text.Length > 0;
                TheError.Visibility = Error ? Visibility.Visible : Visibility.Collapsed;
                TheBox.BorderBrush = Error ? Brushes.Red : NormalBorderBrush;
            }
        }

        private void TheBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }
    }
}
