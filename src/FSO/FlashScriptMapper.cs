/*
 * Reads a flash script and records, for each of five known firmware files, the data file name the
 * script assigns to it, so callers can turn a firmware file name into the name used inside the
 * package. Initialize rebuilds the map by scanning the stream line by line, and GetDataFileName
 * then looks names up in it, returning null for names never found.
 */
using Core.Lib.Interface;
using System.Collections.Generic;
using System.IO;

namespace FirmwareManager.FSO
{
    internal class FlashScriptMapper : IFlashScriptMapper
    {
        private readonly ICustomLogger logger;

        /// <summary>
        /// Keys are the assignment prefixes searched for, case-insensitively, in each script line;
        /// values are the firmware file names that become keys of dataFileNameMap.
        /// </summary>
        private readonly Dictionary<string, string> fsoFilesToFlashVariablesMap = new Dictionary<string, string>
        {
            { "CPU1.data=", FsoFileNames.CPU1FIRM },
            { "CPU2.data=", FsoFileNames.CPU2FIRM },
            { "FPGA.data=", FsoFileNames.FPGAFIRM },
            { "DYN.data=", FsoFileNames.FSODYN },
            { "VERS.data=", FsoFileNames.FSOVERS }
        };

        private Dictionary<string, string> dataFileNameMap = new Dictionary<string, string>();

        public FlashScriptMapper(ICustomLogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Each prefix writes its own distinct key, so the counts are equal only once all five
        /// prefixes have been found.
        /// </summary>
        public bool IsInitialized => dataFileNameMap.Count == fsoFilesToFlashVariablesMap.Count;

        public string GetDataFileName(string fsoFileName)
        {
            return dataFileNameMap.ContainsKey(fsoFileName) ? dataFileNameMap[fsoFileName] : null;
        }

        public void Initialize(Stream flashScriptFileContent)
        {
            // The map is replaced before any check, so a null stream or a partial parse never
            // keeps names from an earlier script.
            dataFileNameMap = new Dictionary<string, string>();
            if (flashScriptFileContent == null || flashScriptFileContent == Stream.Null)
            {
                logger.Error("FlashScriptFileContent is empty.");
                return;
            }

            // Rewinds so a stream that was already read is scanned from its start; the
            // StreamReader disposes the stream when it is done.
            flashScriptFileContent.Position = 0;
            using (var iStream = new StreamReader(flashScriptFileContent))
            {
                string line;
                do
                {
                    line = iStream.ReadLine();
                    SearchForKeyword(line);
                    // Stops as soon as all five names are known, so later assignments of the same
                    // prefix are not read; the final null line ends the loop otherwise.
                    if (IsInitialized)
                    {
                        return;
                    }

                } while (line != null);
            }
        }

        private void SearchForKeyword(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }

            foreach (var keyValuePair in fsoFilesToFlashVariablesMap)
            {
                int keyPosition = line.IndexOf(keyValuePair.Key, System.StringComparison.OrdinalIgnoreCase);
                if (keyPosition != -1)
                {
                    // Takes the rest of the line after the prefix, trimmed: for "set CPU1.data=
                    // fw_a.bin " the prefix is found at index 4 and the CPU1 entry becomes
                    // "fw_a.bin".
                    dataFileNameMap[keyValuePair.Value] = line.Substring(keyPosition + keyValuePair.Key.Length)?.Trim() ?? string.Empty;
                }
            }
        }
    }
}
