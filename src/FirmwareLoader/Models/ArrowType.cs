/*
 * Arrow icons used by ICompatibilityInfoViewModel.Configure; each Description equals its member
 * name.
 */
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader.Models
{
    public enum ArrowType
    {
        [Description("RightArrow")] RightArrow,
        [Description("DownArrow")] DownArrow,
        [Description("RightInvalidArrow")] RightInvalidArrow
    }
}
