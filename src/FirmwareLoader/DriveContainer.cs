/*
 * Adapts a UI drive container to the firmware loader's device model. Attaching to a channel and
 * node is delegated to the wrapped container, and the drive's identity, versions, device-info
 * entries and serial port are then copied into the inherited DeviceContainer properties.
 * Connection and authentication state are read live from the wrapped drive, and event
 * subscriptions pass straight through to it. A PropertyChanged handler turns changes of the
 * wrapped Drive into OnDeviceChanged notifications. Detach and disposal reset the copied values to
 * their defaults.
 */
using System;
using Core.Lib.Interface;
using Core.Lib.Events;
using Core.Lib.SerialPorts;
using CoreViewModel = Core.Lib.ViewModel;
using Core.Lib;
using Core.Lib.BaseClass;

namespace FirmwareManager.FirmwareLoader
{
    internal class DriveContainer : DeviceContainer, IDriveContainer
    {
        /// <summary>
        /// Raw device-info code, cast to DevInfoCode in AttachToDrive to read the value stored as
        /// CustomizationPackVersion.
        /// </summary>
        private const int DRIVE_CUST_PACK_VER = 239;

        private readonly ISerialPortProvider serialPortProvider;

        private bool disposedValue;

        /// <summary>
        /// Not readonly because Dispose sets it to null. After that, the null-conditional reads
        /// elsewhere return false or null, or do nothing, instead of throwing.
        /// </summary>
        private CoreViewModel.IUiDriveContainer driveContainer;

        public DriveContainer(CoreViewModel.IUiDriveContainer driveContainer, ISerialPortProvider serialPortProvider)
        {
            this.driveContainer = driveContainer;
            this.serialPortProvider = serialPortProvider;
            // Removed only in Dispose, so the wrapped container holds a reference to this instance
            // until then.
            this.driveContainer.PropertyChanged += OnDriveContainer_PropertyChanged;
        }

        /// <summary>
        /// Copied from the drive in AttachToDrive and reset to 0 by SetDefaultValues. Unlike
        /// IsConnected, it is not read live.
        /// </summary>
        public int Channel { get; private set; }

        public IUiDrive Drive => driveContainer?.Drive;

        public override bool IsConnected => driveContainer?.Drive == null ? false  : driveContainer.Drive.IsConnected;

        public bool IsUserAuthenticated => driveContainer?.Drive == null ? false : driveContainer.Drive.IsUserAuthenticated;

        public void AttachToDrive(int channel, int node)
        {
            driveContainer.AttachToDrive(channel, node);
            // Values are copied only when the attach produced a drive with properties. Otherwise
            // SetDefaultValues runs, so a failed attach does not keep the Channel of an earlier
            // drive.
            if (driveContainer.Drive?.DriveProperties != null)
            {
                Channel = driveContainer.Drive.Channel;
                DriveNode = driveContainer.Drive.DriveNode;
                ControlBoardType = driveContainer.Drive.DriveProperties.ControlBoardType;
                ControlBoardVersion = driveContainer.Drive.DriveProperties.ControlBoardVersion;
                SystemSoftwareVersion = driveContainer.Drive.DriveProperties.SystemSoftwareVersion;
                Kind = driveContainer.Drive.DriveProperties.Kind;
                // A drive without a name is shown by its address.
                Name = driveContainer.Drive.Name ?? driveContainer.Drive.DriveAddress;
                // Device-info entries the drive does not return become empty strings rather than
                // null.
                SerialNumber = driveContainer.Drive.GetDeviceInfo(DevInfoCode.OS_PRODUCT_SERIAL_NUM)?.ValueString ?? string.Empty;
                ApplicationId = driveContainer.Drive.GetDeviceInfo(DevInfoCode.DINFO_SBL_APP_ID)?.ValueString ?? string.Empty;
                InternalApplicationId = driveContainer.Drive.GetDeviceInfo(DevInfoCode.DINFO_SBL_APP_ID_INT)?.ValueString ?? string.Empty;
                CustomizationPackVersion = driveContainer.Drive.GetDeviceInfo((DevInfoCode)DRIVE_CUST_PACK_VER)?.ValueString ?? string.Empty;
                ConnectionPort = serialPortProvider.GetSerialPort(driveContainer.Drive);
            }
            else
            {
                SetDefaultValues();
            }
        }

        public override void Detach()
        {
            driveContainer?.DetachDrive();
            SetDefaultValues();
        }

        public override void Subscribe(EventHandler<ConnectionChangedEventArgs> eventHandler)
            => driveContainer?.Subscribe(eventHandler);

        public void Subscribe(EventHandler<UserAuthenticationStateChangedEventArgs> eventHandler)
            => driveContainer?.Subscribe(eventHandler);

        public override void Unsubscribe(EventHandler<ConnectionChangedEventArgs> eventHandler)
            => driveContainer?.Unsubscribe(eventHandler);

        public void Unsubscribe(EventHandler<UserAuthenticationStateChangedEventArgs> eventHandler)
            => driveContainer?.Unsubscribe(eventHandler);

        protected override void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls release the wrapped container only once.
            // base.Dispose is still called every time.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (driveContainer != null)
                    {
                        // The handler is removed before Detach, so detaching does not notify
                        // subscribers of a device being disposed; Detach runs before the container
                        // is disposed, so the drive is released while the container is still usable.
                        driveContainer.PropertyChanged -= OnDriveContainer_PropertyChanged;
                        Detach();
                        driveContainer.Dispose();
                        driveContainer = null;
                    }
                }

                disposedValue = true;
            }

            base.Dispose(disposing);
        }

        protected override void SetDefaultValues()
        {
            // Channel is declared here rather than in the base, so it is reset here before the
            // base resets its own properties.
            Channel = 0;
            base.SetDefaultValues();
        }

        private void OnDriveContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the wrapped Drive itself counts as a device change. nameof yields
            // "Drive", so every other property notification is ignored.
            if (e.PropertyName != nameof(driveContainer.Drive))
            {
                return;
            }

            OnDeviceChanged();
        }
    }
}
