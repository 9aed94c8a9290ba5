/*
 * Drives the FSO update window of one drive through a Stateless state machine. The path is
 * ReadingData to PackageSelection to BackupUploadAndRestore to Summary, and an aborted upload goes
 * back to PackageSelection. Initialize builds the machine, subscribes to four events and starts
 * the reading. Each event handler first initializes or configures the child view model for the
 * next state, then fires the trigger, so State changes only once that child is ready. Dispose
 * unsubscribes and then disposes the children, the package reader, the work handler context and
 * the drive container.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.FirmwareLoader;
using Microsoft.Practices.Prism.PubSubEvents;
using Stateless;
using System;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The FSO update window of one drive. It leads from reading the module and package data to
    /// the update information, the upload and the summary, and reacts only to events carrying its
    /// own identifier.
    /// </summary>
    internal class FsoFirmwareLoaderViewModel : BaseViewModel, IDriveViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ICustomLogger logger;
        private IUiDriveContainer driveContainer;
        private IFsoPackageReader fsoPackageReader;
        private IFsoWorkHandlerContext fsoWorkHandlerContext;
        private FirmwareLoaderState state;
        private StateMachine<FirmwareLoaderState, FirmwareLoaderTrigger> stateMachine;
        private IView view;

        public FsoFirmwareLoaderViewModel(
            ICustomLogger logger,
            IEventAggregator eventAggregator,
            IUiDriveContainer driveContainer,
            IFsoWorkHandlerContext fsoWorkHandlerContext,
            IFsoPackageReader fsoPackageReader,
            IFsoReadingInformationViewModel readingInformationViewModel,
            IFsoUpdateInformationViewModel updateInformationViewModel,
            IFsoUploadingProcessViewModel uploadingProcessViewModel,
            IFsoFirmwareUploadSummaryViewModel summaryViewModel)
        {
            // A new identifier per instance keeps windows for different drives from reacting to
            // each other's events.
            SharedViewModelIdentifer = Guid.NewGuid();
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.driveContainer = driveContainer;
            this.fsoWorkHandlerContext = fsoWorkHandlerContext;
            this.fsoPackageReader = fsoPackageReader;
            ReadingInformationViewModel = readingInformationViewModel;
            UpdateInformationViewModel = updateInformationViewModel;
            UploadingProcessViewModel = uploadingProcessViewModel;
            SummaryViewModel = summaryViewModel;
        }

        /// <summary>
        /// The view asks this through its CanClose delegate, so closing is refused while reading or
        /// uploading runs.
        /// </summary>
        public bool CanClose => !ReadingInformationViewModel.IsProcessRunning && !UploadingProcessViewModel.IsProcessRunning;

        public IFsoReadingInformationViewModel ReadingInformationViewModel { get; }

        public string SerializedState => string.Empty;

        public FirmwareLoaderState State
        {
            get => state;
            private set
            {
                state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }

        public IFsoFirmwareUploadSummaryViewModel SummaryViewModel { get; }

        public IFsoUpdateInformationViewModel UpdateInformationViewModel { get; }

        public IFsoUploadingProcessViewModel UploadingProcessViewModel { get; }

        public IView View
        {
            get
            {
                // Created on first access and reused afterwards.
                if (view == null)
                {
                    CreateView();
                }

                return view;
            }
        }

        private Guid SharedViewModelIdentifer { get; }

        public void AttachToDrive(int channel, int node)
        {
            driveContainer.AttachToDrive(channel, node);
        }

        /// <summary>
        /// Call once the drive is attached: the reading starts at once.
        /// </summary>
        public void Initialize()
        {
            // Built before the subscriptions and the reading start, because the handlers fire its
            // triggers.
            InitializeStateMachine();

            eventAggregator.GetEvent<FsoDataReadingFinishedEvent>().Subscribe(OnDataReadingFinished);
            eventAggregator.GetEvent<FsoFirmwareUpdateAccepted>().Subscribe(OnFirmwareUpdateAccepted);
            eventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Subscribe(OnFirmwareUploadAborted);
            eventAggregator.GetEvent<FsoFirmwareUploadFinishedEvent>().Subscribe(OnFirmwareUploadFinished);

            // Comes last, so the reading's finished event finds the subscription in place.
            ReadingInformationViewModel.Initialize(SharedViewModelIdentifer, driveContainer, fsoPackageReader, fsoWorkHandlerContext);
        }

        protected override void Dispose(bool disposing)
        {
            // driveContainer is set to null at the end, so a repeated Dispose returns here.
            if (!disposing || driveContainer == null)
            {
                return;
            }

            // Unsubscribing first keeps events from reaching handlers while the children are being
            // disposed.
            eventAggregator.GetEvent<FsoDataReadingFinishedEvent>().Unsubscribe(OnDataReadingFinished);
            eventAggregator.GetEvent<FsoFirmwareUpdateAccepted>().Unsubscribe(OnFirmwareUpdateAccepted);
            eventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Unsubscribe(OnFirmwareUploadAborted);
            eventAggregator.GetEvent<FsoFirmwareUploadFinishedEvent>().Unsubscribe(OnFirmwareUploadFinished);

            ReadingInformationViewModel.Dispose();
            UpdateInformationViewModel.Dispose();
            UploadingProcessViewModel.Dispose();
            SummaryViewModel.Dispose();
            fsoPackageReader.Dispose();
            fsoPackageReader = null;
            fsoWorkHandlerContext.Dispose();
            fsoWorkHandlerContext = null;
            // The drive is detached before its container is disposed.
            driveContainer.DetachDrive();
            driveContainer.Dispose();
            driveContainer = null;
        }

        private void CreateView()
        {
            view = new FsoFirmwareLoaderView(eventAggregator)
            {
                DataContext = this,
                IsActive = driveContainer?.Drive?.IsConnected ?? false,
                CanClose = () => CanClose
            };
            view.Dispose = () =>
            {
                // The data context goes first, so bindings do not reach the disposed view model.
                view.DataContext = null;
                Dispose();
                return null;
            };
        }

        private void InitializeStateMachine()
        {
            stateMachine = new StateMachine<FirmwareLoaderState, FirmwareLoaderTrigger>(FirmwareLoaderState.ReadingData);
            // Triggers not permitted in the current state are logged at debug level, not thrown.
            // An example is an upload event arriving in ReadingData.
            stateMachine.OnUnhandledTrigger((state, trigger) => logger.Debug($"Unhandled trigger caught. State: {state}, Trigger: {trigger}"));
            stateMachine.OnTransitioned(transition => State = transition.Destination);
            // The initial state causes no transition, so State is set once by hand.
            State = stateMachine.State;

            stateMachine.Configure(FirmwareLoaderState.ReadingData)
                .Permit(FirmwareLoaderTrigger.DataReadingFinished, FirmwareLoaderState.PackageSelection);
            stateMachine.Configure(FirmwareLoaderState.PackageSelection)
                .Permit(FirmwareLoaderTrigger.LoadingPackageAccepted, FirmwareLoaderState.BackupUploadAndRestore);
            stateMachine.Configure(FirmwareLoaderState.BackupUploadAndRestore)
                .Permit(FirmwareLoaderTrigger.FirmwareUploadAborted, FirmwareLoaderState.PackageSelection)
                .Permit(FirmwareLoaderTrigger.FirmwareUploadFinished, FirmwareLoaderState.Summary);
        }

        private bool IsOwnEvent(IdentifiableEventArgs args)
        {
            // Null arguments count as another window's event.
            return args != null && args.Identifier == SharedViewModelIdentifer;
        }

        private void OnDataReadingFinished(IdentifiableEventArgs<FsoModuleAndPackageData> args)
        {
            if (!IsOwnEvent(args))
            {
                return;
            }

            // Initialized before the trigger, so the view for PackageSelection gets a ready view
            // model.
            UpdateInformationViewModel.Initialize(SharedViewModelIdentifer, driveContainer, args.Payload);
            stateMachine.Fire(FirmwareLoaderTrigger.DataReadingFinished);
        }

        private void OnFirmwareUpdateAccepted(IdentifiableEventArgs<FsoFirmwareToBeUploadedDTO> args)
        {
            if (!IsOwnEvent(args))
            {
                return;
            }

            UploadingProcessViewModel.Initialize(SharedViewModelIdentifer, driveContainer, fsoWorkHandlerContext, args.Payload);
            stateMachine.Fire(FirmwareLoaderTrigger.LoadingPackageAccepted);
        }

        private void OnFirmwareUploadAborted(IdentifiableEventArgs args)
        {
            if (IsOwnEvent(args))
            {
                stateMachine.Fire(FirmwareLoaderTrigger.FirmwareUploadAborted);
            }
        }

        /// <summary>
        /// A failed update stays on the upload view, which shows the step that failed.
        /// </summary>
        private void OnFirmwareUploadFinished(IdentifiableEventArgs<FsoUpdateFinishedResult> args)
        {
            // A null payload is treated like a failure, and the machine stays in
            // BackupUploadAndRestore.
            if (!IsOwnEvent(args) || args.Payload?.Succeeded != true)
            {
                return;
            }

            SummaryViewModel.Configure(args.Payload.FsoFirmwareToBeUploaded);
            stateMachine.Fire(FirmwareLoaderTrigger.FirmwareUploadFinished);
        }
    }
}
