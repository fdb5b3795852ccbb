/*
 * Connects a firmware upload panel to a device object. Assigning a device that implements
 * IFirmwareUpload subscribes to its PropertyChanged event and mirrors its state and two logs into
 * text blocks, with the upload button enabled only while the state is Idle. The upload button
 * picks a file through one reused OpenFileDialog, whose filter and folder depend on the device
 * type and on VersionChecker.FirmwareDatabase, then passes the file's bytes to the device.
 * Reassigning or disposing detaches the handler.
 */
using Helpers;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;


namespace FenroRa
{
    public partial class FirmwareUpload : UserControl, IDisposable
    {
        internal IFirmwareUpload __itemFirmwareUpload;
        /// <summary>
        /// Same object as the interface field, typed as TornetraDeviceBase so firmwareModel can be
        /// read for the dialog defaults; it is set and cleared together with that field.
        /// </summary>
        internal TornetraDeviceBase __item;

        public interface IFirmwareUpload : INotifyPropertyChanged
        {
            State FirmwareUploadState {get;}
            string FirmwareUploadExecutionLog { get;}
            void FirmwareUploadFile(byte[] Content, string Filename);
            void FirmwareUploadCancel();
            string FirmwareUploadFileLog { get; }
        }

        public enum State
        {
            Idle,
            WeUpload,
            NotUsUpload,
            Executing
        }

        public TornetraDeviceBase Item
        {
            set
            {
                // Reassigning the object that is already bound returns here, so the handler is not
                // subscribed twice.
                if (value == __itemFirmwareUpload)
                    return;

                if (__itemFirmwareUpload != null)
                {
                    __itemFirmwareUpload.PropertyChanged -= Item_PropertyChanged;
                }

                // An object without IFirmwareUpload becomes null here and takes the else branch,
                // which disables and clears the panel.
                __itemFirmwareUpload = (value as IFirmwareUpload);

                if (__itemFirmwareUpload != null)
                {
                    __item=value;

                    IsEnabled = true;

                    __itemFirmwareUpload.PropertyChanged += Item_PropertyChanged;
                    // Calling the handler for all three property names copies the device's current
                    // values into the UI without waiting for its next notification.
                    Item_PropertyChanged(value, new PropertyChangedEventArgs(nameof(IFirmwareUpload.FirmwareUploadState)));
                    Item_PropertyChanged(value, new PropertyChangedEventArgs(nameof(IFirmwareUpload.FirmwareUploadExecutionLog)));
                    Item_PropertyChanged(value, new PropertyChangedEventArgs(nameof(IFirmwareUpload.FirmwareUploadFileLog)));
                }
                else
                { 
                    __item = null;

                    IsEnabled = false;
                    Status.Text = "";
                    LastLog.Text = "";
                    UploadLog.Text = "";
                }
            }
        }

        /// <summary>
        /// Writes straight into WPF controls, so the device has to raise PropertyChanged on the UI
        /// thread; property names other than the three interface members are ignored.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IFirmwareUpload.FirmwareUploadState))
            {
                switch (__itemFirmwareUpload.FirmwareUploadState)
                {
                    case State.Idle:
                        Status.Text = "Idle";
                        UploadButton.IsEnabled = true;
                        break;
                    case State.Executing:
                        Status.Text = "Executing uploaded file";
                        UploadButton.IsEnabled = false;
                        break;
                    case State.WeUpload:
                        Status.Text = "Uploading...";
                        UploadButton.IsEnabled = false;
                        break;
                    case State.NotUsUpload:
                        Status.Text = "Another client is uploading";
                        UploadButton.IsEnabled = false;
                        break;
                }
            }
            else if (e.PropertyName == nameof(IFirmwareUpload.FirmwareUploadExecutionLog))
            {
                LastLog.Text = __itemFirmwareUpload.FirmwareUploadExecutionLog;
                LastLogScrollViewer.ScrollToBottom();
            }
            else if (e.PropertyName == nameof(IFirmwareUpload.FirmwareUploadFileLog))
            {
                UploadLog.Text = __itemFirmwareUpload.FirmwareUploadFileLog;
            }
        }

        /// <summary>
        /// Kept for the control's lifetime; each upload click resets its filter and starting folder
        /// before showing it.
        /// </summary>
        OpenFileDialog openFileDialog;

        public FirmwareUpload()
        {
            InitializeComponent();

            UploadButton.IsEnabled = false;
            IsEnabled = false;

            openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Only the Dispose() path does work: it detaches from the device's event so the device no
        /// longer references this control. The finalizer path changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                openFileDialog = null;
                if (__itemFirmwareUpload != null)
                    __itemFirmwareUpload.PropertyChanged -= Item_PropertyChanged;
                __itemFirmwareUpload=null;
            }
        }

        ~FirmwareUpload()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            __itemFirmwareUpload?.FirmwareUploadCancel();
        }

        private void UploadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (__itemFirmwareUpload != null)
            {
                // BarnMini05 and BarnMini22 get .bin files, with the file name taken from the
                // firmware database entry; any other device is offered autorun.gpg or other .gpg
                // files.
                if ((__itemFirmwareUpload is BarnMini05) | (__itemFirmwareUpload is BarnMini22))
                {
                    openFileDialog.Filter = "BIN files|*.bin|All files (*.*)|*.*";
                    // With no database entry for firmwareModel, the dialog falls back to the
                    // user's Documents folder.
                    if (VersionChecker.FirmwareDatabase.ContainsKey(__item.firmwareModel))
                    {
                        openFileDialog.InitialDirectory = VersionChecker.FirmwareDatabase[__item.firmwareModel].TargetDirectory;
                        openFileDialog.FileName = VersionChecker.FirmwareDatabase[__item.firmwareModel].FileName;
                    }
                    else
                    {
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }
                else
                {
                    openFileDialog.Filter = "autorun.gpg|autorun.gpg|GPG signed files|*.gpg|All files (*.*)|*.*";
                    if (VersionChecker.FirmwareDatabase.ContainsKey(__item.firmwareModel ?? ""))
                    {
                        openFileDialog.InitialDirectory = VersionChecker.FirmwareDatabase[__item.firmwareModel].TargetDirectory;
                        openFileDialog.FileName = "autorun.gpg";
                    }
                    else
                    {
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }

                // ShowDialog returns bool?, and only true starts the upload.
                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        // The whole file is read into memory and sent with its full path. Errors
                        // from reading or from FirmwareUploadFile land in UploadLog, which the
                        // next FileLog notification overwrites.
                        byte[] bytes = File.ReadAllBytes(openFileDialog.FileName);
                        __itemFirmwareUpload.FirmwareUploadFile(bytes, openFileDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        UploadLog.Text = "Failed to open " + openFileDialog.FileName + "\n\n" + ex.Message;
                    }
                }
            }
        }
    }
}
