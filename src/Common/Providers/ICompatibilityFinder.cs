/*
 * Contract for checking a firmware package against either a loader device container or a UI drive;
 * both return a CompatibilityCheckResult, and the finder itself is disposable.
 */
using FirmwareManager.Common.Models;
using FirmwareManager.FirmwareLoader;
using Core.Lib.Interface;
using Core.Lib.UnicosLoader.Models;
using System;

namespace FirmwareManager.Common.Providers
{
    public interface ICompatibilityFinder : IDisposable
    {
        CompatibilityCheckResult IsPackageCompatibleWithDevice(IDeviceContainer deviceContainer, LpPackageInfo package);

        CompatibilityCheckResult IsPackageCompatibleWithDrive(IUiDrive drive, LpPackageInfo package);
    }
}
