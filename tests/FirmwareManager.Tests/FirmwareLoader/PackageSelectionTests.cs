/*
 * Checks how the package selector model reacts to package files, software set choices, start,
 * abort and detach events, and how the loader and launcher view models filter the events they
 * receive. Each Selection subscribes to the shared aggregator before it initializes its model. It
 * then records every state change as "State/Trigger", or as "other" when another identifier sent
 * it, so a test can compare the whole path as one string. Pages acts as both pages of a loader: it
 * keeps the identifier the loader hands it and records the packages passed to an upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UnicosLoader.Models;
using FirmwareManager.Common.Events;
using FirmwareManager.Common.Models;
using FirmwareManager.FirmwareLoader;
using FirmwareManager.SwCompatibility.DbModels;
using FirmwareManager.SwCompatibility.Interfaces;
using FirmwareManager.Tests.SwCompatibility;
using Microsoft.Practices.Prism.PubSubEvents;
using Xunit;
using DriveType = FirmwareManager.SwCompatibility.DbModels.DriveType;

namespace FirmwareManager.Tests.FirmwareLoader
{
    public class PackageSelectionTests
    {
        /// <summary>
        /// The changes every readable package goes through before the compatibility outcome; the
        /// trailing comma lets a test append that last change.
        /// </summary>
        private const string Checked = "PackageValidation/PackageSelected,CompatibilityChecking/PackageValid,";

        [Fact]
        public void AnInvalidPackageIsRefused()
        {
            using var host = new TestHost();
            var selection = new Selection(host, Attach(host, "FWA 2.71.0.0"));
            // A package that has only a Name line, so validation fails and the model goes back to
            // Initial.
            var path = Path.Combine(host.Folder, "empty.lp");
            File.WriteAllText(path, "Name=FWA");

            selection.Select(path);

            Assert.Equal("PackageValidation/PackageSelected,Initial/PackageInvalid", selection.TakeChanges());
            // On refusal the selected firmware stays the shared Empty instance rather than a
            // partly read package.
            Assert.Same(FirmwareUploadInput.Empty, selection.Model.SelectedFirmware);
        }

        [Fact]
        public void AnIncompatiblePackageIsAcceptedWithTheChosenSetAndCheckedAgainAfterAnAbort()
        {
            using var host = new TestHost();
            var device = Attach(host, "FWA 2.71.0.0");
            var selection = new Selection(host, device);
            // The package name differs from the device's "FWA" software, so the selection lands on
            // IncompatiblePackage and needs acknowledgement.
            var path = host.WritePackage("BCXYZ", "1.0.0.0");

            selection.Select(path);
            Assert.Equal(Checked + "CompatibilityAcknowledgementNeeded/IncompatiblePackage", selection.TakeChanges());
            // Index 1 is the second set written by WritePackage, set number 2, so the accepted
            // upload must carry 2 instead of the default set 1.
            selection.Publish<SelectedSoftwareSetChangedUIEvent, IdentifiableEventArgs<SoftwareSetInfo>>(new IdentifiableEventArgs<SoftwareSetInfo>(selection.Id, selection.Model.SelectedFirmware.PackageInfo.SoftwareSets[1]));
            // A start command under a foreign identifier is ignored: nothing is accepted, and
            // TakeChanges below sees only the change caused by the matching command.
            selection.Publish<StartUploadingCommandRaisedUIEvent, IdentifiableEventArgs>(new IdentifiableEventArgs(Guid.NewGuid()));
            Assert.Empty(selection.Accepted);
            selection.Publish<StartUploadingCommandRaisedUIEvent, IdentifiableEventArgs>(new IdentifiableEventArgs(selection.Id));

            Assert.Equal("StartUploading/StartUploadingRequested", selection.TakeChanges());
            var accepted = Assert.Single(selection.Accepted);
            Assert.Equal((path, 2), (accepted.Path, accepted.SelectedSoftwareSet.Number));

            selection.Publish<FirmwareUploadAbortedEvent, IdentifiableEventArgs>(new IdentifiableEventArgs(selection.Id));
            // After an abort the model validates the same package again and re-runs compatibility,
            // so it needs acknowledgement again.
            Assert.Equal("PackageValidation/ReturnedFromUploading,CompatibilityChecking/PackageValid,CompatibilityAcknowledgementNeeded/IncompatiblePackage", selection.TakeChanges());
            // Detaching by attaching the Empty device clears the selection.
            device.AttachToDevice(SerialPortDevice.Empty);
            Assert.Equal("Initial/Clear", selection.TakeChanges());
        }

        [StoreFact]
        public void ACompatiblePackageNeedsNoAcknowledgementUnlessTheDriveIsCustomized()
        {
            using var host = new TestHost();
            // Stores one compatibility row that links drive type DEMO, board ZCU-12 revision C and
            // firmware FWA 3.1.0.0. The board's equipment type is the existing "ControlBoard" row.
            using (var context = host.Resolve<ISwCompatibilityDbContextFactory>().Create())
            {
                var board = new Equipment { Name = "ZCU-12", Revision = "C", EquipmentType = context.EquipmentTypes.Single(x => x.Name == "ControlBoard") };
                context.Compatibilities.Add(new Compatibility { DriveType = new DriveType { Name = "DEMO" }, Equipment = board, Firmware = new Firmware { Type = "FWA", Version = "3.1.0.0", ReleaseDate = new DateTime(2020, 1, 1) } });
                context.SaveChanges();
            }

            // These properties match the stored row on drive type, board and revision, so the
            // package is compatible.
            host.Drive.DriveProperties = new DriveProperties { Kind = "DEMO", ControlBoardType = "ZCU-12", ControlBoardVersion = "C", SystemSoftwareVersion = "FWA 2.71.0.0", ChannelAddress = "COM3" };
            var drive = host.Resolve<IDriveContainer>();
            drive.AttachToDrive(0, 1);
            var selection = new Selection(host, drive);
            var path = host.WritePackage("FWA", "3.1.0.0");

            selection.Select(path);
            Assert.Equal(Checked + "CompatibilityAcknowledgementNotNeeded/Compatible", selection.TakeChanges());

            // With an SBL application id set and the drive reattached, the same compatible package
            // yields CustomizedDevice and needs acknowledgement.
            host.Drive.DeviceInfo[DevInfoCode.DINFO_SBL_APP_ID] = "APP1";
            drive.AttachToDrive(0, 1);
            selection.Select(path);
            Assert.Equal(Checked + "CompatibilityAcknowledgementNeeded/CustomizedDevice", selection.TakeChanges());
        }

        [Fact]
        public void ALoaderTakesOnlyItsOwnEventsAndItsPagesReleaseWithoutAnAggregator()
        {
            using var host = new TestHost();
            var events = host.Resolve<IEventAggregator>();
            var summary = new SummaryViewModel(null, host.Resolve<IFileSystem>(), host.Resolve<ILocalizationProvider>(), null, host.Resolve<ISummaryTextsProvider>());
            var pages = new Pages();
            // Pages serves as both the selector page and the uploading page, so Initialize hands
            // the loader's identifier to it.
            var loader = new SerialDeviceFirmwareLoaderViewModel(host.Logger, events, host.Resolve<ISerialDeviceContainer>(), pages, pages, summary);
            loader.Initialize();
            var input = new FirmwareUploadInput(null, "FWA.lp");
            var result = new UploadingProcessResultDTO(UploadingProcessResult.UploadingSucceeded, "3.1.0.0", string.Empty);

            // Events under a foreign identifier come first, then under the loader's own
            // identifier. Payloads of null are published too and must be ignored. Only the
            // matching pass sets the summary title.
            foreach (var id in new[] { Guid.NewGuid(), pages.Id })
            {
                events.GetEvent<LoadingPackageAcceptedEvent>().Publish(null);
                events.GetEvent<FirmwareUploadFinishedEvent>().Publish(null);
                events.GetEvent<LoadingPackageAcceptedEvent>().Publish(new IdentifiableEventArgs<FirmwareUploadInput>(id, input));
                events.GetEvent<FirmwareUploadFinishedEvent>().Publish(new IdentifiableEventArgs<UploadingProcessResultDTO>(id, result));
                Assert.Equal(id == pages.Id, summary.Title != null);
            }

            // Only the matching pass reached the upload, so exactly one process was started, with
            // the published input, and the loader ended in Summary.
            Assert.Equal((FirmwareLoaderState.Summary, input), (loader.State, Assert.Single(pages.Processes)));
            // The selector view model is built without an event aggregator, and Dispose must still
            // complete.
            new PackageSelectorViewModel(null, host.Resolve<ILocalizationProvider>(), null, null, null, null, null, null, null).Dispose();
        }

        [Fact]
        public void TheLauncherIgnoresALoaderViewThatReportsBeforeTheMenuExists()
        {
            using var host = new TestHost();
            var events = host.Resolve<IEventAggregator>();
            using var launcher = new FirmwareLoaderLauncher(host.GlobalInfo, host.Logger, null, host.DriveService, events, null, null, null, host.Ports, null);

            // The test passes if publishing a view-loaded event before the launcher has built its
            // menu throws nothing.
            events.GetEvent<FirmwareViewLoadedEvent>().Publish(new ContentActiveEventArgs { IsActive = true });
        }

        private static ISerialDeviceContainer Attach(TestHost host, string systemSoftware)
        {
            var container = host.Resolve<ISerialDeviceContainer>();
            // A DEMO device on COM3 with a ZCU-12 board, whose system software string the test
            // chooses.
            container.AttachToDevice(new SerialPortDevice { Port = new ComPort("COM3"), DeviceType = "DEMO", ControlBoardType = "ZCU-12", SystemSoftware = systemSoftware });
            return container;
        }

        /// <summary>The selection and uploading pages of one loader: they keep its identifier and the packages handed to the upload.</summary>
        private sealed class Pages : IPackageSelectorViewModel, ISerialDeviceUploadingProcessViewModel
        {
            /// <summary>
            /// The accessors do nothing, because no test observes property changes on these pages.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }

            public Guid Id { get; private set; }

            public List<FirmwareUploadInput> Processes { get; } = new List<FirmwareUploadInput>();

            public bool IsProcessRunning => false;

            /// <summary>
            /// Both Initialize overloads only store the identifier, which the test later compares
            /// with event identifiers.
            /// </summary>
            public void Initialize(Guid sharedViewModelIdentifer, IDeviceContainer deviceContainer, bool showNotes) => Id = sharedViewModelIdentifer;

            public void Initialize(Guid sharedViewModelIdentifer) => Id = sharedViewModelIdentifer;

            public void InitializeProcess(ISerialDeviceContainer deviceContainer, FirmwareUploadInput firmware) => Processes.Add(firmware);

            public void Dispose()
            {
            }
        }

        /// <summary>A package selector model of one loader, with the events it publishes for that loader.</summary>
        private sealed class Selection
        {
            private readonly IEventAggregator events;
            private readonly List<string> changes = new List<string>();

            public Selection(TestHost host, IDeviceContainer device)
            {
                events = host.Resolve<IEventAggregator>();
                // Changes from other identifiers are kept as "other", so a change that leaks
                // between selectors shows up in TakeChanges.
                events.GetEvent<PackageSelectorStateChangedEvent>().Subscribe(x => changes.Add(x.Identifier == Id ? $"{x.Payload.State}/{x.Payload.Trigger}" : "other"));
                // Records every accepted package whatever its identifier, so a start under the
                // wrong identifier would show here.
                events.GetEvent<LoadingPackageAcceptedEvent>().Subscribe(x => Accepted.Add(x.Payload));
                Model = host.Resolve<IPackageSelectorModel>();
                // Initialize runs after both subscriptions so that changes raised during
                // initialization are captured. Id is already set, because property initializers
                // run before the constructor body.
                Model.Initialize(Id, device);
            }

            public Guid Id { get; } = Guid.NewGuid();

            public IPackageSelectorModel Model { get; }

            public List<FirmwareUploadInput> Accepted { get; } = new List<FirmwareUploadInput>();

            public void Publish<TEvent, TPayload>(TPayload payload) where TEvent : PubSubEvent<TPayload>, new() => events.GetEvent<TEvent>().Publish(payload);

            public void Select(string path) => Publish<PackageFileSelectedUIEvent, IdentifiableEventArgs<string>>(new IdentifiableEventArgs<string>(Id, path));

            /// <summary>
            /// Returns the changes since the last call and clears them, so each assertion sees only
            /// the steps of one action.
            /// </summary>
            public string TakeChanges()
            {
                var taken = string.Join(",", changes);
                changes.Clear();
                return taken;
            }
        }
    }
}
