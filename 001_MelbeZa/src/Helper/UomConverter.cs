/*
 * Multi-binding converter that formats a display price, adding a price per gram in parentheses
 * when the flag is on. It expects four bound values in order: display price, buy price, grams and
 * the flag; converting back is unsupported.
 */
using MelbeZa.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MelbeZa.Helper
{
    public class UomConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // While any binding is still unresolved, an empty string is shown rather than failing
            // the casts below.
            if (values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return "";
            }

            decimal displayPrice = (decimal)values[0];
            decimal buyPrice = (decimal)values[1];
            decimal gram = (decimal)values[2];
            bool isUom = (bool)values[3];

            // Zero grams shows only the price, which also avoids dividing by zero.
            if (!isUom || gram == 0)
            {
                return string.Format("{0}",
                    NumberFormat.ToString(displayPrice));
            }

            // Example: buy price 10000 and gram 250 give a bracketed part of 10000 / 250 = 40,
            // after the resource label.
            return string.Format("{0} ({1} {2})",
                    NumberFormat.ToString(displayPrice),
                    Resources.left,
                    NumberFormat.ToString(buyPrice / gram));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
