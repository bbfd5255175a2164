/*
 * Supports only one-way multi-binding, because converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Valvoto.Launcher.Config;

namespace Launcher
{
    public sealed partial class ServerFilterConverter : IMultiValueConverter
    {
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
