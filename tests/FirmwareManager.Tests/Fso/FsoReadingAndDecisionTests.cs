/*
 * Checks reading of the FSO module and package data from a drive, the update decision made from
 * that data, the hand-over of a newer package to the upload, and the decrypting package reader.
 * FsoTestHost puts a module on the fake drive and writes an encrypted package. Read builds the
 * reading progress view model, and TestHost.Run executes it. The update model decides from the
 * data it returns: the versions, the drive firmware against the configured lowest supported
 * version, and whether FSO_DYN.dat matches.
 */
using System;
using System.IO;
using System.Threading;
using Core.Common;
using FirmwareManager.Common;
using FirmwareManager.FSO;
using Microsoft.Practices.Prism.PubSubEvents;
using Xunit;

namespace FirmwareManager.Tests.Fso
{
    public class FsoReadingAndDecisionTests
    {
        [Fact]
        public void ReadingEndsWithTheModuleAndPackageData()
        {
            using var host = new TestHost();
            var server = host.AddFso(FsoTestHost.V1);
            var path = host.WritePackage(FsoTestHost.V1_1);

            var progress = Read(host);

            Assert.Equal(ProgressState.Success, TestHost.Run(progress));
            var data = (FsoModuleAndPackageData)progress.HandlerResultValue;
            Assert.Equal(FsoModuleType.Fso12, data.DriveFsoModuleType);
            Assert.Equal("001.000.000.000", data.DriveFsoVersion.ToString());
            Assert.Equal("001.001.000.000", data.PackageVersion.ToString());
            Assert.Equal(path, data.PackagePath);
            // A read alone never resets the FSO module.
            Assert.Equal(0, server.FsoResets);
            Assert.False(host.Drive.SupressReloadMessage);
        }

        [Fact]
        public void ReadingWithoutModuleTypeOrPackageOrModuleVersionFails()
        {
            using var unknown = new TestHost();
            // An unknown part number still reads successfully but gives UnknownOrNotSupported, and
            // the package version is then not read.
            unknown.AddFso(FsoTestHost.V1, "3AXD50000099999");
            unknown.WritePackage(FsoTestHost.V1_1);
            using var noPackage = new TestHost();
            noPackage.AddFso(FsoTestHost.V1);
            using var noModule = new TestHost();
            noModule.AddFso(FsoTestHost.V1);
            // Without the module's version file the read fails, while a missing package still
            // succeeds with an empty path and no package version.
            noModule.Drive.Files.Remove(FsoFileNames.FSOVERS);

            var unknownProgress = Read(unknown);
            var noPackageProgress = Read(noPackage);

            Assert.Equal(ProgressState.Success, TestHost.Run(unknownProgress));
            Assert.Equal(FsoModuleType.UnknownOrNotSupported, ((FsoModuleAndPackageData)unknownProgress.HandlerResultValue).DriveFsoModuleType);
            Assert.False(((FsoModuleAndPackageData)unknownProgress.HandlerResultValue).PackageVersion.Success);
            Assert.Equal(ProgressState.Success, TestHost.Run(noPackageProgress));
            Assert.Equal(string.Empty, ((FsoModuleAndPackageData)noPackageProgress.HandlerResultValue).PackagePath);
            Assert.False(((FsoModuleAndPackageData)noPackageProgress.HandlerResultValue).PackageVersion.Success);
            Assert.Equal(ProgressState.Failed, TestHost.Run(Read(noModule)));
        }

        /// <summary>
        /// The rows in order: a newer package needs an update. An equal package needs none. A
        /// differing FSO_DYN.dat may need one. Drive firmware 0x02020000 below the lowest supported
        /// "2.3" is incompatible, and so is a missing lowest-supported setting.
        /// </summary>
        [Theory]
        [InlineData(FsoTestHost.V1, FsoTestHost.V1_1, 0x02030000u, "2.3", true, FsoUpdateInformationState.ReadyToBeUploaded, FsoUpdateInformationTrigger.UpdateIsNeeded)]
        [InlineData(FsoTestHost.V1, FsoTestHost.V1, 0x02030000u, "2.3", true, FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded, FsoUpdateInformationTrigger.UpdateIsNotNeeded)]
        [InlineData(FsoTestHost.V1, FsoTestHost.V1, 0x02030000u, "2.3", false, FsoUpdateInformationState.ReadyToFixUnstableFso, FsoUpdateInformationTrigger.MayNeedUpdate)]
        [InlineData(FsoTestHost.V1, FsoTestHost.V1_1, 0x02020000u, "2.3", true, FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded, FsoUpdateInformationTrigger.NotCompatible)]
        [InlineData(FsoTestHost.V1, FsoTestHost.V1_1, 0x02030000u, null, true, FsoUpdateInformationState.PackageIncompatibleOrUpdateNotNeeded, FsoUpdateInformationTrigger.NotCompatible)]
        public void UpdateModelDecidesFromTheReadData(uint moduleVersion, uint packageVersion, uint driveFirmware, string lowestSupported, bool dynMatches, FsoUpdateInformationState state, FsoUpdateInformationTrigger trigger)
        {
            using var host = new TestHost();
            host.AddFso(moduleVersion);
            host.WritePackage(packageVersion);
            // Overrides the 2.3 drive firmware value that AddFso sets, so each row can choose it.
            host.Drive.Values["Par.7.5"] = driveFirmware;
            host.ConfigurationSettings["FsoLowestSupportedDriveFirmwareVersion.Fso12"] = lowestSupported;
            if (!dynMatches)
            {
                // A single byte that differs from the package's Dyn content makes the drive's
                // FSO_DYN.dat differ.
                host.Drive.Files[FsoFileNames.FSODYN] = new byte[] { 9 };
            }

            var progress = Read(host);
            TestHost.Run(progress);
            FsoUpdateInformationStateChanged decision = null;
            // The subscription comes before Initialize, because the model publishes its decision
            // while it initializes.
            host.Resolve<IEventAggregator>().GetEvent<FsoUpdateInformationStateChangedEvent>().Subscribe(x => decision = x.Payload);

            host.Resolve<IFsoUpdateModel>().Initialize(Guid.NewGuid(), host.DriveContainer(), (FsoModuleAndPackageData)progress.HandlerResultValue);

            Assert.Equal(state, decision.State);
            Assert.Equal(trigger, decision.Trigger);
        }

