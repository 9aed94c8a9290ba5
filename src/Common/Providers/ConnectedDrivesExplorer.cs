/*
 * Discovers every drive reachable over the serial ports. It runs the base explorer's shared scan
 * under a cancellable progress display with a translated title and text. Cancellation exceptions
 * reach the caller unchanged. Any other failure is logged and becomes an empty list, so callers
 * see no drives rather than an error. The port-specific step is the override below, which asks the
 * resolved scanner for a plain scan of the whole port list.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Utils.Interfaces;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FirmwareManager.Common.Providers
{
    internal class ConnectedDrivesExplorer : SerialDrivesExplorer, IConnectedDrivesExplorer
    {
        public ConnectedDrivesExplorer(
            ICustomLogger logger,
            ILocalizationProvider localizationProvider,
            ISerialPortProvider serialPortProvider,
            IUnityContainer container,
            IActionWithProgressProvider actionWithProgressProvider)
            : base(logger, localizationProvider, serialPortProvider, container, actionWithProgressProvider)
        {
        }

        public async Task<List<SerialPortDevice>> DiscoverDrivesAsync()
        {
            try
            {
                return await this.ActionWithProgressProvider.ProgressWithCancellation(
                    token => this.ScanDevices(token),
                    this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DiscoveringDrivesTitle"),
                    this.LocalizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DiscoveringDrives"));
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that a cancelled discovery is not mistaken for a scan that simply
                // found nothing.
                throw;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());
                return new List<SerialPortDevice>();
            }
        }

        protected override List<SerialPortDevice> ScanDevices(
            ISerialPortDeviceScanner scanner,
            List<ComPort> ports,
            System.Threading.CancellationToken token)
        {
            // A null scanner or port list yields an empty list instead of an exception.
            if (scanner == null || ports == null)
            {
                return new List<SerialPortDevice>();
            }

            return scanner.Scan(ports, token);
        }
    }
}
