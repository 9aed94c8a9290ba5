/*
 * Wraps a generic file selector so that a non-empty path picked through an open-file dialog is
 * published as a PackageFileSelectedUIEvent tagged with the loader's shared identifier. The
 * constructor gives the dialog callback to the file selector and listens for its FilePath changes.
 * Initialize should be called before a path is chosen; until then the published identifier is
 * Guid.Empty. The title and description come from the localization provider and are announced
 * again when the language changes.
 */
using System;
using System.ComponentModel;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using FirmwareManager.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Win32;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Lets the user choose the package file and hands every chosen path to the package selector
    /// model of the same loader.
    /// </summary>
    public class PackageFileSelectorViewModel : BaseViewModel, IPackageFileSelectorViewModel
    {
        private const string packageSelectionDescriptionXPath = "FirmwareManager/FirmwareLoader/PackageSelectionDescription";
        private const string packageSelectionTitleXPath = "FirmwareManager/FirmwareLoader/PackageSelectionTitle";
        private readonly IEventAggregator eventAggregator;
        private ILocalizationProvider localizationProvider;
        /// <summary>
        /// Tags each published path so that only the package selector model holding the same
        /// identifier reacts to it.
        /// </summary>
        private Guid sharedViewModelIdentifer;

        public PackageFileSelectorViewModel(IEventAggregator eventAggregator, ILocalizationProvider localizationProvider, IFileSelectorViewModel fileSelectorViewModel)
        {
            this.eventAggregator = eventAggregator;
            this.localizationProvider = localizationProvider;
            FileSelectorViewModel = fileSelectorViewModel;
            // The file selector calls SelectPackageFile when it needs a path.
            FileSelectorViewModel.Initialize(SelectPackageFile);
            FileSelectorViewModel.PropertyChanged += OnFileSelectorPropertyChanged;
            localizationProvider.LanguageChanging += OnLanguageChanging;
        }

        public IFileSelectorViewModel FileSelectorViewModel { get; private set; }

        /// <summary>
        /// Translated on every read, so a property change notification is enough to make bindings
        /// fetch the new language.
        /// </summary>
        public string PackageSelectionDescription => localizationProvider.GetTranslation(packageSelectionDescriptionXPath);

        public string PackageSelectionTitle => localizationProvider.GetTranslation(packageSelectionTitleXPath);

        public void ClearFilePath()
        {
            // OnFileSelectorPropertyChanged skips empty paths, so clearing publishes no selection.
            FileSelectorViewModel.FilePath = string.Empty;
        }

        public void Initialize(Guid sharedViewModelIdentifer)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
        }

        /// <summary>
        /// Unhooks both handlers and disposes the file selector it was given; the fields are set to
        /// null, so a second call does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (FileSelectorViewModel != null)
            {
                FileSelectorViewModel.PropertyChanged -= OnFileSelectorPropertyChanged;
                FileSelectorViewModel.Dispose();
                FileSelectorViewModel = null;
            }

            if (localizationProvider != null)
            {
                localizationProvider.LanguageChanging -= OnLanguageChanging;
                localizationProvider = null;
            }
        }

        private static string SelectPackageFile()
        {
            var dialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool, and cancelling or closing the dialog gives null
            // instead of a path.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void OnFileSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clearing the path selects no package.
            if (e.PropertyName != nameof(IFileSelectorViewModel.FilePath) || string.IsNullOrEmpty(FileSelectorViewModel.FilePath))
            {
                return;
            }

            eventAggregator.GetEvent<PackageFileSelectedUIEvent>().Publish(new IdentifiableEventArgs<string>(sharedViewModelIdentifer, FileSelectorViewModel.FilePath));
        }

        private void OnLanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            // Raised while the language is changing, so bindings read both texts again through the
            // provider.
            NotifyPropertyChanged(nameof(PackageSelectionTitle));
            NotifyPropertyChanged(nameof(PackageSelectionDescription));
        }
    }
}
