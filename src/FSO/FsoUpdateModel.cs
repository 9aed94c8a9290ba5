/*
 * Holds the FSO module and package data for one view, identified by a shared Guid, and announces
 * its update state over the Prism event aggregator. Initialize builds a Stateless state machine
 * starting in Initial, asks the verifier for a trigger and fires it. Each target state's entry
 * action publishes FsoUpdateInformationStateChangedEvent tagged with the Guid. The constructor
 * subscribes to the start-uploading UI event, and Dispose removes that subscription. The handler
 * answers only events that carry this model's identifier, publishing the start request and then an
 * FsoFirmwareUpdateAccepted event with the current data.
 */
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.FirmwareLoader;
using Microsoft.Practices.Prism.PubSubEvents;
using Stateless;
using System;

namespace FirmwareManager.FSO
{
    public class FsoUpdateModel : IFsoUpdateModel, IDisposable
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IFsoFirmwareUploadVerifier fsoFirmwareUploadVerifier;
        private readonly ICustomLogger logger;

        /// <summary>
        /// Holds the default Guid until Initialize receives a non-null drive container.
        /// </summary>
        private Guid sharedViewModelIdentifer;
        private StateMachine<FsoUpdateInformationState, FsoUpdateInformationTrigger> stateMachine;
        private IUiDriveContainer uiDriveContainer;

        public FsoModuleAndPackageData FsoModuleAndPackageData { get; private set; } = FsoModuleAndPackageData.Empty;

        public FsoUpdateModel(ICustomLogger logger, IEventAggregator eventAggregator, IFsoFirmwareUploadVerifier fsoFirmwareUploadVerifier)
        {
            this.eventAggregator = eventAggregator;
            this.fsoFirmwareUploadVerifier = fsoFirmwareUploadVerifier;
            this.logger = logger;
            ConnectEvents();
        }

        public void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, FsoModuleAndPackageData data)
        {
            // Without a container, no state machine is built and no state event is published.
            if (driveContainer == null)
            {
                FsoModuleAndPackageData = FsoModuleAndPackageData.Empty;
                return;
            }

            FsoModuleAndPackageData = data ?? FsoModuleAndPackageData.Empty;
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            uiDriveContainer = driveContainer;

            // The state machine must exist before CheckIfUpdateIsNeeded fires into it. A repeated
            // Initialize replaces the machine with a new one in Initial.
            InitializeStateMachine();
            CheckIfUpdateIsNeeded();
        }

        private void CheckIfUpdateIsNeeded()
        {
            var trigger = fsoFirmwareUploadVerifier.GetFsoUpdateInformation(uiDriveContainer.Drive, FsoModuleAndPackageData);
            stateMachine.Fire(trigger);
        }

        private void ConfigureInitialState()
        {
            // NotCompatible and UpdateIsNotNeeded both lead to the same state; the entry actions
            // of that state keep them apart.
            stateMachine.Configure(FsoUpdateInformationState.Initial)
                .OnEntry(CheckIfUpdateIsNeeded)
                .Permit(FsoUpdateInformationTrigger.UpdateIsNeeded, FsoUpdateInformationState.ReadyToBeUploaded)
                .Permit(FsoUpdateInformationTrigger.UpdateIsNotNeeded, FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded)
                .Permit(FsoUpdateInformationTrigger.NotCompatible, FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded)
                .Permit(FsoUpdateInformationTrigger.MayNeedUpdate, FsoUpdateInformationState.ReadyToFixUnstableFso);
        }

        private void ConfigurePackageInvalidIncompatibleOrUpdateNotNeededState()
        {
            // OnEntryFrom runs a separate action for each trigger, so the published event still
            // carries which of the two reasons applied.
            stateMachine.Configure(FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded)
                .OnEntryFrom(FsoUpdateInformationTrigger.NotCompatible, () => PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger.NotCompatible))
                .OnEntryFrom(FsoUpdateInformationTrigger.UpdateIsNotNeeded, () => PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger.UpdateIsNotNeeded));
        }

        private void ConfigureReadyToBeUploadedState()
        {
            stateMachine.Configure(FsoUpdateInformationState.ReadyToBeUploaded)
                .OnEntry(() => PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger.UpdateIsNeeded));
        }

        private void ConfigureReadyToFixUnstableFsoState()
        {
            stateMachine.Configure(FsoUpdateInformationState.ReadyToFixUnstableFso)
                .OnEntry(() => PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger.MayNeedUpdate));
        }

        private void ConnectEvents()
        {
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Subscribe(StartUploadingCommandRaisedEventHandler);
        }

        private void InitializeStateMachine()
        {
            stateMachine = new StateMachine<FsoUpdateInformationState, FsoUpdateInformationTrigger>(FsoUpdateInformationState.Initial);
            // The other states permit no triggers, so a further Fire after the first transition is
            // logged here rather than raising Stateless's default exception.
            stateMachine.OnUnhandledTrigger((state, trigger) => logger.Debug($"Unhandled trigger caught. State: {state}, Trigger: {trigger}"));

            ConfigureInitialState();
            ConfigureReadyToBeUploadedState();
            ConfigureReadyToFixUnstableFsoState();
            ConfigurePackageInvalidIncompatibleOrUpdateNotNeededState();
        }

        private void PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger? trigger)
        {
            // The event carries this model, the state the machine is in at the moment of the call,
            // and the trigger.
            var fsoUpdateInformationChanged = new FsoUpdateInformationStateChanged(this, stateMachine.State, trigger);
            var arg = new IdentifiableEventArgs<FsoUpdateInformationStateChanged>(sharedViewModelIdentifer, fsoUpdateInformationChanged);
            eventAggregator.GetEvent<FsoUpdateInformationStateChangedEvent>().Publish(arg);
        }

        private void StartUploadingCommandRaisedEventHandler(IdentifiableEventArgs args)
        {
            // Several models can share the aggregator; only the one whose identifier matches
            // reacts.
            if (args == null || args.Identifier != sharedViewModelIdentifer)
            {
                return;
            }

            // The start request is announced first, and the acceptance event with the firmware
            // details follows it.
            PublishFsoUpdateInformationStateChangedEvent(FsoUpdateInformationTrigger.StartUploadingRequested);

            // The DTO takes the package version as text via PackageVersion.ToString().
            var firmwareDTO = new FsoFirmwareToBeUploadedDTO(FsoModuleAndPackageData.DriveFsoModuleType, FsoModuleAndPackageData.PackageVersion.ToString(), FsoModuleAndPackageData.PackagePath);
            var arg = new IdentifiableEventArgs<FsoFirmwareToBeUploadedDTO>(sharedViewModelIdentifer, firmwareDTO);
            eventAggregator.GetEvent<FsoFirmwareUpdateAccepted>().Publish(arg);
        }

        private void UnsubscribeFromEvents()
        {
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Unsubscribe(StartUploadingCommandRaisedEventHandler);
        }

        #region IDisposable Support

        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing, and so does a call with disposing set to false.
            if (disposedValue || !disposing)
            {
                return;
            }

            // Resets the data to Empty and stops listening for upload requests; disposedValue is
            // set only afterwards.
            FsoModuleAndPackageData = FsoModuleAndPackageData.Empty;
            UnsubscribeFromEvents();

            disposedValue = true;
        }

        #endregion IDisposable Support
    }
}
