/*
 * Compares FSO module and package data to decide whether an update is needed and which update
 * information trigger applies, and verifies versions. After an upload, it uses the work handler
 * context to check whether the firmware reached the drive properly.
 */
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoFirmwareUploadVerifier
    {
        FsoUpdateInformationTrigger GetFsoUpdateInformation(IUiDrive drive, FsoModuleAndPackageData fsoModuleAndPackageData);
        bool IsFirmwareProperlyUploaded(IFsoWorkHandlerContext context, IUiDrive drive);

        bool IsUpdateRequired(IUiDrive drive, FsoModuleAndPackageData fsoModuleAndPackageData);

        FsoFirmwareVersionCheckResult Verify(FsoModuleAndPackageData fsoModuleAndPackageData);
    }
}
