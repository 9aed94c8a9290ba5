/*
 * Fills the shared DeviceContainer properties from a serial-port device found by discovery, rather
 * than from a connected drive. AttachToDevice treats null and SerialPortDevice.Empty alike as no
 * device. Both attach and Detach end with OnDeviceChanged, so listeners see every change,
 * connected or not.
 */
using Core.Lib.SerialPorts;

namespace FirmwareManager.FirmwareLoader
{
    internal class SerialDeviceContainer : DeviceContainer, ISerialDeviceContainer
    {
        /// <summary>
        /// Holds Empty rather than null after any attach or detach, because a null argument is
        /// replaced with Empty.
        /// </summary>
        private SerialPortDevice device = SerialPortDevice.Empty;

        public void AttachToDevice(SerialPortDevice device)
        {
            this.device = device;
            IsConnected = device != null && device != SerialPortDevice.Empty;

            if (IsConnected)
            {
                DriveNode = device.DeviceNode;
                ControlBoardType = device.ControlBoardType;
                ControlBoardVersion = string.Empty;
                SystemSoftwareVersion = device.SystemSoftware;
                Kind = device.DeviceType;
                // The port's display name becomes the container name; no separate device name is
                // read.
                Name = device.Port.DisplayName;
                SerialNumber = string.Empty;
                ApplicationId = device.ApplicationId;
                InternalApplicationId = device.InternalApplicationId;
                CustomizationPackVersion = device.CustomizationPackVersion;
                // The port is taken through Clone() rather than by storing the device's own Port
                // reference.
                ConnectionPort = device.Port.Clone();
            }
            else
            {
                this.device = SerialPortDevice.Empty;
                SetDefaultValues();
            }

            OnDeviceChanged();
        }

        public override void Detach()
        {
            try
            {
                device = SerialPortDevice.Empty;
                SetDefaultValues();
            }
            finally
            {
                // Listeners are notified even if resetting fields throws; IsConnected is cleared
                // before that notification.
                IsConnected = false;
                OnDeviceChanged();
            }
        }
    }
}
