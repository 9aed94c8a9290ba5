/*
 * Finds fault log entries that carry the FSO boot diagnose code on a connected drive and reads
 * flag bits from their hexadecimal aux code. GetFsoBootFaults filters and sorts the log newest
 * first, and GetLastFsoDiagnoseEvent takes the head of that list. IsFpgaBitSet and IsSwBitSet
 * share IsBitSet, which reports a bit only for an entry with that same fault code.
 */
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManager.FSO
{
    /// <inheritdoc />
    public class FsoDiagnoseEventProvider : IFsoDiagnoseEventProvider
    {
        private const int fpgaBit = 14;
        private const string fsoBootDiagnoseEventCode = "B791";
        private const int swBit = 15;
        private readonly ICustomLogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsoDiagnoseEventProvider"/> class.
        /// </summary>
        public FsoDiagnoseEventProvider(ICustomLogger logger)
        {
            this.logger = logger;
        }

        /// <inheritdoc />
        public FaultLogMessage GetLastFsoDiagnoseEvent(IUiDrive drive)
        {
            // The list is sorted newest first, so this is the latest matching entry. An empty list
            // (no drive, disconnected or failed read) yields null, which IsBitSet treats as no
            // bits set.
            return GetFsoBootFaults(drive).FirstOrDefault();
        }

        /// <inheritdoc />
        public bool IsFpgaBitSet(FaultLogMessage message)
        {
            return IsBitSet(message, fpgaBit);
        }

        /// <inheritdoc />
        public bool IsSwBitSet(FaultLogMessage message)
        {
            return IsBitSet(message, swBit);
        }

        private static bool IsBitSet(FaultLogMessage message, int bit)
        {
            uint auxCode;

            if (message == null || string.IsNullOrWhiteSpace(message.Fault) || string.IsNullOrWhiteSpace(message.AuxCode))
            {
                // Invalid diag event. Bits are not set.
                return false;
            }

            // The fault text is trimmed and compared case-insensitively, the same rule
            // GetFsoBootFaults uses to select entries.
            if (!string.Equals(message.Fault.Trim(), fsoBootDiagnoseEventCode, StringComparison.OrdinalIgnoreCase))
            {
                // Not FSO related diag event. Do not care about auxCode. Bits are not set.
                return false;
            }

            // Base 16 parsing: "C000" gives 0xC000, which has bits 14 and 15 set, and "4000" sets
            // only bit 14. Text that is not hex throws here, and this method does not catch it.
            auxCode = Convert.ToUInt32(message.AuxCode, 16);
            // 1u << 14 is 0x4000 and 1u << 15 is 0x8000.
            return (auxCode & (1u << bit)) != 0;
        }

        /// <summary>
        /// Return ordered FSO diagnostic events from drive.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <returns>Ordered FSO diagnostic events.</returns>
        private List<FaultLogMessage> GetFsoBootFaults(IUiDrive drive)
        {
            if (drive == null || !drive.IsConnected)
            {
                logger.Error("Drive null or disconnected");
                return new List<FaultLogMessage>();
            }

            try
            {
                // The null-conditional q?.Fault drops null entries as well as entries with a blank
                // fault.
                return drive.GetFaultLogger().GetMessages()
                    .Where(q => !string.IsNullOrWhiteSpace(q?.Fault) && string.Equals(q.Fault.Trim(), fsoBootDiagnoseEventCode, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.GetTime())
                    .ToList();
            }
            catch (Exception exc)
            {
                // Any exception from the fault logger is logged and turns into an empty list, so
                // GetLastFsoDiagnoseEvent returns null.
                logger.Error($"Issue fetching FSO boot diagnose event: {exc}");
                return new List<FaultLogMessage>();
            }
        }
    }
}
