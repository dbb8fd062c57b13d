using System;
using System.Globalization;
using System.Text;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>
    /// A 4×4 transformation matrix in row-major order; points are column vectors, so
    /// <c>a * b</c> applies <c>b</c> first. The element array is never changed after construction,
    /// so copies of the struct can share it.
    /// </summary>
    [Serializable]
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        private readonly double[] _m;

        /// <summary>From 16 elements in row-major order.</summary>
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
            {
                throw new ArgumentException("A Matrix3d needs 16 elements.", "data");
            }
            _m = (double[])data.Clone();
        }

        public static Matrix3d Identity
        {
            get
            {
                return new Matrix3d(new[]
                {
                    1.0, 0.0, 0.0, 0.0,
                    0.0, 1.0, 0.0, 0.0,
                    0.0, 0.0, 1.0, 0.0,
                    0.0, 0.0, 0.0, 1.0,
                });
            }
        }

        /// <summary>Element at <paramref name="row"/>, <paramref name="column"/> (0..3); a default matrix is all zero.</summary>
        public double this[int row, int column]
        {
            get
            {
                if (row < 0 || row > 3 || column < 0 || column > 3)
                {
                    throw new ArgumentOutOfRangeException(row < 0 || row > 3 ? "row" : "column");
                }
                return _m == null ? 0.0 : _m[row * 4 + column];
            }
        }

        public static Matrix3d Displacement(Vector3d vector)
        {
            return Affine(1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0, vector.X, vector.Y, vector.Z);
        }

        /// <summary>Rotation by <paramref name="angle"/> (counterclockwise looking down the axis) about
        /// the line through <paramref name="center"/> along <paramref name="axis"/>.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            if (u.Length == 0.0)
            {
                throw new ArgumentException("The rotation axis has zero length.", "axis");
            }
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double k = 1.0 - c;
            double r00 = c + u.X * u.X * k;
            double r01 = u.X * u.Y * k - u.Z * s;
            double r02 = u.X * u.Z * k + u.Y * s;
            double r10 = u.Y * u.X * k + u.Z * s;
            double r11 = c + u.Y * u.Y * k;
            double r12 = u.Y * u.Z * k - u.X * s;
            double r20 = u.Z * u.X * k - u.Y * s;
            double r21 = u.Z * u.Y * k + u.X * s;
            double r22 = c + u.Z * u.Z * k;
            // The translation keeps the center fixed: t = center - R·center.
            return Affine(r00, r01, r02, r10, r11, r12, r20, r21, r22,
                center.X - (r00 * center.X + r01 * center.Y + r02 * center.Z),
                center.Y - (r10 * center.X + r11 * center.Y + r12 * center.Z),
                center.Z - (r20 * center.X + r21 * center.Y + r22 * center.Z));
        }

        /// <summary>Uniform scaling by <paramref name="scaleAll"/> that keeps <paramref name="center"/> fixed.</summary>
        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            double k = 1.0 - scaleAll;
            return Affine(scaleAll, 0.0, 0.0, 0.0, scaleAll, 0.0, 0.0, 0.0, scaleAll,
                center.X * k, center.Y * k, center.Z * k);
        }

        /// <summary>The matrix that undoes this one (Gauss-Jordan elimination); throws when it is singular.</summary>
        public Matrix3d Inverse()
        {
            double[] a = new double[16];
            double[] inv = Identity._m;
            for (int i = 0; i < 16; i++)
            {
                a[i] = this[i / 4, i % 4];
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300)
                {
                    throw new InvalidOperationException("The matrix is singular and has no inverse.");
                }
                SwapRows(a, col, pivot);
                SwapRows(inv, col, pivot);
                double div = a[col * 4 + col];
                for (int j = 0; j < 4; j++)
                {
                    a[col * 4 + j] /= div;
                    inv[col * 4 + j] /= div;
                }
                for (int row = 0; row < 4; row++)
                {
                    double f = a[row * 4 + col];
                    if (row == col || f == 0.0)
                    {
                        continue;
                    }
                    for (int j = 0; j < 4; j++)
                    {
                        a[row * 4 + j] -= f * a[col * 4 + j];
                        inv[row * 4 + j] -= f * inv[col * 4 + j];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[i, k] * b[k, j];
                    }
                    r[i * 4 + j] = sum;
                }
            }
            return new Matrix3d(r);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Matrix3d a, Matrix3d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Matrix3d other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (this[i / 4, i % 4] != other[i / 4, i % 4])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix3d && Equals((Matrix3d)obj);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 16; i++)
            {
                hash = hash * 31 + this[i / 4, i % 4].GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("(");
            for (int row = 0; row < 4; row++)
            {
                sb.Append(row == 0 ? "(" : ",(");
                for (int col = 0; col < 4; col++)
                {
                    sb.Append(col == 0 ? "" : ",").Append(this[row, col].ToString(CultureInfo.InvariantCulture));
                }
                sb.Append(")");
            }
            return sb.Append(")").ToString();
        }

        private static Matrix3d Affine(
            double r00, double r01, double r02,
            double r10, double r11, double r12,
            double r20, double r21, double r22,
            double tx, double ty, double tz)
        {
            return new Matrix3d(new[]
            {
                r00, r01, r02, tx,
                r10, r11, r12, ty,
                r20, r21, r22, tz,
                0.0, 0.0, 0.0, 1.0,
            });
        }

        private static void SwapRows(double[] m, int a, int b)
        {
            if (a == b)
            {
                return;
            }
            for (int j = 0; j < 4; j++)
            {
                double t = m[a * 4 + j];
                m[a * 4 + j] = m[b * 4 + j];
                m[b * 4 + j] = t;
            }
        }
    }
}
