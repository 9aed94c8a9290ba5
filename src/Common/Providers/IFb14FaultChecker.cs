/*
 * Checks whether FB14 is active on a drive and reads the drive's service pack status; the checker
 * is disposable.
 */
using System;
using Core.Lib.Events.ServicePack;
using Core.Lib.Interface;

namespace FirmwareManager.Common.Providers
{
    public interface IFb14FaultChecker : IDisposable
    {
        bool IsFb14Active(IUiDrive drive);

        ServicePackStatus ReadStatus(IUiDrive drive);
    }
}
