/*
 * Drives a Stateless state machine that turns a selected package path into a validated
 * FirmwareUploadInput and a compatibility verdict for the current device. Initialize must run
 * first: it stores the identifier and device container, builds the machine and subscribes to Prism
 * events, each filtered by that identifier. Validation and compatibility checking run as entry
 * actions that fire the next trigger themselves. A single PackageSelected can therefore chain from
 * Initial through PackageValidation and CompatibilityChecking to an acknowledgement state within
 * one Fire call.
 */
using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.UnicosLoader.Models;
using Core.Lib.UnicosLoader.PackageReaders;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using Microsoft.Practices.Prism.PubSubEvents;
using Stateless;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Reads and validates the chosen package, checks it against the device and publishes every
    /// state change with this loader's identifier. A start request accepts the package for
    /// uploading; an aborted upload checks the same file again.
    /// </summary>
    public class PackageSelectorModel : IPackageSelectorModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ICustomLogger logger;
        private readonly IPackageReaderSelector packageReaderSelector;
        /// <summary>
        /// Disposed and set to null in Dispose.
        /// </summary>
        private ICompatibilityFinder compatibilityFinder;
        /// <summary>
        /// May be null; DeviceChanged is only hooked up when a container is given.
        /// </summary>
        private IDeviceContainer deviceContainer;
        private bool disposedValue;
        /// <summary>
        /// Set by OnPackageFileSelected and read on every entry to PackageValidation, including the
        /// return from an aborted upload, which checks the same file again.
        /// </summary>
        private string packagePath;
        private Guid sharedViewModelIdentifer;
        private StateMachine<PackageSelectionState, PackageSelectionTrigger> stateMachine;

        public PackageSelectorModel(ICustomLogger logger, IEventAggregator eventAggregator, IPackageReaderSelector packageReaderSelector, ICompatibilityFinder compatibilityFinder)
        {
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.packageReaderSelector = packageReaderSelector;
            this.compatibilityFinder = compatibilityFinder;
        }

        /// <summary>
        /// Stays Empty until the first check and goes back to Empty whenever a package proves
        /// invalid.
        /// </summary>
        public CompatibilityCheckResult Compatibility { get; private set; } = CompatibilityCheckResult.Empty;

        public FirmwareUploadInput SelectedFirmware { get; private set; } = FirmwareUploadInput.Empty;

        /// <summary>
        /// Builds the machine before subscribing, so no incoming event can fire a trigger on a null
        /// machine.
        /// </summary>
        public void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            this.deviceContainer = deviceContainer;
            InitializeStateMachine();

            eventAggregator.GetEvent<PackageFileSelectedUIEvent>().Subscribe(OnPackageFileSelected);
            eventAggregator.GetEvent<SelectedSoftwareSetChangedUIEvent>().Subscribe(OnSelectedSoftwareSetChanged);
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Subscribe(OnStartUploadingCommandRaised);
            eventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Subscribe(OnFirmwareUploadAborted);
            if (deviceContainer != null)
            {
                deviceContainer.DeviceChanged += OnDeviceChanged;
            }
        }

        /// <summary>
        /// Unsubscribing first stops events from firing triggers after the compatibility finder is
        /// gone; disposedValue makes later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposedValue)
            {
                return;
            }

            eventAggregator.GetEvent<PackageFileSelectedUIEvent>().Unsubscribe(OnPackageFileSelected);
            eventAggregator.GetEvent<SelectedSoftwareSetChangedUIEvent>().Unsubscribe(OnSelectedSoftwareSetChanged);
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Unsubscribe(OnStartUploadingCommandRaised);
            eventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Unsubscribe(OnFirmwareUploadAborted);
            if (deviceContainer != null)
            {
                deviceContainer.DeviceChanged -= OnDeviceChanged;
                deviceContainer = null;
            }

            compatibilityFinder?.Dispose();
            compatibilityFinder = null;
            disposedValue = true;
        }

        private void CheckCompatibility()
        {
            // Uses the package info that ValidatePackage has just stored in SelectedFirmware.
            Compatibility = compatibilityFinder.IsPackageCompatibleWithDevice(deviceContainer, SelectedFirmware.PackageInfo);
            stateMachine.Fire(GetCompatibilityTrigger(Compatibility.Status));
        }

        /// <summary>
        /// Maps a compatibility status to the trigger that picks the acknowledgement state. For
        /// example, Compatible on a device whose ApplicationId is set yields CustomizedDevice, and
        /// the same status with all three device fields empty yields Compatible. Identical also
        /// becomes CustomizedDevice on a customized device.
        /// </summary>
        private PackageSelectionTrigger GetCompatibilityTrigger(CompatibilityCheckStatus status)
        {
            switch (status)
            {
                case CompatibilityCheckStatus.PackageIsOlder:
                    return PackageSelectionTrigger.OlderPackage;
                case CompatibilityCheckStatus.Incompatible:
                    return PackageSelectionTrigger.IncompatiblePackage;
                // Without firmware data on either side the compatibility is unknown.
                case CompatibilityCheckStatus.NoMetadataInPackage:
                case CompatibilityCheckStatus.NoFirmwareDataOnDrive:
                    return PackageSelectionTrigger.NoMetadataInPackage;
            }

            // A customized device may not work properly after a standard package, which the user
            // must acknowledge even when the package is compatible.
            if (!string.IsNullOrEmpty(deviceContainer.ApplicationId) || !string.IsNullOrEmpty(deviceContainer.InternalApplicationId) || !string.IsNullOrEmpty(deviceContainer.CustomizationPackVersion))
            {
                return PackageSelectionTrigger.CustomizedDevice;
            }

            // Any status not matched above, other than Identical, counts as compatible.
            return status == CompatibilityCheckStatus.Identical ? PackageSelectionTrigger.Identical : PackageSelectionTrigger.Compatible;
        }

        private void InitializeStateMachine()
        {
            stateMachine = new StateMachine<PackageSelectionState, PackageSelectionTrigger>(PackageSelectionState.Initial);
            // Triggers that the current state does not permit, such as StartUploadingRequested in
            // Initial or Clear during validation, are logged instead of raising an exception.
            stateMachine.OnUnhandledTrigger((state, trigger) => logger.Debug($"Unhandled trigger caught. State: {state}, Trigger: {trigger}"));
            // Runs for every transition, including those fired from inside entry actions.
            stateMachine.OnTransitioned(transition => PublishPackageSelectorStateChangedEvent(transition.Destination, transition.Trigger));

            stateMachine.Configure(PackageSelectionState.Initial)
                .Permit(PackageSelectionTrigger.PackageSelected, PackageSelectionState.PackageValidation);

            // Entering runs ValidatePackage, which fires PackageInvalid or PackageValid from
            // inside the entry action.
            stateMachine.Configure(PackageSelectionState.PackageValidation)
                .OnEntry(ValidatePackage)
                .Permit(PackageSelectionTrigger.PackageInvalid, PackageSelectionState.Initial)
                .Permit(PackageSelectionTrigger.PackageValid, PackageSelectionState.CompatibilityChecking);

            // Entering runs CheckCompatibility, whose trigger leads to one of the two
            // acknowledgement states.
            stateMachine.Configure(PackageSelectionState.CompatibilityChecking)
                .OnEntry(CheckCompatibility)
                .Permit(PackageSelectionTrigger.Compatible, PackageSelectionState.CompatibilityAcknowledgementNotNeeded)
                .Permit(PackageSelectionTrigger.Identical, PackageSelectionState.CompatibilityAcknowledgementNotNeeded)
                .Permit(PackageSelectionTrigger.OlderPackage, PackageSelectionState.CompatibilityAcknowledgementNeeded)
                .Permit(PackageSelectionTrigger.IncompatiblePackage, PackageSelectionState.CompatibilityAcknowledgementNeeded)
                .Permit(PackageSelectionTrigger.NoMetadataInPackage, PackageSelectionState.CompatibilityAcknowledgementNeeded)
                .Permit(PackageSelectionTrigger.CustomizedDevice, PackageSelectionState.CompatibilityAcknowledgementNeeded);

            // Both result states accept the same three triggers: a new file restarts validation,
            // Clear returns to Initial and a start request moves on to uploading.
            foreach (var checkedState in new[] { PackageSelectionState.CompatibilityAcknowledgementNeeded, PackageSelectionState.CompatibilityAcknowledgementNotNeeded })
            {
                stateMachine.Configure(checkedState)
                    .Permit(PackageSelectionTrigger.PackageSelected, PackageSelectionState.PackageValidation)
                    .Permit(PackageSelectionTrigger.Clear, PackageSelectionState.Initial)
                    .Permit(PackageSelectionTrigger.StartUploadingRequested, PackageSelectionState.StartUploading);
            }

            // Entering hands the validated input to the upload side. An aborted upload fires
            // ReturnedFromUploading, which re-validates packagePath instead of reusing the earlier
            // result.
            stateMachine.Configure(PackageSelectionState.StartUploading)
                .OnEntry(() => eventAggregator.GetEvent<LoadingPackageAcceptedEvent>().Publish(new IdentifiableEventArgs<FirmwareUploadInput>(sharedViewModelIdentifer, SelectedFirmware)))
                .Permit(PackageSelectionTrigger.ReturnedFromUploading, PackageSelectionState.PackageValidation);
        }

        private void OnDeviceChanged(object sender, EventArgs e)
        {
            // The compatibility found for the previous device no longer holds.
            stateMachine.Fire(PackageSelectionTrigger.Clear);
        }

        private void OnFirmwareUploadAborted(IdentifiableEventArgs args)
        {
            // A null args gives a null identifier, which never equals the stored Guid, so it is
            // ignored.
            if (args?.Identifier == sharedViewModelIdentifer)
            {
                stateMachine.Fire(PackageSelectionTrigger.ReturnedFromUploading);
            }
        }

        private void OnPackageFileSelected(IdentifiableEventArgs<string> args)
        {
            if (args?.Identifier != sharedViewModelIdentifer)
            {
                return;
            }

            // Stored before firing, because ValidatePackage reads it from the entry action.
            packagePath = args.Payload;
            stateMachine.Fire(PackageSelectionTrigger.PackageSelected);
        }

        private void OnSelectedSoftwareSetChanged(IdentifiableEventArgs<SoftwareSetInfo> args)
        {
            // The shared Empty input must not take a software set.
            if (args?.Identifier != sharedViewModelIdentifer || ReferenceEquals(SelectedFirmware, FirmwareUploadInput.Empty))
            {
                return;
            }

            // Changes the current input in place, so the chosen set reaches
            // LoadingPackageAcceptedEvent with it.
            SelectedFirmware.SelectedSoftwareSet = args.Payload;
        }

        private void OnStartUploadingCommandRaised(IdentifiableEventArgs args)
        {
            if (args?.Identifier == sharedViewModelIdentifer)
            {
                stateMachine.Fire(PackageSelectionTrigger.StartUploadingRequested);
            }
        }

        private void PublishPackageSelectorStateChangedEvent(PackageSelectionState state, PackageSelectionTrigger trigger)
        {
            var args = new IdentifiableEventArgs<PackageSelectorStateChanged>(sharedViewModelIdentifer, new PackageSelectorStateChanged(state, trigger));
            eventAggregator.GetEvent<PackageSelectorStateChangedEvent>().Publish(args);
        }

        private LpPackageInfo ReadPackage()
        {
            try
            {
                // A file no reader takes is as invalid as one that cannot be read.
                return packageReaderSelector.GetReader(packagePath)?.ReadPackageInfo(packagePath) ?? LpPackageInfo.Empty;
            }
            catch (Exception ex)
            {
                // ToString includes the stack trace; the caller only sees an invalid package.
                logger.Error(ex.ToString());
                return LpPackageInfo.Empty;
            }
        }

        /// <summary>
        /// Reads the file at packagePath and fires the outcome. On an invalid package, both results
        /// are reset to their shared Empty instances before returning to Initial, so no data from
        /// the previous file remains.
        /// </summary>
        private void ValidatePackage()
        {
            LpPackageInfo package = ReadPackage();
            if (!LpPackageInfo.IsValid(package))
            {
                SelectedFirmware = FirmwareUploadInput.Empty;
                Compatibility = CompatibilityCheckResult.Empty;
                stateMachine.Fire(PackageSelectionTrigger.PackageInvalid);
                return;
            }

            // A fresh input replaces the previous one, so a software set chosen for the earlier
            // file does not carry over.
            SelectedFirmware = new FirmwareUploadInput(package, packagePath);
            stateMachine.Fire(PackageSelectionTrigger.PackageValid);
        }
    }
}
