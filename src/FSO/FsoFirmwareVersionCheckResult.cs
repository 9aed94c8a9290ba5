namespace FirmwareManager.FSO
{
    /// <summary>
    /// Outcome of reading an FSO_VERS.dat: success, a message for the user and, when read, the
    /// version data.
    /// </summary>
    public class FsoFirmwareVersionCheckResult
    {
        public FsoFirmwareVersionCheckResult(bool success, string message)
            : this(success, message, null)
        {
        }

        public FsoFirmwareVersionCheckResult(bool success, string message, FsoVersInfoData versInfoData)
        {
            Success = success;
            Message = message;
            VersInfoData = versInfoData;
        }

        public string Message { get; }

        public bool Success { get; }

        public FsoVersInfoData VersInfoData { get; }

        /// <summary>
        /// The software version text, which is what the upload DTO carries as firmware version.
        /// </summary>
        public override string ToString()
        {
            return VersInfoData?.SwVersString ?? string.Empty;
        }
    }
}
