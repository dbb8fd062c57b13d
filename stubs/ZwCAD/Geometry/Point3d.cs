using System;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>A point in space. Equality is exact, component by component.</summary>
    [Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Point3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public static Point3d Origin
        {
            get { return new Point3d(0.0, 0.0, 0.0); }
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

        public double DistanceTo(Point3d point)
        {
            return (this - point).Length;
        }

        /// <summary>The point mapped by the full affine transform (rotation, scaling and displacement).</summary>
        public Point3d TransformBy(Matrix3d transform)
        {
            return new Point3d(
                transform[0, 0] * _x + transform[0, 1] * _y + transform[0, 2] * _z + transform[0, 3],
                transform[1, 0] * _x + transform[1, 1] * _y + transform[1, 2] * _z + transform[1, 3],
                transform[2, 0] * _x + transform[2, 1] * _y + transform[2, 2] * _z + transform[2, 3]);
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p._x + v.X, p._y + v.Y, p._z + v.Z);
        }

        public static Point3d operator -(Point3d p, Vector3d v)
        {
            return new Point3d(p._x - v.X, p._y - v.Y, p._z - v.Z);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Point3d other)
        {
            return _x == other._x && _y == other._y && _z == other._z;
        }

        public override bool Equals(object obj)
        {
            return obj is Point3d && Equals((Point3d)obj);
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
