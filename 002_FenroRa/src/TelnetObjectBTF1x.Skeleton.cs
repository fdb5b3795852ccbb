using System;

namespace FenroRa
{
    // issue 7 fills this: a skeleton holding only what the device core calls (the four TelnetObjectBTF1x parts are still left out).
    // issue 11: VersionChecker tests `Device is TelnetObjectBTF1x` and reads debuginfo_sdcard, so the skeleton is a device for now.
    public partial class TelnetObjectBTF1x : TornetraDeviceBase
    {
        TelnetObjectBTF1x() : base(null) { }
        public override string Serialize() => throw new NotImplementedException("TelnetObjectBTF1x: issue 7");
        public string debuginfo_sdcard => throw new NotImplementedException("TelnetObjectBTF1x: issue 7");
        public static TornetraDeviceBase NewWithDefaults(TornetraDeviceManager Manager)
        {
            throw new NotImplementedException("TelnetObjectBTF1x: issue 7");
        }
    }
}
