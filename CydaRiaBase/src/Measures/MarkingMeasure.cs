using System.Collections.Generic;

namespace CydaRia.Base.Measures
{
    /// <summary>
    /// What a marking is measured from: the lengths of its lines, in drawing units, and the
    /// scale factor of the drawing.
    /// </summary>
    public class MarkingMeasure
    {
        /// <param name="lengths">The lengths of the lines, in drawing units.</param>
        /// <param name="data">Not read by this library; the callers pass null.</param>
        /// <param name="scaleFactor">Drawing units per measured unit.</param>
        /// <param name="flags">Not read by this library; the callers pass 0.</param>
        public MarkingMeasure(IEnumerable<double> lengths, object data, double scaleFactor, int flags)
        {
            Lengths = new List<double>(lengths);
            ScaleFactor = scaleFactor;
        }

        public IReadOnlyList<double> Lengths { get; }
        public double ScaleFactor { get; }
    }
}
