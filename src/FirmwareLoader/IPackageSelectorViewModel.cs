/*
 * Package selector view model, initialized with a shared identifier, a device container and
 * whether notes are shown.
 */
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface IPackageSelectorViewModel : IDisposable
    {
        void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer, bool showNotes);
    }
}
