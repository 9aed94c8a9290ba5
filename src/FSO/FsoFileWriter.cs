/*
 * Writes a stream to a file on a drive's FSO module through the drive file system, retrying up to
 * a given number of trials and moving a shared progress counter as it goes. Write copies the
 * content into a memory stream once. For each trial it adds one progress unit, passes the base
 * class's UpdateProgress a message, a step time estimated from the file length and a fresh
 * cancellation token, and then calls DriveFileSystem.WriteFile. On success the counter ends
 * exactly progressIncrement above its starting value. After a failed trial or an exception it goes
 * back to that starting value.
 */
using Core.Interfaces;
using Core.Lib.Interface;
using Core.Lib.Streams;
using System;
using System.IO;
using System.Threading;

namespace FirmwareManager.FSO
{
    internal class FsoFileWriter : BaseFsoFileManager, IFsoFileWriter
    {
        /// <summary>
        /// These two constants are used only by EstimateFileWritingStepTime as the basis of a time
        /// estimate; the actual write does not split the stream into chunks of this size.
        /// </summary>
        private const int writeFileChunkSize = 113;  //bytes
        private const int writeOneChunkTimeInMs = 100;

        private readonly IStreamConverter streamConverter;

        public FsoFileWriter(
            ICustomLogger logger,
            IFsoFirmwareUploaderConstraints constraints,
            IDriveFileSystem driveFileSystem,
            ILocalizationProvider localizationProvider,
            IStreamConverter streamConverter) : base(logger, constraints, driveFileSystem, localizationProvider)
        {
            this.streamConverter = streamConverter;
        }

        public bool Write(int channel, int node, Stream content, string destinationFileName, int trials, int progressIncrement)
        {
            // Null, Stream.Null or zero-length content fails before any trial and leaves the
            // progress counter untouched.
            if (content == null || content == Stream.Null || content.Length == 0)
            {
                Logger.Error($"Content of '{destinationFileName}' is empty.");
                return false;
            }

            CancellationTokenSource tokenSource = null;
            // Baseline that a failed trial or an exception restores, and that a successful trial
            // adds progressIncrement to.
            var previousProgress = ProgressUpdater.CurrentProgress;

            try
            {
                using (var memoryStream = streamConverter.ToMemoryStream(content))
                {
                    // If trials is zero or negative the loop never runs, nothing is written and
                    // the method falls through to return false.
                    for (int actualTrialNbr = 1; actualTrialNbr <= trials; actualTrialNbr++)
                    {
                        // This unit covers starting the trial; the other progressIncrement - 1
                        // units go to UpdateWriteFileProgress below.
                        ProgressUpdater.CurrentProgress++;
                        tokenSource = new CancellationTokenSource();
                        Logger.Info($"Writing of '{destinationFileName}' to FSO module at {actualTrialNbr} trial is about to start.");

                        // With progressIncrement of 1 or less there are no intermediate updates,
                        // which also keeps totalProgress from being zero in
                        // EstimateFileWritingStepTime's division.
                        if (progressIncrement > 1)
                        {
                            UpdateWriteFileProgress(destinationFileName, progressIncrement - 1, memoryStream.Length, tokenSource.Token);
                        }

                        if (DriveFileSystem.WriteFile(memoryStream, Constraints.FileType, destinationFileName, channel, node, Constraints.DriveName))
                        {
                            // Cancels the token that this trial handed to UpdateProgress.
                            tokenSource.Cancel();
                            Logger.Info($"'{destinationFileName}' written to FSO module at {actualTrialNbr} trial.");
                            // Sets the counter to the exact target, however many intermediate
                            // steps were reached.
                            ProgressUpdater.CurrentProgress = previousProgress + progressIncrement;

                            string message = string.Format(LocalizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/WritingFileFinished"), destinationFileName);
                            ProgressUpdater.UpdateProgressMessage(message);
                            return true;
                        }

                        // Each trial creates its own token source, so the failed trial's one is
                        // cancelled here before the next trial replaces it.
                        tokenSource.Cancel();
                        Logger.Error($"Cannot write '{destinationFileName}' to FSO module. Trial {actualTrialNbr}.");
                        Thread.Sleep(Constraints.WaitTimeoutWhenWriteToFsoFail);
                        ProgressUpdater.CurrentProgress = previousProgress;
                    }
                }
            }
            catch (Exception e)
            {
                // tokenSource is still null if the exception came before the first trial started,
                // for example from ToMemoryStream.
                tokenSource?.Cancel();
                ProgressUpdater.CurrentProgress = previousProgress;
                Logger.Error($"{e.ToString()}");
                return false;
            }
            return false;
        }

        private static int EstimateFileWritingStepTime(long fileSize, int totalProgress)
        {
            // Whole chunks times the per-chunk time, divided evenly over the steps. For example,
            // 11300 bytes with totalProgress 4 gives 11300 / 113 = 100 chunks, 100 * 100 = 10000
            // ms, and 10000 / 4 = 2500 ms per step. Files under 113 bytes give 0 because of
            // integer division.
            return (int)(writeOneChunkTimeInMs * (fileSize / writeFileChunkSize) / totalProgress);
        }

        private void UpdateWriteFileProgress(string destinationFileName, int totalProgress, long fileLength, CancellationToken token)
        {
            string translation = string.Format(LocalizationProvider.GetTranslation("/FirmwareManager/FSO/Uploading/WritingFileInProgress"), destinationFileName);
            int estimatedWritingFileTimeInMs = EstimateFileWritingStepTime(fileLength, totalProgress);
            UpdateProgress(translation, totalProgress, estimatedWritingFileTimeInMs, token);
        }
    }
}
