/*
 * Shows an ellipse whose style follows the nullable Online property. The change callback passes
 * the new value to _online, which applies StyleNull, StyleTrue or StyleFalse, loaded from
 * resources in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for OnlineDotUserControl.xaml
    /// </summary>
    public partial class OnlineDotUserControl : UserControl
    {
        // Using a DependencyProperty as the backing store for Online.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty OnlineProperty =
            DependencyProperty.Register("Online"
                , typeof(bool?)
                , typeof(OnlineDotUserControl)
                , new PropertyMetadata(OnlineChangedCallback));

        /// <summary>
        /// Runs on each change of Online; a null new value arrives as null.
        /// </summary>
        private static void OnlineChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OnlineDotUserControl)d)._online = e.NewValue as bool?;

        }

        /// <summary>
        /// Last value applied, so a repeat is skipped. It starts null, so setting Online to null
        /// before any other value keeps the ellipse's style from XAML.
        /// </summary>
        internal bool? __online;
        private bool? _online
        {
            set
            {
                if (__online == value)
                {
                    return;
                }

                __online = value;
                if (__online == null)
                {
                    TheEllipse.Style = StyleNull;
                    return;
                }

                if (__online == true)
                {
                    TheEllipse.Style = StyleTrue;
                    return;
                }
                TheEllipse.Style = StyleFalse;
            }
        }

        public bool? Online
        {
            get { return (bool?)GetValue(OnlineProperty); }
            set { SetValue(OnlineProperty, value); }
        }

        #region Styles
        private Style StyleTrue;
        private Style StyleFalse;
        private Style StyleNull;
        #endregion

        public OnlineDotUserControl()
        {
            InitializeComponent();
            // FindResource throws when a key is missing, so all three styles must be reachable
            // from this control.
            StyleTrue = (Style)FindResource("StyleTrue");
            StyleFalse = (Style)FindResource("StyleFalse");
            StyleNull = (Style)FindResource("StyleNull");
        }
    }
}
