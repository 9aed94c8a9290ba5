/*
 * Coordinates the package selection screen. It holds child view models for file choice, package
 * details, device details, compatibility info and pre-procedure notes, and turns package selector
 * state changes published on the event aggregator into updates of those children. Initialize hands
 * one shared identifier and the device container to the model and to the children, and the
 * handlers ignore any event whose identifier differs. Enable requests on the same channel are
 * counted, so nested disable requests keep the view disabled until each one is matched. An invalid
 * package resets the details and shows a modal error, while clearing also empties the file path.
 * Disposing releases the children and detaches every subscription.
 */
using System;
using System.Collections.Generic;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.ViewModel;
using FirmwareManager.Common;
using FirmwareManager.Common.Models;
using FirmwareManager.FirmwareLoader.Models;
using Microsoft.Practices.Prism.PubSubEvents;
using static System.Windows.MessageBoxButton;
using static Core.Lib.UserControls.MessageWindowServices.DialogType;

namespace FirmwareManager.FirmwareLoader
{
    public class PackageSelectorViewModel : BaseViewModel, IPackageSelectorViewModel
    {
        #region Constants

        /// <summary>
        /// Localization keys for the invalid-package dialog's caption and message; they are
        /// translated each time the dialog is shown.
        /// </summary>
        private readonly string packageInvalidCaptionXPath = "FirmwareManager/FirmwareLoader/PackageSelectionErrorCaption";
        private readonly string packageInvalidMessageXPath = "FirmwareManager/FirmwareLoader/PackageSelectionErrorMessage";

        #endregion

        #region Fields

        private readonly IEventAggregator eventAggregator;
        private readonly IMessageWindowService messageWindowService;
        /// <summary>
        /// Translated contact text, set in ConfigureNotes and refreshed on every language change.
        /// </summary>
        private string contactDravevioServiceText;
        /// <summary>
        /// Number of outstanding disable requests; the view counts as enabled only while it is
        /// zero.
        /// </summary>
        private int disableRequestsCounter;
        private ILocalizationProvider localizationProvider;
        private bool notesVisible;
        /// <summary>
        /// Selection model; it is disposed and nulled in Dispose.
        /// </summary>
        private IPackageSelectorModel packageSelectorModel;
        /// <summary>
        /// Set by Initialize; every event handler compares incoming identifiers against it.
        /// </summary>
        private Guid sharedViewModelIdentifer;

        #endregion

        #region Constructors

        public PackageSelectorViewModel(IEventAggregator eventAggregator,
                                        ILocalizationProvider localizationProvider,
                                        IPackageFileSelectorViewModel packageFileSelectorViewModel,
                                        IPackageSelectorModel packageSelector,
                                        IPackageDetailsViewModel packageDetailsViewModel,
                                        IDeviceDetailsViewModel deviceDetailsViewModel,
                                        IMessageWindowService messageWindowService,
                                        ICompatibilityInfoViewModel compatibilityInfoViewModel,
                                        IBulletPointListViewModel notesBeforeTheProcedure)
        {
            this.eventAggregator = eventAggregator;
            this.messageWindowService = messageWindowService;
            this.localizationProvider = localizationProvider;

            packageSelectorModel = packageSelector;

            CompatibilityInfoViewModel = compatibilityInfoViewModel;
            PackageFileSelectorViewModel = packageFileSelectorViewModel;
            PackageDetailsViewModel = packageDetailsViewModel;
            DeviceDetailsViewModel = deviceDetailsViewModel;
            NotesBeforeTheProcedure = notesBeforeTheProcedure;

            // Subscriptions are made only when an aggregator is supplied, and Dispose unsubscribes
            // under the same condition.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<PackageSelectorStateChangedEvent>().Subscribe(OnPackageSelectorStateChangedEvent);
                eventAggregator.GetEvent<EnableViewRequestEvent>().Subscribe(OnEnableViewRequestEvent);
            }

            if (localizationProvider != null)
            {
                // The contact text is translated again whenever the language is changing.
                localizationProvider.LanguageChanging += OnLocalizationProvider_LanguageChanging;
            }
        }

