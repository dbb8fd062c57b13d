namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>
    /// A circular arc in the plane. The angles are measured from <see cref="ReferenceVector"/>
    /// in the arc's own turning sense, so <c>EndAngle - StartAngle</c> is the (positive) sweep
    /// whichever way the arc turns.
    /// </summary>
    public class CircularArc2d
    {
        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle,
            Vector2d referenceVector, bool isClockWise)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
            ReferenceVector = referenceVector;
            IsClockWise = isClockWise;
        }

        public Point2d Center { get; }

        public double Radius { get; }

        public double StartAngle { get; }

        public double EndAngle { get; }

        /// <summary>Direction from the center at which the angles are zero.</summary>
        public Vector2d ReferenceVector { get; }

        public bool IsClockWise { get; }
    }
}
