namespace FirmwareManager.FSO
{
    using System;
    using System.IO;
    using System.IO.Abstractions;

    using Core.Lib.Interface;

    /// <summary>
    /// Provider of FSO firmware version
    /// </summary>
    /// <seealso cref="FirmwareManager.FSO.IFsoFirmwareVersionProvider" />
    internal class FsoFirmwareVersionProvider : IFsoFirmwareVersionProvider
    {
        private const string FailedTranslationXpath = "/FirmwareManager/FSO/FirmwareVersionCheckingFailed";

        private readonly IFileSystem fileSystem;

        private readonly IFsoFirmwareUploaderConstraints fsoConstraints;

        private readonly IFsoPackageReader fsoPackageReader;

        private readonly IFsoVersionInformationFileParser fsoVersFileParser;

        private readonly ILocalizationProvider localizationProvider;

        private readonly ICustomLogger logger;

        private readonly IServer server;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsoFirmwareVersionProvider" /> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="localizationProvider">Translation provider.</param>
        /// <param name="fileSystem">File System.</param>
        /// <param name="server">Server.</param>
        /// <param name="fsoVersFileParser">FSO vers file parser.</param>
        /// <param name="fsoPackageReader">FSO package reader.</param>
        /// <param name="fsoConstraints">FSO constraints.</param>
        public FsoFirmwareVersionProvider(
            ICustomLogger logger,
            ILocalizationProvider localizationProvider,
            IFileSystem fileSystem,
            IServer server,
            IFsoVersionInformationFileParser fsoVersFileParser,
            IFsoPackageReader fsoPackageReader,
            IFsoFirmwareUploaderConstraints fsoConstraints)
        {
            this.localizationProvider = localizationProvider;
            this.fileSystem = fileSystem;
            this.server = server;
            this.fsoVersFileParser = fsoVersFileParser;
            this.fsoPackageReader = fsoPackageReader;
            this.fsoConstraints = fsoConstraints;
            this.logger = logger;
        }

