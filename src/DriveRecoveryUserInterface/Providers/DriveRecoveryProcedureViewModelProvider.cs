/*
 * Builds the determinate progress view model for one drive recovery run, resolving each
 * collaborator from the Unity container. The target device and the in-progress message XPath reach
 * the work handler through parameter overrides. A new view model and handler pair is created on
 * each call, and the caller takes ownership of the result.
 */
using Core.Common;
using FirmwareManager.Common.WorkHandlers;
using Microsoft.Practices.Unity;
using FirmwareManager.Common.ViewModels;
using FirmwareManager.Common;
using Core.Lib.Threading;
using Microsoft.Practices.Prism.PubSubEvents;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.OperatingSystem;

namespace FirmwareManager.DriveRecoveryUserInterface.Providers
{
    public class DriveRecoveryProcedureViewModelProvider : IDriveRecoveryProcedureViewModelProvider
    {
        /// <summary>
        /// Localization XPath handed to the work handler as its in-progress message.
        /// </summary>
        private const string recoveryPackDownloadingInProgressXPath = "/FirmwareManager/Views/RecoveryPackDownloadingInProgress";

        private readonly IUnityContainer container;

        public DriveRecoveryProcedureViewModelProvider(IUnityContainer container)
        {
            this.container = container;
        }

        public IDeterminateProgressViewModel GetDriveRecoveryProgressViewModel(SerialPortDevice affectedDevice)
        {
            // Unity matches each ParameterOverride by constructor parameter name, so these names
            // must stay in step with the work handler's constructor or the values are not
            // injected.
            return new DeterminateProgressViewModel(
                container.Resolve<ILocalizationProvider>(),
                container.Resolve<MemoryStickRecoverWorkHandler>(
                    new ParameterOverride("affectedDevice", affectedDevice),
                    new ParameterOverride("inProgressMessageXPath", recoveryPackDownloadingInProgressXPath)),
                container.Resolve<ISystemStateManager>(),
                container.Resolve<IDispatcherProxy>(),
                "/FirmwareManager/DriveRecoveryUserInterface/Views/Recovery",
                true,
                false,
                container.Resolve<IEventAggregator>(),
                true,
                2
                );
        }
    }
}
