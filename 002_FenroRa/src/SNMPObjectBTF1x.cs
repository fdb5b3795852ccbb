using System;

namespace FenroRa
{
    // issue 10 fills this: a skeleton holding only what the device core calls.
    public partial class SNMPObjectBTF1x
    {
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            throw new NotImplementedException("SNMPObjectBTF1x: issue 10");
        }
    }
}
