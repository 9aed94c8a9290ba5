/*
 * Runs one work handler on a BackgroundWorker and turns its reports and its end into bindable
 * progress, text and state. StartWork builds a fresh worker, hands it to the handler and starts
 * it. The handler's DoWork runs on a worker thread, while progress reports and the completion are
 * applied through the dispatcher proxy, or inline when there is none. The cancel command is
 * enabled only while the worker is busy, and Dispose cancels the worker and disposes the handler,
 * after which StartWork does nothing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Core.Common;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.Threading;
using Core.Lib.ViewModel;
using FirmwareManager.Common.WorkHandlers;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.PubSubEvents;

namespace FirmwareManager.Common.ViewModels
{
    /// <summary>
    /// Runs one work handler on a background worker and shows its progress. The state moves from
    /// NotSet to InProgress and ends in Success (work completed first), in Canceled (after
    /// CanceledDuringCancelling) or in Failed (after Error).
    /// </summary>
    public class DeterminateProgressViewModel : BaseViewModel, IDeterminateProgressViewModel
    {
        private const string EstimatedTimeXPath = "/FirmwareManager/Views/ProcessBar/EstimatedTime";
        private readonly IDispatcherProxy dispatcherProxy;
        private readonly ILocalizationProvider localizationProvider;
        private readonly bool preventSystemSleep;
        private readonly ISystemStateManager systemStateManager;
        private BackgroundWorker backgroundWorker;
        private DelegateCommand cancelButton;
        private int currentProgress;
        private uint estimatedTime;
        private string estimatedTimeText;
        private object handlerResultValue;
        private bool isWorkCompleted;
        private ProgressState progressState = ProgressState.NotSet;
        private string progressText;
        private IWorkHandler workHandler;

        public DeterminateProgressViewModel(
            ILocalizationProvider localizationProvider,
            IWorkHandler workHandler,
            ISystemStateManager systemStateManager,
            IDispatcherProxy dispatcherProxy,
            string progressNameXPath,
            bool preventSystemSleep,
            bool showCancelButton,
            IEventAggregator eventAggregator,
            bool showProgressText,
            uint estimatedTimeInMinutes)
        {
            this.localizationProvider = localizationProvider;
            this.workHandler = workHandler;
            this.systemStateManager = systemStateManager;
            this.dispatcherProxy = dispatcherProxy;
            this.preventSystemSleep = preventSystemSleep;
            this.ShowCancelButton = showCancelButton;
            this.ShowProgressText = showProgressText;
            this.ProgressName = localizationProvider?.GetTranslation(progressNameXPath);
            this.EstimatedTime = estimatedTimeInMinutes;
            // The translation is used as the format string and the minutes fill its {0}, so with 5
            // minutes the 5 takes the place of {0}; with no provider the text is empty.
            this.EstimatedTimeText = string.Format(CultureInfo.InvariantCulture, localizationProvider?.GetTranslation(EstimatedTimeXPath) ?? string.Empty, estimatedTimeInMinutes);
            // IsBusy is read again on each query, so RaiseCanExecuteChanged must follow every
            // start and completion for the button to refresh.
            this.CancelButton = new DelegateCommand(this.Cancel, () => this.backgroundWorker?.IsBusy == true);
        }

        public DelegateCommand CancelButton
        {
            get => this.cancelButton;
            set => this.Set(ref this.cancelButton, value, nameof(this.CancelButton));
        }

        public int CurrentProgress
        {
            get => this.currentProgress;
            set => this.Set(ref this.currentProgress, value, nameof(this.CurrentProgress));
        }

        public uint EstimatedTime
        {
            get => this.estimatedTime;
            set => this.Set(ref this.estimatedTime, value, nameof(this.EstimatedTime));
        }

        public string EstimatedTimeText
        {
            get => this.estimatedTimeText;
            set => this.Set(ref this.estimatedTimeText, value, nameof(this.EstimatedTimeText));
        }

        public object HandlerResultValue => this.handlerResultValue;

        public bool IsWorkCompleted => this.isWorkCompleted;

        public ProgressState ProgressState
        {
            get => this.progressState;
            set => this.Set(ref this.progressState, value, nameof(this.ProgressState));
        }

        public string ProgressName { get; }

        public string ProgressText
        {
            get => this.progressText;
            set => this.Set(ref this.progressText, value, nameof(this.ProgressText));
        }

        public bool ShowCancelButton { get; }

        /// <summary>
        /// An estimate of 0 minutes hides it; being computed, it raises no change notification of
        /// its own.
        /// </summary>
        public bool ShowEstimatedTime => this.EstimatedTime > 0;

        public bool ShowProgressText { get; }

        public void StartWork()
        {
            // A second call while a run is busy, or any call after Dispose has cleared the
            // handler, is ignored.
            if (this.workHandler == null || this.backgroundWorker?.IsBusy == true)
            {
                return;
            }

            this.handlerResultValue = null;
            this.isWorkCompleted = false;
            this.CurrentProgress = 0;
            // Each run gets a new worker, so the handlers are attached exactly once to it.
            this.backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            this.backgroundWorker.DoWork += this.OnDoWork;
            this.backgroundWorker.ProgressChanged += this.OnProgressChanged;
            this.backgroundWorker.RunWorkerCompleted += this.OnRunWorkerCompleted;
            // The handler receives this run's worker before the run starts.
            this.workHandler.BackgroundWorker = this.backgroundWorker;
            if (this.preventSystemSleep)
            {
                // Paired with AllowSleep in OnRunWorkerCompleted, which runs whatever the outcome.
                this.systemStateManager?.PreventSleep();
            }

            this.ProgressState = ProgressState.InProgress;
            this.backgroundWorker.RunWorkerAsync();
            // Raised after RunWorkerAsync, when IsBusy is already true, so the cancel button
            // becomes enabled.
            this.CancelButton?.RaiseCanExecuteChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.workHandler != null)
            {
                this.backgroundWorker?.CancelAsync();
                this.workHandler.Dispose();
                this.workHandler = null;
            }
        }

        private void Cancel()
        {
            if (this.backgroundWorker?.IsBusy != true)
            {
                return;
            }

            this.backgroundWorker.CancelAsync();
            // CancelAsync only sets CancellationPending; the run ends when the handler returns,
            // and until then the state shows CanceledDuringCancelling.
            this.Invoke(() => this.ProgressState = ProgressState.CanceledDuringCancelling);
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = this.workHandler?.DoWork();
            // Set after the handler returns, so any cancel requested before then marks the run
            // cancelled even if the handler finished its work.
            e.Cancel = ((BackgroundWorker)sender).CancellationPending;
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Invoke(() =>
            {
                this.CurrentProgress = e.ProgressPercentage;
                // A report whose user state is not a string changes only the percentage and keeps
                // the last text.
                if (e.UserState is string message)
                {
                    this.ProgressText = message;
                }
            });
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result may be read only when the run neither failed nor was cancelled, since
            // RunWorkerCompletedEventArgs throws otherwise; a result that is not a
            // WorkHandlerResult becomes null and ends in Failed.
            var result = e.Error == null && !e.Cancelled ? e.Result as WorkHandlerResult : null;
            if (this.preventSystemSleep)
            {
                this.systemStateManager?.AllowSleep();
            }

            this.Invoke(() =>
            {
                this.handlerResultValue = result?.Value;
                this.NotifyPropertyChanged(nameof(this.HandlerResultValue));
                // The cases are checked in order: a cancel wins, then a Success status, and
                // everything else fails, such as an exception, a null result or another status.
                if (e.Cancelled)
                {
                    // IsWorkCompleted turns true before the final state is set, so a listener on
                    // ProgressState already sees the work completed.
                    this.SetWorkCompleted();
                    this.ProgressState = ProgressState.Canceled;
                }
                else if (result?.Status == ProgressState.Success)
                {
                    this.CurrentProgress = 100;
                    this.SetWorkCompleted();
                    this.ProgressState = ProgressState.Success;
                }
                else
                {
                    // Error is set first so listeners see it, then Failed as the end state.
                    this.ProgressState = ProgressState.Error;
                    this.SetWorkCompleted();
                    this.ProgressState = ProgressState.Failed;
                }

                this.CancelButton?.RaiseCanExecuteChanged();
            });
        }

        private void SetWorkCompleted()
        {
            this.isWorkCompleted = true;
            this.NotifyPropertyChanged(nameof(this.IsWorkCompleted));
        }

        private void Invoke(Action action)
        {
            // Without a dispatcher proxy the action runs on the calling thread, which for worker
            // events is whatever thread the worker raised them on.
            if (this.dispatcherProxy == null)
            {
                action();
                return;
            }

            this.dispatcherProxy.Invoke(action);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value differs by Equals, so repeated reports of 40
        /// percent notify once.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.NotifyPropertyChanged(propertyName);
        }
    }
}
