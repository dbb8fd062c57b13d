/*
 * Checks the measure formatter in three ways. It counts decimals from a mask, and it rounds
 * lengths and areas to its own decimals with a point separator whatever the thread culture. It
 * also writes an area multiplier as text that the INI parser reads back to the exact same double.
 */
using System.Globalization;
using System.Threading;
using CydaRia.Base.Configuration;
using CydaRia.Base.Measures;
using Xunit;

namespace CydaRia.Tests.Base
{
    public class MeasuresTests
    {
        [Theory]
        [InlineData("0,0", 1)]
        [InlineData("0", 0)]
        public void DecimalsFromMaskCountsDigitsAfterMark(string mask, int expected)
        {
            Assert.Equal(expected, MeasureFormatter.DecimalsFromMask(mask));
        }

        [Fact]
        public void FormatterUsesItsDecimalsAndAPointUnderAnyCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // pl-PL uses a comma as its decimal separator, so a comma in any result would mean the
            // thread culture reached the formatting; 1234.56 with one decimal gives 1234.6.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                var formatter = new MeasureFormatter(1, 2);
                Assert.Equal("1234.6", formatter.Length(1234.56));
                Assert.Equal("0.90", formatter.Area(0.9));
                Assert.Equal("0.15", MeasureFormatter.AreaMultiplier(0.15));
            }
            finally
            {
                // The saved culture is restored even when an assertion fails, so later tests on
                // this thread are not affected.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void AreaMultiplierReadsBackUnchanged()
        {
            Assert.Equal(1.0 / 3, IniValues.ParseDouble(MeasureFormatter.AreaMultiplier(1.0 / 3), double.NaN));
        }
    }
}
