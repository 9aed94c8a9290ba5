/*
 * Builds unique backup file names under the FirmwareManager\Backups folder inside
 * applicationFoldersProvider.ComposerDocuments. The constructor resolves that folder and tries to
 * create it. A name combines the drive name, or a default, with a timestamp, and the file name
 * generator picks the next free name in the folder. The extension depends on BackupType, so
 * BackupType must be set before a name is requested.
 */
using Core.Lib.Files;
using Core.Lib.Interface;
using System;
using System.IO.Abstractions;

namespace FirmwareManager.Common.Providers
{
    internal class FirmwareManagerPathProvider : IFirmwareManagerPathProvider
    {
        private const string backupFolderPath = @"FirmwareManager\Backups";
        private const string defaultBackupName = "BackupData";
        private const uint filenameStartingIndex = 0;
        private const string separator = "_";
        private readonly string backupsFolder;

        // dependencies
        private readonly IFileNameGenerator fileNameGenerator;
        private readonly IFileSystem fileSystem;
        private readonly ICustomLogger logger;

        public FirmwareManagerPathProvider(ICustomLogger logger, IFileSystem fileSystem, IApplicationFoldersProvider applicationFoldersProvider, IFileNameGenerator fileNameGenerator)
        {
            this.logger = logger;
            this.fileSystem = fileSystem;
            this.fileNameGenerator = fileNameGenerator;

            backupsFolder = fileSystem.Path.Combine(applicationFoldersProvider.ComposerDocuments, backupFolderPath);
            CreateIfNotExist(backupsFolder);
        }

        public BackupType BackupType { get; set; }

        /// <summary>
        /// A null drive or an unnamed one uses BackupData. The stem is the name, an underscore and
        /// the local time in yyyy-MM-dd-HH-mm-ss format, so a drive named Axis gives Axis_ followed
        /// by that timestamp.
        /// </summary>
        public string GetBackupFileName(IUiDrive drive)
        {
            string baseFileName;
            if (drive == null || string.IsNullOrEmpty(drive.Name))
            {
                baseFileName = defaultBackupName;
            }
            else
            {
                baseFileName = drive.Name;
            }
            string fileNamePart = string.Join(separator, new string[] { baseFileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") });

            return GetBackupFileName(fileNamePart);
        }

        /// <summary>
        /// An empty stem falls back to BackupData. The generator receives the backups folder, the
        /// stem, the extension and the starting index 0, and returns the name it chooses.
        /// </summary>
        public string GetBackupFileName(string fileNamePart)
        {
            if (string.IsNullOrEmpty(fileNamePart))
            {
                fileNamePart = defaultBackupName;
            }

            return fileNameGenerator.GetNextAvailableFileName(backupsFolder, fileNamePart, GetTheExtensionBasedOnBackupType(), filenameStartingIndex);
        }

        /// <summary>
        /// Extensions are returned without a leading dot. Any unhandled BackupType value is logged
        /// and falls back to the parameters-backup extension.
        /// </summary>
        public string GetTheExtensionBasedOnBackupType()
        {
            switch (this.BackupType)
            {
                case BackupType.ParametersBackup:
                    return "dcparamsbak";

                case BackupType.SafetyBackup:
                    return "dcsafety";

                default:
                    logger.Debug("FirmwareManagerPathProvider.GetTheExtensionBasedOnBackupType - Backup type was not handled, default dcparamsbak have been chosen.");
                    return "dcparamsbak";
            }
        }

        /// <summary>
        /// Skips empty paths and folders that already exist. Any exception from creation is
        /// swallowed, so the constructor does not fail on a location it cannot write to.
        /// </summary>
        private void CreateIfNotExist(string path)
        {
            if (string.IsNullOrEmpty(path) || fileSystem.Directory.Exists(path))
            {
                return;
            }
            try
            {
                fileSystem.Directory.CreateDirectory(path);
            }
            catch
            {
                // don't handle anything
            }
        }
    }
}
