/*
 * Builds a Unity container for the tests and registers the host services in it. Those services
 * include one drive, Drive1, on channel 0, node 1 and address COM3, plus a matching COM3 port.
 * FirmwareManagerModule is then constructed on that container so its extensions add the module's
 * registrations. The document and application data folders point into a fresh temporary folder,
 * and Dispose deletes that folder after disposing the container. Tests get services through
 * Resolve and run progress view models through the static Run, which starts the work and polls
 * until the state is Success, Failed or Canceled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using Core.Backup;
using Core.Common;
using Core.Interfaces;
using Core.Lib.Files.Zip;
using Core.Lib.Streams;
using Core.Lib.ViewModel;
using Core.Safety;
using Core.Lib.Files;
using Core.Lib.SwCompatibility.Interfaces;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.Lib.OperatingSystem;
using Core.Lib.SerialPorts;
using Core.Lib.Threading;
using Core.Lib.UnicosLoader.Managers;
using Core.Lib.UnicosLoader.PackageReaders;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Modules.DriveNavigation;
using Core.Properties;
using Core.Providers;
using Core.Utils.Interfaces;
using FirmwareManager.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;

namespace FirmwareManager.Tests
{
    /// <summary>
    /// A container with the host stand-ins registered, one drive on COM3 and a temporary folder
    /// for the host's documents and application data.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public TestHost()
        {
            // A GUID in N form adds 32 hex digits without hyphens, giving each host its own folder
            // so no two tests share files.
            this.Folder = Path.Combine(Path.GetTempPath(), "fwm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            // Property initializers, including those of Server and Container, run before this
            // body, so both are ready here; the value Server.Add returns becomes Drive.
            this.Drive = this.Server.Add(new Drive { Name = "Drive1", Channel = 0, DriveNode = 1 });
            // The drive's channel address and the registered serial port both use COM3.
            this.Drive.DriveProperties.ChannelAddress = "COM3";
            this.Ports.Ports.Add(new ComPort("COM3"));
            this.Folders.ComposerDocuments = Path.Combine(this.Folder, "Documents");
            this.Folders.ComposerCommonApplicationData = Path.Combine(this.Folder, "Data");

            var c = this.Container;
            c.RegisterInstance<IEventAggregator>(new EventAggregator());
            c.RegisterInstance<LocalizationProvider>(new LocalizationProvider());
            // The interface is registered with the same instance as the class, so either key
            // resolves to one provider.
            c.RegisterInstance<ILocalizationProvider>(c.Resolve<LocalizationProvider>());
            c.RegisterInstance<ICustomLogger>(this.Logger);
            c.RegisterInstance<IServer>(this.Server);
            // DriveService is created on first access and then cached, so this registration, the
            // IActiveDriveService one below and the module's arguments all get the same object.
            c.RegisterInstance<IDriveService>(this.DriveService);
            c.RegisterInstance<ISerialPortProvider>(this.Ports);
            c.RegisterInstance<ISerialPortDeviceScanner>(new SerialPortDeviceScanner(this.Ports));
            c.RegisterInstance<IDriveNavigationManager>(this.Navigation);
            c.RegisterInstance<IApplicationFoldersProvider>(this.Folders);
            c.RegisterInstance<IUnicosLoadingPackageUploaderFactory>(this.Uploads);
            c.RegisterInstance<ICoreSettings>(this.Settings);
            c.RegisterInstance<IGlobalInfo>(this.GlobalInfo);
            c.RegisterType<IFileSystem, FileSystem>();
            c.RegisterType<IFileNameGenerator, FileNameGenerator>();
            c.RegisterType<IFolderManager, FolderManager>();
            c.RegisterType<IBackupCreator, BackupCreator>();
            c.RegisterType<ISystemStateManager, SystemStateManager>();
            c.RegisterType<IDispatcherProxy, DispatcherProxy>();
            c.RegisterType<IDialogTypeDeducer, DialogTypeDeducer>();
            c.RegisterType<IActionWithProgressProvider, ActionWithProgressProvider>();
            c.RegisterType<IPackageReaderSelector, PackageReaderSelector>();
            c.RegisterType<IControlBoardAndUnitNameConverter, ControlBoardAndUnitNameConverter>();

            c.RegisterType<ISwVersionParser, SwVersionParser>();
            c.RegisterInstance<IDriveFileSystem>(new DriveFileSystem(this.Server));
            c.RegisterType<IUiDriveContainer, UiDriveContainer>();
            c.RegisterInstance<IConfigurationSettingsProvider>(this.ConfigurationSettings);
            c.RegisterType<ISafetyAuthorizer, SafetyAuthorizer>();
            c.RegisterType<IStreamConverter, StreamConverter>();
            c.RegisterType<IStreamProtection, StreamProtection>();
            c.RegisterType<ICompressor, Compressor>();

            c.RegisterInstance<IActiveDriveService>(this.DriveService);

            // The module's constructor fills the container through its extensions; it keeps the
            // message window service, the menu bar and the window services, which are WPF.
            this.Module = new FirmwareManagerModule(c, c.Resolve<ILocalizationProvider>(), null, null, null, this.Logger, this.DriveService, this.DriveService, this.GlobalInfo, c.Resolve<IEventAggregator>(), null, null, null);
        }

        /// <summary>
        /// Set up at construction; the constructor body registers into it before building the
        /// module.
        /// </summary>
        public UnityContainer Container { get; } = new UnityContainer();

        public FirmwareManagerModule Module { get; }

        public string Folder { get; }

        public Drive Drive { get; }

        public Server Server { get; } = new Server();

        /// <summary>
        /// Created from Server on first use and kept in driveService, so every later access returns
        /// that instance.
        /// </summary>
        public DriveService DriveService => this.driveService ?? (this.driveService = new DriveService(this.Server));

        /// <summary>
        /// Follows the same pattern; the first read is the registration in the constructor.
        /// </summary>
        public DriveNavigationManager Navigation => this.navigation ?? (this.navigation = new DriveNavigationManager(this.Server));

        public SerialPortProvider Ports { get; } = new SerialPortProvider();

        public ApplicationFoldersProvider Folders { get; } = new ApplicationFoldersProvider();

        public UnicosLoadingPackageUploaderFactory Uploads { get; } = new UnicosLoadingPackageUploaderFactory();

        public CoreSettings Settings { get; } = new CoreSettings();

        public ConfigurationSettingsProvider ConfigurationSettings { get; } = new ConfigurationSettingsProvider();

        public GlobalInfo GlobalInfo { get; } = new GlobalInfo();

        public Logger Logger { get; } = new Logger();

        private DriveService driveService;
        private DriveNavigationManager navigation;

        public T Resolve<T>() => this.Container.Resolve<T>();

        /// <summary>
        /// Starts the work and waits for the settled state. The worker's progress and completion are
        /// delivered in the order they were raised, as the UI dispatcher delivers them; a pool thread
        /// each could let a late progress report overwrite the final one.
        /// </summary>
        public static ProgressState Run(IDeterminateProgressViewModel viewModel)
        {
            // The current context is saved so the test thread can be given it back afterwards.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InOrderContext());
            try
            {
                // Only StartWork runs under InOrderContext; work that captures the current context
                // at this point posts its callbacks there, where they run at once and in order.
                viewModel.StartWork();
            }
            finally
            {
                // Restoring in finally means a throwing StartWork still leaves the test thread
                // with its previous context.
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 30 seconds. On timeout the current, unsettled state is
            // returned, which no settled-state assertion accepts.
            while (!(viewModel.ProgressState is ProgressState.Success or ProgressState.Failed or ProgressState.Canceled) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(10);
            }

            return viewModel.ProgressState;
        }

        public void Dispose()
        {
            // The container is disposed first; then the folder, with its Documents and Data trees
            // and the store file, is deleted recursively.
            this.Container.Dispose();
            Directory.Delete(this.Folder, true);
        }

        /// <summary>Runs each posted callback at once, on the posting thread.</summary>
        private sealed class InOrderContext : SynchronizationContext
        {
            /// <summary>
            /// Because the callback runs synchronously, each report has finished before Post
            /// returns and the next one is raised.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }
    }
}
