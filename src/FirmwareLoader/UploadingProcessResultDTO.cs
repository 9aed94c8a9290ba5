namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Outcome of an uploading process as the summary shows it.
    /// </summary>
    public class UploadingProcessResultDTO
    {
        public UploadingProcessResultDTO(UploadingProcessResult result, string firmwareVersion, string backupFilePath)
        {
            Result = result;
            FirmwareVersion = firmwareVersion;
            BackupFilePath = backupFilePath;
        }

        public string BackupFilePath { get; }

        public string FirmwareVersion { get; }

        public UploadingProcessResult Result { get; }
    }
}
