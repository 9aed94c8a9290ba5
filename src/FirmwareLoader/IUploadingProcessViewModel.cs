/*
 * Base for the uploading process view models: change notification, a running flag, and Initialize
 * with a shared view model identifier.
 */
using System.ComponentModel;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareLoader
{
    public interface IUploadingProcessViewModel : INotifyPropertyChanged
    {
        bool IsProcessRunning { get; }

        void Initialize(System.Guid sharedViewModelIdentifer);
    }
}
