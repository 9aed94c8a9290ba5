/*
 * Runs backup and restore progress view models against the test host's simulated drive, from start
 * to finish. Parameters set on host.Drive are backed up into a zip at the path held by the backup
 * file-name provider, then read back or restored from that path. Each test drives a view model
 * through TestHost.Run and checks the ProgressState it returns, then checks the files or drive
 * parameters the work left behind.
 */
using System.IO;
using System.IO.Compression;
using Core.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using Microsoft.Practices.Unity;
using Xunit;

namespace FirmwareManager.Tests.Common
{
    public class BackupAndRestoreTests
    {
        [Fact]
        public void BackupWritesTheDriveParametersIntoAZipAtTheProvidersPath()
        {
            using var host = new TestHost();
            host.Drive.Parameters["Par.1.1"] = "50";
            host.Drive.Parameters["Par.99.4"] = "400";
            var names = host.Resolve<IBackupFileNameProvider>();
            // The path is fixed from the drive before the view model is built, so the zip opened
            // below is the one the backup wrote.
            names.SetDefaultPath(host.Drive);

            var progress = host.Resolve<IDeterminateProgressViewModelProvider>().GetBackupProgressViewModel(host.Drive, names);

            Assert.Equal(ProgressState.Success, TestHost.Run(progress));
            Assert.True(progress.IsWorkCompleted);
            Assert.Equal(100, progress.CurrentProgress);
            using var zip = ZipFile.OpenRead(names.Path);
            using var reader = new StreamReader(zip.Entries[0].Open());
            // The expected text is written with CRLF and then turned into the platform's newline,
            // so the comparison holds whichever line ending the writer emits.
            Assert.Equal("Par.1.1=50\r\nPar.99.4=400\r\n".Replace("\r\n", System.Environment.NewLine), reader.ReadToEnd());
        }

        [Fact]
        public void BackupOfADriveThatIsGoneFails()
        {
            using var host = new TestHost();
            var names = host.Resolve<IBackupFileNameProvider>();
            // The drive is marked disconnected before the view model exists, so the run is
            // expected to fail and to leave no file at the provider's path.
            host.Drive.IsConnected = false;

            var progress = host.Resolve<IDeterminateProgressViewModelProvider>().GetBackupProgressViewModel(host.Drive, names);

            Assert.Equal(ProgressState.Failed, TestHost.Run(progress));
            Assert.False(File.Exists(names.Path));
        }

        [Fact]
        public void RestorePutsTheBackedUpParametersBackOnTheDrive()
        {
            using var host = new TestHost();
            host.Drive.Parameters["Par.1.1"] = "50";
            var names = host.Resolve<IBackupFileNameProvider>();
            // This backup run's result is not asserted here; the run only produces the file the
            // restore reads. Setting Par.1.1 to "0" afterwards makes the restore visible: it must
            // bring the value back to "50".
            TestHost.Run(host.Resolve<IDeterminateProgressViewModelProvider>().GetBackupProgressViewModel(host.Drive, names));
            host.Drive.Parameters["Par.1.1"] = "0";

            var progress = host.Resolve<IDeterminateProgressViewModelProvider>().GetRestoreBackupProgressViewModel(host.Drive, names.Path);

            Assert.Equal(ProgressState.Success, TestHost.Run(progress));
            Assert.Equal("50", host.Drive.Parameters["Par.1.1"]);
        }
    }
}
