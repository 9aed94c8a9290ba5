/*
 * Backs one item in a stack of progress bars: a caption translated from a key, an optional
 * determinate progress view model and a visibility flag, all raising PropertyChanged for binding.
 * The caption is translated on every read, so a key change or a LanguageChanging event only raises
 * a CaptionText change for views to read it again. Dispose detaches from the provider and disposes
 * the progress view model.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FirmwareManager.Common
{
    public class ProgressBarStackItemViewModel : IProgressBarStackItemViewModel
    {
        private readonly ILocalizationProvider localizationProvider;
        private string captionTextXPath;
        private IDeterminateProgressViewModel determinateProgressViewModel;
        private bool disposedValue;
        /// <summary>
        /// Items start visible.
        /// </summary>
        private bool visible = true;

        public ProgressBarStackItemViewModel(ILocalizationProvider localizationProvider, string captionTextPath)
        {
            this.localizationProvider = localizationProvider;
            CaptionTextXPath = captionTextPath;
            InitializeLocalizationProvider();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Not cached: each read calls GetTranslation with the current key.
        /// </summary>
        public string CaptionText => localizationProvider.GetTranslation(CaptionTextXPath);
        /// <summary>
        /// Setting a new key raises the change for CaptionText, not for this property, so bindings
        /// to the translated text refresh.
        /// </summary>
        public string CaptionTextXPath
        {
            get => captionTextXPath;
            set
            {
                if (captionTextXPath == value)
                    return;

                captionTextXPath = value;
                NotifyPropertyChanged(nameof(CaptionText));
            }
        }
        public IDeterminateProgressViewModel DeterminateProgressViewModel
        {
            get => determinateProgressViewModel;
            set
            {
                if (determinateProgressViewModel == value)
                    return;

                determinateProgressViewModel = value;
                NotifyPropertyChanged();
            }
        }
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;

                visible = value;
                NotifyPropertyChanged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting DeterminateProgressViewModel to null below also raises its PropertyChanged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            if (!disposing)
                return;

            localizationProvider.LanguageChanging -= OnLanguageChanged;

            if (DeterminateProgressViewModel != null)
            {
                DeterminateProgressViewModel.Dispose();
                DeterminateProgressViewModel = null;
            }

            disposedValue = true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void InitializeLocalizationProvider()
        {
            localizationProvider.LanguageChanging += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(CaptionText));
        }
    }
}
