/*
 * Asynchronously discovers the serial port device on which FB14 is active; the explorer is
 * disposable.
 */
using System;
using System.Threading.Tasks;
using Core.Lib.SerialPorts;

namespace FirmwareManager.Common.Providers
{
    public interface IFB14DriveExplorer : IDisposable
    {
        Task<SerialPortDevice> DiscoverDriveWithFB14ActiveAsync();
    }
}
