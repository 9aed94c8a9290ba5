/*
 * Model that holds the selected firmware and its compatibility check result for a device
 * container; it is initialized with a shared view model identifier.
 */
using FirmwareManager.Common.Models;
using System;

namespace FirmwareManager.FirmwareLoader
{ 
    public interface IPackageSelectorModel : IDisposable
    {
        CompatibilityCheckResult Compatibility { get; }

        FirmwareUploadInput SelectedFirmware { get; }

        void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer);
    }
}
