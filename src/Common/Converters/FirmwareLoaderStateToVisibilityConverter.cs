using Core.UserControls;
using FirmwareManager.FirmwareLoader;

namespace FirmwareManager.Common.Converters
{
    /// <summary>
    /// Maps FirmwareLoaderState values to Visibility through the shared generic enum converter.
    /// </summary>
    public class FirmwareLoaderStateToVisibilityConverter : EnumToVisibilityConverter<FirmwareLoaderState>
    {
    }
}
