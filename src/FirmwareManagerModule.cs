/*
 * Connects drive events to two windows: a fault fixing window, keyed by drive name, channel and
 * node, and a single drive recovery window. The constructor stores the injected services and
 * subscribes to window-activated and service pack events. Initialize resolves the explorer, fault
 * checker and navigation manager, and starts both firmware loader launchers. It then tries fault
 * fixing for the active drive and, if an FB14 drive is connected, drive recovery. The two windows
 * feed each other: a failed service pack upload closes fault fixing and tries recovery, and a
 * successful recovery opens fault fixing for the active drive. Dispose undoes every subscription.
 */
namespace FirmwareManager
{
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Unity;
    using Core.Common;
    using Core.Lib.BaseClass;
    using Core.Lib.Events.DriveRecovery;
    using Core.Lib.Events.ServicePack;
    using Core.Lib.Interface;
    using Core.Lib.SerialPorts;
    using Core.Modules.DriveNavigation;
    using Core.Services;
    using Core.Utils;
    using FirmwareManager.Common.Providers;
    using FirmwareManager.DriveRecoveryUserInterface.ViewModels;
    using FirmwareManager.FaultFixingUserInterface.ViewModels;
    using FirmwareManager.FirmwareLoader;
    using FirmwareManager.FSO;
    using Microsoft.Practices.Prism.PubSubEvents;
    using Core.Lib.Events;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Core.Lib.UserControls.MessageWindowServices;
    /// <summary>A FirmwareManagerModule.</summary>
    [Module(ModuleName = "FirmwareManagerModule")]
    public class FirmwareManagerModule : BaseModuleWithWindowActivator
    {
        /// <summary>The fault fixing menu entry.</summary>
        public const string FaultFixingMenuEntry = "/FirmwareManager/FaultFixingMenuEntry";
        /// <summary>The recover drive menu entry.</summary>
        public const string RecoverDriveMenuEntry = "/Localization/FirmwareManager/RecoverDriveMenuEntry";
        /// <summary>
        /// Localization key passed as the title when the recovery window is activated in
        /// LaunchDriveRecovery.
        /// </summary>
        private const string RecoverDriveWindowTitle = "/FirmwareManager/RecoverDriveWindowTitle";
        /// <summary>
        /// Never reassigned, so every lookup, activation and close of the recovery window uses this
        /// one key. Together with the IsExist check in LaunchDriveRecovery, this keeps at most one
        /// recovery window open.
        /// </summary>
        private readonly string driveRecoveryWindowIdentifier = string.Empty;
        private readonly IActiveDriveService activeDriveService;
        private readonly IEventAggregator eventAggregator;
        private readonly IFb14DriveService fb14DriveService;
        private readonly IGlobalInfo globalInfo;
        private readonly ICustomLogger logger;
        private readonly IMenuBar menuBar;
        private readonly IMessageWindowService messageWindowService;
        /// <summary>
        /// These fields are assigned from the container in Initialize, except driveService, which
        /// is injected. Dispose sets them back to null, so they are null before Initialize and
        /// after Dispose, and GetViewModels and Dispose check for that.
        /// </summary>
        private IDriveNavigationManager driveNavigationManager;
        private IDriveService driveService;
        private IFB14DriveExplorer fb14DriveExplorer;
        private IFb14FaultChecker fb14FaultChecker;
        private IFirmwareLoaderLauncher firmwareLoaderLauncher;
        private IFsoFirmwareLoaderLauncher fsoFirmwareLoaderLauncher;
        /// <summary>
        /// Starts true and is set true again on every active drive change. BringFaultFixingToTop
        /// clears it after the first matching window activation, so the fault fixing window is
        /// raised at most once per active drive.
        /// </summary>
        private bool faultFixingToTop = true;

