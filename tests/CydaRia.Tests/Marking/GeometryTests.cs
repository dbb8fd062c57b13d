/*
 * Covers the geometry helpers used by marking. Lines, arcs, circles and 3D polylines are flattened
 * into lightweight polylines, a stretch of a polyline is cut out by distance, and a polyline is
 * offset to a chosen side. A straight axis measures along and across itself, and line patterns are
 * loaded from the .lin file.
 */
using System;
using System.Linq;
using CydaRia.Base.Linetypes;
using CydaRia.Marking.Geometry;
using CydaRia.Marking.Linetypes;
using CydaRia.Marking.Settings;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Tests.Marking
{
    public class GeometryTests
    {
        [Fact]
        public void CurvesBecomePolylinesWithTheirLength()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                // Z is dropped: from (0,0,2) to (3,4,0) the polyline is 5 long, not √29, and lies
                // at the start point's elevation of 2.
                Polyline line = CurveConverter.ToPolyline(new Line(new Point3d(0, 0, 2), new Point3d(3, 4, 0)), tr);
                Assert.Equal(5, line.Length, 9);
                Assert.Equal(2, line.Elevation);

                // The bulge is tan of a quarter of the included angle, so a 90° arc gives
                // tan(π/8). The arc from 270° to 90° runs through 0°, spans 180° and gives a bulge
                // of 1.
                Polyline quarter = CurveConverter.ToPolyline(new Arc(Point3d.Origin, 2, 0, Math.PI / 2), tr);
                Assert.Equal(Math.Tan(Math.PI / 8), quarter.GetBulgeAt(0), 9);
                Polyline acrossZero = CurveConverter.ToPolyline(new Arc(Point3d.Origin, 2, 1.5 * Math.PI, 0.5 * Math.PI), tr);
                Assert.Equal(1, acrossZero.GetBulgeAt(0), 9);

                Polyline circle = CurveConverter.ToPolyline(new Circle(Point3d.Origin, Vector3d.ZAxis, 1), tr);
                Assert.True(circle.Closed);
                Assert.Equal(2 * Math.PI, circle.Length, 9);

                // A 3D polyline with one vertex gives null. With (0,0,5) and (0,4,9) the result is
                // 4, the plan length; a non-curve such as text also gives null.
                var line3d = new Polyline3d();
                d.Add(line3d);
                line3d.AppendVertex(new PolylineVertex3d(new Point3d(0, 0, 5)));
                Assert.Null(CurveConverter.ToPolyline(line3d, tr));
                line3d.AppendVertex(new PolylineVertex3d(new Point3d(0, 4, 9)));
                Assert.Equal(4, CurveConverter.ToPolyline(line3d, tr).Length, 9);
                Assert.Null(CurveConverter.ToPolyline(new DBText(), tr));
            }
        }

        [Fact]
        public void ExtractKeepsTheRadiusAndOffsetTakesTheAskedSide()
        {
            // The path runs 10 along X, then a bulge-1 half circle from (10,0) to (10,10) with
            // radius 5 and length 5π.
            var path = new Polyline();
            path.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            path.AddVertexAt(1, new Point2d(10, 0), 1, 0, 0);
            path.AddVertexAt(2, new Point2d(10, 10), 0, 0, 0);

            // Cutting from 5 to the arc's midpoint keeps three vertices: the start, the corner and
            // the cut point, with the arc still at radius 5. A zero-length range gives null.
            Polyline part = CurveConverter.Extract(path, 5, 10 + 5 * Math.PI / 2);
            Assert.Equal(3, part.NumberOfVertices);
            Assert.Equal(5, part.GetArcSegment2dAt(1).Radius, 9);
            Assert.Null(CurveConverter.Extract(path, 8, 8));

            // A positive distance offsets to the left of travel and a negative one to the right.
            // The left copy lies inside the counter-clockwise arc, so its radius shrinks from 5 to
            // 4.
            Polyline left = CurveConverter.OffsetToSide(path, 1);
            Polyline right = CurveConverter.OffsetToSide(path, -1);
            Assert.Equal(new Point3d(0, 1, 0), left.GetPoint3dAt(0));
            Assert.Equal(new Point3d(0, -1, 0), right.GetPoint3dAt(0));
            Assert.Equal(1, CurveConverter.SideOf(path, left));
            Assert.Equal(4, left.GetArcSegment2dAt(1).Radius, 9);
        }

        [Fact]
        public void AxisMeasuresAlongAndAcross()
        {
            // The axis takes its first point's elevation, 3. Points are projected onto it and
            // clamped, so (2,4) gives 4 and (0,20) gives the full 10.
            CurveAxis axis = CurveAxis.FromPoints(new Point3d(0, 0, 3), new Point3d(0, 10, 7));
            Assert.Equal(3, axis.Path.Elevation);
            Assert.Equal(4, axis.GetDistAtPoint(new Library.Point(2, 4, 0)), 9);
            Assert.Equal(10, axis.GetDistAtPoint(new Library.Point(0, 20, 0)), 9);
            Assert.Equal(6, axis.GetPointAtDist(6).Y, 9);
            Assert.Equal(Math.PI / 2, axis.GetAngleAtDist(1), 9);
            // SignedOffset is positive on the left: (−2,5) is 2 left at 5 along, and (1,5) is 1
            // right.
            Assert.Equal(2, axis.SignedOffset(new Point3d(-2, 5, 0), out double dist), 9);
            Assert.Equal(5, dist, 9);
            Assert.Equal(-1, axis.SignedOffset(new Point3d(1, 5, 0), out dist), 9);
        }

        [Fact]
        public void LinetypesLoadFromTheLinFile()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                Drawing.File("CydaRia.lin", ";; CydaRia", "*P1,Przerywana __ __", "A,1.0,-0.5",
                    "*P7,Z napisem --P--", "A,2,-0.5,[\"P\",STANDARD,S=.1,X=-0.1,Y=-.05],-0.5");
                var service = new LinetypeService(MarkingPaths.LinFile);
                // An empty name, or 'continuous' in any case, gives the drawing's continuous
                // linetype. An unknown name gives ObjectId.Null, and 'p7' finds P7.
                Assert.Equal(d.Db.ContinuousLinetype, service.Ensure(d.Db, tr, ""));
                Assert.Equal(d.Db.ContinuousLinetype, service.Ensure(d.Db, tr, "continuous"));
                Assert.True(service.Ensure(d.Db, tr, "P9").IsNull);

                LinePattern dashed = LinetypeService.ReadPattern(tr, service.Ensure(d.Db, tr, "P1"));
                Assert.Equal(new[] { 1.0, -0.5 }, dashed.Dashes);
                Assert.False(dashed.HasText);
                LinePattern text = LinetypeService.ReadPattern(tr, service.Ensure(d.Db, tr, "p7"));
                // The text element of P7 is not counted among its dashes; it only sets HasText.
                Assert.Equal(new[] { 2.0, -0.5, -0.5 }, text.Dashes);
                Assert.True(text.HasText);
                Assert.Equal(LinePattern.Continuous.Dashes, LinetypeService.ReadPattern(tr, ObjectId.Null).Dashes);
            }
        }
    }
}
