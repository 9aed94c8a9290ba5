using Core.Interfaces;
using Core.Lib.Interface;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// What the FSO file writer and reader share: the host's drive file system, the constraints
    /// and the progress updater handed over by Initialize.
    /// </summary>
    internal abstract class BaseFsoFileManager : IDisposable
    {
        protected BaseFsoFileManager(
            ICustomLogger logger,
            IFsoFirmwareUploaderConstraints constraints,
            IDriveFileSystem driveFileSystem,
            ILocalizationProvider localizationProvider)
        {
            Logger = logger;
            Constraints = constraints;
            DriveFileSystem = driveFileSystem;
            LocalizationProvider = localizationProvider;
        }

        protected IFsoFirmwareUploaderConstraints Constraints { get; }

        protected IDriveFileSystem DriveFileSystem { get; private set; }

        protected ILocalizationProvider LocalizationProvider { get; }

        protected ICustomLogger Logger { get; }

        protected IFsoFirmwareUploaderProgressUpdater ProgressUpdater { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Initialize(IFsoFirmwareUploaderProgressUpdater progressUpdater)
        {
            ProgressUpdater = progressUpdater;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && DriveFileSystem != null)
            {
                DriveFileSystem.Dispose();
                DriveFileSystem = null;
            }
        }

        /// <summary>
        /// Moves the progress on by one every stepTimeInMs, up to totalProgress steps, in the
        /// background while the caller transfers the file; the caller cancels it when done.
        /// </summary>
        protected void UpdateProgress(string message, int totalProgress, int stepTimeInMs, CancellationToken token)
        {
            Task.Run(() => ProgressUpdater.Wait(totalProgress, stepTimeInMs, message, token), token);
        }
    }
}
