/*
 * States of the FSO update information step. Each Description matches its member name except the
 * second.
 */
using System.ComponentModel;

namespace FirmwareManager.FSO
{
    public enum FsoUpdateInformationState
    {
        [Description("Initial")] Initial,

        /// <summary>
        /// This Description reads PackageIncopatibleOrUpdateNotNeeded, not the member name, so any
        /// lookup by description must use that exact text.
        /// </summary>
        [Description("PackageIncopatibleOrUpdateNotNeeded")]
        PackageIncompatibleOrUpdateNotNeeded,
        [Description("ReadyToBeUploaded")] ReadyToBeUploaded,
        [Description("ReadyToFixUnstableFso")] ReadyToFixUnstableFso
    }
}
