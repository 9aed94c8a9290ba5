namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// AlreadyCreated lets a later step skip creating another backup.
    /// </summary>
    public enum BackupCreationDecision
    {
        /// <summary>
        /// Do not create parameters backup.
        /// </summary>
        /// <remarks>
        /// The user decided he doesn't want to have parameters backup created.
        /// </remarks>
        DoNotCreate,

        /// <summary>
        /// User decided to create parameters backup.
        /// </summary>
        Create,

        /// <summary>
        /// Parameters backup already created.
        /// </summary>
        AlreadyCreated
    }
}
