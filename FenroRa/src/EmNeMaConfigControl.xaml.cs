/*
 * Lets the user create, download, edit and upload a device's network configuration from a WPF
 * control, through a driver object implementing INetworkConfig or an EmNeMa device reached by
 * multicast. Each button handler snapshots the current device references and a new
 * CancellationTokenSource, then starts a worker thread. The worker first calls the driver; if that
 * throws, it falls back to a multicast request and waits up to 10 seconds on a Monitor for the
 * device's reply event. Results, log text and button states go back through the Dispatcher.
 * Changing the driver cancels outstanding tokens, so late results for the previously selected
 * device are logged as ignored instead of shown.
 */
using libemnema;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for EmNeMaConfigControl.xaml
    /// </summary>
    public partial class EmNeMaConfigControl : UserControl
    {
        //
        // EmNeMa version splitter characters
        //
        private static readonly char[] VersionSplitterChars = new char[] { '.' };

        //
        // Cancellation tokens
        //
        private System.Threading.CancellationTokenSource DownloadCancelToken;
        /// <summary>
        /// Each token source belongs to the operation in flight and is null when none is running.
        /// The worker thread holds its own reference and disposes it, so the field can be cleared
        /// or replaced while a thread still uses the old one.
        /// </summary>
        private System.Threading.CancellationTokenSource UploadCancelToken;

        //
        // Remember references to devices
        //
        internal libemnema.EmNeMaDevice RealEmnema;
        /// <summary>
        /// Set by the TornetraDevice setter through an `as` cast, so it stays null when the
        /// assigned device does not implement INetworkConfig.
        /// </summary>
        internal INetworkConfig RealTornetraDevice;

        /// <summary>
        /// Cancelling does not stop a worker thread; the worker only checks IsCancellationRequested
        /// once its call or wait has finished. The fields are cleared without disposing the sources
        /// because the worker disposes them later.
        /// </summary>
        private void ResetNetworkConfiguration()
        {
            if (DownloadCancelToken != null)
            {

                DownloadCancelToken.Cancel();
                DownloadCancelToken = null;

            }
            if (UploadCancelToken != null)
            {
                UploadCancelToken.Cancel();
                UploadCancelToken = null;
            }

            // An empty V1 configuration is shown but kept disabled, so the user must download or
            // press New before editing or uploading.
            TheConfigDisplay.PopulateFromConfiguration(new libemnema.EmNeMaDeviceConfigV1(), DriverCanSupportV1());

            TheConfigDisplay.IsEnabled = false;
            btnUpload.IsEnabled = false;
            btnDownload.IsEnabled = true;
            btnNew.IsEnabled = true;
        }

        /// <summary>
        /// A driver, when present, decides alone, even if an EmNeMa device of major version 1 is
        /// also set. Without a driver: no device gives false, VersionMajor 0 gives false, and
        /// VersionMajor 1 or higher gives true.
        /// </summary>
        private bool DriverCanSupportV1()
        {

            if (RealTornetraDevice != null)
            {
                return RealTornetraDevice.EmNeMaConfigCanSupportV1;
            }
            else
            {
                return RealEmnema != null && !(RealEmnema.VersionMajor < 1);
            }

        }

        public libemnema.EmNeMaDevice Emnema
        {
            // The control stays enabled as long as either device reference is set.
            set
            {
                // Unlike TornetraDevice, changing this device does not reset the shown
                // configuration.
                if (value != RealEmnema)
                {
                    RealEmnema = value;
                    this.IsEnabled = ((RealTornetraDevice != null) || (RealEmnema != null));
                }

            }
        }

        public TornetraDeviceBase TornetraDevice
        {
            set
            {
                // The comparison is against the stored cast result, not against the previously
                // assigned object.
                if (value != RealTornetraDevice)
                {
                    RealTornetraDevice = value as INetworkConfig;

                    // Resetting here marks any running download or upload as stale for the old
                    // driver.
                    ResetNetworkConfiguration();

                    this.IsEnabled = ((RealTornetraDevice != null) || (RealEmnema != null));
                }
            }
        }

        public EmNeMaConfigControl()
        {
            InitializeComponent();
            // Stays disabled until a device is assigned through Emnema or TornetraDevice.
            this.IsEnabled = false;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {

            // All three buttons stay disabled until the worker re-enables them, so only one
            // operation is started from the UI at a time.
            btnNew.IsEnabled = false;
            btnDownload.IsEnabled = false;
            btnUpload.IsEnabled = false;

            TheTextBlock.Text = "Initiate download\r\n";

            //
            // Create Cancellation Token
            //
            DownloadCancelToken = new System.Threading.CancellationTokenSource();
            // The lambda captures these locals rather than the fields, so a device change during
            // the operation cannot swap the token or devices under the running thread.
            System.Threading.CancellationTokenSource downloadToken = DownloadCancelToken;
            INetworkConfig downloadTornetra = RealTornetraDevice;
            libemnema.EmNeMaDevice downloadEmnema = RealEmnema;

            new System.Threading.Thread(() => DownloadThread(downloadTornetra, downloadEmnema, downloadToken)) { Name = "Download EmNeMa Configuration" }.Start();
        }

        private void AppendLogSafe(string text)
        {
            // Dispatcher.Invoke blocks until the text is appended. When it is called from a
            // delegate already running on the UI thread, it runs inline.
            this.Dispatcher.Invoke(() =>
            {
                TheTextBlock.Text += text;
            });
        }

        private void DownloadThread(INetworkConfig _tornetradevice, libemnema.EmNeMaDevice _emnemaDevice, System.Threading.CancellationTokenSource Token)
        {
            libemnema.EmNeMaDeviceConfig Config = null;
            try
            {

                AppendLogSafe("Issueing a download from the device using the native driver\r\n");
                // A null driver reference throws here as well, which lands in the catch and leads
                // to the multicast fallback.
                Config = _tornetradevice.DownloadEmNeMaConfig();
                // The cancellation check runs on the UI thread, the same thread that cancels in
                // ResetNetworkConfiguration. A device change therefore cannot slip between the
                // check and the display update.
                this.Dispatcher.Invoke(delegate
                {
                    if (!Token.IsCancellationRequested)
                    {
                        AppendLogSafe("Downloaded network configuration successfully from the device\r\n");

                        TheConfigDisplay.PopulateFromConfiguration(Config, DriverCanSupportV1());

                        TheConfigDisplay.IsEnabled = true;
                        btnNew.IsEnabled = true;
                        btnDownload.IsEnabled = true;
                        btnUpload.IsEnabled = true;
                        this.DownloadCancelToken = null;
                    }
                    else
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            AppendLogSafe("Downloaded network configuration successfully from previous selected device - ignored\r\n");
                        }
                    }
                    Token.Dispose();
                });
                return;

            }
            catch (Exception ex)
            {
                // A stale operation ends here without trying the multicast fallback.
                if (Token.IsCancellationRequested)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        AppendLogSafe("Failed download on previous selected frame: " + ex.Message + " - ignored\r\n");
                    }
                    Token.Dispose();
                    return;
                }
                else
                {
                    AppendLogSafe("Failed: " + ex.Message + "\r\n");
                }
            }
            if (_emnemaDevice != null)
            {
                object ThreadLock = new object();

                AppendLogSafe("Sending request via autodiscovery\r\n");

                // The handler must take the lock, so it can only store Config and pulse while the
                // worker is inside Monitor.Wait, which releases that lock.
                void DeviceConfigHandler(object sender, libemnema.EmNeMaDevice.EventConfigArgs e)
                {
                    System.Threading.Monitor.Enter(ThreadLock);
                    Config = e.Config;
                    System.Threading.Monitor.Pulse(ThreadLock);
                    System.Threading.Monitor.Exit(ThreadLock);
                }

                // The lock is taken before subscribing and sending the request. A reply arriving
                // at once then blocks in the handler until Wait releases the lock, and its Pulse
                // is not lost.
                System.Threading.Monitor.Enter(ThreadLock);
                _emnemaDevice.DeviceConfig += DeviceConfigHandler;
                // A return value of 0 means no device is in the multicast scope. No wait happens,
                // and Config stays null, so the code below reports "Timed out".
                if (0 == _emnemaDevice.RequestConfigurationDownload())
                {
                    AppendLogSafe("No devices selected in \"Multicast search scope\"");
                }
                else
                {
                    // Returns on the first Pulse or after 10000 ms. The return value is not
                    // checked, so a timeout is detected only through Config still being null.
                    System.Threading.Monitor.Wait(ThreadLock, 10000);
                }
                System.Threading.Monitor.Exit(ThreadLock);
                _emnemaDevice.DeviceConfig -= DeviceConfigHandler;

                // The lock is held again while the UI reads Config, so a handler call still in
                // progress cannot change it mid-read.
                System.Threading.Monitor.Enter(ThreadLock);
                try
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        if (Config == null)
                        {
                            if (Token.IsCancellationRequested)
                            {
                                if (System.Diagnostics.Debugger.IsAttached)
                                {
                                    AppendLogSafe("Previous selected device timed out - ignored\r\n");
                                }
                                Token.Dispose();
                                // This return leaves only the dispatcher delegate. The worker
                                // still exits the Monitor below.
                                return;
                            }
                            else
                            {
                                AppendLogSafe("Timed out\r\n");
                                // Upload stays disabled because there is no configuration to send.
                                btnNew.IsEnabled = true;
                                btnDownload.IsEnabled = true;
                                Token.Dispose();
                                this.DownloadCancelToken = null;
                                return;
                            }
                        }
                        else
                        {

                            if (Token.IsCancellationRequested)
                            {
                                if (System.Diagnostics.Debugger.IsAttached)
                                {
                                    AppendLogSafe("Configuration received for previous selected device - ignored\r\n");
                                }
                                Token.Dispose();
                                return;
                            }
                            AppendLogSafe("Configuration received\r\n");

                            TheConfigDisplay.PopulateFromConfiguration(Config, DriverCanSupportV1());

                            TheConfigDisplay.IsEnabled = true;
                            btnUpload.IsEnabled = true;
                            btnNew.IsEnabled = true;
                            btnDownload.IsEnabled = true;
                            Token.Dispose();
                            this.DownloadCancelToken = null;

                        }
                    });
                }
                catch { }
                System.Threading.Monitor.Exit(ThreadLock);
            }
            else
            {
                AppendLogSafe("No EmNeMa device to multicast to, failed to download\r\n");
                // Upload stays disabled here as well. The field is cleared only if it still points
                // to this operation's token.
                this.Dispatcher.Invoke(delegate
                {
                    btnNew.IsEnabled = true;
                    btnDownload.IsEnabled = true;
                    Token.Dispose();
                    if (Token == this.DownloadCancelToken)
                    {
                        this.DownloadCancelToken = null;
                    }
                });
            }
        }

        private void UploadThread(INetworkConfig _tornetradevice, libemnema.EmNeMaDevice _emnemaDevice, libemnema.EmNeMaDeviceConfig Config, System.Threading.CancellationTokenSource Token)
        {
            try
            {

                AppendLogSafe("Issueing an upload to the device using native driver\r\n");
                // As with the download, a null driver reference throws and falls through to the
                // multicast path.
                _tornetradevice.UploadEmNeMaConfig(Config);
                this.Dispatcher.Invoke(delegate
                {
                    if (!Token.IsCancellationRequested)
                    {
                        AppendLogSafe("Uploaded network configuration successfully to the device\r\n");
                        btnNew.IsEnabled = true;
                        btnDownload.IsEnabled = true;
                        btnUpload.IsEnabled = true;
                        Token.Dispose();
                        this.UploadCancelToken = null;
                        return;
                    }
                    else
                    {
                        // Unlike the download path, stale upload results are logged even without a
                        // debugger attached.
                        AppendLogSafe("Uploaded network configuration successfully to the previous selected device - ignored\r\n");
                        Token.Dispose();
                        return;
                    }
                });
                return;


            }
            catch (Exception ex)
            {
                if (Token.IsCancellationRequested)
                {
                    AppendLogSafe("Failed upload on previous selected frame: " + ex.Message + " - ignored\r\n");
                    Token.Dispose();
                    return;
                }
                else
                {
                    AppendLogSafe(ex.Message + "\r\n");
                }
            }
            if (_emnemaDevice != null)
            {
                object ThreadLock = new object();
                // Becomes true only on an Ok code. Error codes also pulse and end the wait,
                // leaving acked false, so the outcome below is logged as "Timed out" after the
                // device's error line.
                bool acked = false;

                AppendLogSafe("Sending request via autodiscovery\r\n");

                void UploadResultHandler(object sender, libemnema.EmNeMaDevice.EventUploadResultCodeArgs e)
                {
                    System.Threading.Monitor.Enter(ThreadLock);
                    switch (e.Code)
                    {
                        case libemnema.EmNeMaDevice.UploadResultCode.InvalidData:
                            AppendLogSafe("Device reported an error: InvalidData / Wrong Size\r\n");
                            break;
                        case libemnema.EmNeMaDevice.UploadResultCode.UnknownError:
                            AppendLogSafe("Device reported an unknown error\r\n");
                            break;
                        case libemnema.EmNeMaDevice.UploadResultCode.WrongFormat:
                            AppendLogSafe("Device reported an error: Wrong Format (Are there other versions of BranoDex available?)\r\n");
                            break;
                        case libemnema.EmNeMaDevice.UploadResultCode.Ok:
                            // Several devices in scope can each answer Ok, but only the first Ok
                            // is logged. Only the first reply ends the wait.
                            if (!acked)
                            {
                                AppendLogSafe("Device acknowledged\r\n");
                                acked = true;
                            }
                            break;
                    }
                    System.Threading.Monitor.Pulse(ThreadLock);
                    System.Threading.Monitor.Exit(ThreadLock);
                }

                // The lock is held across subscribe and request for the same reason as in the
                // download, so an early reply cannot pulse before Wait starts.
                System.Threading.Monitor.Enter(ThreadLock);
                _emnemaDevice.DeviceUploadResult += UploadResultHandler;
                if (0 == _emnemaDevice.RequestConfigurationUpload(Config))
                {
                    AppendLogSafe("No devices selected in \"Multicast search scope\"");
                }
                else
                {
                    // Waits up to 10000 ms for the first result code of any kind.
                    System.Threading.Monitor.Wait(ThreadLock, 10000);
                }
                System.Threading.Monitor.Exit(ThreadLock);
                _emnemaDevice.DeviceUploadResult -= UploadResultHandler;

                System.Threading.Monitor.Enter(ThreadLock);
                try
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        // Covers no reply, an error reply and the no-devices case, since all of
                        // them leave acked false.
                        if (!acked)
                        {
                            if (Token.IsCancellationRequested)
                            {
                                AppendLogSafe("Previous selected device timed out - ignored\r\n");
                                Token.Dispose();
                                return;
                            }
                            else
                            {
                                AppendLogSafe("Timed out\r\n");
                                btnNew.IsEnabled = true;
                                btnDownload.IsEnabled = true;
                                // Upload is re-enabled because the edited configuration is still
                                // in the display and can be resent.
                                btnUpload.IsEnabled = true;
                                Token.Dispose();
                                this.UploadCancelToken = null;
                                return;
                            }
                        }
                        else
                        {
                            if (Token.IsCancellationRequested)
                            {
                                AppendLogSafe("Configuration sent to the previous selected device - ignored\r\n");
                                Token.Dispose();
                                return;
                            }
                            AppendLogSafe("Configuration sent to the selected device\r\n");
                            btnNew.IsEnabled = true;
                            btnDownload.IsEnabled = true;
                            btnUpload.IsEnabled = true;
                            Token.Dispose();
                            this.UploadCancelToken = null;
                        }
                    });
                }
                catch { }
                System.Threading.Monitor.Exit(ThreadLock);
            }
            else
            {
                AppendLogSafe("No EmNeMa device to multicast to, failed to upload\r\n");
                this.Dispatcher.Invoke(delegate
                {
                    btnNew.IsEnabled = true;
                    btnDownload.IsEnabled = true;
                    btnUpload.IsEnabled = true;
                    Token.Dispose();
                    // The field is cleared only if no newer upload has replaced it.
                    if (Token == this.UploadCancelToken)
                    {
                        this.UploadCancelToken = null;
                    }
                });
            }
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            libemnema.EmNeMaDeviceConfig Config = null;
            try
            {
                // The display's version flag decides the configuration type. A retrieval exception
                // is logged, and the buttons and log are left as they are, so the user can correct
                // the input.
                if (TheConfigDisplay.IsVersion1)
                {
                    Config = TheConfigDisplay.RetrieveConfigurationV1();
                }
                else
                {
                    Config = TheConfigDisplay.RetrieveConfigurationV0();
                }
            }
            catch (Exception ex)
            {
                AppendLogSafe(ex.Message + "\r\n");
                return;
            }

            btnNew.IsEnabled = false;
            btnDownload.IsEnabled = false;
            btnUpload.IsEnabled = false;

            // Replaces the whole log, so each operation's messages start fresh.
            TheTextBlock.Text = "Initiate upload\r\n";

            //
            // Create Cancellation Token
            //
            UploadCancelToken = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationTokenSource uploadToken = UploadCancelToken;
            INetworkConfig uploadTornetra = RealTornetraDevice;
            libemnema.EmNeMaDevice uploadEmnema = RealEmnema;

            // Config is captured directly because it is a local created for this click.
            new System.Threading.Thread(() => UploadThread(uploadTornetra, uploadEmnema, Config, uploadToken)) { Name = "Upload EmNeMa Configuration" }.Start();
        }

        
        // convert EmNeMa version into an integer
        private uint EmnemaVersionToInt(string Version)
        {
            // Packs major, minor and patch into bits 16, 8 and 0. For example, "1.2.3" becomes
            // 0x10000 + 0x200 + 3 = 0x10203. Missing parts count as 0, and parts after the third
            // are ignored.
            string[] versions = Version.Split(VersionSplitterChars);
            uint i = 0;
            // A part that fails to parse stops the sum at that point but keeps earlier parts. For
            // example, "1.x" gives 0x10000, and "abc" gives 0.
            try
            {
                if (versions.Length >= 1)
                {
                    i += uint.Parse(versions[0]) << 16;
                }
                if (versions.Length >= 2)
                {
                    i += uint.Parse(versions[1]) << 8;
                }
                if (versions.Length >= 3)
                {
                    i += uint.Parse(versions[2]);
                }
            }
            catch { }
            return i;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {

            // A V1 configuration is chosen when the EmNeMa device has major version 1 or more.
            // Otherwise it is chosen when the driver has native support and its version is at
            // least 1.0.0. In every other case, including no devices, a base configuration is
            // used. The V1 flag passed to the display still comes from DriverCanSupportV1.
            if ((RealEmnema != null) && (RealEmnema.VersionMajor >= 1))
            {
                TheConfigDisplay.PopulateFromConfiguration(new libemnema.EmNeMaDeviceConfigV1(), DriverCanSupportV1());
            }
            else if ((RealTornetraDevice != null) && RealTornetraDevice.EmnemaNativeSupport && (EmnemaVersionToInt(RealTornetraDevice.EmnemaVersion) >= 0x10000))
            {
                TheConfigDisplay.PopulateFromConfiguration(new libemnema.EmNeMaDeviceConfigV1(), DriverCanSupportV1());
            }
            else
            {
                TheConfigDisplay.PopulateFromConfiguration(new libemnema.EmNeMaDeviceConfig(), DriverCanSupportV1());
            }

            // Enables editing and upload without a prior download. Download stays in whatever
            // state it was already in.
            TheConfigDisplay.IsEnabled = true;
            btnUpload.IsEnabled = true;
        }
    }
}
