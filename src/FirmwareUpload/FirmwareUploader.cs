/*
 * Wraps a loading-package uploader that is created from a factory for each upload and disposed
 * after it. Initialize checks and stores the node, port and progress callback; UploadAsync checks
 * the input and runs UploadFirmware on the thread pool with the stored node and port. During a
 * download, debug callbacks build the message text that each progress callback passes on with its
 * percentage, so the caller sees the latest debug line beside the progress.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Core.Lib;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.Lib.SerialPorts;
using Core.Lib.UnicosLoader.Managers;
using Core.Lib.UnicosLoader.Models;
using Core.Lib.UnicosLoader.NativeWrappers;
using FirmwareManager.Common.Models;

namespace FirmwareManager.FirmwareUpload
{
    internal class FirmwareUploader : IFirmwareUploader
    {
        private bool disposedValue;
        /// <summary>
        /// Translated header plus the latest debug line; null until the first debug callback, so
        /// earlier progress reports pass a null message.
        /// </summary>
        private string downloadingMessage;
        private LocalizationProvider localizationProvider;
        private ICustomLogger logger;
        private Action<int, string> progressNotificationCallback;
        private IUnicosLoadingPackageUploaderFactory unicosLoadingPackageUploaderFactory;

        public FirmwareUploader(IUnicosLoadingPackageUploaderFactory unicosLoadingPackageUploaderFactory, ICustomLogger logger, LocalizationProvider localizationProvider)
        {
            this.localizationProvider = localizationProvider;
            this.unicosLoadingPackageUploaderFactory = unicosLoadingPackageUploaderFactory;
            this.logger = logger;
        }

        public ComPort ConnectionPort { get; private set; } = ComPort.Empty;
        /// <summary>
        /// Default localization path; the work handler overwrites it before each upload.
        /// </summary>
        public string DownloadingMessageXPath { get; set; } = "/FirmwareManager/Views/FirmwareDownloadingInProgress";
        public int Node { get; private set; }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
            Dispose(true);
        }

        /// <summary>
        /// Clears the port and callback first, so a failed call leaves no earlier port or callback
        /// behind; Node keeps its old value on failure. Valid nodes are 0 to 255 inclusive, so 256
        /// or -1 is rejected.
        /// </summary>
        public FirmwareUploadResult Initialize(int node, ComPort port, Action<int, string> progressCallback)
        {
            ConnectionPort = ComPort.Empty;
            progressNotificationCallback = null;

            if (port == null || port == ComPort.Empty)
            {
                return new FirmwareUploadResult(success: false, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/CannotObtainConnectionPort"));
            }

            if (port == ComPort.ImproperType)
            {
                return new FirmwareUploadResult(success: false, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DriveIsNotConnectedToSerialPort"));
            }

            if (node < 0 || node > 255)
            {
                return new FirmwareUploadResult(success: false, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/WrongNode"));
            }

            progressNotificationCallback = progressCallback;
            ConnectionPort = port;
            Node = node;

            return FirmwareUploadResult.Succeded;
        }

        /// <summary>
        /// Checks run in order and the first failure returns an ImproperInputData message formatted
        /// with the name of the failing field; no upload is attempted then.
        /// </summary>
        public async Task<FirmwareUploadResult> UploadAsync(FirmwareUploadInput firmwareInfo)
        {
            if (firmwareInfo == null || ReferenceEquals(firmwareInfo, FirmwareUploadInput.Empty))
            {
                return new FirmwareUploadResult(success: false, string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/ImproperInputData"), nameof(firmwareInfo)));
            }

            if (string.IsNullOrEmpty(firmwareInfo.Path))
            {
                return new FirmwareUploadResult(success: false, string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/ImproperInputData"), nameof(firmwareInfo.Path)));
            }

            if (!LpPackageInfo.IsValid(firmwareInfo.PackageInfo))
            {
                return new FirmwareUploadResult(success: false, string.Format(CultureInfo.InvariantCulture, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/ImproperInputData"), nameof(firmwareInfo.PackageInfo)));
            }

            // The upload runs on a thread pool thread, so uploader callbacks arrive off the
            // caller's thread.
            return await Task.Run(() => UploadFirmware(Node, ConnectionPort, firmwareInfo));
        }

        /// <summary>
        /// Any exception during creation, setup or loading is logged and returned as the generic
        /// DownloadingPackageFailed result instead of propagating.
        /// </summary>
        protected internal FirmwareUploadResult UploadFirmware(int node, ComPort port, FirmwareUploadInput firmwareInfo)
        {
            IUnicosLoadingPackageUploader uploader = null;
            try
            {
                uploader = unicosLoadingPackageUploaderFactory.Create(firmwareInfo.Path);
                uploader.DownloadProgressChanged = DownloadProgressChanged;
                uploader.DownloadDebugCallback = DownloadDebugCallback;

                // Initialize uploader.
                uploader.SelectNode(node);

                SoftwareSetInfo softwareSet = firmwareInfo.SelectedSoftwareSet;
                // When no software set is marked default, FirstOrDefault gives null, and the
                // exception from the next access is caught below.
                if (softwareSet == null)
                {
                    logger.Warn("Passed selected software set is null. Taking default software set.");
                    softwareSet = firmwareInfo.PackageInfo.SoftwareSets.FirstOrDefault(x => x.IsDefault);
                }

                OperationResult result = uploader.LoadSoftwareSet(softwareSet.Number, port);
                // The result carries the uploader's error text and log file path whatever the
                // outcome.
                return new FirmwareUploadResult(result.Success, result.ErrorsText, uploader.LogFileNamePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                return new FirmwareUploadResult(success: false, localizationProvider.GetTranslation("/FirmwareManager/FirmwareUploader/DownloadingPackageFailed"));
            }
            finally
            {
                // Callbacks are detached before disposal so the uploader cannot call back into
                // this instance afterwards.
                if (uploader != null)
                {
                    uploader.DownloadProgressChanged = null;
                    uploader.DownloadDebugCallback = null;
                    uploader.Dispose();
                }
            }
        }

        /// <summary>
        /// Only drops references; the factory and logger are not disposed here, and later calls on
        /// this instance fail.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    localizationProvider = null;
                    progressNotificationCallback = null;
                    logger = null;
                    unicosLoadingPackageUploaderFactory = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Logs the raw line and stores it after the translated header with a CRLF, for the next
        /// progress report.
        /// </summary>
        private void DownloadDebugCallback(string message)
        {
            downloadingMessage = localizationProvider.GetTranslation(DownloadingMessageXPath) + "\r\n" + message;

            logger.Debug(message);
        }

        /// <summary>
        /// Passes each percentage on with the latest message; with no callback stored the update is
        /// dropped.
        /// </summary>
        private void DownloadProgressChanged(int progress)
        {
            progressNotificationCallback?.Invoke(progress, downloadingMessage);
        }
    }
}
