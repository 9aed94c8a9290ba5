namespace FirmwareManager.FSO
{
    using Core.Common;
    using Core.Lib.Interface;

    using FirmwareManager.Common.WorkHandlers;

    /// <summary>
    /// Handler for FSO firmware verification.
    /// </summary>
    /// <seealso cref="FirmwareManager.FSO.FsoDataReadingWorkHandler" />
    internal class FsoVerifierWorkHandler : FsoDataReadingWorkHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FsoVerifierWorkHandler" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="fsoFirmwareVersionProvider">The FSO firmware version provider.</param>
        /// <param name="fsoModuleTypeDeducer">The FSO module type deducer.</param>
        /// <param name="fsoUpdatePackagePathProvider">The FSO update package path provider.</param>
        /// <param name="localizationProvider">The translation provider.</param>
        /// <param name="fsoFirmwareUploaderProgressUpdater">The FSO uploader progress updater.</param>
        /// <param name="fsoFirmwareUploadVerifier">The FSO firmware upload verifier.</param>
        /// <param name="fsoWorkHandlerStepProvider">The FSO operations that are shared between different work handlers.</param>
        /// <param name="constraints">The constraints.</param>
        /// <param name="fsoPackageReader">The FSO package reader.</param>
        /// <param name="fsoWorkHandlerContext">The FSO work handler context.</param>
        /// <param name="drive">The drive.</param>
        public FsoVerifierWorkHandler(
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
          : base(logger, fsoFirmwareVersionProvider, fsoModuleTypeDeducer, fsoUpdatePackagePathProvider, localizationProvider, fsoFirmwareUploaderProgressUpdater, fsoFirmwareUploadVerifier, fsoWorkHandlerStepProvider, constraints, fsoPackageReader, fsoWorkHandlerContext, drive)
        {
        }

        /// <summary>
        /// Finishes the work.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <returns>WorkHandlerResult.</returns>
        protected override WorkHandlerResult FinishWork(int progress)
        {
            // Runs after the base handler's reading and optional verifying steps, so the module
            // and package data here reflect whatever those steps stored, including
            // isFsoWorkingCorrectly.
            FsoModuleAndPackageData fsoModuleAndPackageData = this.GetModuleAndPackageData();
            var verificationResult = this.FsoFirmwareUploadVerifier.Verify(fsoModuleAndPackageData);

            // Unlike the base FinishWork, the reset always runs here, whatever the verification
            // outcome, and it runs before the final progress message is shown.
            this.WorkHandlerStepProvider.FsoResetWorkerStep(progress);
            var translatedText = this.LocalizationProvider.GetTranslation(FsoDataReadingWorkHandler.verificationFinishedXPath);
            this.FsoFirmwareUploaderProgressUpdater.FinishProgress(translatedText);

            // A failed verification is reported as ProgressState.Failed, while the verification
            // result itself still travels with it so callers can show the details.
            return new WorkHandlerResult(
                verificationResult.Success ? ProgressState.Success : ProgressState.Failed,
                verificationResult);
        }
    }
}