        #endregion

        #region Public Properties

        public ICompatibilityInfoViewModel CompatibilityInfoViewModel { get; private set; }

        public string ContactDravevioServiceText
        {
            get => contactDravevioServiceText;
            set
            {
                // Setting the same text raises no PropertyChanged.
                if (value == contactDravevioServiceText)
                {
                    return;
                }

                contactDravevioServiceText = value;
                NotifyPropertyChanged(nameof(ContactDravevioServiceText));
            }
        }

        public IDeviceDetailsViewModel DeviceDetailsViewModel { get; private set; }

        public bool IsEnabled
        {
            // Enabled means there is no outstanding disable request.
            get => disableRequestsCounter == 0;
            set
            {
                // Each false adds a disable request and each true removes one, so calls must come
                // in pairs. Example: false, false, true leaves the counter at 1 and IsEnabled
                // false; a second true brings it to 0 and enables the view.
                if (!value)
                {
                    disableRequestsCounter++;
                }
                else
                {
                    disableRequestsCounter--;
                }

                // Raised on every set, even when IsEnabled reads the same afterwards, because the
                // counter has moved.
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public IBulletPointListViewModel NotesBeforeTheProcedure { get; }

        public bool NotesVisible
        {
            get => notesVisible;
            // The setter is private, so only ConfigureNotes decides visibility.
            private set
            {
                if (value == notesVisible)
                {
                    return;
                }

                notesVisible = value;
                NotifyPropertyChanged(nameof(NotesVisible));
            }
        }

        public IPackageDetailsViewModel PackageDetailsViewModel { get; private set; }

        public IPackageFileSelectorViewModel PackageFileSelectorViewModel { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call once after construction and before events for this identifier arrive. The
        /// identifier is stored first, then the same identifier and the device container go to the
        /// model and to the child view models.
        /// </summary>
        public void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer, bool showNotes)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            packageSelectorModel.Initialize(sharedViewModelIdentifer, deviceContainer);
            CompatibilityInfoViewModel.Initialize(sharedViewModelIdentifer, deviceContainer);
            PackageFileSelectorViewModel.Initialize(sharedViewModelIdentifer);
            PackageDetailsViewModel.Initialize(sharedViewModelIdentifer);

            // Device details and notes are set up last, after the model and children have been
            // initialized.
            ConfigureDeviceDetails(deviceContainer);
            ConfigureNotes(showNotes);
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Each child is disposed once and its reference nulled, so a second Dispose skips it.
            if (PackageFileSelectorViewModel != null)
            {
                PackageFileSelectorViewModel.Dispose();
                PackageFileSelectorViewModel = null;
            }

            if (PackageDetailsViewModel != null)
            {
                PackageDetailsViewModel.Dispose();
                PackageDetailsViewModel = null;
            }

            if (DeviceDetailsViewModel != null)
            {
                DeviceDetailsViewModel.Dispose();
                DeviceDetailsViewModel = null;
            }

            if (CompatibilityInfoViewModel != null)
            {
                CompatibilityInfoViewModel.Dispose();
                CompatibilityInfoViewModel = null;
            }

            if (packageSelectorModel != null)
            {
                packageSelectorModel.Dispose();
                packageSelectorModel = null;
            }

            // Unsubscribing mirrors the constructor, so these handlers are no longer called after
            // disposal.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<PackageSelectorStateChangedEvent>().Unsubscribe(OnPackageSelectorStateChangedEvent);
                eventAggregator.GetEvent<EnableViewRequestEvent>().Unsubscribe(OnEnableViewRequestEvent);
            }

            if (localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLocalizationProvider_LanguageChanging;
                localizationProvider = null;
            }
        }

        #endregion

        #region Private Methods

        private void ConfigureDeviceDetails(IDeviceContainer deviceContainer)
        {
            DeviceDetailsViewModel.Initialize(deviceContainer);
            DeviceDetailsViewModel.Configure();
        }

