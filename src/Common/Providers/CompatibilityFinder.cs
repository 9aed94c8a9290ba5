/*
 * Decides whether a firmware package suits a drive or a loader device by running a fixed chain of
 * checks and stopping at the first one that yields a status. Both public entry points take the
 * kind, the control board type and version, and the system software string from their source, then
 * share IsPackageCompatible. Each check helper returns a nullable status, where null means
 * "continue", and CreateResult wraps the final status. Compatibility records come from the
 * software compatibility database reader, which is tried with progressively looser equipment keys
 * and, if needed, with a similar firmware found by the same reader. Dispose releases the reader
 * and clears the other dependencies.
 */
using FirmwareManager.Common.Models;
using FirmwareManager.SwCompatibility.DbModels;
using FirmwareManager.SwCompatibility.Interfaces;
using Core.Lib.Interface;
using Core.Lib.SwCompatibility.Interfaces;
using Core.Lib.UnicosLoader.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManager.Common.Providers
{
    internal class CompatibilityFinder : ICompatibilityFinder
    {
        private readonly ICustomLogger logger;
        /// <summary>
        /// Trailing characters treated as interchangeable in firmware names. Every pair is listed
        /// in both directions, so a name ending in 2 matches the same name ending in B, and a name
        /// ending in B matches the one ending in 2.
        /// </summary>
        private readonly Dictionary<char, char> equivalentFirmwareNamePostfixes = new Dictionary<char, char>
        {
            { '2', 'B' },
            { 'B', '2' },
            { '6', 'C' },
            { 'C', '6' },
        };
        private IControlBoardAndUnitNameConverter controlBoardAndUnitNameConverter;
        /// <summary>
        /// Guards Dispose so that the database reader is disposed only once, even if Dispose is
        /// called repeatedly.
        /// </summary>
        private bool disposedValue;
        private ISwCompatibilityDBReader swCompatibilityDBReader;
        private ISwVersionParser swVersionParser;

        public CompatibilityFinder(ICustomLogger logger, ISwCompatibilityDBReader swCompatibilityDBReader, ISwVersionParser swVersionParser, IControlBoardAndUnitNameConverter controlBoardAndUnitNameConverter)
        {
            this.logger = logger;
            this.swCompatibilityDBReader = swCompatibilityDBReader;
            this.swVersionParser = swVersionParser;
            this.controlBoardAndUnitNameConverter = controlBoardAndUnitNameConverter;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A null or disconnected device gives NoFirmwareDataOnDrive without any parsing or
        /// database access; otherwise the device's own properties feed the shared check.
        /// </summary>
        public CompatibilityCheckResult IsPackageCompatibleWithDevice(FirmwareLoader.IDeviceContainer deviceContainer, LpPackageInfo package)
        {
            if (deviceContainer == null || !deviceContainer.IsConnected)
            {
                logger.Debug($"Device is not initialized. Returns {CompatibilityCheckStatus.NoFirmwareDataOnDrive}");
                return new CompatibilityCheckResult(CompatibilityCheckStatus.NoFirmwareDataOnDrive, package);
            }
            return IsPackageCompatible(deviceContainer.Kind, deviceContainer.ControlBoardType, deviceContainer.ControlBoardVersion, deviceContainer.SystemSoftwareVersion, package);
        }

        /// <summary>
        /// Mirrors the device check but reads from DriveProperties; a null drive or null properties
        /// give NoFirmwareDataOnDrive.
        /// </summary>
        public CompatibilityCheckResult IsPackageCompatibleWithDrive(IUiDrive drive, LpPackageInfo package)
        {
            if (drive == null || drive.DriveProperties == null)
            {
                logger.Debug($"Drive is not initialized. Returns {CompatibilityCheckStatus.NoFirmwareDataOnDrive}");
                return new CompatibilityCheckResult(CompatibilityCheckStatus.NoFirmwareDataOnDrive, package);
            }
            return IsPackageCompatible(drive.DriveProperties.Kind, drive.DriveProperties.ControlBoardType, drive.DriveProperties.ControlBoardVersion, drive.DriveProperties.SystemSoftwareVersion, package);
        }

        /// <summary>
        /// Only the database reader is disposed; the parser and name converter references are just
        /// cleared. After disposal the check methods must not be called, because the dependencies
        /// they use are null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (swCompatibilityDBReader != null)
                    {
                        swCompatibilityDBReader.Dispose();
                        swCompatibilityDBReader = null;
                    }
                    swVersionParser = null;
                    controlBoardAndUnitNameConverter = null;
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// A null package is replaced by LpPackageInfo.Empty. Without a compatibility, the
        /// two-argument constructor stores Compatibility.Empty.
        /// </summary>
        private static CompatibilityCheckResult CreateResult(CompatibilityCheckStatus status, LpPackageInfo package, Compatibility compatibility = null)
        {
            if (compatibility == null)
            {
                return new CompatibilityCheckResult(status, package ?? LpPackageInfo.Empty);
            }

            return new CompatibilityCheckResult(status, compatibility, package ?? LpPackageInfo.Empty);
        }

        /// <summary>
        /// Returns Incompatible only when neither the package name nor its postfix-swapped form
        /// equals the drive name, ignoring case; null lets the chain continue. Example: package
        /// ABC2 against drive ABCB passes through the postfix table.
        /// </summary>
        private CompatibilityCheckStatus? AreFirmwareMatchByNamesOrEquivalentNames(string driveFirmwareName, string packageFirmwareName)
        {
            if (!string.Equals(packageFirmwareName, driveFirmwareName, StringComparison.OrdinalIgnoreCase))
            {
                string equivalentFirmwareName = GetEquivalentFirmwareName(packageFirmwareName);
                logger.Debug($"Firmware name does not match. Checking equivalent firmware name {equivalentFirmwareName}");
                if (!string.Equals(equivalentFirmwareName, driveFirmwareName, StringComparison.OrdinalIgnoreCase))
                {
                    logger.Debug($"Equivalent firmware name does not match. Returns {CompatibilityCheckStatus.Incompatible}");
                    return CompatibilityCheckStatus.Incompatible;
                }
            }
            return null;
        }

        /// <summary>
        /// Identical needs both a case-insensitive name match and equal versions. A pair that
        /// matched only through the postfix table counts as different here, so with equal versions
        /// it ends as Compatible.
        /// </summary>
        private CompatibilityCheckStatus? AreFirmwaresIdentical(string driveFirmwareName, Version driveFirmwareVersion, LpPackageInfo package)
        {
            if (string.Equals(package.FirmwareName, driveFirmwareName, StringComparison.OrdinalIgnoreCase) && driveFirmwareVersion == package.FirmwareVersion)
            {
                logger.Debug($"Drive firmware and package firmware are identical. Returns {CompatibilityCheckStatus.Identical}");
                return CompatibilityCheckStatus.Identical;
            }
            return null;
        }

        /// <summary>
        /// Prefers the database record whose firmware has the latest release date. With no record,
        /// a package that supports the drive kind and has exactly the drive's firmware name
        /// (ignoring case) still passes with Compatibility.Empty. Null means incompatible.
        /// </summary>
        private Compatibility FindCompatibility(string kind, string driveFirmwareName, string controlBoardType, string controlBoardVersion, LpPackageInfo package)
        {
            Compatibility compatibility = GetCompatibles(kind, controlBoardType, controlBoardVersion, package).OrderByDescending(x => x.Firmware.ReleaseDate).FirstOrDefault();
            if (compatibility != null)
            {
                return compatibility;
            }

            if (package.IsDriveTypeSupported(kind) && string.Equals(package.FirmwareName, driveFirmwareName, StringComparison.OrdinalIgnoreCase))
            {
                return Compatibility.Empty;
            }
            return null;
        }

        /// <summary>
        /// Looks up by the package's own firmware name and version first. If nothing matches, it
        /// asks the reader for a matching or similar firmware and retries with that firmware's type
        /// and version.
        /// </summary>
        private List<Compatibility> GetCompatibles(string kind, string controlBoardType, string controlBoardVersion, LpPackageInfo packageInfo)
        {
            List<Compatibility> compatibles = GetCompatibles(kind, controlBoardType, controlBoardVersion, packageInfo.FirmwareName, packageInfo.FirmwareVersion?.ToString());
            if (compatibles.Count == 0)
            {
                Firmware firmware = swCompatibilityDBReader.FindFirstMatchingOrSimilarFirmware(packageInfo.FirmwareName, packageInfo.FirmwareVersion);
                // Firmware.Empty signals that no similar firmware was found, so the empty first
                // result is returned.
                if (firmware != Firmware.Empty)
                {
                    return GetCompatibles(kind, controlBoardType, controlBoardVersion, firmware.Type, firmware.Version);
                }
            }
            return compatibles;
        }

        /// <summary>
        /// Tries four equipment keys from most to least specific: control board with version,
        /// control unit with version, then both again with string.Empty as the version. The first
        /// key that returns any records wins, and later keys are not queried.
        /// </summary>
        private List<Compatibility> GetCompatibles(string kind, string controlBoardType, string controlBoardVersion, string firmwareName, string firmwareVersion)
        {
            List<(EquipmentGroup equipmentGroup, string controlBoardType, string controlBoardVersion)> controlEquipmentGroup = new List<(EquipmentGroup equipmentGroup, string controlBoardType, string controlBoardVersion)>
            {
                (EquipmentGroup.ControlBoard, controlBoardType, controlBoardVersion),
                (EquipmentGroup.ControlUnit, controlBoardAndUnitNameConverter.ConvertToControlUnitName(controlBoardType), controlBoardVersion),
                (EquipmentGroup.ControlBoard, controlBoardType, string.Empty),
                (EquipmentGroup.ControlUnit, controlBoardAndUnitNameConverter.ConvertToControlUnitName(controlBoardType), string.Empty)
            };
            foreach ((EquipmentGroup equipmentGroup, string controlBoardType, string controlBoardVersion) item in controlEquipmentGroup)
            {
                List<Compatibility> compatibles = swCompatibilityDBReader.GetCompatibles(kind, item.equipmentGroup, item.controlBoardType, item.controlBoardVersion, firmwareName, firmwareVersion, true);
                if (compatibles.Count > 0)
                {
                    return compatibles;
                }
            }

            // Returns an empty list rather than null, so callers can test Count directly.
            return new List<Compatibility>();
        }

        /// <summary>
        /// Swaps the last character through the postfix table; blank names and names ending in an
        /// unmapped character come back unchanged. Example: ABC6 becomes ABCC, and ABCC becomes
        /// ABC6.
        /// </summary>
        private string GetEquivalentFirmwareName(string firmwareName)
        {
            if (string.IsNullOrWhiteSpace(firmwareName))
            {
                return firmwareName;
            }
            char postfix = firmwareName.Last();
            if (!equivalentFirmwareNamePostfixes.ContainsKey(postfix))
            {
                return firmwareName;
            }
            return $"{firmwareName.Remove(firmwareName.Length - 1, 1)}{equivalentFirmwareNamePostfixes[postfix]}";
        }

        /// <summary>
        /// Both the parsed version and the name must be present; if either is missing, the drive's
        /// firmware cannot be compared.
        /// </summary>
        private CompatibilityCheckStatus? IsFirmwareOnDriveValid(string driveFirmwareName, Version driveFirmwareVersion)
        {
            if (driveFirmwareVersion == null || string.IsNullOrWhiteSpace(driveFirmwareName))
            {
                logger.Debug($"Cannot read drive's firmware data. Returns {CompatibilityCheckStatus.NoFirmwareDataOnDrive}");
                return CompatibilityCheckStatus.NoFirmwareDataOnDrive;
            }
            return null;
        }

        /// <summary>
        /// The order matters: drive data, package metadata, name match, database lookup, then
        /// version comparison. PackageIsOlder is tested before Identical, and only these two and
        /// Compatible carry the found compatibility; earlier failures store Compatibility.Empty.
        /// </summary>
        private CompatibilityCheckResult IsPackageCompatible(string kind, string controlBoardType, string controlBoardVersion, string systemSoftwareVersion, LpPackageInfo package)
        {
            // The same system software string is parsed twice: once for the version and once for
            // the firmware type, which serves as the drive's firmware name.
            Version driveFirmwareVersion = swVersionParser.ParseVersion(systemSoftwareVersion);
            string driveFirmwareName = swVersionParser.ParseType(systemSoftwareVersion);
            logger.Debug($"Drive's firmware name: {driveFirmwareName} and version: {driveFirmwareVersion}.");
            CompatibilityCheckStatus? result = IsFirmwareOnDriveValid(driveFirmwareName, driveFirmwareVersion);
            if (result != null)
            {
                return CreateResult(result.Value, package);
            }
            result = IsPackageValid(package);
            if (result != null)
            {
                return CreateResult(result.Value, package);
            }
            logger.Debug($"Package's firmware name: {package.FirmwareName} and version: {package.FirmwareVersion}.");
            result = AreFirmwareMatchByNamesOrEquivalentNames(driveFirmwareName, package.FirmwareName);
            if (result != null)
            {
                return CreateResult(result.Value, package);
            }
            // Null here means there is neither a record nor the same-name fallback;
            // Compatibility.Empty means the fallback passed.
            Compatibility compatibility = FindCompatibility(kind, driveFirmwareName, controlBoardType, controlBoardVersion, package);
            if (compatibility == null)
            {
                logger.Debug($"Have not found compatibles. Returns {CompatibilityCheckStatus.Incompatible}");
                return CreateResult(CompatibilityCheckStatus.Incompatible, package);
            }
            result = IsPackageFirmwareOlder(driveFirmwareVersion, package);
            if (result != null)
            {
                return CreateResult(result.Value, package, compatibility);
            }
            result = AreFirmwaresIdentical(driveFirmwareName, driveFirmwareVersion, package);
            if (result != null)
            {
                return CreateResult(result.Value, package, compatibility);
            }
            logger.Debug($"Returns {CompatibilityCheckStatus.Compatible}");
            return CreateResult(CompatibilityCheckStatus.Compatible, package, compatibility);
        }

        /// <summary>
        /// Uses Version ordering, so a drive at 2.1 against a package at 2.0.5 gives
        /// PackageIsOlder; equal versions fall through to the Identical check.
        /// </summary>
        private CompatibilityCheckStatus? IsPackageFirmwareOlder(Version driveFirmwareVersion, LpPackageInfo package)
        {
            if (driveFirmwareVersion > package.FirmwareVersion)
            {
                logger.Debug($"Package's firmware is older than drive's firmware. Returns {CompatibilityCheckStatus.PackageIsOlder}");
                return CompatibilityCheckStatus.PackageIsOlder;
            }
            return null;
        }

        /// <summary>
        /// An invalid package and a package without a firmware name or version both give
        /// NoMetadataInPackage. IsValid runs first, so HasNameAndVersion is reached only for a
        /// package that passed it.
        /// </summary>
        private CompatibilityCheckStatus? IsPackageValid(LpPackageInfo package)
        {
            if (!LpPackageInfo.IsValid(package))
            {
                logger.Debug($"Package is not initialized. Returns {CompatibilityCheckStatus.NoMetadataInPackage}");
                return CompatibilityCheckStatus.NoMetadataInPackage;
            }
            if (!package.HasNameAndVersion())
            {
                logger.Debug($"Package does not contain name and version of firmware. Returns {CompatibilityCheckStatus.NoMetadataInPackage}");
                return CompatibilityCheckStatus.NoMetadataInPackage;
            }
            return null;
        }
    }
}
