#region Using Directives

using System.Collections.Generic;
using System.IO.Abstractions;
using Core.Lib.Interface;

#endregion

namespace FirmwareManager.FSO
{
	/// <summary>
	/// FSO update package path provider
	/// </summary>
	/// <seealso cref="IFsoUpdatePackagePathProvider" />
	public class FsoUpdatePackagePathProvider : IFsoUpdatePackagePathProvider
    {
        // fso firmware update folder
        protected internal const string fsoFirmwareUpdateFolder = "FsoFirmwareUpdate";

		// fso type and update package file name map
		private static readonly Dictionary<FsoModuleType, string> fsoTypeAndPackageFilenameMap =
			new Dictionary<FsoModuleType, string>()
			{
				{ FsoModuleType.Fso12, "FSO-12 Update Package.dat" },
				{ FsoModuleType.Fso21, "FSO-21 Update Package.dat" },
			};

		private readonly IApplicationFoldersProvider applicationFoldersProvider;
		private readonly IFileSystem fileSystem;
		private readonly ICustomLogger logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="FsoUpdatePackagePathProvider"/> class.
		/// </summary>
		/// <param name="fileSystem">The file system.</param>
		/// <param name="applicationFoldersProvider">The application folders provider.</param>
		/// <param name="logger">The logger.</param>
		public FsoUpdatePackagePathProvider(
			IFileSystem fileSystem,
			IApplicationFoldersProvider applicationFoldersProvider,
			ICustomLogger logger)
		{
			this.logger = logger;
			this.fileSystem = fileSystem;
			this.applicationFoldersProvider = applicationFoldersProvider;
		}

		/// <inheritdoc />
		public string GetPackageFilePath(FsoModuleType fsoType)
		{
			// Module types without an entry in the map get an empty path and a warning, not an
			// exception.
			if (!fsoTypeAndPackageFilenameMap.TryGetValue(fsoType, out string packageFilename))
			{
				logger.Warn($"Could not resolve FSO package file for type {fsoType}");
				return string.Empty;
			}

			return GetPackageFilePath(packageFilename);
		}

        #region Protected, Internal Methods

        /// <summary>
        /// Returns the full path only when the file exists under the FsoFirmwareUpdate folder in
        /// ComposerCommonApplicationData. An empty string means there is no usable package.
        /// </summary>
        protected internal string GetPackageFilePath(string packageFileName)
        {
            if (string.IsNullOrEmpty(packageFileName))
            {
                return string.Empty;
            }

            // Paths go through IFileSystem so they can be resolved without touching the real disk.
            var absolutePath = fileSystem.Path.Combine(applicationFoldersProvider.ComposerCommonApplicationData, fsoFirmwareUpdateFolder);
            // Combine the directory path with the file name
            var filePath = fileSystem.Path.Combine(absolutePath, packageFileName);

            // Check if the file exists
            if (fileSystem.File.Exists(filePath))
            {
                return filePath;
            }

            return string.Empty;
        }

        #endregion Protected, Internal Methods
    }
}