        private void ConfigureNotes(bool showNotes)
        {
            // Visibility comes from the caller, but the notes and the contact text are prepared
            // either way.
            NotesVisible = showNotes;

            // Passes a heading key and three step keys, written in the same path form that
            // GetTranslation receives elsewhere in this class.
            NotesBeforeTheProcedure.Initialize(
                "FirmwareManager/FirmwareLoader/FollowStepsBelow",
                new List<string>
                {
                    "FirmwareManager/FirmwareLoader/DisconnectUsbFromPanel",
                    "FirmwareManager/FirmwareLoader/CheckFaultOnPanel",
                    "FirmwareManager/FirmwareLoader/IfFaultReconnectUsbPart"
                });

            // Needs localizationProvider to be non-null here; the constructor's null check does
            // not cover this call.
            ContactDravevioServiceText = localizationProvider.GetTranslation("FirmwareManager/FirmwareLoader/ContactDravevioService");
        }

        private void HandleAcknowledgementNeededCustomizedDevice()
        {
            // The four acknowledgement-needed handlers differ only in the arrow, the description
            // key and the acknowledgement key; each passes true and then false for the two flags.
            CompatibilityInfoViewModel.Configure(
                ArrowType.RightInvalidArrow,
                "/FirmwareManager/FirmwareLoader/CustomizedDriveUploadingDescription",
                true,
                false,
                "/FirmwareManager/FirmwareLoader/MayNotWorkProperlyAcknowledgement");
        }

        /// <summary>
        /// A package without metadata gets a plain right arrow but the same damage acknowledgement
        /// as an incompatible package.
        /// </summary>
        private void HandleAcknowledgementNeededImproperPackage()
        {
            CompatibilityInfoViewModel.Configure(
                ArrowType.RightArrow,
                "/FirmwareManager/FirmwareLoader/LoadingPackageMissingUploadingDescription",
                true,
                false,
                "/FirmwareManager/FirmwareLoader/DamageDriveAcknowledgement");
        }

        private void HandleAcknowledgementNeededIncompatiblePackage()
        {
            CompatibilityInfoViewModel.Configure(
                ArrowType.RightInvalidArrow,
                "/FirmwareManager/FirmwareLoader/LoadingPackageIncompatibleUploadingDescription",
                true,
                false,
                "/FirmwareManager/FirmwareLoader/DamageDriveAcknowledgement");
        }

        /// <summary>
        /// A downgrade gets a down arrow and its own acknowledgement text.
        /// </summary>
        private void HandleAcknowledgementNeededOlderPackage()
        {
            CompatibilityInfoViewModel.Configure(
                ArrowType.DownArrow,
                "/FirmwareManager/FirmwareLoader/DowngradeUploadingDescription",
                true,
                false,
                "/FirmwareManager/FirmwareLoader/CauseProblemsAcknowledgement");
        }

        private void HandleAcknowledgementNotNeeded()
        {
            // The short overload passes only the arrow and the description, with no flags and no
            // acknowledgement text.
            CompatibilityInfoViewModel.Configure(
                ArrowType.RightArrow,
                "/FirmwareManager/FirmwareLoader/UploadingDescription");
        }

        private void HandleAcknowledgementNotNeededWhenFirmwareIsEqual()
        {
            CompatibilityInfoViewModel.Configure(
                ArrowType.RightArrow,
                "/FirmwareManager/FirmwareLoader/UploadingDescriptionSameFirmware");
        }

        /// <summary>
        /// Resets the path, the details and the compatibility info, whereas
        /// HandleInvalidPackageSelected keeps the path.
        /// </summary>
        private void HandleClearSelection()
        {
            PackageFileSelectorViewModel.ClearFilePath();
            PackageDetailsViewModel.SetInitialConfiguration();
            CompatibilityInfoViewModel.SetInitialConfiguration();
        }

        /// <summary>
        /// Keeps the chosen file path, resets details and compatibility, then blocks on a modal
        /// error.
        /// </summary>
        private void HandleInvalidPackageSelected()
        {
            PackageDetailsViewModel.SetInitialConfiguration();
            CompatibilityInfoViewModel.SetInitialConfiguration();
            ShowFileInvalidErrorMessage();
        }

