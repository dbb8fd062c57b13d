using System.Globalization;

namespace CydaRia.Base.Measures
{
    /// <summary>
    /// Writes lengths and areas with a fixed number of decimals, with '.' as the decimal mark
    /// whatever the regional settings.
    /// </summary>
    public class MeasureFormatter
    {
        private readonly int _lengthDecimals;
        private readonly int _areaDecimals;

        public MeasureFormatter(int lengthDecimals, int areaDecimals)
        {
            _lengthDecimals = lengthDecimals;
            _areaDecimals = areaDecimals;
        }

        /// <summary>
        /// The number of decimals a mask asks for: the characters after its decimal mark ('.' or
        /// ','), so "0.00" gives 2 and "0" gives 0. A null or empty mask gives 0.
        /// </summary>
        public static int DecimalsFromMask(string mask)
        {
            if (mask == null) return 0;
            string text = mask.Trim();
            int mark = text.IndexOfAny(new[] { '.', ',' });
            return mark < 0 ? 0 : text.Length - mark - 1;
        }

        /// <summary>
        /// The area multiplier as stored in a sign's XData: the shortest text that
        /// <see cref="Configuration.IniValues.ParseDouble"/> reads back as the same value.
        /// </summary>
        public static string AreaMultiplier(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public string Length(double value)
        {
            return value.ToString("F" + _lengthDecimals, CultureInfo.InvariantCulture);
        }

        public string Area(double value)
        {
            return value.ToString("F" + _areaDecimals, CultureInfo.InvariantCulture);
        }
    }
}
