/*
 * Runs the FSO firmware update as a fixed sequence of step-provider operations and stops at the
 * first step whose constraint check or own result is not Success, returning that result. The
 * constructor hands the drive, package reader, progress updater and context to the step provider,
 * and each step reports progress with one of the weights declared as constants. The drive's reload
 * message is suppressed for the whole run and restored in a finally block. Disposing releases the
 * step provider.
 */
using Core.Lib.Interface;
using FirmwareManager.Common.WorkHandlers;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FirmwareManager.FSO
{
    internal class FsoFirmwareUploaderWorkHandler : IWorkHandler
    {
        private const string downloadingFinishedXPath = "/FirmwareManager/FSO/Uploading/DownloadingFinished";

        /// <summary>
        /// Progress weights handed to the steps: CPU1, CPU2, FPGA and FSODYN writes use 18 each,
        /// waits and resets use 5, everything else 1, so the fifteen steps add up to 99.
        /// </summary>
        private const int longOperationProgress = 18;

        private const int mediumOperationProgress = 5;

        private const int shortOperationProgress = 1;

        private const string waitingForFsoModuleXPath = "/FirmwareManager/FSO/Uploading/WaitingForFSOModule";

        private readonly IFsoFirmwareUploaderConstraints constraints;

        private readonly IFsoFirmwareUploaderProgressUpdater fsoFirmwareUploaderProgressUpdater;

        private readonly ILocalizationProvider localizationProvider;

        private readonly ISuppressibleDrive suppressibleDrive;

        private bool disposedValue = false;

        private IFsoWorkHandlerStepProvider workHandlerStepProvider;

        public FsoFirmwareUploaderWorkHandler(
            ILocalizationProvider localizationProvider,
            IFsoFirmwareUploaderConstraints constraints,
            IFsoWorkHandlerStepProvider fsoWorkHandlerStepProvider,
            IFsoFirmwareUploaderProgressUpdater fsoFirmwareUploaderProgressUpdater,
            IUiDrive drive,
            IFsoWorkHandlerContext fsoWorkHandlerContext,
            IFsoPackageReader fsoPackageReader)
        {
            this.workHandlerStepProvider = fsoWorkHandlerStepProvider;
            this.localizationProvider = localizationProvider;
            this.constraints = constraints;
            this.fsoFirmwareUploaderProgressUpdater = fsoFirmwareUploaderProgressUpdater;
            // The step provider must receive these objects here, before DoWork, because its steps
            // use them when they run.
            workHandlerStepProvider?.Initialize(drive, fsoPackageReader, fsoFirmwareUploaderProgressUpdater, fsoWorkHandlerContext);
            if (drive != null)
            {
                // Kept only to toggle reload-message suppression around DoWork; it stays null when
                // no drive is given, and the toggling is then skipped.
                suppressibleDrive = drive.GetSuppressibleDrive();
            }
        }

        public BackgroundWorker BackgroundWorker
        {
            // The worker is stored on the progress updater, so the steps that report through that
            // updater use the same worker the caller assigns here.
            get { return fsoFirmwareUploaderProgressUpdater.BackgroundWorker; }
            set { fsoFirmwareUploaderProgressUpdater.BackgroundWorker = value; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public WorkHandlerResult DoWork()
        {
            try
            {
                if (suppressibleDrive != null)
                {
                    // Set before the first step and cleared in the finally block, so an early
                    // return or an exception still restores the flag.
                    suppressibleDrive.SupressReloadMessage = true;
                }

                foreach (var operation in GenerateUpdateOperations())
                {
                    // Constraints are checked again before every step, not once, so a condition
                    // that changes mid-update stops the sequence; a null result is not Success and
                    // is returned as is.
                    var operationConstraintsResult = workHandlerStepProvider.CheckConstraints();
                    if (operationConstraintsResult?.Status != Core.Common.ProgressState.Success)
                    {
                        return operationConstraintsResult;
                    }

                    // A null or non-Success step result likewise ends the update and skips all
                    // remaining steps.
                    var invokeResult = operation.Invoke();
                    if (invokeResult?.Status != Core.Common.ProgressState.Success)
                    {
                        return invokeResult;
                    }
                }

                // Reached only after every step succeeded; the same translated text is shown as
                // the final progress message and returned with the result.
                var downloadingSuccessMessage = localizationProvider.GetTranslation(downloadingFinishedXPath);
                fsoFirmwareUploaderProgressUpdater.FinishProgress(downloadingSuccessMessage);
                return new WorkHandlerResult(Core.Common.ProgressState.Success, downloadingSuccessMessage);
            }
            finally
            {
                if (suppressibleDrive != null)
                {
                    suppressibleDrive.SupressReloadMessage = false;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && workHandlerStepProvider != null)
                {
                    workHandlerStepProvider.Dispose();
                    workHandlerStepProvider = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// The lambdas are built together but run one by one in DoWork, and their order matters:
        /// FSOVERS is written first with its own trial count, then the CPU1, CPU2 and FPGA images,
        /// a wait and an FSO reset, re-authorization with the post-reset trial count, the FSODYN
        /// write, another wait and reset, a drive reboot and a final authorization. The wait
        /// message is translated when each wait step runs.
        /// </summary>
        private List<Func<WorkHandlerResult>> GenerateUpdateOperations()
        {
            return new List<Func<WorkHandlerResult>>
            {
                { () => workHandlerStepProvider.AuthorizationWorkerStep(shortOperationProgress, shortOperationProgress) },
                { () => workHandlerStepProvider.UpdateLastFsoDiagnoseEventInContext(shortOperationProgress) },
                { () => workHandlerStepProvider.ReadMessagesWorkerStep(shortOperationProgress) },
                { () => workHandlerStepProvider.WriteFileWithRebooting(FsoFileNames.FSOVERS, constraints.FsoVersWriteTrialsCount, shortOperationProgress) },
                { () => workHandlerStepProvider.WriteFileWithRebooting(FsoFileNames.CPU1FIRM, constraints.WriteTrialsCount, longOperationProgress) },
                { () => workHandlerStepProvider.WriteFileWithRebooting(FsoFileNames.CPU2FIRM, constraints.WriteTrialsCount, longOperationProgress) },
                { () => workHandlerStepProvider.WriteFileWithRebooting(FsoFileNames.FPGAFIRM, constraints.WriteTrialsCount, longOperationProgress) },
                { () => workHandlerStepProvider.Wait(mediumOperationProgress, constraints.WaitForFsoUpdateInMs, localizationProvider.GetTranslation(waitingForFsoModuleXPath)) },
                { () => workHandlerStepProvider.FsoResetWorkerStep(mediumOperationProgress) },
                { () => workHandlerStepProvider.AuthorizationWorkerStep(shortOperationProgress, constraints.AuthorizationTrialsAfterFSOReset) },
                { () => workHandlerStepProvider.WriteFileWithRebooting(FsoFileNames.FSODYN, constraints.WriteTrialsCount, longOperationProgress) },
                { () => workHandlerStepProvider.Wait(mediumOperationProgress, constraints.WaitForFsoUpdateInMs, localizationProvider.GetTranslation(waitingForFsoModuleXPath)) },
                { () => workHandlerStepProvider.FsoResetWorkerStep(mediumOperationProgress) },
                { () => workHandlerStepProvider.RebootDriveWorkerStep(shortOperationProgress) },
                { () => workHandlerStepProvider.AuthorizationWorkerStep(shortOperationProgress, constraints.AuthorizationTrialsAfterFSOReset) }
            };
        }
    }
}
