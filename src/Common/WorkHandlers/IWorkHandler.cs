/*
 * Runs work through DoWork, which returns a WorkHandlerResult, with a settable BackgroundWorker
 * attached; the handler is disposable.
 */
using System;
using System.ComponentModel;

namespace FirmwareManager.Common.WorkHandlers
{
    public interface IWorkHandler : IDisposable
    {
        BackgroundWorker BackgroundWorker { get; set; }

        WorkHandlerResult DoWork();
    }
}
