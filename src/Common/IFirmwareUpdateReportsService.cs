/*
 * Contract for a service that is initialized with a drive and then runs a report-sending wizard
 * window over an owner window.
 */
using Core.Lib.Interface;
using FluentResults;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace FirmwareManager.Common
{
    public interface IFirmwareUpdateReportsService : IDisposable
    {
        bool Initialized { get; }

        Result<bool> Initialize(IUiDrive drive);

        Task<Result> StartSendingWizardWindow(Window owner);
    }
}
