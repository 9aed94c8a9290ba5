/*
 * Initialize gets a progress view model from the provider, listens to its PropertyChanged and
 * starts its work. The handler reacts only to ProgressState changes: it reports IsProcessRunning
 * anew and, on success with a FsoModuleAndPackageData result, publishes
 * FsoDataReadingFinishedEvent with the shared identifier. ReleaseReadingProgressViewModel detaches
 * and disposes the current progress model on a repeated Initialize and on Dispose.
 */
using Core.Common;
using Core.Lib.Events;
using Core.Lib.ViewModel;
using FirmwareManager.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using System;
using System.ComponentModel;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Runs the reading of module and package data and, once it succeeds, publishes the data for
    /// the window with the shared identifier.
    /// </summary>
    internal class FsoReadingInformationViewModel : BaseViewModel, IFsoReadingInformationViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IFsoDataReadingProgressViewModelProvider fsoDataReadingProgressViewModelProvider;
        private IDeterminateProgressViewModel readingProgressViewModel;
        private Guid sharedViewModelIdentifer;

        public FsoReadingInformationViewModel(IEventAggregator eventAggregator, IFsoDataReadingProgressViewModelProvider fsoDataReadingProgressViewModelProvider)
        {
            this.eventAggregator = eventAggregator;
            this.fsoDataReadingProgressViewModelProvider = fsoDataReadingProgressViewModelProvider;
        }

        /// <summary>
        /// Without a progress model this is false.
        /// </summary>
        public bool IsProcessRunning => ReadingProgressViewModel?.ProgressState == ProgressState.InProgress;

        public IDeterminateProgressViewModel ReadingProgressViewModel
        {
            get => readingProgressViewModel;
            private set
            {
                readingProgressViewModel = value;
                NotifyPropertyChanged(nameof(ReadingProgressViewModel));
            }
        }

        public void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, IFsoPackageReader fsoFirmwareReader, IFsoWorkHandlerContext fsoWorkHandlerContext)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;
            // Releases the previous progress model first, so its handler cannot publish again for
            // this window.
            ReleaseReadingProgressViewModel();

            // A null container passes a null drive to the provider.
            ReadingProgressViewModel = fsoDataReadingProgressViewModelProvider.Create(driveContainer?.Drive, fsoFirmwareReader, fsoWorkHandlerContext);
            // Subscribed before StartWork, so no state change is missed.
            ReadingProgressViewModel.PropertyChanged += OnReadingProgressChanged;
            ReadingProgressViewModel.StartWork();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseReadingProgressViewModel();
            }
        }

        private void OnReadingProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IDeterminateProgressViewModel.ProgressState))
            {
                return;
            }

            NotifyPropertyChanged(nameof(IsProcessRunning));
            // A success whose result is null or of another type publishes nothing. A failure
            // publishes nothing either, so the loader stays in ReadingData.
            if (ReadingProgressViewModel.ProgressState == ProgressState.Success && ReadingProgressViewModel.HandlerResultValue is FsoModuleAndPackageData data)
            {
                eventAggregator.GetEvent<FsoDataReadingFinishedEvent>().Publish(new IdentifiableEventArgs<FsoModuleAndPackageData>(sharedViewModelIdentifer, data));
            }
        }

        private void ReleaseReadingProgressViewModel()
        {
            if (ReadingProgressViewModel != null)
            {
                // Detached before disposal, so notifications raised while disposing do not reach
                // the handler.
                ReadingProgressViewModel.PropertyChanged -= OnReadingProgressChanged;
                ReadingProgressViewModel.Dispose();
                ReadingProgressViewModel = null;
            }
        }
    }
}
