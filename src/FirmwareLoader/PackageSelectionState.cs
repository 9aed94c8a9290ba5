/*
 * States of package selection: Initial, then validation and compatibility checking, then one of
 * two acknowledgement branches, then ready to load and start uploading. Each Description matches
 * its member name.
 */
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader
{
    public enum PackageSelectionState
    {
        [Description("Initial")] Initial,
        [Description("PackageValidation")] PackageValidation,
        [Description("CompatibilityChecking")] CompatibilityChecking,
        [Description("CompatibilityAcknowledgementNeeded")] CompatibilityAcknowledgementNeeded,
        [Description("CompatibilityAcknowledgementNotNeeded")]
        CompatibilityAcknowledgementNotNeeded,
        [Description("ReadyToLoad")] ReadyToLoad,
        [Description("StartUploading")] StartUploading
    }
}
