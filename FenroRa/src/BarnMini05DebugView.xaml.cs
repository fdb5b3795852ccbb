using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// The BarnMini-05 debug tab: what the unit reports about itself. Also holds the decoding of
    /// the SPI flash identification (command 0x9F) the BarnMini debug views share.
    /// </summary>
    public partial class BarnMini05DebugView : UserControl
    {
        private BarnMini05 _Item;

        public BarnMini05 Item
        {
            set
            {
                if (value == _Item) return;
                if (_Item != null)
                    _Item.PropertyChanged -= _Item_PropertyChanged;
                _Item = value;
                if (_Item != null)
                    _Item.PropertyChanged += _Item_PropertyChanged;
                Refresh();
            }
        }

        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "firmwareModel" || e.PropertyName == "firmwareSerialNumber" || e.PropertyName == "PCBVersion" || e.PropertyName == "FirmwareVersion")
                Refresh();
        }

        private void Refresh()
        {
            UIModel.Text = _Item?.firmwareModel;
            UISerialNumber.Text = _Item?.firmwareSerialNumber;
            UIPCBVersion.Text = _Item?.PCBVersion.ToString();
            UIFirmwareVersion.Text = _Item?.FirmwareVersion;
        }

        public BarnMini05DebugView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// JEDEC manufacturer codes of the usual small SPI NOR flashes.
        /// </summary>
        private static readonly Dictionary<byte, string> SPIManufacturers = new Dictionary<byte, string>()
        {
            { 0x01, "Spansion" }, { 0x1C, "EON" }, { 0x1F, "Adesto/Atmel" }, { 0x20, "Micron/ST" }, { 0x37, "AMIC" },
            { 0x68, "Boya" }, { 0x85, "Puya" }, { 0x9D, "ISSI" }, { 0xBF, "SST/Microchip" }, { 0xC2, "Macronix" },
            { 0xC8, "GigaDevice" }, { 0xEF, "Winbond" },
        };

        /// <summary>
        /// 4 Mbit parts by manufacturer (high byte) and memory type (low byte), the second byte of
        /// the 0x9F answer.
        /// </summary>
        private static readonly Dictionary<int, string> SPIModels = new Dictionary<int, string>()
        {
            { 0x0102, "S25FL004A" }, { 0x1C30, "EN25Q40" }, { 0x1C31, "EN25F40" }, { 0x1F44, "AT25DF041" }, { 0x1F84, "AT25SF041" },
            { 0x2020, "M25P40" }, { 0x3730, "A25L040" }, { 0x6840, "BY25Q40" }, { 0x8560, "P25Q40" }, { 0x9D40, "IS25LQ040" },
            { 0x9D60, "IS25LP040" }, { 0xBF25, "SST25VF040B" }, { 0xC220, "MX25L4006E" }, { 0xC228, "MX25R4035F" },
            { 0xC840, "GD25Q40" }, { 0xC860, "GD25LQ40" }, { 0xEF30, "W25X40" }, { 0xEF40, "W25Q40" },
        };

        /// <summary>
        /// Names the flash from the first two bytes of its 0x9F answer; an unknown code is shown
        /// with its value, e.g. "Unknown (0x5A)".
        /// </summary>
        public static void Lookup_SPI_4mbit_Manufacturer_Model_0x9f(byte Manufacturer, byte Id, out string manufacturer, out string model)
        {
            if (!SPIManufacturers.TryGetValue(Manufacturer, out manufacturer))
                manufacturer = "Unknown (0x" + Manufacturer.ToString("x2") + ")";
            if (!SPIModels.TryGetValue(Manufacturer << 8 | Id, out model))
                model = "Unknown (0x" + Id.ToString("x2") + ")";
        }
    }
}
