/*
 * Runs a firmware upload on a connected drive as a Stateless state machine, with an optional
 * parameter backup before the upload and a restore afterwards. InitializeProcess stores the drive,
 * sets the backup directory and builds one progress view model per step; OnStartProcedure then
 * fires Started with the user's backup decision. From there the machine goes CreatingBackup,
 * UploadingFirmware, RestoringParameters and Summary, or ends in Failed. Each step is started
 * through StartOperation, and OnOperationProgressStateChanged turns the end of that step into the
 * next trigger. backupAndRestoreSelected is shared by the guards, the estimated time and the
 * result dialogs, and it becomes AlreadyCreated once a backup succeeds.
 */
using Core.Lib.Interface;
using Core.Lib.Utils;
using FirmwareManager.Common;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using Microsoft.Practices.Prism.PubSubEvents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Abstractions;
using System.Linq;
using Stateless;
using Core.Lib.UserControls.MessageWindowServices;
using System.Windows;
using Core.Lib.SerialPorts;
using Core.Common;
using Core.Lib.Events;
using Core.Lib.Files.Dialog;
using Core.Lib.UsageAnalytics;

namespace FirmwareManager.FirmwareLoader
{
    public class DriveUploadingProcessViewModel : UploadingProcessViewModel, IDriveUploadingProcessViewModel
    {
        #region Fields

        /// <summary>
        /// Localization keys for grid headers and dialog texts. Each long/short pair is chosen by
        /// IsDriveNameAndProcessedFirmareVersionAvailable.
        /// </summary>
        private const string backupGridHeaderXPath = "/FirmwareManager/Common/Views/BackupGridHeader";
        private const string changeToLocalModeAdditionalInfoXPath = "FirmwareManager/FirmwareLoader/ChangeControlModeAdditionalInfo";
        private const string changeToLocalModeTitleXPath = "FirmwareManager/FirmwareLoader/ChangeControlModeInfoTitle";
        /// <summary>
        /// Starting value of the backup decision. OnCancel also resets the decision to Create.
        /// </summary>
        private const BackupCreationDecision defaultDecision = BackupCreationDecision.Create;
        private const string parametersBackupFailedLongXPath = "/FirmwareManager/FirmwareLoader/ParametersBackupFailed";
        private const string parametersBackupFailedShortXPath = "/FirmwareManager/FirmwareLoader/ParametersBackupFailedShort";
        private const string restoreFailedLongXPath = "/FirmwareManager/FirmwareLoader/RestoreFailed";
        private const string restoreFailedShortXPath = "/FirmwareManager/FirmwareLoader/RestoreFailedShort";
        private const string restoreGridHeaderXPath = "/FirmwareManager/Common/Views/RestoreGridHeader";

        private readonly IDriveAdapterContainer driveAdapterContainer;
        private readonly IFolderBrowserDialogService folderBrowserDialogService;
        private readonly IServer server;
        private readonly IUsageAnalyticsCollector usageAnalyticsCollector;
        private readonly IUserAuthenticationLogOnUIProcess userAuthenticationLogOnUIProcess;

        /// <summary>
        /// User's backup choice. Entering UploadingFirmware from BackupCreated writes
        /// AlreadyCreated straight into this field, bypassing the setter, so no estimate update or
        /// change notification follows.
        /// </summary>
        private BackupCreationDecision backupAndRestoreSelected = defaultDecision;
        private string createBackupAndRestoreParametersText;
        /// <summary>
        /// Set only by InitializeProcess, and only for a connected drive. The state entry actions,
        /// OnFirmwareUploaded and the dialog-closed handlers dereference it without a null check.
        /// </summary>
        private IDriveContainer driveContainer;

        /// <summary>
        /// Parameterised triggers carry the backup decision, so the PermitIf guards can choose the
        /// next state from the value passed at fire time.
        /// </summary>
        private StateMachine<UploadingProcessState, UploadingProcessTrigger>.TriggerWithParameters<BackupCreationDecision> firmwareUploadedTrigger;
        private StateMachine<UploadingProcessState, UploadingProcessTrigger>.TriggerWithParameters<BackupCreationDecision> procedureStartedTrigger;
        private string selectLocationForBackupText;
        /// <summary>
        /// Control mode captured on entry to UploadingFirmware, before the upload starts.
        /// OnFirmwareUploaded uses it to switch local control back on for the reattached drive.
        /// </summary>
        private ControlModeSelection userControlMode;

        #endregion

        #region Constructors

