/*
 * Turns a bool or nullable bool into a Visibility for bindings. True shows the element, and false,
 * null or any other value collapses it. An optional parameter inverts the result. ConvertBack maps
 * Visible back to true and every other value to false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace CascadeSkier.Helpers
{
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var boolValue = false;

            if (value is bool)
                boolValue = (bool)value;

            else if (value is bool?)
            {
                var nullable = (bool?)value;
                boolValue = nullable.GetValueOrDefault();
            }

            // The parameter must be a string that bool.Parse accepts, such as "True" or "False".
            // Passing "True" makes a true value give Collapsed.
            if (parameter != null && bool.Parse((string)parameter))
            {
                boolValue = !boolValue;
            }

            if (boolValue)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var retval = (value is Visibility && (Visibility)value == Visibility.Visible);

            if (parameter != null && (bool)parameter)
            {
                retval = !retval;
            }

            return retval;
        }
    }
}
