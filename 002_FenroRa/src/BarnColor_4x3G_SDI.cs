using System;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    // issue 6 fills this: a skeleton holding only what the device core calls.
    public partial class BarnColor_4x3G_SDI : TornetraDeviceBase
    {
        public BarnColor_4x3G_SDI(Dispatcher eventInvoker, IPAddress TelnetHost, ushort TelnetPort, IPAddress TelnetLastHost, ushort TelnetLastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker)
        {
            throw new NotImplementedException("BarnColor_4x3G_SDI: issue 6");
        }

        public override string Serialize()
        {
            throw new NotImplementedException("BarnColor_4x3G_SDI: issue 6");
        }
    }
}
