/*
 * Tests the FirmwareManager.Common providers resolved from a TestHost: backup file naming, the
 * folding of task results into a dialog type, FB14 and serial discovery against the ports and
 * devices in host.Ports, and the lookup of an FB14 support package file by board family.
 * SettledProgress is a progress view model that is already finished and stays in a chosen
 * ProgressState, so the task-result handler can be fed results without running any work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Core.Common;
using Core.Lib.SerialPorts;
using Core.Lib.UserControls.MessageWindowServices;
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using Xunit;

namespace FirmwareManager.Tests.Common
{
    public class ProvidersTests
    {
        [Fact]
        public void BackupFileNamesFollowTheDriveAndTheBackupTypeInTheCreatedBackupsFolder()
        {
            using var host = new TestHost();
            var names = host.Resolve<IBackupFileNameProvider>();

            // The first name comes from the drive with the default backup type. Switching to
            // SafetyBackup and passing a null drive must then give a "BackupData_" name with the
            // .dcsafety extension instead.
            names.SetDefaultPath(host.Drive);
            var parametersBackup = names.Path;
            names.BackupType = BackupType.SafetyBackup;
            names.SetDefaultPath(null);

            var folder = Path.Combine(host.Folders.ComposerDocuments, @"FirmwareManager\Backups");
            Assert.True(Directory.Exists(folder));
            // Both paths have their separators turned into '/' so the comparison does not depend
            // on which separator either side uses.
            Assert.Equal(folder.Replace('\\', '/'), Path.GetDirectoryName(parametersBackup).Replace('\\', '/'));
            // The name is the drive name followed by six dash-separated digit groups, the first of
            // four digits, then the parameters-backup extension.
            Assert.Matches(@"^Drive1_\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.dcparamsbak$", Path.GetFileName(parametersBackup));
            Assert.Matches(@"^BackupData_.*\.dcsafety$", Path.GetFileName(names.Path));
        }

        [Fact]
        public void TaskResultsOfFinishedProgressViewModelsGiveTheDialogType()
        {
            using var host = new TestHost();
            var handler = host.Resolve<ITaskResultHandler>();
            // A procedure is opened, one result is appended per task, and FinishProcedure sets
            // DialogTypeDeduced. A lone success gives Info.
            handler.StartProcedure(false);

            handler.AppendTaskResult(new SettledProgress(ProgressState.Success), "Backup");
            handler.FinishProcedure();
            Assert.Equal(DialogType.Info, handler.DialogTypeDeduced);

            // The second procedure has a success and a failure, and must give Error. Results must
            // then hold exactly these two entries in append order, with the name passed to
            // AppendTaskResult kept as Message. So opening a procedure drops the results of the
            // one before.
            handler.StartProcedure(false);
            handler.AppendTaskResult(new SettledProgress(ProgressState.Success), "Backup");
            handler.AppendTaskResult(new SettledProgress(ProgressState.Failed), "Upload");
            handler.FinishProcedure();

            Assert.Equal(DialogType.Error, handler.DialogTypeDeduced);
            Assert.Equal(new[] { TaskResultState.Success, TaskResultState.Failure }, handler.Results.ConvertAll(x => x.TaskResultState).ToArray());
            Assert.Equal("Upload", handler.Results[1].Message);
        }

        [Fact]
        public async Task Fb14DiscoveryDisconnectsTheDrivesAndFindsTheDeviceWithFb14()
        {
            using var host = new TestHost();
            // COM4 is both an available port and the port of the one FB14 device. The COM3 device
            // has no FB14. Discovery must return that exact COM4 instance and leave host.Drive
            // disconnected.
            host.Ports.Ports.Add(new ComPort("COM4"));
            var device = new SerialPortDevice { Port = new ComPort("COM4"), ControlBoardType = "ZCU-12" };
            host.Ports.DevicesWithFb14.Add(device);
            host.Ports.Devices.Add(new SerialPortDevice { Port = new ComPort("COM3") });

            var found = await host.Resolve<IFB14DriveExplorer>().DiscoverDriveWithFB14ActiveAsync();

            Assert.Same(device, found);
            Assert.False(host.Drive.IsConnected);
        }

        [Fact]
        public async Task SerialDiscoveryFindsTheDevicesBehindTheAvailablePorts()
        {
            using var host = new TestHost();
            var device = new SerialPortDevice { Port = new ComPort("COM3") };
            // The device on COM9 must be left out. As the test's name says, only devices behind
            // available ports are expected back.
            host.Ports.Devices.Add(device);
            host.Ports.Devices.Add(new SerialPortDevice { Port = new ComPort("COM9") });

            var found = await host.Resolve<IConnectedDrivesExplorer>().DiscoverDrivesAsync();

            Assert.Equal(new[] { device }, found);
        }

        [Fact]
        public void Fb14SupportPackageIsReadForTheDrivesBoardFamily()
        {
            using var host = new TestHost();
            var folder = Directory.CreateDirectory(Path.Combine(host.Folders.ComposerCommonApplicationData, "FB14ServicePack")).FullName;
            // The package file sits in FB14ServicePack under the common application data folder,
            // and its name carries the board family. A BCU-12 board must find it, and the software
            // set number 3 is read from the first field of the SoftwareSet line.
            File.WriteAllLines(Path.Combine(folder, "BCU_x2_SP.LP"), new[] { "Name=BCU SP", "Version=1.2.0.0", "SoftwareSet=3;Service pack;default" });
            host.Drive.DriveProperties.ControlBoardType = "BCU-12";

            var provider = host.Resolve<IFb14SupportPackageProvider>();
            var package = provider.GetFirmware(host.Drive);

            Assert.Equal(Path.Combine(folder, "BCU_x2_SP.LP"), package.Path);
            Assert.Equal(3, package.SelectedSoftwareSet.Number);
            // No file matches a ZCU-12 board, so the provider must hand back the shared
            // FirmwareUploadInput.Empty instance itself.
            host.Drive.DriveProperties.ControlBoardType = "ZCU-12";
            Assert.Same(FirmwareManager.Common.Models.FirmwareUploadInput.Empty, provider.GetFirmware(host.Drive));
        }

        /// <summary>
        /// A finished task with a fixed state. StartWork and Dispose do nothing, and
        /// PropertyChanged drops its handlers because no property ever changes on its own.
        /// </summary>
        private class SettledProgress : IDeterminateProgressViewModel
        {
            public SettledProgress(ProgressState state) => this.ProgressState = state;

            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

            public Microsoft.Practices.Prism.Commands.DelegateCommand CancelButton { get; set; }

            public int CurrentProgress { get; set; }

            public uint EstimatedTime { get; set; }

            public string EstimatedTimeText { get; set; }

            public object HandlerResultValue => null;

            public bool IsWorkCompleted => true;

            public ProgressState ProgressState { get; set; }

            public string ProgressText { get; set; }

            public bool ShowCancelButton => false;

            public bool ShowEstimatedTime => false;

            public bool ShowProgressText => false;

            public void StartWork()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