        /// <summary>Initializes a new instance of the <see cref="FirmwareManagerModule"/> class.</summary>
        /// <param name="container">                   The container.</param>
        /// <param name="localizationProvider">        The localization provider.</param>
        /// <param name="driveNavigationRegisterCallback">The drive navigation register callback.</param>
        /// <param name="windowActivator">             The window activator.</param>
        /// <param name="iconService">                 The icon service.</param>
        /// <param name="logger">                      The logger.</param>
        /// <param name="driveService">                The drive service.</param>
        /// <param name="activeDriveService">          The active drive service.</param>
        /// <param name="globalInfo">                  Information describing the global.</param>
        /// <param name="eventAggregator">             The event aggregator.</param>
        /// <param name="messageWindowService">        The message window service.</param>
        /// <param name="fb14DriveService">            The fb 14 drive service.</param>
        /// <param name="menuBar">                     The menu bar.</param>
        public FirmwareManagerModule(
            IUnityContainer container,
            ILocalizationProvider localizationProvider,
            IDriveNavigationRegisterCallback driveNavigationRegisterCallback,
            IWindowActivator windowActivator,
            IIconService iconService,
            ICustomLogger logger,
            IDriveService driveService,
            IActiveDriveService activeDriveService,
            IGlobalInfo globalInfo,
            IEventAggregator eventAggregator,
            IMessageWindowService messageWindowService,
            IFb14DriveService fb14DriveService,
            IMenuBar menuBar) : base(container, localizationProvider, driveNavigationRegisterCallback, windowActivator, iconService, "FirmwareManagerModule")
        {
            this.menuBar = menuBar;
            this.fb14DriveService = fb14DriveService;
            this.driveService = driveService;
            this.activeDriveService = activeDriveService;
            this.logger = logger;
            this.globalInfo = globalInfo;
            this.eventAggregator = eventAggregator;
            this.messageWindowService = messageWindowService;
            // These three aggregator subscriptions are made at construction, while the recovery
            // request subscription waits until Initialize. Dispose removes all four.
            this.SubscribeWindowChangedEvent();
            // Added at construction, so the extension is in place before the Resolve calls in
            // Initialize run.
            this.Container.AddNewExtension<FirmwareManagerBootstrapperExtension>();
        }

        #region Public methods

        /// <summary>Query if this object can close.</summary>
        /// <returns>True if we can close, false if not.</returns>
        public override bool CanClose()
        {
            var viewModels = this.GetViewModels();

            if (viewModels == null)
            {
                return true;
            }

            // The module may close only if every collected view model agrees. A null view model,
            // or a view that does not implement IViewWithClosing, counts as closable, and an empty
            // list yields true because All is true for no elements.
            return viewModels.All(q =>
            {
                if (!(q?.View is IViewWithClosing viewWithClosing))
                {
                    return true;
                }

                return viewWithClosing.CanClose();
            });
        }

        /// <summary>Initializes this object.</summary>
        public override void Initialize()
        {
            // fb14FaultChecker must be assigned before TryLaunchFaultFixingForActiveDrive below,
            // because that call reaches IsFb14Active on it.
            this.fb14DriveExplorer = this.Container.Resolve<IFB14DriveExplorer>();
            this.fb14FaultChecker = this.Container.Resolve<IFb14FaultChecker>();
            this.driveNavigationManager = this.Container.Resolve<IDriveNavigationManager>();

            // Subscribed only when resolution gave an instance; Dispose unsubscribes under the
            // same check.
            if (this.driveNavigationManager != null)
            {
                this.driveNavigationManager.ConnectedDrivesRefreshed += this.OnDriveNavigationManager_ConnectedDrivesRefreshed;
            }

            base.Initialize();

            // Both launchers get the module name and window activator; their active view models
            // are later counted by CanClose through GetViewModels.
            this.firmwareLoaderLauncher = this.Container.Resolve<IFirmwareLoaderLauncher>();
            this.firmwareLoaderLauncher.Initialize(this.ModuleName, this.WindowActivator);

            this.fsoFirmwareLoaderLauncher = this.Container.Resolve<IFsoFirmwareLoaderLauncher>();
            this.fsoFirmwareLoaderLauncher.Initialize(this.ModuleName, this.WindowActivator);

            // Fault fixing is tried first; it is skipped if a recovery window already exists.
            // Recovery is then attempted only when an FB14 drive is connected, and
            // TryLaunchDriveRecovery further requires the forced FB14 connection option.
            this.TryLaunchFaultFixingForActiveDrive();

            if (this.fb14DriveService.IsFb14DriveConnected)
            {
                this.TryLaunchDriveRecovery(this.fb14DriveService.Drive);
            }

            // These handlers are attached only after the launchers and the initial launch attempts
            // are done, so an event cannot start a launch before that setup.
            this.eventAggregator?.GetEvent<DriveRecoveryRequestEvent>()?.Subscribe(this.OnDriveRecoveryRequestEvent);
            this.driveService.ActiveDriveChanged += this.OnDriveService_ActiveDriveChanged;
        }

