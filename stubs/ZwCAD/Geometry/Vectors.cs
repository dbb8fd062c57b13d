// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: points, vectors and
// transformation matrices. Equality of points is exact, component by component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ZwSoft.ZwCAD.Geometry
{
    [Serializable]
    public struct Point2d
    {
        private readonly double _x, _y;

        public Point2d(double x, double y) { _x = x; _y = y; }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }

        internal double DistanceTo(Point2d p)
        {
            double dx = _x - p._x, dy = _y - p._y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override bool Equals(object obj) { return obj is Point2d p && _x == p._x && _y == p._y; }
        public override int GetHashCode() { return _x.GetHashCode() ^ (_y.GetHashCode() * 397); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", _x, _y); }
    }

    [Serializable]
    public struct Point3d
    {
        private readonly double _x, _y, _z;

        public Point3d(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public static Point3d Origin { get { return new Point3d(0.0, 0.0, 0.0); } }
        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }

        public double DistanceTo(Point3d point) { return (this - point).Length; }

        public Point3d TransformBy(Matrix3d m)
        {
            return new Point3d(m[0, 0] * _x + m[0, 1] * _y + m[0, 2] * _z + m[0, 3],
                m[1, 0] * _x + m[1, 1] * _y + m[1, 2] * _z + m[1, 3],
                m[2, 0] * _x + m[2, 1] * _y + m[2, 2] * _z + m[2, 3]);
        }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p._x + v.X, p._y + v.Y, p._z + v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z); }

        public override bool Equals(object obj) { return obj is Point3d p && _x == p._x && _y == p._y && _z == p._z; }
        public override int GetHashCode() { return _x.GetHashCode() ^ (_y.GetHashCode() * 397) ^ (_z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", _x, _y, _z); }
    }

    [Serializable]
    public struct Vector3d
    {
        private readonly double _x, _y, _z;

        public Vector3d(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public static Vector3d XAxis { get { return new Vector3d(1.0, 0.0, 0.0); } }
        public static Vector3d YAxis { get { return new Vector3d(0.0, 1.0, 0.0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0.0, 0.0, 1.0); } }
        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }
        public double Length { get { return Math.Sqrt(_x * _x + _y * _y + _z * _z); } }

        /// <summary>The unit vector; a zero vector is returned unchanged.</summary>
        public Vector3d GetNormal()
        {
            double length = Length;
            return length == 0.0 ? this : new Vector3d(_x / length, _y / length, _z / length);
        }

        public double DotProduct(Vector3d v) { return _x * v._x + _y * v._y + _z * v._z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(_y * v._z - _z * v._y, _z * v._x - _x * v._z, _x * v._y - _y * v._x); }

        /// <summary>Unsigned angle between the two directions, 0 to π.</summary>
        public double GetAngleTo(Vector3d v) { return Math.Atan2(CrossProduct(v).Length, DotProduct(v)); }

        /// <summary>Mapped by the linear part of the transform only.</summary>
        public Vector3d TransformBy(Matrix3d m)
        {
            return new Vector3d(m[0, 0] * _x + m[0, 1] * _y + m[0, 2] * _z,
                m[1, 0] * _x + m[1, 1] * _y + m[1, 2] * _z,
                m[2, 0] * _x + m[2, 1] * _y + m[2, 2] * _z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a._x + b._x, a._y + b._y, a._z + b._z); }
        public static Vector3d operator *(Vector3d v, double factor) { return new Vector3d(v._x * factor, v._y * factor, v._z * factor); }
    }

    public class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> _points = new List<Point3d>();

        public int Add(Point3d value) { _points.Add(value); return _points.Count - 1; }
        public IEnumerator<Point3d> GetEnumerator() { return _points.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A 4×4 row-major matrix; <c>a * b</c> applies <c>b</c> first.</summary>
    [Serializable]
    public struct Matrix3d
    {
        private readonly double[] _m;

        public Matrix3d(double[] data)
        {
            _m = (double[])data.Clone();
        }

        /// <summary>
        /// Reads element row*4+column of the row-major array. A default Matrix3d has no array, so
        /// every element reads as zero. This indexer is internal here, while the real Matrix3d
        /// exposes it publicly.
        /// </summary>
        internal double this[int row, int column] { get { return _m == null ? 0.0 : _m[row * 4 + column]; } }

        public static Matrix3d Displacement(Vector3d v)
        {
            return Affine(new[] { 1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0 }, v.X, v.Y, v.Z);
        }

        /// <summary>Counterclockwise looking down the axis, about the line through the center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), k = 1.0 - c;
            double[] r =
            {
                c + u.X * u.X * k, u.X * u.Y * k - u.Z * s, u.X * u.Z * k + u.Y * s,
                u.Y * u.X * k + u.Z * s, c + u.Y * u.Y * k, u.Y * u.Z * k - u.X * s,
                u.Z * u.X * k - u.Y * s, u.Z * u.Y * k + u.X * s, c + u.Z * u.Z * k,
            };
            // The translation keeps the center fixed: t = center - R·center.
            return Affine(r, center.X - (r[0] * center.X + r[1] * center.Y + r[2] * center.Z),
                center.Y - (r[3] * center.X + r[4] * center.Y + r[5] * center.Z),
                center.Z - (r[6] * center.X + r[7] * center.Y + r[8] * center.Z));
        }

        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            double k = 1.0 - scaleAll;
            return Affine(new[] { scaleAll, 0.0, 0.0, 0.0, scaleAll, 0.0, 0.0, 0.0, scaleAll },
                center.X * k, center.Y * k, center.Z * k);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 16; i++)
            {
                for (int k = 0; k < 4; k++)
                {
                    r[i] += a[i / 4, k] * b[k, i % 4];
                }
            }
            return new Matrix3d(r);
        }

        private static Matrix3d Affine(double[] r, double tx, double ty, double tz)
        {
            return new Matrix3d(new[] { r[0], r[1], r[2], tx, r[3], r[4], r[5], ty, r[6], r[7], r[8], tz, 0.0, 0.0, 0.0, 1.0 });
        }
    }

    [Serializable]
    public struct Scale3d
    {
        private readonly double _x, _y, _z;

        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }
    }
}
