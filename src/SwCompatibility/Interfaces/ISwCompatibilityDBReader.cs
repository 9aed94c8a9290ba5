/*
 * Queries the software compatibility database. It finds firmware by type and version, either the
 * first exact match or a matching-or-similar entry, and checks whether a firmware type is
 * registered. It also lists compatibility entries filtered by drive type, equipment group, name,
 * hardware revision and firmware; the reader is disposable.
 */
using System;
using System.Collections.Generic;
using FirmwareManager.SwCompatibility.DbModels;

namespace FirmwareManager.SwCompatibility.Interfaces
{
    public interface ISwCompatibilityDBReader : IDisposable
    {
        Firmware FindFirstFirmware(string type, Version version);

        Firmware FindFirstMatchingOrSimilarFirmware(string type, Version version);

        /// <summary>
        /// Here firmwareVersion is a string, while both Find methods take a System.Version.
        /// </summary>
        List<Compatibility> GetCompatibles(string driveType,
            EquipmentGroup equipmentType,
            string equipmentName,
            string hardwareRevision,
            string firmwareType,
            string firmwareVersion,
            bool includeSubtypes);

        bool IsFirmwareTypeRegistered(string type);
    }
}
