using System.IO;
using Core.Lib.ViewModel;
using FirmwareManager.Common.WorkHandlers;
using FirmwareManager.FirmwareLoader;
using FirmwareManager.FirmwareUpload;
using Microsoft.Practices.Unity;

namespace FirmwareManager.Tests.FirmwareLoader
{
    internal static class LoaderHost
    {
        /// <summary>
        /// Adds the loader's extension and what the module's extension and the host register for
        /// the loader.
        /// </summary>
        public static TestHost WithLoader(this TestHost host)
        {
            var c = host.Container;
            c.RegisterType<IUiDriveContainer, UiDriveContainer>();
            c.RegisterType<IFirmwareUploader, FirmwareUploader>();
            c.RegisterType<IWorkHandler, FirmwareUploadWorkHandler>("FirmwareUploadWorkHandler");
            c.RegisterType<IWorkHandler, SerialDeviceUploadWorkHandler>("SerialDeviceUploadWorkHandler");
            c.AddNewExtension<FirmwareLoaderBootstrapperExtension>();
            return host;
        }

        /// <summary>Writes a package for drive type ACS880 with the default set 1 and set 2.</summary>
        public static string WritePackage(this TestHost host, string name, string version)
        {
            var path = Path.Combine(host.Folder, name + version + ".lp");
            File.WriteAllLines(path, new[] { "Name=" + name, "Version=" + version, "DriveTypes=ACS880", "SoftwareSet=1;Standard;default", "SoftwareSet=2;Crane" });
            return path;
        }
    }
}