        public DriveUploadingProcessViewModel(
            ICustomLogger logger,
            IEventAggregator eventAggregator,
            ILocalizationProvider localizationProvider,
            IFileSelectorViewModel fileSelectorViewModel,
            IFolderBrowserDialogService folderBrowserDialogService,
            IDeterminateProgressViewModelProvider determinateProgressViewModelProvider,
            IBackupFileNameProvider backupParameterFileNameProvider,
            IUserAuthenticationLogOnUIProcess userAuthenticationLogOnUIProcess,
            IFirmwareUpdateReportsService firmwareUpdateReportsService,
            IFileSystem fileSystem,
            Core.Lib.UserControls.MessageWindowServices.IMessageWindowService messageWindowService,
            ISerialPortProvider serialPortProvider,
            IDriveService driveService,
            IDialogTypeDeducer dialogTypeDeducer,
            IBulletPointListViewModel notesBeforeTheProcedure,
            IBulletPointListViewModel notesDuringTheProcedure,
            IUsageAnalyticsCollector usageAnalyticsCollector,
            IDriveAdapterContainer driveAdapterContainer,
            IServer server)
            : base(
                logger,
                eventAggregator,
                localizationProvider,
                notesBeforeTheProcedure,
                notesDuringTheProcedure,
                driveService,
                messageWindowService,
                serialPortProvider,
                dialogTypeDeducer,
                firmwareUpdateReportsService,
                fileSystem,
                determinateProgressViewModelProvider)
        {
            this.folderBrowserDialogService = folderBrowserDialogService;
            this.userAuthenticationLogOnUIProcess = userAuthenticationLogOnUIProcess;
            this.usageAnalyticsCollector = usageAnalyticsCollector;
            this.driveAdapterContainer = driveAdapterContainer;
            this.server = server;
            FileSelectorViewModel = fileSelectorViewModel;
            ParametersBackupPathManager = backupParameterFileNameProvider;

            // InitializeStateMachine runs before the property change handler is attached.
            // ConfigureFileSelector reads ParametersBackupPathManager, so it must follow the
            // assignment above. ConfigureProgressBarsStackControlViewModel creates the stack items
            // that InitializeProcess later fills.
            InitializeStateMachine();
            ConfigureFileSelector();
            ConfigureNotes();
            ConfigureProgressBarsStackControlViewModel();
        }

        #endregion

        #region Properties

        public BackupCreationDecision BackupAndRestoreSelected
        {
            get
            {
                return backupAndRestoreSelected;
            }
            set
            {
                // Equal values return early, so re-selecting the same option neither recomputes
                // the estimate nor raises PropertyChanged.
                if (backupAndRestoreSelected == value)
                {
                    return;
                }
                backupAndRestoreSelected = value;
                // The estimated time depends on this value (see EstimatedTimeInMinutes), so it is
                // recomputed before listeners are notified.
                UpdateEstimatedOperationTime();
                NotifyPropertyChanged(nameof(BackupAndRestoreSelected));
            }
        }

        public string CreateBackupAndRestoreParametersText
        {
            get
            {
                return createBackupAndRestoreParametersText;
            }
            private set
            {
                if (createBackupAndRestoreParametersText == value)
                {
                    return;
                }
                createBackupAndRestoreParametersText = value;
                NotifyPropertyChanged(nameof(CreateBackupAndRestoreParametersText));
            }
        }

        public IFileSelectorViewModel FileSelectorViewModel { get; protected internal set; }

        /// <summary>
        /// True for every state except the three listed, including CreatingBackup,
        /// UploadingFirmware and RestoringParameters.
        /// </summary>
        public bool IsProcessRunning
        {
            get
            {
                return StateMachine.State != UploadingProcessState.NotStarted
                    && StateMachine.State != UploadingProcessState.Failed
                    && StateMachine.State != UploadingProcessState.Summary;
            }
        }

        public IBackupFileNameProvider ParametersBackupPathManager { get; protected internal set; }
        public IProgressBarStackItemViewModel ParametersBackupViewModel { get; protected internal set; }
        public IProgressBarStackItemViewModel ParametersRestoreViewModel { get; protected internal set; }

        public string SelectLocationForBackupText
        {
            get
            {
                return selectLocationForBackupText;
            }
            private set
            {
                if (selectLocationForBackupText == value)
                {
                    return;
                }
                selectLocationForBackupText = value;
                NotifyPropertyChanged(nameof(SelectLocationForBackupText));
            }
        }

        /// <summary>
        /// Sums the estimates of the steps that will run, treating any missing progress model as 0.
        /// Example with backup 5, upload 10 and restore 3: Create gives 5+10+3=18, AlreadyCreated
        /// gives 10+3=13, and DoNotCreate gives 10.
        /// </summary>
        protected internal override uint EstimatedTimeInMinutes
        {
            get
            {
                uint estimatedTime = 0;
                if (BackupAndRestoreSelected == BackupCreationDecision.Create)
                {
                    estimatedTime += ParametersBackupViewModel?.DeterminateProgressViewModel?.EstimatedTime ?? 0;
                }

                estimatedTime += FirmwareUploadViewModel?.DeterminateProgressViewModel?.EstimatedTime ?? 0;

                // The restore is counted for AlreadyCreated too, because a backup taken earlier is
                // still restored after the upload.
                if (BackupAndRestoreSelected != BackupCreationDecision.DoNotCreate)
                {
                    estimatedTime += ParametersRestoreViewModel?.DeterminateProgressViewModel?.EstimatedTime ?? 0;
                }

                return estimatedTime;
            }
        }

