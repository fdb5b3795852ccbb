using System;

namespace FenroRa
{
    // issue 8 fills this: a skeleton holding only what the device core calls.
    public partial class BarnMini05
    {
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            throw new NotImplementedException("BarnMini05: issue 8");
        }
    }
}
