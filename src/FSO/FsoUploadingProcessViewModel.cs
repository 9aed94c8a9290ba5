/*
 * Runs a firmware update of one connected drive as three stages in order: a safety backup of
 * parameters, the FSO firmware upload, and its verification, each shown as a progress bar item. A
 * Stateless state machine sequences the stages. Entering a stage starts its progress view model's
 * work. When that view model's ProgressState becomes Finished or Error, the matching success or
 * failure trigger moves the machine on. Failure and success states show a result dialog, and its
 * Closed handler publishes the outcome through the event aggregator. Initialize must receive a
 * drive and package data before Start is enabled or any stage has work.
 */
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.FirmwareLoader;
using Core.Common;
using Core.Lib;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using Core.Lib.UserControls.MessageWindowServices;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Windows;
using Stateless;
using Microsoft.Practices.Prism.PubSubEvents;
using Core.Lib.OperatingSystem;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Builds on BaseViewModel, whose NotifyPropertyChanged raises the binding updates that the
    /// property setters and state entry actions below rely on.
    /// </summary>
    public class FsoUploadingProcessViewModel : BaseViewModel, IFsoUploadingProcessViewModel
    {
        /// <summary>
        /// These XPath constants are localization keys, resolved through the localization provider
        /// each time a text or dialog is built.
        /// </summary>
        private const string backupFailureDialogLastMessageXPath = "/FirmwareManager/FSO/ContactDravevioSupport";
        private const string backupFailureWithContinuationDialogLastMessageXPath = "/FirmwareManager/FSO/BackupFailureWithContinuationPossible";
        private const string dialogContinueButtonXPath = "/FirmwareManager/Views/UserControls/ContinueButton";
        private const string dialogDoneCaptionXPath = "/FirmwareManager/Views/UserControls/DialogCaptionOnSuccess";
        private const string dialogErrorCaptionXPath = "/FirmwareManager/Views/UserControls/DialogCaptionOnFail";
        private const string dialogExitButtonXPath = "/Core/UserControls/Dialogs/GeneralErrorDialog/ExitButtonText";
        private const string dialogNextButtonXPath = "/FirmwareManager/Views/UserControls/NextButton";
        private const string firmawreUploadFailureDialogLastMessageXPath = "/FirmwareManager/FSO/FirmawreUploadFailureDialogLastMessage";
        private const string firmwareUploadedSuccessfullyXPath = "/FirmwareManager/FSO/FirmwareUploadedSuccessfully";
        private const string firmwareUploadFailedXPath = "/FirmwareManager/FSO/FirmwareUploadFailed";
        private const string firmwareUploadVerificationHeaderXPath = "/FirmwareManager/FSO/FirmwareUpdateVerification/Header";
        private const string fsoConfigurationBackupHeaderXPath = "/FirmwareManager/FSO/Uploading/FsoConfigurationBackupHeader";
        private const string fsoFirmwareDownloadHeaderXPath = "/FirmwareManager/FSO/Uploading/FsoFirmwareDownloadHeader";
        private const string fsoFirmwareUpdateHeaderXPath = "/FirmwareManager/FSO/FsoFirmwareUpdateHeader";
        private const string parametersBackupFailedXPath = "/FirmwareManager/FSO/BackupFailed";

        private readonly IDeterminateProgressViewModelProvider determinateProgressViewModelProvider;
        private readonly IDialogTypeDeducer dialogTypeDeducer;
        private readonly IEventAggregator eventAggregator;
        private readonly IExplorerLauncher explorerLauncher;
        private readonly IFileSystem fileSystem;
        private readonly ICustomLogger logger;

        private string cancelProcedureButtonText;
        private IUiDriveContainer driveContainer;
        private string estimatedOperationTime;
        /// <summary>
        /// Set by OnBackupFailed and read by OnBackupFailedDialogClosed. It records whether the
        /// dialog offered a Continue button, which happens only when the drive was still connected.
        /// </summary>
        private bool firmwareUpdateCanBeContinuedAfterBackupFailure;
        /// <summary>
        /// Passed to the upload and verification progress view models and released in Dispose.
        /// </summary>
        private IFsoPackageReader fsoFirmwareReader;
        private FsoFirmwareToBeUploadedDTO fsoFirmwareToBeUploadedDTO;
        private IFsoWorkHandlerContext fsoWorkHandlerContext;
        private ILocalizationProvider localizationProvider;
        /// <summary>
        /// Tags the abort and finished events so subscribers can match them to the owning shared
        /// view model. Initialize stores it even when it returns early.
        /// </summary>
        private Guid sharedViewModelIdentifer;
        private string startProcedureButtonText;

        public FsoUploadingProcessViewModel(ICustomLogger logger, IEventAggregator eventAggregator,
                                            ILocalizationProvider localizationProvider, IExplorerLauncher explorerLauncher,
                                            IFileSystem fileSystem, IDeterminateProgressViewModelProvider determinateProgressViewModelProvider,
                                            IBackupFileNameProvider backupFileNameProvider, IMessageWindowService messageWindowService,
                                            IDialogTypeDeducer dialogTypeDeducer, IFsoPackageReader fsoFirmwareReader)
        {
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.localizationProvider = localizationProvider;
            this.explorerLauncher = explorerLauncher;
            this.fileSystem = fileSystem;
            this.determinateProgressViewModelProvider = determinateProgressViewModelProvider;
            this.dialogTypeDeducer = dialogTypeDeducer;
            this.fsoFirmwareReader = fsoFirmwareReader;

            MessageWindowService = messageWindowService;
            BackupPathManager = backupFileNameProvider;
            // The backup mode is fixed here, while the backup path is set later in Initialize from
            // the drive.
            BackupPathManager.BackupType = BackupType.SafetyBackup;

            // Localized texts are set before the progress bar items exist. The first estimate
            // computed here is therefore 0, because EstimatedTimeInMinutes returns 0 while
            // ProgressBarsStackControlViewModel is null. ConfigureProgressBarsViewModels
            // recomputes it later.
            InitializeLocalizationProvider();
            // The machine must exist before any command or getter reads StateMachine.State.
            InitializeStateMachine();
            ConfigureNotes();
            ConfigureProgressBarStackItems();

            // Started is permitted only in NotStarted. In any other state it reaches the
            // unhandled-trigger handler, which logs a warning instead of throwing.
            StartProcedureCommand = new DelegateCommand(() => StateMachine.Fire(UploadingProcessTrigger.Started));
            CancelProcedureCommand = new DelegateCommand(OnCancel);
        }

        /// <summary>
        /// Its Path is the backup file that is deleted after success or opened after a failure.
        /// </summary>
        public IBackupFileNameProvider BackupPathManager { get; protected internal set; }

        public bool CancelButtonEnabled
        {
            // Cancel is allowed only before the process starts. NotifyButtonsStateChanged raises
            // this change whenever NotStarted or CreatingBackup is entered.
            get { return StateMachine.State == UploadingProcessState.NotStarted; }
        }

        public string CancelProcedureButtonText
        {
            get { return cancelProcedureButtonText; }
            private set
            {
                if (cancelProcedureButtonText == value) { return; }

                cancelProcedureButtonText = value;
                NotifyPropertyChanged(nameof(CancelProcedureButtonText));
            }
        }

        public DelegateCommand CancelProcedureCommand { get; }

        public string EstimatedOperationTime
        {
            get { return estimatedOperationTime; }
            private set
            {
                if (estimatedOperationTime == value) { return; }

                estimatedOperationTime = value;
                NotifyPropertyChanged(nameof(EstimatedOperationTime));
            }
        }

        public IProgressBarStackItemViewModel FirmwareUploadViewModel { get; protected internal set; }

        public IProgressBarStackItemViewModel FirmwareVerificationViewModel { get; protected internal set; }

        public bool IsProcessRunning
        {
            get
            {
                // PostBackupFailureDecision counts as running, so the process stays running while
                // the backup-failure dialog waits for the user. Only NotStarted, Failed and
                // Summary report false.
                return StateMachine.State != UploadingProcessState.NotStarted &&
                       StateMachine.State != UploadingProcessState.Failed &&
                       StateMachine.State != UploadingProcessState.Summary;
            }
        }

        /// <summary>
        /// Static notes shown with the procedure. Built in ConfigureNotes and disposed in Dispose.
        /// </summary>
        public IBulletPointListViewModel NotesDuringTheProcedure { get; private set; }

        public IProgressBarStackItemViewModel ParametersBackupViewModel { get; protected internal set; }

        public IProgressBarsStackControlViewModel ProgressBarsStackControlViewModel { get; private set; }

        public bool StartButtonEnabled
        {
            // A missing container or drive yields false through the null-coalescing chain. Drive
            // connection events re-raise this property through OnDriveConnectionChanged.
            get { return StateMachine.State == UploadingProcessState.NotStarted && (driveContainer?.Drive?.IsConnected ?? false); }
        }

        public string StartProcedureButtonText
        {
            get { return startProcedureButtonText; }
            private set
            {
                if (startProcedureButtonText == value) { return; }

                startProcedureButtonText = value;
                NotifyPropertyChanged(nameof(StartProcedureButtonText));
            }
        }

        public DelegateCommand StartProcedureCommand { get; }

        /// <summary>
        /// Becomes false only when the user chooses to continue without a backup. That drops the
        /// backup row from later result dialogs.
        /// </summary>
        protected bool BackupBulletPointVisible => ParametersBackupViewModel.Visible;

        /// <summary>
        /// Sums the estimated times of the visible items only. For example, visible items reporting
        /// 3 and 10 plus a hidden item reporting 4 give 13. A null item or a null progress view
        /// model adds 0.
        /// </summary>
        protected internal uint EstimatedTimeInMinutes
        {
            get
            {
                uint estimatedTime = 0;
                if (ProgressBarsStackControlViewModel == null) { return estimatedTime; }

                foreach (IProgressBarStackItemViewModel progressBarStackItemViewModel in ProgressBarsStackControlViewModel.ProgressBarStackItems)
                {
                    if (progressBarStackItemViewModel == null || !progressBarStackItemViewModel.Visible) { continue; }

                    estimatedTime += progressBarStackItemViewModel.DeterminateProgressViewModel?.EstimatedTime ?? 0;
                }

                return estimatedTime;
            }
        }

        protected internal IMessageWindowService MessageWindowService { get; set; }

        protected internal StateMachine<UploadingProcessState, UploadingProcessTrigger> StateMachine { get; set; }

        /// <summary>
        /// Requires a drive and firmware data. If either is null, the method logs and returns
        /// having stored only the identifier, so the Start button stays disabled and no stage has
        /// work configured.
        /// </summary>
        public void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer,
                               IFsoWorkHandlerContext fsoWorkHandlerContext, FsoFirmwareToBeUploadedDTO fsoFirmwareToBeUploadedDTO)
        {
            logger.Info("Initialization has started.");
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;

            if (driveContainer?.Drive == null)
            {
                logger.Error("Drive was null.");
                return;
            }

            if (fsoFirmwareToBeUploadedDTO == null)
            {
                logger.Error("FSO firmware data was null.");
                return;
            }

            this.driveContainer = driveContainer;
            this.fsoWorkHandlerContext = fsoWorkHandlerContext;
            this.fsoFirmwareToBeUploadedDTO = fsoFirmwareToBeUploadedDTO;

            // The default path must be set before ConfigureProgressBarsViewModels, which hands
            // BackupPathManager to the backup progress view model.
            BackupPathManager.SetDefaultPath(this.driveContainer.Drive);

            NotifyPropertyChanged(nameof(StartButtonEnabled));
            // From here on, connection changes re-evaluate StartButtonEnabled.
            SubscribeToDriveConnectionChanges(this.driveContainer);
            ConfigureProgressBarsViewModels();

            // The package path goes to the same reader instance that was just passed to the upload
            // and verification progress view models.
            fsoFirmwareReader.Initialize(fsoFirmwareToBeUploadedDTO.FsoFirmwarePackagePath);

            logger.Info("Initialized successfully.");
        }

        /// <summary>
        /// Identifies the stage by reference comparison with each stack item's current progress
        /// view model, then fires that stage's success or failure trigger. A view model matching
        /// none of them is ignored.
        /// </summary>
        protected internal void FireTriggerBasedOnProgressViewModel(IDeterminateProgressViewModel progressViewModel)
        {
            if (progressViewModel == null) { return; }

            if (progressViewModel == ParametersBackupViewModel?.DeterminateProgressViewModel)
            {
                FireTriggerBasedOnProgressState(progressViewModel.ProgressState, UploadingProcessTrigger.BackupCreated, UploadingProcessTrigger.BackupFailed);
            }
            else if (progressViewModel == FirmwareUploadViewModel?.DeterminateProgressViewModel)
            {
                FireTriggerBasedOnProgressState(progressViewModel.ProgressState, UploadingProcessTrigger.FirmwareUploaded, UploadingProcessTrigger.FirmwareUploadFailed);
            }
            else if (progressViewModel == FirmwareVerificationViewModel?.DeterminateProgressViewModel)
            {
                FireTriggerBasedOnProgressState(progressViewModel.ProgressState, UploadingProcessTrigger.VerificationSucceeded, UploadingProcessTrigger.VerificationFailed);
            }
        }

        /// <summary>
        /// Entry action of PostBackupFailureDecision. By default the dialog offers a single Exit
        /// button and no continuation. If the drive is still connected, it offers Continue as OK
        /// and Exit as Cancel and allows continuation. For example, with the drive disconnected
        /// only Exit is offered, so closing the dialog aborts the update.
        /// </summary>
        protected internal void OnBackupFailed()
        {
            logger.Error("Backup has failed.");

            var taskResults = new List<TaskResult>
                (
                    new[] {new TaskResult(localizationProvider.GetTranslation(fsoConfigurationBackupHeaderXPath), TaskResultState.Failure)}
                );

            MessageBoxButton messageWindowLayoutConfiguration = MessageBoxButton.OK;
            Dictionary<MessageBoxResult, string> dialogButtonsTranslations = new Dictionary<MessageBoxResult, string>
                {
                    {MessageBoxResult.OK, dialogExitButtonXPath}
                };
            string lastMessageXPath = backupFailureDialogLastMessageXPath;

            // Reset on every failure, so a value left from an earlier failure cannot allow
            // continuation once the drive is disconnected.
            firmwareUpdateCanBeContinuedAfterBackupFailure = false;

            if (driveContainer.Drive?.IsConnected ?? false)
            {
                messageWindowLayoutConfiguration = MessageBoxButton.OKCancel;
                dialogButtonsTranslations = new Dictionary<MessageBoxResult, string>
                    {
                        {MessageBoxResult.OK, dialogContinueButtonXPath},
                        {MessageBoxResult.Cancel, dialogExitButtonXPath}
                    };
                lastMessageXPath = backupFailureWithContinuationDialogLastMessageXPath;

                firmwareUpdateCanBeContinuedAfterBackupFailure = true;
            }

            ShowOperationResultDialog(dialogErrorCaptionXPath, parametersBackupFailedXPath,
                                      dialogButtonsTranslations, lastMessageXPath, taskResults,
                                      OnBackupFailedDialogClosed, messageWindowLayoutConfiguration);
        }

        /// <summary>
        /// Only publishes the abort event and leaves the state machine unchanged. The command is
        /// meaningful only in NotStarted, where CancelButtonEnabled is true.
        /// </summary>
        protected internal void OnCancel()
        {
            logger.Debug("FSO uploading process has been canceled.");

            eventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Publish(new IdentifiableEventArgs(sharedViewModelIdentifer));
        }

        /// <summary>
        /// Entry action of Failed when reached through FirmwareUploadFailed.
        /// </summary>
        protected internal void OnFirmwareUploadFailed()
        {
            logger.Error("FSO firmware download has failed.");

            List<TaskResult> taskResults = new List<TaskResult>();
            // The backup row is reported as succeeded only while the backup bar is visible.
            // Reaching the upload means the backup either finished or was skipped and hidden.
            if (BackupBulletPointVisible)
            {
                taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoConfigurationBackupHeaderXPath), TaskResultState.Success));
            }

            taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoFirmwareDownloadHeaderXPath), TaskResultState.Failure));

            ShowOperationResultDialog(dialogErrorCaptionXPath, firmwareUploadFailedXPath,
                                      new Dictionary<MessageBoxResult, string>
                                      {
                                          {MessageBoxResult.OK, dialogExitButtonXPath}
                                      },
                                      firmawreUploadFailureDialogLastMessageXPath, taskResults,
                                      OnFirmwareUploadFailedDialogClosed);
        }

        /// <summary>
        /// Handler that StartOperation attaches to the running stage's progress view model.
        /// </summary>
        protected internal void OnOperationProgressStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null) { return; }
            if (e.PropertyName != nameof(IDeterminateProgressViewModel.ProgressState)) { return; }

            IDeterminateProgressViewModel progressViewModel = sender as IDeterminateProgressViewModel;
            if (progressViewModel == null) { return; }
            // Only terminal states are passed on. NotSet and InProgress updates are ignored while
            // the work runs.
            if (progressViewModel.ProgressState == ProgressState.NotSet || progressViewModel.ProgressState == ProgressState.InProgress) { return; }

            // Detaching before firing means each stage fires at most one trigger, even if its
            // ProgressState changes again later.
            progressViewModel.PropertyChanged -= OnOperationProgressStateChanged;

            FireTriggerBasedOnProgressViewModel(progressViewModel);
        }

        /// <summary>
        /// Entry action of Summary, which is reached only after verification succeeds. The upload
        /// and verification rows are therefore always reported as succeeded.
        /// </summary>
        protected internal void OnProcessSucceeded()
        {
            logger.Info("FSO firmware update has succeeded.");

            List<TaskResult> taskResults = new List<TaskResult>();
            if (BackupBulletPointVisible)
            {
                taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoConfigurationBackupHeaderXPath), TaskResultState.Success));
            }

            taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoFirmwareDownloadHeaderXPath), TaskResultState.Success));
            taskResults.Add(new TaskResult(localizationProvider.GetTranslation(firmwareUploadVerificationHeaderXPath), TaskResultState.Success));

            ShowOperationResultDialog(dialogDoneCaptionXPath, firmwareUploadedSuccessfullyXPath,
                                      new Dictionary<MessageBoxResult, string>
                                      {
                                          {MessageBoxResult.OK, dialogNextButtonXPath}
                                      },
                                      string.Empty, taskResults, OnProcessSucceededDialogClosed);
        }

        /// <summary>
        /// Entry action of Failed when reached through VerificationFailed. It shares the upload
        /// failure's closed handler, so both failures offer the backup location and publish an
        /// unsuccessful finish.
        /// </summary>
        protected internal void OnUploadVerificationFailed()
        {
            logger.Error("FSO update verification has failed.");

            List<TaskResult> taskResults = new List<TaskResult>();
            if (BackupBulletPointVisible)
            {
                taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoConfigurationBackupHeaderXPath), TaskResultState.Success));
            }

            taskResults.Add(new TaskResult(localizationProvider.GetTranslation(fsoFirmwareDownloadHeaderXPath), TaskResultState.Success));
            taskResults.Add(new TaskResult(localizationProvider.GetTranslation(firmwareUploadVerificationHeaderXPath), TaskResultState.Failure));

            ShowOperationResultDialog(dialogErrorCaptionXPath, "/FirmwareManager/FSO/FirmwareUpdateVerification/Failed",
                                      new Dictionary<MessageBoxResult, string>
                                      {
                                          {MessageBoxResult.OK, dialogExitButtonXPath}
                                      },
                                      "/FirmwareManager/FSO/FirmwareUpdateVerification/FailedLastMessage", taskResults,
                                      OnFirmwareUploadFailedDialogClosed);
        }

        /// <summary>
        /// Each released field is set to null, so later Dispose calls skip those guarded blocks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLanguageChanged;
                localizationProvider = null;
            }

            if (fsoFirmwareReader != null)
            {
                fsoFirmwareReader.Dispose();
                fsoFirmwareReader = null;
            }

            if (NotesDuringTheProcedure != null)
            {
                NotesDuringTheProcedure.Dispose();
                NotesDuringTheProcedure = null;
            }

            if (driveContainer != null)
            {
                driveContainer.Unsubscribe(OnDriveConnectionChanged);
                driveContainer = null;
            }

            ParametersBackupViewModel?.Dispose();
            FirmwareUploadViewModel?.Dispose();
            FirmwareVerificationViewModel?.Dispose();
        }

        private void ConfigureCreatingBackupState()
        {
            // Entering CreatingBackup refreshes Start and Cancel, which both become disabled, and
            // starts the backup work. The outcome arrives through OnOperationProgressStateChanged.
            StateMachine.Configure(UploadingProcessState.CreatingBackup)
                        .OnEntry(() =>
                                 {
                                     NotifyButtonsStateChanged();
                                     StartOperation(ParametersBackupViewModel);
                                 })
                        .Permit(UploadingProcessTrigger.BackupCreated, UploadingProcessState.UploadingFirmware)
                        .Permit(UploadingProcessTrigger.BackupFailed, UploadingProcessState.PostBackupFailureDecision);
        }

        private void ConfigureFailedState()
        {
            // Entry actions run only for the two listed triggers. Entering through
            // DecidedToAbortTheUpdate shows nothing here, because OnBackupFailedDialogClosed
            // already handled that dialog and publishes the finish event itself. Reset is the only
            // permitted exit.
            StateMachine.Configure(UploadingProcessState.Failed)
                        .OnEntryFrom(UploadingProcessTrigger.FirmwareUploadFailed, OnFirmwareUploadFailed)
                        .OnEntryFrom(UploadingProcessTrigger.VerificationFailed, OnUploadVerificationFailed)
                        .Permit(UploadingProcessTrigger.Reset, UploadingProcessState.NotStarted);
        }

        private void ConfigureFirmwareUploadVerificationState()
        {
            // A successful verification ends in Summary. A failed one goes to Failed.
            StateMachine.Configure(UploadingProcessState.UploadVerification)
                        .OnEntry(() => StartOperation(FirmwareVerificationViewModel))
                        .Permit(UploadingProcessTrigger.VerificationSucceeded, UploadingProcessState.Summary)
                        .Permit(UploadingProcessTrigger.VerificationFailed, UploadingProcessState.Failed);
        }

        private void ConfigureNotes()
        {
            NotesDuringTheProcedure = new BulletPointListViewModel(localizationProvider);
            // Bullet text keys for the procedure notes, resolved by the list view model through
            // the same localization provider.
            NotesDuringTheProcedure.Initialize(fsoFirmwareUpdateHeaderXPath,
                                               new List<string>
                                               {
                                                   "FirmwareManager/FSO/UpdateNotes/StopTheDrive",
                                                   "FirmwareManager/Common/Views/ConnectUsb",
                                                   "FirmwareManager/Common/Views/ConnectPower",
                                                   "FirmwareManager/FSO/UpdateNotes/FsoMustBeConnected"
                                               });
        }

        private void ConfigureNotStartedState()
        {
            // Re-entering NotStarted, which only happens through Reset from Failed, re-enables the
            // buttons through the property notifications.
            StateMachine.Configure(UploadingProcessState.NotStarted)
                        .OnEntry(NotifyButtonsStateChanged)
                        .Permit(UploadingProcessTrigger.Started, UploadingProcessState.CreatingBackup);
        }

        private void ConfigurePostBackupFailureDecision()
        {
            // Waits for the user's choice in the backup-failure dialog. OnBackupFailedDialogClosed
            // fires one of the two permitted triggers.
            StateMachine.Configure(UploadingProcessState.PostBackupFailureDecision)
                        .OnEntryFrom(UploadingProcessTrigger.BackupFailed, OnBackupFailed)
                        .Permit(UploadingProcessTrigger.DecidedToContinueWithoutBackup, UploadingProcessState.UploadingFirmware)
                        .Permit(UploadingProcessTrigger.DecidedToAbortTheUpdate, UploadingProcessState.Failed);
        }

        private void ConfigureProgressBarStackItems()
        {
            // Items are created once in the constructor and added in stage order.
            // EstimatedTimeInMinutes iterates them in that order. Their progress view models are
            // attached later by ConfigureProgressBarsViewModels.
            ParametersBackupViewModel = new ProgressBarStackItemViewModel(localizationProvider, fsoConfigurationBackupHeaderXPath);
            FirmwareUploadViewModel = new ProgressBarStackItemViewModel(localizationProvider, fsoFirmwareDownloadHeaderXPath);
            FirmwareVerificationViewModel = new ProgressBarStackItemViewModel(localizationProvider, firmwareUploadVerificationHeaderXPath);
            ProgressBarsStackControlViewModel = new ProgressBarsStackControlViewModel();

            ProgressBarsStackControlViewModel.Add(ParametersBackupViewModel);
            ProgressBarsStackControlViewModel.Add(FirmwareUploadViewModel);
            ProgressBarsStackControlViewModel.Add(FirmwareVerificationViewModel);
        }

        private void ConfigureProgressBarsViewModels()
        {
            // Disposes progress view models left by an earlier Initialize before replacing them.
            // Each call then binds the stages to the current drive, reader and context.
            ParametersBackupViewModel.DeterminateProgressViewModel?.Dispose();
            FirmwareUploadViewModel.DeterminateProgressViewModel?.Dispose();
            FirmwareVerificationViewModel.DeterminateProgressViewModel?.Dispose();

            ParametersBackupViewModel.DeterminateProgressViewModel = determinateProgressViewModelProvider.GetSafetyBackupProgressViewModel(driveContainer.Drive, BackupPathManager, 1);
            FirmwareUploadViewModel.DeterminateProgressViewModel = determinateProgressViewModelProvider.GetFsoFirmwareUploadProgressViewModel(driveContainer.Drive, fsoFirmwareReader, fsoWorkHandlerContext, fsoFirmwareDownloadHeaderXPath, 25);
            FirmwareVerificationViewModel.DeterminateProgressViewModel = determinateProgressViewModelProvider.GetFsoVerificationProgressViewModel(driveContainer.Drive, fsoFirmwareReader, fsoWorkHandlerContext, firmwareUploadVerificationHeaderXPath, 5);

            UpdateEstimatedOperationTime();
        }

        private void ConfigureSummaryState()
        {
            // Summary permits no triggers, so it is terminal for this machine.
            StateMachine.Configure(UploadingProcessState.Summary)
                        .OnEntry(OnProcessSucceeded);
        }

        private void ConfigureUploadingFirmwareState()
        {
            // A successful upload moves on to verification. A failed upload goes to Failed.
            StateMachine.Configure(UploadingProcessState.UploadingFirmware)
                        .OnEntry(() => StartOperation(FirmwareUploadViewModel))
                        .Permit(UploadingProcessTrigger.FirmwareUploaded, UploadingProcessState.UploadVerification)
                        .Permit(UploadingProcessTrigger.FirmwareUploadFailed, UploadingProcessState.Failed);
        }

        private void DeleteBackupFile(string backupFilePath)
        {
            // Deletes the backup only if this run's backup stage finished. A file that is already
            // missing is logged and skipped.
            if (ParametersBackupViewModel.DeterminateProgressViewModel.ProgressState != ProgressState.Finished) { return; }

            if (!fileSystem.File.Exists(backupFilePath))
            {
                logger.Debug("FSO configuration backup file has already been removed or renamed - deleting canceled.");
                return;
            }

            try
            {
                fileSystem.File.Delete(backupFilePath);
            }
            catch (Exception ex)
            {
                logger.Error($"Deletion of the FSO configuration backup file has failed: {ex.Message}");
            }
        }

        private void FireTriggerBasedOnProgressState(ProgressState progressState, UploadingProcessTrigger successTrigger, UploadingProcessTrigger failureTrigger)
        {
            // Only Finished and Error fire a trigger. Any other ProgressState leaves the machine
            // unchanged.
            logger.Debug("Current state: " + Enum.GetName(typeof(UploadingProcessState), StateMachine.State));

            if (progressState == ProgressState.Finished)
            {
                logger.Debug($"Triggered {Enum.GetName(typeof(UploadingProcessTrigger), successTrigger)} ");
                StateMachine.Fire(successTrigger);
            }
            else if (progressState == ProgressState.Error)
            {
                logger.Debug($"Triggered {Enum.GetName(typeof(UploadingProcessTrigger), failureTrigger)} ");
                StateMachine.Fire(failureTrigger);
            }
        }

        private void InitializeLocalizationProvider()
        {
            localizationProvider.LanguageChanging += OnLanguageChanged;
            SetLocalizedTexts();
        }

        private void InitializeStateMachine()
        {
            StateMachine = new StateMachine<UploadingProcessState, UploadingProcessTrigger>(UploadingProcessState.NotStarted);

            // Stateless throws when the current state does not permit a trigger. This handler logs
            // a warning instead, for example when Started is fired outside NotStarted.
            StateMachine.OnUnhandledTrigger((state, trigger) => logger.Warn($"Unhandled state: {state} with trigger {trigger}"));

            ConfigureNotStartedState();
            ConfigureCreatingBackupState();
            ConfigureUploadingFirmwareState();
            ConfigurePostBackupFailureDecision();
            ConfigureFailedState();
            ConfigureFirmwareUploadVerificationState();
            ConfigureSummaryState();
        }

        private void OnBackupFailedDialogClosed(object sender, EventArgs e)
        {
            // Closed handler of the backup-failure dialog. It detaches itself first so it runs
            // once per shown dialog.
            MessageWindowService.Closed -= OnBackupFailedDialogClosed;

            // Continuing requires both that a Continue button was offered and that the result is
            // OK. Any other close aborts the update.
            if (firmwareUpdateCanBeContinuedAfterBackupFailure && MessageWindowService.Result == MessageBoxResult.OK)
            {
                logger.Info("The FSO firmware update will continue without backup being created.");

                // Hiding the backup bar removes its time from the estimate and its row from later
                // dialogs before the upload stage starts.
                ParametersBackupViewModel.Visible = false;
                UpdateEstimatedOperationTime();
                StateMachine.Fire(UploadingProcessTrigger.DecidedToContinueWithoutBackup);
            }
            else
            {
                logger.Info("The FSO firmware update has been canceled due to backup creation failure.");
                // Failed has no entry action for this trigger, so the unsuccessful finish is
                // published here.
                StateMachine.Fire(UploadingProcessTrigger.DecidedToAbortTheUpdate);

                PublishFsoFirmwareUploadFinishedEvent(false);
            }
        }

        private void NotifyButtonsStateChanged()
        {
            NotifyPropertyChanged(nameof(StartButtonEnabled));
            NotifyPropertyChanged(nameof(CancelButtonEnabled));
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "e", Justification = "Required signature.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "sender", Justification = "Required signature.")]
        private void OnDriveConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(StartButtonEnabled));
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "e", Justification = "Required signature.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "sender", Justification = "Required signature.")]
        private void OnFirmwareUploadFailedDialogClosed(object sender, EventArgs e)
        {
            // Used after both upload and verification failures. It offers the backup location
            // before reporting the failure.
            MessageWindowService.Closed -= OnFirmwareUploadFailedDialogClosed;

            OpenBackupDirectoryInFileExplorer(BackupPathManager.Path);
            PublishFsoFirmwareUploadFinishedEvent(false);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "e", Justification = "Required signature.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "sender", Justification = "Required signature.")]
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            SetLocalizedTexts();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "e", Justification = "Required signature.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:Do not use unused params", MessageId = "sender", Justification = "Required signature.")]
        private void OnProcessSucceededDialogClosed(object sender, EventArgs e)
        {
            // Deletes the backup before publishing, so the file is gone by the time subscribers
            // receive the success result.
            MessageWindowService.Closed -= OnProcessSucceededDialogClosed;

            DeleteBackupFile(BackupPathManager.Path);
            PublishFsoFirmwareUploadFinishedEvent(true);
        }

        private void OpenBackupDirectoryInFileExplorer(string backupFilePath)
        {
            // Skipped when the backup stage did not finish, for example after continuing without a
            // backup. A missing file shows an error dialog instead. Otherwise the backup file path
            // is handed to the explorer launcher.
            if (ParametersBackupViewModel.DeterminateProgressViewModel.ProgressState != ProgressState.Finished) { return; }

            if (!fileSystem.File.Exists(backupFilePath))
            {
                logger.Error($"FSO configuration backup file ({backupFilePath}) doesn't exist!");
                MessageWindowService.Show(DialogType.Error, new DialogConfiguration(localizationProvider.GetTranslation("Core/UserControls/Dialogs/FileDoesNotExist"), localizationProvider.GetTranslation("Core/UserControls/Dialogs/Error"), new Guid("A7188CA9-A20F-438A-83B7-44D7EDFAEB3F"), MessageBoxButton.OK));
                return;
            }

            explorerLauncher.Start(backupFilePath);
        }

        private void PublishFsoFirmwareUploadFinishedEvent(bool succeeded)
        {
            // The result carries the firmware data and the outcome, and the event is tagged with
            // the shared identifier.
            FsoUpdateFinishedResult updateFinishedResult = new FsoUpdateFinishedResult(fsoFirmwareToBeUploadedDTO, succeeded);
            eventAggregator.GetEvent<FsoFirmwareUploadFinishedEvent>()
                           .Publish(new IdentifiableEventArgs<FsoUpdateFinishedResult>(sharedViewModelIdentifer, updateFinishedResult));
        }

        private void SetLocalizedTexts()
        {
            // Called at construction and on every LanguageChanging event, so the estimate and
            // button captions follow the selected language.
            UpdateEstimatedOperationTime();

            StartProcedureButtonText = localizationProvider.GetTranslation("/FirmwareManager/Common/Views/StartButton");
            CancelProcedureButtonText = localizationProvider.GetTranslation("/FirmwareManager/Common/Views/CancelButton");
        }

        /// <summary>
        /// Builds and shows a result dialog and routes its closing to dialogClosedAction. The
        /// closed handler must detach itself, as every handler passed here does.
        /// </summary>
        private void ShowOperationResultDialog(string captionXPath, string mainMessageXPath,
                                               Dictionary<MessageBoxResult, string> dialogButtonsTextsXPaths,
                                               string lastMessageXPath, List<TaskResult> resultList,
                                               EventHandler dialogClosedAction, MessageBoxButton buttonLayout = MessageBoxButton.OK)
        {
            // Prefers the drive name and falls back to its address. It uses an empty identifier
            // when the container or drive is absent.
            var driveId = (driveContainer?.Drive?.Name ?? driveContainer?.Drive?.DriveAddress) ?? string.Empty;
            // The drive identifier fills the second placeholder of the translated message
            // template.
            string messageLocalized = string.Format(localizationProvider.GetTranslation(mainMessageXPath), string.Empty, driveId);
            string captionLocalized = localizationProvider.GetTranslation(captionXPath);

            DialogConfiguration dialogConfiguration = new DialogConfiguration(messageLocalized, captionLocalized,
                                                                              new Guid("CA9D6C84-16D1-4F92-A0E5-6A89000805B3"),
                                                                              buttonLayout, dialogButtonsTextsXPaths,
                                                                              localizationProvider.GetTranslation(lastMessageXPath));

            // The dialog type is derived from the states in the task result list.
            DialogType dialogType = dialogTypeDeducer.Deduce(resultList);

            // Removing before adding keeps the handler attached exactly once, even if the same
            // dialog is shown again before it closes.
            MessageWindowService.Closed -= dialogClosedAction;
            MessageWindowService.Closed += dialogClosedAction;
            MessageWindowService.Show(dialogType, dialogConfiguration, resultList);
        }

        private void StartOperation(IProgressBarStackItemViewModel progressBarStackItem)
        {
            // The item must already have a progress view model, which Initialize provides. The
            // handler is attached so the stage's terminal ProgressState fires the next trigger.
            logger.Info($"{progressBarStackItem.CaptionText} started.");

            progressBarStackItem.DeterminateProgressViewModel.StartWork();
            progressBarStackItem.DeterminateProgressViewModel.PropertyChanged += OnOperationProgressStateChanged;
        }

        private void SubscribeToDriveConnectionChanges(IUiDriveContainer driveContainer)
        {
            if (driveContainer == null) { return; }

            // Unsubscribing first avoids duplicate handlers when Initialize is called more than
            // once with the same container.
            driveContainer.Unsubscribe(OnDriveConnectionChanged);
            driveContainer.Subscribe(OnDriveConnectionChanged);
        }

        private void UpdateEstimatedOperationTime()
        {
            // Called whenever the set of visible stages or the language changes. It formats the
            // summed minutes into the localized template.
            EstimatedOperationTime = string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/ProcessBar/EstimatedTime"), EstimatedTimeInMinutes);
        }
    }
}
