/*
 * Runs the drive recovery dialog as a small state machine held in DriveRecoveryProgressState.
 * Initialize, or the prerequisites command after an asynchronous drive discovery, asks the
 * provider for a progress view model and moves to Prerequisites; with no valid port it shows the
 * panel that asks for user action. Starting recovery switches to DriveRecovery, blocks closing and
 * calls StartWork. The progress model's PropertyChanged handler then detects completion, logs the
 * outcome, keeps the log path for the failure email, and either moves to RecoveryFailed or works
 * out whether the fb14 fix may start. DriveRecoveryFinished reports the final outcome to the host,
 * and Dispose unhooks every subscription and disposes the owned helpers.
 */
using System;
using System.ComponentModel;
using Core.Common;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.ViewModel;
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.DriveRecoveryUserInterface.Models;
using FirmwareManager.DriveRecoveryUserInterface.Providers;
using FirmwareManager.DriveRecoveryUserInterface.Views;
using FirmwareManager.FirmwareUpload;
using Microsoft.Practices.Prism.Commands;
using Core.Lib.SerialPorts;
using Core.Lib.Drives;
using Core.Lib.BaseClass;

namespace FirmwareManager.DriveRecoveryUserInterface.ViewModels
{
    internal class DriveRecoveryViewModel : BaseViewModel, IViewModel
    {
        #region Constants

        private const string baseLocalizationXPath = "FirmwareManager/DriveRecoveryUserInterface/Views";
        private const int estimatedTimeInMinutes = 2;
        private const string estimatedTimeStringXPath = "/FirmwareManager/Views/ProcessBar/EstimatedTime";
        private const string logLineBreak = "\r\n";
        private const string recoveryFailedLogFormat = "Recovery pack failed: {0}";
        private const string recoverySucceededLogFormat = "Recovery pack succeeded. Drive's serial number: {0}. Drive's firmware version: {1}.";
        private const string unknownString = "unknown";
        #endregion

        #region Fields

        private readonly IActiveDriveService activeDriveService;
        private readonly ICustomLogger customLogger;
        private readonly IEmailService emailService;
        private readonly IMessageWindowService messageWindowService;
        private bool disposedValue;
        /// <summary>
        /// Set when a run completes and attached to the failure email; it stays null until a run
        /// has completed.
        /// </summary>
        private string driveRecoveryLogPath;
        private DriveRecoveryProgressState driveRecoveryProgressState;
        private string estimatedTime;
        private IFB14DriveExplorer fb14DriveExplorer;
        private IFb14FaultChecker fb14FaultChecker;
        /// <summary>
        /// Starts true; the view's CanClose delegate reads it, so the dialog can be closed until
        /// recovery work starts.
        /// </summary>
        private bool isCloseEnabled = true;
        private bool isReadyToFixingFb14;
        private ILocalizationProvider localizationProvider;
        private IViewWithClosing view;
        private IDriveRecoveryProcedureViewModelProvider viewModelProvider;

        #endregion

        #region Constructors

        public DriveRecoveryViewModel
        (
            DriveRecoveryView view,
            IDriveRecoveryProcedureViewModelProvider viewModelProvider,
            ICustomLogger customLogger,
            IActiveDriveService activeDriveService,
            IMessageWindowService messageWindowService,
            ILocalizationProvider localizationProvider,
            IEmailOnFailureViewModel emailSendingViewModel,
            IFb14FaultChecker fb14FaultChecker,
            IEmailService emailService
        )
        {
            this.fb14FaultChecker = fb14FaultChecker;
            this.localizationProvider = localizationProvider;
            this.messageWindowService = messageWindowService;
            this.customLogger = customLogger;
            this.viewModelProvider = viewModelProvider;
            this.activeDriveService = activeDriveService;
            this.emailService = emailService;

            this.view = view;
            if (this.view != null)
            {
                // Binding the view to this instance and handing it the delegates makes the view's
                // own close and dispose requests route back through this view model.
                this.view.DataContext = this;
                this.view.IsActive = true;
                this.view.Dispose = () =>
                {
                    // The DataContext is cleared before disposing so that bindings release this
                    // instance before its fields are nulled.
                    this.view.DataContext = null;
                    Dispose();
                    return null;
                };
                // The lambda reads the property on each call, so CanClose follows the current
                // state instead of the value at construction.
                this.view.CanClose = () => IsCloseEnabled;
            }

            if (localizationProvider != null)
            {
                localizationProvider.LanguageChanging += OnLocalizationProvider_LanguageChanging;
            }

            EmailSendingViewModel = emailSendingViewModel;
            EmailSendingViewModel.EmailSendingCommand = new DelegateCommand(OnSendEmail);
            EmailSendingViewModel.ConfigureTextProperties(
                $"{baseLocalizationXPath}/DriveRecoveryHeader",
                $"{baseLocalizationXPath}/ProgressBarRecoveryFailed",
                $"{baseLocalizationXPath}/ProgressBarFailedRecover");

            OpenRecoverDrivePrerequisitiesCommand = new DelegateCommand(OnOpenRecoverDrivePrerequisities);
            StartRecoveringDriveCommand = new DelegateCommand(OnStartRecoveringDrive);
            // The can-execute check is re-queried only when RaiseCanExecuteChanged is called in
            // the completion handler.
            StartFixingFb14Command = new DelegateCommand(OnStartFixingFb14, CanStartFixingFb14);

            // Called once here to fill EstimatedTime for the current language; later language
            // changes refresh it through the LanguageChanging handler.
            SetTexts();
        }

