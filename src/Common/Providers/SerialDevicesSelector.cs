/*
 * Picks one serial device from a discovery result and asks the user only when there is a real
 * choice. A null or empty list shows an alert saying no drives are connected and returns
 * SerialPortDevice.Empty. A single device is returned without any dialog. Several devices are
 * listed by port display name in a selection window. The caller never receives null: a null entry,
 * a closed dialog or an unexpected value all become Empty.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Lib.UserControls.MessageWindowServices;
using Core.UserControls.SelectItemWindowServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace FirmwareManager.Common.Providers
{
    internal class SerialDevicesSelector : ISerialDevicesSelector
    {
        /// <summary>
        /// Handed to the selection window as a key; unlike the two keys below, this class does not
        /// translate it itself.
        /// </summary>
        private const string captionXPath = "/Core/Common/SelectDrive";
        private readonly ILocalizationProvider localizationProvider;
        private readonly IMessageWindowService messageWindowService;
        private readonly ISelectItemWindowService selectItemWindowService;
        private readonly string firmwareUpdateTitleXPath = "/FirmwareManager/FirmwareLoader/FirmwareUploadHeader";
        private readonly string noDrivesConnectedWithUsb = "/FirmwareManager/FirmwareLoader/NoDrivesConnectedWithUsb";

        public SerialDevicesSelector(
            ISelectItemWindowService selectItemWindowService,
            IMessageWindowService messageWindowService,
            ILocalizationProvider localizationProvider)
        {
            this.selectItemWindowService = selectItemWindowService;
            this.messageWindowService = messageWindowService;
            this.localizationProvider = localizationProvider;
        }

        public SerialPortDevice SelectDevice(
            List<SerialPortDevice> devices,
            Window owner)
        {
            if (devices == null || devices.Count == 0)
            {
                // The title is upper-cased with the invariant culture, and the null-conditional
                // call leaves it null if no translation comes back. The fixed Guid is passed to
                // the dialog configuration unchanged.
                this.messageWindowService.ShowDialog(
                    DialogType.Alert,
                    new DialogConfiguration(
                        this.localizationProvider.GetTranslation(this.noDrivesConnectedWithUsb),
                        this.localizationProvider.GetTranslation(this.firmwareUpdateTitleXPath)?.ToUpper(
                            CultureInfo.InvariantCulture),
                        new Guid("7C755433-850E-4BF9-87EF-6E2956E8A056"),
                        MessageBoxButton.OK),
                    string.Empty,
                    owner);

                return SerialPortDevice.Empty;
            }

            if (devices.Count == 1)
            {
                return devices.First() ?? SerialPortDevice.Empty;
            }

            // Each item shows the port's display name and carries the device itself, so the chosen
            // item's Value can be cast straight back.
            var selectableItems = devices.Select(x => new SelectableItem(x.Port.DisplayName, x)).ToList();
            // A dialog that returns null, or a Value that is not a SerialPortDevice, yields null
            // here; both cases end as Empty below.
            var selectedDevice = this.selectItemWindowService.ShowDialog(selectableItems, captionXPath, owner)
                ?.Value as SerialPortDevice;

            return selectedDevice ?? SerialPortDevice.Empty;
        }
    }
}
