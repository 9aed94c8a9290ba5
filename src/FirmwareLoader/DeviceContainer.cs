/*
 * Abstract base for device containers. It holds a device's identity and connection properties with
 * protected setters and offers a DeviceChanged event that subclasses raise through
 * OnDeviceChanged. Disposal runs once: it clears the event's subscribers, then calls the
 * subclass's Detach. Subscribing to connection changes does nothing unless a subclass overrides
 * it, and SetDefaultValues resets the identity properties to empty values.
 */
using System;
using Core.Lib.Events;
using Core.Lib.SerialPorts;

namespace FirmwareManager.FirmwareLoader
{
    internal abstract class DeviceContainer : IDeviceContainer
    {
        #region Fields

        private bool disposedValue;

        #endregion

        #region Constructors

        protected DeviceContainer()
        {
        }

        #endregion

        #region Events

        public event EventHandler DeviceChanged;

        #endregion

        #region Properties

        public string ApplicationId { get; protected set; }
        public string ControlBoardType { get; protected set; }
        public string ControlBoardVersion { get; protected set; }
        /// <summary>
        /// Starts as ComPort.Empty so the port is never null before a device is attached.
        /// </summary>
        public ComPort ConnectionPort { get; protected set; } = ComPort.Empty;
        public string CustomizationPackVersion { get; protected set; }
        public int DriveNode { get; protected set; }
        public string InternalApplicationId { get; protected set; }
        /// <summary>
        /// Virtual so that subclasses can compute the connection state instead of storing it.
        /// </summary>
        public virtual bool IsConnected { get; protected set; }
        public string Kind { get; protected set; }
        public string Name { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string SystemSoftwareVersion { get; protected set; }

        #endregion

        #region Methods

        public abstract void Detach();

        /// <summary>
        /// Only the disposing path is taken, since the base declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The default accepts the handler and ignores it; only subclasses that override this
        /// deliver connection changes.
        /// </summary>
        public virtual void Subscribe(EventHandler<ConnectionChangedEventArgs> eventHandler)
        {
            return;
        }

        public virtual void Unsubscribe(EventHandler<ConnectionChangedEventArgs> eventHandler)
        {
            return;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Subscribers are dropped before Detach, so any DeviceChanged raised during
                    // detaching reaches no one.
                    this.DeviceChanged = null;
                    this.Detach();
                }

                this.disposedValue = true;
            }
        }

        protected void OnDeviceChanged()
        {
            this.DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets the identity values to empty strings, a zero node and an empty port; IsConnected
        /// is not touched here.
        /// </summary>
        protected virtual void SetDefaultValues()
        {
            this.DriveNode = 0;
            this.ControlBoardType = string.Empty;
            this.ControlBoardVersion = string.Empty;
            this.SystemSoftwareVersion = string.Empty;
            this.Kind = string.Empty;
            this.Name = string.Empty;
            this.SerialNumber = string.Empty;
            this.ApplicationId = string.Empty;
            this.InternalApplicationId = string.Empty;
            this.CustomizationPackVersion = string.Empty;
            this.ConnectionPort = ComPort.Empty;
        }

        #endregion
    }
}