        #endregion

        #region Events

        public event EventHandler<ProgressStateEventArgs> DriveRecoveryFinished;

        #endregion

        #region Properties

        public IDeterminateProgressViewModel DriveRecoveryProgress { get; private set; }

        public DriveRecoveryProgressState DriveRecoveryProgressState
        {
            get
            {
                return driveRecoveryProgressState;
            }

            set
            {
                driveRecoveryProgressState = value;
                NotifyPropertyChanged(nameof(DriveRecoveryProgressState));
            }
        }

        public IEmailOnFailureViewModel EmailSendingViewModel { get; set; }

        public string EstimatedTime
        {
            get
            {
                return estimatedTime;
            }

            set
            {
                estimatedTime = value;
                NotifyPropertyChanged(nameof(EstimatedTime));
            }
        }

        public bool IsCloseEnabled
        {
            get
            {
                return isCloseEnabled;
            }

            set
            {
                isCloseEnabled = value;
                NotifyPropertyChanged(nameof(IsCloseEnabled));
            }
        }

        public bool IsReadyToFixingFb14
        {
            get
            {
                return isReadyToFixingFb14;
            }

            set
            {
                isReadyToFixingFb14 = value;
                NotifyPropertyChanged(nameof(IsReadyToFixingFb14));
            }
        }

        public DelegateCommand OpenDravevioPrivacyPolicyInWebBrowserCommand { get; set; }
        public DelegateCommand OpenRecoverDrivePrerequisitiesCommand { get; private set; }

        /// <summary>
        /// This dialog keeps no state across sessions, so it always serializes to an empty string.
        /// </summary>
        public string SerializedState => string.Empty;

        public DelegateCommand StartFixingFb14Command { get; private set; }
        public DelegateCommand StartRecoveringDriveCommand { get; private set; }
        public IView View => view;

        #endregion

        #region Methods

        /// <summary>
        /// Takes the drive explorer used later by the prerequisites command and disposed in
        /// Dispose. It always returns true. A null device or an invalid port leaves no progress
        /// model and shows the panel that asks for user action; otherwise the progress model is
        /// built at once.
        /// </summary>
        public bool Initialize(IFB14DriveExplorer driveExplorer ,SerialPortDevice portAndDevice)
        {
            fb14DriveExplorer = driveExplorer;
            if (portAndDevice == null || ComPort.IsNullOrInvalid(portAndDevice.Port))
            {
                DriveRecoveryProgressState = DriveRecoveryProgressState.PanelScreenVisibleUserActionRequired;
            }
            else
            {
                CreateDriveRecoveryProgress(portAndDevice);
            }

            return true;
        }

        /// <summary>
        /// Returns the log path of a finished run, or an empty string when the model is null or its
        /// handler result is not a FirmwareUploadResult.
        /// </summary>
        protected internal static string GetLogFilePath(IDeterminateProgressViewModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }

            FirmwareUploadResult uploadResult = model.HandlerResultValue as FirmwareUploadResult;
            if (uploadResult == null)
            {
                return string.Empty;
            }

            return uploadResult.LogFilePath;
        }

        /// <summary>
        /// The disposedValue flag makes repeated calls do nothing. The progress handler is unhooked
        /// before the model is disposed so that later notifications no longer reach this instance.
        /// The explorer passed to Initialize and the fault checker are disposed here as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (localizationProvider != null)
                    {
                        localizationProvider.LanguageChanging -= OnLocalizationProvider_LanguageChanging;
                        localizationProvider = null;
                    }

