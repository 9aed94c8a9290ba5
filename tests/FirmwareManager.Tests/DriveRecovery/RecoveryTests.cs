/*
 * Covers drive recovery and the fault-fixing failure register. Recovery looks up a
 * partition-table-rewrite package for the device's board family in the FB14ServicePack folder and
 * uploads its software set on the device's port through host.Uploads. A device whose board has no
 * package fails without any upload. The failure register keys each recorded failure by two numbers
 * and a serial number, and Clear removes it again.
 */
using System.IO;
using Core.Common;
using Core.Lib.SerialPorts;
using FirmwareManager.DriveRecoveryUserInterface.Providers;
using FirmwareManager.FaultFixingUserInterface.Providers;
using FirmwareManager.FirmwareUpload;
using FirmwareManager.Tests.FirmwareLoader;
using Microsoft.Practices.Unity;
using Xunit;

namespace FirmwareManager.Tests.DriveRecovery
{
    public class RecoveryTests
    {
        [Fact]
        public void RecoveryLoadsTheMemoryStickPackageOfTheDevicesBoardOnItsPort()
        {
            using var host = new TestHost();
            var folder = Directory.CreateDirectory(Path.Combine(host.Folders.ComposerCommonApplicationData, "FB14ServicePack")).FullName;
            File.WriteAllLines(Path.Combine(folder, "PartitiontableRewrite_BCU_x2.lp"), new[] { "Name=BCU", "Version=1.0.0.0", "SoftwareSet=4;Recovery;default" });
            host.Ports.Ports.Add(new ComPort("COM5"));
            var provider = host.Resolve<IDriveRecoveryProcedureViewModelProvider>();

            var recovery = provider.GetDriveRecoveryProgressViewModel(new SerialPortDevice { Port = new ComPort("COM5"), ControlBoardType = "BCU-12" });

            Assert.Equal(ProgressState.Success, TestHost.Run(recovery));
            var loaded = Assert.Single(host.Uploads.Loaded);
            // Exactly one upload happened, on COM5 with software set 4, the number in the
            // package's SoftwareSet line.
            Assert.Equal(("COM5", 4), (loaded.Port.Name, loaded.SoftwareSetNumber));
            // A successful run's HandlerResultValue is a FirmwareUploadResult whose log file must
            // exist on disk.
            Assert.True(File.Exists(((FirmwareUploadResult)recovery.HandlerResultValue).LogFilePath));

            var noPackage = provider.GetDriveRecoveryProgressViewModel(new SerialPortDevice { Port = new ComPort("COM5"), ControlBoardType = "ZCU-12" });
            // No file matches the ZCU-12 board, so the run fails. The upload list still holds a
            // single entry, which means no second upload was attempted.
            Assert.Equal(ProgressState.Failed, TestHost.Run(noPackage));
            Assert.Single(host.Uploads.Loaded);
        }

        [Fact]
        public void AFailedUploadIsFoundAgainOnlyForTheSameDriveUntilCleared()
        {
            using var host = new TestHost();

            // The failure is recorded through one resolution and checked through another, so the
            // test holds only if both resolutions share the record.
            host.Resolve<IFaultFixingFailureRegister>().Failed(0, 1, "SN1");
            var register = host.Resolve<IFaultFixingFailureRegister>();

            // A lookup matches only the full key: a different serial number or a different second
            // number misses, and Clear removes the match.
            Assert.True(register.AlreadyFailed(0, 1, "SN1"));
            Assert.False(register.AlreadyFailed(0, 1, "SN2"));
            Assert.False(register.AlreadyFailed(0, 2, "SN1"));
            register.Clear(0, 1, "SN1");
            Assert.False(register.AlreadyFailed(0, 1, "SN1"));
        }
    }
}
