namespace FirmwareManager.FSO
{
    /// <summary>
    /// Timeouts, trial counts and estimates used by the FSO uploader; the units are not stated
    /// except where a name ends in Ms.
    /// </summary>
    public interface IFsoFirmwareUploaderConstraints
    {
        int AuthorizationTimeout { get; }
        /// <summary>
        /// Number of authorization attempts made after an FSO reset.
        /// </summary>
        int AuthorizationTrialsAfterFSOReset { get; }
        int CheckConnectionTimeout { get; }

        /// <summary>
        /// Gets the name of the drive.
        /// </summary>
        /// <value>
        /// The name of the drive.
        /// </value>
        string DriveName { get; }

        int FileType { get; }

        /// <summary>
        /// Write attempts for FSO_VERS, kept separate from WriteTrialsCount.
        /// </summary>
        int FsoVersWriteTrialsCount { get; }

        /// <summary>
        /// Upper bound on the number of messages read.
        /// </summary>
        int MaxMessagesCount { get; }

        int ReadingDynDatEstimatedTimeInMs { get; }

        /// <summary>
        ///     The reset trials count.
        /// </summary>
        int ResetTrialsCount { get; }

        int TimeoutAfterFsoReset { get; }

        int WaitForFsoUpdateInMs { get; }

        int WaitTimeoutAfterResetFsoFail { get; }

        int WaitTimeoutWhenWriteToFsoFail { get; }

        /// <summary>
        ///     The write file trails.
        /// </summary>
        int WriteTrialsCount { get; }
    }
}
