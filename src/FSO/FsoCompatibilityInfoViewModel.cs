/*
 * Turns localization keys given to Configure into the panel's title, description, button and
 * acknowledgement texts, and looks them up again on every language change. The start command is
 * allowed only when the start button is enabled, the acknowledgement is checked or hidden, and the
 * attached drive is connected. Initialize binds the panel to a window identifier and a drive
 * container, and each connection change of that drive re-evaluates the command. Running the
 * command publishes StartUploadingCommandRaisedUIEvent carrying that identifier.
 * ClearConfiguration hides and disables the panel again.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.FirmwareLoader;
using FirmwareManager.FirmwareLoader.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.PubSubEvents;
using System;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// The arrow between module and package, its description and the start button. Starting asks
    /// the update model of the same window to hand the firmware to the upload.
    /// </summary>
    internal class FsoCompatibilityInfoViewModel : BaseViewModel, IFsoCompatibilityInfoViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private string acknowledgementText;
        /// <summary>
        /// The key fields keep what Configure received, so SetLocalizedTexts can translate them
        /// again after a language change.
        /// </summary>
        private string acknowledgementTextXPath;
        private IUiDriveContainer driveContainer;
        private StartUploadingIcon icon;
        private bool isAcknowledged;
        private bool isAcknowledgementVisible;
        private bool isVisible;
        private ILocalizationProvider localizationProvider;
        /// <summary>
        /// Tags the published start event; it stays Guid.Empty until Initialize is called.
        /// </summary>
        private Guid sharedViewModelIdentifer;
        private bool startButtonEnabled;
        private string title;
        private string titleXPath;
        private string uploadingButtonText;
        private string uploadingButtonXPath;
        private string uploadingDescription;
        private string uploadingDescriptionXPath;

        public FsoCompatibilityInfoViewModel(IEventAggregator eventAggregator, ILocalizationProvider localizationProvider)
        {
            this.eventAggregator = eventAggregator;
            this.localizationProvider = localizationProvider;
            this.localizationProvider.LanguageChanging += OnLanguageChanged;
            // The command re-queries CanStartUploading only when RaiseCanExecuteChanged is called.
            // That is why the IsAcknowledged and StartButtonEnabled setters and the drive
            // connection handler call it.
            StartUploadingCommand = new DelegateCommand(OnStartUploading, CanStartUploading);
        }

        public string AcknowledgementText { get => acknowledgementText; private set => Set(ref acknowledgementText, value, nameof(AcknowledgementText)); }

        public StartUploadingIcon Icon { get => icon; private set => Set(ref icon, value, nameof(Icon)); }

        public bool IsAcknowledged
        {
            get => isAcknowledged;
            set
            {
                Set(ref isAcknowledged, value, nameof(IsAcknowledged));
                StartUploadingCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAcknowledgementVisible { get => isAcknowledgementVisible; private set => Set(ref isAcknowledgementVisible, value, nameof(IsAcknowledgementVisible)); }

        public bool IsVisible { get => isVisible; set => Set(ref isVisible, value, nameof(IsVisible)); }

        public bool StartButtonEnabled
        {
            get => startButtonEnabled;
            set
            {
                Set(ref startButtonEnabled, value, nameof(StartButtonEnabled));
                StartUploadingCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand StartUploadingCommand { get; }

        public string Title { get => title; private set => Set(ref title, value, nameof(Title)); }

        public string UploadingButtonText { get => uploadingButtonText; private set => Set(ref uploadingButtonText, value, nameof(UploadingButtonText)); }

        public string UploadingDescription { get => uploadingDescription; private set => Set(ref uploadingDescription, value, nameof(UploadingDescription)); }

        public void ClearConfiguration()
        {
            // Configure forces IsVisible to true, hence the two resets after it; the
            // acknowledgement ends hidden and unchecked.
            Configure(default, string.Empty, string.Empty, false, false, string.Empty, string.Empty);
            IsVisible = false;
            StartButtonEnabled = false;
        }

        public void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string uploadingButtonXPath, string titleXPath)
        {
            // No acknowledgement: it is hidden, unchecked and has an empty key.
            Configure(icon, uploadingDescriptionXPath, uploadingButtonXPath, false, false, string.Empty, titleXPath);
        }

        public void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string uploadingButtonXPath,
            bool isAcknowledgementVisible, bool isAcknowledgeInitial, string acknowledgementTextXPath, string titleXPath)
        {
            Icon = icon;
            this.uploadingDescriptionXPath = uploadingDescriptionXPath;
            this.uploadingButtonXPath = uploadingButtonXPath;
            this.acknowledgementTextXPath = acknowledgementTextXPath;
            this.titleXPath = titleXPath;
            IsAcknowledgementVisible = isAcknowledgementVisible;
            // IsAcknowledged is set after IsAcknowledgementVisible because only its setter raises
            // CanExecuteChanged, which it does even when the value is unchanged. The command
            // therefore sees both new values.
            IsAcknowledged = isAcknowledgeInitial;
            IsVisible = true;
            // Runs after the keys are stored, so the new keys are the ones translated.
            SetLocalizedTexts();
        }

        public void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string titleXPath)
        {
            // Passes an empty key for the button text.
            Configure(icon, uploadingDescriptionXPath, string.Empty, titleXPath);
        }

        public void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            // Detaches from the previous container before replacing it, so a repeated Initialize
            // leaves no old drive calling back; either container may be null.
            this.driveContainer?.Unsubscribe(OnDriveConnectionChanged);
            this.driveContainer = driveContainer;
            this.driveContainer?.Subscribe(OnDriveConnectionChanged);
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose sets localizationProvider to null, so a second Dispose does nothing.
            if (disposing && localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLanguageChanged;
                localizationProvider = null;
                driveContainer?.Unsubscribe(OnDriveConnectionChanged);
                driveContainer = null;
            }
        }

        private bool CanStartUploading()
        {
            // Example: the button is enabled and the acknowledgement is shown but unchecked, so
            // the result is false. Checking it gives true if the drive is connected. A null
            // container or drive counts as disconnected.
            return StartButtonEnabled && (!IsAcknowledgementVisible || IsAcknowledged) && (driveContainer?.Drive?.IsConnected ?? false);
        }

        private void OnDriveConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            StartUploadingCommand.RaiseCanExecuteChanged();
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            SetLocalizedTexts();
        }

        private void OnStartUploading()
        {
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Publish(new IdentifiableEventArgs(sharedViewModelIdentifer));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The static Equals handles nulls; an unchanged value raises no PropertyChanged.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
        }

        private void SetLocalizedTexts()
        {
            // Must not run after Dispose, which sets the provider to null.
            Title = localizationProvider.GetTranslation(titleXPath);
            UploadingDescription = localizationProvider.GetTranslation(uploadingDescriptionXPath);
            UploadingButtonText = localizationProvider.GetTranslation(uploadingButtonXPath);
            AcknowledgementText = localizationProvider.GetTranslation(acknowledgementTextXPath);
        }
    }
}
