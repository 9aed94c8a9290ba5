/*
 * Model that is initialized with a shared identifier, a drive container and
 * FsoModuleAndPackageData, and then exposes that data read-only.
 */
using System;
using Core.Lib.Interface;
using Core.Lib.ViewModel;

namespace FirmwareManager.FSO
{
    public interface IFsoUpdateModel : IDisposable
    {
        FsoModuleAndPackageData FsoModuleAndPackageData { get; }

        void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, FsoModuleAndPackageData data);
    }
}
