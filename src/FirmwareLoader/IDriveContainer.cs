/*
 * Extends the device container for drives addressed by channel and node. AttachToDrive binds one
 * drive and Drive exposes it. Handlers can subscribe to changes in user authentication state the
 * same way as to connection changes.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using System;

namespace FirmwareManager.FirmwareLoader
{
    public interface IDriveContainer : IDeviceContainer
    {
        int Channel { get; }

        IUiDrive Drive { get; }

        bool IsUserAuthenticated { get; }

        void AttachToDrive(int channel, int node);

        void Subscribe(EventHandler<UserAuthenticationStateChangedEventArgs> eventHandler);

        void Unsubscribe(EventHandler<UserAuthenticationStateChangedEventArgs> eventHandler);
    }
}