        protected internal StateMachine<UploadingProcessState, UploadingProcessTrigger> StateMachine { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops silently if the base class rejects the input or the drive is absent or
        /// disconnected. In that case the previously stored driveContainer and progress models stay
        /// in place.
        /// </summary>
        public void InitializeProcess(IDriveContainer driveContainer, FirmwareUploadInput firmwareInfo)
        {
            if (!base.InitializeProcess(driveContainer, firmwareInfo))
            {
                return;
            }

            if (driveContainer == null || !driveContainer.IsConnected)
            {
                return;
            }

            this.driveContainer = driveContainer;
            // With AlreadyCreated a backup exists already, so its directory is kept rather than
            // reset to the drive's default path.
            if (BackupAndRestoreSelected != BackupCreationDecision.AlreadyCreated)
            {
                ParametersBackupPathManager.SetDefaultPath(this.driveContainer.Drive);
                FileSelectorViewModel.FilePath = ParametersBackupPathManager.Directory;
            }

            NotifyUserIfDriveNeedsLocalControl(driveContainer);
            // Rebuilds all three progress models for this drive, which also refreshes the
            // estimated time.
            ConfigureProgressBarsViewModels(this.driveContainer.Drive);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Sends one usage event when a backup is chosen, plus package and drive version data. Null
        /// package, software set or container values go into the dictionaries as null entries.
        /// </summary>
        protected internal void CollectAnalyticsData()
        {
            if (BackupAndRestoreSelected == BackupCreationDecision.Create)
            {
                usageAnalyticsCollector.PublishEventData("BackupAndRestoreSelected");
            }

            usageAnalyticsCollector.PublishEventData("Package info", new Dictionary<string, string>
            {
                { "FW type", ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText },
                { "Software set", ProcessedFirmwareInfo?.SelectedSoftwareSet?.Description }
            });

            usageAnalyticsCollector.PublishEventData("Drive info", new Dictionary<string, string>
            {
                { "FW type", driveContainer?.SystemSoftwareVersion }
            });
        }

        /// <summary>
        /// Identifies which step finished by reference equality with the current progress models.
        /// Any terminal state other than Success counts as failure. A model matching none of the
        /// three is ignored.
        /// </summary>
        protected internal void FireTriggerBasedOnProgressViewModel(IDeterminateProgressViewModel progressViewModel)
        {
            if (progressViewModel == null)
            {
                return;
            }

            if (progressViewModel == ParametersBackupViewModel?.DeterminateProgressViewModel)
            {
                if (progressViewModel.ProgressState == ProgressState.Success)
                {
                    StateMachine.Fire(UploadingProcessTrigger.BackupCreated);
                    return;
                }

                StateMachine.Fire(UploadingProcessTrigger.BackupFailed);
                return;
            }

            if (progressViewModel == FirmwareUploadViewModel?.DeterminateProgressViewModel)
            {
                if (progressViewModel.ProgressState == ProgressState.Success)
                {
                    // BackupAndRestoreSelected is AlreadyCreated after a successful backup, so the
                    // guard on firmwareUploadedTrigger sends the machine to RestoringParameters.
                    // With DoNotCreate it goes straight to Summary.
                    StateMachine.Fire(firmwareUploadedTrigger, BackupAndRestoreSelected);
                    return;
                }

                StateMachine.Fire(UploadingProcessTrigger.FirmwareUploadFailed);
                return;
            }

            if (progressViewModel == ParametersRestoreViewModel?.DeterminateProgressViewModel)
            {
                if (progressViewModel.ProgressState == ProgressState.Success)
                {
                    StateMachine.Fire(UploadingProcessTrigger.ParametersRestored);
                    return;
                }
                else
                {
                    StateMachine.Fire(UploadingProcessTrigger.ParametersRestoreFailed);
                }
            }
        }

        /// <summary>
        /// Entry action of Failed when reached by BackupFailed. The result grid holds only the
        /// failed backup row, and closing the dialog publishes the BackupFailed result.
        /// </summary>
        protected internal void OnBackupFailed()
        {
            List<TaskResult> results = new List<TaskResult> { new TaskResult(LocalizationProvider.GetTranslation(backupGridHeaderXPath),
                TaskResultState.Error)
            };

            string errorDetailsXPath = IsDriveNameAndProcessedFirmareVersionAvailable() ? parametersBackupFailedLongXPath : parametersBackupFailedShortXPath;
            ShowOperationResultDialog(DialogErrorCaptionXPath, errorDetailsXPath, DialogNextButtonXPath, results, new Guid("1375B3B7-DD03-4757-9BE1-BA893EEE8B67"), false, OnBackupFailedDialogClosed);
            usageAnalyticsCollector.PublishEventData("FW Loader- Backup Failed");
        }

        /// <summary>
        /// Resets the decision to Create through the setter, so the estimate and the bound checkbox
        /// update. It then publishes the abort event tagged with the shared identifier.
        /// </summary>
        protected internal override void OnCancel()
        {
            Logger.Info($"Uploading process canceled. Resetting backup creation decision to '{BackupCreationDecision.Create}'.");
            BackupAndRestoreSelected = BackupCreationDecision.Create;
            EventAggregator.GetEvent<FirmwareUploadAbortedEvent>().Publish(new IdentifiableEventArgs(SharedViewModelIdentifer));
        }

        /// <summary>
        /// Reacts only to FilePath changes. The restore progress model was built from a fixed
        /// backup path, so it is disposed and rebuilt for the new directory. The backup model
        /// receives the path manager object itself and is not rebuilt.
        /// </summary>
        protected internal void OnFileSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || e.PropertyName != nameof(FileSelectorViewModel.FilePath))
            {
                return;
            }

            ParametersBackupPathManager.Directory = FileSelectorViewModel.FilePath;
            ParametersRestoreViewModel.DeterminateProgressViewModel?.Dispose();
            ParametersRestoreViewModel.DeterminateProgressViewModel = DeterminateProgressViewModelProvider.GetRestoreBackupProgressViewModel(driveContainer?.Drive, ParametersBackupPathManager.Path);
            UpdateEstimatedOperationTime();
        }