        /// <summary>Query if 'drive' is connection to drive valid.</summary>
        /// <param name="drive">The drive.</param>
        /// <returns>True if connection to drive valid, false if not.</returns>
        protected internal static bool IsConnectionToDriveValid(IUiDrive drive)
        {
            // A null drive or null properties feed an empty address instead of throwing; the
            // result is whatever ComPort reports for that address.
            var comPort = new ComPort(drive?.DriveProperties?.ChannelAddress ?? string.Empty);
            return comPort.IsValid;
        }

        /// <summary>Gets service pack status.</summary>
        /// <param name="channel">The channel.</param>
        /// <param name="node">   The node.</param>
        /// <returns>The service pack status.</returns>
        protected internal ServicePackStatus GetServicePackStatus(int channel, int node)
        {
            // Answers ServicePackCheckStatusEvent requests. An unknown channel and node pair gives
            // Invalid, and any exception from the lookup or the status read is logged and also
            // mapped to Invalid, so callers always get a status.
            try
            {
                var drive = this.driveService.GetDrive(channel, node);

                if (drive == null)
                {
                    return ServicePackStatus.Invalid;
                }

                return this.fb14FaultChecker.ReadStatus(drive);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.ToString());
                return ServicePackStatus.Invalid;
            }
        }

        /// <summary>Releases the unmanaged resources used by the FirmwareManagerModule and optionally releases the managed resources.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Each disposable field is disposed and nulled under a null check, so a second Dispose
            // call skips it.
            if (this.fsoFirmwareLoaderLauncher != null)
            {
                this.fsoFirmwareLoaderLauncher.Dispose();
                this.fsoFirmwareLoaderLauncher = null;
            }

            if (this.driveNavigationManager != null)
            {
                // The navigation manager is only unsubscribed and dropped here, not disposed.
                this.driveNavigationManager.ConnectedDrivesRefreshed -= this.OnDriveNavigationManager_ConnectedDrivesRefreshed;
            }

            this.driveNavigationManager = null;

            if (this.driveService != null)
            {
                this.driveService.ActiveDriveChanged -= this.OnDriveService_ActiveDriveChanged;
                this.driveService = null;
            }

            if (this.fb14DriveExplorer != null)
            {
                this.fb14DriveExplorer.Dispose();
                this.fb14DriveExplorer = null;
            }

            if (this.firmwareLoaderLauncher != null)
            {
                this.firmwareLoaderLauncher.Dispose();
                this.firmwareLoaderLauncher = null;
            }

            if (this.eventAggregator != null)
            {
                // Removes the recovery request subscription made in Initialize and the three made
                // in SubscribeWindowChangedEvent.
                this.eventAggregator.GetEvent<DriveRecoveryRequestEvent>()?.Unsubscribe(this.OnDriveRecoveryRequestEvent);
                this.eventAggregator.GetEvent<WindowActivatedEvent>()?.Unsubscribe(this.BringFaultFixingToTop);
                this.eventAggregator.GetEvent<ServicePackCheckStatusEvent>()?.Unsubscribe(this.OnServicePackCheckStatusEvent);
                this.eventAggregator.GetEvent<ServicePackInstallationRequestEvent>()?.Unsubscribe(this.OnServicePackInstallationRequestEvent);
            }

