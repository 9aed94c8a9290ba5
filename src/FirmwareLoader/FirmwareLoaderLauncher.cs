/*
 * Opens firmware loader windows from a Tools menu command and keeps them in step with drive
 * connections. The command first offers drives already connected through the drive service. Only
 * when none are connected does it discover serial devices and open an offline loader for the
 * chosen one. FirmwareViewLoadedEvent decides whether the command is active; this class both
 * publishes and subscribes to it, so opening a loader or running discovery turns the command
 * inactive. After a user-started refresh of all drives, offline loader windows are closed and
 * reopened as online loaders for drives on the same COM port number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using FirmwareManager.Common.Events;
using FirmwareManager.Common.Providers;
using FirmwareManager.FirmwareUpload;
using Core.Lib;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UsageAnalytics;
using Core.Lib.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    internal class FirmwareLoaderLauncher : IFirmwareLoaderLauncher
    {
        private const string FirmwareLoaderDriveMenuEntry = "/FirmwareManager/FirmwareLoaderDriveMenuEntry";
        private const string FirmwareLoaderWindowTitle = "/FirmwareManager/FirmwareLoaderWindowTitle";

        private readonly IConnectedDrivesExplorer connectedDrivesExplorer;
        private readonly IDriveService driveService;
        private readonly IEventAggregator eventAggregator;

        private readonly IFirmwareUploadDriveSelector fwUploadDriveSelector;
        private readonly IGlobalInfo globalInfo;
        private readonly ICustomLogger logger;
        private readonly IMenuBar menuBar;
        private readonly ISerialDevicesSelector serialDevicesSelector;
        private readonly ISerialPortProvider serialPortProvider;
        private readonly IUsageAnalyticsCollector usageAnalyticsCollector;

        private bool disposedValue;

        /// <summary>
        /// Created only by Initialize, and only when a program type is set. While it is null,
        /// OnFirmwareViewLoaded does nothing.
        /// </summary>
        private DelegateCommand<object> launchFwUploadLoader;
        /// <summary>
        /// Stored by Initialize. It is used to open, find and close loader windows.
        /// </summary>
        private IWindowActivator windowActivator;

        public FirmwareLoaderLauncher(
            IGlobalInfo globalInfo,
            ICustomLogger logger,
            IMenuBar menuBar,
            IDriveService driveService,
            IEventAggregator eventAggregator,
            IConnectedDrivesExplorer connectedDrivesExplorer,
            IFirmwareUploadDriveSelector fwUploadDriveSelector,
            ISerialDevicesSelector serialDevicesSelector,
            ISerialPortProvider serialPortProvider,
            IUsageAnalyticsCollector usageAnalyticsCollector)
        {
            this.fwUploadDriveSelector = fwUploadDriveSelector;
            this.driveService = driveService;
            this.globalInfo = globalInfo;
            this.logger = logger;
            this.menuBar = menuBar;
            this.connectedDrivesExplorer = connectedDrivesExplorer;
            this.serialDevicesSelector = serialDevicesSelector;
            this.eventAggregator = eventAggregator;
            this.serialPortProvider = serialPortProvider;
            this.usageAnalyticsCollector = usageAnalyticsCollector;

            // Each subscription made here is undone in Dispose(bool).
            if (this.driveService != null)
            {
                driveService.RefreshAllDrivesFinished += DriveService_RefreshAllDrivesFinished;
            }

            if (this.eventAggregator != null)
            {
                logger.Debug("Subscribed to Drive FirmwareViewLoadedEvent");
                // The launcher listens to the same event it publishes, so its own
                // Disable/EnableDriveFirmwareLoaderMenu calls toggle the command through
                // OnFirmwareViewLoaded.
                eventAggregator.GetEvent<FirmwareViewLoadedEvent>().Subscribe(OnFirmwareViewLoaded);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public IList<IViewModel> GetActiveViewModels()
        {
            // Online loaders come first, then offline ones.
            return GetActiveFirmwareLoaderViewModels().OfType<IViewModel>().ToList();
        }

        public void Initialize(string moduleName, IWindowActivator activator)
        {
            windowActivator = activator;

            // With no program type, the command is never created and the menu entry is not added,
            // but the activator is still kept for window lookups.
            if (globalInfo.Program == ProgramType.None)
            {
                return;
            }

            launchFwUploadLoader = new DelegateCommand<object>(LaunchFirmwareLoader) { IsActive = true };
            // Calls to OnFirmwareViewLoaded before this point find launchFwUploadLoader null and
            // change nothing.
            menuBar.Add(moduleName, FirmwareLoaderDriveMenuEntry, launchFwUploadLoader, null, MenubarCategory.Tools, Helpers.MainWindow, "2626A63E-46C9-4278-9F79-06DF6B3DEB2A");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (driveService != null)
                    {
                        driveService.RefreshAllDrivesFinished -= DriveService_RefreshAllDrivesFinished;
                    }

                    // The injected drive selector is disposed along with the launcher.
                    if (fwUploadDriveSelector != null)
                    {
                        fwUploadDriveSelector.Dispose();
                    }

                    if (eventAggregator != null)
                    {
                        logger.Debug("UnSubscribed from Drive FirmwareViewLoadedEvent");
                        eventAggregator.GetEvent<FirmwareViewLoadedEvent>().Unsubscribe(OnFirmwareViewLoaded);
                    }
                }

                disposedValue = true;
            }
        }

        private void ActivateOnlineFirmwareLoader(IUiDrive drive, ComPort port)
        {
            string driveName = drive.Name;
            int channel = drive.Channel;
            int driveNode = drive.DriveNode;
            // Matching is by COM port. An online loader already on the same port is brought to the
            // front instead of a second window being opened, and the menu state is left unchanged.
            if (GetActiveOnlineFirmwareLoaderViewModels().Any(x => x.IsConnectedWith(port)))
            {
                logger.Debug($"Bringing online firmware loader to top - it is already opened for COM port: '{port.Name}'.");
                windowActivator.ActivateWindow<DriveFirmwareLoaderViewModel>(driveName, channel, driveNode, string.Empty);
                return;
            }

            windowActivator.ActivateWindow<DriveFirmwareLoaderViewModel>(
                driveName,
                channel,
                driveNode,
                FirmwareLoaderWindowTitle,
                (IViewModel viewModel, ref string translationKey) =>
                {
                    // Initializer run on the new view model. Only a FirmwareLoaderViewModel is
                    // initialized; any other type returns false.
                    if (!(viewModel is FirmwareLoaderViewModel firmwareLoaderViewModel))
                    {
                        return false;
                    }

                    firmwareLoaderViewModel.Initialize();
                    return true;
                },
                FirmwareLoaderWindowTitle);

            DisableDriveFirmwareLoaderMenu();
        }

        private void DisableDriveFirmwareLoaderMenu()
        {
            logger.Debug("Disabling Drive Firmware Loader Menu");
            // true marks the loader view as active, which OnFirmwareViewLoaded inverts to
            // deactivate the launch command.
            PublishFWUploadViewStateChangedEvent(true);
        }

        private void DriveService_RefreshAllDrivesFinished(object sender, RefreshAllDrivesFinishedEventArgs eventArgs)
        {
            // Null args and refreshes not started by the user are ignored. Only a user-started
            // refresh moves offline loaders online.
            if (eventArgs?.UserFired != true)
            {
                logger.Debug("Connection refresh was not fired by user.");
                return;
            }

            List<FirmwareLoaderViewModel> firmwareLoaderViewModels = GetActiveOfflineFirmwareLoaderViewModels();
            if (!firmwareLoaderViewModels.Any())
            {
                logger.Debug("No active offline view model was found.");
                return;
            }

            List<IUiDrive> connectedDrives = driveService.GetAllConnectedDrives();
            if (!connectedDrives.Any())
            {
                logger.Debug("No drive is online.");
                return;
            }

            foreach (FirmwareLoaderViewModel driveFirmwareLoader in firmwareLoaderViewModels)
            {
                // Port and state are captured before the window is closed. The window is closed in
                // every case, even when no online loader is reopened for it.
                ComPort driveComPort = driveFirmwareLoader.GetComPort();
                FirmwareLoaderState state = driveFirmwareLoader.State;
                logger.Debug($"Closing offline drive firmware loader window for COM port: '{driveComPort?.Name}'.");
                windowActivator.CloseWindow(driveFirmwareLoader);
                if (ComPort.IsNullOrInvalid(driveComPort))
                {
                    logger.Debug("Relaunching skipped - COM port of offline view model is not valid.");
                    continue;
                }

                // A loader that has reached its summary state is closed but not relaunched.
                if (state == FirmwareLoaderState.Summary)
                {
                    logger.Debug("Relaunching skipped - offline view model was in summary state.");
                    continue;
                }

                // Drives are matched on COM port number only. If several drives share that number,
                // the first in the service's list is used.
                IUiDrive findDrive = connectedDrives.FirstOrDefault(x => serialPortProvider.GetSerialPort(x).Number == driveComPort.Number);
                if (findDrive == null)
                {
                    logger.Debug($"Relaunching skipped - no online drive has COM port number: '{driveComPort.Number}'.");
                    continue;
                }

                ActivateOnlineFirmwareLoader(findDrive, driveComPort);
            }
        }

        private void EnableDriveFirmwareLoaderMenu()
        {
            logger.Debug("Enabling Drive Firmware Loader Menu");
            PublishFWUploadViewStateChangedEvent(false);
        }

        private List<FirmwareLoaderViewModel> GetActiveFirmwareLoaderViewModels()
        {
            List<FirmwareLoaderViewModel> firmwareLoaderViewModels = new List<FirmwareLoaderViewModel>();
            firmwareLoaderViewModels.AddRange(GetActiveOnlineFirmwareLoaderViewModels());
            firmwareLoaderViewModels.AddRange(GetActiveOfflineFirmwareLoaderViewModels());
            return firmwareLoaderViewModels;
        }

        private List<FirmwareLoaderViewModel> GetActiveOfflineFirmwareLoaderViewModels()
        {
            // Before Initialize there is no activator, so no loaders are reported.
            if (windowActivator == null)
            {
                return new List<FirmwareLoaderViewModel>();
            }

            List<FirmwareLoaderViewModel> firmwareLoaderViewModels = new List<FirmwareLoaderViewModel>();
            // Offline loaders are the serial-device kind, opened through discovery when no drive
            // was connected.
            firmwareLoaderViewModels.AddRange(windowActivator.GetViewModels<SerialDeviceFirmwareLoaderViewModel>());
            return firmwareLoaderViewModels;
        }

        private List<FirmwareLoaderViewModel> GetActiveOnlineFirmwareLoaderViewModels()
        {
            if (windowActivator == null)
            {
                return new List<FirmwareLoaderViewModel>();
            }

            List<FirmwareLoaderViewModel> firmwareLoaderViewModels = new List<FirmwareLoaderViewModel>();
            // Online loaders are the drive kind, opened for a drive taken from the drive service.
            firmwareLoaderViewModels.AddRange(windowActivator.GetViewModels<DriveFirmwareLoaderViewModel>());
            return firmwareLoaderViewModels;
        }

        private async void LaunchFirmwareLoader(object owner)
        {
            List<IUiDrive> connectedDrives = driveService.GetAllConnectedDrives();
            // A null or empty list from the drive service falls through to serial discovery.
            if (connectedDrives != null && connectedDrives.Count > 0)
            {
                (IUiDrive drive, ComPort port) = fwUploadDriveSelector.SelectDrive(connectedDrives, owner as Window);
                // If no drive is chosen in the selector, the command ends without opening
                // anything.
                if (drive == null)
                {
                    return;
                }

                // True when any channel has drives at more than one node. For example, nodes 1 and
                // 2 both on channel 3 give true, while drives on channels 1 and 2, each at node 1,
                // give false.
                bool isPanelBusConnection = connectedDrives
                    .GroupBy(p => p.Channel)
                    .Any(g => g.GroupBy(p => p.DriveNode).Count() > 1);

                OnFirmwareLoaderCommand(drive, port, isPanelBusConnection);
                return;
            }

            // The command is deactivated during discovery and selection. The finally block
            // reactivates it whether the user picks a device, cancels, or an exception escapes.
            DisableDriveFirmwareLoaderMenu();

            SerialPortDevice serialDevice;
            try
            {
                List<SerialPortDevice> connectedDevices = await connectedDrivesExplorer.DiscoverDrivesAsync();
                serialDevice = serialDevicesSelector.SelectDevice(connectedDevices, owner as Window);
            }
            catch (OperationCanceledException)
            {
                // Cancelling discovery ends the command with an info log rather than an error.
                logger.Info("Drives discovery canceled by user.");
                return;
            }
            finally
            {
                EnableDriveFirmwareLoaderMenu();
            }

            // An Empty result from the selector ends the command without opening a window.
            if (serialDevice == SerialPortDevice.Empty)
            {
                logger.Debug("No Drive found");
                return;
            }

            OnFirmwareLoaderCommand(serialDevice);
        }
        private void OnFirmwareLoaderCommand(IUiDrive drive, ComPort port, bool isPanelBusConnection = false)
        {
            ActivateOnlineFirmwareLoader(drive, port);
            // Usage analytics record the form, and whether the connection is a panel bus or USB.
            // The flag defaults to false, which is reported as USB.
            usageAnalyticsCollector.PublishFormData(nameof(FirmwareLoaderLauncher));
            usageAnalyticsCollector.PublishEventData("Drive selected", new Dictionary<string, string>
            {
                ["Connection type"] = isPanelBusConnection ? "Panel bus" : "USB"
            });
        }

        private void OnFirmwareLoaderCommand(SerialPortDevice device)
        {
            List<FirmwareLoaderViewModel> firmwareLoaderViewModels = GetActiveFirmwareLoaderViewModels();
            // Any loader already on this port, online or offline, blocks a new window. Only an
            // offline one is brought to the front, so a port held by an online loader leaves the
            // request doing nothing.
            if (firmwareLoaderViewModels.Any(x => x.IsConnectedWith(device.Port)))
            {
                if (firmwareLoaderViewModels.First(x => x.IsConnectedWith(device.Port)) is SerialDeviceFirmwareLoaderViewModel)
                {
                    windowActivator.ActivateWindow<SerialDeviceFirmwareLoaderViewModel>(device.Port.Name, FirmwareLoaderWindowTitle, true);
                }

                return;
            }

            windowActivator.ActivateWindow<SerialDeviceFirmwareLoaderViewModel>(
                device.Port.Name,
                FirmwareLoaderWindowTitle,
                true,
                (IViewModel viewModel, ref string translationKey) =>
                {
                    // AttachToDevice runs before Initialize on the new view model; a view model of
                    // any other type returns false.
                    if (!(viewModel is SerialDeviceFirmwareLoaderViewModel serialDeviceFirmwareLoader))
                    {
                        return false;
                    }

                    serialDeviceFirmwareLoader.AttachToDevice(device);
                    serialDeviceFirmwareLoader.Initialize();
                    return true;
                },
                FirmwareLoaderWindowTitle);

            // Unlike the online path, analytics here record only the form, with no connection
            // type.
            DisableDriveFirmwareLoaderMenu();
            usageAnalyticsCollector.PublishFormData(nameof(FirmwareLoaderLauncher));
        }

        private void OnFirmwareViewLoaded(ContentActiveEventArgs args)
        {
            if (args == null || launchFwUploadLoader == null)
            {
                return;
            }

            // Inverted: while a firmware view is reported active, the launch command is inactive,
            // and the reverse.
            launchFwUploadLoader.IsActive = !args.IsActive;
        }

        private void PublishFWUploadViewStateChangedEvent(bool isViewActive)
        {
            logger.Debug($"Publishing FirmwareViewLoadedEvent: '{isViewActive}'");
            eventAggregator.GetEvent<FirmwareViewLoadedEvent>().Publish(new ContentActiveEventArgs { IsActive = isViewActive });
        }
    }
}
