/*
 * Answers firmware and compatibility questions from the compatibility store through one context,
 * which it opens from the factory on the first query and keeps until Dispose. The two Find methods
 * both go through FirmwaresOfType, which loads a type's firmwares newest release first and
 * compares their version text only after parsing it, so the first hit is the newest match. A miss
 * gives Firmware.Empty rather than null. GetCompatibles and IsFirmwareTypeRegistered query the
 * store directly and compare names without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FirmwareManager.SwCompatibility.DbModels;
using FirmwareManager.SwCompatibility.Interfaces;

namespace FirmwareManager.SwCompatibility.Managers
{
    /// <summary>
    /// Queries the compatibility store. It keeps its context until it is disposed, so that the
    /// lazily loaded parts of what it returned can still be read.
    /// </summary>
    public class SwCompatibilityDBReader : ISwCompatibilityDBReader
    {
        private readonly ISwCompatibilityDbContextFactory contextFactory;
        /// <summary>
        /// Held across calls so that entities already returned keep a live context for lazy
        /// loading; null means no context is open yet.
        /// </summary>
        private SwCompatibilityDbContext context;

        public SwCompatibilityDBReader(ISwCompatibilityDbContextFactory contextFactory)
        {
            this.contextFactory = contextFactory;
        }

        /// <summary>
        /// Opens the context on first use, so a reader that is queried again after Dispose opens a
        /// new context instead of failing.
        /// </summary>
        private SwCompatibilityDbContext Context => this.context ?? (this.context = this.contextFactory.Create());

        public void Dispose()
        {
            this.context?.Dispose();
            this.context = null;
        }

        public Firmware FindFirstFirmware(string type, Version version)
        {
            // Version text that does not parse becomes null and never equals a real version, but a
            // null version matches such entries, because Version's equality treats two nulls as
            // equal.
            return this.FirmwaresOfType(type).FirstOrDefault(x => ParseVersion(x.Version) == version) ?? Firmware.Empty;
        }

        public Firmware FindFirstMatchingOrSimilarFirmware(string type, Version version)
        {
            var firmware = this.FindFirstFirmware(type, version);
            // A null version stops here because the similar search reads its Major and Minor.
            // Example: asked for 2.3.4 when 2.3.1 and 2.4.0 are stored, no exact hit is found, and
            // the search returns 2.3.1.
            if (firmware != Firmware.Empty || version == null)
            {
                return firmware;
            }

            // Similar: the same type in the same major and minor version.
            return this.FirmwaresOfType(type).FirstOrDefault(x => ParseVersion(x.Version) is Version found && found.Major == version.Major && found.Minor == version.Minor) ?? Firmware.Empty;
        }

        public List<Compatibility> GetCompatibles(string driveType, EquipmentGroup equipmentType, string equipmentName, string hardwareRevision, string firmwareType, string firmwareVersion, bool includeSubtypes)
        {
            // The group is compared by the enum member's name, so it must equal the stored
            // EquipmentType name exactly.
            string group = equipmentType.ToString();
            // The name and firmware type are upper-cased once here and compared with ToUpper in
            // the query, so "abc" matches a stored "ABC". The firmware version, by contrast, must
            // match its text exactly.
            string name = equipmentName?.ToUpperInvariant();
            string type = firmwareType?.ToUpperInvariant();
            var query = this.Context.Compatibilities.Where(x =>
                x.Equipment.EquipmentType.Name == group
                && x.Equipment.Name.ToUpper() == name
                && x.Firmware.Type.ToUpper() == type
                && x.Firmware.Version == firmwareVersion
                && (x.DriveType.Name == driveType || (includeSubtypes && x.DriveType.Parent.Name == driveType)));
            // A null or empty revision adds no filter, so every revision of the equipment matches.
            if (!string.IsNullOrEmpty(hardwareRevision))
            {
                query = query.Where(x => x.Equipment.Revision == hardwareRevision);
            }

            return query.ToList();
        }

        public bool IsFirmwareTypeRegistered(string type)
        {
            string upperType = type?.ToUpperInvariant();
            return this.Context.Firmwares.Any(x => x.Type.ToUpper() == upperType);
        }

        /// <summary>
        /// Gives null instead of throwing for text that Version cannot parse, for example "1",
        /// which has only one component, or "v1.2".
        /// </summary>
        private static Version ParseVersion(string version) => Version.TryParse(version, out var parsed) ? parsed : null;

        private IEnumerable<Firmware> FirmwaresOfType(string type)
        {
            string upperType = type?.ToUpperInvariant();
            // ToList runs the query at once, so callers work on a loaded list. The latest
            // ReleaseDate comes first, and that order is what "first" means in the Find methods.
            return this.Context.Firmwares.Where(x => x.Type.ToUpper() == upperType).OrderByDescending(x => x.ReleaseDate).ToList();
        }
    }
}
