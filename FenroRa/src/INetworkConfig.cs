using System.Collections.Generic;
using libemnema;

namespace FenroRa
{
    /// <summary>
    /// A device that reports and takes its EmNeMa network setup itself. The Emnema* properties
    /// raise PropertyChanged with their own names.
    /// </summary>
    public interface INetworkConfig
    {
        bool EmnemaNativeSupport { get; }
        string EmnemaVersion { get; }
        bool EmNeMaConfigCanSupportV1 { get; }
        bool EmNeMa8021xSupported { get; }
        List<EmNeMaDeviceIPNetwork> EmnemaStatusIP { get; }
        string EmnemaStatusResolveConf { get; }
        List<EmNeMaDeviceRoute> EmnemaStatusRoute { get; }
        /// <summary>
        /// Both block until the device has answered; they run on a worker thread.
        /// </summary>
        EmNeMaDeviceConfig DownloadEmNeMaConfig();
        void UploadEmNeMaConfig(EmNeMaDeviceConfig Config);
    }
}
