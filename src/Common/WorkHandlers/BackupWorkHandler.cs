/*
 * Backs up the parameters of one connected drive into a zip file as a work item. DoWork checks for
 * a server, a connected drive, a file name provider, a parameter source and a non-empty target
 * path. It gets the parameter source from the server by the drive's channel and node, deletes any
 * file already at the target, and lets the backup creator write the zip while reporting through
 * the assigned BackgroundWorker. Each failed check returns ProgressState.Error.
 */
using Core.Backup;
using Core.Common;
using Core.Lib.Interface;
using FirmwareManager.Common.Providers;
using System.ComponentModel;
using System.IO.Abstractions;

namespace FirmwareManager.Common.WorkHandlers
{
    public class BackupWorkHandler : IWorkHandler
    {
        private bool disposedValue;
        private IBackupCreator backupCreator;
        private IBackupFileNameProvider backupParameterFileName;
        private IUiDrive drive;
        private IFileSystem fileSystem;
        private IServer server;

        public BackupWorkHandler(
            IUiDrive drive,
            IServer server,
            IBackupCreator backupCreator,
            IBackupFileNameProvider backupParameterFileName,
            IFileSystem fileSystem)
        {
            this.drive = drive;
            this.server = server;
            this.backupCreator = backupCreator;
            this.backupParameterFileName = backupParameterFileName;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Passed unchanged to the backup creator; nothing here checks it for null.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        public WorkHandlerResult DoWork()
        {
            if (server == null)
            {
                return ProgressState.Error;
            }

            if (drive == null || !drive.IsConnected)
            {
                return ProgressState.Error;
            }

            if (backupParameterFileName == null)
            {
                return ProgressState.Error;
            }

            var parameterSource = server.GetParameterSource(drive.Channel, drive.DriveNode);
            if (parameterSource == null)
            {
                return ProgressState.Error;
            }

            if (string.IsNullOrEmpty(backupParameterFileName.Path))
            {
                return ProgressState.Error;
            }

            // Deleting an existing file first means the backup creator starts with no file at that
            // path.
            if (fileSystem.File.Exists(backupParameterFileName.Path))
            {
                fileSystem.File.Delete(backupParameterFileName.Path);
            }

            return backupCreator.BackupParametersToZip(server, parameterSource, backupParameterFileName.Path, BackgroundWorker);
        }

        /// <summary>
        /// Only drive, server and the worker are cleared. After Dispose, DoWork returns Error at
        /// its first check because server is null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    drive = null;
                    server = null;
                    BackgroundWorker = null;
                }

                disposedValue = true;
            }
        }
    }
}
