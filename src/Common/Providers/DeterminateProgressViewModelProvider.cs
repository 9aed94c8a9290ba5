/*
 * Builds progress view models for long-running drive operations. Each public method checks its
 * inputs and returns null when a required one is missing. Otherwise it resolves a named
 * IWorkHandler from the Unity container and hands it to CreateProgressViewModel. The registration
 * name picks the operation, while ParameterOverride supplies the per-call values: the drive or its
 * channel and node, file paths, the COM port, or the FSO reader and context. Each call yields a
 * new view model around a newly resolved handler, and the constant flags below fix how every one
 * of them behaves.
 */
namespace FirmwareManager.Common.Providers
{
  using Common.ViewModels;
  using Common.WorkHandlers;
  using Core.Lib.Interface;
  using Core.Lib.OperatingSystem;
  using Core.Lib.Threading;
  using Microsoft.Practices.Prism.PubSubEvents;
  using Microsoft.Practices.Unity;
  using Core.Lib.SerialPorts;
  using FSO;

  internal class DeterminateProgressViewModelProvider : IDeterminateProgressViewModelProvider, FSO.IDeterminateProgressViewModelProvider
  {
    /// <summary>
    /// Used as the progress name XPath for both kinds of backup; restores use restoreGridHeader,
    /// and uploads take theirs from the caller.
    /// </summary>
    protected internal const string backupGridHeader = "/FirmwareManager/Common/Views/BackupGridHeader";
    /// <summary>
    /// Passed to both firmware upload handlers as breakWhenUploadFailed.
    /// </summary>
    protected internal const bool breakWhenFirmwareUploadFailed = true;
    /// <summary>
    /// These three flags go unchanged to every DeterminateProgressViewModel: each one keeps the
    /// system awake, hides the cancel button and shows progress text.
    /// </summary>
    protected internal const bool preventSystemSleep = true;
    protected internal const string restoreGridHeader = "/FirmwareManager/Common/Views/RestoreGridHeader";
    protected internal const bool showCancelButton = false;
    protected internal const bool showProgressText = true;
    /// <summary>
    /// Source of the work handlers and of the view model's services, resolved anew on each call.
    /// </summary>
    private readonly IUnityContainer unityContainer;

    public DeterminateProgressViewModelProvider(IUnityContainer unityContainer)
    {
      this.unityContainer = unityContainer;
    }

