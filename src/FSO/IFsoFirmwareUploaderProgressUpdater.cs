using System.ComponentModel;
using System.Threading;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Progress sink for FSO steps; CurrentProgress accumulates the increments.
    /// </summary>
    public interface IFsoFirmwareUploaderProgressUpdater
    {
        BackgroundWorker BackgroundWorker { get; set; }
        int CurrentProgress { get; set; }

        void FinishProgress(string message);

        /// <summary>
        /// Updates the progress message.
        /// </summary>
        /// <param name="message">The message.</param>
        void UpdateProgressMessage(string message);

        /// <summary>
        /// Waits the specified progress count.
        /// </summary>
        /// <param name="progressCount">The progress count.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="message">The message.</param>
        /// <param name="token">The cancellation token.</param>
        void Wait(int progressCount, int timeout, string message, CancellationToken token);
    }
}
