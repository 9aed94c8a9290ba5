/*
 * Icons for IFsoCompatibilityInfoViewModel. Unlike ArrowType, each Description adds the suffix
 * Icon to the member name.
 */
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader.Models
{
    public enum StartUploadingIcon
    {
        [Description("RightArrowIcon")] RightArrow,
        [Description("DownArrowIcon")] DownArrow,
        [Description("RightInvalidArrowIcon")] RightInvalidArrow
    }
}
