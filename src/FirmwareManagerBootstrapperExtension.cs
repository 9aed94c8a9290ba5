/*
 * Sets up the firmware manager's services in the Unity container when the Prism bootstrapper
 * extension initializes. Most interfaces map to one concrete type with Unity's default transient
 * lifetime, so each resolve builds a new instance. The failure register is held as one shared
 * instance instead. Database initializer factories and work handlers are registered under string
 * names, so callers must resolve them by those exact names. Two more container extensions are
 * added last.
 */
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using FirmwareManager.DriveRecoveryUserInterface.Providers;
using FirmwareManager.FirmwareLoader;
using FirmwareManager.FirmwareUpload;
using FirmwareManager.FSO;
using FirmwareManager.FaultFixingUserInterface.Providers;
using FirmwareManager.FaultFixingUserInterface.ViewModels;
using FirmwareManager.SwCompatibility;
using FirmwareManager.SwCompatibility.Interfaces;
using FirmwareManager.SwCompatibility.Managers;
using FirmwareManager.SwCompatibility.Managers.Initializers;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace FirmwareManager
{
    public class FirmwareManagerBootstrapperExtension: UnityBootstrapperExtension
    {
        protected override void Initialize()
        {
			// Runs the base extension setup before any registrations are added.
			base.Initialize();

			this.Container.RegisterType<IFirmwareUploader, FirmwareUploader>();
			this.Container.RegisterType<IConnectionManagementTimeouts, ConnectionManagementTimeouts>();
			this.Container.RegisterType<IFirmwareManagerPathProvider, FirmwareManagerPathProvider>();
			this.Container.RegisterType<IFileSelectorViewModel, FileSelectorViewModel>();
			this.Container.RegisterType<ISwCompatibilityDBReader, SwCompatibilityDBReader>();
			this.Container.RegisterType<IDataDirectoryManager, DataDirectoryManager>();
			this.Container.RegisterType<ISwCompatibilityDbContextFactory, SwCompatibilityDbContextFactory>();
			this.Container.RegisterType<ICompatibilityFinder, CompatibilityFinder>();
			// Qualified with Common.Providers to select that namespace's type, since several
			// Providers namespaces are imported.
			this.Container.RegisterType<Common.Providers.IDeterminateProgressViewModelProvider, Common.Providers.DeterminateProgressViewModelProvider>();
			this.Container.RegisterType<IFaultFixingSettingsViewModel, FaultFixingSettingsViewModel>();
			this.Container.RegisterType<IDriveRecoveryProcedureViewModelProvider, DriveRecoveryProcedureViewModelProvider>();
			this.Container.RegisterType<ITaskResultHandler, TaskResultHandler>();
			this.Container.RegisterType<IBackupFileNameProvider, BackupFileNameProvider>();
			// ContainerControlledLifetimeManager keeps one instance for the container's lifetime,
			// so failures recorded by one consumer are seen by every other.
			this.Container.RegisterType<IFaultFixingFailureRegister, FaultFixingFailureRegister>(new ContainerControlledLifetimeManager());

			// The registration name is the enum's text, "CreateIfNotExists". InjectionConstructor
			// passes the strategy value and has Unity resolve the data provider parameter, whose
			// mapping is registered below; that order is fine because resolution happens later.
			this.Container.RegisterType<IDatabaseInitializerFactory<SwCompatibilityDbContext>, SwCompatibilityDatabaseInitializerFactory>(DatabaseInitializationStrategy.CreateIfNotExists.ToString(),
				new InjectionConstructor(DatabaseInitializationStrategy.CreateIfNotExists, typeof(IDbContextDataProvider<SwCompatibilityDbContext>)));

			// Same factory type under the name "DropCreateAlways". There is no unnamed mapping for
			// this interface, so resolving it without a name fails.
			this.Container.RegisterType<IDatabaseInitializerFactory<SwCompatibilityDbContext>, SwCompatibilityDatabaseInitializerFactory>(DatabaseInitializationStrategy.DropCreateAlways.ToString(),
				new InjectionConstructor(DatabaseInitializationStrategy.DropCreateAlways, typeof(IDbContextDataProvider<SwCompatibilityDbContext>)));
			this.Container.RegisterType<IDbContextDataProvider<SwCompatibilityDbContext>, SwCompatibilityDataProvider>();

			// Each handler is named after its class; Unity's ResolveAll returns all of these named
			// registrations.
			this.Container.RegisterType<IWorkHandler, FirmwareUploadWorkHandler>("FirmwareUploadWorkHandler");
			this.Container.RegisterType<IWorkHandler, SerialDeviceUploadWorkHandler>("SerialDeviceUploadWorkHandler");
			this.Container.RegisterType<IWorkHandler, BackupWorkHandler>("BackupWorkHandler");
			this.Container.RegisterType<IWorkHandler, RestoreWorkHandler>("RestoreWorkHandler");
			this.Container.RegisterType<IWorkHandler, InvalidWorkHandler>("InvalidWorkHandler");
			this.Container.RegisterType<IWorkHandler, SafetyBackupWorkHandler>("SafetyBackupWorkHandler");
			this.Container.RegisterType<IFb14FaultChecker, Fb14FaultChecker>();
			this.Container.RegisterType<IFb14SupportPackageProvider, Fb14SupportPackageProvider>();
			this.Container.RegisterType<IFB14DriveExplorer, FB14DriveExplorer>();
			this.Container.RegisterType<IConnectedDrivesExplorer, ConnectedDrivesExplorer>();
			this.Container.RegisterType<IEmailOnFailureViewModel, EmailOnFailureViewModel>();
			this.Container.RegisterType<IFirmwareUpdateReportsService, FirmwareUpdateReportsService>();
			this.Container.RegisterType<IFirmwareUploadDriveSelector, FirmwareUploadDriveSelector>();
			this.Container.RegisterType<ISerialDevicesSelector, SerialDevicesSelector>();


			// Each added extension runs its own initialization now, so any mapping it registers
			// for a type already mapped above replaces that mapping.
			this.Container.AddNewExtension<FirmwareLoaderBootstrapperExtension>();
			this.Container.AddNewExtension<FsoFirmwareLoaderBootstrapperExtension>();
		}
	}
}
