using System;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>Scale factors along X, Y and Z (block reference scaling).</summary>
    [Serializable]
    public struct Scale3d : IEquatable<Scale3d>
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        /// <summary>The same factor on all three axes.</summary>
        public Scale3d(double factor)
            : this(factor, factor, factor)
        {
        }

        public Scale3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public double Z
        {
            get { return _z; }
        }

        /// <summary>The diagonal matrix that scales about the origin by these factors.</summary>
        public Matrix3d GetMatrix()
        {
            return new Matrix3d(new[]
            {
                _x, 0.0, 0.0, 0.0,
                0.0, _y, 0.0, 0.0,
                0.0, 0.0, _z, 0.0,
                0.0, 0.0, 0.0, 1.0,
            });
        }

        public static bool operator ==(Scale3d a, Scale3d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Scale3d a, Scale3d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Scale3d other)
        {
            return _x == other._x && _y == other._y && _z == other._z;
        }

        public override bool Equals(object obj)
        {
            return obj is Scale3d && Equals((Scale3d)obj);
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 397) ^ (_z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", _x, _y, _z);
        }
    }
}
