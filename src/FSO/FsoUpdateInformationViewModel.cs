/*
 * Shows the outcome of an FSO update check. Initialize subscribes to the state-changed event, then
 * initializes the compatibility view model and the update model. The model publishes its decision,
 * and the handler reads the versions and module type from the model's data rather than from the
 * event. It then configures the module panel, the package panel and the compatibility panel for
 * the trigger it received. Only events carrying this window's identifier are handled. Dispose
 * removes the subscription before disposing the model and the three child view models.
 */
using Core.Lib.Events;
using Core.Lib.ViewModel;
using FirmwareManager.FirmwareLoader.Models;
using Microsoft.Practices.Prism.PubSubEvents;
using System;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Shows the module's firmware, the package's firmware and whether the update can start, as
    /// the update model decides it.
    /// </summary>
    internal class FsoUpdateInformationViewModel : BaseViewModel, IFsoUpdateInformationViewModel
    {
        private const string acknowledgementXPath = "/FirmwareManager/FSO/UpdateInformation/UnstableFsoAcknowledgement";
        private const string compatibilityTitleXPath = "/FirmwareManager/FSO/UpdateInformation/CompatibilityTitle";
        private const string moduleFirmwareTitleXPath = "/FirmwareManager/FSO/UpdateInformation/ModuleFirmware";
        private const string notCompatibleXPath = "/FirmwareManager/FSO/UpdateInformation/NotCompatible";
        private const string packageFirmwareTitleXPath = "/FirmwareManager/FSO/UpdateInformation/PackageFirmware";
        private const string startButtonXPath = "/FirmwareManager/Common/Views/StartButton";
        private const string unstableFsoXPath = "/FirmwareManager/FSO/UpdateInformation/UnstableFso";
        private const string updateIsNeededXPath = "/FirmwareManager/FSO/UpdateInformation/UpdateIsNeeded";
        private const string updateIsNotNeededXPath = "/FirmwareManager/FSO/UpdateInformation/UpdateIsNotNeeded";

        private readonly IEventAggregator eventAggregator;
        private readonly IFsoUpdateModel fsoUpdateModel;
        /// <summary>
        /// Set by Initialize and compared with each event's identifier, so several windows can
        /// share the event without reacting to each other's decisions.
        /// </summary>
        private Guid sharedViewModelIdentifer;

        public FsoUpdateInformationViewModel(
            IEventAggregator eventAggregator,
            IFsoUpdateModel fsoUpdateModel,
            IFsoFirmwareInfoViewModel moduleFirmwareInfoViewModel,
            IFsoFirmwareInfoViewModel packageFirmwareInfoViewModel,
            IFsoCompatibilityInfoViewModel compatibilityInfoViewModel)
        {
            this.eventAggregator = eventAggregator;
            this.fsoUpdateModel = fsoUpdateModel;
            ModuleFirmwareInfoViewModel = moduleFirmwareInfoViewModel;
            PackageFirmwareInfoViewModel = packageFirmwareInfoViewModel;
            CompatibilityInfoViewModel = compatibilityInfoViewModel;
        }

        public IFsoCompatibilityInfoViewModel CompatibilityInfoViewModel { get; }

        public IFsoFirmwareInfoViewModel ModuleFirmwareInfoViewModel { get; }

        public IFsoFirmwareInfoViewModel PackageFirmwareInfoViewModel { get; }

        /// <summary>
        /// Can be called again for a new window identifier. Unsubscribing before subscribing keeps
        /// a single registration, so each published decision is handled once.
        /// </summary>
        public void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer, FsoModuleAndPackageData data)
        {
            this.sharedViewModelIdentifer = sharedViewModelIdentifer;

            // Subscribed before the model is initialized, because the model publishes its decision
            // from Initialize.
            eventAggregator.GetEvent<FsoUpdateInformationStateChangedEvent>().Unsubscribe(OnUpdateInformationStateChanged);
            eventAggregator.GetEvent<FsoUpdateInformationStateChangedEvent>().Subscribe(OnUpdateInformationStateChanged);
            // Runs before fsoUpdateModel.Initialize, whose published decision reaches the handler
            // that configures this view model. Swapping the two calls would initialize it after it
            // had already been configured.
            CompatibilityInfoViewModel.Initialize(sharedViewModelIdentifer, driveContainer);
            fsoUpdateModel.Initialize(sharedViewModelIdentifer, driveContainer, data);
        }

        /// <summary>
        /// The unsubscribe comes first, so no late event reaches the handler while the model and
        /// child view models are being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                eventAggregator.GetEvent<FsoUpdateInformationStateChangedEvent>().Unsubscribe(OnUpdateInformationStateChanged);
                fsoUpdateModel.Dispose();
                ModuleFirmwareInfoViewModel.Dispose();
                PackageFirmwareInfoViewModel.Dispose();
                CompatibilityInfoViewModel.Dispose();
            }
        }

        /// <summary>
        /// Uses only the payload's Trigger. The State it carries is not read, and the displayed
        /// data comes from the model.
        /// </summary>
        private void OnUpdateInformationStateChanged(IdentifiableEventArgs<FsoUpdateInformationStateChanged> args)
        {
            if (args?.Payload == null || args.Identifier != sharedViewModelIdentifer)
            {
                return;
            }

            var data = fsoUpdateModel.FsoModuleAndPackageData;
            // Assumes the model's data is set by the time it publishes. A missing version yields
            // null text rather than an exception.
            var type = data.DriveFsoModuleType.GetName();
            var moduleVersion = data.DriveFsoVersion?.ToString();
            var packageVersion = data.PackageVersion?.ToString();

            // Trigger is nullable. A null value, or one not listed, matches no case and leaves all
            // three panels as they were.
            switch (args.Payload.Trigger)
            {
                // Both firmware panels are shown, the package firmware is marked ready, and the
                // start button is enabled.
                case FsoUpdateInformationTrigger.UpdateIsNeeded:
                    ModuleFirmwareInfoViewModel.Configure(FsoFirmwareState.Current, type, moduleVersion, moduleFirmwareTitleXPath, string.Empty);
                    PackageFirmwareInfoViewModel.Configure(FsoFirmwareState.ReadyToUpdate, type, packageVersion, packageFirmwareTitleXPath, string.Empty);
                    PackageFirmwareInfoViewModel.IsVisible = true;
                    CompatibilityInfoViewModel.Configure(StartUploadingIcon.RightArrow, updateIsNeededXPath, startButtonXPath, compatibilityTitleXPath);
                    CompatibilityInfoViewModel.StartButtonEnabled = true;
                    break;
                case FsoUpdateInformationTrigger.MayNeedUpdate:
                    // The same version is flashed again over a module that reports faults, so the
                    // user acknowledges that first.
                    ModuleFirmwareInfoViewModel.Configure(FsoFirmwareState.Unstable, type, moduleVersion, moduleFirmwareTitleXPath, string.Empty);
                    // The package side matches the update-needed case. Only the module state and
                    // the compatibility texts differ.
                    PackageFirmwareInfoViewModel.Configure(FsoFirmwareState.ReadyToUpdate, type, packageVersion, packageFirmwareTitleXPath, string.Empty);
                    PackageFirmwareInfoViewModel.IsVisible = true;
                    CompatibilityInfoViewModel.Configure(StartUploadingIcon.RightArrow, unstableFsoXPath, startButtonXPath, true, false, acknowledgementXPath, compatibilityTitleXPath);
                    CompatibilityInfoViewModel.StartButtonEnabled = true;
                    break;
                // Only the module panel stays visible, marked up to date. The down arrow and the
                // disabled start button show that nothing will be uploaded.
                case FsoUpdateInformationTrigger.UpdateIsNotNeeded:
                    ModuleFirmwareInfoViewModel.Configure(FsoFirmwareState.UpToDate, type, moduleVersion, moduleFirmwareTitleXPath, string.Empty);
                    PackageFirmwareInfoViewModel.IsVisible = false;
                    CompatibilityInfoViewModel.Configure(StartUploadingIcon.DownArrow, updateIsNotNeededXPath, compatibilityTitleXPath);
                    CompatibilityInfoViewModel.StartButtonEnabled = false;
                    break;
                // The module is shown as current, but with the package hidden, the invalid arrow
                // and the start button disabled, so no upload can begin.
                case FsoUpdateInformationTrigger.NotCompatible:
                    ModuleFirmwareInfoViewModel.Configure(FsoFirmwareState.Current, type, moduleVersion, moduleFirmwareTitleXPath, string.Empty);
                    PackageFirmwareInfoViewModel.IsVisible = false;
                    CompatibilityInfoViewModel.Configure(StartUploadingIcon.RightInvalidArrow, notCompatibleXPath, compatibilityTitleXPath);
                    CompatibilityInfoViewModel.StartButtonEnabled = false;
                    break;
            }
        }
    }
}
