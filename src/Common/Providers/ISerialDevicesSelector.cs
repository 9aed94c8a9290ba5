/*
 * Lets one serial port device be picked from a list, with a WPF Window passed as the owner.
 */
using System.Collections.Generic;
using System.Windows;
using Core.Lib.SerialPorts;

namespace FirmwareManager.Common.Providers
{
    public interface ISerialDevicesSelector
    {
        SerialPortDevice SelectDevice(List<SerialPortDevice> devices, Window owner);
    }
}
