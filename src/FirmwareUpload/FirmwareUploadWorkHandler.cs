/*
 * Uploads firmware to the drive found by channel and node, building on the base handler's step
 * sequence. The constructor stores the target and input; DoWork reports a discovery step, resolves
 * the serial port through the drive service, closes the connection and hands over to the base
 * UploadFirmware. It declares six non-upload steps: discovering, disconnecting, initializing and
 * waiting for the port before the upload, then a second port wait and reconnecting after it.
 */
using Core.Common;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.Lib.SerialPorts;
using Core.Modules.DriveNavigation;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;

namespace FirmwareManager.FirmwareUpload
{
    public class FirmwareUploadWorkHandler : BaseFirmwareUploadWorkHandler, IWorkHandler
    {
        /// <summary>
        /// Initial values are replaced by the constructor arguments.
        /// </summary>
        private readonly int channel = -1;
        private readonly FirmwareUploadInput firmwareInfo = FirmwareUploadInput.Empty;
        private IDriveService driveService;

        public FirmwareUploadWorkHandler(IFirmwareUploader firmwareUploader, ICustomLogger logger,
            IDriveService driveService,
            LocalizationProvider localizationProvider, IDriveNavigationManager driveNavigationManager,
            IConnectionManagementTimeouts firmwareUploaderTimeouts, IGlobalInfo globalInfo, ISerialPortProvider serialPortProvider,
            FirmwareUploadInput firmwareInfo, int channel, int node,
            bool breakWhenUploadFailed, string inProgressMessageXPath)
            : base(firmwareUploader, logger, localizationProvider, driveNavigationManager, firmwareUploaderTimeouts, globalInfo, serialPortProvider, breakWhenUploadFailed)
        {
            this.channel = channel;
            Node = node;
            this.firmwareInfo = firmwareInfo;
            this.driveService = driveService;
            // Becomes the localization path the uploader uses for messages shown during the
            // download.
            DownloadingMessageXPath = inProgressMessageXPath;
        }

        /// <summary>
        /// Six steps at 2 points leave 88 for the upload: 8 before it, 88 during, 2 + 2 after,
        /// reaching 100.
        /// </summary>
        protected override int NumberOfStepsExceptUploading => 6;

        public WorkHandlerResult DoWork()
        {
            Logger.Debug("Firmware uploading started.");

            string translation = LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DiscoveringDrives");
            // Counted before upload, so upload progress starts after it.
            UpdateProgressWithStepOffset(translation, beforeUpload: true);

            // Obtaint connection port.
            AffectedPort = GetConnectionPort();
            // An invalid port returns before disconnecting, so the drive's connection is left as
            // it was.
            if (!AffectedPort.IsValid)
            {
                Logger.Debug($"Connection port {AffectedPort?.Name} is invalid.");
                return ProgressState.Error;
            }

            // Close connection to the drive.
            WorkHandlerResult result = CloseConnection();
            if (result.Status != ProgressState.OK)
            {
                Logger.Debug("Can't close connection.");
                return result;
            }

            return UploadFirmware(firmwareInfo);
        }

        /// <summary>
        /// Drops only this class's own reference, then lets the base release shared resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                driveService = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks, in order, that the drive exists with properties, is connected and is not
        /// running; the first failure is logged and returns ComPort.Empty.
        /// </summary>
        private ComPort GetConnectionPort()
        {
            IUiDrive drive = driveService.GetDrive(channel, Node);

            if (drive == null || drive.DriveProperties == null)
            {
                Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DriveNotDefined"));
                return ComPort.Empty;
            }

            if (!drive.IsConnected)
            {
                Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DriveIsNotConnected"));
                return ComPort.Empty;
            }

            if (drive.IsRunning)
            {
                Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DriveIsRunning"));
                return ComPort.Empty;
            }

            return SerialPortProvider.GetSerialPort(drive);
        }
    }
}
