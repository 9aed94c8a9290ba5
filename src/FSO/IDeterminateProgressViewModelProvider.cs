using Core.Lib.Interface;
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Progress view models for FSO upload, verification and safety backup, with default estimates
    /// of 25, 5 and 1 minutes.
    /// </summary>
    public interface IDeterminateProgressViewModelProvider
    {
        /// <summary>
        /// Gets the fso firmware upload progress view model.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <param name="fsoPackageReader">The fso firmware reader.</param>
        /// <param name="fsoWorkHandlerContext">The fso work handler context.</param>
        /// <param name="progressNameXPath">The progress name x path.</param>
        /// <param name="estimatedTimeInMinutes">The estimated time in minutes.</param>
        /// <returns></returns>
        IDeterminateProgressViewModel GetFsoFirmwareUploadProgressViewModel(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext, string progressNameXPath, uint estimatedTimeInMinutes = 25);

        /// <summary>
        ///     Gets the fso verification progress view model.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <param name="fsoPackageReader">The fso firmware reader.</param>
        /// <param name="fsoWorkHandlerContext">The fso verification context.</param>
        /// <param name="progressNameXPath">The progress name x path.</param>
        /// <param name="estimatedTimeInMinutes">The estimated time in minutes.</param>
        /// <returns></returns>
        IDeterminateProgressViewModel GetFsoVerificationProgressViewModel(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext, string progressNameXPath, uint estimatedTimeInMinutes = 5);

        /// <summary>
        ///     Gets the safety backup progress view model.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <param name="backupFileName">Name of the backup file.</param>
        /// <param name="estimatedTimeInMinutes">The estimated time in minutes.</param>
        /// <returns></returns>
        IDeterminateProgressViewModel GetSafetyBackupProgressViewModel(IUiDrive drive, IBackupFileNameProvider backupFileName, uint estimatedTimeInMinutes = 1);
    }
}
