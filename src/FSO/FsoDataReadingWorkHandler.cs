/*
 * Gathers FSO data for one drive and its update package, running ordered steps that share results
 * through private fields. Each step is a delegate paired with a progress weight, and RunOperations
 * runs the steps in order, stopping at the first result that is not Success. The reading steps run
 * in a fixed chain: the drive version gives the module type, the module type gives the package
 * path, and the path gives the package version. When the drive and package report the same SwVers,
 * a second list reads dyn files and sets isFsoWorkingCorrectly. FinishWork then packs the fields
 * into FsoModuleAndPackageData, and DoWork turns off drive reload messages only while it runs.
 */
namespace FirmwareManager.FSO
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Core.Common;
    using Core.Lib.Interface;

    using FirmwareManager.Common.WorkHandlers;

    /// <summary>
    /// Handler for FSO module data reading.
    /// </summary>
    /// <seealso cref="FirmwareManager.Common.WorkHandlers.IWorkHandler" />
    internal class FsoDataReadingWorkHandler : IWorkHandler, IDisposable
    {
        /// <summary>
        /// Each XPath constant is a key passed to LocalizationProvider.GetTranslation to get the
        /// progress message shown while its step runs.
        /// </summary>
        private const string ReadingPackageFileXPath = "FirmwareManager/FSO/ReadingInformation/ReadingPackageFile";

        private const string ReadingVersionXPath = "FirmwareManager/FSO/ReadingInformation/ReadingVersion";

        private const string RecognizingFSOTypeXPath = "FirmwareManager/FSO/ReadingInformation/RecognizingFSOType";

        private const string SearchingPackageFileXPath = "FirmwareManager/FSO/ReadingInformation/SearchingPackageFile";

        private const string VerificationInProgressEventXPath
            = "FirmwareManager/FSO/ReadingInformation/VerificationInProgress";

        private readonly IFsoFirmwareUploaderConstraints constraints;

        private readonly IUiDrive drive;

        private readonly IFsoFirmwareVersionProvider fsoFirmwareVersionProvider;

        private readonly IFsoModuleTypeDeducer fsoModuleTypeDeducer;

        private readonly IFsoUpdatePackagePathProvider fsoUpdatePackagePathProvider;

        private readonly IFsoWorkHandlerContext fsoWorkHandlerContext;

        /// <summary>
        /// Protected so that an overriding FinishWork in a subclass can show the same closing
        /// message.
        /// </summary>
        protected const string verificationFinishedXPath = "FirmwareManager/FSO/ReadingInformation/VerificationFinished";

        private readonly ICustomLogger logger;

        private readonly ISuppressibleDrive suppressibleDrive;

        /// <summary>
        /// Set by the first Dispose(bool) call, so later calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// The next fields are filled one by one as the steps run, and each step reads what the
        /// step before it wrote; they stay at their defaults until their step has run.
        /// </summary>
        private FsoModuleType driveFsoModuleType;

        private FsoFirmwareVersionCheckResult driveFsoVersion;

        private string fsoFirmwarePackagePath;

        private FsoFirmwareVersionCheckResult fsoPackageVersion;

        /// <summary>
        /// Set to true once all reading steps succeed, and FsoVerification may then overwrite it.
        /// </summary>
        private bool isFsoWorkingCorrectly;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsoDataReadingWorkHandler" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="fsoFirmwareVersionProvider">FSO firmware version provider.</param>
        /// <param name="fsoModuleTypeDeducer">FSO module type deducer.</param>
        /// <param name="fsoUpdatePackagePathProvider">FSO update package path provider.</param>
        /// <param name="localizationProvider">Translation provider.</param>
        /// <param name="fsoFirmwareUploaderProgressUpdater">FSO uploader progress updater.</param>
        /// <param name="fsoFirmwareUploadVerifier">FSO firmware upload verifier.</param>
        /// <param name="fsoWorkHandlerStepProvider">FSO operations that are shared between different work handlers.</param>
        /// <param name="constraints">Constraints.</param>
        /// <param name="fsoPackageReader">FSO package reader.</param>
        /// <param name="fsoWorkHandlerContext">FSO work handler context.</param>
        /// <param name="drive">Drive.</param>
        public FsoDataReadingWorkHandler(
            ICustomLogger logger,
            IFsoFirmwareVersionProvider fsoFirmwareVersionProvider,
            IFsoModuleTypeDeducer fsoModuleTypeDeducer,
            IFsoUpdatePackagePathProvider fsoUpdatePackagePathProvider,
            ILocalizationProvider localizationProvider,
            IFsoFirmwareUploaderProgressUpdater fsoFirmwareUploaderProgressUpdater,
            IFsoFirmwareUploadVerifier fsoFirmwareUploadVerifier,
            IFsoWorkHandlerStepProvider fsoWorkHandlerStepProvider,
            IFsoFirmwareUploaderConstraints constraints,
            IFsoPackageReader fsoPackageReader,
            IFsoWorkHandlerContext fsoWorkHandlerContext,
            IUiDrive drive)
        {
            this.logger = logger;
            this.fsoFirmwareVersionProvider = fsoFirmwareVersionProvider;
            this.fsoModuleTypeDeducer = fsoModuleTypeDeducer;
            this.fsoUpdatePackagePathProvider = fsoUpdatePackagePathProvider;
            this.FsoFirmwareUploadVerifier = fsoFirmwareUploadVerifier;
            this.LocalizationProvider = localizationProvider;
            this.FsoFirmwareUploaderProgressUpdater = fsoFirmwareUploaderProgressUpdater;
            this.drive = drive;
            this.constraints = constraints;
            this.WorkHandlerStepProvider = fsoWorkHandlerStepProvider;
            this.fsoWorkHandlerContext = fsoWorkHandlerContext;
            // The shared step provider gets the same drive, package reader, progress updater and
            // context, so its steps report progress through the same updater as this class; a null
            // provider skips this call.
            this.WorkHandlerStepProvider?.Initialize(drive, fsoPackageReader, fsoFirmwareUploaderProgressUpdater, fsoWorkHandlerContext);

            if (drive != null)
            {
                // Stays null when no drive is given, which is why DoWork checks it before each
                // use.
                this.suppressibleDrive = drive.GetSuppressibleDrive();
            }
        }

        /// <summary>
        /// Gets or sets the background worker.
        /// </summary> 
        public BackgroundWorker BackgroundWorker
        {
            // Has no storage of its own; the worker is kept on the progress updater, which uses it
            // for reporting.
            get => this.FsoFirmwareUploaderProgressUpdater.BackgroundWorker;
            set => this.FsoFirmwareUploaderProgressUpdater.BackgroundWorker = value;
        }

        /// <summary>
        /// Gets the FSO firmware uploader progress updater.
        /// </summary>
        protected IFsoFirmwareUploaderProgressUpdater FsoFirmwareUploaderProgressUpdater { get; private set; }

        /// <summary>
        /// Gets the FSO firmware upload verifier.
        /// </summary>
        protected IFsoFirmwareUploadVerifier FsoFirmwareUploadVerifier { get; private set; }

        /// <summary>
        /// Gets the translation provider.
        /// </summary>
        protected ILocalizationProvider LocalizationProvider { get; private set; }

        /// <summary>
        /// Gets WorkHandlerStepProvider.
        /// </summary>
        protected IFsoWorkHandlerStepProvider WorkHandlerStepProvider { get; private set; }

        /// <summary>
        /// True only when the drive has version data and both SwVers values are equal. For example,
        /// drive 0x01020300 and package 0x01020300 give true. If the package data is null, a value
        /// is compared with null and the result is false. If both are null, the equality holds but
        /// the second clause fails.
        /// </summary>
        private bool IsAdditionalVerificationNeeded => this.driveFsoVersion?.VersInfoData?.SwVers == this.fsoPackageVersion?.VersInfoData?.SwVers
            && this.driveFsoVersion?.VersInfoData != null;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary> 
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does the work.
        /// </summary>
        /// <returns>WorkHandlerResult.</returns>
        public WorkHandlerResult DoWork()
        {
            // The finally block turns reload messages back on after a normal return, an early
            // failed return or an exception.
            try
            {
                if (this.suppressibleDrive != null)
                {
                    this.suppressibleDrive.SupressReloadMessage = true;
                }

                // Each step's weight is taken from this budget, and the remainder goes to
                // FinishWork. The reading list uses 0+2+2+2+2, leaving 92. The verifying list then
                // uses 71 when no diagnose event is stored, leaving 21, or 24 when one is stored,
                // leaving 68.
                int totalProgress = 100;

                var operations = this.CreateReadingOperations();
                WorkHandlerResult workHandlerResult = this.RunOperations(operations, ref totalProgress);
                // A null result is also returned here, because its Status does not compare equal
                // to Success.
                if (workHandlerResult?.Status != ProgressState.Success)
                {
                    return workHandlerResult;
                }

                this.isFsoWorkingCorrectly = true;

                if (this.IsAdditionalVerificationNeeded)
                {
                    operations = this.CreateVerifyingOperations();
                    workHandlerResult = this.RunOperations(operations, ref totalProgress);
                    if (workHandlerResult?.Status != ProgressState.Success)
                    {
                        return workHandlerResult;
                    }
                }

                return this.FinishWork(totalProgress);
            }
            finally
            {
                if (this.suppressibleDrive != null)
                {
                    this.suppressibleDrive.SupressReloadMessage = false;
                }
            }
        }

        /// <summary>
        /// Disposing unmanaged objects.
        /// </summary>
        /// <param name="disposing">Is disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing branch releases the step provider; it then nulls the provider so
            // a second release cannot happen.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.WorkHandlerStepProvider != null)
                    {
                        this.WorkHandlerStepProvider.Dispose();
                        this.WorkHandlerStepProvider = null;
                    }
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Finishes the work.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <returns>WorkHandlerResult.</returns>
        protected virtual WorkHandlerResult FinishWork(int progress)
        {
            FsoModuleAndPackageData fsoModuleAndPackageData = this.GetModuleAndPackageData();

            // The reset step runs only when the verifier reports that no update is needed; it is
            // given the remaining progress budget, and its result is ignored.
            if (this.FsoFirmwareUploadVerifier.IsUpdateRequired(this.drive, fsoModuleAndPackageData) == false)
            {
                this.WorkHandlerStepProvider.FsoResetWorkerStep(progress);
            }

            var translatedText = this.LocalizationProvider.GetTranslation(
                FsoDataReadingWorkHandler.verificationFinishedXPath);
            this.FsoFirmwareUploaderProgressUpdater.FinishProgress(translatedText);

            // Always reports Success; whether the module works correctly is carried in the data
            // through isFsoWorkingCorrectly.
            return new WorkHandlerResult(ProgressState.Success, fsoModuleAndPackageData);
        }

        /// <summary>
        /// Builds a snapshot of the five step fields; any step that did not run leaves its default
        /// value here.
        /// </summary>
        protected FsoModuleAndPackageData GetModuleAndPackageData() =>
            new FsoModuleAndPackageData(
                this.driveFsoModuleType,
                this.driveFsoVersion,
                this.fsoFirmwarePackagePath,
                this.fsoPackageVersion,
                this.isFsoWorkingCorrectly);

        /// <summary>
        /// Each delegate receives its own weight, which the step adds to CurrentProgress. The list
        /// order matters because each read depends on a field written by the step before it.
        /// </summary>
        private List<(Func<int, WorkHandlerResult> operation, int progress)> CreateReadingOperations()
        {
            return new List<(Func<int, WorkHandlerResult> operation, int progress)>
                       {
                           (progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0),
                           (this.ReadDriveFsoVersion, 2),
                           (this.ReadDriveFsoModuleType, 2),
                           (this.ReadFsoFirmwarePackagePath, 2),
                           (this.ReadFsoPackageVersion, 2)
                       };
        }

        /// <summary>
        /// Connection checks have weight 0 and ignore their argument; they come between device
        /// steps, so a drive lost partway stops the list.
        /// </summary>
        private List<(Func<int, WorkHandlerResult> operation, int progress)> CreateVerifyingOperations()
        {
            var operations =
                new List<(Func<int, WorkHandlerResult> operation, int progress)>
                    {
                        (progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0)
                    };

            // Without a stored diagnose event, the event is fetched first, then the module is
            // reset and re-authorized, using the configured number of trials after an FSO reset.
            // Connection checks are placed around the reset and re-authorization steps.
            if (this.fsoWorkHandlerContext.LastDiagnoseEvent == null)
            {
                operations.Add((this.WorkHandlerStepProvider.UpdateLastFsoDiagnoseEventInContext, 15));

                operations.Add((this.WorkHandlerStepProvider.FsoResetWorkerStep, 25));
                operations.Add((progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0));
                operations.Add(
                    (progress => this.WorkHandlerStepProvider.AuthorizationWorkerStep(progress, this.constraints.AuthorizationTrialsAfterFSOReset), 5));
                operations.Add((progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0));
            }

            operations.Add((this.WorkHandlerStepProvider.ReadFsoDynFileFromFsoModule, 20));
            operations.Add((progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0));
            operations.Add((this.WorkHandlerStepProvider.ReadFsoDynFileFromFsoPackage, 2));
            // Runs only after both dyn file reads have succeeded.
            operations.Add((this.FsoVerification, 2));
            operations.Add((progress => this.WorkHandlerStepProvider.IsDriveConnected(), 0));

            return operations;
        }

        private WorkHandlerResult FsoVerification(int progress)
        {
            var translatedText = this.LocalizationProvider.GetTranslation(FsoDataReadingWorkHandler.VerificationInProgressEventXPath);
            // The weight is added before the message is updated, so the message appears with the
            // progress already advanced.
            this.FsoFirmwareUploaderProgressUpdater.CurrentProgress += progress;
            this.FsoFirmwareUploaderProgressUpdater.UpdateProgressMessage(translatedText);

            // A false result is stored but does not stop the list, because the step still returns
            // Success.
            this.isFsoWorkingCorrectly = this.FsoFirmwareUploadVerifier.IsFirmwareProperlyUploaded(this.fsoWorkHandlerContext, this.drive);

            // Relies on an implicit conversion from ProgressState to WorkHandlerResult.
            return ProgressState.Success;
        }

        private WorkHandlerResult ReadDriveFsoModuleType(int progress)
        {
            var translatedText = this.LocalizationProvider.GetTranslation(FsoDataReadingWorkHandler.RecognizingFSOTypeXPath);
            this.FsoFirmwareUploaderProgressUpdater.CurrentProgress += progress;
            this.FsoFirmwareUploaderProgressUpdater.UpdateProgressMessage(translatedText);

            // Runs after ReadDriveFsoVersion has succeeded, so driveFsoVersion is already set
            // here.
            this.driveFsoModuleType = this.fsoModuleTypeDeducer.Deduce(this.driveFsoVersion.VersInfoData);

            return ProgressState.Success;
        }

        private WorkHandlerResult ReadDriveFsoVersion(int progress)
        {
            var translatedText = this.LocalizationProvider.GetTranslation(FsoDataReadingWorkHandler.ReadingVersionXPath);
            this.FsoFirmwareUploaderProgressUpdater.CurrentProgress += progress;
            this.FsoFirmwareUploaderProgressUpdater.UpdateProgressMessage(translatedText);

            this.driveFsoVersion = this.fsoFirmwareVersionProvider.FetchVersionInfoData(this.drive);
            // A failed read is logged, and the provider's message becomes the failed result, which
            // ends RunOperations.
            if (!this.driveFsoVersion.Success)
            {
                this.logger.Error("Cannot read FSO module version.");
                return this.WorkHandlerStepProvider.ReturnFailedState(this.driveFsoVersion.Message);
            }

            return ProgressState.Success;
        }

        private WorkHandlerResult ReadFsoFirmwarePackagePath(int progress)
        {
            var translatedText = this.LocalizationProvider.GetTranslation(
                FsoDataReadingWorkHandler.SearchingPackageFileXPath);

            this.FsoFirmwareUploaderProgressUpdater.CurrentProgress += progress;
            this.FsoFirmwareUploaderProgressUpdater.UpdateProgressMessage(translatedText);

            // The package path comes from the module type deduced in the step before.
            this.fsoFirmwarePackagePath = this.fsoUpdatePackagePathProvider.GetPackageFilePath(this.driveFsoModuleType);

            return ProgressState.Success;
        }

        private WorkHandlerResult ReadFsoPackageVersion(int progress)
        {
            var translatedText = this.LocalizationProvider.GetTranslation(
                FsoDataReadingWorkHandler.ReadingPackageFileXPath);

            this.FsoFirmwareUploaderProgressUpdater.CurrentProgress += progress;
            this.FsoFirmwareUploaderProgressUpdater.UpdateProgressMessage(translatedText);

            // The result is stored without checking Success; a failed read leaves VersInfoData
            // null, which makes IsAdditionalVerificationNeeded false.
            this.fsoPackageVersion = this.fsoFirmwareVersionProvider.FetchVersionInfoData(this.fsoFirmwarePackagePath);

            return ProgressState.Success;
        }

        private WorkHandlerResult RunOperations(
            List<(Func<int, WorkHandlerResult> operation, int progress)> operations,
            ref int totalProgress)
        {
            // Null delegates are skipped, and an empty list yields Success.
            foreach (var operationTuple in operations)
            {
                if (operationTuple.operation != null)
                {
                    var operationProgress = operationTuple.progress;
                    // The weight is taken from the budget before the step runs, so a failing step
                    // has still used its share. Because totalProgress is passed by ref, the
                    // deduction carries over to the second RunOperations call.
                    totalProgress -= operationProgress;
                    var operationResult = operationTuple.operation(operationProgress);
                    if (operationResult?.Status != ProgressState.Success)
                    {
                        return operationResult;
                    }
                }
            }

            return ProgressState.Success;
        }
    }
}
