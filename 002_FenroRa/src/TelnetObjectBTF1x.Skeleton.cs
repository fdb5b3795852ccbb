using System;

namespace FenroRa
{
    // issue 7 fills this: a skeleton holding only what the device core calls (the four TelnetObjectBTF1x parts are still left out).
    public partial class TelnetObjectBTF1x
    {
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            throw new NotImplementedException("TelnetObjectBTF1x: issue 7");
        }
    }
}
