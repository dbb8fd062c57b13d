using System.Linq;

namespace CydaRia.Base.Measures
{
    /// <summary>
    /// The length of a marking drawn as polylines: the sum of their lengths divided by the scale
    /// factor, the same units the sign's area is given in. Lines of 12 and 8 at scale 2 give 10.
    /// </summary>
    public class PolylineLengthCalculator : ILengthCalculator
    {
        public double Length(MarkingMeasure measure)
        {
            return measure.Lengths.Sum() / measure.ScaleFactor;
        }
    }
}
