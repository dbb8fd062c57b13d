using System;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>A point in the plane (polyline vertices are stored as these).</summary>
    [Serializable]
    public struct Point2d : IEquatable<Point2d>
    {
        private readonly double _x;
        private readonly double _y;

        public Point2d(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public static bool operator ==(Point2d a, Point2d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point2d a, Point2d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Point2d other)
        {
            return _x == other._x && _y == other._y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point2d && Equals((Point2d)obj);
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", _x, _y);
        }
    }
}
