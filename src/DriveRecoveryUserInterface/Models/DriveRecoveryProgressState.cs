/*
 * Stages of the drive recovery interface. Each Description attribute repeats its member name, so
 * text read from the attribute matches the enum name.
 */
using System.ComponentModel;

namespace FirmwareManager.DriveRecoveryUserInterface.Models
{
    public enum DriveRecoveryProgressState
    {
        [Description("PanelScreenVisibleUserActionRequired")] PanelScreenVisibleUserActionRequired,
        [Description("Prerequisites")] Prerequisites,
        [Description("DriveRecovery")] DriveRecovery,
        [Description("RecoveryFailed")] RecoveryFailed
    }
}
