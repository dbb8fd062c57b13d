using System.Collections.Generic;

namespace CydaRia.Base.Linetypes
{
    /// <summary>
    /// The dash structure of a linetype: its dash and gap lengths, and whether it draws text or
    /// shapes.
    /// </summary>
    public class LinePattern
    {
        public LinePattern(List<double> dashes, bool hasText)
        {
            // Copied, so the caller's list cannot change the pattern afterwards.
            Dashes = new List<double>(dashes);
            HasText = hasText;
        }

        /// <summary>A solid line: no dashes and no text.</summary>
        public static LinePattern Continuous { get; } = new LinePattern(new List<double>(), false);

        /// <summary>The dash lengths as the linetype defines them; a gap is negative.</summary>
        public IReadOnlyList<double> Dashes { get; }

        public bool HasText { get; }
    }
}
