/*
 * Gives the drive firmware version that an FSO module type requires. IsUpdateAllowed returns a
 * nullable bool, so callers must handle null as well as true and false.
 */
using System;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoUpdateCompatibilityProvider
    {
        Version GetRequiredDriveFWVersion(FsoModuleType fsoModuleType);

        bool? IsUpdateAllowed(IUiDrive drive, FsoModuleType fsoModuleType);
    }
}
