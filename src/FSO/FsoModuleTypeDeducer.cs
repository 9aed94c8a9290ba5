/*
 * Identifies the FSO module type by matching the first 15 bytes of the version info's MrpData
 * against a fixed table of ASCII codes. Null data, data shorter than 15 bytes, and data that
 * matches no entry all give UnknownOrNotSupported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FirmwareManager.FSO
{
    public class FsoModuleTypeDeducer : IFsoModuleTypeDeducer
    {
        private readonly int fsoRevisionCharacterCount = 15;
        /// <summary>
        /// Byte-array keys compare by reference, so a dictionary lookup would never find a match;
        /// Deduce scans the entries with SequenceEqual instead.
        /// </summary>
        private readonly Dictionary<byte[], FsoModuleType> mrpToTypeMap = new Dictionary<byte[], FsoModuleType>()
        {
            { Encoding.ASCII.GetBytes("3AXD50000012090"), FsoModuleType.Fso12 },
            { Encoding.ASCII.GetBytes("3AXD50000013190"), FsoModuleType.Fso21 }
        };

        public FsoModuleType Deduce(FsoVersInfoData versionInfo)
        {
            if (versionInfo?.MrpData == null || versionInfo.MrpData.Length < fsoRevisionCharacterCount)
            {
                return FsoModuleType.UnknownOrNotSupported;
            }

            foreach (var pair in mrpToTypeMap)
            {
                // Only the leading 15 bytes are compared, so any bytes after them do not affect
                // the result.
                if (pair.Key.SequenceEqual(versionInfo.MrpData.Take(fsoRevisionCharacterCount)))
                {
                    return pair.Value;
                }
            }

            return FsoModuleType.UnknownOrNotSupported;
        }
    }
}
