/*
 * Shows an element once the update procedure has reached a given stage. It compares the bound
 * UpdateProcedureProgress with the one passed as ConverterParameter, using the enum's numeric
 * order.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FirmwareManager.Common.Models;

namespace FirmwareManager.Common.Converters
{
    public class FirmwareUpdateProgressToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var progressValue = value as UpdateProcedureProgress?;
            var bindingValue = parameter as UpdateProcedureProgress?;

            // If the value or the parameter is missing or is not this enum, the result is
            // UnsetValue, so the binding falls back to its default.
            if (progressValue is null || bindingValue is null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Example: a bound UpdateInProgress (2) with parameter BackupInProgress (1) gives
            // Visible, while a bound Ready (0) gives Collapsed.
            return progressValue.Value >= bindingValue.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
