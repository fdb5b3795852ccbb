using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The BarnColor 4x3G-SDI card: its identity and serial number, and the registers of its four
    /// GS3241 equalizers and four GS3281 cable drivers, which the debug tabs show and write.
    /// </summary>
    public class BarnColor_4x3G_SDI : TelnetCardObject
    {
        public readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS3241s;
        public readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS3281s;
        public string BarnColor4x3GSDI_pcb_serialnumber => PCBSerialNumber;
        public string BarnColor4x3GSDI_pcb_version => PCBVersion;
        protected override string DeviceSection => "BarnColor-4x3GSDI";
        protected override string PropertyPrefix => "BarnColor4x3GSDI";

        public BarnColor_4x3G_SDI(Dispatcher eventInvoker, IPAddress TelnetHost, ushort TelnetPort, IPAddress TelnetLastHost, ushort TelnetLastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker, "BarnColor 4x3G-SDI Client", TelnetHost, TelnetPort, TelnetLastHost, TelnetLastPort, sysName, sysContact, sysLocation)
        {
            GS3241s = AddChips(3241, 4);
            GS3281s = AddChips(3281, 4);
            DetectionThread_Request_Restart();
        }

        /// <summary>
        /// The PCB revisions of the BarnColor 4x cards, as BarnColor_4xEthPoE (written from this
        /// card's class) names them; BarnColor_4x3GSDI_SetSerialDialog offers them in this order.
        /// </summary>
        protected override string PCBVersionName(int Code)
        {
            switch (Code)
            {
                default: return "Undefined";
                case 0: return "Unknown";
                case 1: return "v1.0";
                case 2: return "v2.0";
                case 3: return "v2.1";
                case 4: return "v3.0";
                case 5: return "v4.0";
                case 6: return "v5.1";
            }
        }

        /// <summary>
        /// The serial number is sent with the PCB version code after a comma, e.g. "A123,4".
        /// </summary>
        public void SerialNumber_Request(string Password, string SerialNumber, byte PcbVersion)
        {
            RequestProtected("set_serial_number_", Password, SerialNumber + "," + PcbVersion.ToString(), "Set BarnColor 4x3G-SDI Serial Number");
        }

        public static BarnColor_4x3G_SDI Deserialize(TornetraDeviceManager Manager, string Input)
            => DeserializeCard(Input, (h, p, lh, lp, n, c, l) => new BarnColor_4x3G_SDI(Manager.Dispatcher, h, p, lh, lp, n, c, l));
    }
}
