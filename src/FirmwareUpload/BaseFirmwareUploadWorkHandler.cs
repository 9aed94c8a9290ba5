/*
 * Drives one firmware upload to a drive node and the reconnection afterwards, reporting progress
 * through a BackgroundWorker. A subclass sets AffectedPort and Node, calls CloseConnection, then
 * UploadFirmware, which initializes the uploader, waits for the serial port, runs the upload
 * synchronously, waits for the port again and reconnects with retries. Disconnect and Reconnect
 * block on AutoResetEvents that the handlers for the drive navigation manager's Disconnected and
 * ConnectedDrivesRefreshed events set; the constructor subscribes them and Dispose removes them.
 * Progress is shared state: each non-upload step adds stepOffset, while uploader callbacks place
 * the scaled upload percentage after the steps counted as before upload.
 */
using Core.Common;
using Core.Lib;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UnicosLoader;
using Core.Modules.DriveNavigation;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace FirmwareManager.FirmwareUpload
{
    public abstract class BaseFirmwareUploadWorkHandler : IDisposable
    {
        /// <summary>
        /// Number of IsPortAccessible probes WaitForPortAccess makes before it reports Error; it
        /// adds no delay of its own between probes.
        /// </summary>
        private const int portAccessibilityCheckingCount = 10;
        /// <summary>
        /// Attempts passed to Reconnect(int) after the upload; each failed attempt also costs one
        /// ReconnectionTrialTimeout sleep.
        /// </summary>
        private const int reconnectTrialsCount = 5;
        /// <summary>
        /// Percentage points each non-upload step adds to progress; it also reserves that much per
        /// step out of the upload's share in CalculateRelativeUploadingProgress.
        /// </summary>
        private const int stepOffset = 2;
        /// <summary>
        /// When true, a failed upload returns at once; when false, DoWork still waits for the port
        /// and reconnects, and only the final status reports the failure.
        /// </summary>
        private readonly bool breakWhenUploadFailed;
        /// <summary>
        /// Last value sent to ReportProgress; step updates add to it, while upload callbacks
        /// overwrite it from progressBeforeUpload.
        /// </summary>
        private int currentProgress;
        private bool disposedValue;
        private IFirmwareUploader firmwareUploader;
        private IConnectionManagementTimeouts firmwareUploaderTimeouts;
        /// <summary>
        /// Sum of the offsets from steps flagged as before upload; upload progress is reported on
        /// top of this base.
        /// </summary>
        private int progressBeforeUpload;

        protected BaseFirmwareUploadWorkHandler(IFirmwareUploader firmwareUploader, ICustomLogger logger,
            ILocalizationProvider localizationProvider, IDriveNavigationManager driveNavigationManager,
            IConnectionManagementTimeouts firmwareUploaderTimeouts, IGlobalInfo globalInfo,
            ISerialPortProvider serialPortProvider, bool breakWhenUploadFailed)
        {
            this.breakWhenUploadFailed = breakWhenUploadFailed;
            LocalizationProvider = localizationProvider;
            Logger = logger;
            SerialPortProvider = serialPortProvider;
            GlobalInfo = globalInfo;
            DriveNavigationManager = driveNavigationManager;
            this.firmwareUploader = firmwareUploader;
            this.firmwareUploaderTimeouts = firmwareUploaderTimeouts;

            // Without a manager nothing is subscribed, and Disconnect and Reconnect then end in
            // their catch blocks with Error.
            if (DriveNavigationManager != null)
            {
                DriveNavigationManager.Disconnected += OnAfterDisconnect;
                DriveNavigationManager.ConnectedDrivesRefreshed += OnAfterRefreshConnectedDrives;
            }
        }

        /// <summary>
        /// Must be assigned before any step runs, because every progress update calls
        /// ReportProgress on it.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; set; }
        /// <summary>
        /// Copied onto the uploader in DoWork just before UploadAsync starts.
        /// </summary>
        public string DownloadingMessageXPath { get; protected set; }

        /// <summary>
        /// Count of progress steps other than the upload; each takes stepOffset points away from
        /// the upload's range.
        /// </summary>
        protected abstract int NumberOfStepsExceptUploading { get; }

        /// <summary>
        /// Set by the subclass before UploadFirmware; IsAffectedDrive calls Equals on it, so it
        /// must not be null by then.
        /// </summary>
        protected internal ComPort AffectedPort { get; set; }
        protected internal int Node { get; set; }
        protected IDriveNavigationManager DriveNavigationManager { get; private set; }
        protected IGlobalInfo GlobalInfo { get; private set; }
        protected ILocalizationProvider LocalizationProvider { get; private set; }
        protected ICustomLogger Logger { get; private set; }
        protected ISerialPortProvider SerialPortProvider { get; private set; }
        /// <summary>
        /// Set by OnAfterDisconnect and awaited by Disconnect; as an AutoResetEvent it clears
        /// itself when a wait consumes the signal.
        /// </summary>
        private AutoResetEvent disconnectionFinishedEvent = new AutoResetEvent(false);
        private AutoResetEvent reconnectionFinishedEvent = new AutoResetEvent(false);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Scales 0–100 upload progress so it plus all step offsets fits in 100. Example with six
        /// steps: multiplier (100 - 6 * 2) / 100 = 0.88, so upload 50 gives 44 and upload 100 gives
        /// 88; the int cast truncates.
        /// </summary>
        protected internal int CalculateRelativeUploadingProgress(int uploadProgress)
        {
            double multiplier = (100 - NumberOfStepsExceptUploading * stepOffset) / 100d;
            int progress = (int)(uploadProgress * multiplier);
            return progress;
        }

        /// <summary>
        /// Performs reconnecting drive node.
        /// </summary>
        /// <returns>Reconnection Result</returns>
        protected internal WorkHandlerResult Reconnect()
        {
            try
            {
                // Refresh event should be catched, reconnect does not succeed.
                reconnectionFinishedEvent.Reset();

                // The Reset above drops any signal left by an earlier refresh, so only a
                // ConnectedDrivesRefreshed raised after it ends the wait below.
                Logger.Debug(
                    $"BaseFirmwareUploadWorkHandler.Reconnect - Starting. Timeout: {firmwareUploaderTimeouts.ReconnectionTimeout} ms.");

                // Sends ReconnectionFinishedEvent.
                DriveNavigationManager.RefreshConnectedDrives(
                    updaterModeChoice: GlobalInfo.Program == ProgramType.Updater, startDiscovery: true);

                // WaitOne returns false when ReconnectionTimeout milliseconds pass without a
                // refresh notification.
                if (!reconnectionFinishedEvent.WaitOne(firmwareUploaderTimeouts.ReconnectionTimeout))
                {
                    Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/ReconnectTimeout"));
                    return ProgressState.Error;
                }
                // Success here means only that a refresh finished; Reconnect(int) separately
                // checks that the affected drive reappeared.
                Logger.Debug(
                    $"BaseFirmwareUploadWorkHandler.Reconnect - Finished. Drives count {DriveNavigationManager.Drives?.Count}");

                return ProgressState.OK;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null manager after Dispose, is logged and
                // turned into Error instead of propagating.
                Logger.Error(ex.ToString());
                Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/CannotReconnect"));
                return ProgressState.Error;
            }
        }

        /// <summary>
        /// Each trial needs both a finished refresh and the affected drive in the list. Failures
        /// log and sleep, including after the last trial. Example with 5: up to 5 refreshes and 5
        /// sleeps before Error; zero or negative trials return Error without trying.
        /// </summary>
        protected internal virtual WorkHandlerResult Reconnect(int trials)
        {
            for (; trials > 0; trials--)
            {
                Logger.Debug($"Reconnecting start. Trials left {trials}.");

                if (Reconnect().Status != ProgressState.OK)
                {
                    LogReconnectionFailureAndSleep(trials);
                    continue;
                }

                // A null Drives list yields null, which is not true, so it counts as the drive not
                // being found.
                if (DriveNavigationManager.Drives?
                        .Any(x =>
                        {
                            return IsAffectedDrive(x?.Drive);
                        }) == true)
                {
                    Logger.Debug($"Reconnecting finished. Number of connected drives {DriveNavigationManager.Drives.Count}.");

                    return ProgressState.OK;
                }

                LogReconnectionFailureAndSleep(trials);
            }

            Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/NoDriveFound"));
            return ProgressState.Error;
        }

        /// <summary>
        /// Returns OK on the first accessible probe, otherwise Error after
        /// portAccessibilityCheckingCount probes.
        /// </summary>
        protected internal WorkHandlerResult WaitForPortAccess(ComPort port)
        {
            for (int i = 0; i < portAccessibilityCheckingCount; i++)
            {
                if (SerialPortProvider.IsPortAccessible(port, 1000, 1000))
                {
                    return ProgressState.OK;
                }
            }

            Logger.Debug($"Serial port {port?.Name} is inaccessible.");
            return ProgressState.Error;
        }

        /// <summary>
        /// Performs closing connection before firmware uploading
        /// </summary>
        protected WorkHandlerResult CloseConnection()
        {
            // Counted as a before-upload step, so it raises the base that upload progress starts
            // from.
            string message = LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Disconnecting");
            UpdateProgressWithStepOffset(message, true);

            return Disconnect();
        }

        /// <summary>
        /// Blocks until OnAfterDisconnect signals or DisconnectionTimeout elapses; exceptions from
        /// the manager are logged and reported as Error.
        /// </summary>
        protected WorkHandlerResult Disconnect()
        {
            try
            {
                Logger.Debug("BaseFirmwareUploadWorkHandler: Disconnecting started.");
                // The Disconnected event this triggers is what releases the wait below.
                DriveNavigationManager.Disconnect();

                if (!disconnectionFinishedEvent.WaitOne(firmwareUploaderTimeouts.DisconnectionTimeout))
                {
                    Logger.Debug(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DisconnectionTimeOut"));
                    return ProgressState.Error;
                }
                Logger.Debug("BaseFirmwareUploadWorkHandler: Disconnecting finished.");
                return ProgressState.OK;
            }
            catch (Exception ex)
            {
                Logger.Debug("BaseFirmwareUploadWorkHandler: Disconnecting failed.");
                Logger.Error(ex.ToString());
                return ProgressState.Error;
            }
        }

        /// <summary>
        /// Guarded by disposedValue so repeated calls do nothing. Handlers are detached before the
        /// events are disposed, so a late notification cannot reach a disposed event; the uploader
        /// is disposed here, and the other references are only dropped, so later calls on this
        /// handler fail.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (DriveNavigationManager != null)
                    {
                        DriveNavigationManager.Disconnected -= OnAfterDisconnect;
                        DriveNavigationManager.ConnectedDrivesRefreshed -= OnAfterRefreshConnectedDrives;
                        DriveNavigationManager = null;
                    }

                    if (reconnectionFinishedEvent != null)
                    {
                        reconnectionFinishedEvent.Dispose();
                        reconnectionFinishedEvent = null;
                    }

                    if (disconnectionFinishedEvent != null)
                    {
                        disconnectionFinishedEvent.Dispose();
                        disconnectionFinishedEvent = null;
                    }

                    if (firmwareUploader != null)
                    {
                        firmwareUploader.Dispose();
                        firmwareUploader = null;
                    }

                    SerialPortProvider = null;
                    GlobalInfo = null;
                    Logger = null;
                    LocalizationProvider = null;
                    firmwareUploaderTimeouts = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Matches on node first and compares ports only for a node match; a null drive never
        /// matches.
        /// </summary>
        protected virtual bool IsAffectedDrive(IUiDrive drive)
        {
            if (drive == null)
            {
                return false;
            }

            if (drive.DriveNode != Node)
            {
                return false;
            }

            // The drive's port is looked up again, so a drive with the right node on another port
            // is not accepted.
            ComPort port = SerialPortProvider.GetSerialPort(drive);
            return AffectedPort.Equals(port);
        }

        /// <summary>
        /// Sleeps on the calling thread, so Reconnect(int) blocks the worker for the whole retry
        /// sequence.
        /// </summary>
        protected void LogReconnectionFailureAndSleep(int numberOfTrialsLeft)
        {
            Logger.Debug($"Reconnecting failed. Trials left {numberOfTrialsLeft}.");
            Thread.Sleep(firmwareUploaderTimeouts.ReconnectionTrialTimeout);
        }

        /// <summary>
        /// beforeUpload true also raises progressBeforeUpload, which shifts where upload progress
        /// starts; after-upload steps add only to currentProgress.
        /// </summary>
        protected void UpdateProgressWithStepOffset(string message, bool beforeUpload)
        {
            if (beforeUpload)
            {
                progressBeforeUpload += stepOffset;
            }

            currentProgress += stepOffset;

            BackgroundWorker.ReportProgress(currentProgress, message);
        }

        /// <summary>
        /// UpdateUploadProgress is handed to the uploader as its progress callback, so upload
        /// percentages reach the BackgroundWorker through it.
        /// </summary>
        protected WorkHandlerResult UploadFirmware(FirmwareUploadInput firmwareInfo)
        {
            Logger.Debug($"Upload firmware initializing with ComPort = {AffectedPort?.Name}, PackagePath = {firmwareInfo?.Path} and PackageInfo = {firmwareInfo?.PackageInfo?.FirmwareName}.");

            string translation = LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Initializing");
            UpdateProgressWithStepOffset(translation, beforeUpload: true);

            FirmwareUploadResult result = firmwareUploader.Initialize(Node, AffectedPort, UpdateUploadProgress);
            // Initialization failure returns before any port wait, carrying the uploader's
            // message.
            if (!result.Success)
            {
                Logger.Debug("Upload firmware initializing failed.");
                Logger.Error(result.Message);
                return new WorkHandlerResult(ProgressState.Error, result.Message);
            }

            return DoWork(firmwareInfo);
        }

        private WorkHandlerResult DoWork(FirmwareUploadInput firmwareInfo)
        {
            // The same text is reused later for the port wait after the upload.
            string translation = string.Format(LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/WaitingForComPort"), firmwareUploader.ConnectionPort.Name);
            UpdateProgressWithStepOffset(translation, true);

            // Be sure to the target port is accessible.
            Logger.Debug("Checking access to COM ports.");
            
            // Waits until the uploader's port can be opened before the upload starts.
            WorkHandlerResult workHandlerResult = WaitForPortAccess(firmwareUploader.ConnectionPort);
            if (workHandlerResult.Status != ProgressState.OK)
            {
                Logger.Debug("No access to COM ports.");
                return workHandlerResult;
            }

            Logger.Debug("Starting firmware upload.");

            firmwareUploader.DownloadingMessageXPath = DownloadingMessageXPath;
            var firmwareUploadResultTask = firmwareUploader.UploadAsync(firmwareInfo);
            // Blocks the worker until the upload task ends; an exception from the task surfaces
            // from Wait wrapped in an AggregateException and is not caught here.
            firmwareUploadResultTask.Wait();

            FirmwareUploadResult firmwareUploadResult = firmwareUploadResultTask.Result;
            
            if (!firmwareUploadResult.Success)
            {
                Logger.Debug("Firmware upload failed.");
                Logger.Error(firmwareUploadResult.Message);
                // Without the break, a failed upload still goes through the port wait and
                // reconnection, keeping the drive usable.
                if (breakWhenUploadFailed)
                {
                    return new WorkHandlerResult(ProgressState.Error, firmwareUploadResult);
                }
            }

            Logger.Debug("Firmware upload finished.");

            // Comport is accessible momentarily and may be inaccessible resently if a user has turned off a device.
            UpdateProgressWithStepOffset(translation, false);
            // The second wait follows the upload step update, since the device may have restarted
            // and the port can be briefly unavailable.
            workHandlerResult = WaitForPortAccess(firmwareUploader.ConnectionPort);
            if (workHandlerResult.Status != ProgressState.OK)
            {
                Logger.Debug("Cannot release port after firmware download.");

                // The upload result stays attached so callers keep its message even when a later
                // step fails.
                return new WorkHandlerResult(workHandlerResult.Status, firmwareUploadResult);
            }

            // Update progress.
            translation = LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Reconnecting");
            // Last step offset; with six steps, progress reaches 100 here when the upload ended at
            // 100.
            UpdateProgressWithStepOffset(translation, false);

            //// Reconnect in case of device has rerun after uploading.
            workHandlerResult = Reconnect(reconnectTrialsCount);
            // Reconnect(int) succeeds only when a drive with the same node and port is listed
            // again.
            if (workHandlerResult.Status != ProgressState.OK)
            {
                Logger.Debug($"Cannot reconnect after firmware download. Port {firmwareUploader?.ConnectionPort?.Name}. App: {GlobalInfo?.Program}.");
                return new WorkHandlerResult(workHandlerResult.Status, firmwareUploadResult);
            }

            // All later steps passed, so the status now depends only on whether the upload itself
            // succeeded.
            return new WorkHandlerResult(firmwareUploadResult.Success ? ProgressState.OK : ProgressState.Error, firmwareUploadResult);
        }

        private void OnAfterDisconnect(object sender, EventArgs e)
        {
            // Runs on whichever thread raises Disconnected and releases the blocked Disconnect
            // call.
            disconnectionFinishedEvent.Set();
        }

        private void OnAfterRefreshConnectedDrives(object sender, EventArgs e)
        {
            // The count is only logged; other event argument types log 0.
            int drivesCount = (e as Core.Events.ConnectedDrivesRefreshedEventArgs)?.DrivesCount ?? 0;
            Logger?.Debug($"{this.GetType().FullName}." +
                      $"{MethodBase.GetCurrentMethod().Name} - " +
                      $"ConnectedDrivesRefreshed received. Drives count {drivesCount}");
            // Null-conditional because a refresh can arrive after Dispose has cleared the event
            // and logger.
            reconnectionFinishedEvent?.Set();
        }

        private void UpdateUploadProgress(int uploadProgress, string message)
        {
            // Overwrites rather than adds. Example: base 8 and upload 50 give 8 + 44 = 52.
            currentProgress = progressBeforeUpload + CalculateRelativeUploadingProgress(uploadProgress);

            BackgroundWorker.ReportProgress(currentProgress, message);
        }
    }
}
