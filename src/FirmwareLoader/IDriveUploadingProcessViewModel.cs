using FirmwareManager.Common.Models;
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Drive upload view model; call InitializeProcess with the container and firmware before
    /// starting.
    /// </summary>
    public interface IDriveUploadingProcessViewModel : IUploadingProcessViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes the specified drive container.
        /// </summary>
        /// <param name="driveContainer">The drive container.</param>
        /// <param name="firmwareInfo">The firmware information.</param>
        void InitializeProcess(IDriveContainer driveContainer, FirmwareUploadInput firmwareInfo);
    }
}
