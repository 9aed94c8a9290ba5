/*
 * Exercises the software compatibility store, a database file under the host's data folder. Rows
 * are seeded through a context from ISwCompatibilityDbContextFactory and then queried through
 * ICompatibilityFinder and IFb14FaultChecker, matched against the drive's properties. Each test
 * writes its rows in a context that is disposed before the finder or checker reads them.
 * StoreFactAttribute marks these tests as skipped in any process that is not x64.
 */
using System;
using System.IO;
using DriveType = FirmwareManager.SwCompatibility.DbModels.DriveType;
using System.Linq;
using System.Runtime.InteropServices;
using Core.Lib.Events.ServicePack;
using Core.Lib.Interface;
using Core.Lib.UnicosLoader.Models;
using FirmwareManager.Common.Models;
using FirmwareManager.Common.Providers;
using FirmwareManager.SwCompatibility;
using FirmwareManager.SwCompatibility.DbModels;
using FirmwareManager.SwCompatibility.Interfaces;
using Microsoft.Practices.Unity;
using Xunit;

namespace FirmwareManager.Tests.SwCompatibility
{
    /// <summary>The store's native SQLite library is served for x64 only.</summary>
    public sealed class StoreFactAttribute : FactAttribute
    {
        public StoreFactAttribute()
        {
            // Setting Skip makes xUnit report the test as skipped instead of running it.
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                this.Skip = "The native SQLite library of the compatibility store is served for x64 processes only.";
            }
        }
    }

    public class StoreTests
    {
        [StoreFact]
        public void CompatibilityCheckOfPackagesAgainstTheDrive()
        {
            using var host = new TestHost();
            using (var context = host.Resolve<ISwCompatibilityDbContextFactory>().Create())
            {
                var driveType = new DriveType { Name = "DEMO" };
                // The board's equipment type comes from the seeded types; Single throws if the
                // seed has no ControlBoard entry or has it twice.
                var board = new Equipment { Name = "ZCU-12", Revision = "C", EquipmentType = context.EquipmentTypes.Single(x => x.Name == "ControlBoard") };
                // All three firmware versions are linked to the same drive type and board, so the
                // finder has a known list to compare against.
                foreach (var version in new[] { "2.50.0.0", "2.71.0.0", "3.1.0.0" })
                {
                    context.Compatibilities.Add(new Compatibility { DriveType = driveType, Equipment = board, Firmware = new Firmware { Type = "FWA", Version = version, ReleaseDate = new DateTime(2020, 1, 1) } });
                }

                context.SaveChanges();
            }

            // The drive's kind, board name and revision match the seeded rows. Its system software
            // string holds the firmware name and version in one field, here FWA 2.71.0.0.
            host.Drive.DriveProperties = new DriveProperties { Kind = "DEMO", ControlBoardType = "ZCU-12", ControlBoardVersion = "C", SystemSoftwareVersion = "FWA 2.71.0.0" };
            // Each package carries one default software set and differs from the others only in
            // firmware version.
            LpPackageInfo Package(string version) => new LpPackageInfo { FirmwareName = "FWA", FirmwareVersion = Version.Parse(version), SoftwareSets = { new SoftwareSetInfo { Number = 1, IsDefault = true } } };
            using var finder = host.Resolve<ICompatibilityFinder>();

            var compatible = finder.IsPackageCompatibleWithDrive(host.Drive, Package("3.1.0.0"));
            Assert.Equal(CompatibilityCheckStatus.Compatible, compatible.Status);
            Assert.Equal("3.1.0.0", compatible.Firmware.Version);
            Assert.Equal(CompatibilityCheckStatus.PackageIsOlder, finder.IsPackageCompatibleWithDrive(host.Drive, Package("2.50.0.0")).Status);
            Assert.Equal(CompatibilityCheckStatus.Identical, finder.IsPackageCompatibleWithDrive(host.Drive, Package("2.71.0.0")).Status);
            Assert.Equal(CompatibilityCheckStatus.Incompatible, finder.IsPackageCompatibleWithDrive(host.Drive, Package("4.0.0.0")).Status);
        }

        [StoreFact]
        public void Fb14StatusFollowsTheFirmwareFixAndTheServicePackFileOnTheDrive()
        {
            using var host = new TestHost();
            using (var context = host.Resolve<ISwCompatibilityDbContextFactory>().Create())
            {
                context.Firmwares.Add(new Firmware { Type = "FWA", Version = "2.71.0.0", ReleaseDate = new DateTime(2017, 1, 1), IsFB14Fixed = true });
                context.Firmwares.Add(new Firmware { Type = "FWA", Version = "2.60.0.0", ReleaseDate = new DateTime(2016, 1, 1), IsFB14Fixed = false });
                context.SaveChanges();
            }

            host.Drive.DriveProperties = new DriveProperties { SystemSoftwareVersion = "FWA 2.71.0.0", MemoryChipsetType = MemoryChipsetType.FEROX_2_REV_0 };
            using var fb14 = host.Resolve<IFb14FaultChecker>();
            // The drive runs the fixed version, so the status reads Installed and the fault is not
            // active.
            Assert.Equal(ServicePackStatus.Installed, fb14.ReadStatus(host.Drive));
            Assert.False(fb14.IsFb14Active(host.Drive));

            // Changing the version on the same properties object changes the result, so the
            // checker reads the drive's properties on each call.
            host.Drive.DriveProperties.SystemSoftwareVersion = "FWA 2.60.0.0";
            Assert.Equal(ServicePackStatus.NotInstalled, fb14.ReadStatus(host.Drive));
            Assert.True(fb14.IsFb14Active(host.Drive));

            // An empty file is enough: its presence alone moves the unfixed drive's status to
            // InProgress.
            host.Drive.Files["FB14SP.txt"] = new byte[0];
            Assert.Equal(ServicePackStatus.InProgress, fb14.ReadStatus(host.Drive));
        }

        [StoreFact]
        public void TheFirstCreateBuildsAndSeedsTheStoreAndDropCreateAlwaysStartsOver()
        {
            using var host = new TestHost();
            using (var context = host.Resolve<ISwCompatibilityDbContextFactory>().Create())
            {
                // The first Create builds the store and seeds nine equipment types.
                Assert.Equal(9, context.EquipmentTypes.Count());
                context.Firmwares.Add(new Firmware { Type = "FWA", Version = "1.0.0.0" });
                context.SaveChanges();
            }

            // The file sits under the host's common application data folder, so each TestHost gets
            // its own store and Dispose removes it.
            Assert.True(File.Exists(Path.Combine(host.Folders.ComposerCommonApplicationData, "FirmwareManager", "SwCompatibility.db")));
            using (var context = host.Resolve<ISwCompatibilityDbContextFactory>().Create())
            {
                // DropCreateAlways rebuilds the store under the open context: the added firmware
                // row is gone, while the nine seeded equipment types return.
                host.Container.Resolve<IDatabaseInitializerFactory<SwCompatibilityDbContext>>("DropCreateAlways").Create(null).InitializeDatabase(context);
                Assert.Empty(context.Firmwares);
                Assert.Equal(9, context.EquipmentTypes.Count());
            }
        }
    }
}
