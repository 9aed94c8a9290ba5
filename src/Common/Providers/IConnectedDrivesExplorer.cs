/*
 * Contract for asynchronously discovering drives attached through serial ports.
 */
using Core.Lib.SerialPorts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FirmwareManager.Common.Providers
{
    public interface IConnectedDrivesExplorer
    {
        Task<List<SerialPortDevice>> DiscoverDrivesAsync();
    }
}