        /// <summary>
        /// Fetches the FSO VERS information.
        /// </summary>
        /// <param name="drive">The drive</param>
        /// <returns>
        /// An IHandlerResult with the Success parameter set to false, in case of any failure (drive not detected,
        /// communication error, file read error, file invalid etc.), true otherwise.
        /// The FsoVersDataInfo object is not null in case of success reading of the VERS file.
        /// </returns>
        public FsoFirmwareVersionCheckResult FetchVersionInfoData(IUiDrive drive)
        {
            // Reading is refused unless the drive is present, connected and authenticated. The
            // same log text is used for all three cases.
            if (drive is null || !drive.IsConnected || !drive.IsUserAuthenticated)
            {
                this.logger.Warn("Unable to FetchVersInfoData - drive was null.");
                return new FsoFirmwareVersionCheckResult(false, this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            try
            {
                // Reads FSO_VERS.dat from the drive over its channel and node; a result other than
                // 0 counts as a failure.
                var result = this.server.ReadFile(
                    drive.Channel,
                    drive.DriveNode,
                    this.fsoConstraints.DriveName,
                    this.fsoConstraints.FileType,
                    FsoFileNames.FSOVERS,
                    out byte[] fileContent);

                if (result != 0)
                {
                    return this.LogWarningAndReturnFailureResult(drive);
                }

                // An empty read counts as a failed read, not a parse error, so it logs the read
                // warning.
                if (fileContent is null || fileContent.Length == 0)
                {
                    return this.LogWarningAndReturnFailureResult(drive);
                }

                var data = this.fsoVersFileParser.ParseFile(fileContent);
                if (data is null)
                {
                    this.logger.Warn("Error while parsing file 'FSO_VERS.dat' from drive " + FsoFirmwareVersionProvider.GetDriveAddressAndName(drive));
                    return new FsoFirmwareVersionCheckResult(false, this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
                }

                return new FsoFirmwareVersionCheckResult(true, this.localizationProvider.GetTranslation("/FirmwareManager/FSO/FirmwareVersionCheckingSuccess"), data);
            }
            catch (Exception e)
            {
                // Any exception while reading or parsing gives an ordinary failure result, so
                // callers only have to check Success.
                var result = this.LogWarningAndReturnFailureResult(drive);
                this.logger.Error(e.ToString());
                return result;
            }
        }

        /// <summary>
        /// Fetches the FSO VERS information from package file.
        /// </summary>
        /// <param name="firmwarePackagePath">The firmware package path.</param>
        /// <returns>
        /// An IHandlerResult with the Success parameter set to false, in case of any failure
        /// (drive not detected, communication error, file read error, file invalid etc.), true otherwise.
        /// The FsoVersDataInfo object is not null in case of success reading of the VERS file.
        /// </returns>
        public FsoFirmwareVersionCheckResult FetchVersionInfoData(string firmwarePackagePath)
        {
            // The reader is shared, so initializing it here points it at this package for later
            // readers of the same instance.
            this.fsoPackageReader.Initialize(firmwarePackagePath);
            if (!this.fsoPackageReader.IsInitialized)
            {
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            var stream = this.fsoPackageReader.GetContent(FsoFileNames.FSOVERS);
            // The reader's "not found" case is checked by reference against Stream.Null, not by
            // length.
            if (stream == Stream.Null)
            {
                this.logger.Warn("Unable to read FSO_VERS.dat");
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            FsoVersInfoData data = this.fsoVersFileParser.ParseFile(stream);
            if (data is null)
            {
                this.logger.Warn("Error while parsing file 'FSO_VERS.dat' from " + firmwarePackagePath);
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            return new FsoFirmwareVersionCheckResult(
                       true,
                       this.localizationProvider.GetTranslation("/FirmwareManager/FSO/FirmwareVersionCheckingSuccess"),
                       data);
        }

        /// <summary>
        /// Fetches the FSO VERS information from the given file path.
        /// </summary>
        /// <param name="versionFilePath">The path of the VERS file to read the version info from.</param>
        /// <returns>
        /// An IHandlerResult with the Success parameter set to false, in case of any failure (drive not detected,
        /// communication error, file read error, file invalid etc.), true otherwise.
        /// The FsoVersDataInfo object is not null in case of success reading of the VERS file.
        /// </returns>
        public FsoFirmwareVersionCheckResult FetchVersionInfoDataFromVersionFile(string versionFilePath)
        {
            if (string.IsNullOrWhiteSpace(versionFilePath))
            {
                this.logger.Warn("Unable to FetchVersInfoData - version file path was null or empty.");
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            if (!this.fileSystem.File.Exists(versionFilePath))
            {
                this.logger.Warn("Unable to FetchVersInfoData - " + versionFilePath + " doesn't exist.");
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            var data = this.fsoVersFileParser.ParseFile(versionFilePath);
            if (data is null)
            {
                this.logger.Warn("Error while parsing file 'FSO_VERS.dat' from " + versionFilePath);
                return new FsoFirmwareVersionCheckResult(
                           false,
                           this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
            }

            return new FsoFirmwareVersionCheckResult(
                       true,
                       this.localizationProvider.GetTranslation("/FirmwareManager/FSO/FirmwareVersionCheckingSuccess"),
                       data);
        }

        private static string GetDriveAddressAndName(IUiDrive drive)
        {
            if (drive is null)
            {
                return string.Empty;
            }

            // Formats the drive as "{channel}{node} name"; for example channel 1, node 3, name "X"
            // gives "{1}{3} X".
            return $"{{{drive.Channel}}}{{{drive.DriveNode}}} {drive.Name}";
        }

        private FsoFirmwareVersionCheckResult LogWarningAndReturnFailureResult(IUiDrive drive)
        {
            this.logger.Warn("Error while reading file 'FSO_VERS.dat' from drive " + FsoFirmwareVersionProvider.GetDriveAddressAndName(drive));
            return new FsoFirmwareVersionCheckResult(false, this.localizationProvider.GetTranslation(FsoFirmwareVersionProvider.FailedTranslationXpath));
        }
    }
}
