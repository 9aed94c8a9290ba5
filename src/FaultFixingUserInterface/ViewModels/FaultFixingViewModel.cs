/*
 * Runs a fault-fixing wizard for one attached drive: a settings page, an optional parameter
 * backup, a firmware package upload, a result dialog and a done or failed page. AttachToDrive
 * looks up the drive and its package, builds the backup and upload progress view models, and
 * subscribes to their PropertyChanged events and to the drive's connection and authentication
 * events. The settings command starts the backup or the upload. The progress handlers react only
 * to settled states: they log each one, append it to the shared task result handler, and end the
 * procedure through OnFinishProcedure. Closing the result dialog sets the final page, updates the
 * failure register, may send a report, and raises ServicePackUploadFinished. Language changes
 * re-run SetTexts so bound strings follow the current translation.
 */
using System;
using System.ComponentModel;
using System.IO.Abstractions;
using System.Windows;
using Core.Common;
using Core.CustomWizard.Interfaces;
using Core.CustomWizard.Models;
using Core.Fb14Reporting.Interfaces;
using Core.Fb14Reporting.Model;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.ViewModel;
using Core.Lib.ViewModel.Events;
using Core.Modules.DrivesInstalledBase.Interfaces;
using Core.Modules.DrivesInstalledBase.Interfaces.ExternalTypes;
using Core.Modules.DrivesInstalledBase.Models;
using FirmwareManager.Common;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.FaultFixingUserInterface.Models;
using FirmwareManager.FaultFixingUserInterface.Providers;
using FirmwareManager.FaultFixingUserInterface.Views;
using FirmwareManager.FirmwareUpload;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FaultFixingUserInterface.ViewModels
{
    /// <summary>
    /// AttachToDrive calls DetachDrive first, so attaching again moves the drive event handlers to
    /// the new drive instead of stacking them on the old one.
    /// </summary>
    internal class FaultFixingViewModel : BaseViewModel, IDriveViewModel
    {
        /// <summary>
        /// Plain-text fragments here are used only to build log lines. The slash-separated strings
        /// are keys passed to localizationProvider.GetTranslation or to the progress and email view
        /// models.
        /// </summary>
        private const string backupString = "Parameters backup";
        private const string baseLocalizationXPath = "FirmwareManager/FaultFixingUserInterface/Views";
        private const string driveInfoLogFormat = "Drive's serial number: {0}. Drive's firmware version: {1}.";
        private const string errorXPath = "/Core/UserControls/Dialogs/Error";
        /// <summary>
        /// SetTexts formats this into the translated estimated-time text. The upload progress view
        /// model is given faultFixingEstimatedTimeInMinutes instead, so the two values are set
        /// independently.
        /// </summary>
        private const int estimatedTimeInMinutes = 8;
        private const string estimatedTimeStringXPath = "/FirmwareManager/Views/ProcessBar/EstimatedTime";
        private const uint faultFixingEstimatedTimeInMinutes = 7;
        private const string faultFixingInProgressMessageXPath = "/FirmwareManager/Views/ServicePackDownloadingInProgress";
        private const string faultFixingProgressBarHeader = "/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingLoadPackageHeader";
        private const string fileDoesNotExistXPath = "/Core/UserControls/Dialogs/FileDoesNotExist";
        private const string logFailed = "failed.";
        /// <summary>
        /// Upload result messages have these breaks replaced by spaces, so each failure log entry
        /// stays on one line.
        /// </summary>
        private const string logLineBreak = "\r\n";
        private const string logSucceeded = "succeeded.";
        private const string nextButtonTranslation = "/FirmwareManager/Views/UserControls/NextButton";
        private const string servicePackString = "Service pack";
        private const string unknownString = "unknown";
        private readonly IBackupFileNameProvider backupParameterFileNameProvider;
        private readonly IDeterminateProgressViewModelProvider determinateProgressViewModelProvider;
        private readonly IEmailService emailService;
        private readonly IEventAggregator eventAggregator;
        private readonly IExplorerLauncher explorerLauncher;
        private readonly IFaultFixingFailureRegister faultFixingFailureRegister;
        private readonly IFb14SupportPackageProvider fb14SupportPackageProvider;
        private readonly IFileSystem fileSystem;
        private readonly IFirmwareUpdateReportFactory firmwareUpdateReportFactory;
        private readonly IFirmwareUpdateSender firmwareUpdateSender;
        private readonly IFirmwareUpdateWizardConfigurationProvider firmwareUpdateWizardConfigurationProvider;
        private readonly ICustomLogger logger;
        private readonly IMessageWindowService messageWindowService;
        private readonly IOfflineReportsProvider offlineReportsProvider;
        private IDeterminateProgressViewModel backupProgress;
        private bool backupSectionVisible;
        /// <summary>
        /// Starts true so the view can close before any procedure runs. The settings command sets
        /// it false, and closing the result dialog sets it back.
        /// </summary>
        private bool canClose = true;

        /// <summary>
        /// Guards Dispose(bool) so its cleanup runs at most once.
        /// </summary>
        private bool disposedValue;

        private IDriveService driveService;

        private string estimatedTime;

        private string faultFixingCompletedBackupFileLocation;

        private string faultFixingCompletedBackupInformation;

        private string faultFixingCompletedPart1;

        private string faultFixingCompletedPart2;

        private string faultFixingCompletedPart3;

        private string faultFixingCompletedPart4;

        private IDeterminateProgressViewModel faultFixingProgress;
        private ILocalizationProvider localizationProvider;
        /// <summary>
        /// Phase of the running procedure. Each progress handler accepts state changes only while
        /// this holds its own phase, which keeps the backup and upload handlers from both acting on
        /// one procedure.
        /// </summary>
        private UpdateProcedureProgress procedureProgressState;
        private IServer server;
        private ITaskResultHandler taskResultHandler;
        private FaultFixingView view;
        /// <summary>
        /// Page the wizard shows; the commands and the dialog-close handler move it through
        /// Settings, FaultFixing, Done or Failed.
        /// </summary>
        private FaultFixingProgressState wizardProgressState;

        /// <summary>
        /// Wires the view, the commands and the settings view model, then fills the localized
        /// texts. The progress view models are not created here but in AttachToDrive, so the
        /// settings command needs a successful attach first; otherwise BackupProgress or
        /// FaultFixingProgress is null when StartWork is called.
        /// </summary>
        public FaultFixingViewModel(
            FaultFixingView view,
            ILocalizationProvider localizationProvider,
            IDriveService driveService,
            IServer server,
            IFaultFixingSettingsViewModel settingFaultFixingViewModel,
            IDeterminateProgressViewModelProvider determinateProgressViewModelProvider,
            ITaskResultHandler taskResultHandler,
            IFb14SupportPackageProvider fb14SupportPackageProvider,
            IOfflineReportsProvider offlineReportsProvider,
            IFirmwareUpdateSender firmwareUpdateSender,
            IFirmwareUpdateReportFactory firmwareUpdateReportFactory,
            IFirmwareUpdateWizardConfigurationProvider firmwareUpdateWizardConfigurationProvider,
            IMessageWindowService messageWindowService,
            IFileSystem fileSystem,
            ICustomLogger logger,
            IEmailOnFailureViewModel emailSendingViewModel,
            IEventAggregator eventAggregator,
            IExplorerLauncher explorerLauncher,
            IBackupFileNameProvider backupParameterFileNameProvider,
            IFaultFixingFailureRegister faultFixingFailureRegister,
            IEmailService emailService)
        {
            this.faultFixingFailureRegister = faultFixingFailureRegister;
            this.server = server;
            this.driveService = driveService;
            this.view = view;
            this.determinateProgressViewModelProvider = determinateProgressViewModelProvider;
            this.taskResultHandler = taskResultHandler;

            this.localizationProvider = localizationProvider;

            this.fb14SupportPackageProvider = fb14SupportPackageProvider;
            this.offlineReportsProvider = offlineReportsProvider;
            this.firmwareUpdateSender = firmwareUpdateSender;
            this.firmwareUpdateReportFactory = firmwareUpdateReportFactory;
            this.firmwareUpdateWizardConfigurationProvider = firmwareUpdateWizardConfigurationProvider;
            this.messageWindowService = messageWindowService;
            this.fileSystem = fileSystem;
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.explorerLauncher = explorerLauncher;
            this.backupParameterFileNameProvider = backupParameterFileNameProvider;
            this.emailService = emailService;
            if (this.view != null)
            {
                this.view.DataContext = this;
                this.view.IsActive = true;
                // Gives the view a way to tear down this view model. DataContext is cleared first,
                // so bindings detach before the progress view models and drive handlers are
                // released.
                this.view.Dispose = () =>
                {
                    this.view.DataContext = null;
                    Dispose();
                    return null;
                };
                // The view asks through this delegate whether it may close, and it reads the
                // current CanClose on each call.
                this.view.CanClose = () => CanClose;
            }

            if (localizationProvider != null)
            {
                // Unsubscribed in Dispose(bool). Each language change re-runs SetTexts.
                localizationProvider.LanguageChanging += OnLocalizationProvider_LanguageChanging;
            }

            this.EmailSendingViewModel = emailSendingViewModel;
            // Email sending on failure goes through OnSendEmail, which attaches the upload log
            // and, when automatic backup was chosen, the backup file.
            this.EmailSendingViewModel.EmailSendingCommand = new DelegateCommand(OnSendEmail);
            this.FaultFixingCompletedBackupFileLocationCommand = new DelegateCommand(OpenBackupFileLocation);

            // Moves the wizard from its initial information page to the settings page.
            this.InitialInfoButton = new DelegateCommand(() => { this.WizardProgressState = FaultFixingProgressState.Settings; });

            this.FaultFixingSettingsViewModel = settingFaultFixingViewModel;
            // The settings view model gets the same backup file name provider that feeds
            // BackupProgress, OnSendEmail and OpenBackupFileLocation, so all of them share one
            // path source.
            this.FaultFixingSettingsViewModel.Initialize(backupParameterFileNameProvider);

            // Starts the procedure: closing is blocked, the task result handler starts collecting
            // results, and work begins with the backup when AutomaticBackup is set, or with the
            // upload otherwise. ProcedureProgressState is set before StartWork because the
            // progress handlers ignore state changes from a phase that is not current.
            this.FaultFixingSettingsViewModel.SettingsButton = new DelegateCommand(() =>
            {
                this.CanClose = false;
                this.WizardProgressState = FaultFixingProgressState.FaultFixing;
                taskResultHandler.StartProcedure(true);

                if (this.FaultFixingSettingsViewModel.AutomaticBackup)
                {
                    this.ProcedureProgressState = UpdateProcedureProgress.BackupInProgress;
                    this.BackupSectionVisible = true;
                    this.BackupProgress.StartWork();
                }
                else
                {
                    this.ProcedureProgressState = UpdateProcedureProgress.UpdateInProgress;
                    this.BackupSectionVisible = false;
                    this.FaultFixingProgress.StartWork();
                }
            });

            // Lets the user pick the backup file location through the shared provider.
            this.FaultFixingSettingsViewModel.SetLocalizationBackupFileCommand = new DelegateCommand(() => backupParameterFileNameProvider.SelectPath());

            // Fills the texts once here. AttachToDrive and language changes refresh them again
            // later.
            SetTexts();
        }

        /// <summary>
        /// Raised only after the result dialog closes, with Completed, Failed or Error depending on
        /// the outcome.
        /// </summary>
        public event EventHandler<ProgressStateEventArgs> ServicePackUploadFinished;

        public bool BackupEnabled { get; internal set; } = true;

        public IDeterminateProgressViewModel BackupProgress
        {
            get => backupProgress;
            set
            {
                backupProgress = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this also refreshes the backup completion texts. Setting it false leaves any
        /// earlier texts in place, because SetFaultFixingCompleted writes only when the section is
        /// visible.
        /// </summary>
        public bool BackupSectionVisible
        {
            get => backupSectionVisible;
            set
            {
                backupSectionVisible = value;
                NotifyPropertyChanged();
                SetFaultFixingCompleted();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool CanClose
        {
            get => canClose;
            set
            {
                if (value != canClose)
                {
                    canClose = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public IUiDrive Drive { get; private set; }

        public string DriveSerialNumber { get; private set; }

        public IEmailOnFailureViewModel EmailSendingViewModel { get; private set; }

        public string EstimatedTime
        {
            get => estimatedTime;
            set
            {
                estimatedTime = value;
                NotifyPropertyChanged();
            }
        }

        public string FaultFixingCompletedBackupFileLocation
        {
            get => faultFixingCompletedBackupFileLocation;
            set
            {
                if (faultFixingCompletedBackupFileLocation != value)
                {
                    faultFixingCompletedBackupFileLocation = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public DelegateCommand FaultFixingCompletedBackupFileLocationCommand { get; set; }

        public string FaultFixingCompletedBackupInformation
        {
            get => faultFixingCompletedBackupInformation;
            private set
            {
                if (faultFixingCompletedBackupInformation != value)
                {
                    faultFixingCompletedBackupInformation = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string FaultFixingCompletedPart1
        {
            get => faultFixingCompletedPart1;
            set
            {
                faultFixingCompletedPart1 = value;
                NotifyPropertyChanged();
            }
        }

        public string FaultFixingCompletedPart2
        {
            get => faultFixingCompletedPart2;
            set
            {
                faultFixingCompletedPart2 = value;
                NotifyPropertyChanged();
            }
        }

        public string FaultFixingCompletedPart3
        {
            get => faultFixingCompletedPart3;
            set
            {
                faultFixingCompletedPart3 = value;
                NotifyPropertyChanged();
            }
        }

        public string FaultFixingCompletedPart4
        {
            get => faultFixingCompletedPart4;
            set
            {
                faultFixingCompletedPart4 = value;
                NotifyPropertyChanged();
            }
        }

        public IDeterminateProgressViewModel FaultFixingProgress
        {
            get => faultFixingProgress;
            set
            {
                faultFixingProgress = value;
                NotifyPropertyChanged();
            }
        }

        public IFaultFixingSettingsViewModel FaultFixingSettingsViewModel { get; set; }

        public DelegateCommand InitialInfoButton { get; set; }

        /// <summary>
        /// Starts as FirmwareUploadInput.Empty. AttachToDrive compares the looked-up package
        /// against this value to detect that no package was found.
        /// </summary>
        public FirmwareUploadInput FirmwareInfo { get; private set; } = FirmwareUploadInput.Empty;

        /// <summary>
        /// AttachToDrive sets this only to false: when the drive, its package or either progress
        /// view model is missing.
        /// </summary>
        public bool IsValid { get; private set; } = true;

        public string OriginalSoftwareVersion { get; private set; }

        public UpdateProcedureProgress ProcedureProgressState
        {
            get => procedureProgressState;
            set
            {
                procedureProgressState = value;
                NotifyPropertyChanged();
            }
        }

        public DelegateCommand SendEmailCommand { get; }

        public string SerializedState => string.Empty;

        public IView View => view;

        public FaultFixingProgressState WizardProgressState
        {
            get => wizardProgressState;
            set
            {
                wizardProgressState = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Binds this view model to the drive at the given channel and node. Setup stops early with
        /// IsValid false when there is no drive, no package for it (after a warning dialog), or a
        /// missing progress view model. The authentication handler is attached before the package
        /// check, so even a drive left invalid still raises close requests when the user logs out,
        /// until DetachDrive removes the handler.
        /// </summary>
        public void AttachToDrive(int channel, int driveNode)
        {
            // Drops the handlers of any previously attached drive, so events from that drive no
            // longer reach this instance.
            DetachDrive();

            Drive = driveService.GetDrive(channel, driveNode);

            if (Drive == null)
            {
                IsValid = false;
                return;
            }

            Drive.UserAuthenticationStateChanged += DriveUserAuthenticationStateChangedHandler;

            FirmwareInfo = fb14SupportPackageProvider.GetFirmware(Drive);
            // A missing package shows a warning and marks the view model invalid before any
            // progress view model is built.
            if (FirmwareInfo == FirmwareUploadInput.Empty)
            {
                messageWindowService.ShowDialog(
                    DialogType.Warning,
                    new DialogConfiguration(
                        localizationProvider.GetTranslation("/FirmwareManager/Views/ServicePackNotFound"),
                        localizationProvider.GetTranslation("/FirmwareManager/Views/ServicePackInstallation"),
                        new Guid("411DD92D-A1F0-4FB0-BD37-6B9CB15646E9")));

                IsValid = false;
                return;
            }

            // Sets this drive's default backup path before the backup progress view model is built
            // from the same provider.
            backupParameterFileNameProvider.SetDefaultPath(Drive);

            this.BackupProgress = this.determinateProgressViewModelProvider.GetBackupProgressViewModel(
                Drive,
                this.backupParameterFileNameProvider,
                1);

            // Losing the connection, or a reported connection failure, during the backup phase
            // cancels the backup; see OnDriveConnectionChanged and OnDriveConnectionFailure.
            Drive.ConnectionChanged += OnDriveConnectionChanged;
            Drive.DriveConnectionFailure += OnDriveConnectionFailure;

            this.FaultFixingProgress = this.determinateProgressViewModelProvider.GetFirmwareUploadProgressViewModel(
                Drive,
                FirmwareInfo,
                faultFixingProgressBarHeader,
                faultFixingInProgressMessageXPath,
                faultFixingEstimatedTimeInMinutes);

            // The PropertyChanged handlers subscribed below carry the whole procedure forward, so
            // it cannot run unless both view models exist.
            if (this.BackupProgress == null || this.FaultFixingProgress == null)
            {
                IsValid = false;
                return;
            }

            this.BackupProgress.PropertyChanged += OnBackupProgressNotifyPropertyChanged;
            this.FaultFixingProgress.PropertyChanged += OnFaultFixingProgressNotifyPropertyChanged;

            // Null-conditional reads leave the serial number or software version null when the
            // drive does not report them. Log lines then show unknownString in their place.
            this.DriveSerialNumber = Drive.GetDeviceInfo(DevInfoCode.SerialNumber)?.ValueString;
            this.OriginalSoftwareVersion = Drive.DriveProperties?.SystemSoftwareVersion;

            // The view is active only if the server reports the drive at this channel and node as
            // connected.
            View.IsActive = server.DriveConnected(channel, driveNode);

            // Replaces the disposal delegate set in the constructor. This one calls Dispose(true)
            // directly, and that call also clears the view's DataContext.
            View.Dispose = () =>
            {
                Dispose(true);
                return null;
            };

            SetTexts();
        }

        /// <summary>
        /// Does nothing when no drive is attached. Otherwise it unsubscribes the three drive events
        /// and forgets the drive, while the progress view models stay subscribed until Dispose.
        /// </summary>
        public void DetachDrive()
        {
            if (Drive != null)
            {
                Drive.ConnectionChanged -= OnDriveConnectionChanged;
                Drive.DriveConnectionFailure -= OnDriveConnectionFailure;
                Drive.UserAuthenticationStateChanged -= DriveUserAuthenticationStateChangedHandler;

                Drive = null;
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so it runs once for each result dialog. An Error result
        /// counted by IsFirmwareUploadFailed records the failure and reports ProgressState.Error.
        /// Any other Error clears the register entry, shows the failed page, sends a failure report
        /// and reports Failed. Any other dialog type counts as success. Example: a first upload
        /// failure that wrote a log raises Error; a second one on the same channel, node and serial
        /// number takes the Failed branch, because AlreadyFailed is then true.
        /// </summary>
        protected internal void HandleFinishProcedureMessageWindowClosed(object sender, EventArgs e)
        {
            messageWindowService.Closed -= HandleFinishProcedureMessageWindowClosed;
            // Read once, so every branch below uses the same deduced type.
            var dialogTypeDeduced = taskResultHandler.DialogTypeDeduced;

            this.ProcedureProgressState = UpdateProcedureProgress.Ready;
            // Closing becomes possible again only after the user has dismissed the result dialog.
            this.CanClose = true;

            if (dialogTypeDeduced == DialogType.Error)
            {
                if (IsFirmwareUploadFailed())
                {
                    if (Drive != null)
                    {
                        faultFixingFailureRegister.Failed(Drive.Channel, Drive.DriveNode, DriveSerialNumber);
                    }

                    OnServicePackUploadFinished(ProgressState.Error);
                }
                else
                {
                    if (Drive != null)
                    {
                        faultFixingFailureRegister.Clear(Drive.Channel, Drive.DriveNode, DriveSerialNumber);
                    }

                    HandleFailedProcess();
                    OnServicePackUploadFinished(ProgressState.Failed);
                }
            }
            else
            {
                // The success path shows the done page and sends a success report with no reason.
                this.WizardProgressState = FaultFixingProgressState.Done;
                SendReportToDib(true);
                OnServicePackUploadFinished(ProgressState.Completed);
            }
        }

        /// <summary>
        /// Picks the result dialog from the handler's deduced type. It shows the success text by
        /// default, an upload-failure text pointing to drive recovery when IsFirmwareUploadFailed
        /// holds, or a general failure text for any other Error. The device name falls back from
        /// Name to DriveAddress to an empty string.
        /// </summary>
        protected internal void OnFinishProcedure()
        {
            string deviceName = Drive?.Name ?? Drive?.DriveAddress ?? string.Empty;

            DialogConfiguration dialogConfiguration = new DialogConfiguration(
                    string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/FaultFixingDialogMessageOnSuccess"), deviceName),
                    localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DialogCaptionOnSuccess"),
                    new Guid("D0AFC327-B499-4157-976B-DA2E8654A910"),
                    MessageBoxButton.OK,
                    new System.Collections.Generic.Dictionary<MessageBoxResult, string>()
                    {
                        { MessageBoxResult.OK, nextButtonTranslation },
                    },
                    string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DibAfterMessage"), "Drives Installed Base"));

            if (taskResultHandler.DialogTypeDeduced == DialogType.Error)
            {
                if (IsFirmwareUploadFailed())
                {
                    dialogConfiguration = new DialogConfiguration(
                        string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/FaultFixingDialogMessageOnFirmwareUpdateFail"), deviceName),
                        localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DialogCaptionOnFail"),
                        new Guid("1E99258A-87B1-46CE-955D-ECA2B73C47E6"),
                        MessageBoxButton.OK,
                        new System.Collections.Generic.Dictionary<MessageBoxResult, string>()
                        {
                            { MessageBoxResult.OK, nextButtonTranslation },
                        },
                        localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DriveRecoveryAfterMessage"));
                }
                else
                {
                    dialogConfiguration = new DialogConfiguration(
                        string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/FaultFixingDialogMessageOnFail"), deviceName),
                        localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DialogCaptionOnFail"),
                        new Guid("C1C0C8B9-0DD4-457E-80BE-120EBB8EA3D5"),
                        MessageBoxButton.OK,
                        new System.Collections.Generic.Dictionary<MessageBoxResult, string>()
                        {
                            { MessageBoxResult.OK, nextButtonTranslation },
                        },
                        string.Format(localizationProvider.GetTranslation("/FirmwareManager/Views/UserControls/DibAfterMessage"), "Drives Installed Base"));
                }
            }

            // Removing before adding keeps at most one subscription from this instance, so the
            // close handler runs once even if a finish is signalled again.
            messageWindowService.Closed -= HandleFinishProcedureMessageWindowClosed;
            messageWindowService.Closed += HandleFinishProcedureMessageWindowClosed;
            messageWindowService.Show(
                    this.taskResultHandler.DialogTypeDeduced,
                    dialogConfiguration,
                    this.taskResultHandler.Results);
        }

        /// <summary>
        /// Stops callbacks before releasing objects: the language handler first, then each progress
        /// view model's PropertyChanged before it is disposed, then the view and the drive. Calls
        /// after the first do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.localizationProvider != null)
                    {
                        this.localizationProvider.LanguageChanging -= OnLocalizationProvider_LanguageChanging;
                        this.localizationProvider = null;
                    }

                    if (this.BackupProgress != null)
                    {
                        this.BackupProgress.PropertyChanged -= OnBackupProgressNotifyPropertyChanged;
                        this.BackupProgress.Dispose();
                        this.BackupProgress = null;
                    }

                    if (this.FaultFixingProgress != null)
                    {
                        this.FaultFixingProgress.PropertyChanged -= OnFaultFixingProgressNotifyPropertyChanged;
                        this.FaultFixingProgress.Dispose();
                        this.FaultFixingProgress = null;
                    }

                    // View and view are the same object. The view is deactivated and loses its
                    // disposal delegate, so it can no longer call back into this instance.
                    if (this.View != null)
                    {
                        this.View.IsActive = false;
                        this.View.Dispose = null;
                    }

                    if (this.view != null)
                    {
                        this.view.DataContext = null;
                    }

                    this.view = null;

                    DetachDrive();
                    this.driveService = null;
                    this.server = null;
                    this.taskResultHandler = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// When the user is no longer authenticated on the drive, asks through the event aggregator
        /// that this view model type be closed for that drive. A newly authenticated state is
        /// ignored.
        /// </summary>
        protected void DriveUserAuthenticationStateChangedHandler(object sender, UserAuthenticationStateChangedEventArgs e)
        {
            if (!e.IsUserAuthenticated)
            {
                this.eventAggregator.GetEvent<DriveViewModelCloseRequestedEvent>()
                    .Publish(new DriveViewModelCloseRequestedEventArgs(this.GetType(), e.Drive));
            }
        }

        /// <summary>
        /// Returns the upload log path, or an empty string when the model is null or its result is
        /// not a FirmwareUploadResult.
        /// </summary>
        private static string GetLogFilePath(IDeterminateProgressViewModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }

            if (!(model.HandlerResultValue is FirmwareUploadResult uploadResult))
            {
                return string.Empty;
            }

            return uploadResult.LogFilePath;
        }

        /// <summary>
        /// Returns the failure message only when a log path exists and the result reports failure.
        /// Example: Success false, LogFilePath set and Message set gives that message, while the
        /// same result with an empty LogFilePath, or with Success true, gives an empty string.
        /// </summary>
        private static string GetResultMessage(IDeterminateProgressViewModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(GetLogFilePath(model)))
            {
                return string.Empty;
            }

            if (!(model.HandlerResultValue is FirmwareUploadResult uploadResult))
            {
                return string.Empty;
            }

            if (uploadResult.Success)
            {
                return string.Empty;
            }

            return uploadResult.Message;
        }

        /// <summary>
        /// Only Failed and Canceled count here. Error and CanceledDuringCancelling return false.
        /// </summary>
        private static bool IsProgressFailedOrCanceled(IDeterminateProgressViewModel viewModel)
        {
            if (viewModel.ProgressState == ProgressState.Failed || viewModel.ProgressState == ProgressState.Canceled)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: a null serial number and version 2.1 give "Drive's serial number: unknown.
        /// Drive's firmware version: 2.1."
        /// </summary>
        private string AssembleDriveSerialAndFirmwareIntoLogFormat()
        {
            string serialNumber = string.IsNullOrEmpty(DriveSerialNumber) ? unknownString : DriveSerialNumber;
            string firmware = string.IsNullOrEmpty(OriginalSoftwareVersion) ? unknownString : OriginalSoftwareVersion;

            return string.Format(driveInfoLogFormat, serialNumber, firmware);
        }

        /// <summary>
        /// The backup is checked first because a failed backup ends the procedure before the upload
        /// starts. When neither progress is Failed or Canceled, the reason still falls back to
        /// ParametersBackup.
        /// </summary>
        private Reason DetermineFailReason()
        {
            if (IsProgressFailedOrCanceled(BackupProgress))
            {
                return Reason.ParametersBackup;
            }

            if (IsProgressFailedOrCanceled(FaultFixingProgress))
            {
                return Reason.SupportPackageInstallation;
            }

            return Reason.ParametersBackup;
        }

        /// <summary>
        /// Returns only the package file name, or an empty string when no path is set or the file
        /// is absent. The check goes through the injected IFileSystem.
        /// </summary>
        private string GetLoadingPackageName()
        {
            if (string.IsNullOrEmpty(FirmwareInfo?.Path))
            {
                return string.Empty;
            }

            if (!fileSystem.File.Exists(FirmwareInfo.Path))
            {
                return string.Empty;
            }

            return fileSystem.Path.GetFileName(FirmwareInfo.Path);
        }

        /// <summary>
        /// Shows the failed page, sets the email view model's texts for the step that failed, and
        /// sends a failure report carrying that step as the reason.
        /// </summary>
        private void HandleFailedProcess()
        {
            this.WizardProgressState = FaultFixingProgressState.Failed;

            Reason failedAction = DetermineFailReason();
            string dialogError = string.Empty;
            if (failedAction == Reason.ParametersBackup)
            {
                dialogError = "FirmwareManager/FaultFixingUserInterface/Views/ProgressBarParameterBackupFailed";
            }
            else
            {
                dialogError = "FirmwareManager/FaultFixingUserInterface/Views/ProgressBarServicePackInstallationFailed";
            }

            EmailSendingViewModel.ConfigureTextProperties(
                "FirmwareManager/FaultFixingUserInterface/Views/FaultFixingInstallation",
                dialogError,
                "FirmwareManager/FaultFixingUserInterface/Views/ProgressBarFailedFaultFixing");

            SendReportToDib(false, failedAction);
        }

        /// <summary>
        /// True only for a Failed or Canceled upload that left a log file, on a drive with no
        /// failure already registered for this channel, node and serial number. The register
        /// changes only after the dialog closes, so OnFinishProcedure and
        /// HandleFinishProcedureMessageWindowClosed both see the same register state and pick
        /// matching branches.
        /// </summary>
        private bool IsFirmwareUploadFailed()
        {
            if (Drive != null && faultFixingFailureRegister.AlreadyFailed(Drive.Channel, Drive.DriveNode, DriveSerialNumber))
            {
                return false;
            }

            if (!IsProgressFailedOrCanceled(FaultFixingProgress))
            {
                return false;
            }

            if (string.IsNullOrEmpty(GetLogFilePath(FaultFixingProgress)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs the backup outcome with the drive details. The backup path is included only on
        /// success, and any other settled state is logged as an error.
        /// </summary>
        private void LogBackupProgress()
        {
            string driveInfoForLog = AssembleDriveSerialAndFirmwareIntoLogFormat();

            if (BackupProgress.ProgressState == ProgressState.Completed)
            {
                string backupPath = "Backup path: " + backupParameterFileNameProvider.Path;
                string infoMessage = backupString + " " + logSucceeded + " " + driveInfoForLog + " " + backupPath;
                logger.Info(infoMessage);
            }
            else
            {
                string errorMessage = backupString + " " + logFailed + " " + driveInfoForLog;
                logger.Error(errorMessage);
            }
        }

        /// <summary>
        /// Logs the upload outcome with the drive details and package name. A failure entry adds
        /// the result message with line breaks flattened, or unknownString when there is no message
        /// or the result is not a FirmwareUploadResult.
        /// </summary>
        private void LogServicePackProgress()
        {
            string driveInfoForLog = AssembleDriveSerialAndFirmwareIntoLogFormat();

            FirmwareUploadResult firmwareResult = FaultFixingProgress.HandlerResultValue as FirmwareUploadResult;

            string packageName = GetLoadingPackageName();
            string packageForLog = "Package: " + (string.IsNullOrEmpty(packageName) ? unknownString : packageName);

            if (FaultFixingProgress.ProgressState == ProgressState.Completed)
            {
                string infoMessage = servicePackString + " " + logSucceeded + " " + driveInfoForLog + " " + packageForLog;
                logger.Info(infoMessage);
            }
            else
            {
                string error = "Error: ";
                if (!string.IsNullOrEmpty(firmwareResult?.Message))
                {
                    error += firmwareResult.Message.Replace(logLineBreak, " ");
                }
                else
                {
                    error += unknownString;
                }

                string errorMessage = servicePackString + " " + logFailed + " " + driveInfoForLog + " " + packageForLog + " " + error;
                logger.Error(errorMessage);
            }
        }

        private void OnBackupProgressNotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only settled backup states are handled, and only while the procedure is still in the
            // backup phase. InProgress, CanceledDuringCancelling and Error are ignored here, so each backup
            // outcome is logged and appended to the task results exactly once.
            if (e.PropertyName is nameof(BackupProgress.ProgressState)
                && ProcedureProgressState is UpdateProcedureProgress.BackupInProgress
                && BackupProgress.ProgressState is not ProgressState.InProgress
                && BackupProgress.ProgressState is not ProgressState.CanceledDuringCancelling
                && BackupProgress.ProgressState is not ProgressState.Error)
            {
                LogBackupProgress();
                this.taskResultHandler.AppendTaskResult(BackupProgress, "/FirmwareManager/Common/Views/BackupGridHeader");

                // A completed backup hands over to the upload. ProcedureProgressState changes
                // before StartWork so that OnFaultFixingProgressNotifyPropertyChanged accepts the
                // upload's state changes. Any other settled state ends the procedure without
                // uploading.
                if (BackupProgress.ProgressState == ProgressState.Completed)
                {
                    this.ProcedureProgressState = UpdateProcedureProgress.UpdateInProgress;
                    FaultFixingProgress.StartWork();
                }
                else
                {
                    this.taskResultHandler.FinishProcedure();
                    OnFinishProcedure();
                }
            }
        }

        /// <summary>
        /// Cancels the backup when the drive disconnects during the backup phase of a running
        /// procedure. A disconnect in any other phase is not handled here.
        /// </summary>
        private void OnDriveConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (this.WizardProgressState is FaultFixingProgressState.FaultFixing
                && this.ProcedureProgressState is UpdateProcedureProgress.BackupInProgress
                && !e.IsConnected)
            {
                BackupProgress.CancelButton.Execute();
            }
        }

        /// <summary>
        /// Cancels the backup in the same phase as OnDriveConnectionChanged, but on any reported
        /// connection failure, without looking at a connected flag.
        /// </summary>
        private void OnDriveConnectionFailure(object sender, DriveConnectionFailureEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (this.WizardProgressState is FaultFixingProgressState.FaultFixing
                && this.ProcedureProgressState is UpdateProcedureProgress.BackupInProgress)
            {
                BackupProgress.CancelButton.Execute();
            }
        }

        /// <summary>
        /// Uses the same settled-state filter as the backup handler, but only in the upload phase.
        /// Each settled outcome, success or not, is logged and appended, then the procedure ends
        /// and the result dialog is shown.
        /// </summary>
        private void OnFaultFixingProgressNotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(FaultFixingProgress.ProgressState)
                && ProcedureProgressState is UpdateProcedureProgress.UpdateInProgress
                && FaultFixingProgress.ProgressState is not ProgressState.InProgress
                && FaultFixingProgress.ProgressState is not ProgressState.CanceledDuringCancelling
                && FaultFixingProgress.ProgressState is not ProgressState.Error)
            {
                LogServicePackProgress();
                taskResultHandler.AppendTaskResult(FaultFixingProgress, faultFixingProgressBarHeader);

                this.taskResultHandler.FinishProcedure();
                OnFinishProcedure();
            }
        }

        private void OnLocalizationProvider_LanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            SetTexts();
        }

        /// <summary>
        /// Attaches the upload log, the backup file only when automatic backup was chosen, and the
        /// drive serial number under a translated label, then sends the email under the
        /// fault-fixing subject key.
        /// </summary>
        private void OnSendEmail()
        {
            emailService.AttachCustomFile(GetLogFilePath(this.faultFixingProgress));

            if (FaultFixingSettingsViewModel.AutomaticBackup)
            {
                emailService.AttachCustomFile(this.backupParameterFileNameProvider.Path);
            }

            emailService.LogCustomInfo(localizationProvider.GetTranslation("/FirmwareManager/Common/FirmwareManagerFailureEmail/Body/DriveSerialNumber"), this.DriveSerialNumber);

            emailService.SetSubject("/FirmwareManager/Common/FirmwareManagerFailureEmail/SubjectFaultFixing");
            emailService.SendEmail();
        }

        /// <summary>
        /// The null-conditional Invoke skips raising the event when no handler is attached.
        /// </summary>
        private void OnServicePackUploadFinished(ProgressState state)
        {
            ServicePackUploadFinished?.Invoke(this, new ProgressStateEventArgs(state));
        }

        /// <summary>
        /// Shows an error dialog instead of opening the file location when no backup path is set or
        /// the file is missing.
        /// </summary>
        private void OpenBackupFileLocation()
        {
            string backupPath = backupParameterFileNameProvider.Path;
            if (string.IsNullOrEmpty(backupPath) || !fileSystem.File.Exists(backupPath))
            {
                this.messageWindowService.Show(
                    DialogType.Error,
                    new DialogConfiguration(
                        localizationProvider.GetTranslation(fileDoesNotExistXPath),
                        localizationProvider.GetTranslation(errorXPath),
                        new Guid("A7188CA9-A20F-438A-83B7-44D7EDFAEB3F")));

                return;
            }

            explorerLauncher.Start(backupPath);
        }

        /// <summary>
        /// Builds a report from the drive serial number, package name and result message, passing
        /// OriginalSoftwareVersion for both version arguments. It also builds the drive structure
        /// and loads the wizard configuration template. When Send returns false, the report is
        /// saved offline with both timestamps set to the current local time. The method is async
        /// void, so callers continue before sending finishes.
        /// </summary>
        private async void SendReportToDib(
            bool succeeded,
            Reason reason = Reason.None)
        {
            FirmwareUpdateReport report = firmwareUpdateReportFactory.Create(succeeded, this.OriginalSoftwareVersion, this.OriginalSoftwareVersion, GetLoadingPackageName(), isSubscribed: true, reason, GetResultMessage(FaultFixingProgress), DriveSerialNumber);
            DIBDriveStructure dibStructure = DIBDriveStructure.Factory.Create(DriveSerialNumber, report);

            WizardConfiguration configuration = firmwareUpdateWizardConfigurationProvider.LoadTemplate();

            if (!await firmwareUpdateSender.Send(report))
            {
                offlineReportsProvider.Save(new OfflineReport()
                {
                    DibData = dibStructure,
                    Configuration = configuration,
                    CreationDate = DateTime.Now,
                    ModifiedDate = DateTime.Now,
                });
            }
        }

        /// <summary>
        /// Writes the backup completion texts only while the backup section is shown.
        /// </summary>
        private void SetFaultFixingCompleted()
        {
            if (BackupSectionVisible)
            {
                FaultFixingCompletedBackupInformation = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/BackupInformation");
                FaultFixingCompletedBackupFileLocation = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/BackupFileLocation");
            }
        }

        /// <summary>
        /// Reloads every translated string, formatting the estimated time from
        /// estimatedTimeInMinutes, then refreshes the backup texts.
        /// </summary>
        private void SetTexts()
        {
            this.EstimatedTime = string.Format(localizationProvider.GetTranslation(estimatedTimeStringXPath), estimatedTimeInMinutes);
            this.FaultFixingCompletedPart1 = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/FaultFixingCompletedPart1");
            this.FaultFixingCompletedPart2 = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/FaultFixingCompletedPart2");
            this.FaultFixingCompletedPart3 = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/FaultFixingCompletedPart3");
            this.FaultFixingCompletedPart4 = localizationProvider.GetTranslation("/FirmwareManager/FaultFixingUserInterface/Views/FaultFixingCompleted/FaultFixingCompletedPart4");

            SetFaultFixingCompleted();
        }
    }
}
