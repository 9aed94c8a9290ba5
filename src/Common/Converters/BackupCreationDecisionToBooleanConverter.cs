using System;
using System.Globalization;
using System.Windows.Data;
using FirmwareManager.FirmwareLoader;

namespace FirmwareManager.Common.Converters
{
    /// <summary>
    /// A backup decision shows as checked unless it is DoNotCreate; checking asks for a new backup.
    /// </summary>
    public class BackupCreationDecisionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is BackupCreationDecision decision && decision != BackupCreationDecision.DoNotCreate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? BackupCreationDecision.Create : BackupCreationDecision.DoNotCreate;
        }
    }
}
