namespace FirmwareManager.FSO
{
    /// <summary>
    /// What the reading found: the module type, the module's and the package's versions, the
    /// package path and whether the module works correctly.
    /// </summary>
    public class FsoModuleAndPackageData
    {
        public static readonly FsoModuleAndPackageData Empty =
            new FsoModuleAndPackageData(FsoModuleType.UnknownOrNotSupported, null, string.Empty, null, false);

        public FsoModuleAndPackageData(
            FsoModuleType driveFsoModuleType,
            FsoFirmwareVersionCheckResult driveFsoVersion,
            string packagePath,
            FsoFirmwareVersionCheckResult packageVersion,
            bool isFsoWorkingCorrectly)
        {
            DriveFsoModuleType = driveFsoModuleType;
            DriveFsoVersion = driveFsoVersion;
            PackagePath = packagePath;
            PackageVersion = packageVersion;
            IsFsoWorkingCorrectly = isFsoWorkingCorrectly;
        }

        public FsoModuleType DriveFsoModuleType { get; }

        public FsoFirmwareVersionCheckResult DriveFsoVersion { get; }

        public bool IsFsoWorkingCorrectly { get; }

        public string PackagePath { get; }

        public FsoFirmwareVersionCheckResult PackageVersion { get; }
    }
}
