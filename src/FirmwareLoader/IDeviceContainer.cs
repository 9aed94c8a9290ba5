/*
 * Wraps one device for the firmware loader, exposing identity and version strings, node, COM port
 * and connection state. It raises DeviceChanged and lets handlers subscribe to connection changes;
 * Detach releases the device.
 */
using System;
using Core.Lib.Events;
using Core.Lib.SerialPorts;

namespace FirmwareManager.FirmwareLoader
{
    public interface IDeviceContainer : IDisposable
    {
        event EventHandler DeviceChanged;

        string ApplicationId { get; }

        ComPort ConnectionPort { get; }

        string ControlBoardType { get; }

        string ControlBoardVersion { get; }

        string CustomizationPackVersion { get; }

        int DriveNode { get; }

        string InternalApplicationId { get; }

        bool IsConnected { get; }

        string Kind { get; }

        string Name { get; }

        string SerialNumber { get; }

        string SystemSoftwareVersion { get; }

        void Detach();

        /// <summary>
        /// Connection changes are subscribed through methods rather than an event, so each
        /// Subscribe should be paired with an Unsubscribe of the same handler.
        /// </summary>
        void Subscribe(EventHandler<ConnectionChangedEventArgs> eventHandler);

        void Unsubscribe(EventHandler<ConnectionChangedEventArgs> eventHandler);
    }
}
