using Core.Backup;
using Core.Lib.Interface;
using FirmwareManager.Common.Providers;
using System.IO.Abstractions;

namespace FirmwareManager.Common.WorkHandlers
{
    /// <summary>
    /// The safety backup: the parameter backup written at the path of a file-name provider set to
    /// BackupType.SafetyBackup.
    /// </summary>
    public class SafetyBackupWorkHandler : BackupWorkHandler
    {
        public SafetyBackupWorkHandler(
            IUiDrive drive,
            IServer server,
            IBackupCreator backupCreator,
            IBackupFileNameProvider backupParameterFileName,
            IFileSystem fileSystem)
            : base(drive, server, backupCreator, backupParameterFileName, fileSystem)
        {
        }
    }
}
