/*
 * Finds the first drive that answers an FB14-specific scan, but only after the current drive
 * navigation connection has been closed. Discovery first runs Disconnect under a progress display.
 * Disconnect asks the navigation manager to disconnect, then blocks until the manager's
 * Disconnected event signals the shared AutoResetEvent through OnAfterDisconnect, or until the
 * configured timeout passes. Only when that wait succeeds does the base class scan the ports,
 * using the override that calls ScanForFb14, and keep the first non-empty device. Timeout,
 * cancellation and errors all come back as SerialPortDevice.Empty.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Modules.DriveNavigation;
using Core.Utils.Interfaces;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FirmwareManager.Common.Providers
{
    internal class FB14DriveExplorer : SerialDrivesExplorer, IFB14DriveExplorer
    {
        private IConnectionManagementTimeouts connectionManagementTimeouts;
        private bool disposedValue;
        private IDriveNavigationManager driveNavigationManager;
        /// <summary>
        /// Signalled by OnAfterDisconnect and waited on by Disconnect; an AutoResetEvent releases
        /// one wait per signal and then resets, so each Disconnected event satisfies a single
        /// disconnect wait.
        /// </summary>
        private AutoResetEvent disconnectionFinishedEvent = new AutoResetEvent(false);

        public FB14DriveExplorer(
            IConnectionManagementTimeouts connectionManagementTimeouts,
            IDriveNavigationManager driveNavigationManager,
            ICustomLogger logger,
            Core.Lib.Localization.LocalizationProvider localizationProvider,
            ISerialPortProvider serialPortProvider,
            IUnityContainer container,
            IActionWithProgressProvider actionWithProgressProvider)
            : base(logger, localizationProvider, serialPortProvider, container, actionWithProgressProvider)
        {
            this.connectionManagementTimeouts = connectionManagementTimeouts;
            this.driveNavigationManager = driveNavigationManager;

            // The handler stays attached for the object's life and is removed in Dispose. With no
            // manager, nothing is attached, and Disconnect later throws inside its try block, logs
            // and returns false.
            if (driveNavigationManager != null)
            {
                driveNavigationManager.Disconnected += this.OnAfterDisconnect;
            }
        }

        public async Task<SerialPortDevice> DiscoverDriveWithFB14ActiveAsync()
        {
            try
            {
                var disconnectionFinished = await this.ActionWithProgressProvider.ShowProgress(
                                                token => this.Disconnect(),
                                                this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Disconnecting"),
                                                this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Disconnecting"),
                                                false,
                                                false,
                                                false,
                                                false);

                // False means the disconnect timed out or threw, so the port scan is skipped
                // entirely.
                if (!disconnectionFinished)
                {
                    return SerialPortDevice.Empty;
                }

                return await this.ActionWithProgressProvider.ProgressWithCancellation(
                            token => this.ScanFirstDevice(token),
                            this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DiscoveringDrivesTitle"),
                            this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DiscoveringDriveWithFB14"));
            }
            catch (TaskCanceledException)
            {
                // Only TaskCanceledException counts as a quiet cancel here; any other exception,
                // including a plain OperationCanceledException, goes to the general handler below,
                // is logged and also gives Empty.
                return SerialPortDevice.Empty;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());
                return SerialPortDevice.Empty;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected internal bool Disconnect()
        {
            try
            {
                this.driveNavigationManager.Disconnect();

                // If Disconnected was raised before this wait began, the event is already
                // signalled and the wait returns true at once.
                if (!this.disconnectionFinishedEvent.WaitOne(this.connectionManagementTimeouts.DisconnectionTimeout))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The disposedValue flag is set only inside the managed branch, so a call with false
        /// changes nothing and a later Dispose(true) still releases everything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposedValue)
            {
                return;
            }

            if (disposing)
            {
                if (this.driveNavigationManager != null)
                {
                    // Unsubscribing stops the manager from holding a reference to this object and
                    // from calling OnAfterDisconnect on an event that is disposed just below.
                    this.driveNavigationManager.Disconnected -= this.OnAfterDisconnect;
                    this.driveNavigationManager = null;
                }

                if (this.disconnectionFinishedEvent != null)
                {
                    this.disconnectionFinishedEvent.Dispose();
                    this.disconnectionFinishedEvent = null;
                }

                this.connectionManagementTimeouts = null;
                this.disposedValue = true;
            }
        }

        protected override List<SerialPortDevice> ScanDevices(
            ISerialPortDeviceScanner scanner,
            List<ComPort> ports,
            CancellationToken token)
        {
            if (scanner == null || ports == null)
            {
                return new List<SerialPortDevice>();
            }

            return scanner.ScanForFb14(ports, token);
        }

        private void OnAfterDisconnect(object sender, EventArgs e)
        {
            this.disconnectionFinishedEvent.Set();
        }
    }
}
