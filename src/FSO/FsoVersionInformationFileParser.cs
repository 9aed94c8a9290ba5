namespace FirmwareManager.FSO
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;

    using Core.Lib.Interface;

    /// <summary>
    /// Parser for FSO module version info data file.
    /// </summary>
    /// <seealso cref="FirmwareManager.FSO.IFsoVersionInformationFileParser" />
    public class FsoVersionInformationFileParser : IFsoVersionInformationFileParser
    {
        private const int crcFieldOffset = 0x00;

        private const int fpgaTypeFieldOffset = 0x24;

        /// <summary>
        /// Fields in the 38-byte file: CRC at 0, MRP data at 4 to 25 (22 bytes), SwId at 26, SwVers
        /// at 30, FpgaVers at 34 and FpgaType at 36, all read in the platform's byte order.
        /// </summary>
        private const int fpgaVersFieldOffset = 0x22;

        private const int mrpFieldOffset = 4;

        private const int swIdFieldOffset = 0x1A;

        private const int swVersFieldOffset = 0x1E;

        private const int versInfoDataFileExpectedLength = 38;

        private readonly IFileSystem fileSystem;

        private readonly ICustomLogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsoVersionInformationFileParser" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="fileSystem">The file system.</param>
        public FsoVersionInformationFileParser(
            ICustomLogger logger,
            IFileSystem fileSystem)
        {
            this.logger = logger;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Parses the file and creates <see cref="FsoVersInfoData"/> object.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><see cref="FsoVersInfoData"/> object read from <paramref name="filePath"/> file or null.</returns>
        public FsoVersInfoData ParseFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                this.logger.Warn($"Unable to parse FSO VersInfoData - incorrect Path");
                return null;
            }

            if (!this.fileSystem.File.Exists(filePath))
            {
                // Only logs a warning; opening the file below then throws, and the catch turns that
                // into a null result.
                this.logger.Warn($"Unable to parse FSO VersInfoData - file '{filePath}' does not exist");
            }

            try
            {
                var file = this.fileSystem.FileStream.New(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The stream is closed by the BinaryReader in the stream overload, so it is not
                // closed here.
                return this.ParseFile(file);
            }
            catch (Exception e)
            {
                this.logger.Error($"Error while parsing FSO VersInfoData file: {e}");
                return null;
            }
        }

        /// <summary>
        /// Parses the file stream and creates <see cref="FsoVersInfoData"/> object.
        /// </summary>
        /// <param name="file">The file stream.</param>
        /// <returns><see cref="FsoVersInfoData"/> object read from <paramref name="file"/> stream or null.</returns>
        public FsoVersInfoData ParseFile(Stream file)
        {
            if (file is null)
            {
                this.logger.Warn($"Unable to parse FSO VersInfoData - incorrect stream");
                return null;
            }

            try
            {
                // Disposing the reader also closes the caller's stream, so a stream passed in
                // cannot be used afterwards.
                using (BinaryReader theReader = new BinaryReader(file))
                {
                    // Rewinds first, so a stream the caller has already read from is still parsed
                    // from its start. This needs a seekable stream; otherwise the catch returns
                    // null.
                    theReader.BaseStream.Position = 0;
                    byte[] buffer = theReader.ReadBytes(versInfoDataFileExpectedLength);

                    return this.ParseFile(buffer);
                }
            }
            catch (Exception e)
            {
                this.logger.Error($"Error while parsing FSO VersInfoData file: {e}");
                return null;
            }
        }

        /// <summary>
        /// Parses the file content and creates <see cref="FsoVersInfoData"/> object.
        /// </summary>
        /// <param name="fileContent">The content of the file.</param>
        /// <returns><see cref="FsoVersInfoData"/> object read from <paramref name="fileContent"/> content or null.</returns>
        public FsoVersInfoData ParseFile(byte[] fileContent)
        {
            // Files longer than 38 bytes are accepted and the extra bytes are ignored. Shorter
            // ones return null before any BitConverter call could go past the end.
            if (fileContent is null || fileContent.Length < versInfoDataFileExpectedLength)
            {
                this.logger.Warn($"Unable to parse FSO VersInfoData - incorrect format");
                return null;
            }

            return new FsoVersInfoData
                       {
                           Crc = BitConverter.ToUInt32(fileContent, crcFieldOffset),
                           MrpData = fileContent.Skip(mrpFieldOffset).Take((int)FsoVersInfoData.LenMrpData).ToArray(),
                           SwId = BitConverter.ToUInt32(fileContent, swIdFieldOffset),
                           SwVers = BitConverter.ToUInt32(fileContent, swVersFieldOffset),
                           FpgaVers = BitConverter.ToUInt16(fileContent, fpgaVersFieldOffset),
                           FpgaType = BitConverter.ToUInt16(fileContent, fpgaTypeFieldOffset),
                       };
        }
    }
}
