using System;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>A direction with length in space. Equality is exact, component by component.</summary>
    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Vector3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public static Vector3d XAxis
        {
            get { return new Vector3d(1.0, 0.0, 0.0); }
        }

        public static Vector3d YAxis
        {
            get { return new Vector3d(0.0, 1.0, 0.0); }
        }

        public static Vector3d ZAxis
        {
            get { return new Vector3d(0.0, 0.0, 1.0); }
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

        public double Length
        {
            get { return Math.Sqrt(_x * _x + _y * _y + _z * _z); }
        }

        /// <summary>The unit vector in this direction; a zero vector is returned unchanged.</summary>
        public Vector3d GetNormal()
        {
            double length = Length;
            return length == 0.0 ? this : this / length;
        }

        public double DotProduct(Vector3d v)
        {
            return _x * v._x + _y * v._y + _z * v._z;
        }

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(_y * v._z - _z * v._y, _z * v._x - _x * v._z, _x * v._y - _y * v._x);
        }

        /// <summary>Unsigned angle between the two directions, from 0 to π.</summary>
        public double GetAngleTo(Vector3d v)
        {
            // atan2 of |a × b| and a · b stays accurate for nearly parallel vectors, unlike acos.
            return Math.Atan2(CrossProduct(v).Length, DotProduct(v));
        }

        /// <summary>The vector mapped by the linear part of the transform (displacement ignored).</summary>
        public Vector3d TransformBy(Matrix3d transform)
        {
            return new Vector3d(
                transform[0, 0] * _x + transform[0, 1] * _y + transform[0, 2] * _z,
                transform[1, 0] * _x + transform[1, 1] * _y + transform[1, 2] * _z,
                transform[2, 0] * _x + transform[2, 1] * _y + transform[2, 2] * _z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._x + b._x, a._y + b._y, a._z + b._z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        }

        public static Vector3d operator -(Vector3d v)
        {
            return new Vector3d(-v._x, -v._y, -v._z);
        }

        public static Vector3d operator *(Vector3d v, double factor)
        {
            return new Vector3d(v._x * factor, v._y * factor, v._z * factor);
        }

        public static Vector3d operator *(double factor, Vector3d v)
        {
            return v * factor;
        }

        public static Vector3d operator /(Vector3d v, double divisor)
        {
            return new Vector3d(v._x / divisor, v._y / divisor, v._z / divisor);
        }

        public static bool operator ==(Vector3d a, Vector3d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector3d a, Vector3d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Vector3d other)
        {
            return _x == other._x && _y == other._y && _z == other._z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3d && Equals((Vector3d)obj);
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
