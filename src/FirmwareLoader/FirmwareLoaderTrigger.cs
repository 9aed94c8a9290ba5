namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Triggers of the firmware loader state machine.
    /// </summary>
    public enum FirmwareLoaderTrigger
    {
        /// <summary>
        ///     Sent when device information is reads successfully.
        /// </summary>
        DataReadingFinished,

        /// <summary>
        ///     Sent when package is loaded and compatibility acknowledged.
        /// </summary>
        LoadingPackageAccepted,

        /// <summary>
        ///     Sent when firmware upload process is finished or canceled.
        /// </summary>
        FirmwareUploadAborted,

        /// <summary>
        ///     Sent when firmware upload process is successfully finished.
        /// </summary>
        FirmwareUploadFinished
    }
}
