using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CaldaDor
{
    /// <summary>
    /// Lists the modules of SFPs in port order; the chosen one is SelectedModule, announced by
    /// PropertyChanged "SelectedModule".
    /// </summary>
    public partial class SFPModulesView : UserControl, INotifyPropertyChanged
    {
        public SFPModulesView()
        {
            InitializeComponent();
        }

        private SFPModules _SFPs;
        /// <summary>
        /// Module updates are asked for only while the view is visible.
        /// </summary>
        public SFPModules SFPs
        {
            get => _SFPs;
            set
            {
                if (_SFPs == value) { return; }
                _SFPs?.SetSubscription(this, false);
                _SFPs = value;
                ModuleList.ItemsSource = _SFPs?.SortedModules;
                _SFPs?.SetSubscription(this, IsVisible);
            }
        }

        public SFPModules.SFPModule SelectedModule => ModuleList.SelectedItem as SFPModules.SFPModule;

        public event PropertyChangedEventHandler PropertyChanged;

        private void ModuleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedModule"));
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _SFPs?.SetSubscription(this, IsVisible);
        }
    }
}
