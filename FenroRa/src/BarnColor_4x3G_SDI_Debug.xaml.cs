using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The BarnColor 4x3G-SDI debug tab: the card's firmware version and the DEVICE_ID register
    /// (0x01) of each of its GS3241 and GS3281 chips, which shows which chips answer. The
    /// registers themselves are shown and written in the tabs beside it.
    /// </summary>
    public partial class BarnColor_4x3G_SDI_Debug : UserControl
    {
        public BarnColor_4x3G_SDI_Debug()
        {
            InitializeComponent();
        }

        public BarnColor_4x3G_SDI Item
        {
            set
            {
                DataContext = value;
                Chips.ItemsSource = value == null ? null
                    : DeviceIds("GS3241 #", value.GS3241s).Concat(DeviceIds("GS3281 #", value.GS3281s)).ToList();
            }
        }

        private static IEnumerable<KeyValuePair<string, DebugRegistersView.Register>> DeviceIds(string Name, Dictionary<int, ObservableCollection<DebugRegistersView.Register>> Tables)
        {
            return Tables.Select(t => new KeyValuePair<string, DebugRegistersView.Register>(Name + t.Key, t.Value.First(r => r.RealIndex == 0x01)));
        }
    }
}
