using System;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    // issue 6 fills this: a skeleton holding only what the device core calls.
    public partial class BarnMini11 : TornetraDeviceBase
    {
        public BarnMini11(Dispatcher eventInvoker, IPAddress TelnetHost, ushort TelnetPort, IPAddress TelnetLastHost, ushort TelnetLastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker)
        {
            throw new NotImplementedException("BarnMini11: issue 6");
        }

        public override string Serialize()
        {
            throw new NotImplementedException("BarnMini11: issue 6");
        }
    }
}
