/*
 * Shows the software sets of a package: Initialize takes a shared identifier, then Configure takes
 * the list.
 */
using Core.Lib.UnicosLoader.Models;
using System;
using System.Collections.Generic;

namespace FirmwareManager.FirmwareLoader
{
    public interface IPackageSoftwareSetsViewModel : IDisposable
    {
        void Configure(IList<SoftwareSetInfo> softwareSets);

        void Initialize(Guid sharedViewModelIdentifer);
    }
}
