/*
 * Shared base for the drive explorers. It lists the available serial ports, waits for each one to
 * become accessible, then hands the ports to a scanner resolved from the container. The actual
 * scan call is left to the subclass override. ScanFirstDevice narrows that result to the first
 * non-empty device. The resolved scanner is disposed as soon as the override returns, so overrides
 * must not keep a reference to it.
 */
using Core.Lib.Interface;
using Core.Lib.SerialPorts;
using Core.Utils.Interfaces;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FirmwareManager.Common.Providers
{
    internal abstract class SerialDrivesExplorer
    {
        /// <summary>
        /// Upper bound on accessibility attempts per port in WaitForPortAccess.
        /// </summary>
        private const int portAccessibilityCheckingCount = 10;
        private readonly IUnityContainer container;
        private readonly ISerialPortProvider serialPortProvider;

        public SerialDrivesExplorer(
            ICustomLogger logger,
            ILocalizationProvider localizationProvider,
            ISerialPortProvider serialPortProvider,
            IUnityContainer container,
            IActionWithProgressProvider actionWithProgressProvider)
        {
            this.ActionWithProgressProvider = actionWithProgressProvider;
            this.LocalizationProvider = localizationProvider;
            this.Logger = logger;
            this.serialPortProvider = serialPortProvider;
            this.container = container;
        }

        protected IActionWithProgressProvider ActionWithProgressProvider { get; }

        protected ILocalizationProvider LocalizationProvider { get; }

        protected ICustomLogger Logger { get; }

        protected internal SerialPortDevice ScanFirstDevice(CancellationToken token)
        {
            var drives = this.ScanDevices(token);
            if (drives.Count == 0)
            {
                return SerialPortDevice.Empty;
            }

            // Empty entries are skipped, so a result that holds only Empty still ends as Empty.
            return drives.FirstOrDefault(x => x != SerialPortDevice.Empty) ?? SerialPortDevice.Empty;
        }

        protected List<SerialPortDevice> ScanDevices(CancellationToken token)
        {
            var ports = serialPortProvider.GetAvailableSerialPorts().ToList();
            if (ports.Count == 0)
            {
                return new List<SerialPortDevice>();
            }

            foreach (var port in ports)
            {
                // Cancellation is checked once per port, before the possibly slow accessibility
                // wait, so a cancel takes effect between ports as an OperationCanceledException.
                token.ThrowIfCancellationRequested();
                this.WaitForPortAccess(port);
            }

            // The using block disposes the scanner even when the override throws.
            using (var scanner = container.Resolve<ISerialPortDeviceScanner>())
            {
                return this.ScanDevices(scanner, ports, token);
            }
        }

        protected abstract List<SerialPortDevice> ScanDevices(
            ISerialPortDeviceScanner scanner,
            List<ComPort> ports,
            CancellationToken token);

        private void WaitForPortAccess(ComPort port)
        {
            // Up to ten tries with no pause between them, each passing 1,000 as the read and write
            // timeout. A port that never becomes accessible stays in the list, so it is still
            // scanned after the tenth failed try.
            for (var i = 0; i < portAccessibilityCheckingCount; i++)
            {
                const int readTimeout = 1_000;
                const int writeTimeout = 1_000;
                if (serialPortProvider.IsPortAccessible(port, readTimeout, writeTimeout))
                {
                    return;
                }
            }
        }
    }
}