        /// <summary>
        /// Exit action of UploadingFirmware, so it runs after a failed upload as well as a
        /// successful one. The drive is detached and searched for again by node and COM port among
        /// the connected drives. If none matches, FirmwareUploadFailed is fired.
        /// </summary>
        protected internal void OnFirmwareUploaded()
        {
            driveContainer.Detach();
            var drive = DriveService.GetAllConnectedDrives().FirstOrDefault(x => (x.DriveNode == DriveNode) && DriveComPort.Equals(SerialPortProvider.GetSerialPort(x)));
            if (drive == null)
            {
                StateMachine.Fire(UploadingProcessTrigger.FirmwareUploadFailed);
                return;
            }
            driveContainer.AttachToDrive(drive.Channel, drive.DriveNode);

            // Once reattached, the session may need the user to log on again before the restore
            // can run. RestoringParameters checks IsUserAuthenticated and fails the restore
            // without it.
            if (!driveContainer.IsUserAuthenticated)
            {
                userAuthenticationLogOnUIProcess.Authenticate(driveContainer.Channel, driveContainer.DriveNode);
            }

            // Only if the drive was in local mode before the upload is local control switched back
            // on through the server's drive object.
            if (userControlMode == ControlModeSelection.Local)
            {
                server.GetDrive(drive.Channel, drive.DriveNode).SetLocalControl(true);
            }
        }

        /// <summary>
        /// The decision is passed in from the Failed entry action. Any value other than DoNotCreate
        /// means the backup already succeeded, so a green backup row precedes the red upload row
        /// and a different dialog identifier is used.
        /// </summary>
        protected internal void OnFirmwareUploadFailed(BackupCreationDecision backupAndRestoreSelected)
        {
            List<TaskResult> results = new List<TaskResult>();
            Guid dialogGuid = new Guid("41EA2BD8-3589-4F5D-90D0-F94C60AB1F60");

            if (backupAndRestoreSelected != BackupCreationDecision.DoNotCreate)
            {
                results.Add(
                    new TaskResult(
                        LocalizationProvider.GetTranslation(backupGridHeaderXPath),
                        TaskResultState.Success));
                dialogGuid = new Guid("5C485E16-AC08-4F70-A7DE-D5A5B658F055");

            }
            results.Add(new TaskResult(LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath), TaskResultState.Error));

            string errorDetailsXPath = IsDriveNameAndProcessedFirmareVersionAvailable() ? FirmwareUploadFailedLongXPath : FirmwareUpdateFailedShortXPath;
            ShowOperationResultDialog(DialogErrorCaptionXPath, errorDetailsXPath, DialogNextButtonXPath, results, dialogGuid, false, OnFirmwareUploadFailedDialogClosed);
            usageAnalyticsCollector.PublishEventData("FW Loader- Update Failed");
        }

