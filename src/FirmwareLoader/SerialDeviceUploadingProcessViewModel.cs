/*
 * Runs one firmware upload to a drive reached over a serial port, as a view model whose state is
 * held by an injected state machine that calls back into the OnEntry and OnExit methods here.
 * InitializeProcess builds a fresh progress view model for the drive's COM port. OnStartProcedure
 * fires Started, and entering Uploading starts that progress and listens for it to end. The end of
 * progress fires Succeeded or Failed. Verification looks for the drive again by COM port. Each
 * result state shows a dialog whose closing publishes the finished event, and success also sends a
 * report for the drive found again.
 */
namespace FirmwareManager.FirmwareLoader;

using Core.Common;
using Core.Lib;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UserControls.MessageWindowServices;

using FirmwareManager.Common;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FluentResults;

using Microsoft.Practices.Prism.PubSubEvents;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Abstractions;
using System.Linq;

/// <summary>
/// Class SerialDeviceUploadingProcessViewModel.
/// Implements the <see cref="FirmwareManager.FirmwareLoader.UploadingProcessViewModel" />
/// Implements the <see cref="FirmwareManager.FirmwareLoader.ISerialDeviceUploadingProcessViewModel" />
/// Implements the <see cref="FirmwareManager.FirmwareLoader.ISerialDeviceUploadingStateMachineCallbacks" />
/// </summary>
/// <seealso cref="FirmwareManager.FirmwareLoader.UploadingProcessViewModel" />
/// <seealso cref="FirmwareManager.FirmwareLoader.ISerialDeviceUploadingProcessViewModel" />
/// <seealso cref="FirmwareManager.FirmwareLoader.ISerialDeviceUploadingStateMachineCallbacks" />
public class SerialDeviceUploadingProcessViewModel : UploadingProcessViewModel, ISerialDeviceUploadingProcessViewModel,
                                                     ISerialDeviceUploadingStateMachineCallbacks
{
    /// <summary>
    /// The state machine
    /// </summary>
    private readonly ISerialDeviceUploadingStateMachine stateMachine;
    /// <summary>
    /// Drive found again during verification, whose COM port matches DriveComPort; it stays null
    /// until then and is cleared on each InitializeProcess, and it is passed to the success report.
    /// </summary>
    private IUiDrive reconnectedDrive;

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialDeviceUploadingProcessViewModel"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="localizationProvider">The localization provider.</param>
    /// <param name="driveService">The drive service.</param>
    /// <param name="messageWindowService">The message window service.</param>
    /// <param name="serialPortProvider">The serial port provider.</param>
    /// <param name="dialogTypeDeducer">The dialog type deducer.</param>
    /// <param name="firmwareUpdateReportsService">The firmware update reports service.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="determinateProgressViewModelProvider">The determinate progress view model provider.</param>
    /// <param name="stateMachine">The state machine.</param>
    /// <param name="notesBeforeTheProcedure">The notes before the procedure.</param>
    /// <param name="notesDuringTheProcedure">The notes during the procedure.</param>
    public SerialDeviceUploadingProcessViewModel(ICustomLogger logger, IEventAggregator eventAggregator, ILocalizationProvider localizationProvider,
                                                 IDriveService driveService, IMessageWindowService messageWindowService, ISerialPortProvider serialPortProvider,
                                                 IDialogTypeDeducer dialogTypeDeducer, IFirmwareUpdateReportsService firmwareUpdateReportsService, IFileSystem fileSystem,
                                                 IDeterminateProgressViewModelProvider determinateProgressViewModelProvider,
                                                 ISerialDeviceUploadingStateMachine stateMachine, IBulletPointListViewModel notesBeforeTheProcedure, IBulletPointListViewModel notesDuringTheProcedure)
        : base(logger, eventAggregator, localizationProvider, notesBeforeTheProcedure, notesDuringTheProcedure, driveService, messageWindowService,
               serialPortProvider, dialogTypeDeducer, firmwareUpdateReportsService, fileSystem, determinateProgressViewModelProvider)
    {
        // Must be assigned before InitializeStateMachine, which hands this object to it as the
        // callback target.
        this.stateMachine = stateMachine;

        // Creates FirmwareUploadViewModel before the state machine is initialized, since the
        // NotStarted entry and exit callbacks set its Visible flag.
        this.ConfigureFirmwareUploadViewModel();
        this.InitializeStateMachine();

        this.ConfigureNotes();
    }

    /// <summary>
    /// Gets a value indicating whether this instance is process running.
    /// </summary>
    /// <value><c>true</c> if this instance is process running; otherwise, <c>false</c>.</value>
    public bool IsProcessRunning => this.stateMachine.State == SerialDeviceUploadingState.Uploading;

    /// <summary>
    /// Falls back to uint.MinValue, which is 0, when there is no upload view model or progress view
    /// model yet.
    /// </summary>
    protected internal override uint EstimatedTimeInMinutes => this.FirmwareUploadViewModel?.DeterminateProgressViewModel?.EstimatedTime ?? uint.MinValue;

    public void InitializeProcess(ISerialDeviceContainer deviceContainer, FirmwareUploadInput firmware)
    {
        // Cleared first so a drive found in an earlier run is never reported for this one, even
        // when base initialization fails.
        this.reconnectedDrive = null;
        // When base initialization fails, the previous progress view model is left untouched.
        if (!base.InitializeProcess(deviceContainer, firmware))
        {
            return;
        }

        // Disposes the progress view model of any earlier run before replacing it; the
        // null-conditional covers the first run, when there is none.
        this.FirmwareUploadViewModel.DeterminateProgressViewModel?.Dispose();
        this.FirmwareUploadViewModel.DeterminateProgressViewModel =
            this.DeterminateProgressViewModelProvider.GetFirmwareUploadProgressViewModel(this.DriveComPort, this.ProcessedFirmwareInfo, FirmwareUploadGridHeaderXPath, FirmwareUploadInProgressXPath, this.FirmwareUploadEstimatedTimeInMinutes);
        // Runs after the new progress view model is in place, because EstimatedTimeInMinutes reads
        // its EstimatedTime.
        this.UpdateEstimatedOperationTime();
    }

    public void OnEntryDriveReconnectFailedState()
    {
        var taskResults = new List<TaskResult>
                          {
                              new TaskResult(this.LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath), TaskResultState.Failed),
                          };

        // The long text is used only when the drive name and the processed firmware version are
        // both available; otherwise the short generic text is used.
        var content = this.IsDriveNameAndProcessedFirmareVersionAvailable()
                          ? FirmwareUploadFailedLongXPath
                          : FirmwareUpdateFailedShortXPath;

        // Same dialog as in OnEntryFailedState, but closing it reports ReconnectFailed rather than
        // UploadingFailed.
        this.ShowOperationResultDialog(DialogErrorCaptionXPath, content, DialogNextButtonXPath, taskResults, Guid.Parse("0FC0AD32-FD40-44AE-8CFD-2ADE1FCBEE3C"), false,
                                       this.OnFirmwareDriveReconnectFailedDialogClosed);
    }

    public void OnEntryFailedState()
    {
        var taskResults = new List<TaskResult>
                          {
                              new TaskResult(this.LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath), TaskResultState.Failed),
                          };

        var content = this.IsDriveNameAndProcessedFirmareVersionAvailable()
                          ? FirmwareUploadFailedLongXPath
                          : FirmwareUpdateFailedShortXPath;

        this.ShowOperationResultDialog(DialogErrorCaptionXPath, content, DialogNextButtonXPath, taskResults, Guid.Parse("4FFAA48F-0793-47A9-80FF-ACAEE83908D1"), false,
                                       this.OnFirmwareUploadFailedDialogClosed);
    }

    public void OnEntryNotStartedState()
    {
        // Progress is hidden while nothing has started; OnExitNotStartedState shows it again.
        this.ProcedureProgressVisible = false;
        this.FirmwareUploadViewModel.Visible = false;
    }

    public void OnEntrySucceededState()
    {
        var taskResults = new List<TaskResult>
                          {
                              new TaskResult(this.LocalizationProvider.GetTranslation(FirmwareUploadGridHeaderXPath), TaskResultState.Success),
                          };

        var content = this.IsDriveNameAndProcessedFirmareVersionAvailable()
                          ? FirmwareUploadedSuccessfullyLongXPath
                          : FirmwareUpdateSucceededShortXPath;

        // Unlike the failure dialogs, this one passes true and marks the task as Success.
        this.ShowOperationResultDialog(DialogDoneCaptionXPath, content, DialogNextButtonXPath, taskResults, Guid.Parse("AE10D46B-3CF6-47C3-A1BD-BF5FE4CEFD1A"), true,
                                       this.OnFirmwareUploadSucceededDialogClosed);
    }

    public void OnEntryUploadingState()
    {
        // The handler subscribed next watches this progress view model and fires Succeeded or
        // Failed once it reaches a state other than Running or NotStarted.
        this.FirmwareUploadViewModel.DeterminateProgressViewModel.StartWork();
        this.FirmwareUploadViewModel.DeterminateProgressViewModel.PropertyChanged += this.OnOperationProgressStateChanged;
    }

    public void OnEntryVerificationState()
    {
        // Checks each connected drive's serial port against the COM port used for the upload;
        // FirstOrDefault gives null when no drive matches.
        this.reconnectedDrive = this.DriveService.GetAllConnectedDrives().FirstOrDefault(x => {
                                                                                              var serialPort = this.SerialPortProvider.GetSerialPort(x);
                                                                                              return this.DriveComPort.Equals(serialPort);
                                                                                          });

        if (this.reconnectedDrive == null)
        {
            // No matching drive leads to the reconnect-failed path and its dialog.
            this.stateMachine.Fire(SerialDeviceUploadingTrigger.DriveReconnectFailed);
        }
        else
        {
            // The matched drive is kept in reconnectedDrive for the report sent after the success
            // dialog closes.
            this.stateMachine.Fire(SerialDeviceUploadingTrigger.Succeeded);
        }
    }

    public void OnExitNotStartedState()
    {
        // Leaving NotStarted, for example on the Started trigger, makes the progress area and the
        // upload item visible for the rest of the procedure.
        this.ProcedureProgressVisible = true;
        this.FirmwareUploadViewModel.Visible = true;
    }

    protected internal override void OnCancel()
    {
        // Cancel only logs and publishes the aborted event; it fires no trigger on the state
        // machine.
        this.Logger.Info("Uploading process canceled. ");

        // The event carries SharedViewModelIdentifer so subscribers can tell which process was
        // aborted.
        this.EventAggregator.GetEvent<FirmwareUploadAbortedEvent>()
            .Publish(new IdentifiableEventArgs(this.SharedViewModelIdentifer));
    }

    protected override void OnStartProcedure()
    {
        // Started moves the state machine out of NotStarted.
        this.stateMachine.Fire(SerialDeviceUploadingTrigger.Started);
    }

    /// <summary>
    /// Configures the firmware upload view model.
    /// </summary>
    private void ConfigureFirmwareUploadViewModel()
    {
        // The item is also added to the shared stack, so the stack and this property refer to the
        // same view model.
        this.FirmwareUploadViewModel = new ProgressBarStackItemViewModel(this.LocalizationProvider, FirmwareUploadGridHeaderXPath);
        this.ProgressBarsStackControlViewModel.Add(this.FirmwareUploadViewModel);
    }

    private void ConfigureNotes()
    {
        // Three notes are shown before the procedure and two during it, all under the same
        // NotesHeaderXPath header.
        this.NotesBeforeTheProcedure.Initialize(NotesHeaderXPath, new List<String>
                                                                       {
                                                                           "FirmwareManager/Common/Views/StopTheDriveNoteGeneric",
                                                                           "FirmwareManager/Common/Views/ConnectUsb",
                                                                           "FirmwareManager/Common/Views/ConnectPower",
                                                                       });

        this.NotesDuringTheProcedure.Initialize(NotesHeaderXPath, new List<String>
                                                                       {
                                                                           "FirmwareManager/Common/Views/DoNotRemoveUsb",
                                                                           "FirmwareManager/Common/Views/DoNotCloseDC",
                                                                       });
    }

    /// <summary>
    /// Initializes the state machine.
    /// </summary>
    private void InitializeStateMachine()
    {
        // NotStarted is the starting state, and this object receives the entry and exit callbacks.
        this.stateMachine.Initialize(SerialDeviceUploadingState.NotStarted, this);
    }

    /// <summary>
    /// Called when [firmware drive reconnect failed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnFirmwareDriveReconnectFailedDialogClosed(object sender, EventArgs e)
    {
        // Removing itself from MessageWindowService.Closed keeps later dialog closings from
        // running this handler again.
        this.MessageWindowService.Closed -= this.OnFirmwareDriveReconnectFailedDialogClosed;

        // The firmware version text is null when no processed package info is present; the last
        // argument is always empty here.
        this.PublishFirmwareUploadFinishedEvent(UploadingProcessResult.ReconnectFailed, this.ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, String.Empty);
    }

    /// <summary>
    /// Called when [firmware upload failed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnFirmwareUploadFailedDialogClosed(object sender, EventArgs e)
    {
        // Removing itself from MessageWindowService.Closed keeps later dialog closings from
        // running this handler again.
        this.MessageWindowService.Closed -= this.OnFirmwareUploadFailedDialogClosed;

        this.PublishFirmwareUploadFinishedEvent(UploadingProcessResult.UploadingFailed, this.ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, String.Empty);
    }

    /// <summary>
    /// Called when [firmware upload succeeded].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private async void OnFirmwareUploadSucceededDialogClosed(object sender, EventArgs e)
    {
        // Removing itself from MessageWindowService.Closed keeps later dialog closings from
        // running this handler again.
        this.MessageWindowService.Closed -= this.OnFirmwareUploadSucceededDialogClosed;

        this.PublishFirmwareUploadFinishedEvent(UploadingProcessResult.UploadingSucceeded, this.ProcessedFirmwareInfo?.PackageInfo?.FirmwareVersionText, String.Empty);

        // The report is sent only after the finished event is published, using the drive matched
        // during verification.
        await this.SendDibSuccessfulReport(this.reconnectedDrive);
    }

    /// <summary>
    /// Called when [operation progress state changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnOperationProgressStateChanged(object sender, PropertyChangedEventArgs e)
    {
        // The three guards ignore null arguments, changes to any property other than
        // ProgressState, and senders that are not a progress view model.
        if (e == null)
        {
            return;
        }

        if (e.PropertyName != nameof(IDeterminateProgressViewModel.ProgressState))
        {
            return;
        }

        if (!(sender is IDeterminateProgressViewModel progressViewModel))
        {
            return;
        }

        // Running and NotStarted are not final, so the handler keeps waiting for a later change.
        if (progressViewModel.ProgressState == ProgressState.Running || progressViewModel.ProgressState == ProgressState.NotStarted)
        {
            return;
        }

        // Unsubscribing before firing ensures at most one trigger per upload, even if
        // ProgressState changes again afterwards.
        progressViewModel.PropertyChanged -= this.OnOperationProgressStateChanged;

        // Only Completed counts as success; for example, any other final state fires Failed, which
        // leads to the failure dialog.
        var trigger = progressViewModel.ProgressState == ProgressState.Completed ? SerialDeviceUploadingTrigger.Succeeded : SerialDeviceUploadingTrigger.Failed;

        this.stateMachine.Fire(trigger);
    }
}
