/*
 * Maps a boolean to Visibility inversely: true collapses the element and false shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FirmwareManager.Common.Converters
{
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is null or is not a bool.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