            if (this.fb14FaultChecker != null)
            {
                this.fb14FaultChecker.Dispose();
                this.fb14FaultChecker = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>Executes the 'language changing' action.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">           Language changed event information.</param>
        protected override void OnLanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            base.OnLanguageChanging(sender, e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// LaunchDriveRecovery is reached only through TryLaunchDriveRecovery, which checks this,
        /// so recovery runs only when the global connection option is Fb14Forced.
        /// </summary>
        private static bool CanLaunchDriveRecovery()
        {
            return InstanceContainer.ConnectionOptions == Core.UserControls.Dialogs.ConnectionEnum.Fb14Forced;
        }

        /// <summary>
        /// Handler for WindowActivatedEvent, whose payload is the activated module's name. When the
        /// parameter browser window activates in the Parameter program, this raises the active
        /// drive's existing fault fixing window.
        /// </summary>
        private void BringFaultFixingToTop(string moduleName)
        {
            var activeDrive = this.activeDriveService?.ActiveDrive;

            if (activeDrive == null)
            {
                return;
            }

            if (moduleName == "ParameterBrowserModuleV2" &&
                this.globalInfo.Program == ProgramType.Parameter &&
                this.faultFixingToTop)
            {
                if (this.WindowActivator.IsExist<FaultFixingViewModel>(activeDrive.Name, activeDrive.Channel, activeDrive.DriveNode))
                {
                    this.WindowActivator.ActivateWindow<FaultFixingViewModel>(activeDrive.Name, activeDrive.Channel, activeDrive.DriveNode, string.Empty);
                }

                // Cleared whether or not a fault fixing window existed, so later activations do
                // nothing until OnDriveService_ActiveDriveChanged sets it again.
                this.faultFixingToTop = false;
            }
        }

        /// <summary>
        /// False when the drive's port is not valid. Otherwise the fault checker decides whether
        /// FB14 is active, and any exception it throws is logged and treated as false.
        /// </summary>
        private bool CanLaunchFaultFixing(IUiDrive drive)
        {
            if (!IsConnectionToDriveValid(drive))
            {
                return false;
            }

            try
            {
                return this.fb14FaultChecker.IsFb14Active(drive);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no recovery window exists or when its view model reports
        /// IsCloseEnabled false. Otherwise it detaches DriveRecoveryFinished before closing, so the
        /// handler does not stay attached to a closed view model.
        /// </summary>
        private void CloseDriveRecoveryView()
        {
            var driveRecoveryViewModel = this.WindowActivator.GetViewModel<DriveRecoveryViewModel>(this.driveRecoveryWindowIdentifier);

            if (driveRecoveryViewModel == null)
            {
                return;
            }

            if (!driveRecoveryViewModel.IsCloseEnabled)
            {
                return;
            }

            driveRecoveryViewModel.DriveRecoveryFinished -= this.OnDriveRecoveryFinished;
            this.WindowActivator.CloseWindow<DriveRecoveryViewModel>(this.driveRecoveryWindowIdentifier);
        }

        /// <summary>
        /// Finds the fault fixing window by the drive's name, channel and node.
        /// </summary>
        private void CloseFaultFixingViewModel(IUiDrive drive)
        {
            if (drive == null)
            {
                return;
            }

            var fixingViewModel = this.WindowActivator.GetViewModel<FaultFixingViewModel>(drive.Name, drive.Channel, drive.DriveNode);

            if (fixingViewModel == null)
            {
                return;
            }

            // Detached whenever a window is found. TryLaunchFaultFixing calls LaunchFaultFixing
            // right after this, which subscribes again to the view model that ActivateWindow
            // returns, so an instance that comes back is not subscribed twice.
            fixingViewModel.ServicePackUploadFinished -= this.OnServicePackUploadFinished;

            // A view model whose Drive equals the given drive is left open, and so is one whose
            // CanClose is false; only the remaining case is closed.
            if (Equals(fixingViewModel.Drive, drive))
            {
                return;
            }

            if (!fixingViewModel.CanClose)
            {
                return;
            }

            this.WindowActivator.CloseWindow<FaultFixingViewModel>(fixingViewModel);
        }

        /// <summary>
        /// Before Initialize or after Dispose the launchers are null, and only fault fixing view
        /// models are collected.
        /// </summary>
        private IList<IViewModel> GetViewModels()
        {
            var faultFixingViewModels = this.WindowActivator.GetViewModels<FaultFixingViewModel>();
            var viewModels = new List<IViewModel>();
            viewModels.AddRange(faultFixingViewModels);

            if (this.firmwareLoaderLauncher != null)
            {
                viewModels.AddRange(this.firmwareLoaderLauncher.GetActiveViewModels());
            }

            if (this.fsoFirmwareLoaderLauncher != null)
            {
                viewModels.AddRange(this.fsoFirmwareLoaderLauncher.GetActiveViewModels());
            }

            return viewModels;
        }

        /// <summary>
        /// Returns early if the recovery window already exists.
        /// </summary>
        private async void LaunchDriveRecovery(SerialPortDevice initialDevice)
        {
            if (this.WindowActivator.IsExist<DriveRecoveryViewModel>(this.driveRecoveryWindowIdentifier))
            {
                return;
            }

            var device = initialDevice;

            // With no device given, or the Empty device, the explorer searches asynchronously for
            // a drive with FB14 active, and its result is used as the device.
            if (device == null || device == SerialPortDevice.Empty)
            {
                device = await this.fb14DriveExplorer.DiscoverDriveWithFB14ActiveAsync();
            }

            // The initializer callback gives the view model a fresh IFB14DriveExplorer from the
            // container plus the chosen device. It yields false if the model is not a
            // DriveRecoveryViewModel and leaves translationKey untouched.
            var driveRecoveryViewModel = this.WindowActivator.ActivateWindow<DriveRecoveryViewModel>(this.driveRecoveryWindowIdentifier,
                                                                                                     RecoverDriveWindowTitle,
                                                                                                     true,
                                                                                                     (IViewModel m, ref string translationKey) => (m as DriveRecoveryViewModel)?.Initialize(this.Container.Resolve<IFB14DriveExplorer>(), device) ?? false);

            if (driveRecoveryViewModel != null)
            {
                // Detached again in CloseDriveRecoveryView.
                driveRecoveryViewModel.DriveRecoveryFinished += this.OnDriveRecoveryFinished;
            }
        }

        /// <summary>
        /// Opens or activates the fault fixing window for the drive key, titled by
        /// FaultFixingMenuEntry. ValidateFaultFixingEntryParameters accepts only a
        /// FaultFixingViewModel whose IsValid is true.
        /// </summary>
        private void LaunchFaultFixing(string drive, int channel, int node)
        {
            var viewModel = this.WindowActivator.ActivateWindow<FaultFixingViewModel>(drive,
                                                                        channel,
                                                                        node,
                                                                        FaultFixingMenuEntry,
                                                                        this.ValidateFaultFixingEntryParameters);

            if (viewModel != null)
            {
                // Detached in OnServicePackUploadFinished or CloseFaultFixingViewModel.
                viewModel.ServicePackUploadFinished += this.OnServicePackUploadFinished;
            }
        }

        /// <summary>
        /// After the connected drive list refreshes with no FB14 drive present, the recovery window
        /// is closed, subject to the IsCloseEnabled check in CloseDriveRecoveryView.
        /// </summary>
        private void OnDriveNavigationManager_ConnectedDrivesRefreshed(object sender, EventArgs e)
        {
            if (this.fb14DriveService.IsFb14DriveConnected)
            {
                return;
            }

            this.CloseDriveRecoveryView();
        }

        /// <summary>
        /// Closes the recovery window first. Only on Success, and only if there is an active drive,
        /// it calls LaunchFaultFixing directly, without the port and FB14 checks
        /// TryLaunchFaultFixing makes.
        /// </summary>
        private void OnDriveRecoveryFinished(object sender, ProgressStateEventArgs e)
        {
            this.CloseDriveRecoveryView();

            var drive = this.activeDriveService.ActiveDrive;

            if (drive != null && e.ProgressState == ProgressState.Success)
            {
                this.LaunchFaultFixing(drive.Name, drive.Channel, drive.DriveNode);
            }
        }

        private void OnDriveRecoveryRequestEvent(DriveRecoveryRequestEventArgs args)
        {
            // Null args pass a null device, which sends LaunchDriveRecovery down the discovery
            // path.
            this.TryLaunchDriveRecovery(args?.Device);
        }

        private void OnDriveService_ActiveDriveChanged(object sender, EventArgs e)
        {
            // The work runs on the UI thread because it opens and closes windows. Resetting the
            // flag lets the next parameter browser activation raise the new drive's fault fixing
            // window.
            ThreadUtil.ExecuteInUiThread(new Action(() =>
            {
                this.faultFixingToTop = true;

                this.TryLaunchFaultFixingForActiveDrive();
            }));
        }

        /// <summary>
        /// Null args are ignored. Otherwise the status is published together with the original
        /// request args, so the reply carries the channel and node it answers.
        /// </summary>
        private void OnServicePackCheckStatusEvent(DriveEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            var status = this.GetServicePackStatus(args.Channel, args.Node);
            this.eventAggregator?.GetEvent<ServicePackStatusEvent>()
                                 .Publish(new ServicePackStatusEventArgs(status, args));
        }

        private void OnServicePackInstallationRequestEvent(DriveEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            // The drive is looked up by channel and node. If the connection check fails, a
            // localized message dialog is shown, with the title upper-cased using the invariant
            // culture; otherwise TryLaunchFaultFixing still requires FB14 to be active.
            var drive = this.driveService.GetDrive(args.Channel, args.Node);

            if (!IsConnectionToDriveValid(drive))
            {
                this.messageWindowService.Show(
                               DialogType.MessageDialog,
                               new DialogConfiguration(
                                   this.LocalizationProvider.GetTranslation("/Core/Modules/StatusWindow/ServicePack/Description"),
                                   this.LocalizationProvider.GetTranslation("/Core/Modules/StatusWindow/ServicePack/Title")
                                       ?.ToUpper(CultureInfo.InvariantCulture),
                                    new Guid("93CD628C-AEAF-418A-BD54-F04FFEC0472A")));
            }
            else
            {
                this.TryLaunchFaultFixing(drive);
            }
        }

        /// <summary>
        /// Ignores senders that are not FaultFixingViewModel and detaches itself, so each
        /// subscription handles one completion.
        /// </summary>
        private void OnServicePackUploadFinished(object sender, ProgressStateEventArgs e)
        {
            if (!(sender is FaultFixingViewModel viewModel))
            {
                return;
            }

            viewModel.ServicePackUploadFinished -= this.OnServicePackUploadFinished;

            // Only Error triggers any action; other states leave the window open. Recovery is
            // tried with no device, so it discovers the drive itself, and only when Fb14Forced is
            // set.
            if (e.ProgressState == ProgressState.Error)
            {
                // When the first upload with a log fails, the fault fixing window closes and drive
                // recovery is tried next.
                this.WindowActivator.CloseWindow(viewModel);

                this.TryLaunchDriveRecovery();
            }
        }

        /// <summary>
        /// Called from the constructor; each subscription is null-guarded on the aggregator and the
        /// event.
        /// </summary>
        private void SubscribeWindowChangedEvent()
        {
            this.eventAggregator?.GetEvent<WindowActivatedEvent>()?.Subscribe(this.BringFaultFixingToTop);
            this.eventAggregator?.GetEvent<ServicePackCheckStatusEvent>()?.Subscribe(this.OnServicePackCheckStatusEvent);
            this.eventAggregator?.GetEvent<ServicePackInstallationRequestEvent>()?.Subscribe(this.OnServicePackInstallationRequestEvent);
        }

        /// <summary>
        /// The default null device makes LaunchDriveRecovery discover the drive.
        /// </summary>
        private void TryLaunchDriveRecovery(SerialPortDevice initialDevice = null)
        {
            if (!CanLaunchDriveRecovery())
            {
                return;
            }

            this.LaunchDriveRecovery(initialDevice);
        }

        /// <summary>
        /// A null drive or failed checks stop here. Otherwise any existing fault fixing window for
        /// this drive is handled by CloseFaultFixingViewModel before the window is activated again.
        /// </summary>
        private void TryLaunchFaultFixing(IUiDrive drive)
        {
            if (drive == null)
            {
                return;
            }

            if (!this.CanLaunchFaultFixing(drive))
            {
                return;
            }

            this.CloseFaultFixingViewModel(drive);

            this.LaunchFaultFixing(drive.Name, drive.Channel, drive.DriveNode);
        }

        /// <summary>
        /// While the recovery window exists, fault fixing is not opened; OnDriveRecoveryFinished
        /// opens it after a successful recovery.
        /// </summary>
        private void TryLaunchFaultFixingForActiveDrive()
        {
            if (this.WindowActivator.IsExist<DriveRecoveryViewModel>(this.driveRecoveryWindowIdentifier))
            {
                return;
            }

            this.TryLaunchFaultFixing(this.activeDriveService?.ActiveDrive);
        }

        /// <summary>
        /// Passed as the entry validator in LaunchFaultFixing; translationKey is never set here.
        /// </summary>
        private bool ValidateFaultFixingEntryParameters(IViewModel model, ref string translationKey)
        {
            if (!(model is FaultFixingViewModel faultFixingViewModel))
            {
                return false;
            }

            return faultFixingViewModel.IsValid;
        }

        #endregion
    }
}
