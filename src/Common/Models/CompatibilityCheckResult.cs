/*
 * Immutable outcome of a package compatibility check, pairing a status with the matched
 * compatibility record and the checked package.
 */
using FirmwareManager.SwCompatibility.DbModels;
using Core.Lib.UnicosLoader.Models;

namespace FirmwareManager.Common.Models
{
    public class CompatibilityCheckResult
    {
        /// <summary>
        /// Shared default result of Incompatible with an empty package; every caller of Empty
        /// receives this same instance.
        /// </summary>
        private static readonly CompatibilityCheckResult empty = new CompatibilityCheckResult(CompatibilityCheckStatus.Incompatible, LpPackageInfo.Empty);

        /// <summary>
        /// Used when no database record was matched; Compatibility.Empty is stored in place of a
        /// record.
        /// </summary>
        public CompatibilityCheckResult(CompatibilityCheckStatus status, LpPackageInfo packageInfo)
         : this(status, Compatibility.Empty, packageInfo)
        {
        }

        public CompatibilityCheckResult(CompatibilityCheckStatus status, Compatibility compatibility, LpPackageInfo packageInfo)
        {
            Status = status;
            Compatibility = compatibility;
            Package = packageInfo;
        }

        public static CompatibilityCheckResult Empty
        {
            get => empty;
        }

        public Compatibility Compatibility { get; }

        public Firmware Firmware
        {
            // The null check means that a result built with a null compatibility still returns
            // Firmware.Empty rather than throwing.
            get => Compatibility?.Firmware ?? Firmware.Empty;
        }

        public LpPackageInfo Package { get; }

        public CompatibilityCheckStatus Status { get; }
    }
}
