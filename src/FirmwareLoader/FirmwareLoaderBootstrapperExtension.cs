/*
 * Registers the firmware loader's interfaces with the Unity container after the base extension has
 * initialized. The mappings cover the launcher and the drive and serial device containers, package
 * selection and its detail, compatibility and metadata view models, the drive and serial device
 * upload processes with the serial device state machine, and the summary view model with its text
 * provider. No lifetime manager is given, so Unity's default transient lifetime applies to each
 * mapping.
 */
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// Maps every firmware loader interface to its class; each resolve gives a new instance, so
    /// every loader window gets its own parts.
    /// </summary>
    public class FirmwareLoaderBootstrapperExtension : UnityBootstrapperExtension
    {
        protected override void Initialize()
        {
            base.Initialize();

            Container.RegisterType<IFirmwareLoaderLauncher, FirmwareLoaderLauncher>();
            Container.RegisterType<IDriveContainer, DriveContainer>();
            Container.RegisterType<ISerialDeviceContainer, SerialDeviceContainer>();

            Container.RegisterType<IPackageSelectorViewModel, PackageSelectorViewModel>();
            Container.RegisterType<IPackageSelectorModel, PackageSelectorModel>();
            Container.RegisterType<IPackageFileSelectorViewModel, PackageFileSelectorViewModel>();
            Container.RegisterType<IPackageDetailsViewModel, PackageDetailsViewModel>();
            Container.RegisterType<IPackageSoftwareSetsViewModel, PackageSoftwareSetsViewModel>();
            Container.RegisterType<ICompatibilityInfoViewModel, CompatibilityInfoViewModel>();
            Container.RegisterType<IDeviceDetailsViewModel, DeviceDetailsViewModel>();
            Container.RegisterType<IFirmwareMetadataViewModel, FirmwareMetadataViewModel>();

            Container.RegisterType<IDriveUploadingProcessViewModel, DriveUploadingProcessViewModel>();
            Container.RegisterType<ISerialDeviceUploadingProcessViewModel, SerialDeviceUploadingProcessViewModel>();
            Container.RegisterType<ISerialDeviceUploadingStateMachine, SerialDeviceUploadingStateMachine>();

            Container.RegisterType<ISummaryViewModel, SummaryViewModel>();
            Container.RegisterType<ISummaryTextsProvider, SummaryTextsProvider>();
        }
    }
}
