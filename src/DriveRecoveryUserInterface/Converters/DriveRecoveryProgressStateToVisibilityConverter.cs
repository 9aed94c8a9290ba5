/*
 * Closes the generic enum-to-visibility converter over DriveRecoveryProgressState and adds no
 * members of its own.
 */
using Core.UserControls;
using FirmwareManager.DriveRecoveryUserInterface.Models;

namespace FirmwareManager.DriveRecoveryUserInterface.Converters
{
    public class DriveRecoveryProgressStateToVisibilityConverter : EnumToVisibilityConverter<DriveRecoveryProgressState>
    {
    }
}
