/*
 * Supplies firmware upload input for FB14, either from a drive or as a memory stick package chosen
 * by a control board type string.
 */
using FirmwareManager.Common.Models;
using Core.Lib.BaseClass;
using Core.Lib.Interface;

namespace FirmwareManager.Common.Providers
{
    public interface IFb14SupportPackageProvider
    {
        FirmwareUploadInput GetFirmware(IUiDrive drive);

        FirmwareUploadInput GetMemoryStickPackage(string controlBoardType);
    }
}