    public IDeterminateProgressViewModel GetBackupProgressViewModel(IUiDrive drive, IBackupFileNameProvider backupParameterFileNameProvider, uint estimatedTimeInMinutes)
    {
      return GetBackupProgressViewModel("BackupWorkHandler", drive, backupParameterFileNameProvider, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetSafetyBackupProgressViewModel(IUiDrive drive, IBackupFileNameProvider backupFileName, uint estimatedTimeInMinutes)
    {
      return GetBackupProgressViewModel("SafetyBackupWorkHandler", drive, backupFileName, estimatedTimeInMinutes);
    }

    /// <summary>
    /// The parameter backup and the safety backup differ only in the handler's name.
    /// </summary>
    private IDeterminateProgressViewModel GetBackupProgressViewModel(string workHandlerName, IUiDrive drive, IBackupFileNameProvider backupParameterFileNameProvider, uint estimatedTimeInMinutes)
    {
      // Either missing input yields null before anything is resolved, so callers must handle a
      // null view model.
      if (drive == null)
      {
        return null;
      }

      if (backupParameterFileNameProvider == null)
      {
        return null;
      }

      // Unity matches each override to a constructor parameter by name, so these strings must
      // match the parameter names of both backup handlers; the provider goes in as
      // backupParameterFileName for either one.
      IWorkHandler backupWorkHandler = unityContainer.Resolve<IWorkHandler>(workHandlerName,
                new ParameterOverride("drive", drive),
                new ParameterOverride("backupParameterFileName", backupParameterFileNameProvider));

      return CreateProgressViewModel(backupWorkHandler, backupGridHeader, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetFirmwareUploadProgressViewModel(IUiDrive drive, Models.FirmwareUploadInput firmwareInfo, string progressNameXPath, string inProgressMessageXPath, uint estimatedTimeInMinutes)
    {
      if (drive == null)
      {
        return null;
      }

      // Null and the shared Empty instance both count as no firmware; the check is by reference,
      // so only that exact instance is caught.
      if (firmwareInfo == null || ReferenceEquals(firmwareInfo, Models.FirmwareUploadInput.Empty))
      {
        return null;
      }

      // Channel and node are read from the drive here, so the handler gets address values rather
      // than the drive object.
      IWorkHandler upload = unityContainer.Resolve<IWorkHandler>("FirmwareUploadWorkHandler",
                new ParameterOverride("channel", drive.Channel),
                new ParameterOverride("node", drive.DriveNode),
                new ParameterOverride("firmwareInfo", firmwareInfo),
                new ParameterOverride("breakWhenUploadFailed", breakWhenFirmwareUploadFailed),
                new ParameterOverride("inProgressMessageXPath", inProgressMessageXPath));

      return CreateProgressViewModel(upload, progressNameXPath, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetFirmwareUploadProgressViewModel(ComPort targetPort, Models.FirmwareUploadInput firmwareInfo, string progressNameXPath, string inProgressMessageXPath, uint estimatedTimeInMinutes)
    {
      if (targetPort == null)
      {
        return null;
      }

      if (firmwareInfo == null || ReferenceEquals(firmwareInfo, Models.FirmwareUploadInput.Empty))
      {
        return null;
      }

      // The serial variant addresses the device through the COM port alone, with no channel or
      // node.
      IWorkHandler upload = unityContainer.Resolve<IWorkHandler>("SerialDeviceUploadWorkHandler",
                new ParameterOverride("targetPort", targetPort),                
                new ParameterOverride("firmwareInfo", firmwareInfo),
                new ParameterOverride("breakWhenUploadFailed", breakWhenFirmwareUploadFailed),
                new ParameterOverride("inProgressMessageXPath", inProgressMessageXPath));

      return CreateProgressViewModel(upload, progressNameXPath, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetFsoFirmwareUploadProgressViewModel(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext, string progressNameXPath, uint estimatedTimeInMinutes)
    {
      return GetFsoProgressViewModel("FsoFirmwareUploaderWorkHandler", drive, fsoPackageReader, fsoWorkHandlerContext, progressNameXPath, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetFsoVerificationProgressViewModel(IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext, string progressNameXPath, uint estimatedTimeInMinutes)
    {
      return GetFsoProgressViewModel("FsoVerifierWorkHandler", drive, fsoPackageReader, fsoWorkHandlerContext, progressNameXPath, estimatedTimeInMinutes);
    }

    public IDeterminateProgressViewModel GetRestoreBackupProgressViewModel(IUiDrive drive, string pathToBackupFile, uint estimatedTimeInMinutes)
    {
      if (drive == null)
      {
        return null;
      }

      // Only null or empty is rejected here; no check is made that the file exists.
      if (string.IsNullOrEmpty(pathToBackupFile))
      {
        return null;
      }

      IWorkHandler restoreWorkHandler = unityContainer.Resolve<IWorkHandler>("RestoreWorkHandler",
                new ParameterOverride("channel", drive.Channel),
                new ParameterOverride("node", drive.DriveNode),
                new ParameterOverride("restoreFileNamePath", pathToBackupFile));

      return CreateProgressViewModel(restoreWorkHandler, restoreGridHeader, estimatedTimeInMinutes);
    }

    /// <summary>
    /// Wraps a resolved work handler in a new view model with the provider's fixed settings.
    /// </summary>
    private IDeterminateProgressViewModel CreateProgressViewModel(IWorkHandler workHandler, string progressNameXPath, uint estimatedTimeInMinutes)
    {
      // Arguments are positional and must follow the DeterminateProgressViewModel constructor
      // order; the localization provider, system state manager, dispatcher proxy and event
      // aggregator are resolved from the container on each call.
      return new DeterminateProgressViewModel(
        unityContainer.Resolve<ILocalizationProvider>(),
        workHandler,
        unityContainer.Resolve<ISystemStateManager>(),
        unityContainer.Resolve<IDispatcherProxy>(),
        progressNameXPath,
        preventSystemSleep,
        showCancelButton,
        unityContainer.Resolve<IEventAggregator>(),
        showProgressText,
        estimatedTimeInMinutes);
    }

    /// <summary>
    /// The FSO handlers share their constructor parameter names, so one set of overrides serves
    /// the upload and the verification.
    /// </summary>
    private IDeterminateProgressViewModel GetFsoProgressViewModel(string workHandlerName, IUiDrive drive, IFsoPackageReader fsoPackageReader, IFsoWorkHandlerContext fsoWorkHandlerContext, string progressNameXPath, uint estimatedTimeInMinutes)
    {
      // Only the drive is checked; the package reader and context are passed on as given.
      if (drive == null)
      {
        return null;
      }

      IWorkHandler fsoWorkHandler = unityContainer.Resolve<IWorkHandler>(workHandlerName,
                new ParameterOverride("drive", drive),
                new ParameterOverride("fsoPackageReader", fsoPackageReader),
                new ParameterOverride("fsoWorkHandlerContext", fsoWorkHandlerContext));

      return CreateProgressViewModel(fsoWorkHandler, progressNameXPath, estimatedTimeInMinutes);
    }
  }
}
