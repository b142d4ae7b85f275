/*
 * Shows a bound element only when the value is the int 0; any other count, or a value that is not
 * an int, collapses it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CascadeSkier.Helpers
{
    public class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is int && (int)value == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Conversion runs one way only, and writing a value back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
