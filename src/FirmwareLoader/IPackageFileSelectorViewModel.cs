/*
 * Package file selector view model that exposes title and description texts, is initialized with a
 * shared identifier, and can clear the chosen file path.
 */
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface IPackageFileSelectorViewModel : IDisposable
    {
        string PackageSelectionDescription { get; }

        string PackageSelectionTitle { get; }

        void ClearFilePath();

        void Initialize(Guid sharedViewModelIdentifer);
    }
}
