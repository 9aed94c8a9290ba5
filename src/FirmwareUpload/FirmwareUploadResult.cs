/*
 * Holds the immutable outcome of a firmware upload, a success flag with a message and log file
 * path that the shorter constructors default to empty strings.
 */
namespace FirmwareManager.FirmwareUpload
{
    public class FirmwareUploadResult
    {
        public FirmwareUploadResult(bool success)
            : this(success, string.Empty)
        {
        }

        public FirmwareUploadResult(bool success, string message)
            : this(success, message, string.Empty)
        {
        }

        public FirmwareUploadResult(bool success, string message, string logFilePath)
        {
            Success = success;
            Message = message;
            LogFilePath = logFilePath;
        }

        /// <summary>
        /// Shared success instance with empty message and path; since the object has no setters it
        /// can be reused freely.
        /// </summary>
        public static FirmwareUploadResult Succeded => succeded;

        public string LogFilePath { get; }

        public string Message { get; }

        public bool Success { get; }

        private static readonly FirmwareUploadResult succeded = new FirmwareUploadResult(true);
    }
}
