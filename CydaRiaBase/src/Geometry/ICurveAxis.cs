namespace CydaRia.Base.Geometry
{
    /// <summary>
    /// A curve measured along its length: distances run from 0 at its start to
    /// <see cref="Length"/> at its end.
    /// </summary>
    public interface ICurveAxis
    {
        double Length { get; }

        /// <summary>The distance along the curve of the point on it nearest to
        /// <paramref name="point"/>.</summary>
        double GetDistAtPoint(Library.Point point);

        /// <summary>The point at a distance along the curve.</summary>
        Library.Point GetPointAtDist(double dist);

        /// <summary>The direction of travel at a distance along the curve, in radians from the
        /// X axis.</summary>
        double GetAngleAtDist(double dist);
    }
}
