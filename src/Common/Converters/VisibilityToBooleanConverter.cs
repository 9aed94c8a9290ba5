/*
 * Converts between Visibility and bool in both directions: Visible maps to true, true maps back to
 * Visible, and false maps back to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FirmwareManager.Common.Converters
{
    public class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility visibility)
            {
                // Hidden and Collapsed both give false, so a round trip turns Hidden into
                // Collapsed.
                return visibility == Visibility.Visible;
            }

            // In both directions, input of the wrong type returns Binding.DoNothing, which leaves
            // the target unchanged instead of pushing a default.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolean)
            {
                return boolean ? Visibility.Visible : Visibility.Collapsed;
            }

            return Binding.DoNothing;
        }
    }
}
