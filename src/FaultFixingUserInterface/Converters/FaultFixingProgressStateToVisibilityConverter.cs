/*
 * Maps FaultFixingProgressState values to visibility through the generic enum converter.
 */
using Core.UserControls;
using FirmwareManager.FaultFixingUserInterface.Models;

namespace FirmwareManager.FaultFixingUserInterface.Converters
{
    public class FaultFixingProgressStateToVisibilityConverter : EnumToVisibilityConverter<FaultFixingProgressState>
    {
    }
}
