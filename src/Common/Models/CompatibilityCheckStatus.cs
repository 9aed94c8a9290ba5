/*
 * Possible outcomes of checking a firmware package against a drive, with fixed numeric values.
 */
namespace FirmwareManager.Common.Models
{
    public enum CompatibilityCheckStatus
    {
        Compatible = 0,
        Identical = 1,
        Incompatible = 2,
        NoFirmwareDataOnDrive = 3,
        NoMetadataInPackage = 4,
        PackageIsOlder = 5
    }
}
