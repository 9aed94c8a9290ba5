/*
 * Source of the firmware metadata, LoadingPackage or OnlineDrive; LoadingPackage is the default
 * value.
 */
namespace FirmwareManager.Common.Models
{
    public enum FirmwareMetadataSource
    {
        LoadingPackage,
        OnlineDrive,
    }
}
