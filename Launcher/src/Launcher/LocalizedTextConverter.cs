/*
 * Looks up a localized string through a multi-binding: the first value must be a string dictionary
 * and the second the key. A key missing from the dictionary becomes an image path named after it,
 * and any other input gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Launcher
{
    public sealed class LocalizedTextConverter : IMultiValueConverter
    {
        public LocalizedTextConverter()
        {
        }

        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return null;
            }

            if (values[0] is not Dictionary<string, string> dictionary)
            {
                return null;
            }

            if (values[1] is not string targetKey)
            {
                return null;
            }

            // Example: the key "logo" missing from the dictionary gives
            // "/UI;component/../Resources/Picture/logo.png".
            return
                dictionary.ContainsKey(targetKey)
                ? dictionary[targetKey]
                : "/UI;component/../Resources/Picture/" +
                targetKey + ".png";
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Display-only converter; bindings must be one way.
            throw new NotSupportedException();
        }
    }
}
