using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Languages
{
    /// <summary>
    /// Converter for converting byte size to human readable format and vice versa.
    /// </summary>
    internal sealed class ByteSizeConverter : IValueConverter
    {
        private readonly string[] _sizeSuffixes = new string[] { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Converts byte size to a human readable format.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only double, float, int and long are formatted; every other type shows as "0 B".
            if (value is double || value is float || value is int || value is long)
            {
                double bytes = System.Convert.ToDouble(value);
                int order = 0;
                // Scaling starts at 1000 but divides by 1024, so the number stays at most three
                // digits; 1,048,576 becomes 1.00 MB and 1,000,000 becomes 977 KB.
                while (bytes >= 1000 && order < _sizeSuffixes.Length - 1)
                {
                    order++;
                    bytes /= 1024;
                }

                int formatWidth = 3;
                // Decimals are chosen to make three significant digits, so 5.5 gives "5.50" and
                // 12.3 gives "12.3".
                int length = bytes < 10 ? 1 : (int)Math.Floor(Math.Log10(bytes)) + 1;

                string result = bytes.ToString($"F{formatWidth - length}");

                return $"{result} {_sizeSuffixes[order]}";
            }
            else
            {
                return "0 B";  // Default to 0 B if value is not a number
            }
        }

        /// <summary>
        /// Converts a human-readable file size string back into bytes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string sizeText)
            {
                foreach (var suffix in _sizeSuffixes)
                {
                    // "B" is tested first and every suffix ends in B, so text like "1.5 KB"
                    // matches "B" first and its "K" makes the parse fail.
                    if (sizeText.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        string sizeWithoutSuffix = sizeText.Replace(suffix, string.Empty).Trim();
                        if (double.TryParse(sizeWithoutSuffix, out double result))
                        {
                            int power = Array.IndexOf(_sizeSuffixes, suffix);
                            // A parsed value is scaled by 1024 per step, so 2 MB becomes
                            // 2,097,152.
                            return result * Math.Pow(1024, power);
                        }
                    }
                }
            }
            return Binding.DoNothing;  // return this if the conversion is not possible
        }
    }
}
