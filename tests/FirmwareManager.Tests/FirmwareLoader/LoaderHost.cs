using System.IO;

namespace FirmwareManager.Tests.FirmwareLoader
{
    internal static class LoaderHost
    {
        /// <summary>Writes a package for drive type DEMO with the default set 1 and set 2.</summary>
        public static string WritePackage(this TestHost host, string name, string version)
        {
            var path = Path.Combine(host.Folder, name + version + ".lp");
            File.WriteAllLines(path, new[] { "Name=" + name, "Version=" + version, "DriveTypes=DEMO", "SoftwareSet=1;Standard;default", "SoftwareSet=2;Crane" });
            return path;
        }
    }
}
