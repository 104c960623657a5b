/*
 * Formats and parses decimals with the culture named by the resource Culture setting, creating
 * that CultureInfo again on every call. The format strings all group thousands and differ only in
 * how many fractional digits they show.
 */
using System;
using System.Globalization;

namespace MelbeZa.Helper
{
    public static class NumberFormat
    {
        public static string DecimalSeparator
        {
            get { return CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()).NumberFormat.NumberDecimalSeparator; }
        }

        public static String ToString(decimal amount)
        {
            // Example: under en-US, 1234.5 gives "1,234.5" and 3.10 gives "3.1", because it shows
            // at most two places and drops trailing zeros.
            return amount.ToString("###,##0.##", CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()));
        }

        public static String ToString2(decimal amount)
        {
            return amount.ToString("###,##0.00", CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()));
        }

        public static String ToString3(decimal amount)
        {
            return amount.ToString("###,##0.###", CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()));
        }

        public static String ToStringInt(decimal amount)
        {
            // The int cast truncates toward zero, so 12.9 becomes "12". A value outside int range
            // throws OverflowException.
            return ((int)amount).ToString("###,##0", CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()));
        }

        public static decimal ToDecimal(String text)
        {
            // Null or empty text yields 0. Any other text that cannot be parsed makes
            // Convert.ToDecimal throw FormatException.
            if (text == null || text.Length == 0)
            {
                return decimal.Zero;
            }

            return Convert.ToDecimal(text, CultureInfo.CreateSpecificCulture(Properties.Resources.Culture.ToString()));
        }
    }
}
