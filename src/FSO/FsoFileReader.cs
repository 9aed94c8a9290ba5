/*
 * Reads one file from the FSO module through IServer.ReadFile, together with a progress animation
 * that the base class's UpdateProgress runs until the cancellation token is cancelled. Once the
 * read returns or throws, the token is cancelled. Progress is then set to the value from before
 * the read plus the increment on success, or back to that value on failure.
 */
using Core.Interfaces;
using Core.Lib.Interface;
using System;
using System.Threading;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Reads a file of the FSO module through the host's server, animating progressIncrement steps
    /// over the expected reading time.
    /// </summary>
    internal class FsoFileReader : BaseFsoFileManager, IFsoFileReader
    {
        private readonly IServer server;

        public FsoFileReader(
            ICustomLogger logger,
            IFsoFirmwareUploaderConstraints constraints,
            IDriveFileSystem driveFileSystem,
            ILocalizationProvider localizationProvider,
            IServer server) : base(logger, constraints, driveFileSystem, localizationProvider)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns null when the file cannot be read; progress then goes back to where it was.
        /// </summary>
        public byte[] Read(int channel, int node, string fileName, int progressIncrement, int averageReadingTimeInMs)
        {
            // Captured first so the final progress is absolute and does not depend on how far the
            // animation got.
            var previousProgress = ProgressUpdater.CurrentProgress;
            var tokenSource = new CancellationTokenSource();

            try
            {
                Logger.Info($"Reading of '{fileName}' from FSO module is about to start.");
                if (progressIncrement > 0)
                {
                    string message = string.Format(LocalizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/ReadingFileInProgress"), fileName);
                    // The guard avoids dividing by zero. Example: an increment of 10 and 5000 ms
                    // give 500 ms per step; the integer division turns 50 ms over 100 steps into
                    // 0.
                    UpdateProgress(message, progressIncrement, averageReadingTimeInMs / progressIncrement, tokenSource.Token);
                }

                var result = server.ReadFile(channel, node, Constraints.DriveName, Constraints.FileType, fileName, out byte[] content);
                tokenSource.Cancel();
                // Any nonzero result is treated as failure, and content is ignored.
                if (result != 0)
                {
                    Logger.Error($"Cannot read '{fileName}' from FSO module.");
                    ProgressUpdater.CurrentProgress = previousProgress;
                    return null;
                }

                Logger.Info($"'{fileName}' read from FSO module.");
                // Example: 40 before the read with an increment of 10 gives exactly 50, whatever
                // the animation reached.
                ProgressUpdater.CurrentProgress = previousProgress + progressIncrement;
                return content;
            }
            catch (Exception e)
            {
                tokenSource.Cancel();
                ProgressUpdater.CurrentProgress = previousProgress;
                Logger.Error(e.ToString());
                return null;
            }
        }
    }
}
