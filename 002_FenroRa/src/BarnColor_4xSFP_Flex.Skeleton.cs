using System;
using System.Net;
using System.Windows.Threading;

namespace FenroRa
{
    // issue 6 fills this: a skeleton holding only what the device core calls; delete this file when BarnColor_4xSFP_Flex.cs comes into the build.
    public partial class BarnColor_4xSFP_Flex : TornetraDeviceBase
    {
        public BarnColor_4xSFP_Flex(Dispatcher eventInvoker, IPAddress TelnetHost, ushort TelnetPort, IPAddress TelnetLastHost, ushort TelnetLastPort, string sysName, string sysContact, string sysLocation)
            : base(eventInvoker)
        {
            throw new NotImplementedException("BarnColor_4xSFP_Flex: issue 6");
        }

        public override string Serialize()
        {
            throw new NotImplementedException("BarnColor_4xSFP_Flex: issue 6");
        }
    }
}
