// A small replacement for the maker's utility library, which can't be had:
// only what the plug-ins use of it.

using System.Globalization;

namespace Library
{
    /// <summary>
    /// Number-to-text conversion for the command line.
    /// </summary>
    public static class UIS_String
    {
        /// <summary>
        /// The value with a fixed number of decimals, the given decimal mark and no group
        /// separator, whatever the regional settings: Rtos(1234.5, ".", 2) gives "1234.50".
        /// </summary>
        public static string Rtos(double value, string decimalMark, int decimals)
        {
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberDecimalSeparator = decimalMark;
            // The "F" format writes no group separator.
            return value.ToString("F" + decimals, format);
        }
    }
}
