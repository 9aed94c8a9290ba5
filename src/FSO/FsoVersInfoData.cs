namespace FirmwareManager.FSO
{
    using System.Linq;

    /// <summary>
    /// Data structure corresponding to FSO_VERS.dat
    /// </summary>
    public class FsoVersInfoData
    {
        /// <summary>
        /// Length of the MRP data.
        /// </summary>
        public const uint LenMrpData = 22u;

        /// <summary>
        /// Gets the version stored in FpgaVers as string.
        /// </summary>
        public string FpgaVersString => "0x" + this.FpgaVers.ToString("X4");

        /// <summary>
        /// Gets the version stored in SwVers as string.
        /// </summary>
        public string SwVersString
        {
            get
            {
                var majorVersion = (this.SwVers >> 24) & 0xFF;
                var minorVersion = (this.SwVers >> 16) & 0xFF;
                var patchVersion = (this.SwVers >> 8) & 0xFF;
                var build = this.SwVers & 0xFF;
                return majorVersion.ToString().PadLeft(3, '0') + '.'
                       + minorVersion.ToString().PadLeft(3, '0') + '.'
                       + patchVersion.ToString().PadLeft(3, '0') + '.'
                       + build.ToString().PadLeft(3, '0');
            }
        }

        /// <summary>
        /// Gets or sets the CRC.
        /// </summary>
        public uint Crc { get; set; }

        /// <summary>
        /// Gets or sets the type of the FPGA.
        /// </summary>
        /// <value>
        /// The type of the FPGA.
        /// </value>
        public ushort FpgaType { get; set; }

        /// <summary>
        /// Gets or sets the FPGA version.
        /// </summary>
        /// <value>
        /// The FPGA vers.
        /// </value>
        public ushort FpgaVers { get; set; }

        /// <summary>
        /// Gets or sets the MRP data.
        /// </summary>
        /// <value>
        /// The MRP data.
        /// </value>
        public byte[] MrpData { get; set; } = new byte[FsoVersInfoData.LenMrpData];

        /// <summary>
        /// Gets or sets the SW id.
        /// </summary>
        public uint SwId { get; set; }

        /// <summary>
        /// Gets or sets the SW vers.
        /// </summary>
        public uint SwVers { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        /// bool value.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is FsoVersInfoData other))
            {
                return false;
            }

            // When either side has null MrpData the two are never equal, not even to itself;
            // GetHashCode skips null MrpData instead.
            if (this.Crc != other.Crc
                || this.SwId != other.SwId
                || this.SwVers != other.SwVers
                || this.FpgaVers != other.FpgaVers
                || this.FpgaType != other.FpgaType
                || this.MrpData is null
                || other.MrpData is null
                || !this.MrpData.SequenceEqual(other.MrpData))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// int value
        /// </returns>
        public override int GetHashCode()
        {
            // FNV-style mixing over every field that Equals compares, so equal objects always
            // produce the same hash. Overflow wraps, which is the default for unchecked code.
            const int regularPrime = 16777619;
            const int offsetBasis = unchecked((int)2166136261);
            var hash = offsetBasis;

            hash = (hash * regularPrime) ^ this.Crc.GetHashCode();
            hash = (hash * regularPrime) ^ this.SwId.GetHashCode();
            hash = (hash * regularPrime) ^ this.SwVers.GetHashCode();
            hash = (hash * regularPrime) ^ this.FpgaVers.GetHashCode();
            hash = (hash * regularPrime) ^ this.FpgaType.GetHashCode();
            if (this.MrpData != null)
            {
                foreach (var value in this.MrpData)
                {
                    hash = (hash * regularPrime) ^ value;
                }
            }

            return hash;
        }
    }
}
