/*
 * Supplies the single steps an FSO work handler chains together: connection and constraint checks,
 * authorization, FSO reset, reading the dyn file from module and package, reading messages,
 * writing files, rebooting and waiting. Initialize binds the drive, the package reader, the
 * progress updater and the shared context that the steps work on. Each step returns a
 * WorkHandlerResult, so the caller can stop at the first result that is not a success.
 */
using System;
using Core.Lib.Interface;
using FirmwareManager.Common.WorkHandlers;

namespace FirmwareManager.FSO
{
    public interface IFsoWorkHandlerStepProvider : IDisposable
    {
        int Channel { get; }

        int Node { get; }

        /// <summary>
        /// Authorization takes the progress share for this step and a number of trials.
        /// </summary>
        WorkHandlerResult AuthorizationWorkerStep(int operationProgress, int numberOfTrials);

        WorkHandlerResult CheckConstraints();

        WorkHandlerResult FsoResetWorkerStep(int operationProgress);

        void Initialize(IUiDrive drive, IFsoPackageReader fsoPackageReader,
            IFsoFirmwareUploaderProgressUpdater progressUpdater, IFsoWorkHandlerContext fsoWorkHandlerContext);

        WorkHandlerResult IsDriveConnected();

        WorkHandlerResult ReadFsoDynFileFromFsoModule(int operationProgress);

        WorkHandlerResult ReadFsoDynFileFromFsoPackage(int operationProgress);

        WorkHandlerResult ReadMessagesWorkerStep(int operationProgress);

        WorkHandlerResult RebootDriveWorkerStep(int operationProgress);

        WorkHandlerResult ReturnFailedState(string message);

        WorkHandlerResult UpdateLastFsoDiagnoseEventInContext(int operationProgress);

        WorkHandlerResult Wait(int estimatedProgress, int timeout, string message);

        /// <summary>
        /// Write steps take an FSO file name, a trial count and the progress share for writing; the
        /// second variant also involves a reboot.
        /// </summary>
        WorkHandlerResult WriteFile(string fsoFileName, int trials, int estimatedProgressForWriting);

        WorkHandlerResult WriteFileWithRebooting(string fsoFileName, int trials, int estimatedProgressForWriting);
    }
}
