using System.IO;

namespace FirmwareManager.FSO
{
    /// <summary>
    ///     Parses file of FSO firmware version
    /// </summary>
    public interface IFsoVersionInformationFileParser
    {
        /// <summary>
        /// Three input forms: raw bytes, a stream or a file path.
        /// </summary>
        FsoVersInfoData ParseFile(byte[] fileContent);

        FsoVersInfoData ParseFile(Stream file);

        FsoVersInfoData ParseFile(string filePath);
    }
}
