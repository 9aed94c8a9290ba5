/*
 * Gives the lowest supported drive firmware version for each FSO module type, plus the lowest and
 * the highest versions defined.
 */
using System;

namespace FirmwareManager.FSO
{
    public interface IFsoLowestSupportedDriveFirmwareVersions
    {
        Version GetHighestDefined();

        Version GetLowestDefined();

        Version GetVersion(FsoModuleType type);
    }
}
