/*
 * Holds what a view shows about a firmware: drive type, version, metadata source, two visibility
 * flags, and a title and additional info text translated from keys. Configure copies these values
 * from an optional MetadataConfiguration and then translates the two texts. Each LanguageChanging
 * event translates the texts again, while the other values keep what Configure set. Setters raise
 * PropertyChanged only when the value really changes, and Dispose unsubscribes and drops the
 * provider.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareLoader
{
    public class FirmwareMetadataViewModel : BaseViewModel, IFirmwareMetadataViewModel
    {
        #region Fields
        private string additionalInfo;
        private string additionalInfoXPath;
        /// <summary>
        /// The view starts visible, while the metadata part below starts hidden until Configure
        /// says otherwise.
        /// </summary>
        private bool isVisible = true;
        private string driveType;
        private string firmwareVersion;
        private bool isMetadataVisible;
        private ILocalizationProvider localizationProvider;
        /// <summary>
        /// Source used until Configure sets one.
        /// </summary>
        private FirmwareMetadataSource metadataSource = FirmwareMetadataSource.OnlineDrive;
        private string title;
        private string titleXPath;
        #endregion
        public FirmwareMetadataViewModel(ILocalizationProvider localizationProvider)
        {
            this.localizationProvider = localizationProvider;
            InitializeLocalizationProvider();
        }
        #region Properties
        public string AdditionalInfo
        {
            get => additionalInfo;
            set
            {
                if (value != additionalInfo)
                {
                    additionalInfo = value;
                    NotifyPropertyChanged(nameof(AdditionalInfo));
                }
            }
        }
        public string DriveType
        {
            get => driveType;
            set
            {
                if (value != driveType)
                {
                    driveType = value;
                    NotifyPropertyChanged(nameof(DriveType));
                }
            }
        }
        public string FirmwareVersion
        {
            get => firmwareVersion;
            set
            {
                if (value != firmwareVersion)
                {
                    firmwareVersion = value;
                    NotifyPropertyChanged(nameof(FirmwareVersion));
                }
            }
        }
        public bool IsMetadataVisible
        {
            get => isMetadataVisible;
            set
            {
                if (value != isMetadataVisible)
                {
                    isMetadataVisible = value;
                    NotifyPropertyChanged(nameof(IsMetadataVisible));
                }
            }
        }
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                    return;

                isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
            }
        }
        public FirmwareMetadataSource MetadataSource
        {
            get => metadataSource;
            set
            {
                if (value != metadataSource)
                {
                    metadataSource = value;
                    NotifyPropertyChanged(nameof(MetadataSource));
                }
            }
        }
        public string Title
        {
            get => title;
            set
            {
                if (value != title)
                {
                    title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Without a configuration, drive type, version and both keys become null and the metadata
        /// is hidden, but the source is still set: Configure(FirmwareMetadataSource.OnlineDrive)
        /// leaves IsMetadataVisible false and DriveType null.
        /// </summary>
        public void Configure(FirmwareMetadataSource source, MetadataConfiguration configuration = null)
        {
            DriveType = configuration?.DriveType;
            FirmwareVersion = configuration?.FirmwareVersion;
            IsMetadataVisible = configuration?.IsMetadataVisible ?? false;
            MetadataSource = source;
            // The keys are stored before SetLocalizedTexts so it translates with the new keys, and
            // later language changes reuse them.
            titleXPath = configuration?.TitleXPath;
            additionalInfoXPath = configuration?.AdditionalInfoXPath;
            SetLocalizedTexts();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLanguageChanged;
                // Set to null so a repeated Dispose skips the unsubscribe.
                localizationProvider = null;
            }
        }
        private void InitializeLocalizationProvider()
        {
            localizationProvider.LanguageChanging += OnLanguageChanged;
        }
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            SetLocalizedTexts();
        }
        /// <summary>
        /// Only these two texts depend on the language; both are looked up by key each time, and a
        /// null key is passed to GetTranslation as is.
        /// </summary>
        private void SetLocalizedTexts()
        {
            Title = localizationProvider.GetTranslation(titleXPath);
            AdditionalInfo = localizationProvider.GetTranslation(additionalInfoXPath);
        }
        #endregion
    }
}
