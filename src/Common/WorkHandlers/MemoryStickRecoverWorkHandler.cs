/*
 * Builds a serial-device upload for one device found with FB14 active. The base upload gets the
 * device's port, the memory-stick package that the FB14 support package provider returns for the
 * device's control board, and its flag set to true.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Modules.DriveNavigation;
using Core.Properties;
using FirmwareManager.Common.Providers;
using FirmwareManager.FirmwareUpload;

namespace FirmwareManager.Common.WorkHandlers
{
    /// <summary>
    /// Recovers a device found with FB14 active: loads the memory-stick package of the device's
    /// control board on the device's port, as a serial-device upload.
    /// </summary>
    public class MemoryStickRecoverWorkHandler : SerialDeviceUploadWorkHandler
    {
        /// <summary>
        /// A null device passes a null port and a null board type to the package lookup, while a
        /// null package provider throws before the base constructor runs.
        /// </summary>
        public MemoryStickRecoverWorkHandler(
            IFb14SupportPackageProvider fb14SupportPackageProvider,
            ICoreSettings coreSettings,
            IFirmwareUploader firmwareUploader,
            ICustomLogger logger,
            ILocalizationProvider localizationProvider,
            IDriveNavigationManager driveNavigationManager,
            IConnectionManagementTimeouts firmwareUploaderTimeouts,
            IGlobalInfo globalInfo,
            ISerialPortProvider serialPortProvider,
            SerialPortDevice affectedDevice,
            string inProgressMessageXPath)
            : base(
                coreSettings,
                firmwareUploader,
                logger,
                localizationProvider,
                driveNavigationManager,
                firmwareUploaderTimeouts,
                globalInfo,
                serialPortProvider,
                affectedDevice?.Port,
                fb14SupportPackageProvider.GetMemoryStickPackage(affectedDevice?.ControlBoardType),
                true,
                inProgressMessageXPath)
        {
        }
    }
}
