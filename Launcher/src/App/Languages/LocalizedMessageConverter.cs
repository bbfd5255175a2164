/*
 * Builds display text from three bound values, where the first picks the mode. With "Password" the
 * second value is used as a format string for the third. With "String" the third is looked up in
 * the shared localized resources and the second is filled in. Anything else, or an unset first
 * value, yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace App.Languages
{
    internal sealed class LocalizedMessageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }
            else if (values[0].ToString() == "Password")
            {
                // 첫 번째 바인딩 값이 "Password"인 경우 문자열 포맷 변경
                object value2 = values[1];
                // Removes the tokens "[?]" and "[+?]", so "abc[+?]" becomes "abc" before it is
                // placed into the format string.
                string modifiedString = Regex.Replace(values[2].ToString(), @"\[\+?\?\]", String.Empty);

                // 새로운 문자열을 파라미터와 결합하여 반환
                return string.Format(value2.ToString(), modifiedString);
            }
            else if (values[0].ToString() == "String")
            {
                String resource = AppState.GetInstance().MainModels.LocalizedResource[values[2].ToString()];

                // Only resources that contain a {0} placeholder are formatted; others are returned
                // as they are.
                if (resource.Contains("{0}") && values[1].ToString() != null)
                {
                    return string.Format(resource, values[1].ToString());
                }
                else
                {
                    return resource;
                }

            }
            return DependencyProperty.UnsetValue;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
