/*
 * Fixed values for the FSO upload, with each property returning a constant. FsoFileWriter passes
 * DriveName and FileType to every write and calls Thread.Sleep for WaitTimeoutWhenWriteToFsoFail
 * milliseconds after each failed write trial.
 */
namespace FirmwareManager.FSO
{
    internal class FsoFirmwareUploaderConstraints : IFsoFirmwareUploaderConstraints
    {
        public int AuthorizationTimeout => 10000;

        public int AuthorizationTrialsAfterFSOReset => 10;

        public int CheckConnectionTimeout => 1000;

        public string DriveName => "&1";

        public int FileType => 2;

        public int FsoVersWriteTrialsCount => 1;

        public int MaxMessagesCount => 100;

        public int ReadingDynDatEstimatedTimeInMs => 60000;

        public int ResetTrialsCount => 10;

        public int TimeoutAfterFsoReset => 120000;

        public int WaitForFsoUpdateInMs => 10000;

        public int WaitTimeoutAfterResetFsoFail => 50;

        public int WaitTimeoutWhenWriteToFsoFail => 500;

        public int WriteTrialsCount => 5;
    }
}
