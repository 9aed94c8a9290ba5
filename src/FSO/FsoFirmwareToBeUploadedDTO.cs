/*
 * Immutable carrier of the module type, the firmware version as text and the package path, which
 * FsoUpdateModel publishes when an FSO update is accepted.
 */
namespace FirmwareManager.FSO
{
    public class FsoFirmwareToBeUploadedDTO
    {
        public FsoFirmwareToBeUploadedDTO(FsoModuleType fsoModuleType, string firmwareVersion, string fsoFirmwarePackagePath)
        {
            FsoModuleType = fsoModuleType;
            FsoFirmwarePackagePath = fsoFirmwarePackagePath;
            FirmwareVersion = firmwareVersion;
        }

        public string FirmwareVersion { get; }

        public string FsoFirmwarePackagePath { get; }

        public FsoModuleType FsoModuleType { get; }
    }
}
