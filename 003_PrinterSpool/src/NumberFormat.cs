/*
 * Formats and parses numbers with the culture named by Resources.Culture rather than the thread
 * culture. Every member builds that culture again on each call and keeps no state. Parsing treats
 * null or empty text as zero.
 */
using System;
using PrinterLibrary;
using System.Globalization;
using PrinterSpool.Properties;

namespace PrinterSpool
{
    public static class NumberFormat
    {
        public static string ToString(decimal amount)
        {
            // Groups thousands, keeps at least one integer digit and up to two decimals, and drops
            // trailing zeros: 1234.567 renders as 1,234.57 with en-US separators.
            return amount.ToString("###,##0.##", CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()));
        }
        public static string ToString3(decimal amount)
        {
            return amount.ToString("###,##0.###", CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()));
        }
        public static decimal ToDecimal(string text)
        {
            if (text == null || text.Length == 0)
            {
                return 0;
            }

            // Unlike ToInt, malformed text throws here instead of returning zero.
            return Convert.ToDecimal(text, CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()));
        }
        public static string DecimalSeparator
        {
            get
            {
                return CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()).NumberFormat.NumberDecimalSeparator;
            }
        }

        public static int ToInt(string text)
        {
            if (text == null || text.Length == 0)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(text, CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()));
            }
            catch
            {
                // Any failure, including a value beyond Int32 range, returns 0, which looks the
                // same as a real zero.
                return 0;
            }

        }
    }
}
