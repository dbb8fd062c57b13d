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
    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4,
    }

    [Serializable]
    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; }

        public abstract Point3d EndPoint { get; }

        public abstract double StartParam { get; }

        public abstract double EndParam { get; }

        /// <summary>
        /// X and Y axes of the object coordinate system of a plane with this normal (the
        /// arbitrary axis algorithm), in which arc and circle angles are measured.
        /// </summary>
        internal static void PlaneAxes(Vector3d normal, out Vector3d xAxis, out Vector3d yAxis)
        {
            Vector3d n = normal.GetNormal();
            xAxis = Math.Abs(n.X) < 1.0 / 64.0 && Math.Abs(n.Y) < 1.0 / 64.0
                ? Vector3d.YAxis.CrossProduct(n).GetNormal()
                : Vector3d.ZAxis.CrossProduct(n).GetNormal();
            yAxis = n.CrossProduct(xAxis).GetNormal();
        }

        /// <summary>Length scale of the transform (along X) and whether it mirrors.</summary>
        internal static double ScaleOf(Matrix3d transform, out bool mirrors)
        {
            Vector3d x = Vector3d.XAxis.TransformBy(transform);
            Vector3d y = Vector3d.YAxis.TransformBy(transform);
            Vector3d z = Vector3d.ZAxis.TransformBy(transform);
            mirrors = x.DotProduct(y.CrossProduct(z)) < 0.0;
            return x.Length;
        }

        internal static double NormalizeAngle(double angle)
        {
            double twoPi = 2.0 * Math.PI;
            angle %= twoPi;
            return angle < 0.0 ? angle + twoPi : angle;
        }
    }

    [Serializable]
    public class Line : Curve
    {
        private Point3d _start;
        private Point3d _end;

        public Line()
        {
        }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        public override Point3d StartPoint
        {
            get { return _start; }
        }

        public override Point3d EndPoint
        {
            get { return _end; }
        }

        public override double StartParam
        {
            get { return 0.0; }
        }

        public override double EndParam
        {
            get { return Length; }
        }

        public double Length
        {
            get { return _start.DistanceTo(_end); }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            _start = _start.TransformBy(transform);
            _end = _end.TransformBy(transform);
        }
    }

    /// <summary>A circular arc turning counterclockwise about <see cref="Normal"/> from
    /// <see cref="StartAngle"/> to <see cref="EndAngle"/>.</summary>
    [Serializable]
    public class Arc : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;
        private double _startAngle;
        private double _endAngle;

        public Arc()
        {
        }

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _radius = radius;
            _startAngle = NormalizeAngle(startAngle);
            _endAngle = NormalizeAngle(endAngle);
        }

        public Point3d Center
        {
            get { return _center; }
            set { Modifying(); _center = value; }
        }

        public Vector3d Normal
        {
            get { return _normal; }
            set { Modifying(); _normal = value.GetNormal(); }
        }

        public double Radius
        {
            get { return _radius; }
            set { Modifying(); _radius = value; }
        }

        /// <summary>Angle in the arc's plane, 0 to 2π.</summary>
        public double StartAngle
        {
            get { return _startAngle; }
            set { Modifying(); _startAngle = NormalizeAngle(value); }
        }

        /// <summary>Angle in the arc's plane, 0 to 2π.</summary>
        public double EndAngle
        {
            get { return _endAngle; }
            set { Modifying(); _endAngle = NormalizeAngle(value); }
        }

        public override Point3d StartPoint
        {
            get { return PointAtAngle(_startAngle); }
        }

        public override Point3d EndPoint
        {
            get { return PointAtAngle(_endAngle); }
        }

        public override double StartParam
        {
            get { return _startAngle; }
        }

        /// <summary>The end angle, raised by 2π when the arc passes angle zero.</summary>
        public override double EndParam
        {
            get { return _endAngle < _startAngle ? _endAngle + 2.0 * Math.PI : _endAngle; }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            Point3d start = StartPoint.TransformBy(transform);
            Point3d end = EndPoint.TransformBy(transform);
            bool mirrors;
            _radius *= ScaleOf(transform, out mirrors);
            _center = _center.TransformBy(transform);
            _normal = _normal.TransformBy(transform).GetNormal();
            // A mirror reverses the turning sense, so the old end becomes the new start.
            _startAngle = AngleOf(mirrors ? end : start);
            _endAngle = AngleOf(mirrors ? start : end);
        }

        private Point3d PointAtAngle(double angle)
        {
            Vector3d x;
            Vector3d y;
            PlaneAxes(_normal, out x, out y);
            return _center + (x * Math.Cos(angle) + y * Math.Sin(angle)) * _radius;
        }

        private double AngleOf(Point3d point)
        {
            Vector3d x;
            Vector3d y;
            PlaneAxes(_normal, out x, out y);
            Vector3d v = point - _center;
            return NormalizeAngle(Math.Atan2(v.DotProduct(y), v.DotProduct(x)));
        }
    }

    [Serializable]
    public class Circle : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;

        public Circle()
        {
        }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _center = center;
            _normal = normal.GetNormal();
            _radius = radius;
        }

        public Point3d Center
        {
            get { return _center; }
            set { Modifying(); _center = value; }
        }

        public Vector3d Normal
        {
            get { return _normal; }
            set { Modifying(); _normal = value.GetNormal(); }
        }

        public double Radius
        {
            get { return _radius; }
            set { Modifying(); _radius = value; }
        }

        /// <summary>The point at angle zero of the circle's plane.</summary>
        public override Point3d StartPoint
        {
            get
            {
                Vector3d x;
                Vector3d y;
                PlaneAxes(_normal, out x, out y);
                return _center + x * _radius;
            }
        }

        public override Point3d EndPoint
        {
            get { return StartPoint; }
        }

        public override double StartParam
        {
            get { return 0.0; }
        }

        public override double EndParam
        {
            get { return 2.0 * Math.PI; }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            bool mirrors;
            _radius *= ScaleOf(transform, out mirrors);
            _center = _center.TransformBy(transform);
            _normal = _normal.TransformBy(transform).GetNormal();
        }
    }

    /// <summary>
    /// A lightweight polyline: 2D vertices with bulges and widths at <see cref="Elevation"/>.
    /// The geometry is worked out in the XY plane (points come back at Z = Elevation); the
    /// normal is kept but not applied. A parameter is a vertex index plus the fraction of the
    /// following segment's length.
    /// </summary>
    [Serializable]
    public class Polyline : Curve
    {
        /// <summary>Distance within which a point counts as lying on the polyline.</summary>
        private const double OnCurveTolerance = 1e-6;

        private List<Vertex> _vertices = new List<Vertex>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public Polyline()
        {
        }

        public int NumberOfVertices
        {
            get { return _vertices.Count; }
        }

        public bool Closed
        {
            get { return _closed; }
            set { Modifying(); _closed = value; }
        }

        public double Elevation
        {
            get { return _elevation; }
            set { Modifying(); _elevation = value; }
        }

        public Vector3d Normal
        {
            get { return _normal; }
            set { Modifying(); _normal = value.GetNormal(); }
        }

        public double Length
        {
            get
            {
                double length = 0.0;
                for (int i = 0; i < SegmentCount; i++)
                {
                    length += SegmentLength(i);
                }
                return length;
            }
        }

        public override Point3d StartPoint
        {
            get { return GetPoint3dAt(0); }
        }

        /// <summary>The last vertex, or the first one again when the polyline is closed.</summary>
        public override Point3d EndPoint
        {
            get { return _closed ? GetPoint3dAt(0) : GetPoint3dAt(_vertices.Count - 1); }
        }

        public override double StartParam
        {
            get { return 0.0; }
        }

        public override double EndParam
        {
            get { return Math.Max(0, SegmentCount); }
        }

        /// <summary>Segments: one per vertex pair, plus the closing one of a closed polyline.</summary>
        private int SegmentCount
        {
            get
            {
                int n = _vertices.Count;
                return n < 2 ? 0 : (_closed ? n : n - 1);
            }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > _vertices.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            Modifying();
            _vertices.Insert(index, new Vertex(pt, bulge, startWidth, endWidth));
        }

        public void SetPointAt(int index, Point2d pt)
        {
            Vertex v = VertexAt(index);
            Modifying();
            _vertices[index] = new Vertex(pt, v.Bulge, v.StartWidth, v.EndWidth);
        }

        public void SetBulgeAt(int index, double bulge)
        {
            Vertex v = VertexAt(index);
            Modifying();
            _vertices[index] = new Vertex(v.Point, bulge, v.StartWidth, v.EndWidth);
        }

        public Point2d GetPoint2dAt(int index)
        {
            return VertexAt(index).Point;
        }

        public Point3d GetPoint3dAt(int index)
        {
            Point2d p = VertexAt(index).Point;
            return new Point3d(p.X, p.Y, _elevation);
        }

        public double GetBulgeAt(int index)
        {
            return VertexAt(index).Bulge;
        }

        public double GetStartWidthAt(int index)
        {
            return VertexAt(index).StartWidth;
        }

        public double GetEndWidthAt(int index)
        {
            return VertexAt(index).EndWidth;
        }

        /// <summary>
        /// Kind of the segment that starts at vertex <paramref name="index"/>: Empty for a
        /// polyline without vertices or for the last vertex of an open one, Point for a single
        /// vertex, Coincident when both ends are the same point.
        /// </summary>
        public SegmentType GetSegmentType(int index)
        {
            int n = _vertices.Count;
            if (n == 0)
            {
                return SegmentType.Empty;
            }
            VertexAt(index);
            if (n == 1)
            {
                return SegmentType.Point;
            }
            if (index >= SegmentCount)
            {
                return SegmentType.Empty;
            }
            Point2d a = _vertices[index].Point;
            Point2d b = _vertices[(index + 1) % n].Point;
            if (a == b)
            {
                return SegmentType.Coincident;
            }
            return _vertices[index].Bulge == 0.0 ? SegmentType.Line : SegmentType.Arc;
        }

        /// <summary>The straight segment starting at <paramref name="index"/>; throws for any other kind.</summary>
        public LineSegment2d GetLineSegment2dAt(int index)
        {
            if (GetSegmentType(index) != SegmentType.Line)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            return new LineSegment2d(_vertices[index].Point, _vertices[(index + 1) % _vertices.Count].Point);
        }

        /// <summary>
        /// The arc segment starting at <paramref name="index"/>, its angles measured from the
        /// center's direction to the segment start: StartAngle 0 and EndAngle the (positive)
        /// sweep. Throws for any other kind of segment.
        /// </summary>
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            if (GetSegmentType(index) != SegmentType.Arc)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            Segment s = SegmentAt(index);
            Vector2d reference = new Vector2d(
                (s.Start.X - s.Center.X) / s.Radius, (s.Start.Y - s.Center.Y) / s.Radius);
            return new CircularArc2d(s.Center, s.Radius, 0.0, Math.Abs(s.Sweep), reference, s.Sweep < 0.0);
        }

        public Point3d GetPointAtParameter(double value)
        {
            int index;
            double t;
            Locate(value, out index, out t);
            return To3d(SegmentAt(index).PointAt(t));
        }

        public double GetParameterAtDistance(double dist)
        {
            double total = Length;
            CheckRange(dist, 0.0, total);
            double cum = 0.0;
            for (int i = 0; i < SegmentCount; i++)
            {
                double length = SegmentLength(i);
                if (length > 0.0 && dist <= cum + length)
                {
                    return i + Math.Max(0.0, Math.Min(1.0, (dist - cum) / length));
                }
                cum += length;
            }
            // Only reached when the distance is the full length up to rounding, or nothing has length.
            return total > 0.0 ? EndParam : 0.0;
        }

        public double GetDistanceAtParameter(double value)
        {
            int index;
            double t;
            Locate(value, out index, out t);
            double cum = 0.0;
            for (int i = 0; i < index; i++)
            {
                cum += SegmentLength(i);
            }
            return cum + t * SegmentLength(index);
        }

        public Point3d GetPointAtDist(double value)
        {
            return GetPointAtParameter(GetParameterAtDistance(value));
        }

        /// <summary>Throws unless the point lies on the polyline.</summary>
        public double GetParameterAtPoint(Point3d point)
        {
            double param = ClosestParameter(point, false);
            if (GetPointAtParameter(param).DistanceTo(point) > OnCurveTolerance)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            return param;
        }

        /// <summary>Throws unless the point lies on the polyline.</summary>
        public double GetDistAtPoint(Point3d point)
        {
            return GetDistanceAtParameter(GetParameterAtPoint(point));
        }

        /// <summary>
        /// The nearest point in plan (Z = Elevation). With <paramref name="extend"/>, the first
        /// and last segments of an open polyline count as unbounded when they are straight.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            int index;
            double t;
            Closest(givenPoint, extend, out index, out t);
            return To3d(SegmentAt(index).PointAt(t));
        }

        /// <summary>
        /// Derivative with respect to the parameter: the chord of a straight segment, or the
        /// tangent scaled by the arc length of an arc segment. At a vertex the following
        /// segment is used, at the end parameter the last one.
        /// </summary>
        public Vector3d GetFirstDerivative(double value)
        {
            int index;
            double t;
            Locate(value, out index, out t);
            Vector2d d = SegmentAt(index).DerivativeAt(t);
            return new Vector3d(d.X, d.Y, 0.0);
        }

        /// <summary>Throws unless the point lies on the polyline.</summary>
        public Vector3d GetFirstDerivative(Point3d point)
        {
            return GetFirstDerivative(GetParameterAtPoint(point));
        }

        /// <summary>
        /// One polyline at <paramref name="offsetDist"/> from this one, positive to the right of
        /// the direction of travel. Arcs keep their sweep and change radius (an offset that
        /// would take an arc through its center throws). Straight neighbours are extended or
        /// trimmed to their intersection; any other kink is bridged by a straight segment.
        /// </summary>
        public DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var pieces = new List<Piece>();
            for (int i = 0; i < SegmentCount; i++)
            {
                Segment s = SegmentAt(i);
                if (s.Kind == SegmentType.Coincident)
                {
                    continue;
                }
                pieces.Add(OffsetPiece(s, offsetDist, _vertices[i]));
            }
            if (pieces.Count == 0)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }

            int joints = _closed ? pieces.Count : pieces.Count - 1;
            for (int j = 0; j < joints; j++)
            {
                Piece a = pieces[j];
                Piece b = pieces[(j + 1) % pieces.Count];
                Point2d meet;
                if (a.Bulge == 0.0 && b.Bulge == 0.0 && !Near(a.End, b.Start)
                    && Intersect(a.Start, a.End, b.Start, b.End, out meet))
                {
                    a.End = meet;
                    b.Start = meet;
                }
            }

            var vertices = new List<Vertex>();
            for (int j = 0; j < pieces.Count; j++)
            {
                Piece p = pieces[j];
                vertices.Add(new Vertex(p.Start, p.Bulge, p.StartWidth, p.EndWidth));
                bool last = j == pieces.Count - 1;
                Point2d next = last ? (_closed ? pieces[0].Start : p.End) : pieces[j + 1].Start;
                if (!Near(next, p.End) || (last && !_closed))
                {
                    // A gap to the next piece, or the open end, gets its own vertex.
                    vertices.Add(new Vertex(p.End, 0.0, 0.0, 0.0));
                }
            }

            var result = (Polyline)Clone();
            result._vertices = vertices;
            var collection = new DBObjectCollection();
            collection.Add(result);
            return collection;
        }

        /// <summary>
        /// Maps the vertices in plan (transforms that keep the XY plane: move, rotate about Z,
        /// scale, mirror); a mirror reverses the bulges, a scale scales the widths.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            bool mirrors;
            double scale = ScaleOf(transform, out mirrors);
            for (int i = 0; i < _vertices.Count; i++)
            {
                Vertex v = _vertices[i];
                Point3d p = new Point3d(v.Point.X, v.Point.Y, _elevation).TransformBy(transform);
                _vertices[i] = new Vertex(new Point2d(p.X, p.Y), mirrors ? -v.Bulge : v.Bulge,
                    v.StartWidth * scale, v.EndWidth * scale);
            }
            _elevation = new Point3d(0.0, 0.0, _elevation).TransformBy(transform).Z;
        }

        private Vertex VertexAt(int index)
        {
            if (index < 0 || index >= _vertices.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _vertices[index];
        }

        private Point3d To3d(Point2d p)
        {
            return new Point3d(p.X, p.Y, _elevation);
        }

        private double SegmentLength(int index)
        {
            return SegmentAt(index).Length;
        }

        /// <summary>The segment starting at vertex <paramref name="index"/>; a single vertex is a point segment.</summary>
        private Segment SegmentAt(int index)
        {
            if (_vertices.Count == 0)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            Vertex v = _vertices[index];
            Point2d end = _vertices.Count == 1 ? v.Point : _vertices[(index + 1) % _vertices.Count].Point;
            return new Segment(v.Point, end, v.Bulge);
        }

        /// <summary>Splits a parameter into a segment index and the fraction along it.</summary>
        private void Locate(double param, out int index, out double t)
        {
            CheckRange(param, 0.0, EndParam);
            if (SegmentCount == 0)
            {
                // A single vertex is its own (point) segment.
                SegmentAt(0);
                index = 0;
                t = 0.0;
                return;
            }
            param = Math.Max(0.0, Math.Min(EndParam, param));
            index = Math.Min((int)Math.Floor(param), SegmentCount - 1);
            t = param - index;
        }

        private static void CheckRange(double value, double min, double max)
        {
            double slack = 1e-9 * Math.Max(1.0, Math.Abs(max));
            if (double.IsNaN(value) || value < min - slack || value > max + slack)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
        }

        private double ClosestParameter(Point3d point, bool extend)
        {
            int index;
            double t;
            Closest(point, extend, out index, out t);
            return index + t;
        }

        private void Closest(Point3d point, bool extend, out int index, out double t)
        {
            var p = new Point2d(point.X, point.Y);
            int count = Math.Max(1, SegmentCount);
            index = 0;
            t = 0.0;
            double best = double.MaxValue;
            for (int i = 0; i < count; i++)
            {
                Segment s = SegmentAt(i);
                bool before = extend && !_closed && i == 0;
                bool after = extend && !_closed && i == count - 1;
                double ti = s.ClosestFraction(p, before, after);
                double d = Distance(s.PointAt(ti), p);
                if (d < best)
                {
                    best = d;
                    index = i;
                    t = ti;
                }
            }
        }

        private static double Distance(Point2d a, Point2d b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Same point up to rounding of the coordinates' size.</summary>
        private static bool Near(Point2d a, Point2d b)
        {
            return Distance(a, b) <= 1e-9 * Math.Max(1.0, Math.Abs(a.X) + Math.Abs(a.Y));
        }

        private static Piece OffsetPiece(Segment s, double offset, Vertex v)
        {
            var piece = new Piece { Bulge = s.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth };
            if (s.Kind == SegmentType.Arc)
            {
                // Right of travel is outside a counterclockwise arc and inside a clockwise one.
                double radius = s.Radius + Math.Sign(s.Sweep) * offset;
                if (radius <= 1e-9 * Math.Max(1.0, s.Radius))
                {
                    throw new Runtime.Exception(ErrorStatus.InvalidInput);
                }
                double k = radius / s.Radius;
                piece.Start = new Point2d(s.Center.X + (s.Start.X - s.Center.X) * k, s.Center.Y + (s.Start.Y - s.Center.Y) * k);
                piece.End = new Point2d(s.Center.X + (s.End.X - s.Center.X) * k, s.Center.Y + (s.End.Y - s.Center.Y) * k);
            }
            else
            {
                double dx = (s.End.X - s.Start.X) / s.Length;
                double dy = (s.End.Y - s.Start.Y) / s.Length;
                // (dy, -dx) is the direction of travel turned clockwise, to the right.
                piece.Start = new Point2d(s.Start.X + dy * offset, s.Start.Y - dx * offset);
                piece.End = new Point2d(s.End.X + dy * offset, s.End.Y - dx * offset);
            }
            return piece;
        }

        /// <summary>Intersection of the unbounded lines a1-a2 and b1-b2; false when they are parallel.</summary>
        private static bool Intersect(Point2d a1, Point2d a2, Point2d b1, Point2d b2, out Point2d meet)
        {
            double ax = a2.X - a1.X;
            double ay = a2.Y - a1.Y;
            double bx = b2.X - b1.X;
            double by = b2.Y - b1.Y;
            double cross = ax * by - ay * bx;
            if (Math.Abs(cross) <= 1e-12 * Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by)))
            {
                meet = a2;
                return false;
            }
            double s = ((b1.X - a1.X) * by - (b1.Y - a1.Y) * bx) / cross;
            meet = new Point2d(a1.X + ax * s, a1.Y + ay * s);
            return true;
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
        }

        /// <summary>An offset segment while the offset polyline is assembled.</summary>
        private class Piece
        {
            public Point2d Start;
            public Point2d End;
            public double Bulge;
            public double StartWidth;
            public double EndWidth;
        }

        /// <summary>One segment's geometry: a straight line, or an arc of signed sweep 4·atan(bulge)
        /// (positive counterclockwise).</summary>
        private struct Segment
        {
            public readonly Point2d Start;
            public readonly Point2d End;
            public readonly double Bulge;
            public readonly SegmentType Kind;
            public readonly double Length;
            public readonly Point2d Center;
            public readonly double Radius;
            public readonly double Sweep;
            private readonly double _startAngle;

            public Segment(Point2d start, Point2d end, double bulge)
            {
                Start = start;
                End = end;
                Bulge = bulge;
                Center = default(Point2d);
                Radius = 0.0;
                Sweep = 0.0;
                _startAngle = 0.0;
                double chord = Distance(start, end);
                if (start == end)
                {
                    Kind = SegmentType.Coincident;
                    Length = 0.0;
                }
                else if (bulge == 0.0)
                {
                    Kind = SegmentType.Line;
                    Length = chord;
                }
                else
                {
                    Kind = SegmentType.Arc;
                    Sweep = 4.0 * Math.Atan(bulge);
                    Radius = chord / (2.0 * Math.Sin(Math.Abs(Sweep) / 2.0));
                    // The center lies off the chord midpoint along its left normal, by
                    // chord·(1 - b²)/(4b): left for a counterclockwise arc, right otherwise.
                    double h = (1.0 - bulge * bulge) / (4.0 * bulge);
                    Center = new Point2d(
                        (start.X + end.X) / 2.0 - (end.Y - start.Y) * h,
                        (start.Y + end.Y) / 2.0 + (end.X - start.X) * h);
                    _startAngle = Math.Atan2(start.Y - Center.Y, start.X - Center.X);
                    Length = Radius * Math.Abs(Sweep);
                }
            }

            public Point2d PointAt(double t)
            {
                if (Kind == SegmentType.Arc)
                {
                    // The exact end vertex is returned at t = 1, free of rounding.
                    if (t == 1.0)
                    {
                        return End;
                    }
                    double angle = _startAngle + Sweep * t;
                    return new Point2d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));
                }
                return new Point2d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t);
            }

            public Vector2d DerivativeAt(double t)
            {
                if (Kind == SegmentType.Arc)
                {
                    double angle = _startAngle + Sweep * t;
                    return new Vector2d(-Math.Sin(angle) * Radius * Sweep, Math.Cos(angle) * Radius * Sweep);
                }
                return new Vector2d(End.X - Start.X, End.Y - Start.Y);
            }

            /// <summary>Fraction of the nearest point; a straight segment may run on before its
            /// start or after its end when allowed.</summary>
            public double ClosestFraction(Point2d p, bool before, bool after)
            {
                if (Kind == SegmentType.Coincident)
                {
                    return 0.0;
                }
                if (Kind == SegmentType.Line)
                {
                    double dx = End.X - Start.X;
                    double dy = End.Y - Start.Y;
                    double t = ((p.X - Start.X) * dx + (p.Y - Start.Y) * dy) / (dx * dx + dy * dy);
                    return before || t > 0.0 ? (after || t < 1.0 ? t : 1.0) : 0.0;
                }
                double dxc = p.X - Center.X;
                double dyc = p.Y - Center.Y;
                if (dxc == 0.0 && dyc == 0.0)
                {
                    return 0.0;
                }
                // Angle from the start, counted in the arc's turning sense.
                double turn = Math.Atan2(dyc, dxc) - _startAngle;
                double along = NormalizeAngle(Sweep > 0.0 ? turn : -turn);
                double sweep = Math.Abs(Sweep);
                if (along <= sweep)
                {
                    return along / sweep;
                }
                // Off the arc: whichever end is nearer.
                return Distance(Start, p) <= Distance(End, p) ? 0.0 : 1.0;
            }
        }
    }

    /// <summary>A 3D polyline; its vertices are objects of their own, enumerated by id.</summary>
    [Serializable]
    public class Polyline3d : Curve, IEnumerable
    {
        private List<PolylineVertex3d> _vertices = new List<PolylineVertex3d>();
        private bool _closed;

        public Polyline3d()
        {
        }

        public bool Closed
        {
            get { return _closed; }
            set { Modifying(); _closed = value; }
        }

        public override Point3d StartPoint
        {
            get { return VertexAt(0).Position; }
        }

        public override Point3d EndPoint
        {
            get { return _closed ? VertexAt(0).Position : VertexAt(_vertices.Count - 1).Position; }
        }

        public override double StartParam
        {
            get { return 0.0; }
        }

        public override double EndParam
        {
            get { return _vertices.Count < 2 ? 0.0 : (_closed ? _vertices.Count : _vertices.Count - 1); }
        }

        /// <summary>Adds the vertex at the end; it gets its id now, or when the polyline joins a database.</summary>
        public ObjectId AppendVertex(PolylineVertex3d vertexToAppend)
        {
            if (vertexToAppend == null)
            {
                throw new ArgumentNullException("vertexToAppend");
            }
            Modifying();
            _vertices.Add(vertexToAppend);
            if (Database != null)
            {
                vertexToAppend.AddToDatabase(Database, this);
            }
            return vertexToAppend.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _vertices.Select(v => v.ObjectId).ToList().GetEnumerator();
        }

        /// <summary>A copy with copies of the vertices, all outside any database.</summary>
        public override object Clone()
        {
            var copy = (Polyline3d)base.Clone();
            copy._vertices = _vertices.Select(v => (PolylineVertex3d)v.Clone()).ToList();
            return copy;
        }

        internal override void OnAdded()
        {
            foreach (PolylineVertex3d vertex in _vertices)
            {
                vertex.AddToDatabase(Database, this);
            }
        }

        private PolylineVertex3d VertexAt(int index)
        {
            if (index < 0 || index >= _vertices.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _vertices[index];
        }
    }

    [Serializable]
    public class PolylineVertex3d : Entity
    {
        private Point3d _position;

        public PolylineVertex3d()
        {
        }

        public PolylineVertex3d(Point3d point)
        {
            _position = point;
        }

        public Point3d Position
        {
            get { return _position; }
            set { Modifying(); _position = value; }
        }
    }
}
