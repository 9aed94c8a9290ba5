namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// What a firmware metadata view shows: translation keys for its title and additional info, and
    /// the drive type and firmware version when the metadata is visible.
    /// </summary>
    public class MetadataConfiguration
    {
        public MetadataConfiguration(string additionalInfoXPath, string titleXPath)
            : this(additionalInfoXPath, null, null, false, titleXPath)
        {
        }

        public MetadataConfiguration(string additionalInfoXPath, string driveType, string firmwareVersion, bool isMetadataVisible, string titleXPath)
        {
            AdditionalInfoXPath = additionalInfoXPath;
            DriveType = driveType;
            FirmwareVersion = firmwareVersion;
            IsMetadataVisible = isMetadataVisible;
            TitleXPath = titleXPath;
        }

        public string AdditionalInfoXPath { get; }

        public string DriveType { get; }

        public string FirmwareVersion { get; }

        public bool IsMetadataVisible { get; }

        public string TitleXPath { get; }
    }
}
