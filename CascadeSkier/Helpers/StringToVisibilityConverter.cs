/*
 * Maps a bound value to Visibility: a non-empty string shows the element, while null, an empty
 * string or any value that is not a string collapses it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace CascadeSkier.Helpers
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string s = value as string;
                if (s != null && s != "")
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; a two-way binding will throw here.
            throw new NotSupportedException();
        }
    }
}
