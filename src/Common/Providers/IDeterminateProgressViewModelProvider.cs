/*
 * Declares factories for determinate progress view models that cover parameter backup, firmware
 * upload and backup restore. Each factory takes an estimated duration in minutes.
 */
using FirmwareManager.Common.Models;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using FirmwareManager.Common.Providers;

namespace FirmwareManager.Common.Providers
{
    public interface IDeterminateProgressViewModelProvider
    {
        /// <summary>
        /// Backup gets its file name from the passed provider rather than from a path, and defaults
        /// to an estimate of one minute.
        /// </summary>
        IDeterminateProgressViewModel GetBackupProgressViewModel(IUiDrive drive, IBackupFileNameProvider backupParameterFileNameProvider, uint estimatedTimeInMinutes = 1);

        /// <summary>
        /// The two upload overloads differ only in the target: a drive object here, and a bare COM
        /// port in the next one.
        /// </summary>
        IDeterminateProgressViewModel GetFirmwareUploadProgressViewModel(IUiDrive drive, FirmwareUploadInput firmwareInfo,
            string progressNameXPath,
            string inProgressMessageXPath, uint estimatedTimeInMinutes);

        IDeterminateProgressViewModel GetFirmwareUploadProgressViewModel(ComPort targetPort, FirmwareUploadInput firmwareInfo,
            string progressNameXPath,
            string inProgressMessageXPath, uint estimatedTimeInMinutes);

        /// <summary>
        /// Restore takes the backup file as a plain path and defaults to two minutes.
        /// </summary>
        IDeterminateProgressViewModel GetRestoreBackupProgressViewModel(IUiDrive drive, string pathToBackupFile, uint estimatedTimeInMinutes = 2);
    }
}