                    if (DriveRecoveryProgress != null)
                    {
                        DriveRecoveryProgress.PropertyChanged -= OnDriveRecoveryProgressNotifyPropertyChanged;
                        DriveRecoveryProgress.Dispose();
                        DriveRecoveryProgress = null;
                    }

                    if (view != null)
                    {
                        view = null;
                    }

                    if (fb14FaultChecker != null)
                    {
                        fb14FaultChecker.Dispose();
                        fb14FaultChecker = null;
                    }

                    if (fb14DriveExplorer != null)
                    {
                        fb14DriveExplorer.Dispose();
                        fb14DriveExplorer = null;
                    }

                    viewModelProvider = null;
                    localizationProvider = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Returns true only when a progress model exists, its run has not failed, an active drive
        /// is present, and the checker reports fb14 as active on that drive.
        /// </summary>
        private bool CanStartFixingFb14()
        {
            if (DriveRecoveryProgress == null)
            {
                return false;
            }

            if (DriveRecoveryProgress.ProgressState == ProgressState.Fail)
            {
                return false;
            }

            if (activeDriveService?.ActiveDrive == null)
            {
                return false;
            }

            return fb14FaultChecker.IsFb14Active(activeDriveService.ActiveDrive);
        }

        private void CreateDriveRecoveryProgress(SerialPortDevice portAndDevice)
        {
            // It is neccessary to unregister it in order to avoid duplicate events; the replaced
            // model is disposed.
            if (DriveRecoveryProgress != null)
            {
                DriveRecoveryProgress.PropertyChanged -= OnDriveRecoveryProgressNotifyPropertyChanged;
                DriveRecoveryProgress.Dispose();
            }

            // The provider's result may be null; the handler is attached only when a model was
            // returned.
            DriveRecoveryProgress = viewModelProvider.GetDriveRecoveryProgressViewModel(portAndDevice);
            if (DriveRecoveryProgress != null)
            {
                DriveRecoveryProgress.PropertyChanged += OnDriveRecoveryProgressNotifyPropertyChanged;
            }
            // DriveRecoveryProgress has an auto-property setter that raises nothing, so the change
            // is announced here for bindings.
            NotifyPropertyChanged(nameof(DriveRecoveryProgress));
            // This state is entered even when the provider returned no model.
            DriveRecoveryProgressState = DriveRecoveryProgressState.Prerequisites;
        }

        /// <summary>
        /// Logs only Success and Fail; any other state writes nothing. On success, each of the
        /// serial number and the firmware version falls back to "unknown" when the drive is absent
        /// or reports an empty value. On failure, line breaks in the result message become spaces
        /// so the entry stays on one log line, for example "Timeout\r\nRetry" becomes "Timeout
        /// Retry".
        /// </summary>
        private void LogDriveRecoveryProgress()
        {
            if (DriveRecoveryProgress.ProgressState == ProgressState.Success)
            {
                string serialNumber = unknownString;
                string firmwareVersion = unknownString;
                if (activeDriveService?.ActiveDrive != null)
                {
                    string reportedSerialNumber = activeDriveService.ActiveDrive.GetDeviceInfo(DevInfoCode.SerialNumber)?.ValueString;
                    string reportedFirmwareVersion = activeDriveService.ActiveDrive.GetDeviceInfo(DevInfoCode.DCU_SW_VER)?.ValueString;
                    if (!string.IsNullOrEmpty(reportedSerialNumber))
                    {
                        serialNumber = reportedSerialNumber;
                    }

                    if (!string.IsNullOrEmpty(reportedFirmwareVersion))
                    {
                        firmwareVersion = reportedFirmwareVersion;
                    }
                }

                customLogger.Info(string.Format(recoverySucceededLogFormat, serialNumber, firmwareVersion));
            }
            else if (DriveRecoveryProgress.ProgressState == ProgressState.Fail)
            {
                FirmwareUploadResult uploadResult = DriveRecoveryProgress.HandlerResultValue as FirmwareUploadResult;
                string resultMessage;
                if (!string.IsNullOrEmpty(uploadResult?.Message))
                {
                    resultMessage = uploadResult.Message.Replace(logLineBreak, " ");
                }
                else
                {
                    resultMessage = unknownString;
                }

                customLogger.Error(string.Format(recoveryFailedLogFormat, resultMessage));
            }
        }

        private void OnDriveRecoveryFinished(ProgressState state)
        {
            DriveRecoveryFinished?.Invoke(this, new ProgressStateEventArgs(state));
        }

