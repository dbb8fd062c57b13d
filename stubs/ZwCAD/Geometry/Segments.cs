// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: the straight and arc
// segments of a lightweight polyline, worked out from its vertices and bulges.
using System;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.Geometry
{
    public class LineSegment2d
    {
        public LineSegment2d(Point2d startPoint, Point2d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public double Length { get { return EndPoint.DistanceTo(StartPoint); } }
    }

    /// <summary>An arc of a radius, its angles measured from its start in its own turning sense.</summary>
    public class CircularArc2d
    {
        /// <summary>
        /// This stub's arc is built from a radius and two angles only, with no center point,
        /// reference vector or clockwise flag, so it is placed nowhere in the plane; ZwCAD's
        /// CircularArc2d, like AutoCAD's, can be built from a center, radius, start and end angles,
        /// a reference vector the angles are measured from, and a clockwise flag.
        /// </summary>
        public CircularArc2d(double radius, double startAngle, double endAngle)
        {
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
    }

    /// <summary>A polyline segment: straight, or an arc of sweep 4·atan(bulge), counterclockwise if positive.</summary>
    internal class BulgeSegment
    {
        public readonly Point2d Start, End, Center;
        public readonly double Length, Radius, Sweep, StartAngle;
        public readonly SegmentType Kind;

        public BulgeSegment(Point2d start, Point2d end, double bulge)
        {
            Start = start;
            End = end;
            Length = start.Equals(end) ? 0.0 : start.DistanceTo(end);
            Kind = start.Equals(end) ? SegmentType.Coincident : bulge == 0.0 ? SegmentType.Line : SegmentType.Arc;
            if (Kind != SegmentType.Arc) return;
            Sweep = 4.0 * Math.Atan(bulge);
            Radius = Length / (2.0 * Math.Sin(Math.Abs(Sweep) / 2.0));
            // The center is chord·(1 - b²)/(4b) left of the chord midpoint.
            double h = (1.0 - bulge * bulge) / (4.0 * bulge);
            Center = new Point2d((start.X + end.X) / 2.0 - (end.Y - start.Y) * h, (start.Y + end.Y) / 2.0 + (end.X - start.X) * h);
            StartAngle = Math.Atan2(start.Y - Center.Y, start.X - Center.X);
            Length = Radius * Math.Abs(Sweep);
        }

        public Point2d PointAt(double t)
        {
            if (Kind != SegmentType.Arc) return new Point2d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t);
            if (t == 1.0) return End;
            double angle = StartAngle + Sweep * t;
            return new Point2d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));
        }

        public Vector3d DerivativeAt(double t)
        {
            if (Kind != SegmentType.Arc) return new Vector3d(End.X - Start.X, End.Y - Start.Y, 0.0);
            double angle = StartAngle + Sweep * t;
            return new Vector3d(-Math.Sin(angle) * Radius * Sweep, Math.Cos(angle) * Radius * Sweep, 0.0);
        }

        public double ClosestFraction(Point2d p, bool before, bool after)
        {
            if (Kind == SegmentType.Coincident) return 0.0;
            if (Kind == SegmentType.Line)
            {
                double dx = End.X - Start.X, dy = End.Y - Start.Y;
                double t = ((p.X - Start.X) * dx + (p.Y - Start.Y) * dy) / (dx * dx + dy * dy);
                return before || t > 0.0 ? (after || t < 1.0 ? t : 1.0) : 0.0;
            }
            double dxc = p.X - Center.X, dyc = p.Y - Center.Y;
            if (dxc == 0.0 && dyc == 0.0) return 0.0;
            double turn = Math.Atan2(dyc, dxc) - StartAngle;
            double along = Curve.NormalizeAngle(Sweep > 0.0 ? turn : -turn);
            if (along <= Math.Abs(Sweep)) return along / Math.Abs(Sweep);
            return Start.DistanceTo(p) <= End.DistanceTo(p) ? 0.0 : 1.0;
        }

        public Point2d Offset(Point2d p, double offset)
        {
            if (Kind != SegmentType.Arc)
            {
                double dx = (End.X - Start.X) / Length, dy = (End.Y - Start.Y) / Length;
                return new Point2d(p.X + dy * offset, p.Y - dx * offset);
            }
            // Right of travel is outside a counterclockwise arc and inside a clockwise one.
            double radius = Radius + Math.Sign(Sweep) * offset;
            if (radius <= 1e-9 * Math.Max(1.0, Radius)) throw Curve.Invalid();
            double k = radius / Radius;
            return new Point2d(Center.X + (p.X - Center.X) * k, Center.Y + (p.Y - Center.Y) * k);
        }
    }
}
