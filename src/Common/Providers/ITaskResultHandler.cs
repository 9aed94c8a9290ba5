/*
 * Collects the results of a sequence of tasks run between StartProcedure and FinishProcedure. Each
 * result is appended either from a progress view model or from an explicit TaskResultState.
 */
using FirmwareManager.Common.Providers;
using System.Collections.Generic;
using Core.Lib.UserControls.MessageWindowServices;

namespace FirmwareManager.Common.Providers
{
    public interface ITaskResultHandler
    {
        /// <summary>
        /// Read-only dialog type deduced from the results collected so far.
        /// </summary>
        DialogType DialogTypeDeduced { get; }

        List<TaskResult> Results { get; }

        /// <summary>
        /// Each source of a result has two overloads: one takes separate success, failure and
        /// no-result messages, the other takes a single task name.
        /// </summary>
        void AppendTaskResult(IDeterminateProgressViewModel viewModel, string messageOnSuccess, string messageOnFailure, string messageOnNoResult);

        void AppendTaskResult(IDeterminateProgressViewModel viewModel, string taskName);

        void AppendTaskResult(TaskResultState taskResultState, string messageOnSuccess, string messageOnFailure, string messageOnNoResult);

        void AppendTaskResult(TaskResultState taskResultState, string taskName);

        void FinishProcedure();

        /// <summary>
        /// Whether messages are translated is decided once, when the procedure starts.
        /// </summary>
        void StartProcedure(bool translateMessages);
    }
}
