/*
 * Restores a drive from a backup file as a work item, with the drive identified by channel and
 * node. DoWork checks for a server and a non-empty file path, looks the drive up through the drive
 * service at call time, and requires it to be connected. Only then does it resolve a RestoreBackup
 * from the container and run the restore with the assigned BackgroundWorker. Each failed check
 * returns ProgressState.Error.
 */
using Core.Common;
using Core.Lib.Interface;
using Microsoft.Practices.Unity;
using System.ComponentModel;

namespace FirmwareManager.Common.WorkHandlers
{
    public class RestoreWorkHandler : IWorkHandler
    {
        private readonly int channel;
        private readonly IDriveService driveService;
        private readonly int node;
        private readonly string restoreFileNamePath;
        private readonly IUnityContainer unityContainer;
        private bool disposedValue;
        private IServer server;

        public RestoreWorkHandler(
            int channel,
            int node,
            string restoreFileNamePath,
            IServer server,
            IDriveService driveService,
            IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
            this.restoreFileNamePath = restoreFileNamePath;
            this.channel = channel;
            this.node = node;
            this.server = server;
            this.driveService = driveService;
        }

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

            if (string.IsNullOrEmpty(restoreFileNamePath))
            {
                return ProgressState.Error;
            }

            // The drive is fetched on each call rather than stored; a null drive service gives a
            // null drive and so Error.
            var drive = driveService?.GetDrive(channel, node);
            if (drive == null || !drive.IsConnected)
            {
                return ProgressState.Error;
            }

            // A new resolution on each call, so this handler keeps no RestoreBackup between runs.
            var restoreBackup = unityContainer.Resolve<RestoreBackup>();
            return restoreBackup.Restore(server, drive, restoreFileNamePath, BackgroundWorker);
        }

        /// <summary>
        /// Only server and the worker are cleared. After Dispose, DoWork returns Error at its first
        /// check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    server = null;
                    BackgroundWorker = null;
                }

                disposedValue = true;
            }
        }
    }
}
