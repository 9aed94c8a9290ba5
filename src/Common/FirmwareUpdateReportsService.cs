/*
 * Prepares a connected drive for a firmware-update service report and runs the wizard that
 * collects that report. Initialize checks the drive (connected, authenticated, accepted by the
 * drive data source, with a serial number) and internet access, keeping the serial number.
 * StartSendingWizardWindow then loads the wizard templates, picks the firmware update template,
 * presets its service event value, loads or creates the drive's DIB structure and shows the wizard
 * once. The window provider's ContextData carries that structure from StartWizard to the Closed
 * handler, which sends the report or saves it offline, and to the HelpPressed handler, which
 * prints it.
 */
using Core.CustomWizard.Interfaces;
using Core.CustomWizard.Models;
using Core.CustomWizard.Providers;
using Core.Fb14Reporting.Interfaces;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.UsageAnalytics;
using Core.Modules.DrivesInstalledBase;
using Core.Modules.DrivesInstalledBase.Interfaces;
using Core.Modules.DrivesInstalledBase.Models;
using Core.Modules.DrivesInstalledBase.Providers;
using Core.Properties;
using FluentResults;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace FirmwareManager.Common
{
    public class FirmwareUpdateReportsService : IFirmwareUpdateReportsService, IDisposable
    {
        #region Fields
        /// <summary>
        /// Caption used to find the combo box in the template whose value is preset before the
        /// wizard opens.
        /// </summary>
        private const string serviceEventComponentCaption = "Service event";
        /// <summary>
        /// Value written into that combo box by UpdateConfigurationValues.
        /// </summary>
        private const string serviceEventComponentDefaultValue = "Software update";

        private readonly ICoreSettings coreSettings;
        private readonly IDibDriveStructureProvider dibDriveStructureProvider;
        private readonly IDibPrintRequester dibPrintRequester;
        private readonly IFirmwareUpdateSender firmwareUpdateSender;
        private readonly IFirmwareUpdateWizardConfigurationProvider firmwareUpdateWizardConfigurationProvider;
        private readonly IInternetConnectionValidator internetConnectionValidator;
        private readonly ILocalizationProvider localizationProvider;
        private readonly ICustomLogger logger;
        private readonly IMessageWindowService messageWindowService;
        private readonly IOfflineReportsProvider offlineReportsProvider;
        private readonly IUsageAnalyticsCollector usageAnalyticsCollector;
        private readonly IWizardConfigurationTraverser wizardConfigurationTraverser;
        /// <summary>
        /// This and the other non-readonly dependency fields below are disposed and set to null in
        /// Dispose(bool).
        /// </summary>
        private ICustomWizardWindowProvider customWizardWindowProvider;
        private IDIBDriveDataSourceProvider dibDriveDataSourceProvider;
        private bool disposedValue;
        /// <summary>
        /// Set by Initialize; while it is null or blank, Initialized reports false.
        /// </summary>
        private string driveSerialNumber;
        private IServiceEventDibSender serviceEventDibSender;
        private IWizardConfigurationProvider wizardConfigurationProvider;
        private IWizardConfigurationReader wizardConfigurationReader;
        private IWizardDriveDataSourceProvider wizardDriveDataSourceProvider;
        #endregion

        #region Constructors
        public FirmwareUpdateReportsService(IFirmwareUpdateWizardConfigurationProvider firmwareUpdateWizardConfigurationProvider,
                                            IFirmwareUpdateSender firmwareUpdateSender,
                                            IOfflineReportsProvider offlineReportsProvider,
                                            IWizardConfigurationReader wizardConfigurationReader,
                                            IWizardConfigurationProvider wizardConfigurationProvider,
                                            ILocalizationProvider localizationProvider,
                                            IDibDriveStructureProvider dibDriveStructureProvider,
                                            IWizardDriveDataSourceProvider wizardDriveDataSourceProvider,
                                            IDIBDriveDataSourceProvider dibDriveDataSourceProvider,
                                            ICustomWizardWindowProvider customWizardWindowProvider,
                                            IDibPrintRequester dibPrintRequester,
                                            IServiceEventDibSender serviceEventDibSender,
                                            IWizardConfigurationTraverser wizardConfigurationTraverser,
                                            ICustomLogger logger,
                                            ICoreSettings coreSettings,
                                            IInternetConnectionValidator internetConnectionValidator,
                                            IMessageWindowService messageWindowService,
                                            IUsageAnalyticsCollector usageAnalyticsCollector)
        {
            this.wizardConfigurationTraverser = wizardConfigurationTraverser;
            this.logger = logger;
            this.dibPrintRequester = dibPrintRequester;
            this.customWizardWindowProvider = customWizardWindowProvider;
            this.dibDriveDataSourceProvider = dibDriveDataSourceProvider;
            this.wizardDriveDataSourceProvider = wizardDriveDataSourceProvider;
            this.dibDriveStructureProvider = dibDriveStructureProvider;
            this.coreSettings = coreSettings;
            this.firmwareUpdateWizardConfigurationProvider = firmwareUpdateWizardConfigurationProvider;
            this.firmwareUpdateSender = firmwareUpdateSender;
            this.offlineReportsProvider = offlineReportsProvider;
            this.wizardConfigurationReader = wizardConfigurationReader;
            this.wizardConfigurationProvider = wizardConfigurationProvider;
            this.localizationProvider = localizationProvider;
            this.serviceEventDibSender = serviceEventDibSender;
            this.internetConnectionValidator = internetConnectionValidator;
            this.messageWindowService = messageWindowService;
            this.usageAnalyticsCollector = usageAnalyticsCollector;

            // Wiring happens once, in the constructor, so the data sources and event handlers are
            // in place before any wizard is shown.
            InitializeCustomWizardWindowProvider();
        }
        #endregion

        /// <summary>
        /// Re-evaluated on every read, so losing the internet connection after a successful
        /// Initialize makes this false. The null-conditional check also makes it false after
        /// Dispose has cleared the drive data source.
        /// </summary>
        public bool Initialized
        {
            get
            {
                if (string.IsNullOrWhiteSpace(driveSerialNumber))
                    return false;

                if (wizardDriveDataSourceProvider?.Initialized != true)
                    return false;

                return internetConnectionValidator.IsConnected();
            }
        }

        #region Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a failed result with a translated message at the first unmet condition. On
        /// success the value comes from the Initialized getter, which runs its checks again.
        /// </summary>
        public Result<bool> Initialize(IUiDrive drive)
        {
            // Cleared first so a failed call leaves the service uninitialized even if an earlier
            // drive had passed.
            driveSerialNumber = string.Empty;

            // Built before the checks because the first two failures share it; drive?.Name keeps
            // the formatting from throwing when drive is null.
            var driveErrorMessage = string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/CantFindDrive"), drive?.Name);

            if (drive == null || !drive.IsConnected || !drive.IsUserAuthenticated)
            {
                logger.Debug("Drive not found.");
                return Result.Fail(driveErrorMessage);
            }

            // Must run before the Initialized check below, which tells whether the provider
            // accepted this channel and node.
            wizardDriveDataSourceProvider.SetDrive(drive.Channel, drive.DriveNode);

            if (!wizardDriveDataSourceProvider.Initialized)
            {
                logger.Debug("IWizardDriveDataSourceProvider is not initialized.");
                return Result.Fail(driveErrorMessage);
            }

            // A missing serial number entry gives null here, which the blank check below rejects.
            driveSerialNumber = drive.GetDeviceInfo(DevInfoCode.ValueSN)?.ValueString;

            if (string.IsNullOrWhiteSpace(driveSerialNumber))
            {
                logger.Debug("Drive doesn't have a serial numer.");

                driveErrorMessage = string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/NoSerialNumber"), drive.Name);

                return Result.Fail(driveErrorMessage);
            }

            // Unlike the other failures, this one also shows a modal dialog with an OK button
            // before returning.
            if (!internetConnectionValidator.IsConnected())
            {
                logger.Debug("Lack of internet connection.");

                var internetConnectionMessage = string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/UnableToConnectToDIBService"), "Drives Installed Base");
                var title = localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/Error");

                messageWindowService.ShowDialog(DialogType.Ok, new DialogConfiguration(internetConnectionMessage, title, new Guid("87DCC642-BBF6-41D9-92D6-DB8555277F4E"), MessageBoxButton.OK));

                return Result.Fail(internetConnectionMessage);
            }

            return Result.Ok(Initialized);
        }

        /// <summary>
        /// Needs a successful Initialize. Missing templates, a missing firmware update template and
        /// a data source that fails to initialize all come back as failed results rather than
        /// exceptions.
        /// </summary>
        public async Task<Result> StartSendingWizardWindow(Window owner)
        {
            if (!Initialized)
                return Result.Fail(localizationProvider.GetTranslation("Core/Modules/DrivesInstalledBase/UnknownResponse"));

            var wizardConfigurationsResult = await wizardConfigurationReader.GetConfigurations(false);

            if (wizardConfigurationsResult.IsFailed)
                return wizardConfigurationsResult.ToResult();

            if (wizardConfigurationsResult.ValueOrDefault == null || wizardConfigurationsResult.ValueOrDefault.Count == 0)
                return Result.Fail(string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/ReadingFromDIB/ReadingTemplateFilesFailed"), "Drives Installed Base"));

            // Filters by the current UI language; if that leaves nothing, all templates are
            // searched, so a template that exists only in another language can still be found.
            var configurations = wizardConfigurationProvider.Filter(wizardConfigurationsResult.ValueOrDefault, localizationProvider.Language);

            if (configurations == null || configurations.Count == 0)
                configurations = wizardConfigurationsResult.ValueOrDefault;

            // The file name match ignores case, so "FwUpdate.xml" and "fwupdate.XML" select the
            // same template.
            var configuration = configurations.FirstOrDefault(x => string.Equals(x.FileName, coreSettings.FirmwareUpdateTemplateFileName, StringComparison.OrdinalIgnoreCase));

            if (configuration == null)
                return Result.Fail(string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/ReadingFromDIB/UnableToReadTemplateFile"), coreSettings.FirmwareUpdateTemplateFileName, "Drives Installed Base"));

            // Changes the chosen configuration object in place before it is handed to the wizard.
            UpdateConfigurationValues(configuration);

            var structure = await dibDriveStructureProvider.GetDriveStructureAsync(driveSerialNumber);

            // A drive with no stored structure gets a new one built from its serial number, so the
            // wizard can still start for it.
            if (DIBDriveStructure.IsNullOrEmpty(structure))
                structure = DIBDriveStructure.Factory.Create(driveSerialNumber);

            if (!dibDriveDataSourceProvider.Initialize(structure))
                return Result.Fail(localizationProvider.GetTranslation("Core/Modules/DrivesInstalledBase/UnknownResponse"));

            // StartWizard's result is returned unchanged, including its plain success when a
            // wizard is already visible.
            return StartWizard(owner, configuration, structure);
        }

        /// <summary>
        /// Runs its body only once; managed dependencies are released only when called through
        /// Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (customWizardWindowProvider != null)
                    {
                        // ContextData is cleared and both handlers detached before disposal, so
                        // the provider keeps no drive structure and no longer calls back into this
                        // service.
                        customWizardWindowProvider.ContextData = null;
                        customWizardWindowProvider.HelpPressed -= OnCustomWizardWindowProvider_HelpPressed;
                        customWizardWindowProvider.Closed -= OnCustomWizardWindowProvider_Closed;
                        customWizardWindowProvider.Dispose();

                        customWizardWindowProvider = null;
                    }

                    if (serviceEventDibSender != null)
                    {
                        serviceEventDibSender.Dispose();
                        serviceEventDibSender = null;
                    }

                    if (dibDriveDataSourceProvider != null)
                    {
                        dibDriveDataSourceProvider.Dispose();
                        dibDriveDataSourceProvider = null;
                    }

                    if (wizardDriveDataSourceProvider != null)
                    {
                        wizardDriveDataSourceProvider.Dispose();
                        wizardDriveDataSourceProvider = null;
                    }

                    if (wizardConfigurationProvider != null)
                    {
                        wizardConfigurationProvider.Dispose();
                        wizardConfigurationProvider = null;
                    }

                    if (wizardConfigurationReader != null)
                    {
                        wizardConfigurationReader.Dispose();
                        wizardConfigurationReader = null;
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Registers both drive data sources with the window provider and routes its Closed and
        /// HelpPressed events to this service.
        /// </summary>
        private void InitializeCustomWizardWindowProvider()
        {
            customWizardWindowProvider.Register(wizardDriveDataSourceProvider);
            customWizardWindowProvider.Register(dibDriveDataSourceProvider);

            customWizardWindowProvider.Closed += OnCustomWizardWindowProvider_Closed;
            customWizardWindowProvider.HelpPressed += OnCustomWizardWindowProvider_HelpPressed;
        }

        /// <summary>
        /// async void because it is an event handler. The finally block clears ContextData on every
        /// exit path, including the early return when the dialog was not confirmed and any
        /// exception from sending.
        /// </summary>
        private async void OnCustomWizardWindowProvider_Closed(object sender, EventArgs e)
        {
            try
            {
                if (!customWizardWindowProvider.DialogResult)
                    return;

                // ContextData holds the structure set by StartWizard; the 'as' cast yields null
                // for anything else. The args object is disposed when the block ends.
                using (var args = DibSenderInputArgs.Factory.Create(customWizardWindowProvider.GetUpdatedConfiguration(), customWizardWindowProvider.ContextData as DIBDriveStructure))
                {
                    var isSendingSuccess = await serviceEventDibSender.Send(customWizardWindowProvider.ValueProvider, args);

                    // A failed send is kept as an offline report built from the same structure and
                    // configuration.
                    if (!isSendingSuccess)
                        SaveOfflineReport(args.Structure, args.Configuration);

                    // Published whenever the dialog was confirmed, whether the report was sent or
                    // saved offline.
                    usageAnalyticsCollector.PublishEventData("FW Loader- Service report created");

                    return;
                }
            }
            finally
            {
                customWizardWindowProvider.ContextData = null;
            }
        }

        /// <summary>
        /// Prints the wizard's current values with the drive structure; unlike Closed it ignores
        /// the dialog result and leaves ContextData in place.
        /// </summary>
        private void OnCustomWizardWindowProvider_HelpPressed(object sender, EventArgs e)
        {
            dibPrintRequester.SendPrintRequest(customWizardWindowProvider.GetUpdatedConfiguration(), customWizardWindowProvider.ContextData as DIBDriveStructure, customWizardWindowProvider.ValueProvider);
        }

        private void SaveOfflineReport(DIBDriveStructure dibStructure, WizardConfiguration configuration)
        {
            // One timestamp for both dates, so a new offline report starts with equal creation and
            // modification times.
            var now = DateTime.Now;
            // The report object is disposed once Save returns.
            using (var report = new OfflineReport
            {
                DibData = dibStructure,
                Configuration = configuration,
                CreationDate = now,
                ModifiedDate = now
            })
            {
                offlineReportsProvider.Save(report);
            }
        }

        private Result StartWizard(Window owner, WizardConfiguration configuration, DIBDriveStructure driveData)
        {
            // Keeps a second wizard from opening while one is visible; the caller still gets
            // success.
            if (customWizardWindowProvider.IsShownOnceVisible)
                return Result.Ok();

            try
            {
                customWizardWindowProvider.HelpButtonVisible = true;
                customWizardWindowProvider.HelpButtonEnabled = true;
                customWizardWindowProvider.HelpButtonText = localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/Wizard/PrintButton");
                customWizardWindowProvider.FinishButtonText = localizationProvider.GetTranslation("/Core/Modules/DrivesInstalledBase/Wizard/SendButton");

                // Set before ShowOnce so the Closed and HelpPressed handlers can read the drive
                // structure.
                customWizardWindowProvider.ContextData = driveData;

                customWizardWindowProvider.ShowOnce(configuration, owner);

                return Result.Ok();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                // Cleared on failure so no structure from this attempt stays attached for a later
                // wizard.
                customWizardWindowProvider.ContextData = null;
                return Result.Fail(localizationProvider.GetTranslation("Core/Modules/DrivesInstalledBase/UnknownResponse"));
            }
        }

        /// <summary>
        /// A template without the service event combo box (null or the Empty marker) is left
        /// unchanged.
        /// </summary>
        private void UpdateConfigurationValues(WizardConfiguration configuration)
        {
            var serviceEventComponent = wizardConfigurationTraverser.FindComponent(configuration, WizardControlTypes.ComboBox, serviceEventComponentCaption);
            if (serviceEventComponent == null || serviceEventComponent == WizardComponentConfiguration.Empty)
                return;

            serviceEventComponent.Value = serviceEventComponentDefaultValue;
        }
        #endregion
    }
}
