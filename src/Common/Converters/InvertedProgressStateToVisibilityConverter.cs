/*
 * Closes the generic InvertedEnumToVisibilityConverter over ProgressState so XAML can use it as a
 * non-generic converter.
 */
using Core.Common;
using Core.UserControls;

namespace FirmwareManager.Common.Converters
{
    public class InvertedProgressStateToVisibilityConverter : InvertedEnumToVisibilityConverter<ProgressState>
    {
    }
}
