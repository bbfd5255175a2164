/*
 * Formats TimeSpan values as zero-padded hours, minutes and seconds for WPF bindings and passes
 * any other value through unchanged; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Launcher
{
    internal sealed class DurationFormatConverter : IValueConverter
    {
        public DurationFormatConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan timeSpan)
            {
                // Example: 1 hour, 5 minutes and 9 seconds gives "01:05:09".
                return string.Format(@"{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
