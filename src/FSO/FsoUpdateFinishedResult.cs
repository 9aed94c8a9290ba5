namespace FirmwareManager.FSO
{
    /// <summary>
    /// The firmware the procedure was run for and whether it succeeded.
    /// </summary>
    public class FsoUpdateFinishedResult
    {
        public FsoUpdateFinishedResult(FsoFirmwareToBeUploadedDTO fsoFirmwareToBeUploaded, bool succeeded)
        {
            FsoFirmwareToBeUploaded = fsoFirmwareToBeUploaded;
            Succeeded = succeeded;
        }

        public FsoFirmwareToBeUploadedDTO FsoFirmwareToBeUploaded { get; }

        public bool Succeeded { get; }
    }
}
