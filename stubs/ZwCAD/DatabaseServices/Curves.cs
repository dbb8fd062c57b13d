// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: curve entities, with
// the lightweight polyline's bulge geometry worked out in its own XY plane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Runtime;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum SegmentType { Line, Arc, Coincident, Point, Empty }

    [Serializable]
    public abstract class Curve : Entity
    {
        internal static void PlaneAxes(Vector3d normal, out Vector3d xAxis, out Vector3d yAxis)
        {
            Vector3d n = normal.GetNormal();
            xAxis = (Math.Abs(n.X) < 1.0 / 64.0 && Math.Abs(n.Y) < 1.0 / 64.0 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(n).GetNormal();
            yAxis = n.CrossProduct(xAxis).GetNormal();
        }

        internal static double NormalizeAngle(double angle)
        {
            angle %= 2.0 * Math.PI;
            return angle < 0.0 ? angle + 2.0 * Math.PI : angle;
        }

        internal static Runtime.Exception Invalid() { return new Runtime.Exception(ErrorStatus.InvalidInput); }
    }

    [Serializable]
    public class Line : Curve
    {
        private Point3d _start;
        private Point3d _end;

        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { _start = pointer1; _end = pointer2; }

        public Point3d StartPoint { get { return _start; } }
        public Point3d EndPoint { get { return _end; } }
    }

    /// <summary>An arc turning counterclockwise about its normal; angles are 0 to 2π.</summary>
    [Serializable]
    public class Arc : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;
        private double _startAngle;
        private double _endAngle;

        public Arc() { }

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _radius = radius;
            _startAngle = NormalizeAngle(startAngle);
            _endAngle = NormalizeAngle(endAngle);
        }

        public Point3d Center { get { return _center; } }
        public Vector3d Normal { get { return _normal; } }
        public double Radius { get { return _radius; } }
        public double StartAngle { get { return _startAngle; } }
        public double EndAngle { get { return _endAngle; } }
        public Point3d StartPoint { get { return PointAtAngle(_startAngle); } }
        public Point3d EndPoint { get { return PointAtAngle(_endAngle); } }

        private Point3d PointAtAngle(double angle)
        {
            PlaneAxes(_normal, out Vector3d x, out Vector3d y);
            return _center + (x * Math.Cos(angle) + y * Math.Sin(angle)) * _radius;
        }
    }

    [Serializable]
    public class Circle : Curve
    {
        private Point3d _center;
        private double _radius;

        public Circle() { }
        /// <summary>
        /// The normal argument is dropped and the circle has no Normal at all, unlike the real
        /// Circle, which keeps the normal it is given.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { _center = center; _radius = radius; }

        public Point3d Center { get { return _center; } }
        public double Radius { get { return _radius; } }
    }

    /// <summary>A lightweight polyline in the XY plane at Elevation; a parameter is index plus fraction.</summary>
    [Serializable]
    public class Polyline : Curve
    {
        private List<Vertex> _vertices = new List<Vertex>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public Polyline() { }

        public int NumberOfVertices { get { return _vertices.Count; } }
        public bool Closed { get { return _closed; } set { Modifying(); _closed = value; } }
        public double Elevation { get { return _elevation; } set { Modifying(); _elevation = value; } }
        /// <summary>
        /// Normal is stored but no geometry reads it: every point comes out at X, Y and Elevation
        /// in world coordinates, while the real polyline places its vertices in the plane of its
        /// normal.
        /// </summary>
        public Vector3d Normal { get { return _normal; } set { Modifying(); _normal = value.GetNormal(); } }
        public double Length { get { return LengthTo(SegmentCount); } }
        public Point3d StartPoint { get { return GetPoint3dAt(0); } }
        public Point3d EndPoint { get { return GetPoint3dAt(_closed ? 0 : _vertices.Count - 1); } }
        public double StartParam { get { return 0.0; } }
        public double EndParam { get { return SegmentCount; } }
        private int SegmentCount { get { return _vertices.Count < 2 ? 0 : (_closed ? _vertices.Count : _vertices.Count - 1); } }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > _vertices.Count) throw new ArgumentOutOfRangeException("index");
            Modifying();
            _vertices.Insert(index, new Vertex(pt, bulge, startWidth, endWidth));
        }

        public void SetPointAt(int index, Point2d pt) { Vertex v = VertexAt(index); Modifying(); _vertices[index] = v.At(pt); }

        public void SetBulgeAt(int index, double bulge)
        {
            Vertex v = VertexAt(index);
            Modifying();
            _vertices[index] = new Vertex(v.Point, bulge, v.StartWidth, v.EndWidth);
        }

        public Point3d GetPoint3dAt(int index) { return To3d(VertexAt(index).Point); }
        public double GetBulgeAt(int index) { return VertexAt(index).Bulge; }
        public double GetStartWidthAt(int index) { return VertexAt(index).StartWidth; }
        public double GetEndWidthAt(int index) { return VertexAt(index).EndWidth; }

        public SegmentType GetSegmentType(int index)
        {
            if (_vertices.Count == 0) return SegmentType.Empty;
            VertexAt(index);
            if (_vertices.Count == 1) return SegmentType.Point;
            return index >= SegmentCount ? SegmentType.Empty : SegmentAt(index).Kind;
        }

        public LineSegment2d GetLineSegment2dAt(int index)
        {
            var s = SegmentOf(index, SegmentType.Line);
            return new LineSegment2d(s.Start, s.End);
        }

        public CircularArc2d GetArcSegment2dAt(int index)
        {
            var s = SegmentOf(index, SegmentType.Arc);
            // Only the radius and the absolute sweep reach the arc built here, so it holds neither
            // the segment's center nor its start direction, whereas the real call gives the arc
            // where the segment lies.
            return new CircularArc2d(s.Radius, 0.0, Math.Abs(s.Sweep));
        }

        public double GetParameterAtDistance(double dist)
        {
            double total = Length, cum = 0.0;
            CheckRange(dist, total);
            for (int i = 0; i < SegmentCount; i++)
            {
                double length = SegmentAt(i).Length;
                if (length > 0.0 && dist <= cum + length) return i + Math.Max(0.0, Math.Min(1.0, (dist - cum) / length));
                cum += length;
            }
            return total > 0.0 ? EndParam : 0.0;
        }

        public Point3d GetPointAtDist(double value) { return PointAt(GetParameterAtDistance(value)); }

        public double GetParameterAtPoint(Point3d point)
        {
            Closest(point, false, out int index, out double t);
            if (PointAt(index + t).DistanceTo(point) > 1e-6) throw Invalid();
            return index + t;
        }

        public double GetDistAtPoint(Point3d point)
        {
            var s = Locate(GetParameterAtPoint(point), out int index, out double t);
            return LengthTo(index) + t * s.Length;
        }

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            return To3d(Closest(givenPoint, extend, out _, out double t).PointAt(t));
        }

        public Vector3d GetFirstDerivative(double value) { return Locate(value, out _, out double t).DerivativeAt(t); }

        /// <summary>One polyline offset to the right of travel (left when negative).</summary>
        public DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var starts = new List<Vertex>();
            var ends = new List<Point2d>();
            for (int i = 0; i < SegmentCount; i++)
            {
                var s = SegmentAt(i);
                if (s.Kind == SegmentType.Coincident) continue;
                starts.Add(_vertices[i].At(s.Offset(s.Start, offsetDist)));
                ends.Add(s.Offset(s.End, offsetDist));
            }
            int n = ends.Count;
            if (n == 0) throw Invalid();
            // Corners are closed only between two straight pieces, by moving both ends to the
            // lines' crossing; next to an arc the gap stays and is bridged by a straight segment
            // below, where the real offset also trims or fills corners at arcs.
            for (int j = 0; j < (_closed ? n : n - 1); j++)
            {
                int k = (j + 1) % n;
                if (starts[j].Bulge == 0.0 && starts[k].Bulge == 0.0 && !Near(ends[j], starts[k].Point)
                    && Intersect(starts[j].Point, ends[j], starts[k].Point, ends[k], out Point2d meet))
                {
                    ends[j] = meet;
                    starts[k] = starts[k].At(meet);
                }
            }
            var result = (Polyline)Clone();
            result._vertices = new List<Vertex>();
            for (int j = 0; j < n; j++)
            {
                result._vertices.Add(starts[j]);
                // The open end, or a gap to the next piece, gets a vertex of its own.
                bool own = (j == n - 1 && !_closed) || !Near(starts[(j + 1) % n].Point, ends[j]);
                if (own) result._vertices.Add(new Vertex(ends[j], 0.0, 0.0, 0.0));
            }
            var collection = new DBObjectCollection();
            collection.Add(result);
            return collection;
        }

        private Vertex VertexAt(int index)
        {
            if (index < 0 || index >= _vertices.Count) throw new ArgumentOutOfRangeException("index");
            return _vertices[index];
        }

        private Point3d To3d(Point2d p) { return new Point3d(p.X, p.Y, _elevation); }

        private double LengthTo(int count)
        {
            double length = 0.0;
            for (int i = 0; i < count; i++) length += SegmentAt(i).Length;
            return length;
        }

        private BulgeSegment SegmentAt(int index)
        {
            if (_vertices.Count == 0) throw Invalid();
            Vertex v = _vertices[index];
            return new BulgeSegment(v.Point, _vertices[(index + 1) % _vertices.Count].Point, v.Bulge);
        }

        private BulgeSegment SegmentOf(int index, SegmentType kind)
        {
            if (GetSegmentType(index) != kind) throw Invalid();
            return SegmentAt(index);
        }

        private Point3d PointAt(double param) { return To3d(Locate(param, out _, out double t).PointAt(t)); }

        /// <summary>The segment holding a parameter, its index and the fraction along it.</summary>
        private BulgeSegment Locate(double param, out int index, out double t)
        {
            CheckRange(param, EndParam);
            index = 0;
            t = 0.0;
            if (SegmentCount > 0)
            {
                param = Math.Max(0.0, Math.Min(EndParam, param));
                index = Math.Min((int)Math.Floor(param), SegmentCount - 1);
                t = param - index;
            }
            return SegmentAt(index);
        }

        private static void CheckRange(double value, double max)
        {
            double slack = 1e-9 * Math.Max(1.0, Math.Abs(max));
            if (double.IsNaN(value) || value < -slack || value > max + slack) throw Invalid();
        }

        private BulgeSegment Closest(Point3d point, bool extend, out int index, out double t)
        {
            var p = new Point2d(point.X, point.Y);
            int count = Math.Max(1, SegmentCount);
            index = 0;
            t = 0.0;
            double best = double.MaxValue;
            for (int i = 0; i < count; i++)
            {
                var s = SegmentAt(i);
                double ti = s.ClosestFraction(p, extend && !_closed && i == 0, extend && !_closed && i == count - 1);
                double d = s.PointAt(ti).DistanceTo(p);
                if (d < best)
                {
                    best = d;
                    index = i;
                    t = ti;
                }
            }
            return SegmentAt(index);
        }

        private static bool Near(Point2d a, Point2d b) { return a.DistanceTo(b) <= 1e-9 * Math.Max(1.0, Math.Abs(a.X) + Math.Abs(a.Y)); }

        private static bool Intersect(Point2d a1, Point2d a2, Point2d b1, Point2d b2, out Point2d meet)
        {
            double ax = a2.X - a1.X, ay = a2.Y - a1.Y, bx = b2.X - b1.X, by = b2.Y - b1.Y;
            double cross = ax * by - ay * bx, s = ((b1.X - a1.X) * by - (b1.Y - a1.Y) * bx) / cross;
            meet = new Point2d(a1.X + ax * s, a1.Y + ay * s);
            return !(Math.Abs(cross) <= 1e-12 * Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by)));
        }

        [Serializable]
        private struct Vertex
        {
            public readonly Point2d Point;
            public readonly double Bulge;
            public readonly double StartWidth;
            public readonly double EndWidth;

            public Vertex(Point2d point, double bulge, double startWidth, double endWidth)
            {
                Point = point;
                Bulge = bulge;
                StartWidth = startWidth;
                EndWidth = endWidth;
            }

            public Vertex At(Point2d point) { return new Vertex(point, Bulge, StartWidth, EndWidth); }
        }
    }

    [Serializable]
    public class Polyline3d : Curve, IEnumerable
    {
        private List<PolylineVertex3d> _vertices = new List<PolylineVertex3d>();

        public Polyline3d() { }

        /// <summary>
        /// Closed has no setter and is always false in this stub, while the real Polyline3d lets it
        /// be set.
        /// </summary>
        public bool Closed { get; }

        public ObjectId AppendVertex(PolylineVertex3d vertexToAppend)
        {
            Modifying();
            _vertices.Add(vertexToAppend);
            if (Database != null) vertexToAppend.AddToDatabase(Database, this);
            return vertexToAppend.ObjectId;
        }

        public IEnumerator GetEnumerator() { return _vertices.Select(v => v.ObjectId).ToList().GetEnumerator(); }

        internal override void OnAdded()
        {
            foreach (PolylineVertex3d vertex in _vertices) vertex.AddToDatabase(Database, this);
        }
    }

    [Serializable]
    public class PolylineVertex3d : Entity
    {
        private Point3d _position;

        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d point) { _position = point; }

        public Point3d Position { get { return _position; } }
    }
}
