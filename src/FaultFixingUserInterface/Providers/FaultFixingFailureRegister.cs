/*
 * Remembers which drives failed, keyed by the triple of channel, node and serial number.
 * Value-tuple equality compares all three parts, so the same serial number on another node is a
 * separate entry.
 */
using System.Collections.Generic;

namespace FirmwareManager.FaultFixingUserInterface.Providers
{
    /// <summary>The drives, by channel, node and serial number, whose service pack upload failed.</summary>
    public class FaultFixingFailureRegister : IFaultFixingFailureRegister
    {
        /// <summary>
        /// A set, so recording a failure twice keeps a single entry, and clearing an absent entry
        /// does nothing.
        /// </summary>
        private readonly HashSet<(int Channel, int Node, string SerialNumber)> failures = new HashSet<(int Channel, int Node, string SerialNumber)>();

        public bool AlreadyFailed(int channel, int node, string serialNumber)
        {
            return this.failures.Contains((channel, node, serialNumber));
        }

        public void Clear(int channel, int node, string serialNumber)
        {
            this.failures.Remove((channel, node, serialNumber));
        }

        public void Failed(int channel, int node, string serialNumber)
        {
            this.failures.Add((channel, node, serialNumber));
        }
    }
}
