/*
 * Lets a drive be picked from a list with a WPF window as owner, and returns a tuple of the drive
 * and a COM port.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using System;
using System.Collections.Generic;
using System.Windows;

namespace FirmwareManager.FirmwareUpload
{
    public interface IFirmwareUploadDriveSelector : IDisposable
    {
        (IUiDrive, ComPort) SelectDrive(List<IUiDrive> drives, Window owner);
    }
}
