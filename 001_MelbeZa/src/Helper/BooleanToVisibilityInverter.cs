/*
 * WPF converter that maps a bool to Visibility with the sense inverted: true collapses, false
 * shows. Any non-null parameter flips the input first, giving the plain mapping; converting back
 * is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelbeZa.Helper
{
    public class BooleanToVisibilityInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws on null or on a value that is not a bool.
            var booleanValue = (bool)value;

            // Example: true with parameter "x" becomes false, so Visible is returned.
            booleanValue = (parameter != null) ? !booleanValue : booleanValue;

            return booleanValue
              ? Visibility.Collapsed
              : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
