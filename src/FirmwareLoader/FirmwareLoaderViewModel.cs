/*
 * Base view model that moves a firmware loading screen from package selection to
 * backup-upload-restore and then to summary, using a Stateless state machine. Each instance gets
 * its own identifier, and the event handlers fire a trigger only for events that carry that
 * identifier, so several loaders can share one event aggregator. Initialize must run before any
 * matching event arrives, because it builds the machine that the handlers fire into. Subclasses
 * supply the view, the COM port and drive-event subscriptions, which are paused while the
 * backup-upload-restore state is active. Closing the lazily created view publishes an inactive
 * notice and then disposes this view model.
 */
using System;
using FirmwareManager.Common;
using FirmwareManager.Common.Events;
using FirmwareManager.Common.Models;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.ViewModel;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    internal abstract class FirmwareLoaderViewModel : BaseViewModel, IViewModel, IDisposable
    {
        #region Fields

        private readonly ICustomLogger logger;

        /// <summary>
        /// Mirror of the machine's current state, kept so that bindings get change notifications
        /// through State.
        /// </summary>
        private FirmwareLoaderState state;
        /// <summary>
        /// Created in InitializeStateMachine, so it stays null until Initialize runs.
        /// </summary>
        private Stateless.StateMachine<FirmwareLoaderState,FirmwareLoaderTrigger> stateMachine;
        /// <summary>
        /// Built on the first read of View and reused after that.
        /// </summary>
        private IView view;

        #endregion

        #region Public Properties

        public abstract bool CanClose { get; }

        public abstract bool IsViewActive { get; }

        public FirmwareLoaderViewModel(ICustomLogger logger, IEventAggregator eventAggregator, IPackageSelectorViewModel packageSelectorViewModel, ISummaryViewModel summaryViewModel)
        {
            // Set once here and never changed, so every event filter in this instance compares
            // against the same value.
            SharedViewModelIdentifer = Guid.NewGuid();
            
            this.logger = logger;
            EventAggregator = eventAggregator;
            PackageSelectorViewModel = packageSelectorViewModel;
            SummaryViewModel = summaryViewModel;
        }

        public IPackageSelectorViewModel PackageSelectorViewModel { get; private set; }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string SerializedState => string.Empty;

        public FirmwareLoaderState State
        {
            get => state;
            set
            {
                // Skipping equal values avoids an extra PropertyChanged when the machine reports
                // the state it is already in.
                if (state == value)
                {
                    return;
                }

                state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }

        public ISummaryViewModel SummaryViewModel { get; }

        public IView View
        {
            get
            {
                // The first read builds the view and wires its close handler; later reads return
                // the same instance.
                if (view == null)
                {
                    CreateAndSetupView();
                }

                return view;
            }
        }

        protected IEventAggregator EventAggregator { get; }

        protected Guid SharedViewModelIdentifer { get; }

        #endregion

        #region Methods

        public virtual void Initialize()
        {
            // The machine is built before the subscriptions, so no handler can fire into a null
            // machine.
            InitializeStateMachine();

            EventAggregator.GetEvent<LoadingPackageAcceptedEvent>().Subscribe(OnLoadingPackageAccepted);
            EventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Subscribe(OnFirmwareUploadAborted);
            EventAggregator.GetEvent<FirmwareUploadFinishedEvent>().Subscribe(OnFirmwareUploadFinished);
        }

        public virtual bool IsConnectedWith(ComPort port)
        {
            // This is the static object.Equals: it is true when both are null, false when only one
            // is null, and otherwise defers to ComPort's Equals.
            return Equals(GetComPort(), port);
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // The null check plus the reset let a repeated Dispose skip the selector that was
            // already disposed.
            if (PackageSelectorViewModel != null)
            {
                PackageSelectorViewModel.Dispose();
                PackageSelectorViewModel = null;
            }

            EventAggregator.GetEvent<LoadingPackageAcceptedEvent>().Unsubscribe(OnLoadingPackageAccepted);
            EventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Unsubscribe(OnFirmwareUploadAborted);
            EventAggregator.GetEvent<FirmwareUploadFinishedEvent>().Unsubscribe(OnFirmwareUploadFinished);

            // Called whatever the current state is, so drive subscriptions made by a subclass are
            // released on disposal.
            UnsubscribeDriveEvents();
        }

        /// <summary>
        /// Virtual so that subclasses can use the upload input payload; the base only fires
        /// LoadingPackageAccepted for this instance's events.
        /// </summary>
        protected virtual void OnLoadingPackageAccepted(IdentifiableEventArgs<FirmwareUploadInput> args)
        {
            HandleInnerEventWithFiringTheTrigger(args, FirmwareLoaderTrigger.LoadingPackageAccepted);
        }

        /// <summary>
        /// Empty hooks for subclasses; the machine calls SubscribeToDriveEvents on leaving
        /// backup-upload-restore and UnsubscribeDriveEvents on entering it.
        /// </summary>
        protected virtual void SubscribeToDriveEvents() { }

        protected virtual void UnsubscribeDriveEvents() { }

        #endregion

        #region Private Methods

        protected abstract IView CreateView();
        internal abstract ComPort GetComPort();

        private void CreateAndSetupView()
        {
            view = CreateView();
            // The view's Dispose delegate runs this cleanup: it announces that the view is
            // inactive, detaches the data context, then disposes this view model.
            view.Dispose = () =>
            {
                logger.Debug("Publishing Drive Firmware Loader View closed");

                EventAggregator.GetEvent<FirmwareViewLoadedEvent>().Publish(new ContentActiveEventArgs { IsActive = false });

                view.DataContext = null;

                Dispose();
                return null;
            };
        }

        private void HandleInnerEventWithFiringTheTrigger(IdentifiableEventArgs args, FirmwareLoaderTrigger trigger)
        {
            // Null args, or an identifier belonging to another loader, are ignored.
            if (args == null || args.Identifier != SharedViewModelIdentifer)
            {
                return;
            }

            // A trigger that the current state does not permit is swallowed by the empty
            // unhandled-trigger handler instead of throwing.
            stateMachine.Fire(trigger);
        }

        private void InitializeStateMachine()
        {
            stateMachine = new Stateless.StateMachine<FirmwareLoaderState, FirmwareLoaderTrigger>(FirmwareLoaderState.PackageSelection);

            // This replaces Stateless's default, which throws InvalidOperationException for a
            // trigger the current state does not permit, so stray or late events are dropped
            // silently.
            stateMachine.OnUnhandledTrigger((_, __) =>
            {
            });

            stateMachine.OnTransitioned(transition =>
            {
                // Keeps the bindable State in step with every transition.
                State = transition.Destination;
            });

            // OnTransitioned does not fire for the initial state, so that state is copied once by
            // hand.
            State = stateMachine.State;

            // The only way out of selection; abort or finish triggers received here are ignored.
            stateMachine.Configure(FirmwareLoaderState.PackageSelection)
                .Permit(FirmwareLoaderTrigger.LoadingPackageAccepted, FirmwareLoaderState.BackupUploadAndRestore);

            // Drive events are unsubscribed on entry and resubscribed on exit, whether the machine
            // leaves by abort back to selection or by finish to summary. Summary has no configured
            // transitions, so once it is reached every trigger is ignored.
            stateMachine.Configure(FirmwareLoaderState.BackupUploadAndRestore)
                .OnEntry(UnsubscribeDriveEvents)
                .Permit(FirmwareLoaderTrigger.FirmwareUploadAborted, FirmwareLoaderState.PackageSelection)
                .Permit(FirmwareLoaderTrigger.FirmwareUploadFinished, FirmwareLoaderState.Summary)
                .OnExit(SubscribeToDriveEvents);

            // Logs the configured machine as a DOT graph for diagnostics.
            logger.Debug(Stateless.Graph.UmlDotGraph.Format(stateMachine.GetInfo()));
        }
		
        private void OnFirmwareUploadAborted(IdentifiableEventArgs args)
        {
            HandleInnerEventWithFiringTheTrigger(args, FirmwareLoaderTrigger.FirmwareUploadAborted);
        }

        private void OnFirmwareUploadFinished(IdentifiableEventArgs<UploadingProcessResultDTO> args)
        {
            // The identifier is checked here as well, so the summary is configured only for this
            // instance's upload.
            if (args == null || args.Identifier != SharedViewModelIdentifer)
            {
                return;
            }

            // The trigger fires first, so State is already Summary when the summary is configured.
            // If the machine is not in backup-upload-restore, the trigger is ignored but Configure
            // below still runs.
            HandleInnerEventWithFiringTheTrigger(args, FirmwareLoaderTrigger.FirmwareUploadFinished);

            SummaryViewModel.Configure(args.Payload);
        }
        #endregion
    }
}
