// Stand-in for the host application's Core.Lib event types (event arguments and Prism events).
using System;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Core.Lib.Events
{
    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(string language)
        {
            this.Language = language;
        }

        public string Language { get; }
    }

    public enum ConnectionEventType
    {
        Connected,
        Disconnected
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool isConnected)
        {
            this.IsConnected = isConnected;
            this.EventType = isConnected ? ConnectionEventType.Connected : ConnectionEventType.Disconnected;
        }

        public bool IsConnected { get; }

        public ConnectionEventType EventType { get; }
    }

    public class UserAuthenticationStateChangedEventArgs : EventArgs
    {
        public UserAuthenticationStateChangedEventArgs(IDrive drive, bool isUserAuthenticated)
        {
            this.Drive = drive;
            this.IsUserAuthenticated = isUserAuthenticated;
        }

        public IDrive Drive { get; }

        public bool IsUserAuthenticated { get; }
    }

    public class DriveConnectionFailureEventArgs : EventArgs
    {
    }

    public class ContentActiveEventArgs : EventArgs
    {
        public bool IsActive { get; set; }
    }

    public class RefreshAllDrivesFinishedEventArgs : EventArgs
    {
        public bool UserFired { get; set; }
    }

    public class IdentifiableEventArgs : EventArgs
    {
        public IdentifiableEventArgs(Guid identifier)
        {
            this.Identifier = identifier;
        }

        public Guid Identifier { get; }
    }

    public class IdentifiableEventArgs<T> : IdentifiableEventArgs
    {
        public IdentifiableEventArgs(Guid identifier, T payload) : base(identifier)
        {
            this.Payload = payload;
        }

        public T Payload { get; }
    }

    public class DriveEventArgs : EventArgs
    {
        public DriveEventArgs(int channel, int node)
        {
            this.Channel = channel;
            this.Node = node;
        }

        public int Channel { get; }

        public int Node { get; }
    }

    public class WindowActivatedEvent : PubSubEvent<string>
    {
    }
}

namespace Core.Lib.Events.ServicePack
{
    public enum ServicePackStatus
    {
        Invalid,
        NotInstalled,
        InProgress,
        Installed,
        NotOnCustomDrive
    }

    public class ServicePackStatusEventArgs : EventArgs
    {
        public ServicePackStatusEventArgs(ServicePackStatus status, DriveEventArgs drive)
        {
            this.Status = status;
            this.Drive = drive;
        }

        public ServicePackStatus Status { get; }

        public DriveEventArgs Drive { get; }
    }

    public class ServicePackCheckStatusEvent : PubSubEvent<DriveEventArgs>
    {
    }

    public class ServicePackInstallationRequestEvent : PubSubEvent<DriveEventArgs>
    {
    }

    public class ServicePackStatusEvent : PubSubEvent<ServicePackStatusEventArgs>
    {
    }
}

namespace Core.Lib.Events.DriveRecovery
{
    public class DriveRecoveryRequestEventArgs : EventArgs
    {
        public DriveRecoveryRequestEventArgs(SerialPortDevice device)
        {
            this.Device = device;
        }

        public SerialPortDevice Device { get; }
    }

    public class DriveRecoveryRequestEvent : PubSubEvent<DriveRecoveryRequestEventArgs>
    {
    }
}
