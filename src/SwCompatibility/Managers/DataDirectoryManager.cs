/*
 * Expands the |DataDirectory| placeholder in connection strings to the module's folder and creates
 * that folder when it is first needed. For example, with a common data folder of C:\Data, "Data
 * Source=|DataDirectory|sw.db" becomes "Data Source=C:\Data\FirmwareManager\sw.db".
 */
using System.IO;
using Core.Lib.Interface;
using FirmwareManager.SwCompatibility.Interfaces;

namespace FirmwareManager.SwCompatibility.Managers
{
    /// <summary>The data directory is the module's folder in the host's common application data.</summary>
    public class DataDirectoryManager : IDataDirectoryManager
    {
        private const string DataDirectoryKeyword = "|DataDirectory|";
        private readonly IApplicationFoldersProvider applicationFoldersProvider;
        private string dataDirectory;

        public DataDirectoryManager(IApplicationFoldersProvider applicationFoldersProvider)
        {
            this.applicationFoldersProvider = applicationFoldersProvider;
        }

        public void Initialize()
        {
            this.dataDirectory = Path.Combine(this.applicationFoldersProvider.ComposerCommonApplicationData, "FirmwareManager");
            // CreateDirectory does nothing when the folder already exists, so running Initialize
            // again is harmless.
            Directory.CreateDirectory(this.dataDirectory);
        }

        public string Update(string connectionString)
        {
            // Null and strings without the placeholder are returned unchanged, and the folder is
            // not created for them.
            if (connectionString == null || !connectionString.Contains(DataDirectoryKeyword))
            {
                return connectionString;
            }

            if (this.dataDirectory == null)
            {
                this.Initialize();
            }

            // The separator is added here because the combined folder path has none at its end.
            return connectionString.Replace(DataDirectoryKeyword, this.dataDirectory + Path.DirectorySeparatorChar);
        }
    }
}
