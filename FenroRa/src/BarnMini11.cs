/*
 * Represents a BarnMini-11 card reached through a TelnetCardObject. It exposes the card's PCB
 * serial number and version under BarnMini11_ names, keeps the STM32 and JTAG identity values of
 * ISTM32, and holds register tables for one GS12341 and one GS12281 chip. The constructor builds
 * both tables with AddChips before it restarts detection, and Deserialize rebuilds a card from
 * saved text through DeserializeCard.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// The BarnMini-11 card: its identity, its STM32 and the registers of its GS12341 equalizer
    /// and GS12281 cable driver, which the debug tabs show and write.
    /// </summary>
    public class BarnMini11 : TelnetCardObject, ISTM32
    {
        /// <summary>
        /// Both fields are readonly and are filled once by AddChips in the constructor.
        /// </summary>
        public readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12341s;
        public readonly Dictionary<int, ObservableCollection<DebugRegistersView.Register>> GS12281s;
        public string BarnMini11_pcb_serialnumber => PCBSerialNumber;
        public string BarnMini11_pcb_version => PCBVersion;
        protected override string DeviceSection => "BarnMini-11";
        protected override string PropertyPrefix => "BarnMini11";

        #region ISTM32
        ushort ISTM32.STM32_RevID { get; set; }
        ushort ISTM32.STM32_DevID { get; set; }
        ulong ISTM32.STM32_UIDw0 { get; set; }
        ulong ISTM32.STM32_UIDw1 { get; set; }
        ulong ISTM32.STM32_UIDw2 { get; set; }
        ulong ISTM32.STM32_FlashSize { get; set; }
        byte ISTM32.JTAG_4KB_count { get; set; }
        byte ISTM32.JTAG_Revision { get; set; }
        byte ISTM32.JTAG_RevMinor { get; set; }
        byte ISTM32.JTAG_CustomerModified { get; set; }
        byte ISTM32.JTAG_JEDEC_Assigned { get; set; }
        byte ISTM32.JTAG_JEP106 { get; set; }
        byte ISTM32.JTAG_JEP106_cont { get; set; }
        ushort ISTM32.JTAG_PartNumber { get; set; }
        byte ISTM32.JTAG_ComponentClass { get; set; }
        /// <summary>
        /// Explicit ISTM32 members, reachable only through the interface. The three MCU strings
        /// read "Unknown" until they are set.
        /// </summary>
        string ISTM32.MCU_Dev { get; set; } = "Unknown";
        string ISTM32.MCU_RevCode { get; set; } = "Unknown";
        string ISTM32.MCU_Storage { get; set; } = "Unknown";
        /// <summary>
        /// Lets code that works through ISTM32 raise change notifications on this object.
        /// </summary>
        void ISTM32.NotifyPropertyChanged(string propertyName) => NotifyPropertyChanged(propertyName);
        #endregion

        public BarnMini11(Dispatcher eventInvoker, IPAddress TelnetHost, ushort TelnetPort, IPAddress TelnetLastHost, ushort TelnetLastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker, "BarnMini-11 Client", TelnetHost, TelnetPort, TelnetLastHost, TelnetLastPort, sysName, sysContact, sysLocation)
        {
            // The register tables exist before detection is restarted.
            GS12341s = AddChips(12341, 1);
            GS12281s = AddChips(12281, 1);
            DetectionThread_Request_Restart();
        }

        /// <summary>
        /// The lambda receives host, port, last host, last port, sysName, sysContact and
        /// sysLocation in constructor order, and the card uses the manager's Dispatcher.
        /// </summary>
        public static BarnMini11 Deserialize(TornetraDeviceManager Manager, string Input)
            => DeserializeCard(Input, (h, p, lh, lp, n, c, l) => new BarnMini11(Manager.Dispatcher, h, p, lh, lp, n, c, l));
    }
}
