using System;

namespace FenroRa
{
    // issue 10 fills this: a skeleton holding only what the device core calls.
    public partial class SNMPObjectBarnMini22
    {
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            throw new NotImplementedException("SNMPObjectBarnMini22: issue 10");
        }
    }
}
