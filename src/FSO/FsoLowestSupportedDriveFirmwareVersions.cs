using System;
using System.Linq;
using Core.Interfaces;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Reads the lowest drive firmware version per module type from the host settings, under
    /// "FsoLowestSupportedDriveFirmwareVersion." and the type's name. A type without a readable
    /// entry is not supported and gives null.
    /// </summary>
    internal class FsoLowestSupportedDriveFirmwareVersions : IFsoLowestSupportedDriveFirmwareVersions
    {
        private const string settingsKeyPrefix = "FsoLowestSupportedDriveFirmwareVersion.";

        private readonly IConfigurationSettingsProvider settingsProvider;

        public FsoLowestSupportedDriveFirmwareVersions(IConfigurationSettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider;
        }

        public Version GetHighestDefined()
        {
            return GetDefinedVersions().Max();
        }

        public Version GetLowestDefined()
        {
            return GetDefinedVersions().Min();
        }

        public Version GetVersion(FsoModuleType type)
        {
            return Version.TryParse(settingsProvider[settingsKeyPrefix + type], out Version version) ? version : null;
        }

        private Version[] GetDefinedVersions()
        {
            return Enum.GetValues(typeof(FsoModuleType)).Cast<FsoModuleType>().Select(GetVersion).Where(x => x != null).ToArray();
        }
    }
}
