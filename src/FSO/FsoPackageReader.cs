/*
 * Opens a firmware package, keeps its entries as ZipStreams and serves the decrypted content of an
 * entry by firmware file name. Initialize clears earlier state, decompresses the package either
 * directly or, when that yields nothing, after decrypting the whole file, and then passes the
 * flash script entry to the flash script mapper. IsInitialized mirrors whether the mapper found
 * all its names. GetContent translates a firmware name through the mapper and decrypts the
 * matching entry; errors while reading or decrypting are logged and become Stream.Null or an empty
 * list.
 */
using Core.Interfaces;
using Core.Lib.Files.Zip;
using Core.Lib.Interface;
using Core.Lib.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace FirmwareManager.FSO
{
    internal class FsoPackageReader : IFsoPackageReader
    {
        private const string flashScriptName = "flash.cmd";

        /// <summary>
        /// Names of the settings looked up in settingsProvider: the content key decrypts single
        /// entries, the secret key decrypts a whole package that is not a plain archive.
        /// </summary>
        private const string fsoContentKey = "FsoContentKey";

        private const string fsoSecretKey = "FsoSecretKey";

        private readonly ICompressor compressor;

        private readonly IFileSystem fileSystem;

        private readonly IFlashScriptMapper flashScriptParser;

        private readonly ICustomLogger logger;

        private readonly IConfigurationSettingsProvider settingsProvider;

        private readonly IStreamConverter streamConverter;

        private readonly IStreamProtection streamProtection;

        private bool disposedValue;

        /// <summary>
        /// Owned by this reader: Clear disposes every entry before the list is emptied.
        /// </summary>
        private List<ZipStream> fsoFirmwareFiles = new List<ZipStream>();

        public FsoPackageReader(
            ICompressor compressor,
            IFileSystem fileSystem,
            IFlashScriptMapper flashScriptParser,
            IConfigurationSettingsProvider settingsProvider,
            IStreamProtection streamProtection,
            IStreamConverter streamConverter,
            ICustomLogger logger)
        {
            this.streamConverter = streamConverter;
            this.streamProtection = streamProtection;
            this.settingsProvider = settingsProvider;
            this.flashScriptParser = flashScriptParser;
            this.compressor = compressor;
            this.fileSystem = fileSystem;
            this.logger = logger;
        }

        public string FirmwarePackageName { get; private set; }

        public bool IsInitialized { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Stream GetContent(string fsoFileName)
        {
            // Falls back to the given name when the mapper has no mapping, which is how the flash
            // script itself is found, since its name is not a mapped firmware name.
            var fileName = flashScriptParser.GetDataFileName(fsoFileName) ?? fsoFileName;
            // Matches by case-insensitive suffix so entries inside folders are found; when several
            // entries end with the name, the first in list order is used.
            var zipStream = fsoFirmwareFiles.FirstOrDefault(x => x.FileName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            if (zipStream?.Stream == null)
            {
                return Stream.Null;
            }

            try
            {
                // The entry is copied into a memory stream and decrypted with the content key; a
                // null result or any exception gives Stream.Null, so callers test only for that.
                return streamProtection.Decrypt(streamConverter.ToMemoryStream(zipStream.Stream), settingsProvider[fsoContentKey]) ?? Stream.Null;
            }
            catch (Exception exception)
            {
                logger.Error(exception.ToString());
                return Stream.Null;
            }
        }

        public void Initialize(string firmwarePath)
        {
            // Clearing first means an invalid path leaves the reader uninitialized and without
            // entries from a previous package.
            Clear();
            if (string.IsNullOrWhiteSpace(firmwarePath))
            {
                logger.Warn("Unable to FetchVersInfoData - package path was null or empty.");
                return;
            }

            if (!fileSystem.File.Exists(firmwarePath))
            {
                logger.Warn($"Unable to FetchVersInfoData - { firmwarePath } doesn't exist.");
                return;
            }

            FirmwarePackageName = firmwarePath;
            // Entries must be loaded before the flash script is requested, because GetContent
            // searches them; if loading failed, the mapper receives Stream.Null and stays
            // uninitialized.
            fsoFirmwareFiles = ReadFilesContents();
            flashScriptParser.Initialize(GetContent(flashScriptName));
            IsInitialized = flashScriptParser.IsInitialized;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Clear();
                }

                disposedValue = true;
            }
        }

        private void Clear()
        {
            FirmwarePackageName = string.Empty;
            IsInitialized = false;
            if (fsoFirmwareFiles == null)
            {
                return;
            }

            fsoFirmwareFiles.ForEach(x => { x.Dispose(); });
            fsoFirmwareFiles.Clear();
        }

        private List<ZipStream> ReadFilesContents()
        {
            try
            {
                // First tries the package as a plain archive; a null or empty result falls through
                // to decryption.
                var filesContent = compressor.Decompress(FirmwarePackageName, false);
                if (filesContent != null && filesContent.Count > 0)
                {
                    return filesContent;
                }

                using (var fileStream = fileSystem.File.Open(FirmwarePackageName, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is decrypted with the secret key and the decrypted stream is
                    // then decompressed; a null decryption result gives an empty list.
                    var decryptedStream = streamProtection.Decrypt(fileStream, settingsProvider[fsoSecretKey]);
                    if (decryptedStream == null)
                    {
                        return new List<ZipStream>();
                    }

                    return compressor.Decompress(decryptedStream, false);
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc.ToString());
                return new List<ZipStream>();
            }
        }
    }
}
