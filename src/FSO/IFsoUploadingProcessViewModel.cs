using System;
using System.ComponentModel;
using Core.Lib.Interface;
using Core.Lib.ViewModel;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Raises property changes, so bindings see changes to IsProcessRunning.
    /// </summary>
    public interface IFsoUploadingProcessViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the upload process is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if the upload process is running; otherwise, <c>false</c>.
        /// </value>
        bool IsProcessRunning { get; }

        /// <summary>
        /// Needs the shared context and the firmware DTO before the upload starts.
        /// </summary>
        void Initialize(System.Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, IFsoWorkHandlerContext fsoWorkHandlerContext, FsoFirmwareToBeUploadedDTO fsoFirmwareToBeUploadedDTO);
    }
}
