/*
 * Closes the generic EnumToVisibilityConverter over ArrowType so XAML can use it as a non-generic
 * converter.
 */
using Core.UserControls;
using FirmwareManager.FirmwareLoader.Models;

namespace FirmwareManager.Common.Converters
{
    public class ArrowTypeToVisibilityConverter : EnumToVisibilityConverter<ArrowType>
    {
    }
}
