/*
 * Checks the two FirmwareLoader device containers resolved from a TestHost. The drive container
 * attaches to channel 0, node 1 of host.Drive. It shows the drive's properties plus the serial
 * number and customization pack version taken from DeviceInfo, hands connection changes on to
 * subscribers, and resets on Detach. The serial device container describes a discovered
 * SerialPortDevice, and attaching SerialPortDevice.Empty acts as a detach. Both containers raise
 * DeviceChanged once on each attach and once on each detach.
 */
using System;
using System.Collections.Generic;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using FirmwareManager.FirmwareLoader;
using Xunit;

namespace FirmwareManager.Tests.FirmwareLoader
{
    public class DeviceContainerTests
    {
        [Fact]
        public void DriveContainerDescribesTheAttachedDriveAndPassesOnItsConnection()
        {
            using var host = new TestHost();
            host.Drive.DriveProperties = new DriveProperties { Kind = "DEMO", ControlBoardType = "ZCU-12", SystemSoftwareVersion = "FWA 2.71.0.0", ChannelAddress = "COM3" };
            host.Drive.DeviceInfo[DevInfoCode.OS_PRODUCT_SERIAL_NUM] = "1234";
            // The value stored under this code is expected back as CustomizationPackVersion below.
            host.Drive.DeviceInfo[(DevInfoCode)239] = "CP1";
            using var container = host.Resolve<IDriveContainer>();
            var changes = 0;
            var connection = new List<bool>();
            container.DeviceChanged += (s, e) => changes++;
            container.Subscribe(new EventHandler<ConnectionChangedEventArgs>((s, e) => connection.Add(e.IsConnected)));

            container.AttachToDrive(0, 1);

            // All six values are compared at once as a tuple: name, node, kind, serial number,
            // customization pack version and port name.
            Assert.Equal(("Drive1", 1, "DEMO", "1234", "CP1", "COM3"), (container.Name, container.DriveNode, container.Kind, container.SerialNumber, container.CustomizationPackVersion, container.ConnectionPort.Name));
            Assert.Equal(1, changes);
            // Disconnecting the drive must show at once in container.IsConnected, and reach the
            // subscriber as a single false.
            host.Drive.IsConnected = false;
            Assert.False(container.IsConnected);
            Assert.Equal(new[] { false }, connection);
            // Detach raises DeviceChanged a second time and clears the name and port, so
            // ComPort.Empty stands for no port.
            container.Detach();
            Assert.Equal((2, string.Empty, ComPort.Empty), (changes, container.Name, container.ConnectionPort));
        }

        [Fact]
        public void SerialDeviceContainerDescribesTheDiscoveredDevice()
        {
            using var host = new TestHost();
            using var container = host.Resolve<ISerialDeviceContainer>();
            var changes = 0;
            container.DeviceChanged += (s, e) => changes++;
            var device = new SerialPortDevice { Port = new ComPort("COM4"), DeviceType = "ACS380", SystemSoftware = "AMCS 2.1.0.0", ApplicationId = "A1" };

            container.AttachToDevice(device);

            Assert.True(container.IsConnected);
            Assert.Equal(("COM4", "ACS380", "AMCS 2.1.0.0", "A1", 1), (container.Name, container.Kind, container.SystemSoftwareVersion, container.ApplicationId, changes));
            Assert.Equal(device.Port, container.ConnectionPort);
            // The port is equal to the device's port but is a separate instance, so the container
            // keeps its own copy.
            Assert.NotSame(device.Port, container.ConnectionPort);
            // Attaching the empty device counts as a change, disconnects the container and clears
            // Kind.
            container.AttachToDevice(SerialPortDevice.Empty);
            Assert.False(container.IsConnected);
            Assert.Equal((string.Empty, 2), (container.Kind, changes));
        }
    }
}
