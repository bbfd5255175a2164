/*
 * Shows a UTC timestamp in local time for a WPF multi-binding, using the first bound value as the
 * time and the second as an optional string dictionary that may override the format. Input that is
 * missing or not a DateTime gives an empty string, and converting back is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Launcher
{
    public sealed class LastUpdateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both the time slot and the format dictionary slot must be bound.
            if (values == null || values.Length < 2)
                return string.Empty;

            DateTime timeService;
            if (values[0] != DependencyProperty.UnsetValue && values[0] is DateTime)
            {
                timeService = (DateTime)values[0];
            }
            else
            {
                return string.Empty;
            }

            var stringFormat = "yyyy.MM.dd HH:mm";
            var culturalInfo = values[1] as Dictionary<string, string>;

            if (culturalInfo != null)
            {
                stringFormat = culturalInfo.ContainsKey("LastUpdateTimesmpFormat") ? culturalInfo["LastUpdateTimesmpFormat"] : stringFormat;
            }

            // UTC 시각을 로컬 시간대로 변환해서 표시
            try
            {
                // Clearing the cached zone data picks up a system time zone change made since the
                // last conversion.
                TimeZoneInfo.ClearCachedData();
                TimeZoneInfo timezone = TimeZoneInfo.Local;
                return TimeZoneInfo.ConvertTime(timeService, TimeZoneInfo.Utc, timezone).ToString(stringFormat, culture);
            }
            catch (FormatException)
            {
                // A bad custom pattern from the dictionary shows up here as a Korean error message
                // instead of an exception.
                return "입력 양식 오류";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
