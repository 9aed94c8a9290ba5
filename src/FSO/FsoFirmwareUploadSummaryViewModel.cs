/*
 * Holds the module type name and firmware version for the summary view. Configure fills both from
 * the uploaded firmware data, and each setter raises its own change notification.
 */
using Core.Lib.ViewModel;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Names the module type and the firmware version the update put on the module.
    /// </summary>
    internal class FsoFirmwareUploadSummaryViewModel : BaseViewModel, IFsoFirmwareUploadSummaryViewModel
    {
        private string firmwareType;
        private string firmwareVersion;

        public string FirmwareType
        {
            get => firmwareType;
            private set
            {
                firmwareType = value;
                NotifyPropertyChanged(nameof(FirmwareType));
            }
        }

        public string FirmwareVersion
        {
            get => firmwareVersion;
            private set
            {
                firmwareVersion = value;
                NotifyPropertyChanged(nameof(FirmwareVersion));
            }
        }

        public void Configure(FsoFirmwareToBeUploadedDTO fsoFirmwareUploaded)
        {
            // A null argument leaves both texts null. The setters have no equality check, so both
            // notify on every call.
            FirmwareType = fsoFirmwareUploaded?.FsoModuleType.GetName();
            FirmwareVersion = fsoFirmwareUploaded?.FirmwareVersion;
        }
    }
}
