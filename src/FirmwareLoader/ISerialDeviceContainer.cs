using Core.Lib.SerialPorts;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Binds the container to a serial port device.
    /// </summary>
    public interface ISerialDeviceContainer : IDeviceContainer
    {
        /// <summary>
        /// Attaches to device.
        /// </summary>
        /// <param name="device">The device.</param>
        void AttachToDevice(SerialPortDevice device);
    }
}
