namespace FirmwareManager.SwCompatibility.Interfaces
{
    /// <summary>
    /// Resolves the data directory path used in database connection strings.
    /// </summary>
    public interface IDataDirectoryManager
    {
        /// <summary>
        /// Initializes this instance. This method directly retrieves the path to the data directory
        /// </summary>
        void Initialize();

        /// <summary>
        /// Updates the specified connection string. This method retrieves the path to the data directory, 
        /// or takes the path if DataDirectory keyword already exists.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>Connection string with updated data directory path</returns>
        string Update(string connectionString);
    }
}
