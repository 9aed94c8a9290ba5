/*
 * Registers the FSO firmware update's services, view models and work handlers in the Unity
 * container when the Prism bootstrapper extension initializes. Classes such as FsoFileWriter and
 * FsoUpdateModel then receive their constructor dependencies by interface. RegisterType is called
 * without a lifetime manager, so Unity creates a new instance on each resolve. The three work
 * handlers share IWorkHandler and are told apart only by their registration names.
 */
using Core.Lib.Constraints.Services;
using Core.Lib.Events;
using Core.Lib.Injection;
using Core.Lib.Interface;
using Core.Lib.Provider;
using Core.Lib.Streams;
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using System.Resources;

namespace FirmwareManager.FSO
{
    public class FsoFirmwareLoaderBootstrapperExtension : UnityBootstrapperExtension
    {
        protected override void Initialize()
        {
            // The base initialization runs first, before the FSO types are added.
            base.Initialize();

            Container.RegisterType<IFsoFirmwareLoaderLauncher, FsoFirmwareLoaderLauncher>();
            Container.RegisterType<IFsoDataReadingProgressViewModelProvider, FsoDataReadingProgressViewModelProvider>();

            Container.RegisterType<IBulletPointListViewModel, BulletPointListViewModel>();

            Container.RegisterType<IFsoReadingInformationViewModel, FsoReadingInformationViewModel>();
            Container.RegisterType<IFsoUploadingProcessViewModel, FsoUploadingProcessViewModel>();
            Container.RegisterType<IFsoFirmwareUploadSummaryViewModel, FsoFirmwareUploadSummaryViewModel>();
            Container.RegisterType<IFsoUpdateInformationViewModel, FsoUpdateInformationViewModel>();

            // These are the model, package reading and version parsing services that the view
            // models and work handlers depend on.
            Container.RegisterType<IFsoUpdateModel, FsoUpdateModel>();
            Container.RegisterType<IFsoPackageReader, FsoPackageReader>();
            Container.RegisterType<IFlashScriptMapper, FlashScriptMapper>();
            Container.RegisterType<IFsoUpdatePackagePathProvider, FsoUpdatePackagePathProvider>();

            Container.RegisterType<IFsoFirmwareVersionProvider, FsoFirmwareVersionProvider>();
            Container.RegisterType<IFsoVersionInformationFileParser, FsoVersionInformationFileParser>();
            Container.RegisterType<IFsoModuleTypeDeducer, FsoModuleTypeDeducer>();
            // The fixed upload constants and the progress updater are resolved into the file
            // reader and writer through their base constructor.
            Container.RegisterType<IFsoFirmwareUploaderConstraints, FsoFirmwareUploaderConstraints>();
            Container.RegisterType<IFsoUpdateCompatibilityProvider, FsoUpdateCompatibilityProvider>();
            Container.RegisterType<IFsoFirmwareUploaderProgressUpdater, FsoFirmwareUploaderProgressUpdater>();
            Container.RegisterType<IFsoFileWriter, FsoFileWriter>();
            Container.RegisterType<IFsoFileReader, FsoFileReader>();
            Container.RegisterType<IFsoFirmwareUploadVerifier, FsoFirmwareUploadVerifier>();
            Container.RegisterType<IFsoDiagnoseEventProvider, FsoDiagnoseEventProvider>();

            Container.RegisterType<IFsoFirmwareInfoViewModel, FsoFirmwareInfoViewModel>();
            Container.RegisterType<IDeterminateProgressViewModelProvider, DeterminateProgressViewModelProvider>();

            // The step provider and the shared work handler context are the state that the named
            // work handlers below operate on.
            Container.RegisterType<IFsoWorkHandlerStepProvider, FsoWorkHandlerStepProvider>();
            Container.RegisterType<IFsoWorkHandlerContext, FsoWorkHandlerContext>();

            Container.RegisterType<IFsoCompatibilityInfoViewModel, FsoCompatibilityInfoViewModel>();

            Container.RegisterType<IFsoUpdateDriveSelector, FsoUpdateDriveSelector>();
            Container.RegisterType<IFsoLowestSupportedDriveFirmwareVersions, FsoLowestSupportedDriveFirmwareVersions>();

            // Named as the providers resolve them.
            Container.RegisterType<IWorkHandler, FsoDataReadingWorkHandler>("FsoDataReadingWorkHandler");
            // Each name must match the string used when the handler is resolved; registering a
            // second handler under an existing name would replace that mapping.
            Container.RegisterType<IWorkHandler, FsoFirmwareUploaderWorkHandler>("FsoFirmwareUploaderWorkHandler");
            Container.RegisterType<IWorkHandler, FsoVerifierWorkHandler>("FsoVerifierWorkHandler");
        }
    }
}
