/*
 * Builds backup file names from either a drive or a name fragment, with the extension picked
 * according to the settable BackupType.
 */
using Core.Lib.Interface;
using FirmwareManager.Common.Providers;

namespace FirmwareManager.Common.Providers
{
    public interface IFirmwareManagerPathProvider
    {
        BackupType BackupType { get; set; }

        string GetBackupFileName(IUiDrive drive);

        string GetBackupFileName(string fileNamePart);

        string GetTheExtensionBasedOnBackupType();
    }
}
