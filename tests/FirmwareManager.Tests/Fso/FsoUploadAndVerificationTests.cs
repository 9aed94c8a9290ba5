/*
 * Runs the FSO progress view models end to end against a TestHost with one FSO added: safety
 * backup, firmware upload and verification. Each view model is run to a settled state through
 * TestHost.Run. The tests then check the outcome through the drive's file map, the server's reset
 * count and message queue, and the view models' text and result values. The Upload helper resolves
 * a package reader, initializes it with the package path, and builds an upload view model from the
 * host's drive and a resolved context. A reader is initialized before any upload view model gets
 * it.
 */
using System;
using System.IO;
using Core.Common;
using Core.Lib.BaseClass;
using FirmwareManager.Common;
using FirmwareManager.Common.Providers;
using FirmwareManager.FSO;
using Xunit;

namespace FirmwareManager.Tests.Fso
{
    public class FsoUploadAndVerificationTests
    {
        [Fact]
        public void SafetyBackupUploadAndVerificationUpdateTheModule()
        {
            using var host = new TestHost();
            var server = host.AddFso(FsoTestHost.V1);
            var path = host.WritePackage(FsoTestHost.V1_1);
            // The run must consume this queued message, since the queue is asserted empty at the
            // end.
            server.FsoMessages.Enqueue(Core.Lib.Safety.SapMsg.SAP_MESSAGE);
            var names = host.Resolve<IBackupFileNameProvider>();
            names.BackupType = BackupType.SafetyBackup;
            names.SetDefaultPath(host.Drive);
            var provider = host.Resolve<FirmwareManager.FSO.IDeterminateProgressViewModelProvider>();
            var context = host.Resolve<IFsoWorkHandlerContext>();
            var reader = host.Resolve<IFsoPackageReader>();
            reader.Initialize(path);

            // The three steps run in this order on one reader and one context: backup first, then
            // upload, then verification of what was uploaded.
            Assert.Equal(ProgressState.Success, TestHost.Run(provider.GetSafetyBackupProgressViewModel(host.Drive, names)));
            var upload = provider.GetFsoFirmwareUploadProgressViewModel(host.Drive, reader, context, "upload");
            Assert.Equal(ProgressState.Success, TestHost.Run(upload));
            // The upload resets the FSO twice, while the drive itself reboots once, as asserted
            // below.
            Assert.Equal(2, server.FsoResets);
            Assert.Equal(ProgressState.Success, TestHost.Run(provider.GetFsoVerificationProgressViewModel(host.Drive, reader, context, "verification")));

            Assert.True(File.Exists(names.Path));
            // After the upload, the version file carries the package's version with the same part
            // number, and each firmware file and the dyn file holds the package's content.
            Assert.Equal(FsoTestHost.Vers(FsoTestHost.Fso12PartNumber, FsoTestHost.V1_1), host.Drive.Files[FsoFileNames.FSOVERS]);
            Assert.Equal(FsoTestHost.Cpu1, host.Drive.Files[FsoFileNames.CPU1FIRM]);
            Assert.Equal(FsoTestHost.Cpu2, host.Drive.Files[FsoFileNames.CPU2FIRM]);
            Assert.Equal(FsoTestHost.Fpga, host.Drive.Files[FsoFileNames.FPGAFIRM]);
            Assert.Equal(FsoTestHost.Dyn, host.Drive.Files[FsoFileNames.FSODYN]);
            Assert.Equal(1, host.Drive.Reboots);
            Assert.Empty(server.FsoMessages);
            // The last progress report must be 100; a late intermediate report would leave a lower
            // value here, which Run's in-order delivery rules out.
            Assert.Equal(100, upload.CurrentProgress);
        }

        [Fact]
        public void UploadWithAnotherPasswordThanTheModulesFailsBeforeWriting()
        {
            using var host = new TestHost();
            host.AddFso(FsoTestHost.V1);
            var path = host.WritePackage(FsoTestHost.V1_1);
            // A configured password that differs from the module's makes the login fail, so the
            // version file keeps V1 and no CPU1 firmware file is written.
            host.ConfigurationSettings["FsoPassword"] = "not-the-fso-password";

            var progress = Upload(host, path);

            Assert.Equal(ProgressState.Failed, TestHost.Run(progress));
            Assert.Equal("/FirmwareManager/FSO/Uploading/LoginToFSOFailed", progress.ProgressText);
            Assert.Equal(FsoTestHost.Vers(FsoTestHost.Fso12PartNumber, FsoTestHost.V1), host.Drive.Files[FsoFileNames.FSOVERS]);
            Assert.False(host.Drive.Files.ContainsKey(FsoFileNames.CPU1FIRM));
        }

        /// <summary>
        /// Only the last case succeeds: the module is at the package's version, the dyn file
        /// matches, and the new fault's aux code 0001 differs from the remembered event's 8000. A
        /// module left at V1, a changed dyn file, or a new event with the same aux code 8000 each
        /// make the verification fail.
        /// </summary>
        [Theory]
        [InlineData(FsoTestHost.V1, true, null, ProgressState.Failed)]
        [InlineData(FsoTestHost.V1_1, false, null, ProgressState.Failed)]
        [InlineData(FsoTestHost.V1_1, true, "8000", ProgressState.Failed)]
        [InlineData(FsoTestHost.V1_1, true, "0001", ProgressState.Success)]
        public void VerificationNeedsThePackagesVersionAndDynFileAndNoNewFsoFault(uint moduleVersion, bool dynMatches, string newFaultAuxCode, ProgressState expected)
        {
            using var host = new TestHost();
            host.AddFso(moduleVersion);
            var path = host.WritePackage(FsoTestHost.V1_1);
            var context = host.Resolve<IFsoWorkHandlerContext>();
            if (!dynMatches)
            {
                // A single byte makes the dyn file differ from the package's.
                host.Drive.Files[FsoFileNames.FSODYN] = new byte[] { 9 };
            }

            if (newFaultAuxCode != null)
            {
                // The upload keeps the FSO boot event seen before it; the module raises a new one.
                context.LastDiagnoseEvent = new FaultLogMessage { Fault = "B791", AuxCode = "8000", Time = DateTime.Now.AddHours(-1) };
                host.Drive.FaultLog.Add(context.LastDiagnoseEvent);
                // The new entry is an hour later than the remembered one and writes the fault code
                // in lower case with a leading space.
                host.Drive.FaultLog.Add(new FaultLogMessage { Fault = " b791", AuxCode = newFaultAuxCode, Time = DateTime.Now });
            }

            var progress = host.Resolve<FirmwareManager.FSO.IDeterminateProgressViewModelProvider>().GetFsoVerificationProgressViewModel(host.Drive, host.Resolve<IFsoPackageReader>(), context, "verification");

            Assert.Equal(expected, TestHost.Run(progress));
            // The handler's result records the same outcome as the progress state.
            Assert.Equal(expected == ProgressState.Success, ((FsoFirmwareVersionCheckResult)progress.HandlerResultValue).Success);
        }

        private static IDeterminateProgressViewModel Upload(TestHost host, string path)
        {
            var reader = host.Resolve<IFsoPackageReader>();
            reader.Initialize(path);
            return host.Resolve<FirmwareManager.FSO.IDeterminateProgressViewModelProvider>().GetFsoFirmwareUploadProgressViewModel(host.Drive, reader, host.Resolve<IFsoWorkHandlerContext>(), "upload");
        }
    }
}
