/*
 * Runs the individual steps of an FSO firmware update against one drive. Each step returns a
 * WorkHandlerResult and moves the shared progress updater forward. Initialize must run first,
 * because it stores the drive, package reader, progress updater and shared context that the steps
 * dereference, and it subscribes to drive connection changes. Steps exchange data through the
 * context, which holds the password, the FSODYN contents and the last diagnose event. Rebooting is
 * coordinated with the connection event through a ManualResetEventSlim, and Dispose releases the
 * subscription, the event, the reader and the writer.
 */
using FirmwareManager.Common.WorkHandlers;
using Core.Common;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.Safety;
using Core.Lib.Streams;
using Core.Safety;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Provides work handler steps for FSO firmware updating.
    /// </summary>
    internal class FsoWorkHandlerStepProvider : IFsoWorkHandlerStepProvider, IDisposable
    {
        /// <summary>
        /// Localization keys passed to the localization provider to get user-facing messages.
        /// </summary>
        private const string driveIsNotAuthenticatedXPath = "/FirmwareManager/FSO/Uploading/DriveIsNotAuthenticated";
        private const string driveIsNotConnectedXPath = "/FirmwareManager/FSO/Uploading/DriveIsNotConnected";
        private const string driveIsRunningXPath = "/FirmwareManager/FSO/Uploading/DriveIsRunning";
        private const string loggingInProgressXPath = "/FirmwareManager/FSO/Uploading/LoggingInProgress";
        private const string loginToFsoFailedXPath = "/FirmwareManager/FSO/Uploading/LoginToFSOFailed";
        private const string readingEventsInProgressXPath = "/FirmwareManager/FSO/ReadingInformation/CheckingFsoDiagnoseEvent";
        private const string readingMessagesInProgressXPath = "/FirmwareManager/FSO/Uploading/ReadingMessagesInProgress";
        private const string rebootingDriveXPath = "/FirmwareManager/FSO/Uploading/RebootingDrive";
        private const string resetDriveFailedXPath = "/FirmwareManager/FSO/Uploading/ResetDriveFailed";
        private const string resetFsoFailedXPath = "/FirmwareManager/FSO/Uploading/ResetFSOFailed";
        private const string resettingFsoInProgressXPath = "/FirmwareManager/FSO/Uploading/ResettingFSOInProgress";
        private const string writingFileFailedXPath = "/FirmwareManager/FSO/Uploading/WritingFileFailed";

        private readonly IFsoFirmwareUploaderConstraints constraints;
        private readonly IFsoDiagnoseEventProvider fsoDiagnoseEventProvider;
        private readonly ILocalizationProvider localizationProvider;
        private readonly ICustomLogger logger;
        private readonly ISafetyAuthorizer safetyAuthorizer;
        private readonly IServer server;
        private readonly IStreamConverter streamConverter;
        /// <summary>
        /// Starts signalled, so nothing blocks before the first reboot. RebootDrive resets it, and
        /// the disconnect handler sets it again.
        /// </summary>
        private ManualResetEventSlim rebootDriveFinished = new ManualResetEventSlim(true);
        private bool disposedValue;
        private IUiDrive drive;
        private IDriveParameterSource driveParameterSource;
        private IFsoFileReader fsoFileReader;
        private IFsoFileWriter fsoFileWriter;
        private IFsoFirmwareUploaderProgressUpdater fsoProgressUpdater;
        /// <summary>
        /// Shared with the caller, which supplies the password and receives the read contents and
        /// the diagnose event.
        /// </summary>
        private IFsoWorkHandlerContext fsoWorkHandlerContext;
        private IFsoPackageReader fsoFirmwareReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsoWorkHandlerStepProvider"/> class.
        /// </summary>
        public FsoWorkHandlerStepProvider(
            IFsoFirmwareUploaderConstraints constraints,
            ICustomLogger logger,
            IServer server,
            ILocalizationProvider localizationProvider,
            ISafetyAuthorizer safetyAuthorizer,
            IFsoFileWriter fsoFileWriter,
            IFsoFileReader fsoFileReader,
            IFsoDiagnoseEventProvider fsoDiagnoseEventProvider,
            IStreamConverter streamConverter)
        {
            this.fsoFileWriter = fsoFileWriter;
            this.fsoFileReader = fsoFileReader;
            this.constraints = constraints;
            this.logger = logger;
            this.server = server;
            this.localizationProvider = localizationProvider;
            this.safetyAuthorizer = safetyAuthorizer;
            this.fsoDiagnoseEventProvider = fsoDiagnoseEventProvider;
            this.streamConverter = streamConverter;
        }

        /// <inheritdoc />
        public int Channel { get; private set; }

        /// <inheritdoc />
        public int Node { get; private set; }

        /// <inheritdoc />
        public WorkHandlerResult AuthorizationWorkerStep(int operationProgress, int numberOfTrials)
        {
            string message;

            // One unit is added before the attempt and operationProgress - 1 after success, so a
            // successful step advances exactly operationProgress. For example, 5 adds 1 and then
            // 4. A failed step advances by only 1.
            fsoProgressUpdater.CurrentProgress++;
            message = localizationProvider.GetTranslation(loggingInProgressXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);
            // Authorize sleeps before every trial and gives up early once the drive is no longer
            // connected or authenticated.
            if (!Authorize(numberOfTrials))
            {
                logger.Error("Cannot login to FSO module.");
                message = localizationProvider.GetTranslation(loginToFsoFailedXPath);
                return ReturnFailedState(message);
            }

            fsoProgressUpdater.CurrentProgress += operationProgress - 1;
            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult CheckConstraints()
        {
            WorkHandlerResult result;
            string message;

            // Connection and authentication are checked first. A drive that is connected but
            // running is rejected afterwards.
            result = IsDriveConnected();
            if (result.Status != ProgressState.Succeeded)
            {
                return result;
            }

            if (drive.IsRunning)
            {
                logger.Error($"Drive '{drive.Name}' is running.");
                message = string.Format(localizationProvider.GetTranslation(driveIsRunningXPath), drive.Name);
                return ReturnFailedState(message);
            }

            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public WorkHandlerResult FsoResetWorkerStep(int operationProgress)
        {
            string message;
            WorkHandlerResult result;
            WorkHandlerResult waitResult;

            fsoProgressUpdater.CurrentProgress++;
            message = localizationProvider.GetTranslation(resettingFsoInProgressXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);

            // Retries up to ResetTrialsCount times, pausing after each failed trial.
            if (!ResetFso(constraints.ResetTrialsCount))
            {
                logger.Error("Cannot reset FSO module after update.");
                message = localizationProvider.GetTranslation(resetFsoFailedXPath);
                return ReturnFailedState(message);
            }

            // The drive must still be connected, authenticated and idle after the module reset.
            result = CheckConstraints();
            if (result.Status != ProgressState.Succeeded)
            {
                return result;
            }

            // The remaining operationProgress - 1 units are spread over TimeoutAfterFsoReset while
            // the connection is polled. The "resetting" message stays on screen during the wait.
            waitResult = Wait(operationProgress - 1, constraints.TimeoutAfterFsoReset, message);
            if (waitResult.Status != ProgressState.Succeeded)
            {
                return waitResult;
            }

            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public void Initialize(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoFirmwareUploaderProgressUpdater progressUpdater, IFsoWorkHandlerContext fsoWorkHandlerContext)
        {
            this.drive = drive;
            this.fsoWorkHandlerContext = fsoWorkHandlerContext;
            this.fsoFirmwareReader = fsoPackageReader;
            // With a null drive, Channel and Node keep their defaults and no connection
            // subscription is made.
            if (drive != null)
            {
                this.Channel = drive.Channel;
                this.Node = drive.DriveNode;
                if (server != null)
                {
                    driveParameterSource = server.GetParameterSource(this.Channel, this.Node);
                    if (driveParameterSource != null)
                    {
                        // Removed again in Dispose. The handler releases a waiting RebootDrive
                        // when the drive disconnects.
                        driveParameterSource.ConnectionChanged += OnDriveParameterSourceConnectionChanged;
                    }
                }
            }

            fsoProgressUpdater = progressUpdater;
            // The reader and writer report to the same progress updater as these steps.
            fsoFileWriter?.Initialize(fsoProgressUpdater);
            fsoFileReader?.Initialize(fsoProgressUpdater);
        }

        /// <inheritdoc />
        public WorkHandlerResult IsDriveConnected()
        {
            string message;

            // Missing server or drive fails without ReturnFailedState, so progress is not finished
            // and no message is returned.
            if (server == null)
            {
                logger.Error("Server is undefined.");
                return new WorkHandlerResult(ProgressState.Failed);
            }

            if (drive == null)
            {
                logger.Error("Drive is undefined.");
                return new WorkHandlerResult(ProgressState.Failed);
            }

            if (!drive.IsConnected)
            {
                logger.Error($"Drive '{drive.Name}' is not connected.");
                message = string.Format(localizationProvider.GetTranslation(driveIsNotConnectedXPath), drive.Name);
                return ReturnFailedState(message);
            }

            if (!drive.IsUserAuthenticated)
            {
                logger.Error($"Drive '{drive.Name}' is not authenticated.");
                message = string.Format(localizationProvider.GetTranslation(driveIsNotAuthenticatedXPath), drive.Name);
                return ReturnFailedState(message);
            }

            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult ReadFsoDynFileFromFsoModule(int operationProgress)
        {
            System.Diagnostics.Stopwatch stopwatch;

            stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Reads the module's FSODYN file into the context within an estimated time. This step
            // reports success whatever the reader returns.
            fsoWorkHandlerContext.ModuleFsoDynDatContent = fsoFileReader.Read(Channel, Node, FsoFileNames.FSODYN, operationProgress, constraints.ReadingDynDatEstimatedTimeInMs);

            stopwatch.Stop();
            // The ?. operator makes a null result log an empty length instead of throwing.
            logger.Debug($"Reading of {FsoFileNames.FSODYN} took {stopwatch.ElapsedMilliseconds} ms. Read {fsoWorkHandlerContext.ModuleFsoDynDatContent?.Length} bytes.");
            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult ReadFsoDynFileFromFsoPackage(int operationProgress)
        {
            string message;
            System.IO.Stream file;

            message = localizationProvider.GetTranslation(readingMessagesInProgressXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);
            // Cleared first, so an unreadable package leaves an empty array rather than contents
            // from an earlier run.
            fsoWorkHandlerContext.PackageFsoDynContent = Array.Empty<byte>();

            file = fsoFirmwareReader.GetContent(FsoFileNames.FSODYN);

            // A null stream, Stream.Null or a zero-length stream all count as a missing file.
            if (file == null || file == System.IO.Stream.Null || file.Length == 0)
            {
                logger.Error($"Cannot read '{FsoFileNames.FSODYN}' from package.");
                message = string.Format(localizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/ReadingFileFailed"), FsoFileNames.FSODYN);
                return new WorkHandlerResult(ProgressState.Failed, message);
            }

            // Progress advances by operationProgress only after the contents are stored.
            fsoWorkHandlerContext.PackageFsoDynContent = streamConverter.ToArray(file);
            logger.Debug($"Reading of {FsoFileNames.FSODYN} from package finished. Read {fsoWorkHandlerContext.PackageFsoDynContent?.Length} bytes.");
            fsoProgressUpdater.CurrentProgress += operationProgress;

            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult ReadMessagesWorkerStep(int operationProgress)
        {
            string message;

            logger.Debug("Reading messages has started.");
            message = localizationProvider.GetTranslation(readingMessagesInProgressXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);

            // The drain result is ignored, so this step succeeds whether or not the queue emptied
            // within MaxMessagesCount reads.
            _ = ReadMessages();

            fsoProgressUpdater.CurrentProgress += operationProgress;
            logger.Debug("Reading messages has finished.");
            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult RebootDriveWorkerStep(int operationProgress)
        {
            string message;

            message = localizationProvider.GetTranslation(rebootingDriveXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);

            // Reboots and waits up to TimeoutAfterFsoReset for a disconnect. A wait timeout still
            // counts as success.
            if (!RebootDrive())
            {
                logger.Error("Can not reboot the drive.");
                message = localizationProvider.GetTranslation(resetDriveFailedXPath);
                return ReturnFailedState(message);
            }

            fsoProgressUpdater.CurrentProgress += operationProgress;
            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult ReturnFailedState(string message)
        {
            // Ends the progress display with the message, so the caller sees the failure text both
            // there and in the result.
            fsoProgressUpdater.FinishProgress(message);
            return new WorkHandlerResult(ProgressState.Failed, message);
        }

        /// <inheritdoc />
        public WorkHandlerResult UpdateLastFsoDiagnoseEventInContext(int operationProgress)
        {
            string message;

            // Uses the same pattern as authorization: one unit now and operationProgress - 1 after
            // the read. LastDiagnoseEvent may be null when no matching entry exists.
            fsoProgressUpdater.CurrentProgress++;
            message = localizationProvider.GetTranslation(readingEventsInProgressXPath);
            fsoProgressUpdater.UpdateProgressMessage(message);
            fsoWorkHandlerContext.LastDiagnoseEvent = fsoDiagnoseEventProvider.GetLastFsoDiagnoseEvent(drive);
            fsoProgressUpdater.CurrentProgress += operationProgress - 1;
            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult Wait(int estimatedProgress, int timeout, string message)
        {
            int interval;
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            // Zero is treated as one so the division below cannot divide by zero.
            if (estimatedProgress == 0)
            {
                estimatedProgress = 1;
            }

            // Time per progress unit. A timeout of 10000 with 4 units gives 2500. A timeout of 3
            // with 5 units gives 0, which is raised to 1 below.
            interval = timeout / estimatedProgress;
            if (interval <= 0)
            {
                interval = 1;
            }

            try
            {
                Task<WorkHandlerResult> task;

                // The background loop polls the connection and cancels the shared token when the
                // drive drops. The same token is handed to the progress wait.
                task = Task.Run(() =>
                {
                    return CheckingDriveConnectionInLoop(tokenSource);
                });

                fsoProgressUpdater.Wait(estimatedProgress, interval, message, tokenSource.Token);

                // If the progress wait ended while the loop is still polling, the loop is
                // cancelled and given one poll interval to notice before its result is read.
                if (!task.IsCompleted)
                {
                    tokenSource.Cancel();
                    Thread.Sleep(constraints.CheckConnectionTimeout);
                }

                // Result blocks until the loop returns. Only Failed is passed on; a Cancelled loop
                // counts as success.
                if (task.Result.Status == ProgressState.Failed)
                {
                    return task.Result;
                }

                return new WorkHandlerResult(ProgressState.Succeeded);
            }
            catch (Exception exc)
            {
                // An exception here, including one wrapped by task.Result, is logged and reported
                // as a failed wait.
                logger.Error(exc.ToString());
                message = localizationProvider.GetTranslation("FirmwareManager/FSO/Uploading/WaitingForFsoResponse");
                return ReturnFailedState(message);
            }
            finally
            {
                tokenSource.Dispose();
                tokenSource = null;
            }
        }

        /// <inheritdoc />
        public WorkHandlerResult WriteFile(string fsoFileName, int trials, int estimatedProgressForWriting)
        {
            System.IO.Stream file;
            string message;

            // Takes the named entry from the firmware package. A missing entry fails without
            // finishing progress, so the caller can still retry.
            file = fsoFirmwareReader.GetContent(fsoFileName);
            if (file == null || file == System.IO.Stream.Null || file.Length == 0)
            {
                logger.Error($"Cannot read '{fsoFileName}' from package.");
                message = string.Format(localizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/ReadingFileFailed"), fsoFileName);
                return new WorkHandlerResult(ProgressState.Failed, message);
            }

            // The writer receives the trial count and the estimated progress and handles its own
            // retries.
            if (!fsoFileWriter.Write(Channel, Node, file, fsoFileName, trials, estimatedProgressForWriting))
            {
                logger.Error($"Cannot write '{fsoFileName}' to FSO module.");
                message = string.Format(localizationProvider.GetTranslation(writingFileFailedXPath), fsoFileName);
                return new WorkHandlerResult(ProgressState.Failed, message);
            }

            return new WorkHandlerResult(ProgressState.Succeeded);
        }

        /// <inheritdoc />
        public WorkHandlerResult WriteFileWithRebooting(string fsoFileName, int trials, int estimatedProgressForWriting)
        {
            int currentProgress;
            string finishMessage;
            WorkHandlerResult result;

            // Saved so a second attempt after a reboot restarts progress from the same point.
            currentProgress = fsoProgressUpdater.CurrentProgress;
            result = WriteFile(fsoFileName, trials, estimatedProgressForWriting);

            if (result != null && result.Status == ProgressState.Succeeded)
            {
                return result;
            }

            // Any first-attempt failure, including a package read failure, leads here. Rebooting
            // requires a connected, authenticated drive that is not running.
            result = CheckConstraints();
            if (result == null || result.Status != ProgressState.Succeeded)
            {
                return result;
            }

            fsoProgressUpdater.CurrentProgress = currentProgress;
            // On reboot failure the result is failed, but progress is not finished.
            if (!RebootDrive())
            {
                finishMessage = localizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/RebootingDriveFailed");
                return new WorkHandlerResult(ProgressState.Failed, finishMessage);
            }

            result = CheckConstraints();
            if (result == null || result.Status != ProgressState.Succeeded)
            {
                return result;
            }

            // The second attempt's result is returned as is; there is no third try.
            return WriteFile(fsoFileName, trials, estimatedProgressForWriting);
        }

        /// <summary>
        /// Repeated calls do nothing because of disposedValue. The handler is detached before the
        /// event it sets is disposed, and each field is nulled after release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (driveParameterSource != null)
                    {
                        driveParameterSource.ConnectionChanged -= OnDriveParameterSourceConnectionChanged;
                        driveParameterSource = null;
                    }

                    if (rebootDriveFinished != null)
                    {
                        rebootDriveFinished.Dispose();
                        rebootDriveFinished = null;
                    }
                    
                    if(fsoFileReader != null)
                    {
                        fsoFileReader.Dispose();
                        fsoFileReader = null;
                    }

                    if (fsoFileWriter != null)
                    {
                        fsoFileWriter.Dispose();
                        fsoFileWriter = null;
                    }

                }

                disposedValue = true;
            }
        }

        private bool Authorize(int trials)
        {
            // Zero trials return false immediately. Otherwise every trial, including the first,
            // sleeps for AuthorizationTimeout before calling the authorizer, so three trials wait
            // up to three times.
            for (int i = 0; i < trials; i++)
            {
                Thread.Sleep(constraints.AuthorizationTimeout);
                if (safetyAuthorizer.Authorize(drive, fsoWorkHandlerContext.Password))
                {
                    logger.Info("You are logged into FSO module.");
                    return true;
                }

                logger.Debug($"Logging to FSO failed at {i + 1} trial.");
                // Stops retrying as soon as the drive is disconnected or unauthenticated.
                if (IsDriveConnected().Status != ProgressState.Succeeded)
                {
                    return false;
                }
            }

            return false;
        }

        private WorkHandlerResult CheckingDriveConnectionInLoop(CancellationTokenSource tokenSource)
        {
            WorkHandlerResult result = new WorkHandlerResult(ProgressState.Succeeded);

            while (result.Status == ProgressState.Succeeded)
            {
                // A null token source counts as a cancellation request because of ?? true.
                if (tokenSource?.IsCancellationRequested ?? true)
                {
                    return new WorkHandlerResult(ProgressState.Cancelled);
                }

                result = IsDriveConnected();
                if (result.Status != ProgressState.Succeeded)
                {
                    // Cancelling lets the progress wait in Wait stop early when the drive drops.
                    tokenSource?.Cancel();
                    return result;
                }

                // Polls at CheckConnectionTimeout intervals; Wait also sleeps for this interval
                // after cancelling.
                Thread.Sleep(constraints.CheckConnectionTimeout);
            }

            return result;
        }

        /// <summary>
        /// Occurs when <see cref="IDriveParameterSource.ConnectionChanged"/> is raised.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnDriveParameterSourceConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            // Only disconnect events matter here; setting the event releases the wait in
            // RebootDrive.
            if (e.EventType == ConnectionEventType.Disconnected && !rebootDriveFinished.IsSet)
            {
                rebootDriveFinished.Set();
            }
        }

        /// <summary>
        /// Read messages from drive.
        /// </summary>
        /// <returns>True if read is successful.</returns>
        private bool ReadMessages()
        {
            SapMsg msg;

            logger.Info($"Start reading FSO messages.");
            // Reads at most MaxMessagesCount messages, logging each one. SAP_EMPTY means the queue
            // is drained and returns true, and reaching the cap returns false.
            for (int i = 0; i < constraints.MaxMessagesCount; i++)
            {
                msg = server.ReadMessageFromFSOModule(this.Channel, this.Node);
                if (msg == SapMsg.SAP_EMPTY)
                {
                    return true;
                }

                logger.Info($"SAP Message {msg}.");
            }

            logger.Info($"Reading FSO messages finished.");
            return false;
        }

        /// <summary>
        /// Reboot the drive.
        /// </summary>
        /// <returns>true if reboot succeeded, otherwise false.</returns>
        private bool RebootDrive()
        {
            try
            {
                logger.Info("Rebooting drive is about to start.");
                // Reset before the reboot, so a disconnect raised during Reboot still sets the
                // event and ends the wait.
                rebootDriveFinished.Reset();

                if (!drive.Reboot())
                {
                    logger.Error("Rebooting drive failed.");
                    return false;
                }

                logger.Info("Drive has been rebooted.");
                // Waits up to TimeoutAfterFsoReset for the disconnect. On timeout only a debug
                // line is logged, and the method still returns true.
                if (!rebootDriveFinished.Wait(constraints.TimeoutAfterFsoReset))
                {
                    logger.Debug("User acted on UI after reset of the drive.");
                }

                return true;
            }
            catch (Exception exc)
            {
                // Any exception during the reboot, including one from the wait, is logged and
                // reported as a failed reboot.
                logger.Error(exc.ToString());
                return false;
            }
        }

        private bool ResetFso(int trials)
        {
            for (int i = 0; i < trials; i++)
            {
                // Zero trials return false. Each failed trial, including the last, sleeps
                // WaitTimeoutAfterResetFsoFail before the loop continues or ends.
                if (server.ResetFSOModule(Channel, Node))
                {
                    logger.Info($"Reset FSO module at trial {i + 1}.");
                    return true;
                }

                logger.Error($"Cannot reset FSO module. Trial {i + 1}.");
                Thread.Sleep(constraints.WaitTimeoutAfterResetFsoFail);
            }

            return false;
        }
    }
}
