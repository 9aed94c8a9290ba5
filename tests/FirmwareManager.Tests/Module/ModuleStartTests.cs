/*
 * Checks that constructing the module inside TestHost leaves the container able to build every
 * listed work handler by its registration name and every listed provider or service interface.
 * Each named resolution gets the same list of parameter overrides, which covers the constructor
 * arguments the handlers need; each handler uses only the overrides whose names match its
 * parameters. A resolution that throws fails the test, so a registration missing from the module's
 * extensions shows up here.
 */
using System;
using Core.Lib.SerialPorts;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.Common.WorkHandlers;
using FirmwareManager.DriveRecoveryUserInterface.Providers;
using FirmwareManager.FaultFixingUserInterface.Providers;
using FirmwareManager.FirmwareLoader;
using FirmwareManager.FirmwareUpload;
using FirmwareManager.FSO;
using FirmwareManager.SwCompatibility;
using FirmwareManager.SwCompatibility.Interfaces;
using Microsoft.Practices.Unity;
using ResolverOverride = Unity.Resolution.ResolverOverride;
using Xunit;

namespace FirmwareManager.Tests.Module
{
    public class ModuleStartTests
    {
        [Fact]
        public void TheModulesConstructorFillsTheContainerThroughItsExtensions()
        {
            using var host = new TestHost();
            var c = host.Container;
            // Values the container cannot build on its own, such as the drive, channel, node,
            // flags and the COM3 port, are supplied here. The backup name provider, package reader
            // and FSO context come from the container itself.
            var overrides = new ResolverOverride[]
            {
                new ParameterOverride("drive", host.Drive),
                new ParameterOverride("backupParameterFileName", c.Resolve<IBackupFileNameProvider>()),
                new ParameterOverride("channel", 0),
                new ParameterOverride("node", 1),
                new ParameterOverride("firmwareInfo", FirmwareUploadInput.Empty),
                new ParameterOverride("breakWhenUploadFailed", true),
                new ParameterOverride("inProgressMessageXPath", string.Empty),
                new ParameterOverride("targetPort", new ComPort("COM3")),
                new ParameterOverride("restoreFileNamePath", string.Empty),
                new ParameterOverride("fsoPackageReader", c.Resolve<IFsoPackageReader>()),
                new ParameterOverride("fsoWorkHandlerContext", c.Resolve<IFsoWorkHandlerContext>()),
            };
            foreach (var name in new[] { "FirmwareUploadWorkHandler", "SerialDeviceUploadWorkHandler", "BackupWorkHandler", "RestoreWorkHandler", "InvalidWorkHandler", "SafetyBackupWorkHandler", "FsoDataReadingWorkHandler", "FsoFirmwareUploaderWorkHandler", "FsoVerifierWorkHandler" })
            {
                // The registration name must equal the concrete class name, so a name mapped to
                // the wrong handler fails here.
                Assert.Equal(name, c.Resolve<IWorkHandler>(name, overrides).GetType().Name);
            }

            foreach (var type in new[]
            {
                typeof(FirmwareManager.Common.Providers.IDeterminateProgressViewModelProvider), typeof(FirmwareManager.FSO.IDeterminateProgressViewModelProvider), typeof(IFsoDataReadingProgressViewModelProvider),
                typeof(IDriveRecoveryProcedureViewModelProvider), typeof(IFb14SupportPackageProvider), typeof(ITaskResultHandler), typeof(IFB14DriveExplorer),
                typeof(IConnectedDrivesExplorer), typeof(IFb14FaultChecker), typeof(ICompatibilityFinder), typeof(ISwCompatibilityDBReader), typeof(IFirmwareUploader),
                typeof(ISummaryTextsProvider), typeof(IPackageSelectorModel), typeof(ISerialDeviceUploadingStateMachine), typeof(IFsoUpdateModel), typeof(IFsoFirmwareUploadVerifier),
            })
            {
                Assert.IsAssignableFrom(type, c.Resolve(type));
            }

            // Two resolutions returning the same object show that the failure register is kept as
            // one shared instance.
            Assert.Same(c.Resolve<IFaultFixingFailureRegister>(), c.Resolve<IFaultFixingFailureRegister>());
            // Both named database initializer factories must be registered, since the store tests
            // use DropCreateAlways directly.
            Assert.NotNull(c.Resolve<IDatabaseInitializerFactory<SwCompatibilityDbContext>>("CreateIfNotExists"));
            Assert.NotNull(c.Resolve<IDatabaseInitializerFactory<SwCompatibilityDbContext>>("DropCreateAlways"));
        }
    }
}
