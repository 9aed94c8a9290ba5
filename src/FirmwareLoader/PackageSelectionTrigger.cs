/*
 * Triggers for the package selection states: selection and validation results, compatibility
 * outcomes such as Identical, OlderPackage or CustomizedDevice, and actions such as LoadPackage
 * and Clear.
 */
namespace FirmwareManager.FirmwareLoader
{
    public enum PackageSelectionTrigger
    {
        PackageSelected,

        PackageInvalid,

        PackageValid,

        Compatible,

        Identical,

        NoMetadataInPackage,

        OlderPackage,

        IncompatiblePackage,

        AcknowledgeCancelled,

        LoadPackage,

        StartUploadingRequested,

        ReturnedFromUploading,

        CustomizedDevice,

        Clear
    }
}
