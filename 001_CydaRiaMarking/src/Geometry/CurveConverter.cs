using System;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Marking.Geometry
{
    /// <summary>
    /// Curve helpers: convert curve entities to a Polyline, cut a polyline between two distances,
    /// measure a polyline segment, and build an offset polyline on a requested side.
    /// </summary>
    public static class CurveConverter
    {
        public static bool IsSupported(Entity e)
        {
            return e is Polyline || e is Line || e is Arc || e is Circle || e is Polyline3d;
        }

        /// <summary>
        /// Curve entity → flat Polyline (Z = start point for lines, center for arcs/circles). Arc bulges
        /// are derived from the arc sweep. Returns null for unsupported entities and for 3D polylines
        /// with fewer than two vertices.
        /// </summary>
        public static Polyline ToPolyline(Entity entity, Transaction tr)
        {
            switch (entity)
            {
                case Polyline polyline:
                {
                    // clone so the caller's transaction object isn't mutated
                    return (Polyline)polyline.Clone();
                }
                case Line line:
                {
                    Polyline poly = new Polyline();
                    poly.AddVertexAt(0, new Point2d(line.StartPoint.X, line.StartPoint.Y), 0.0, 0.0, 0.0);
                    poly.AddVertexAt(1, new Point2d(line.EndPoint.X, line.EndPoint.Y), 0.0, 0.0, 0.0);
                    poly.Elevation = line.StartPoint.Z;
                    return poly;
                }
                case Arc arc:
                {
                    double sweep = arc.EndAngle - arc.StartAngle;
                    // EndAngle below StartAngle means the arc passes through angle zero, and
                    // adding 2π gives the true sweep. For example, 350° to 10° gives 20°.
                    if (sweep < 0)
                    {
                        sweep += 2 * Math.PI;
                    }
                    // Bulge is tan(sweep/4), so a 90° arc gives tan(22.5°) ≈ 0.414 and a
                    // semicircle gives 1.
                    double bulge = Math.Tan(sweep / 4.0);
                    // Arc angles run about the arc's normal, and a downward normal reverses the
                    // turn seen in plan, so the bulge sign flips.
                    if (arc.Normal.Z < 0)
                    {
                        bulge = -bulge;
                    }
                    Polyline poly = new Polyline();
                    poly.AddVertexAt(0, new Point2d(arc.StartPoint.X, arc.StartPoint.Y), bulge, 0.0, 0.0);
                    poly.AddVertexAt(1, new Point2d(arc.EndPoint.X, arc.EndPoint.Y), 0.0, 0.0, 0.0);
                    poly.Elevation = arc.Center.Z;
                    return poly;
                }
                case Circle circle:
                {
                    // A circle becomes two semicircles (bulge 1 each) between its rightmost and
                    // leftmost points, and Closed adds the arc back to the start.
                    Point2d right = new Point2d(circle.Center.X + circle.Radius, circle.Center.Y);
                    Point2d left = new Point2d(circle.Center.X - circle.Radius, circle.Center.Y);
                    Polyline poly = new Polyline();
                    poly.AddVertexAt(0, right, 1.0, 0.0, 0.0);
                    poly.AddVertexAt(1, left, 1.0, 0.0, 0.0);
                    poly.Closed = true;
                    poly.Elevation = circle.Center.Z;
                    return poly;
                }
                case Polyline3d line3d:
                {
                    Polyline poly = new Polyline();
                    int index = 0;
                    foreach (ObjectId vertexId in line3d)
                    {
                        PolylineVertex3d v = (PolylineVertex3d)tr.GetObject(vertexId, OpenMode.ForRead);
                        // Only X and Y are kept and no elevation is set, so the result lies at Z =
                        // 0 whatever the vertex heights.
                        poly.AddVertexAt(index++, new Point2d(v.Position.X, v.Position.Y), 0.0, 0.0, 0.0);
                    }
                    poly.Closed = line3d.Closed;
                    // Fewer than two vertices form no segment, so null is returned.
                    return index < 2 ? null : poly;
                }
            }
            return null;
        }

        /// <summary>
        /// Sub polyline of <paramref name="path"/> between the two distances (bulges preserved on full
        /// segments, scaled for partial ones).
        /// </summary>
        public static Polyline Extract(Polyline path, double start, double end)
        {
            double total = path.Length;
            // Both distances are clamped to [0, Length], and a span of 1e-9 or less after
            // clamping, including end before start, yields null.
            start = Math.Max(0.0, Math.Min(total, start));
            end = Math.Max(0.0, Math.Min(total, end));
            if (end - start < 1e-9)
            {
                return null;
            }

            Polyline result = new Polyline();
            result.Elevation = path.Elevation;
            result.Normal = path.Normal;

            // A closed polyline has one extra segment, from the last vertex back to the first.
            int segCount = path.Closed ? path.NumberOfVertices : (path.NumberOfVertices - 1);
            double cum = 0.0;
            int added = 0;
            for (int i = 0; i < segCount; i++)
            {
                double segLen = SegmentLength(path, i);
                double nextCum = cum + segLen;
                double lo = Math.Max(start, cum);
                double hi = Math.Min(end, nextCum);
                if (hi - lo > 1e-9 && segLen > 1e-12)
                {
                    double fraction = (hi - lo) / segLen;
                    // Scaling the included angle (4·atan(bulge)) by the covered fraction keeps the
                    // radius. For example, bulge 1 (a half circle) cut to half its length gives
                    // tan(π/8) ≈ 0.414.
                    double bulge = Math.Tan(Math.Atan(path.GetBulgeAt(i)) * fraction);
                    Point3d a = path.GetPointAtDist(Math.Min(total, lo));
                    // Only the first piece adds its start vertex. Later pieces start where the
                    // previous one ended, so only that vertex's bulge is set.
                    if (added == 0)
                    {
                        result.AddVertexAt(added++, new Point2d(a.X, a.Y), bulge, 0.0, 0.0);
                    }
                    else
                    {
                        result.SetBulgeAt(added - 1, bulge);
                    }
                    Point3d b = path.GetPointAtDist(Math.Min(total, hi));
                    result.AddVertexAt(added++, new Point2d(b.X, b.Y), 0.0, 0.0, 0.0);
                }
                cum = nextCum;
                // Once the end distance is reached, no later segment can overlap the range.
                if (cum >= end)
                {
                    break;
                }
            }
            // A result with fewer than two vertices is not a usable curve, so null is returned.
            return added < 2 ? null : result;
        }

        public static double SegmentLength(Polyline pl, int index)
        {
            SegmentType type = pl.GetSegmentType(index);
            if (type == SegmentType.Line)
            {
                return pl.GetLineSegment2dAt(index).Length;
            }
            if (type == SegmentType.Arc)
            {
                CircularArc2d arc = pl.GetArcSegment2dAt(index);
                // Arc length is radius × swept angle.
                return arc.Radius * Math.Abs(arc.EndAngle - arc.StartAngle);
            }
            // Segment types other than line and arc count as zero length and are skipped by
            // Extract.
            return 0.0;
        }

        /// <summary>
        /// Offset polyline on the side of <paramref name="source"/> given by the sign of
        /// <paramref name="offset"/>. GetOffsetCurves is asked for both signs and the first result that
        /// lies on the requested side is kept.
        /// </summary>
        public static Polyline OffsetToSide(Polyline source, double offset)
        {
            if (Math.Abs(offset) < 1e-9)
            {
                return (Polyline)source.Clone();
            }
            // Which sign of GetOffsetCurves lands on which side depends on the curve's direction,
            // so both signs are tried and the side is checked.
            foreach (double attempt in new[] { offset, -offset })
            {
                DBObjectCollection offsets;
                try
                {
                    offsets = source.GetOffsetCurves(attempt);
                }
                catch
                {
                    // A failing offset, for example one larger than an arc radius, simply moves on
                    // to the other sign.
                    continue;
                }
                Polyline result = null;
                foreach (DBObject dbo in offsets)
                {
                    // Only the first Polyline is kept, and every other returned object is
                    // disposed.
                    if (result == null && dbo is Polyline poly)
                    {
                        result = poly;
                    }
                    else
                    {
                        dbo.Dispose();
                    }
                }
                if (result != null)
                {
                    // probe mid-curve so extremes at the leading vertex don't mislead for arcs
                    if (SideOf(source, result) == Math.Sign(offset))
                    {
                        return result;
                    }
                    // A result on the wrong side is disposed before the other sign is tried.
                    result.Dispose();
                }
            }
            // Null when neither sign produced a polyline on the requested side.
            return null;
        }

        /// <summary>+1 when <paramref name="other"/> lies on the left side of
        /// <paramref name="baseLine"/>, -1 for the right side (mid-curve probe).</summary>
        public static int SideOf(Polyline baseLine, Polyline other)
        {
            Point3d mid = other.GetPointAtDist(other.Length / 2.0);
            Point3d closest = baseLine.GetClosestPointTo(mid, false);
            double param = baseLine.GetParameterAtPoint(closest);
            Vector3d tangent = baseLine.GetFirstDerivative(param);
            Vector3d to = mid - closest;
            // Returns 0 when the midpoint lies on the base line, which never equals the sign of a
            // nonzero offset.
            return Math.Sign(tangent.X * to.Y - tangent.Y * to.X);
        }
    }
}
