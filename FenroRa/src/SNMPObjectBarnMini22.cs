using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// A BarnMini-22 reached over SNMP: what every SNMPObject has (serial number, MIB-II values,
    /// traps, connection parameters), nothing of its own.
    /// </summary>
    public class SNMPObjectBarnMini22 : SNMPObject
    {
        public SNMPObjectBarnMini22(Dispatcher eventInvoker, string Input)
            : base(eventInvoker, "BarnMini-22", Input)
        {
            DetectionThread_Start();
        }

        public static SNMPObjectBarnMini22 NewWithDefaults(TornetraDeviceManager Manager)
        {
            return new SNMPObjectBarnMini22(Manager.Dispatcher, "");
        }

        public static SNMPObjectBarnMini22 Deserialize(TornetraDeviceManager Manager, string Input)
        {
            return new SNMPObjectBarnMini22(Manager.Dispatcher, Input);
        }
    }
}
