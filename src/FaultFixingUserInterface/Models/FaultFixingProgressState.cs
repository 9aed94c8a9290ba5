/*
 * Stages of the fault fixing interface, from initial info through settings and fixing to Done or
 * Failed; each Description equals its member name.
 */
using System.ComponentModel;

namespace FirmwareManager.FaultFixingUserInterface.Models
{
    public enum FaultFixingProgressState
    {
        [Description("InitialInfo")] InitialInfo,
        [Description("Settings")] Settings,
        [Description("FaultFixing")] FaultFixing,
        [Description("Done")] Done,
        [Description("Failed")] Failed
    }
}
