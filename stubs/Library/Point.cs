// A small replacement for the maker's utility library, which can't be had:
// only what the plug-ins use of it.

namespace Library
{
    /// <summary>
    /// A point in space, free of any CAD type.
    /// </summary>
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