        private void HandleValidPackageSelected()
        {
            // When no firmware is selected, null is passed to Configure.
            PackageDetailsViewModel.Configure(packageSelectorModel.SelectedFirmware?.PackageInfo);
        }

        private void OnEnableViewRequestEvent(IdentifiableEventArgs<bool> args)
        {
            // Returns when args is null.
            if (args == null || args.Payload == null)
            {
                return;
            }

            if (args.Identifier != sharedViewModelIdentifer)
            {
                return;
            }

            // Feeds the disable counter: a false payload adds a request and a true payload removes
            // one.
            IsEnabled = args.Payload;
        }

        /// <summary>
        /// Recomputes only the contact text; the setter skips the notification if the translation
        /// is unchanged.
        /// </summary>
        private void OnLocalizationProvider_LanguageChanging(object sender, LanguageChangedEventArgs e) => ContactDravevioServiceText = localizationProvider.GetTranslation("FirmwareManager/FirmwareLoader/ContactDravevioService");

        private void OnPackageSelectorStateChangedEvent(IdentifiableEventArgs<PackageSelectorStateChanged> args)
        {
            // A null args, a null payload or another identifier ends the handler.
            if (args?.Payload == null || args.Identifier != sharedViewModelIdentifer)
            {
                return;
            }

            var trigger = args.Payload.Trigger;

            // Cases are tested from top to bottom, so their order settles overlaps. NotNeeded with
            // Identical picks the same-firmware text before the general NotNeeded case. Any
            // NotNeeded state, even one with PackageValid, stops at the general case, so
            // HandleValidPackageSelected runs only for other states. AcknowledgementNeeded with an
            // unlisted trigger falls through to the trigger-only cases, and a combination that
            // matches nothing does nothing.
            switch (args.Payload.State)
            {
                case PackageSelectionState.CompatibilityAcknowledgementNeeded when trigger == PackageSelectionTrigger.OlderPackage:
                    HandleAcknowledgementNeededOlderPackage();
                    break;
                case PackageSelectionState.CompatibilityAcknowledgementNeeded when trigger == PackageSelectionTrigger.IncompatiblePackage:
                    HandleAcknowledgementNeededIncompatiblePackage();
                    break;
                case PackageSelectionState.CompatibilityAcknowledgementNeeded when trigger == PackageSelectionTrigger.NoMetadataInPackage:
                    HandleAcknowledgementNeededImproperPackage();
                    break;
                case PackageSelectionState.CompatibilityAcknowledgementNeeded when trigger == PackageSelectionTrigger.CustomizedDevice:
                    HandleAcknowledgementNeededCustomizedDevice();
                    break;
                case PackageSelectionState.CompatibilityAcknowledgementNotNeeded when trigger == PackageSelectionTrigger.Identical:
                    HandleAcknowledgementNotNeededWhenFirmwareIsEqual();
                    break;
                case PackageSelectionState.CompatibilityAcknowledgementNotNeeded:
                    HandleAcknowledgementNotNeeded();
                    break;
                // "case var _ when" matches any state and tests only the trigger.
                case var _ when trigger == PackageSelectionTrigger.PackageInvalid:
                    HandleInvalidPackageSelected();
                    break;
                case var _ when trigger == PackageSelectionTrigger.PackageValid:
                    HandleValidPackageSelected();
                    break;
                case var _ when trigger == PackageSelectionTrigger.Clear:
                    HandleClearSelection();
                    break;
            }
        }

        private void ShowFileInvalidErrorMessage()
        {
            // Shows a modal confirm dialog with a translated message and caption, a fixed dialog
            // identifier and an OK button.
            messageWindowService.ShowDialog(
                Confirm,
                new DialogConfiguration(
                    localizationProvider.GetTranslation(packageInvalidMessageXPath),
                    localizationProvider.GetTranslation(packageInvalidCaptionXPath),
                    new Guid("47B2217A-2E6C-4862-AA1E-7AB1CE2C06F1"),
                    OK));
        }

        #endregion
    }
}
