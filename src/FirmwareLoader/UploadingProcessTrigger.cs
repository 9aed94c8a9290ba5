namespace FirmwareManager.FirmwareLoader
{
    public enum UploadingProcessTrigger
    {
        /// <summary>
        ///     Sent when the upload process is started.
        /// </summary>
        Started,

        /// <summary>
        ///     Sent when the parameters backup is successfully finished.
        /// </summary>
        BackupCreated,

        /// <summary>
        ///     Sent when the firmware upload is successfully finished.
        /// </summary>
        FirmwareUploaded,

        /// <summary>
        ///     Sent when the drive is re-connected after upload sequence.
        /// </summary>
        VerificationSucceeded,

        /// <summary>
        /// Sent when the drive does not verify after the upload sequence.
        /// </summary>
        VerificationFailed,

        /// <summary>
        ///     Sent when the backup file is used for restoring parameters.
        /// </summary>
        ParametersRestored,

        /// <summary>
        ///     Sent when the parameters backup sequence fails.
        /// </summary>
        BackupFailed,

        /// <summary>
        ///     Sent when the firmware upload sequence fails.
        /// </summary>
        FirmwareUploadFailed,

        /// <summary>
        ///     Sent when the restore parameters sequence fails.
        /// </summary>
        ParametersRestoreFailed,

        /// <summary>
        ///     Sent when user chooses to continue with firmware upload when he wants backup but it is failed.
        /// </summary>
        DecidedToContinueWithoutBackup,

        /// <summary>
        ///     Sent when user chooses to cancel the firmware update when he wants backup but it is failed.
        /// </summary>
        DecidedToAbortTheUpdate,

        /// <summary>
        /// Sent as a last action of the upload process when user returns to the main view.
        /// </summary>
        Reset
    }
}
