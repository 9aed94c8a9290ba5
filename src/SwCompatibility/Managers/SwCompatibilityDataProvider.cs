/*
 * Reads the XML data embedded in the assembly and adds its drive types, equipment types,
 * equipments, firmwares and compatibilities to the given context without saving them. Each kind of
 * element is first turned into a dictionary of entities, keyed the way other elements refer to it,
 * so that later elements link to the same entity objects. A reference to a key that is absent from
 * the data throws KeyNotFoundException, and a duplicate key throws while its dictionary is built.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FirmwareManager.SwCompatibility.DbModels;
using FirmwareManager.SwCompatibility.Interfaces;

namespace FirmwareManager.SwCompatibility.Managers
{
    /// <summary>Fills a new store from the data file that ships with the module.</summary>
    public class SwCompatibilityDataProvider : IDbContextDataProvider<SwCompatibilityDbContext>
    {
        private const string DataResourceName = "FirmwareManager.SwCompatibility.Data.SwCompatibilityData.xml";

        public void Initialize(SwCompatibilityDbContext context)
        {
            XElement data;
            // GetManifestResourceStream gives null when no resource has this name, and
            // XElement.Load then fails, so the name must match the embedded file's.
            using (var stream = typeof(SwCompatibilityDataProvider).Assembly.GetManifestResourceStream(DataResourceName))
            {
                data = XElement.Load(stream);
            }

            var driveTypes = data.Elements("DriveType").ToDictionary(x => (string)x.Attribute("Name"), x => new DriveType { Name = (string)x.Attribute("Name") });
            // Parents are linked in a second pass, so a drive type may name a parent that appears
            // after it in the file.
            foreach (var element in data.Elements("DriveType").Where(x => x.Attribute("Parent") != null))
            {
                driveTypes[(string)element.Attribute("Name")].Parent = driveTypes[(string)element.Attribute("Parent")];
            }

            var equipmentTypes = data.Elements("EquipmentType").ToDictionary(x => (string)x.Attribute("Name"), x => new EquipmentType { Name = (string)x.Attribute("Name") });
            // Equipment is keyed by name and revision joined with a slash, so Name X with Revision
            // B gives "X/B". Compatibility elements rebuild that key from their Equipment and
            // Revision attributes.
            var equipments = data.Elements("Equipment").ToDictionary(
                x => (string)x.Attribute("Name") + "/" + (string)x.Attribute("Revision"),
                x => new Equipment { Name = (string)x.Attribute("Name"), Revision = (string)x.Attribute("Revision"), EquipmentType = equipmentTypes[(string)x.Attribute("Type")] });
            // Firmware is keyed by its type, a space and its version, and a Compatibility's
            // Firmware attribute must hold that whole text. ReleaseDate is parsed with the
            // invariant culture, and a missing one throws. A missing IsFB14Fixed gives null.
            var firmwares = data.Elements("Firmware").ToDictionary(
                x => (string)x.Attribute("Type") + " " + (string)x.Attribute("Version"),
                x => new Firmware
                {
                    Type = (string)x.Attribute("Type"),
                    Version = (string)x.Attribute("Version"),
                    ReleaseDate = DateTime.Parse((string)x.Attribute("ReleaseDate"), CultureInfo.InvariantCulture),
                    IsFB14Fixed = (bool?)x.Attribute("IsFB14Fixed")
                });

            context.DriveTypes.AddRange(driveTypes.Values);
            context.EquipmentTypes.AddRange(equipmentTypes.Values);
            context.Equipments.AddRange(equipments.Values);
            context.Firmwares.AddRange(firmwares.Values);
            context.Compatibilities.AddRange(data.Elements("Compatibility").Select(x => new Compatibility
            {
                DriveType = driveTypes[(string)x.Attribute("DriveType")],
                Equipment = equipments[(string)x.Attribute("Equipment") + "/" + (string)x.Attribute("Revision")],
                Firmware = firmwares[(string)x.Attribute("Firmware")]
            }));
        }
    }
}
