/*
 * Uploading process view model for serial devices; on top of the base Initialize,
 * InitializeProcess takes the serial device container and the firmware.
 */
using FirmwareManager.Common.Models;
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader
{
    public interface ISerialDeviceUploadingProcessViewModel : IUploadingProcessViewModel, INotifyPropertyChanged
    {
        void InitializeProcess(ISerialDeviceContainer deviceContainer, FirmwareUploadInput firmware);
    }
}
