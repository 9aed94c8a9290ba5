// The shortest host of the FirmwareManager module: the stand-ins of stubs/ in a container, one connected
// in-memory drive, the module started, and a main window whose menu runs what the module added.
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Windows;
using Core.CustomWizard.Interfaces;
using Core.CustomWizard.Models;
using Core.Fb14Reporting.Interfaces;
using Core.Interfaces;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.Lib.SerialPorts;
using Core.Modules.DriveNavigation;
using Core.Modules.DrivesInstalledBase.Interfaces;
using Core.Properties;
using FirmwareManager;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;

namespace FirmwareManagerHost
{
    internal static class Program
    {
        /// <summary>Arguments "key=value" set the configuration settings, where the FSO update reads its keys.</summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The application ends when the main window closes, which lets app.Run return so the
            // disposal at the end runs.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var server = new Server();
            // One in-memory drive on channel 0, node 1, with the properties and serial number set
            // below; it also becomes the active drive.
            var drive = server.Add(new Drive { Name = "Drive 1", Channel = 0, DriveNode = 1 });
            drive.DriveProperties.ChannelAddress = "COM3";
            drive.DriveProperties.Kind = "DEMO";
            drive.DriveProperties.ControlBoardType = "ZCU-12";
            drive.DriveProperties.SystemSoftwareVersion = "DEMOFW 1.0.0.0";
            drive.DeviceInfo[DevInfoCode.SerialNumber] = "0001";
            var ports = new SerialPortProvider();
            // The port list holds the same name as the drive's channel address set above.
            ports.Ports.Add(new ComPort("COM3"));
            var driveService = new DriveService(server) { ActiveDrive = drive };
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FirmwareManagerHost");
            var settings = new ConfigurationSettingsProvider();
            // Only arguments with '=' after at least one character are used; the key is the text
            // before the first '=' and the value is all after it, so "a=b=c" sets key "a" to
            // "b=c", while "=x" and "flag" are skipped.
            foreach (var arg in args.Where(x => x.IndexOf('=') > 0))
            {
                settings[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
            }

            var menuBar = new MenuBar();
            var c = new UnityContainer();
            // Every stand-in of stubs/ serves the contract named after it; shared state is registered once below.
            foreach (var type in typeof(Drive).Assembly.GetExportedTypes().Concat(typeof(CoreSettings).Assembly.GetExportedTypes()).Where(x => x.IsClass && !x.IsAbstract))
            {
                // For a class such as Server only an interface named IServer is taken; classes
                // without such an interface are not registered.
                foreach (var contract in type.GetInterfaces().Where(x => x.Name == "I" + type.Name))
                {
                    global::Unity.UnityContainerExtensions.RegisterType(c, contract, type);
                }
            }

            // These instances come after the scan, and in Unity a later registration of the same
            // contract replaces the earlier mapping, so these shared objects take the place of the
            // scanned types.
            c.RegisterInstance<IEventAggregator>(new EventAggregator());
            c.RegisterInstance(new LocalizationProvider());
            // Resolving the instance just registered makes both contracts give the same provider
            // object.
            c.RegisterInstance<ILocalizationProvider>(c.Resolve<LocalizationProvider>());
            c.RegisterInstance<ICustomLogger>(new Logger());
            c.RegisterInstance(server);
            c.RegisterInstance<IServer>(server);
            c.RegisterInstance<IDriveService>(driveService);
            c.RegisterInstance<IActiveDriveService>(driveService);
            c.RegisterInstance(ports);
            c.RegisterInstance<ISerialPortProvider>(ports);
            c.RegisterInstance<IDriveNavigationManager>(new DriveNavigationManager(server));
            c.RegisterInstance<IApplicationFoldersProvider>(new ApplicationFoldersProvider { ComposerDocuments = Path.Combine(folder, "Documents"), ComposerCommonApplicationData = Path.Combine(folder, "Data") });
            // The template file name set here is also the file name of the wizard configuration
            // added below.
            var coreSettings = new CoreSettings { FirmwareUpdateTemplateFileName = "FirmwareUpdate.xml" };
            c.RegisterInstance<ICoreSettings>(coreSettings);
            // The service-report service: reachable by connection, its report receivers not, so reports are saved offline.
            var templates = new WizardConfigurationReader();
            templates.Configurations.Add(new WizardConfiguration
            {
                FileName = coreSettings.FirmwareUpdateTemplateFileName,
                Language = c.Resolve<ILocalizationProvider>().Language,
                Components = { new WizardComponentConfiguration { ControlType = WizardControlTypes.ComboBox, Caption = "Service event" } }
            });
            c.RegisterInstance<IWizardConfigurationReader>(templates);
            // The template is the single configuration added just above.
            c.RegisterInstance<IFirmwareUpdateWizardConfigurationProvider>(new FirmwareUpdateWizardConfigurationProvider { Template = templates.Configurations[0] });
            c.RegisterInstance<IInternetConnectionValidator>(new InternetConnectionValidator { Connected = true });
            c.RegisterInstance<IDibDriveStructureProvider>(new DibDriveStructureProvider());
            c.RegisterInstance<IServiceEventDibSender>(new ServiceEventDibSender());
            c.RegisterInstance<IFirmwareUpdateSender>(new FirmwareUpdateSender());
            c.RegisterInstance<IOfflineReportsProvider>(new OfflineReportsProvider());
            c.RegisterInstance<IConfigurationSettingsProvider>(settings);
            c.RegisterInstance<IMenuBar>(menuBar);
            // One window activator serves the whole container, while the file system gets a new
            // instance on each resolve.
            c.RegisterType<IWindowActivator, WindowActivator>(new ContainerControlledLifetimeManager());
            c.RegisterType<IFileSystem, FileSystem>();

            // Shown first: it owns the module's windows and message boxes.
            var window = new MainWindow(driveService);
            app.MainWindow = window;
            window.Show();
            // Resolved after every registration, so all the registrations above are in place when
            // the module's dependencies are built.
            var module = c.Resolve<FirmwareManagerModule>();
            module.Initialize();
            // Closing is cancelled while the module reports that it cannot close.
            window.Closing += (s, e) => e.Cancel = !module.CanClose();
            window.ShowMenu(menuBar, c.Resolve<ILocalizationProvider>());
            // Blocks until the main window closes; only then are the module and the container
            // disposed, in that order.
            app.Run();
            module.Dispose();
            c.Dispose();
        }
    }
}
