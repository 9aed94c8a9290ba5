/*
 * Picks one drive from a list for an FSO update; the selector is disposable.
 */
using System;
using System.Collections.Generic;
using Core.Lib.Interface;

namespace FirmwareManager.FSO
{
    public interface IFsoUpdateDriveSelector : IDisposable
    {
        IUiDrive SelectDrive(List<IUiDrive> drives);
    }
}
