/*
 * Contract for a view model that drives a determinate progress display. StartWork begins the work,
 * and progress, estimated time, state and texts are exposed as bindable properties. The outcome is
 * exposed through HandlerResultValue and IsWorkCompleted.
 */
using Core.Common;
using Microsoft.Practices.Prism.Commands;
using System;
using System.ComponentModel;

namespace FirmwareManager.Common
{
    public interface IDeterminateProgressViewModel : INotifyPropertyChanged, IDisposable
    {
        DelegateCommand CancelButton { get; set; }

        int CurrentProgress { get; set; }

        uint EstimatedTime { get; set; }

        string EstimatedTimeText { get; set; }

        object HandlerResultValue { get; }

        bool IsWorkCompleted { get; }

        ProgressState ProgressState { get; set; }

        string ProgressText { get; set; }

        bool ShowCancelButton { get; }

        bool ShowEstimatedTime { get; }

        bool ShowProgressText { get; }

        void StartWork();
    }
}
