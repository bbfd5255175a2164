/*
 * Turns a TimeSpan into hours:minutes:seconds text with no zero padding, so 1h 5m 3s shows as
 * 1:5:3. Days are dropped, other values pass through unchanged, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Languages
{
    internal sealed class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan timeSpan)
            {
                return $@"{timeSpan.Hours}:{timeSpan.Minutes}:{timeSpan.Seconds}";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
