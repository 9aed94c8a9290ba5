/*
 * Extends the test host with an FSO-12 module on the fake drive, the FSO settings, short uploader
 * waits and an encrypted FSO update package. Each zip entry is encrypted with the content key, and
 * the whole zip with the secret key. The package is written to the FsoFirmwareUpdate folder under
 * the common application data path. Vers builds the version file layout that both the drive file
 * and the package entry use.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Core.Interfaces;
using Core.Lib.Files.Zip;
using Core.Lib.Interface;
using Core.Lib.Streams;
using Core.Lib.ViewModel;
using Core.Safety;
using FirmwareManager.FSO;
using Microsoft.Practices.Unity;

namespace FirmwareManager.Tests.Fso
{
    /// <summary>
    /// The test host with an FSO-12 module on its drive, the FSO registrations and an update package
    /// whose entries, and the package itself, are encrypted with the keys of the settings.
    /// </summary>
    internal static class FsoTestHost
    {
        public const string Fso12PartNumber = "3AXD50000012090";
        public const uint V1 = 0x01000000;
        public const uint V1_1 = 0x01010000;
        /// <summary>
        /// Maps each component to its entry in the package. Names mix upper and lower case, and
        /// each line ends with CRLF.
        /// </summary>
        public const string FlashScript = "set cpu1.DATA=c1.bin\r\nset CPU2.data=c2.bin\r\nset FPGA.data=fpga.bin\r\nset DYN.data=dyn.dat\r\nset VERS.data=vers.dat\r\n";

        public static readonly byte[] Cpu1 = { 1, 1, 1 };
        public static readonly byte[] Cpu2 = { 2, 2 };
        public static readonly byte[] Fpga = { 3 };
        public static readonly byte[] Dyn = { 4, 4, 4, 4 };

        /// <summary>Puts the module (version, FSO_DYN.dat, drive firmware 2.3) on the drive and sets the FSO settings.</summary>
        public static Server AddFso(this TestHost host, uint moduleVersion, string partNumber = Fso12PartNumber)
        {
            host.Drive.SafetyPassword = "fso-password";
            // 0x02030000 is drive firmware 2.3, which equals the lowest supported version below,
            // so a read succeeds by default.
            host.Drive.Values["Par.7.5"] = 0x02030000u;
            host.Drive.Files[FsoFileNames.FSOVERS] = Vers(partNumber, moduleVersion);
            host.Drive.Files[FsoFileNames.FSODYN] = Dyn;
            // The content key and secret key must match those used by WritePackage, or the reader
            // cannot decrypt the package.
            host.ConfigurationSettings["FsoContentKey"] = "content-key";
            host.ConfigurationSettings["FsoSecretKey"] = "secret-key";
            host.ConfigurationSettings["FsoPassword"] = "fso-password";
            host.ConfigurationSettings["FsoLowestSupportedDriveFirmwareVersion.Fso12"] = "2.3";
            // Replaces the uploader constraints with ShortConstraints, so FSO waits take
            // milliseconds.
            host.Container.RegisterInstance<IFsoFirmwareUploaderConstraints>(new ShortConstraints());
            return host.Server;
        }

        /// <summary>Writes the FSO-12 package where the path provider looks for it.</summary>
        public static string WritePackage(this TestHost host, uint version, string flashScript = FlashScript)
        {
            var zip = new MemoryStream();
            // leaveOpen is true so that zip can still be read after the archive is disposed.
            // Disposing first writes the zip's central directory.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // Entries go under "package/" and each is encrypted separately before the whole
                // zip is encrypted again.
                foreach (var (name, content) in new[] { ("flash.cmd", Encoding.ASCII.GetBytes(flashScript)), ("c1.bin", Cpu1), ("c2.bin", Cpu2), ("fpga.bin", Fpga), ("dyn.dat", Dyn), ("vers.dat", Vers(Fso12PartNumber, version)) })
                {
                    using var entry = archive.CreateEntry("package/" + name).Open();
                    var protectedContent = Protect(content, "content-key");
                    entry.Write(protectedContent, 0, protectedContent.Length);
                }
            }

            var folder = Path.Combine(host.Folders.ComposerCommonApplicationData, "FsoFirmwareUpdate");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "FSO-12 Update Package.dat");
            File.WriteAllBytes(path, Protect(zip.ToArray(), "secret-key"));
            return path;
        }

        public static byte[] Vers(string partNumber, uint version)
        {
            // 38 bytes: the ASCII part number starts at offset 4, and the version takes bytes 0x1E
            // to 0x21 in the machine's byte order. The other bytes are zero.
            var bytes = new byte[38];
            Encoding.ASCII.GetBytes(partNumber).CopyTo(bytes, 4);
            BitConverter.GetBytes(version).CopyTo(bytes, 0x1E);
            return bytes;
        }

        public static IUiDriveContainer DriveContainer(this TestHost host)
        {
            // A UI container attached to the fake drive's channel and node, as the update and
            // information models expect.
            var container = new UiDriveContainer(host.DriveService);
            container.AttachToDrive(host.Drive.Channel, host.Drive.DriveNode);
            return container;
        }

        /// <summary>
        /// Encrypt's result is read as a MemoryStream, whose bytes become the protected content.
        /// </summary>
        private static byte[] Protect(byte[] content, string key) => ((MemoryStream)new StreamProtection().Encrypt(new MemoryStream(content), key)).ToArray();

        /// <summary>The real waits last minutes; these keep the same steps in milliseconds.</summary>
        private class ShortConstraints : IFsoFirmwareUploaderConstraints
        {
            public int AuthorizationTimeout => 1;

            public int AuthorizationTrialsAfterFSOReset => 3;

            public int CheckConnectionTimeout => 1;

            public string DriveName => "&1";

            public int FileType => 2;

            public int FsoVersWriteTrialsCount => 1;

            public int MaxMessagesCount => 100;

            public int ReadingDynDatEstimatedTimeInMs => 20;

            public int ResetTrialsCount => 3;

            public int TimeoutAfterFsoReset => 20;

            public int WaitForFsoUpdateInMs => 10;

            public int WaitTimeoutAfterResetFsoFail => 1;

            public int WaitTimeoutWhenWriteToFsoFail => 1;

            public int WriteTrialsCount => 2;
        }
    }
}
