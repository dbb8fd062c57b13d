using System;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>A direction in the plane (the reference vector of a <see cref="CircularArc2d"/>).</summary>
    [Serializable]
    public struct Vector2d : IEquatable<Vector2d>
    {
        private readonly double _x;
        private readonly double _y;

        public Vector2d(double x, double y)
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

        public static bool operator ==(Vector2d a, Vector2d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector2d a, Vector2d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Vector2d other)
        {
            return _x == other._x && _y == other._y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2d && Equals((Vector2d)obj);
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
