/*
 * Runs firmware upload progress view models against the fake drive and the recorded uploads of the
 * test host, and checks what was loaded and on which port. Drive uploads load the chosen software
 * set on the drive's port and node and leave the drive connected. A disconnected drive or an
 * unreachable port fails without loading anything. A serial upload by port uses node 0, stores the
 * port number in the settings, and only warns when the handler is given an invalid port.
 */
using Core.Common;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UnicosLoader.PackageReaders;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using FirmwareManager.FirmwareUpload;
using FirmwareManager.Tests.FirmwareLoader;
using Microsoft.Practices.Unity;
using Xunit;

namespace FirmwareManager.Tests.FirmwareUpload
{
    public class UploadTests
    {
        /// <summary>
        /// Reads a written FWA package back through the LP reader, so the input holds real software
        /// set info from the package file.
        /// </summary>
        private static FirmwareUploadInput Input(TestHost host)
        {
            var path = host.WritePackage("FWA", "3.1.0.0");
            return new FirmwareUploadInput(new LpPackageReader().ReadPackageInfo(path), path);
        }

        [Fact]
        public void DriveUploadLoadsTheChosenSetOnTheDrivesPortAndReconnects()
        {
            using var host = new TestHost();
            var input = Input(host);
            // Chooses set 2 rather than the default set 1, to show that the chosen set reaches the
            // loader.
            input.SelectedSoftwareSet = input.PackageInfo.SoftwareSets[1];

            var progress = host.Resolve<IDeterminateProgressViewModelProvider>().GetFirmwareUploadProgressViewModel(host.Drive, input, "header", "inProgress", 1);

            Assert.Equal(ProgressState.Success, TestHost.Run(progress));
            var loaded = Assert.Single(host.Uploads.Loaded);
            // The drive's node 1 and port COM3 are used, with software set number 2 from the
            // choice above.
            Assert.Equal((input.Path, 1, "COM3", 2), (loaded.PackagePath, loaded.Node, loaded.Port.Name, loaded.SoftwareSetNumber));
            Assert.True(((FirmwareUploadResult)progress.HandlerResultValue).Success);
            Assert.True(host.Drive.IsConnected);
        }

        [Fact]
        public void DriveUploadFailsForADisconnectedDriveAndForADeviceThatRefusesTheLoad()
        {
            using var host = new TestHost();
            var input = Input(host);
            var provider = host.Resolve<IDeterminateProgressViewModelProvider>();
            // Fails before any load is attempted.
            host.Drive.IsConnected = false;

            Assert.Equal(ProgressState.Failed, TestHost.Run(provider.GetFirmwareUploadProgressViewModel(host.Drive, input, "header", "inProgress", 1)));

            host.Drive.IsConnected = true;
            // The drive is connected but its port refuses the load. The result reports failure,
            // and no load is recorded by either attempt.
            host.Uploads.UnreachablePorts.Add(new ComPort("COM3"));
            var refused = provider.GetFirmwareUploadProgressViewModel(host.Drive, input, "header", "inProgress", 1);
            Assert.Equal(ProgressState.Failed, TestHost.Run(refused));
            Assert.False(((FirmwareUploadResult)refused.HandlerResultValue).Success);
            Assert.Empty(host.Uploads.Loaded);
        }

        [Fact]
        public void SerialUploadLoadsNodeZeroOnThePortAndWarnsOfAnInvalidPort()
        {
            using var host = new TestHost();
            // The serial upload path is taken with the program set to Adm.
            host.GlobalInfo.Program = ProgramType.Adm;
            var input = Input(host);

            var progress = host.Resolve<IDeterminateProgressViewModelProvider>().GetFirmwareUploadProgressViewModel(new ComPort("COM3"), input, "header", "inProgress", 1);

            Assert.Equal(ProgressState.Success, TestHost.Run(progress));
            var loaded = Assert.Single(host.Uploads.Loaded);
            // With no choice made, the upload uses set 1, which WritePackage marks as default.
            Assert.Equal((0, "COM3", 1), (loaded.Node, loaded.Port.Name, loaded.SoftwareSetNumber));
            // Only the number of "COM3" is stored in the serial port setting.
            Assert.Equal("3", host.Settings.SerialComPort);

            // Resolves the named handler directly so that a non-COM port can be passed. The count
            // of loads stays at one, so the handler warns without loading.
            var handler = host.Container.Resolve<IWorkHandler>("SerialDeviceUploadWorkHandler",
                new ParameterOverride("targetPort", new ComPort("USB1")),
                new ParameterOverride("firmwareInfo", input),
                new ParameterOverride("breakWhenUploadFailed", true),
                new ParameterOverride("inProgressMessageXPath", "inProgress"));
            Assert.Equal(ProgressState.Warning, handler.DoWork().Status);
            Assert.Single(host.Uploads.Loaded);
        }
    }
}
