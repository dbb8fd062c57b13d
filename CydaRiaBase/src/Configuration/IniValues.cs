using System.Globalization;

namespace CydaRia.Base.Configuration
{
    /// <summary>
    /// Reads numbers and flags written in the configuration files and in drawings.
    /// </summary>
    public static class IniValues
    {
        /// <summary>
        /// The number in the text, with '.' or ',' as the decimal mark whatever the regional
        /// settings: "0.15" and "0,15" both give 0.15. Null, empty or unreadable text gives
        /// <paramref name="fallback"/>.
        /// </summary>
        public static double ParseDouble(string text, double fallback)
        {
            if (text == null) return fallback;
            double value;
            return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float,
                CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// The flag in the text, without regard to case: T, TRUE, 1, Y give true; F, FALSE, 0,
        /// N give false. Anything else, null included, gives <paramref name="fallback"/>.
        /// </summary>
        public static bool ParseBool(string text, bool fallback)
        {
            switch (text == null ? null : text.Trim().ToUpperInvariant())
            {
                case "T":
                case "TRUE":
                case "1":
                case "Y":
                    return true;
                case "F":
                case "FALSE":
                case "0":
                case "N":
                    return false;
                default:
                    return fallback;
            }
        }
    }
}