        /// <summary>
        /// Handles only ProgressState changes from a progress model. InProgress and Pending are
        /// ignored, so only a terminal state goes on.
        /// </summary>
        protected internal void OnOperationProgressStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.PropertyName != nameof(IDeterminateProgressViewModel.ProgressState))
            {
                return;
            }

            if (!(sender is IDeterminateProgressViewModel progressViewModel))
            {
                return;
            }

            if (progressViewModel.ProgressState == ProgressState.InProgress || progressViewModel.ProgressState == ProgressState.Pending)
            {
                return;
            }

            // Unsubscribes before firing, so each started operation produces exactly one trigger
            // even if its state changes again.
            progressViewModel.PropertyChanged -= OnOperationProgressStateChanged;

            FireTriggerBasedOnProgressViewModel(progressViewModel);
        }

        /// <summary>
        /// Rows are built as upload only. With a backup, backup is inserted at the front and
        /// restore appended, giving the order backup, upload, restore.
        /// </summary>
        protected internal void OnProcessSucceeded(bool backupAndRestorePerformed)
        {
            Guid dialogGuid = new Guid("B3DD5C32-F14D-4D68-A98F-C9AF289DE6FB");
            List<TaskResult> results = new List<TaskResult> {
                new TaskResult(
                    LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath),
                    TaskResultState.Success)
            };

            if (backupAndRestorePerformed)
            {
                results.Insert(0, new TaskResult(LocalizationProvider.GetTranslation(backupGridHeaderXPath),
                    TaskResultState.Success));

                results.Add(
                    new TaskResult(
                        LocalizationProvider.GetTranslation(restoreGridHeaderXPath),
                        TaskResultState.Success));
                dialogGuid = new Guid("C4D7A144-90B7-430F-B50F-97DC47934D8B");
            }

            string processFinishedXPath = IsDriveNameAndProcessedFirmareVersionAvailable() ? FirmwareUploadedSuccessfullyLongXPath : FirmwareUpdateSucceededShortXPath;
            ShowOperationResultDialog(DialogDoneCaptionXPath, processFinishedXPath, DialogNextButtonXPath, results, dialogGuid, true, OnProcessSucceededDialogClosed);

            usageAnalyticsCollector.PublishEventData("FW Loader- Update succeeded");
        }

        /// <summary>
        /// Entry action of Summary from ParametersRestoreFailed. Backup and upload rows are shown
        /// as succeeded and only the restore row as failed.
        /// </summary>
        protected internal void OnRestoreFailed()
        {
            List<TaskResult> results = new List<TaskResult> {
                new TaskResult(
                    LocalizationProvider.GetTranslation(backupGridHeaderXPath),
                    TaskResultState.Success),
                new TaskResult(
                    LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath),
                    TaskResultState.Success),
                new TaskResult(
                    LocalizationProvider.GetTranslation(restoreGridHeaderXPath),
                    TaskResultState.Error)
            };

            string errorDetailsXPath = IsDriveNameAndProcessedFirmareVersionAvailable() ? restoreFailedLongXPath : restoreFailedShortXPath;
            ShowOperationResultDialog(DialogErrorCaptionXPath, errorDetailsXPath, DialogNextButtonXPath, results, new Guid("55D8B3D9-F9AA-4D6A-9AC1-CF8FBEBD2561"), true, OnRestoreFailedDialogClosed);
            usageAnalyticsCollector.PublishEventData("FW Loader- Restore Failed");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Detaches the file selector handler and drops the selector, then disposes the backup and
        /// restore stack items. The firmware upload item is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (FileSelectorViewModel != null)
            {
                FileSelectorViewModel.PropertyChanged -= OnFileSelectorPropertyChanged;
                FileSelectorViewModel = null;
            }

            ParametersBackupViewModel?.Dispose();
            ParametersRestoreViewModel?.Dispose();
        }

        /// <summary>
        /// Analytics are collected before the machine starts. The current decision is passed with
        /// Started, and the NotStarted guards use it to pick the first state.
        /// </summary>
        protected override void OnStartProcedure()
        {
            CollectAnalyticsData();
            StateMachine.Fire(procedureStartedTrigger, BackupAndRestoreSelected);
        }

        protected override void SetLocalizedTexts()
        {
            base.SetLocalizedTexts();

            // Localized labels for the backup location selector and the backup checkbox.
            SelectLocationForBackupText = LocalizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/SelectLocationForBackup");
            CreateBackupAndRestoreParametersText = LocalizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/CreateBackupCheckboxText");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the drive's IsLocal flag to a control mode. It throws if Drive is null, so callers
        /// check it first where needed.
        /// </summary>
        private static ControlModeSelection GetCurrentControlMode(IDriveContainer drvController)
        {
            return drvController.Drive.IsLocal ? ControlModeSelection.Local : ControlModeSelection.Remote;
        }

        /// <summary>
        /// Entering starts the backup. Its completion fires BackupCreated, which moves to the
        /// upload, or BackupFailed, which moves to Failed.
        /// </summary>
        private void ConfigureCreatingBackupState()
        {
            StateMachine.Configure(UploadingProcessState.CreatingBackup)
                .OnEntry(() =>
                {
                    StartOperation(ParametersBackupViewModel);
                })
                .Permit(UploadingProcessTrigger.BackupCreated, UploadingProcessState.UploadingFirmware)
                .Permit(UploadingProcessTrigger.BackupFailed, UploadingProcessState.Failed);
        }

        /// <summary>
        /// The entry action depends on which trigger led here. Reset is the only way out, back to
        /// NotStarted.
        /// </summary>
        private void ConfigureFailedState()
        {
            StateMachine.Configure(UploadingProcessState.Failed)
                .OnEntryFrom(UploadingProcessTrigger.BackupFailed, OnBackupFailed)
                .OnEntryFrom(UploadingProcessTrigger.FirmwareUploadFailed, () => OnFirmwareUploadFailed(BackupAndRestoreSelected))
                .Permit(UploadingProcessTrigger.Reset, UploadingProcessState.NotStarted);
        }

        /// <summary>
        /// The selector opens the folder dialog through the injected service. It starts at the
        /// provider's directory, and later path edits go to OnFileSelectorPropertyChanged.
        /// </summary>
        private void ConfigureFileSelector()
        {
            FileSelectorViewModel.Initialize(() => folderBrowserDialogService.ShowDialog());
            FileSelectorViewModel.FilePath = ParametersBackupPathManager.Directory;
            FileSelectorViewModel.PropertyChanged += OnFileSelectorPropertyChanged;
        }

        /// <summary>
        /// Registers localization keys for the bullet lists shown before and during the procedure.
        /// </summary>
        private void ConfigureNotes()
        {
            NotesBeforeTheProcedure.Initialize(NotesHeaderXPath,
                new List<string>() {
                   "FirmwareManager/Common/Views/StopTheDriveNoteGeneric",
                   "FirmwareManager/Common/Views/ConnectUsb",
                   "FirmwareManager/Common/Views/ConnectPower",
                   "FirmwareManager/Common/Views/BackupAndRestoreNote"});

            NotesDuringTheProcedure.Initialize(NotesHeaderXPath,
                new List<string>() {
                   "FirmwareManager/Common/Views/DoNotRemoveUsb",
                   "FirmwareManager/Common/Views/DoNotCloseDC"});
        }

        /// <summary>
        /// Entering hides the progress area. The two guards on Started are complementary: Create
        /// goes through CreatingBackup, while AlreadyCreated or DoNotCreate go straight to
        /// UploadingFirmware.
        /// </summary>
        private void ConfigureNotStartedState()
        {
            StateMachine.Configure(UploadingProcessState.NotStarted)
                .OnEntry(() =>
                {
                    ProcedureProgressVisible = false;
                })
                .PermitIf(
                    procedureStartedTrigger,
                    UploadingProcessState.CreatingBackup,
                    x => x == BackupCreationDecision.Create)
                    .PermitIf(
                        procedureStartedTrigger,
                        UploadingProcessState.UploadingFirmware,
                        x => x != BackupCreationDecision.Create)
                    .OnExit(() =>
                    {
                        ProcedureProgressVisible = true;
                        var backupAndRestorePerformed = BackupAndRestoreSelected != BackupCreationDecision.DoNotCreate;

                        ParametersBackupViewModel.Visible = backupAndRestorePerformed;
                        FirmwareUploadViewModel.Visible = true;
                        ParametersRestoreViewModel.Visible = backupAndRestorePerformed;
                    });
        }

        /// <summary>
        /// The order of Add sets the display order in the stack: backup, upload, restore.
        /// </summary>
        private void ConfigureProgressBarsStackControlViewModel()
        {
            ParametersBackupViewModel = new ProgressBarStackItemViewModel(LocalizationProvider, backupGridHeaderXPath);
            ParametersRestoreViewModel = new ProgressBarStackItemViewModel(LocalizationProvider, restoreGridHeaderXPath);
            FirmwareUploadViewModel = new ProgressBarStackItemViewModel(LocalizationProvider, FirmwareUploadGridHeaderXPath);
            ProgressBarsStackControlViewModel.Add(ParametersBackupViewModel);
            ProgressBarsStackControlViewModel.Add(FirmwareUploadViewModel);
            ProgressBarsStackControlViewModel.Add(ParametersRestoreViewModel);
        }

        /// <summary>
        /// Old progress models are disposed before being replaced, so repeated InitializeProcess
        /// calls do not leave earlier ones alive. The restore model reads the backup path as it is
        /// now.
        /// </summary>
        private void ConfigureProgressBarsViewModels(IUiDrive drive)
        {
            ParametersBackupViewModel.DeterminateProgressViewModel?.Dispose();
            FirmwareUploadViewModel.DeterminateProgressViewModel?.Dispose();
            ParametersRestoreViewModel.DeterminateProgressViewModel?.Dispose();
            ParametersBackupViewModel.DeterminateProgressViewModel = DeterminateProgressViewModelProvider.GetBackupProgressViewModel(drive, ParametersBackupPathManager);
            FirmwareUploadViewModel.DeterminateProgressViewModel = DeterminateProgressViewModelProvider.GetFirmwareUploadProgressViewModel(
                drive,
                ProcessedFirmwareInfo,
                FirmwareUploadGridHeaderXPath,
                FirmwareUploadInProgressXPath,
                FirmwareUploadEstimatedTimeInMinutes);
            ParametersRestoreViewModel.DeterminateProgressViewModel = DeterminateProgressViewModelProvider.GetRestoreBackupProgressViewModel(drive, ParametersBackupPathManager.Path);
            UpdateEstimatedOperationTime();
        }

        /// <summary>
        /// Without an authenticated user after the reconnect, the restore is not started and
        /// ParametersRestoreFailed is fired at once.
        /// </summary>
        private void ConfigureRestoringParametersState()
        {
            StateMachine.Configure(UploadingProcessState.RestoringParameters)
                .OnEntry(() =>
                {
                    if (!driveContainer.IsUserAuthenticated)
                    {
                        StateMachine.Fire(UploadingProcessTrigger.ParametersRestoreFailed);
                        return;
                    }
                    StartOperation(ParametersRestoreViewModel);
                })
                .Permit(UploadingProcessTrigger.ParametersRestored, UploadingProcessState.Summary)
                .Permit(UploadingProcessTrigger.ParametersRestoreFailed, UploadingProcessState.Summary);
        }

        /// <summary>
        /// Summary is reached through firmwareUploadedTrigger only with DoNotCreate, so that path
        /// reports success without backup and restore rows.
        /// </summary>
        private void ConfigureSummaryState()
        {
            StateMachine.Configure(UploadingProcessState.Summary)
                .OnEntryFrom(firmwareUploadedTrigger, (x) => OnProcessSucceeded(false))
                .OnEntryFrom(UploadingProcessTrigger.ParametersRestored, () => OnProcessSucceeded(true))
                .OnEntryFrom(UploadingProcessTrigger.ParametersRestoreFailed, OnRestoreFailed);
        }

        /// <summary>
        /// Arriving from a successful backup marks the decision as AlreadyCreated. That value is
        /// later passed with firmwareUploadedTrigger, so the guard leads to RestoringParameters.
        /// </summary>
        private void ConfigureUploadingFirmwareState()
        {
            StateMachine.Configure(UploadingProcessState.UploadingFirmware)
                .OnEntryFrom(UploadingProcessTrigger.BackupCreated, () => backupAndRestoreSelected = BackupCreationDecision.AlreadyCreated)
                .OnEntry(() =>
                {
                    // The control mode is saved before the upload so OnFirmwareUploaded can
                    // reapply it after reconnecting.
                    userControlMode = GetCurrentControlMode(driveContainer);
                    StartOperation(FirmwareUploadViewModel);
                })
                .PermitIf(firmwareUploadedTrigger, UploadingProcessState.RestoringParameters, x => x != BackupCreationDecision.DoNotCreate)
                .PermitIf(firmwareUploadedTrigger, UploadingProcessState.Summary, x => x == BackupCreationDecision.DoNotCreate)
                .Permit(UploadingProcessTrigger.FirmwareUploadFailed, UploadingProcessState.Failed)
                .OnExit(OnFirmwareUploaded);
        }

        /// <summary>
        /// The progress area starts hidden. The parameterised triggers are created before any
        /// Configure call uses them.
        /// </summary>
        private void InitializeStateMachine()
        {
            ProcedureProgressVisible = false;
            StateMachine = new StateMachine<UploadingProcessState, UploadingProcessTrigger>(UploadingProcessState.NotStarted);
            // Unhandled triggers are logged as warnings instead of throwing the Stateless default
            // exception, for example a late trigger in Summary.
            StateMachine.OnUnhandledTrigger((UploadingProcessState state, UploadingProcessTrigger trigger) => Logger.Warn("Unhandled state-trigger; state=" + state.ToString() + " trigger=" + trigger.ToString()));

            procedureStartedTrigger = StateMachine.SetTriggerParameters<BackupCreationDecision>(UploadingProcessTrigger.Started);
            firmwareUploadedTrigger = StateMachine.SetTriggerParameters<BackupCreationDecision>(UploadingProcessTrigger.FirmwareUploaded);

            ConfigureNotStartedState();
            ConfigureCreatingBackupState();
            ConfigureUploadingFirmwareState();
            ConfigureRestoringParametersState();
            ConfigureFailedState();
            ConfigureSummaryState();
        }

        /// <summary>
        /// True only when the drive is present and in local mode, and the adapter container has a
        /// "RestoreDriveOnLocal" item for its properties.
        /// </summary>
        private bool IsDriveNeedsLocalControlForRestore(IDriveContainer driveContainer)
        {
            return driveContainer != null && driveContainer.Drive != null
                && GetCurrentControlMode(driveContainer) == ControlModeSelection.Local
                && driveAdapterContainer.ItemExist(driveContainer.Drive.DriveProperties, null, "RestoreDriveOnLocal");
        }

        private void NotifyUserIfDriveNeedsLocalControl(IDriveContainer driveContainer)
        {
            // Before the procedure, the user is shown a warning with a fixed identifier about
            // control mode for such drives. The process itself continues unchanged.
            if (IsDriveNeedsLocalControlForRestore(driveContainer))
            {
                Logger.Debug($"Drive {driveContainer.Drive.Name}{{{driveContainer.Drive.Channel}}}{{{driveContainer.Drive.DriveNode}}} is in local mode and Drive Supports Restore only in Local Control");
                DialogConfiguration additionalInfoDialogConfiguration = new DialogConfiguration(
                    LocalizationProvider.GetTranslation(changeToLocalModeAdditionalInfoXPath),
                    LocalizationProvider.GetTranslation(changeToLocalModeTitleXPath),
                    new Guid("8A38A7F0-F301-4B8E-8775-B57DCFAD4912"),
                    MessageBoxButton.OK);

                MessageWindowService.ShowDialog(DialogType.Warning, additionalInfoDialogConfiguration);
            }
        }

        /// <summary>
        /// Each dialog-closed handler removes itself from MessageWindowService.Closed first, so it
        /// runs once for its dialog.
        /// </summary>
        private void OnBackupFailedDialogClosed(object sender, EventArgs e)
        {
            MessageWindowService.Closed -= OnBackupFailedDialogClosed;
            PublishFirmwareUploadFinishedEvent(UploadingProcessResult.BackupFailed, ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, string.Empty);
        }

        private void OnFirmwareUploadFailedDialogClosed(object sender, EventArgs e)
        {
            MessageWindowService.Closed -= OnFirmwareUploadFailedDialogClosed;

            var uploadingResult = UploadingProcessResult.UploadingFailed;
            var parametersBackupFilepath = string.Empty;

            // With a backup taken, the result reports that backup succeeded before the upload
            // failed, and it includes the backup file path so it can be used later.
            if (BackupAndRestoreSelected != BackupCreationDecision.DoNotCreate)
            {
                uploadingResult = UploadingProcessResult.BackupSucceededUploadingFailed;
                parametersBackupFilepath = ParametersBackupPathManager.Path;
            }

            PublishFirmwareUploadFinishedEvent(uploadingResult, ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, parametersBackupFilepath);
        }

        /// <summary>
        /// async void as an event handler. The report is awaited before the finished event is
        /// published, so listeners see the result only after the send completes.
        /// </summary>
        private async void OnProcessSucceededDialogClosed(object sender, EventArgs e)
        {
            MessageWindowService.Closed -= OnProcessSucceededDialogClosed;

            await SendDibSuccessfulReport(driveContainer.Drive);

            var uploadingResult = UploadingProcessResult.UploadingSucceeded;
            var parametersBackupFilepath = string.Empty;

            // With a backup taken, the result becomes RestoreSucceeded and carries the backup file
            // path. Otherwise the path stays empty.
            if (BackupAndRestoreSelected != BackupCreationDecision.DoNotCreate)
            {
                uploadingResult = UploadingProcessResult.RestoreSucceeded;
                parametersBackupFilepath = ParametersBackupPathManager.Path;
            }

            PublishFirmwareUploadFinishedEvent(uploadingResult, ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, parametersBackupFilepath);
        }

        /// <summary>
        /// The report is awaited first. The result is RemoteRestoreFailed when
        /// IsDriveNeedsLocalControlForRestore holds for the current drive, and RestoreFailed
        /// otherwise, always with the backup path.
        /// </summary>
        private async void OnRestoreFailedDialogClosed(object sender, EventArgs e)
        {
            MessageWindowService.Closed -= OnRestoreFailedDialogClosed;

            await SendDibSuccessfulReport(driveContainer.Drive);

            var uploadingResult = IsDriveNeedsLocalControlForRestore(driveContainer)
                ? UploadingProcessResult.RemoteRestoreFailed
                : UploadingProcessResult.RestoreFailed;

            PublishFirmwareUploadFinishedEvent(uploadingResult, ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, ParametersBackupPathManager.Path);
        }

        /// <summary>
        /// Starts the step's work, then subscribes so its ending reaches
        /// OnOperationProgressStateChanged. That handler unsubscribes again once the step ends.
        /// </summary>
        private void StartOperation(IProgressBarStackItemViewModel progressBarStackItem)
        {
            progressBarStackItem.DeterminateProgressViewModel.StartWork();
            progressBarStackItem.DeterminateProgressViewModel.PropertyChanged += OnOperationProgressStateChanged;
        }
        #endregion
    }
}
