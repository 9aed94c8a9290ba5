/*
 * Chooses the drive that firmware will be uploaded to and pairs it with its serial port. Drives
 * whose serial port is not valid are dropped first, then drives whose source type is not File; an
 * empty result at either stage shows its own warning dialog and returns a null drive with
 * ComPort.Empty. A single remaining drive is taken without asking, otherwise the user picks one in
 * a dialog. The selector owns the serial port provider and disposes it.
 */
using Core;
using Core.Interfaces;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UserControls.MessageWindowServices;
using Core.UserControls.SelectItemWindowServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace FirmwareManager.FirmwareUpload
{
    internal class FirmwareUploadDriveSelector : IFirmwareUploadDriveSelector
    {
        private const string captionXPath = "/Core/Common/SelectDrive";

        private const string firmwareUpdateTitleXPath = "/FirmwareManager/FirmwareLoader/FirmwareUploadHeader";

        private const string noDrivesConnectedWithUsb = "/FirmwareManager/FirmwareLoader/NoDrivesConnectedWithUsb";

        private const string noDrivesWithFWUploadSupported = "/FirmwareManager/FirmwareLoader/NoDrivesWithFWUploadSupported";

        private readonly ILocalizationProvider localizationProvider;

        private readonly IMessageWindowService messageWindowService;

        private readonly ISelectItemWindowService selectItemWindowService;

        private bool disposedValue;

        private ISerialPortProvider serialPortProvider;

        public FirmwareUploadDriveSelector(
            ISelectItemWindowService selectItemWindowService,
            IMessageWindowService messageWindowService,
            ILocalizationProvider localizationProvider,
            ISerialPortProvider serialPortProvider)
        {
            this.serialPortProvider = serialPortProvider;
            this.selectItemWindowService = selectItemWindowService;
            this.messageWindowService = messageWindowService;
            this.localizationProvider = localizationProvider;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Every path that ends without a drive returns (null, ComPort.Empty). For example, with
        /// three drives where two have valid ports and only one of those has a File source, that
        /// one drive is returned without a dialog.
        /// </summary>
        public (IUiDrive, ComPort) SelectDrive(List<IUiDrive> drives, Window owner)
        {
            if (drives == null)
            {
                return (null, ComPort.Empty);
            }

            // The port check runs before the source check, so the no-connection warning wins when
            // both would apply.
            var validDrives = drives.Where(x => IsConnectionToDriveValid(x)).ToList();
            if (validDrives.Count == 0)
            {
                ShowNoConnectedDrivesMessage();
                return (null, ComPort.Empty);
            }

            var supportedDrives = validDrives.Where(x => IsFirmwareUploadSupported(x)).ToList();
            if (supportedDrives.Count == 0)
            {
                ShowFirmwareUploadIsNotSupportedByAnyDrive();
                return (null, ComPort.Empty);
            }

            if (supportedDrives.Count == 1)
            {
                return Convert(supportedDrives.FirstOrDefault());
            }

            // Each option shows the drive's name and carries the drive itself, which is cast back
            // to IUiDrive after the choice.
            var drivesOptions = supportedDrives.Select(x => new SelectableItem(x.Name, x)).ToList();
            var selectedDrive = selectItemWindowService.ShowDialog(drivesOptions, captionXPath, owner);
            // An Empty selection from the dialog ends with no drive.
            if (selectedDrive == SelectableItem.Empty)
            {
                return (null, ComPort.Empty);
            }

            return Convert(selectedDrive.Value as IUiDrive);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && serialPortProvider != null)
                {
                    serialPortProvider.Dispose();
                    serialPortProvider = null;
                }

                disposedValue = true;
            }
        }

        private (IUiDrive, ComPort) Convert(IUiDrive drive)
        {
            // The port is looked up again here rather than kept from the filtering step; both
            // lookups go through the same provider.
            return (drive, serialPortProvider.GetSerialPort(drive));
        }

        private bool IsConnectionToDriveValid(IUiDrive drive)
        {
            return serialPortProvider.GetSerialPort(drive).IsValid;
        }

        /// <summary>
        /// Only drives whose data source type is File qualify for upload.
        /// </summary>
        private bool IsFirmwareUploadSupported(IUiDrive drive)
        {
            if (drive.DriveProperties.SourceType != DataSourceType.File)
            {
                return false;
            }

            return true;
        }

        private void ShowFirmwareUploadIsNotSupportedByAnyDrive()
        {
            // Uppercased with the invariant culture so the title does not change with the user's
            // locale; a missing translation leaves the title null.
            var firmwareUpdateTitle = localizationProvider.GetTranslation(firmwareUpdateTitleXPath)?.ToUpper(CultureInfo.InvariantCulture);
            var noDrivesWithFWUploadSupportedConnected = localizationProvider.GetTranslation(noDrivesWithFWUploadSupported);
            // Each of the two warnings passes its own fixed identifier into the dialog
            // configuration.
            var messageId = new Guid("ED143CFC-4219-44A6-B48D-49C1A79C2560");
            messageWindowService.ShowDialog(DialogType.Warning, new DialogConfiguration(noDrivesWithFWUploadSupportedConnected, firmwareUpdateTitle, messageId));
        }

        private void ShowNoConnectedDrivesMessage()
        {
            var firmwareUpdateTitle = localizationProvider.GetTranslation(firmwareUpdateTitleXPath)?.ToUpper(CultureInfo.InvariantCulture);
            var noDriveConnected = localizationProvider.GetTranslation(noDrivesConnectedWithUsb);
            var messageId = new Guid("7C755433-850E-4BF9-87EF-6E2956E8A056");
            messageWindowService.ShowDialog(DialogType.Warning, new DialogConfiguration(noDriveConnected, firmwareUpdateTitle, messageId));
        }
    }
}
