/*
 * Wraps a flat polyline as an axis for measuring distances, points and directions along it. Every
 * distance is clamped to between zero and the path length, and query points are moved to the
 * path's elevation before they are projected. Tangent turns a distance into a curve parameter and
 * normalizes the first derivative there, and both GetAngleAtDist and SignedOffset build on it.
 * Instances come either from an entity converted by CurveConverter or from two picked points.
 */
using System;
using CydaRia.Base.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using Lib = Library;

namespace CydaRia.Marking.Geometry
{
    /// <summary>
    /// Adapts a ZwCAD Polyline to <see cref="ICurveAxis"/>. Measurements use the native curve API
    /// (GetDistAtPoint / GetPointAtDist / GetFirstDerivative); query points are flattened to
    /// Z = path elevation.
    /// </summary>
    public class CurveAxis : ICurveAxis
    {
        public CurveAxis(Polyline path, ObjectId sourceId)
        {
            Path = path ?? throw new ArgumentNullException("path");
            SourceId = sourceId;
        }

        public Polyline Path { get; }
        public ObjectId SourceId { get; }

        public double Length
        {
            get { return Path.Length; }
        }

        public double GetDistAtPoint(Lib.Point point)
        {
            // Extend is false, so the closest point stays on the curve itself and its distance
            // falls within the path.
            Point3d cp = Path.GetClosestPointTo(Flat(point.ToCad()), false);
            return Clamp(Path.GetDistAtPoint(cp));
        }

        public Lib.Point GetPointAtDist(double dist)
        {
            return Path.GetPointAtDist(Clamp(dist)).ToLib();
        }

        public double GetAngleAtDist(double dist)
        {
            Vector3d v = Tangent(dist);
            return Math.Atan2(v.Y, v.X);
        }

        public Point3d PointAt(double dist)
        {
            return Path.GetPointAtDist(Clamp(dist));
        }

        public Vector3d Tangent(double dist)
        {
            double d = Clamp(dist);
            double param = Path.GetParameterAtDistance(d);
            Vector3d der = Path.GetFirstDerivative(param);
            // A near-zero derivative cannot be normalized, so the X axis is used as the direction
            // instead.
            if (der.Length < 1e-12)
            {
                return Vector3d.XAxis;
            }
            return der.GetNormal();
        }

        public double SignedOffset(Point3d point, out double dist)
        {
            dist = GetDistAtPoint(point.ToLib());
            Point3d on = PointAt(dist);
            Vector3d tangent = Tangent(dist);
            Vector3d to = Flat(point) - on;
            // The sign of the cross product's Z gives the side. With tangent (1,0), a point at
            // (0,2) from the axis gives +2, one at (0,-2) gives -2, and a point on the axis gives
            // 0.
            return Math.Sign(tangent.X * to.Y - tangent.Y * to.X) * to.Length;
        }

        private double Clamp(double d)
        {
            // With a length of 10, -3 becomes 0 and 12 becomes 10.
            return Math.Max(0.0, Math.Min(Path.Length, d));
        }

        private Point3d Flat(Point3d p)
        {
            return new Point3d(p.X, p.Y, Path.Elevation);
        }

        /// <summary>Wrap an entity as a curve path (converted to a Polyline first).</summary>
        public static CurveAxis FromEntity(Entity entity, Transaction tr)
        {
            Polyline poly = CurveConverter.ToPolyline(entity, tr);
            return poly == null ? null : new CurveAxis(poly, entity.ObjectId);
        }

        /// <summary>2-vertex straight path between two user-picked points (Z = first point's elevation).</summary>
        public static CurveAxis FromPoints(Point3d a, Point3d b)
        {
            Polyline pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(a.X, a.Y), 0.0, 0.0, 0.0);
            pl.AddVertexAt(1, new Point2d(b.X, b.Y), 0.0, 0.0, 0.0);
            pl.Elevation = a.Z;
            // The polyline exists only in memory, so it has no source object id.
            return new CurveAxis(pl, ObjectId.Null);
        }
    }
}
