/*
 * Collects per-task outcomes during a multi-step procedure and turns them, at the end, into the
 * list shown to the user and a deduced dialog type. StartProcedure clears earlier entries and
 * records whether messages are translation keys. The AppendTaskResult overloads add entries.
 * FinishProcedure optionally translates each message, publishes Results and asks the deducer for
 * DialogTypeDeduced. Results is reset by StartProcedure and set by FinishProcedure, while
 * DialogTypeDeduced changes only in FinishProcedure.
 */
using Core.Lib.Interface;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Providers;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManager.Common.Providers
{
    public class TaskResultHandler
        : ITaskResultHandler
    {
        private readonly IDialogTypeDeducer dialogTypeDeducer;
        private readonly ILocalizationProvider localizationProvider;
        /// <summary>
        /// Working list filled by the append overloads; Results is only what FinishProcedure
        /// publishes from it.
        /// </summary>
        private readonly List<TaskResult> taskResults = new List<TaskResult>();
        /// <summary>
        /// Set by StartProcedure; when true, FinishProcedure treats each stored message as a
        /// translation key.
        /// </summary>
        private bool translateMessagesWhenFinish;

        public TaskResultHandler(
            ILocalizationProvider localizationProvider,
            IDialogTypeDeducer dialogTypeDeducer)
        {
            this.localizationProvider = localizationProvider;
            this.dialogTypeDeducer = dialogTypeDeducer;
        }

        public DialogType DialogTypeDeduced { get; private set; }

        public List<TaskResult> Results { get; private set; } = new List<TaskResult>();

        public void AppendTaskResult(
            IDeterminateProgressViewModel viewModel,
            string messageOnSuccess,
            string messageOnFailure,
            string messageOnNoResult)
        {
            if (viewModel != null)
            {
                // Any progress state other than Success counts as Failure, so this overload never
                // picks the no-result message; a null view model appends nothing.
                var taskResultState = viewModel.ProgressState == Core.Common.ProgressState.Success
                    ? TaskResultState.Success
                    : TaskResultState.Failure;
                this.AppendTaskResult(taskResultState, messageOnSuccess, messageOnFailure, messageOnNoResult);
            }
        }

        public void AppendTaskResult(
            TaskResultState taskResultState,
            string messageOnSuccess,
            string messageOnFailure,
            string messageOnNoResult)
        {
            string taskResultMessage;
            // For example, Success stores messageOnSuccess, Failure stores messageOnFailure, and
            // any other state stores messageOnNoResult.
            if (taskResultState == TaskResultState.Success)
            {
                taskResultMessage = messageOnSuccess;
            }
            else if (taskResultState == TaskResultState.Failure)
            {
                taskResultMessage = messageOnFailure;
            }
            else
            {
                taskResultMessage = messageOnNoResult;
            }

            var taskResult = new TaskResult(taskResultMessage, taskResultState);
            this.taskResults.Add(taskResult);
        }

        public void AppendTaskResult(TaskResultState taskResultState, string taskName)
        {
            // The task name becomes the stored message, so when translation is on it is looked up
            // as a key in FinishProcedure.
            var taskResult = new TaskResult(taskName, taskResultState);
            this.taskResults.Add(taskResult);
        }

        public void AppendTaskResult(IDeterminateProgressViewModel viewModel, string taskName)
        {
            if (viewModel != null)
            {
                var taskResultState = viewModel.ProgressState == Core.Common.ProgressState.Success
                    ? TaskResultState.Success
                    : TaskResultState.Failure;
                this.AppendTaskResult(taskResultState, taskName);
            }
        }

        public void FinishProcedure()
        {
            var results = this.taskResults;
            if (this.translateMessagesWhenFinish)
            {
                // Translation builds new TaskResult objects and leaves the stored entries
                // untouched.
                results = this.taskResults
                    .Select(x => new TaskResult(
                        this.localizationProvider.GetTranslation(x.Message),
                        x.TaskResultState)).ToList();
            }

            // Without translation this is the internal list itself, so entries appended after
            // FinishProcedure also show up in Results until the next StartProcedure.
            this.Results = results;

            this.DialogTypeDeduced = dialogTypeDeducer.Deduce(results);
        }

        public void StartProcedure(bool translateMessages)
        {
            this.translateMessagesWhenFinish = translateMessages;
            this.taskResults.Clear();
            // A fresh list, so Results no longer shares the internal list that was just cleared.
            this.Results = new List<TaskResult>();
        }
    }
}