        [Fact]
        public void StartAfterReadingHandsTheNewerPackageToTheUpload()
        {
            using var host = new TestHost();
            host.AddFso(FsoTestHost.V1);
            var path = host.WritePackage(FsoTestHost.V1_1);
            var id = Guid.NewGuid();
            var events = host.Resolve<IEventAggregator>();
            // Reading runs asynchronously and reports through an event, so the test waits up to 30
            // seconds for the data before it builds the information view model.
            var read = new ManualResetEventSlim();
            FsoModuleAndPackageData data = null;
            FsoFirmwareToBeUploadedDTO accepted = null;
            events.GetEvent<FsoDataReadingFinishedEvent>().Subscribe(x => { data = x.Payload; read.Set(); });
            events.GetEvent<FsoFirmwareUpdateAccepted>().Subscribe(x => accepted = x.Payload);
            var container = host.DriveContainer();
            var reading = host.Resolve<IFsoReadingInformationViewModel>();
            var information = (FsoUpdateInformationViewModel)host.Resolve<IFsoUpdateInformationViewModel>();

            reading.Initialize(id, container, host.Resolve<IFsoPackageReader>(), host.Resolve<IFsoWorkHandlerContext>());
            Assert.True(read.Wait(TimeSpan.FromSeconds(30)));
            information.Initialize(id, container, data);
            var compatibility = (FsoCompatibilityInfoViewModel)information.CompatibilityInfoViewModel;
            // V1_1 is newer than the module's V1, so the package firmware is ready to update and
            // the start command is enabled.
            Assert.Equal(FsoFirmwareState.ReadyToUpdate, ((FsoFirmwareInfoViewModel)information.PackageFirmwareInfoViewModel).State);
            Assert.True(compatibility.StartUploadingCommand.CanExecute());
            compatibility.StartUploadingCommand.Execute();

            Assert.Equal(FsoModuleType.Fso12, accepted.FsoModuleType);
            Assert.Equal("001.001.000.000", accepted.FirmwareVersion);
            // The accepted DTO carries the module type, the package version as a dotted string and
            // the package path.
            Assert.Equal(path, accepted.FsoFirmwarePackagePath);
        }

        [Fact]
        public void PackageReaderGivesTheDecryptedFilesTheFlashScriptNames()
        {
            using var host = new TestHost();
            host.AddFso(FsoTestHost.V1);
            var path = host.WritePackage(FsoTestHost.V1_1);
            using var reader = host.Resolve<IFsoPackageReader>();

            reader.Initialize(path);

            Assert.True(reader.IsInitialized);
            // Each content comes back with the original bytes. It is found under the flash
            // script's component name, which the reader maps to the zip entry.
            Assert.Equal(FsoTestHost.Cpu1, Bytes(reader.GetContent(FsoFileNames.CPU1FIRM)));
            Assert.Equal(FsoTestHost.Cpu2, Bytes(reader.GetContent(FsoFileNames.CPU2FIRM)));
            Assert.Equal(FsoTestHost.Fpga, Bytes(reader.GetContent(FsoFileNames.FPGAFIRM)));
            Assert.Equal(FsoTestHost.Dyn, Bytes(reader.GetContent(FsoFileNames.FSODYN)));
            var vers = host.Resolve<IFsoVersionInformationFileParser>().ParseFile(reader.GetContent(FsoFileNames.FSOVERS));
            Assert.Equal("001.001.000.000", vers.SwVersString);
            Assert.Equal(FsoModuleType.Fso12, host.Resolve<IFsoModuleTypeDeducer>().Deduce(vers));
        }

        [Fact]
        public void PackageWithAnIncompleteFlashScriptOrAnotherContentKeyIsNotRead()
        {
            using var host = new TestHost();
            host.AddFso(FsoTestHost.V1);
            // Removes the VERS line, so the script no longer names the version file and the reader
            // stays uninitialized.
            var incomplete = host.WritePackage(FsoTestHost.V1_1, FsoTestHost.FlashScript.Replace("set VERS.data=vers.dat", string.Empty));
            using var reader = host.Resolve<IFsoPackageReader>();

            reader.Initialize(incomplete);
            Assert.False(reader.IsInitialized);

            // WritePackage always encrypts entries with "content-key", so after this change the
            // reader's key no longer matches and initialization fails.
            host.ConfigurationSettings["FsoContentKey"] = "other-key";
            reader.Initialize(host.WritePackage(FsoTestHost.V1_1));
            Assert.False(reader.IsInitialized);
            // An uninitialized reader returns Stream.Null for any name.
            Assert.Same(Stream.Null, reader.GetContent("flash.cmd"));
        }

        private static IDeterminateProgressViewModel Read(TestHost host) =>
            host.Resolve<IFsoDataReadingProgressViewModelProvider>().Create(host.Drive, host.Resolve<IFsoPackageReader>(), host.Resolve<IFsoWorkHandlerContext>());

        /// <summary>
        /// Copies the whole stream so contents compare as byte arrays.
        /// </summary>
        private static byte[] Bytes(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
