/*
 * Work item whose DoWork always returns ProgressState.Error and whose Dispose does nothing, so
 * running it always reports failure.
 */
using Core.Common;
using System.ComponentModel;

namespace FirmwareManager.Common.WorkHandlers
{
    internal sealed class InvalidWorkHandler : IWorkHandler
    {
        public InvalidWorkHandler()
        {
        }

        public BackgroundWorker BackgroundWorker { get; set; }

        public void Dispose()
        {
        }

        public WorkHandlerResult DoWork()
        {
            return ProgressState.Error;
        }
    }
}
