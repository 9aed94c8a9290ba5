using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    ///     Upload process states.
    /// </summary>
    public enum UploadingProcessState
    {
        /// <summary>
        ///     The upload process is not running yet.
        /// </summary>
        [Description("NotStarted")] NotStarted,

        /// <summary>
        ///     The parameters backup process is running.
        /// </summary>
        [Description("CreatingBackup")] CreatingBackup,

        /// <summary>
        ///     User is reacting after the backup failed.
        /// </summary>
        [Description("PostBackupFailureDecision")]
        PostBackupFailureDecision,

        /// <summary>
        ///     The firmware upload is running.
        /// </summary>
        [Description("UploadingFirmware")] UploadingFirmware,

        /// <summary>
        ///     The backup file is being used to restore parameters.
        /// </summary>
        [Description("RestoringParameters")] RestoringParameters,

        /// <summary>
        ///     The drive reconnect after firmware upload is in progress.
        /// </summary>
        [Description("UploadVerification")] UploadVerification,

        /// <summary>
        ///     Any of the sequences failed during the process.
        /// </summary>
        [Description("Failed")] Failed,

        /// <summary>
        ///     The upload process results summary is displayed.
        /// </summary>
        [Description("Summary")] Summary
    }
}
