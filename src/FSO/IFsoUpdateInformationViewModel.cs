/*
 * View model for FSO update information, initialized with a shared view model identifier, a drive
 * container and the module and package data.
 */
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using System;

namespace FirmwareManager.FSO
{
    public interface IFsoUpdateInformationViewModel : IDisposable
    {
        void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, FsoModuleAndPackageData data);
    }

}
