/*
 * Abstract base for the view model that runs a firmware upload to a drive and reports the outcome.
 * InitializeProcess takes a snapshot of the connected drive and the chosen package. Derived
 * classes do the work in OnStartProcedure and OnCancel, which the start and cancel commands call.
 * Those classes then use the helpers here: they show the localized result dialog, publish
 * FirmwareUploadFinishedEvent tagged with the shared identifier, and may send the installed-base
 * report. Button texts and the estimated time are translated in the constructor and again on each
 * language change, until Dispose unhooks that handler.
 */
namespace FirmwareManager.FirmwareLoader
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO.Abstractions;
	using System.Threading.Tasks;
	using System.Windows;

	using Core.Lib;
	using Core.Lib.Events;
	using Core.Lib.Interface;
	using Core.Lib.SerialPorts;
	using Core.Lib.UserControls.MessageWindowServices;
	using Core.Lib.Utils;
	using Core.Lib.ViewModel;

	using FirmwareManager.Common;
	using FirmwareManager.Common.Models;
	using FirmwareManager.Common.Providers;

	using FluentResults;

	using Microsoft.Practices.Prism.Commands;
	using Microsoft.Practices.Prism.PubSubEvents;

	using ICommand = System.Windows.Input.ICommand;

	/// <summary>
	/// Defines the <see cref="UploadingProcessViewModel" />.
	/// </summary>
	public abstract class UploadingProcessViewModel : BaseViewModel
	{
		#region Constants

		/// <summary>
		/// Keys passed to the localization provider to get dialog captions, messages and headers.
		/// </summary>
		protected const string DialogDoneCaptionXPath = "/FirmwareManager/Views/UserControls/DialogCaptionOnSuccess";

		protected const string DialogErrorCaptionXPath = "/FirmwareManager/Views/UserControls/DialogCaptionOnFail";

		protected const string DialogNextButtonXPath = "/FirmwareManager/Views/UserControls/NextButton";

		protected const string FirmwareUpdateFailedShortXPath = "/FirmwareManager/FirmwareLoader/FirmwareUpdateFailedShort";

		protected const string FirmwareUpdateSucceededShortXPath = "/FirmwareManager/FirmwareLoader/FirmwareUpdateSucceededShort";

		protected const string FirmwareUploadedSuccessfullyLongXPath = "/FirmwareManager/FirmwareLoader/FirmwareUploadedSuccessfullyXPath";

		protected const string FirmwareUploadFailedLongXPath = "/FirmwareManager/FirmwareLoader/FirmwareUploadFailed";

		protected const string FirmwareUploadGridHeaderXPath = "/FirmwareManager/Common/Views/FirmwareUpdateGridHeader";

		protected const string FirmwareUploadInProgressXPath = "/FirmwareManager/FirmwareUploader/FirmwareUploadInProgress";

		protected const string NotesHeaderXPath = "FirmwareManager/Common/Views/NoteHeader";

		/// <summary>
		/// Used when the package size is unknown, that is, when there is no path or the file does
		/// not exist.
		/// </summary>
		private const uint defaultUploadEstimatedTimeInMinutes = 15;

		private const string dibMessageXPath = "/FirmwareManager/FirmwareLoader/DibMessage";

		/// <summary>
		/// Divisor that turns the package size in bytes into the minute figure in
		/// FirmwareUploadEstimatedTimeInMinutes.
		/// </summary>
		private const double downloadingSpeed = 800000;

		private const uint smallestEstimatedTime = 1;

		#endregion

		#region Fields

		private readonly IDialogTypeDeducer dialogTypeDeducer;

		private readonly IFileSystem fileSystem;

		private readonly IFirmwareUpdateReportsService firmwareUpdateReportsService;

		private string cancelProcedureButtonText;

		private string estimatedOperationTime;

		private bool procedureProgressVisible;

		private string startProcedureButtonText;

		#endregion

		#region Constructors

		protected UploadingProcessViewModel(ICustomLogger logger,
			IEventAggregator eventAggregator,
			ILocalizationProvider localizationProvider,
			IBulletPointListViewModel notesBeforeTheProcedure,
			IBulletPointListViewModel notesDuringTheProcedure,
			IDriveService driveService,
			IMessageWindowService messageWindowService,
			ISerialPortProvider serialPortProvider,
			IDialogTypeDeducer dialogTypeDeducer,
			IFirmwareUpdateReportsService firmwareUpdateReportsService,
			IFileSystem fileSystem,
			IDeterminateProgressViewModelProvider determinateProgressViewModelProvider)
		{
			this.Logger = logger;
			this.EventAggregator = eventAggregator;
			this.LocalizationProvider = localizationProvider;
			this.NotesBeforeTheProcedure = notesBeforeTheProcedure;
			this.NotesDuringTheProcedure = notesDuringTheProcedure;
			this.DriveService = driveService;
			this.SerialPortProvider = serialPortProvider;
			this.MessageWindowService = messageWindowService;
			this.dialogTypeDeducer = dialogTypeDeducer;
			this.firmwareUpdateReportsService = firmwareUpdateReportsService;
			this.fileSystem = fileSystem;
			this.DeterminateProgressViewModelProvider = determinateProgressViewModelProvider;

			this.ProgressBarsStackControlViewModel = new ProgressBarsStackControlViewModel();

			// This runs the virtual SetLocalizedTexts, and through it the abstract
			// EstimatedTimeInMinutes, while the base constructor is still running. Overrides of
			// these members must not rely on fields that the derived constructor sets.
			// LocalizationProvider has to be assigned before this call.
			this.InitializeLocalizationProvider();

			this.StartProcedureCommand = new DelegateCommand(this.OnStartProcedure);
			this.CancelProcedureCommand = new DelegateCommand(this.OnCancel);
		}

		#endregion

		#region Properties

		public string CancelProcedureButtonText
		{
			get
			{
				return this.cancelProcedureButtonText;
			}

			private set
			{
				// Each bound text setter raises PropertyChanged only when the value actually
				// changes, so repeated language refreshes with the same text do not redraw the UI.
				if (this.cancelProcedureButtonText == value)
				{
					return;
				}

				this.cancelProcedureButtonText = value;
				this.NotifyPropertyChanged(nameof(this.CancelProcedureButtonText));
			}
		}

		public DelegateCommand CancelProcedureCommand { get; }

		public string EstimatedOperationTime
		{
			get
			{
				return this.estimatedOperationTime;
			}

			private set
			{
				if (this.estimatedOperationTime == value)
				{
					return;
				}

				this.estimatedOperationTime = value;
				this.NotifyPropertyChanged(nameof(this.EstimatedOperationTime));
			}
		}

		/// <summary>
		/// Gets the EstimatedTimeInMinutes.
		/// </summary>
		protected internal abstract uint EstimatedTimeInMinutes { get; }

		public IProgressBarStackItemViewModel FirmwareUploadViewModel { get; protected internal set; }

		/// <summary>
		/// Gets the firmware upload estimated time.
		/// </summary>
		/// <value>The firmware upload estimated time.</value>
		protected internal uint FirmwareUploadEstimatedTimeInMinutes
		{
			get
			{
				// Worked cases for this estimate: 4,000,000 bytes gives 5 minutes. 1,200,000 bytes
				// gives 1.5, which the cast truncates to 1. 400,000 bytes gives 0.5, which is
				// raised to 1. A missing file gives 0 bytes and returns the default of 15.
				long bytes = this.GetLoadingPackageSize();

				if (bytes == 0)
				{
					return defaultUploadEstimatedTimeInMinutes;
				}

				double estimatedTimeInMinutes = bytes / downloadingSpeed;
				if (estimatedTimeInMinutes < 1)
				{
					return smallestEstimatedTime;
				}

				return (uint)estimatedTimeInMinutes;
			}
		}

		/// <summary>
		/// The drive fields start as ComPort.Empty or null and are filled only by a successful
		/// InitializeProcess.
		/// </summary>
		protected internal ComPort DriveComPort { get; private set; } = ComPort.Empty;

		protected internal string DriveName { get; private set; }

		protected internal int DriveNode { get; private set; }

		protected internal string DriveSerialNumber { get; private set; }

		protected internal IMessageWindowService MessageWindowService { get; set; }

		protected internal string OriginalFirmwareVersion { get; private set; }

		/// <summary>
		/// Starts as FirmwareUploadInput.Empty, the same value that InitializeProcess rejects.
		/// Readers still guard its nested members with null checks.
		/// </summary>
		protected internal FirmwareUploadInput ProcessedFirmwareInfo { get; private set; } = FirmwareUploadInput.Empty;

		public IBulletPointListViewModel NotesBeforeTheProcedure { get; private set; }

		public IBulletPointListViewModel NotesDuringTheProcedure { get; private set; }

		public bool ProcedureProgressVisible
		{
			get
			{
				return this.procedureProgressVisible;
			}

			set
			{
				if (this.procedureProgressVisible == value)
				{
					return;
				}

				this.procedureProgressVisible = value;
				this.NotifyPropertyChanged(nameof(this.ProcedureProgressVisible));
			}
		}

		public IProgressBarsStackControlViewModel ProgressBarsStackControlViewModel { get; private set; }

		public string StartProcedureButtonText
		{
			get
			{
				return this.startProcedureButtonText;
			}

			private set
			{
				if (this.startProcedureButtonText == value)
				{
					return;
				}

				this.startProcedureButtonText = value;
				this.NotifyPropertyChanged(nameof(this.StartProcedureButtonText));
			}
		}

		public DelegateCommand StartProcedureCommand { get; }

		/// <summary>
		/// Gets the DeterminateProgressViewModelProvider.
		/// </summary>
		protected IDeterminateProgressViewModelProvider DeterminateProgressViewModelProvider { get; }

		/// <summary>
		/// Gets the DriveService.
		/// </summary>
		protected IDriveService DriveService { get; }

		/// <summary>
		/// Gets the EventAggregator.
		/// </summary>
		protected IEventAggregator EventAggregator { get; }

		/// <summary>
		/// Gets the LocalizationProvider.
		/// </summary>
		protected ILocalizationProvider LocalizationProvider { get; private set; }

		/// <summary>
		/// Gets the Logger.
		/// </summary>
		protected ICustomLogger Logger { get; }

		/// <summary>
		/// Gets the SerialPortProvider.
		/// </summary>
		protected ISerialPortProvider SerialPortProvider { get; }

		/// <summary>
		/// Gets the SharedViewModelIdentifer.
		/// </summary>
		protected Guid SharedViewModelIdentifer { get; private set; }

		/// <summary>
		/// Gets the DibMessage.
		/// </summary>
		private string dibMessage
		{
			get
			{
				// The localized template receives the literal "Drives Installed Base" as its first
				// argument.
				return string.Format(CultureInfo.InvariantCulture,
					this.LocalizationProvider.GetTranslation(dibMessageXPath),
					"Drives Installed Base");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The Initialize.
		/// </summary>
		/// <param name="sharedViewModelIdentifer">The sharedViewModelIdentifer<see cref="Guid"/>.</param>
		public void Initialize(Guid sharedViewModelIdentifer)
		{
			// Stores the identifier that PublishFirmwareUploadFinishedEvent uses to tag its event.
			// The loader view model uses the same identifier to filter the events it handles.
			this.SharedViewModelIdentifer = sharedViewModelIdentifer;
		}

		/// <summary>
		/// The Dispose.
		/// </summary>
		/// <param name="disposing">The disposing<see cref="bool"/>.</param>
		protected override void Dispose(bool disposing)
		{
			// Unhooks the language handler before clearing the provider, so a later language
			// change cannot call SetLocalizedTexts on a null provider.
			if (this.LocalizationProvider != null)
			{
				this.LocalizationProvider.LanguageChanging -= this.OnLanguageChanged;
				this.LocalizationProvider = null;
			}

			if (this.FirmwareUploadViewModel != null)
			{
				this.FirmwareUploadViewModel.Dispose();
				this.FirmwareUploadViewModel = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The InitializeProcess.
		/// </summary>
		/// <param name="deviceContainer">The deviceContainer<see cref="IDeviceContainer"/>.</param>
		/// <param name="firmwareInfo">The firmwareInfo<see cref="FirmwareUploadInput"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		protected bool InitializeProcess(IDeviceContainer deviceContainer, FirmwareUploadInput firmwareInfo)
		{
			// On either rejection the method returns false and leaves every stored drive and
			// package value as it was.
			if (deviceContainer == null || !deviceContainer.IsConnected)
			{
				return false;
			}

			if (firmwareInfo == null || firmwareInfo == FirmwareUploadInput.Empty)
			{
				return false;
			}

			// Copies the drive details now, so later dialogs and reports use the values from the
			// time the process was set up, even if the container changes afterwards.
			this.ProcessedFirmwareInfo = firmwareInfo;

			this.DriveComPort = deviceContainer.ConnectionPort;
			this.DriveNode = deviceContainer.DriveNode;
			this.DriveSerialNumber = deviceContainer.SerialNumber;
			this.OriginalFirmwareVersion = deviceContainer.SystemSoftwareVersion;
			this.DriveName = deviceContainer.Name;

			return true;
		}

		/// <summary>
		/// Checkes if the drive name and processed firmware version are filled in.
		/// </summary>
		/// <returns> True if they are filled in, otherwise false. </returns>
		protected bool IsDriveNameAndProcessedFirmareVersionAvailable()
		{
			// Returns true only when the drive name and the package's firmware version text are
			// both non-blank. A null ProcessedFirmwareInfo or PackageInfo counts as missing.
			if (string.IsNullOrWhiteSpace(this.DriveName) || string.IsNullOrWhiteSpace(this.ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText))
			{
				return false;
			}

			return true;
		}

		protected void PublishFirmwareUploadFinishedEvent(UploadingProcessResult result, string firmwareVersion, string backupFilePath)
		{
			// Subscribers compare the identifier in the event with their own, so only the loader
			// that shares this identifier reacts to the result.
			this.EventAggregator.GetEvent<FirmwareUploadFinishedEvent>().Publish(new IdentifiableEventArgs<UploadingProcessResultDTO>(
				this.SharedViewModelIdentifer,
				new UploadingProcessResultDTO(result, firmwareVersion, backupFilePath)));
		}

		protected async Task SendDibSuccessfulReport(IUiDrive drive)
		{
			// If initializing the reports service returns a failed FluentResults result, the
			// method returns quietly and no wizard is shown. Otherwise it awaits the wizard, which
			// is shown over the main window.
			if (this.firmwareUpdateReportsService.Initialize(drive).IsFailed)
			{
				return;
			}

			await this.firmwareUpdateReportsService.StartSendingWizardWindow(Helpers.MainWindow);
		}

		/// <summary>
		/// The SetLocalizedTexts.
		/// </summary>
		protected virtual void SetLocalizedTexts()
		{
			// Refreshes the estimated time together with the button texts, so a language change
			// updates all three.
			this.UpdateEstimatedOperationTime();

			this.StartProcedureButtonText = this.LocalizationProvider.GetTranslation("/FirmwareManager/Common/Views/StartButton");
			this.CancelProcedureButtonText = this.LocalizationProvider.GetTranslation("/FirmwareManager/Common/Views/CancelButton");
		}

		protected void ShowOperationResultDialog(string captionXPath, string mainMessageXPath, string dialogButtonTextXPath, List<TaskResult> resultsList, Guid automationId, bool showDibMessage, EventHandler dialogClosedAction)
		{
			string driveName = this.DriveName;
			// The main message template gets the firmware version as its first argument and the
			// drive name as its second. A missing version becomes an empty string.
			string firmwareVersion = this.ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText ?? string.Empty;

			// The caption and the main message are translated here, but the OK button text is
			// passed on as the given string without a lookup. The DIB message is added only when
			// showDibMessage is set and the drive serial number is not blank; otherwise an empty
			// string is passed.
			DialogConfiguration configuration = new DialogConfiguration(string.Format(CultureInfo.InvariantCulture, this.LocalizationProvider.GetTranslation(mainMessageXPath), firmwareVersion, driveName),
				this.LocalizationProvider.GetTranslation(captionXPath),
				automationId,
				MessageBoxButton.OK,
				new Dictionary<MessageBoxResult, string>
				{
					{ MessageBoxResult.OK, dialogButtonTextXPath }
				},
				showDibMessage && !string.IsNullOrWhiteSpace(this.DriveSerialNumber) ? this.dibMessage : string.Empty);
			DialogType dialogType = this.dialogTypeDeducer.Deduce(resultsList);
			// Removing the handler before adding it keeps a repeated call with the same delegate
			// from subscribing it twice, so the close action runs once per close.
			this.MessageWindowService.Closed -= dialogClosedAction;
			this.MessageWindowService.Closed += dialogClosedAction;
			this.MessageWindowService.Show(dialogType, configuration, resultsList);
		}

		/// <summary>
		/// The UpdateEstimatedOperationTime.
		/// </summary>
		protected void UpdateEstimatedOperationTime()
		{
			// The translated template receives EstimatedTimeInMinutes as its only argument. Which
			// figure that is depends on the derived class.
			this.EstimatedOperationTime = string.Format(CultureInfo.InvariantCulture,
				LocalizationProvider.GetTranslation("/FirmwareManager/Views/ProcessBar/EstimatedTime"),
				this.EstimatedTimeInMinutes);
		}

		/// <summary>
		/// When overridden in a derived class, handles the cancel button click.
		/// </summary>
		protected internal abstract void OnCancel();

		/// <summary>
		/// The GetLoadingPackageSize.
		/// </summary>
		/// <returns>The <see cref="long"/>.</returns>
		private long GetLoadingPackageSize()
		{
			// Returns 0 when there is no path or no file at that path. The estimate treats 0 as
			// unknown and falls back to the default.
			if (string.IsNullOrEmpty(this.ProcessedFirmwareInfo?.Path))
			{
				return 0;
			}

			if (!this.fileSystem.File.Exists(this.ProcessedFirmwareInfo.Path))
			{
				return 0;
			}

			return this.fileSystem.FileInfo.FromFileName(this.ProcessedFirmwareInfo.Path).Length;
		}

		/// <summary>
		/// The InitializeLocalizationProvider.
		/// </summary>
		private void InitializeLocalizationProvider()
		{
			// Subscribes first and then fills the texts right away, so the bound texts are set
			// before any language change happens.
			this.LocalizationProvider.LanguageChanging += this.OnLanguageChanged;
			this.SetLocalizedTexts();
		}

		/// <summary>
		/// The OnLanguageChanged.
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/>.</param>
		/// <param name="e">The e<see cref="Core.Lib.Events.LanguageChangedEventArgs"/>.</param>
		private void OnLanguageChanged(object sender, Core.Lib.Events.LanguageChangedEventArgs e)
		{
			this.SetLocalizedTexts();
		}

		/// <summary>
		/// When overridden in a derived class, handles the start button click.
		/// </summary>
		protected abstract void OnStartProcedure();

		#endregion
	}
}