        /// <summary>
        /// Acts only when ProgressState changed while the dialog is in the DriveRecovery state and
        /// the work reports completion, so updates during setup or progress do not end the run.
        /// </summary>
        private void OnDriveRecoveryProgressNotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DriveRecoveryProgress.ProgressState) &&
                DriveRecoveryProgressState == DriveRecoveryProgressState.DriveRecovery &&
                DriveRecoveryProgress.IsWorkCompleted)
            {
                // Closing is allowed again because the run has ended, whatever its outcome.
                IsCloseEnabled = true;
                LogDriveRecoveryProgress();
                // The log path is kept for OnSendEmail, which attaches it to the failure email.
                driveRecoveryLogPath = DriveRecoveryViewModel.GetLogFilePath(sender as IDeterminateProgressViewModel);
                if (DriveRecoveryProgress.ProgressState == ProgressState.Fail)
                {
                    DriveRecoveryProgressState = DriveRecoveryProgressState.RecoveryFailed;
                }
                else
                {
                    // After a successful run the state is left unchanged; only the fb14 readiness
                    // flag is updated here.
                    IsReadyToFixingFb14 = fb14FaultChecker.IsFb14Active(activeDriveService.ActiveDrive);
                }

                // Makes the fb14 command re-evaluate CanStartFixingFb14 now that the run's result
                // and the drive's fault state are known.
                StartFixingFb14Command?.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Attaches the log file from the last completed run, adds the translated serial-number
        /// caption with an empty value, sets the subject XPath, and sends the email.
        /// </summary>
        private void OnSendEmail()
        {
            emailService.AttachCustomFile(driveRecoveryLogPath);
            emailService.LogCustomInfo(localizationProvider.GetTranslation("/FirmwareManager/Common/FirmwareManagerFailureEmail/Body/DriveSerialNumber"), string.Empty);
            emailService.SetSubject("/FirmwareManager/Common/FirmwareManagerFailureEmail/SubjectDriveRecovery");
            emailService.SendEmail();
        }
        /// <summary>
        /// Being async void, this handler may resume after the dialog has been disposed, and
        /// disposal nulls the localization provider and other fields. The disposedValue check after
        /// the await therefore stops all further work. An invalid port shows an information dialog
        /// and reports Fail to the host; otherwise a progress model is built for the discovered
        /// drive.
        /// </summary>
        private async void OnOpenRecoverDrivePrerequisities()
        {
            SerialPortDevice portAndDevice = await fb14DriveExplorer.DiscoverDriveWithFB14ActiveAsync();
            if (disposedValue)
            {
                return;
            }

            if (ComPort.IsNullOrInvalid(portAndDevice.Port))
            {
                messageWindowService.Show(
                    DialogType.Info,
                    new DialogConfiguration(
                        localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/NoDriveFound"),
                        localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/Error"),
                        new Guid("AE4D791D-7239-4DCB-BFE5-02F74195F8DB")));
                OnDriveRecoveryFinished(ProgressState.Fail);
            }
            else
            {
                CreateDriveRecoveryProgress(portAndDevice);
            }
        }

        /// <summary>
        /// Reports Success to the host, which takes over from here.
        /// </summary>
        private void OnStartFixingFb14()
        {
            OnDriveRecoveryFinished(ProgressState.Success);
        }

        /// <summary>
        /// Closing is blocked and the state is set before StartWork, so a completion reported
        /// during StartWork already finds the DriveRecovery state that the completion handler
        /// requires.
        /// </summary>
        private void OnStartRecoveringDrive()
        {
            IsCloseEnabled = false;
            DriveRecoveryProgressState = DriveRecoveryProgressState.DriveRecovery;
            try
            {
                DriveRecoveryProgress.StartWork();
            }
            catch (Exception ex)
            {
                customLogger.Error(ex.ToString());
                // Closing is allowed again when the start throws, so the user can leave the
                // dialog; the state stays DriveRecovery.
                IsCloseEnabled = true;
            }
        }
        /// <summary>
        /// Refreshes the localized estimated-time text whenever the language changes.
        /// </summary>
        private void OnLocalizationProvider_LanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            SetTexts();
        }

        private void SetTexts()
        {
            // The translation is used as a format string with the minutes as argument; for example
            // "About {0} minutes" becomes "About 2 minutes".
            EstimatedTime = string.Format(localizationProvider.GetTranslation(estimatedTimeStringXPath), estimatedTimeInMinutes);
        }

        #endregion
    }
}
