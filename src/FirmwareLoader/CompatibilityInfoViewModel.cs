/*
 * Controls the compatibility panel of a firmware loader window. Initialize stores the window
 * identifier and device container and hides the panel. Configure sets the arrow, the translation
 * keys and the acknowledgement state, then shows the panel. The start command can run only while
 * the panel is visible, the package is acknowledged and the device is connected. Running it
 * publishes a start event tagged with the window identifier. The texts are translated on every
 * read and re-announced when the language changes.
 */
using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.FirmwareLoader.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Shows how the package relates to the device and starts the uploading once the user has
    /// given any acknowledgement the package needs.
    /// </summary>
    public class CompatibilityInfoViewModel : BaseViewModel, ICompatibilityInfoViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private string acknowledgementTextXPath;
        private ArrowType arrow;
        private string compatibilityDescriptionXPath;
        private IDeviceContainer deviceContainer;
        private bool isAcknowledged;
        private bool isAcknowledgementVisible;
        private bool isVisible;
        private ILocalizationProvider localizationProvider;
        private Guid sharedViewModelIdentifer;

        public CompatibilityInfoViewModel(IEventAggregator eventAggregator, ILocalizationProvider localizationProvider)
        {
            this.eventAggregator = eventAggregator;
            this.localizationProvider = localizationProvider;
            // With no device container the connection check is false. Here only the IsAcknowledged
            // and IsVisible setters make the command re-query this condition.
            StartUploadingCommand = new DelegateCommand(OnStartUploading, () => IsVisible && IsAcknowledged && deviceContainer?.IsConnected == true);
            localizationProvider.LanguageChanging += OnLanguageChanging;
        }

        /// <summary>
        /// Translated from the current key on each read. The key is null when the short Configure
        /// overload was used.
        /// </summary>
        public string AcknowledgementText => localizationProvider.GetTranslation(acknowledgementTextXPath);

        public ArrowType Arrow
        {
            get => arrow;
            private set
            {
                arrow = value;
                NotifyPropertyChanged(nameof(Arrow));
            }
        }

        public string CompatibilityDescription => localizationProvider.GetTranslation(compatibilityDescriptionXPath);

        public bool IsAcknowledged
        {
            get => isAcknowledged;
            set
            {
                isAcknowledged = value;
                NotifyPropertyChanged(nameof(IsAcknowledged));
                StartUploadingCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAcknowledgementVisible
        {
            get => isAcknowledgementVisible;
            private set
            {
                isAcknowledgementVisible = value;
                NotifyPropertyChanged(nameof(IsAcknowledgementVisible));
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            private set
            {
                isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
                StartUploadingCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand StartUploadingCommand { get; }

        /// <summary>
        /// No acknowledgement box, and the package counts as already acknowledged. The command then
        /// depends only on visibility and the device connection.
        /// </summary>
        public void Configure(ArrowType icon, string compatibilityDescriptionXPath)
        {
            Configure(icon, compatibilityDescriptionXPath, false, true, null);
        }

        public void Configure(ArrowType icon, string compatibilityDescriptionXPath, bool isAcknowledgementVisible, bool isInitiallyAcknowledged, string acknowledgementTextXPath)
        {
            this.compatibilityDescriptionXPath = compatibilityDescriptionXPath;
            this.acknowledgementTextXPath = acknowledgementTextXPath;
            Arrow = icon;
            IsAcknowledgementVisible = isAcknowledgementVisible;
            IsAcknowledged = isInitiallyAcknowledged;
            IsVisible = true;
            // The two text keys were set through fields, not properties, so their translated texts
            // must be announced explicitly.
            NotifyTexts();
        }

        public void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            this.deviceContainer = deviceContainer;
            SetInitialConfiguration();
        }

        /// <summary>
        /// Hides the panel, which also disables the start command. The arrow, keys and
        /// acknowledgement keep their last values until the next Configure.
        /// </summary>
        public void SetInitialConfiguration()
        {
            IsVisible = false;
        }

        /// <summary>
        /// The language handler is detached and the device container dropped whatever the disposing
        /// flag is. With no container left, the start condition stays false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLanguageChanging;
            }

            deviceContainer = null;
        }

        private void NotifyTexts()
        {
            NotifyPropertyChanged(nameof(CompatibilityDescription));
            NotifyPropertyChanged(nameof(AcknowledgementText));
        }

        /// <summary>
        /// Re-announcing both texts makes the bindings read them again, and each getter then
        /// translates anew.
        /// </summary>
        private void OnLanguageChanging(object sender, LanguageChangedEventArgs e) => NotifyTexts();

        private void OnStartUploading()
        {
            // Carries only the window identifier, so listeners must filter by it to react to their
            // own window.
            eventAggregator.GetEvent<StartUploadingCommandRaisedUIEvent>().Publish(new IdentifiableEventArgs(sharedViewModelIdentifer));
        }
    }
}
