using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using CydaRia.Base.Linetypes;
using CydaRia.Marking.Geometry;

namespace CydaRia.Marking.Signs
{
    /// <summary>Which end of a polyline one of its ends lies on: the start
    /// point when <see cref="AtStart"/> is true, the end point otherwise.
    /// <see cref="Point"/> is the end's own co-ordinate.</summary>
    public class NeighborEnd
    {
        public NeighborEnd(ObjectId id, bool atStart, Point3d point)
        {
            Id        = id;
            AtStart   = atStart;
            Point     = point;
        }

        public ObjectId Id      { get; }
        public bool     AtStart { get; }
        public Point3d  Point   { get; }
    }

    /// <summary>Gathers every marked line in the drawing once per edit, so the
    /// per-pick <see cref="Candidates"/> call never re-walks the model
    /// space.</summary>
    public class NeighborFinder
    {
        private readonly List<ObjectId> _candidates;
        private readonly HashSet<string> _symbols;

        /// <summary>
        /// A null symbol set stays null and means no filter; a given set is matched without regard
        /// to case.
        /// </summary>
        private NeighborFinder(List<ObjectId> candidates, IEnumerable<string> symbols)
        {
            _candidates = candidates;
            _symbols    = symbols == null
                ? null
                : new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Scan once, at the start of an edit. When
        /// <paramref name="lineSymbols"/> is null, accept every marked
        /// polyline, otherwise just the recognised line categories.</summary>
        public static NeighborFinder Collect(Editor ed, IEnumerable<string> lineSymbols = null)
        {
            // DXF 0 limits the selection to lightweight polylines, and 1001 to those with XData
            // under the application. Marker tags are still checked per candidate.
            var f = new SelectionFilter(new[]
            {
                new TypedValue(0,    "LWPOLYLINE"),
                new TypedValue(1001, SignXData.AppName),
            });
            var ids = new List<ObjectId>();
            // Any failure of the selection leaves an empty candidate list instead of ending the
            // edit.
            try
            {
                PromptSelectionResult r = ed.SelectAll(f);
                if (r.Status == PromptStatus.OK && r.Value != null)
                    ids.AddRange(r.Value.GetObjectIds());
            }
            catch (System.Exception) { /* an empty model space simply yields no candidates */ }
            return new NeighborFinder(ids, lineSymbols);
        }

        public List<NeighborCandidate> Candidates(
            Transaction tr, Point3d probe, Vector3d direction, double tolerance,
            ICollection<ObjectId> exclude)
        {
            var result = new List<NeighborCandidate>();
            foreach (ObjectId id in _candidates)
            {
                // Ids are gathered once at Collect, so lines erased since then are dropped here.
                if (id.IsErased) continue;
                if (exclude != null && exclude.Contains(id)) continue;
                if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline pl)) continue;
                // Closed polylines have no free ends, and fewer than two vertices give no segment
                // to take a tangent from.
                if (pl.Closed || pl.NumberOfVertices < 2) continue;
                List<string> tags = SignXData.ReadTags(pl);
                if (!tags.Any(t => string.Equals(t, SignXData.HorizontalType, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // A line with no name tag is compared as an empty string, so a symbol filter
                // rejects it unless the set holds that empty string.
                if (_symbols != null
                    && !_symbols.Contains(SignXData.Value(tags, SignXData.SignNamePrefix) ?? string.Empty))
                    continue;

                // Both ends are tested, so a short line may appear twice, once per end.
                foreach (bool atStart in new[] { true, false })
                {
                    Point3d end  = atStart ? pl.StartPoint : pl.EndPoint;
                    // Distance is measured in the XY plane, so lines at different elevations can
                    // still match.
                    double  dist = Flat(end).DistanceTo(Flat(probe));
                    if (dist > tolerance) continue;
                    Vector3d dir = EndTangent(pl, atStart);
                    // The angle is unsigned, from 0 to pi. At the start the tangent points into
                    // the line, at the end it points out of it.
                    double angle = dir.GetAngleTo(direction);
                    result.Add(new NeighborCandidate(new NeighborEnd(id, atStart, end), dist, angle));
                }
            }
            return result;
        }

        /// <summary>The unit axial direction a polyline has at one of its
        /// ends. Falls back to the X axis on a degenerate
        /// derivative.</summary>
        public static Vector3d EndTangent(Polyline pl, bool atStart)
        {
            double p = atStart ? pl.StartParam : pl.EndParam;
            Vector3d d = pl.GetFirstDerivative(p);
            // A near-zero derivative falls back to the X axis, so the result is always a unit
            // vector.
            if (d.Length < 1e-12) return Vector3d.XAxis;
            return d.GetNormal();
        }

        private static Point3d Flat(Point3d p) => new Point3d(p.X, p.Y, 0);
    }

    /// <summary>Carries a chosen neighbour's end to a point along an
    /// axis.</summary>
    public static class NeighborExtender
    {
        /// <summary>Moves the chosen neighbour's end to the station
        /// <paramref name="targetDist"/> of <paramref name="axis"/>, keeping
        /// its signed offset from the axis. A straight end segment has its
        /// vertex moved, an arc end gets a new vertex. Returns false when the
        /// end is already there.</summary>
        public static bool Extend(Transaction tr, NeighborEnd end, CurveAxis axis, double targetDist)
        {
            var pl = (Polyline)tr.GetObject(end.Id, OpenMode.ForRead);
            double offset = axis.SignedOffset(end.Point, out _);

            Point3d onLine = axis.PointAt(targetDist);
            Vector3d t     = axis.Tangent(targetDist);
            // The tangent is turned 90 degrees counterclockwise in XY: t = (1,0) gives perp =
            // (0,1), and an offset of 0.5 lands 0.5 along +Y.
            var perp       = new Vector3d(-t.Y, t.X, 0);
            Point3d routed = onLine + perp * offset;
            var pt2        = new Point2d(routed.X, routed.Y);

            // The copy takes the routed Z, so the "already there" test compares XY only.
            Point3d copy = new Point3d(end.Point.X, end.Point.Y, routed.Z);
            if (routed.DistanceTo(copy) < 1e-9) return false;

            // The polyline is opened for write only once a change is certain.
            pl.UpgradeOpen();
            int i = pl.NumberOfVertices - 1;
            if (end.AtStart)
            {
                // A straight first segment has its vertex moved. An arc gets a new straight
                // lead-in at index 0 with bulge 0, so the arc itself is kept.
                if (pl.GetSegmentType(0) == SegmentType.Line) pl.SetPointAt(0, pt2);
                else pl.AddVertexAt(0, pt2, 0, pl.GetStartWidthAt(0), pl.GetEndWidthAt(0));
            }
            else
            {
                // Segment i - 1 is the last segment. An arc end gets a vertex appended after i,
                // which keeps the last segment's end width at both ends.
                if (pl.GetSegmentType(i - 1) == SegmentType.Line) pl.SetPointAt(i, pt2);
                else pl.AddVertexAt(i + 1, pt2, 0, pl.GetEndWidthAt(i - 1), pl.GetEndWidthAt(i - 1));
            }
            return true;
        }

    }
}
