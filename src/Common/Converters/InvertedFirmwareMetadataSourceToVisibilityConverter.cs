/*
 * Closes the generic InvertedEnumToVisibilityConverter over FirmwareMetadataSource so XAML can use
 * it as a non-generic converter.
 */
using Core.UserControls;
using FirmwareManager.Common.Models;

namespace FirmwareManager.Common.Converters
{
    public class InvertedFirmwareMetadataSourceToVisibilityConverter : InvertedEnumToVisibilityConverter<FirmwareMetadataSource>
    {
    }
}
