/*
 * Uploads firmware to one drive over a serial port through UploadFirmware inherited from the base
 * handler. DoWork returns a Warning result without uploading when the port is null or invalid or
 * the firmware input is empty; otherwise it records the port in core settings and starts the
 * upload. Reconnect retries the base reconnection and counts an attempt as good only when the
 * drive navigation manager then lists at least one drive.
 */
using Core;
using Core.Common;
using Core.Common.Services;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Modules.DriveNavigation;
using Core.Properties;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using System;
using System.Linq;

namespace FirmwareManager.FirmwareUpload
{
    public class SerialDeviceUploadWorkHandler : BaseFirmwareUploadWorkHandler, IWorkHandler
    {
        private readonly ICoreSettings coreSettings;

        private readonly FirmwareUploadInput firmwareInfo = FirmwareUploadInput.Empty;

        public SerialDeviceUploadWorkHandler(
            ICoreSettings coreSettings,
            IFirmwareUploader firmwareUploader,
            ICustomLogger logger,
            ILocalizationProvider localizationProvider,
            IDriveNavigationManager driveNavigationManager,
            IConnectionManagementTimeouts firmwareUploaderTimeouts,
            IGlobalInfo globalInfo,
            ISerialPortProvider serialPortProvider,
            ComPort targetPort,
            FirmwareUploadInput firmwareInfo,
            bool breakWhenUploadFailed,
            string inProgressMessageXPath)
            : base(firmwareUploader, logger, localizationProvider, driveNavigationManager, firmwareUploaderTimeouts, globalInfo, serialPortProvider, breakWhenUploadFailed)
        {
            this.coreSettings = coreSettings;
            // A null input becomes the Empty instance, so DoWork's comparison against
            // FirmwareUploadInput.Empty covers both cases.
            this.firmwareInfo = firmwareInfo ?? FirmwareUploadInput.Empty;
            // A null port becomes ComPort.Empty, which DoWork's ComPort.IsNullOrInvalid check then
            // handles.
            AffectedPort = targetPort ?? ComPort.Empty;
            Node = 0;
            DownloadingMessageXPath = inProgressMessageXPath;
        }

        protected override int NumberOfStepsExceptUploading => 5;

        public WorkHandlerResult DoWork()
        {
            if (ComPort.IsNullOrInvalid(AffectedPort))
            {
                return new WorkHandlerResult(Core.Common.ProgressState.Warning, LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/NoDriveFound"));
            }

            if (firmwareInfo == FirmwareUploadInput.Empty)
            {
                return new WorkHandlerResult(Core.Common.ProgressState.Warning, LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/EmptyPackagePassed"));
            }

            UpdateSerialComPort(AffectedPort);
            return UploadFirmware(firmwareInfo);
        }

        protected internal override WorkHandlerResult Reconnect(int trials)
        {
            // Counts the trials down: with trials = 3 there are at most three attempts, logged as
            // 3, 2 and 1 trials left; zero or negative trials skip the loop.
            for (; trials > 0; trials--)
            {
                Logger.Debug($"Reconnecting start. Trials left {trials}.");
                if (Reconnect().Status != Core.Common.ProgressState.Success)
                {
                    LogReconnectionFailureAndSleep(trials);
                    continue;
                }

                // A successful reconnection alone is not enough; at least one drive must be
                // listed, otherwise the attempt is logged and retried after the sleep.
                if (DriveNavigationManager.Drives?.Any() == true)
                {
                    Logger.Debug($"Reconnecting finished. Number of connected drives {DriveNavigationManager.Drives.Count}.");
                    return Core.Common.ProgressState.Success;
                }

                LogReconnectionFailureAndSleep(trials);
            }

            Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/NoDriveFound"));
            return Core.Common.ProgressState.Success;
        }

        private void UpdateSerialComPort(ComPort port)
        {
            // Only the Adm program type stores the port; all other programs return here.
            if (GlobalInfo.Program != ProgramType.Adm)
            {
                return;
            }

            // needed for ADM to handle disconnect event for ADM
            if (string.Equals(coreSettings.SerialComPort, $"{port.Number}", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            coreSettings.SerialComPort = $"{port.Number}";
            coreSettings.Save();
        }
    }
}
