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
        [InlineData("0.00", 2)]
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
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Theory]
        [InlineData(1.0 / 3)]
        [InlineData(1e-7)]
        public void AreaMultiplierReadsBackUnchanged(double value)
        {
            Assert.Equal(value, IniValues.ParseDouble(MeasureFormatter.AreaMultiplier(value), double.NaN));
        }

        [Fact]
        public void PolylineLengthIsSumOverScale()
        {
            var measure = new MarkingMeasure(new[] { 12.0, 8.0 }, null, 2.0, 0);

            Assert.Equal(10.0, new PolylineLengthCalculator().Length(measure));
        }
    }
}
