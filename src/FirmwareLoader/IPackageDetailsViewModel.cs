/*
 * Package details view model: Initialize takes a shared identifier, then Configure applies package
 * info or SetInitialConfiguration is called.
 */
using Core.Lib.UnicosLoader.Models;
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface IPackageDetailsViewModel : IDisposable
    {
        void Configure(LpPackageInfo packageInfo);

        void Initialize(Guid sharedViewModelIdentifer);

        void SetInitialConfiguration();
    }
}
