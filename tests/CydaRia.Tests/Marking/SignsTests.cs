/*
 * Tests horizontal marking signs: the tags kept in a polyline's extended data and the settings
 * merged from INI files and the drawing. It also covers groups binding sign lines to a description
 * block, layers chosen per state, and finding and extending neighbouring lines. Measures are
 * written into description fields on demand or by the overrule after a command ends. Drawing.File
 * writes config files that MarkingSettings reads, so each test writes them before loading
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using CydaRia.Base.Model;
using CydaRia.Marking;
using CydaRia.Marking.Descriptions;
using CydaRia.Marking.Geometry;
using CydaRia.Marking.Settings;
using CydaRia.Marking.Signs;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Tests.Marking
{
    public class SignsTests
    {
        /// <summary>A horizontal sign line from (x0,y) to (x1,y), tagged with its area multiplier.</summary>
        internal static Polyline Line(double x0, double x1, double y, double multiplier, string symbol = "P-1")
        {
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(x0, y), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(x1, y), 0, 0, 0);
            // Passing false leaves out the IsMultiple tag; the multiplier is what later turns a
            // line's length into an area.
            SignXData.Write(pl, SignXData.HorizontalLineTags(symbol, multiplier, false));
            return pl;
        }

        /// <summary>
        /// A counter shared by every test, so each helper block gets a name not yet used in the
        /// drawing.
        /// </summary>
        private static int _blocks;

        /// <summary>A description block with the given fields, placed at the origin.</summary>
        internal static BlockReference Description(Drawing d, params string[] tags)
        {
            using (Transaction tr = d.Start())
            {
                var block = new BlockTableRecord { Name = "Opis" + ++_blocks };
                ((BlockTable)tr.GetObject(d.Db.BlockTableId, OpenMode.ForWrite)).Add(block);
                // Each field defaults to '?', so fields the code under test never fills stay
                // visible as '?'; the commit lets later transactions see the reference.
                foreach (string tag in tags) block.AppendEntity(Drawing.Field(tag, "?"));
                var space = (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite);
                BlockReference br = DescriptionBlocks.Insert(tr, space, block.ObjectId, Point3d.Origin, 0, 1, "0", null);
                tr.Commit();
                return br;
            }
        }

        /// <summary>
        /// Joins the description's fields as key=value in attribute order, which the string
        /// assertions below rely on.
        /// </summary>
        private static string Values(Drawing d, BlockReference br)
        {
            using (Transaction tr = d.Start())
                return string.Join(" ", DescriptionBlocks.GetValues(tr, br).Select(v => v.Key + "=" + v.Value));
        }

        [Fact]
        public void SettingsTakeTheDrawingOverTheDefaultsFile()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                // The defaults file sets a scale of 0.001 and a zero description size, but the
                // drawing's extended data under "Drogi" overrides the scale with a lowercase key
                // and a comma decimal.
                Drawing.File("Configs/CydaRiaDefaults.ini", "DWG_Scale=0.001", "Desc_Size=0", "Group=N", "AHorizontalLength=DL");
                Drawing.File("Configs/Options.ini", "[HORIZONTAL]", "LengthPrecision=0.000", "LeaderStyle=Poziome");
                var space = (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite);
                space.XData = new ResultBuffer(new TypedValue(1001, "Drogi"), new TypedValue(1000, "dwg_scale=0,002"));

                MarkingSettings settings = MarkingSettings.Load(d.Db, tr);
                // A scale of 0.002 gives a factor of 2. A description size of 0 is read as 1, and
                // the block name not set anywhere falls back to P_Opis_Poziome.
                Assert.Equal(2, settings.ScaleFactor, 9);
                Assert.Equal(1, settings.DescriptionSize);
                Assert.False(settings.Group);
                Assert.Equal("P_Opis_Poziome", settings.HorizontalDescriptionBlock);
                Assert.Equal("Poziome", settings.LeaderStyle);
                // LengthPrecision 0.000 gives three decimals for length, while area keeps two.
                Assert.Equal("1.235 1.23", settings.Formatter.Length(1.2345) + " " + settings.Formatter.Area(1.2345));
                Assert.Equal("AHorizontalLength=DL", string.Join(",", settings.AttributeNameDefaults().Select(p => p.Key + "=" + p.Value)));
                // No States.ini has been written, so the catalogue is empty.
                Assert.Empty(MarkingSettings.LoadStates().States);
            }
        }

        [Fact]
        public void BoundMembersFindEachOther()
        {
            using (var d = new Drawing())
            {
                Polyline a = Line(0, 1, 0, 0), b = Line(0, 1, 1, 0), alone = Line(0, 1, 2, 0);
                d.Add(a, b, alone);
                d.Bind(a, b);
                using (Transaction tr = d.Start())
                {
                    var binder = new GroupSignBinder();
                    // Asking from b returns the whole group in order a, b; a line in no group
                    // returns only itself.
                    Assert.Equal(new[] { a.ObjectId, b.ObjectId }, binder.Members(tr, b.ObjectId));
                    Assert.Equal(new[] { alone.ObjectId }, binder.Members(tr, alone.ObjectId));
                }
            }
        }

        [Fact]
        public void LayersComeFromStatesAndTheDrawing()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                // Istniejace is the default because of Default=T, even though Projekt comes first.
                Drawing.File("Configs/States.ini", "[Projekt]", "Line=P_LINIE", "Description=P_OPISY", "[Istniejace]", "Default=T", "Line=I_LINIE");
                var space = (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite);
                space.XData = new ResultBuffer(new TypedValue(1001, LayerService.DrawingXDataApp), new TypedValue(1000, "Projekt.Line=RYS_LINIE"));

                StatesCatalog states = MarkingSettings.LoadStates();
                Assert.Equal("Istniejace", states.Default.Name);
                LayerService layers = LayerService.Load(d.Db, tr, states);
                // The drawing's Projekt.Line overrides the file. Description comes from the file,
                // and a missing Leader entry falls back to layer 0.
                Assert.Equal("RYS_LINIE", layers.LayerName("Projekt", SignItem.Line));
                Assert.Equal("P_OPISY", layers.LayerName("Projekt", SignItem.Description));
                Assert.Equal("0", layers.LayerName("Istniejace", SignItem.Leader));

                // Ensure returns the layer name and creates it; EnsureLayer called twice returns
                // the same id rather than adding a second layer.
                Assert.Equal("I_LINIE", layers.Ensure(d.Db, tr, "Istniejace", SignItem.Line));
                ObjectId layer = LayerService.EnsureLayer(d.Db, tr, "I_LINIE");
                Assert.Equal(layer, LayerService.EnsureLayer(d.Db, tr, "I_LINIE"));
                Assert.True(((LayerTable)tr.GetObject(d.Db.LayerTableId, OpenMode.ForRead)).Has("I_LINIE"));
            }
        }

        [Fact]
        public void NeighboursAreFoundAndExtended()
        {
            using (var d = new Drawing())
            {
                // Straight ends at (10,1) and other at (10,−1), both within 1.5 of (10,0).
                // Untagged has no sign tags, and the arc ends at (12,−5), out of reach.
                Polyline straight = Line(0, 10, 1, 0.1), other = Line(0, 10, -1, 0.1, "P-2"), untagged = new Polyline();
                var arc = new Polyline();
                arc.AddVertexAt(0, new Point2d(0, -3), 0, 0, 0);
                arc.AddVertexAt(1, new Point2d(10, -3), 0.5, 0, 0);
                arc.AddVertexAt(2, new Point2d(12, -5), 0, 0, 0);
                SignXData.Write(arc, SignXData.HorizontalLineTags("P-1", 0.1, false));
                untagged.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                untagged.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
                d.Add(straight, other, untagged, arc);

                using (Transaction tr = d.Start())
                {
                    List<NeighborCandidate> found = NeighborFinder.Collect(d.Doc.Editor)
                        .Candidates(tr, new Point3d(10, 0, 0), Vector3d.XAxis, 1.5, null);
                    // Both are found by their end points, not their starts; an angle of 0 means
                    // the candidate runs along the search direction.
                    Assert.Equal(new[] { straight.ObjectId, other.ObjectId }, found.Select(c => c.End.Id));
                    Assert.All(found, c => Assert.False(c.End.AtStart));
                    Assert.Equal(0, found[0].Angle, 9);
                    // With straight excluded and the symbol filter given, exactly one candidate
                    // remains.
                    Assert.Single(NeighborFinder.Collect(d.Doc.Editor, new[] { "p-2" })
                        .Candidates(tr, new Point3d(10, 0, 0), Vector3d.XAxis, 1.5, new[] { straight.ObjectId }));

                    CurveAxis axis = CurveAxis.FromPoints(Point3d.Origin, new Point3d(20, 0, 0));
                    // Extending to 15 along the X axis moves straight's end from (10,1) to (15,1).
                    // A second request for the same end returns false.
                    Assert.True(NeighborExtender.Extend(tr, found[0].End, axis, 15));
                    Assert.Equal(new Point3d(15, 1, 0), straight.GetPoint3dAt(1));
                    Assert.False(NeighborExtender.Extend(tr, new NeighborEnd(straight.ObjectId, false, straight.EndPoint), axis, 15));
                    // The arc line is not reshaped: a fourth vertex is appended at (15,−5), after
                    // its arc segment.
                    Assert.True(NeighborExtender.Extend(tr, new NeighborEnd(arc.ObjectId, false, arc.EndPoint), axis, 15));
                    Assert.Equal(new Point3d(15, -5, 0), arc.GetPoint3dAt(3));
                }
            }
        }

        [Fact]
        public void TagsAreWrittenOnceAndReadBack()
        {
            var pl = new Polyline();
            // Duplicate tags are written once. Tags without the horizontal marker do not make a
            // horizontal sign.
            SignXData.Write(pl, new[] { "A", "A", "B" });
            Assert.Equal(new[] { "A", "B" }, SignXData.ReadTags(pl));
            Assert.False(SignXData.IsHorizontal(pl));

            SignXData.Write(pl, SignXData.HorizontalLineTags("P-7", 0.125, true));
            Assert.True(SignXData.IsHorizontal(pl));
            // Value returns the text after the given prefix, so 0.125 comes back as "0.125".
            Assert.Equal("0.125", SignXData.Value(SignXData.ReadTags(pl), SignXData.AreaMultiplierPrefix));
            Assert.Equal("P-7", SignXData.Value(SignXData.ReadTags(pl), "sign_name="));
            Assert.Contains(SignXData.IsMultiple, SignXData.ReadTags(pl));
            Assert.DoesNotContain(SignXData.IsMultiple, SignXData.HorizontalLineTags("P-7", 0.125, false));
        }

        [Fact]
        public void MeasuresAreWrittenIntoTheDescription()
        {
            using (var d = new Drawing())
            {
                Drawing.File("Configs/CydaRiaDefaults.ini", "DWG_Scale=0.002");
                Polyline a = Line(0, 12, 0, 0.15), b = Line(0, 8, 1, 0.15), c = Line(0, 8, 2, 0.15), alone = Line(0, 8, 3, 0.15);
                var untagged = new Polyline();
                untagged.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                untagged.AddVertexAt(1, new Point2d(4, 0), 0, 0, 0);
                // With 2 as the divisor, the length is (12 + 4) / 2 = 8 and the area is 12 × 0.15
                // / 2 = 0.9; the untagged line adds length but no area.
                Assert.Equal(0.9, SignMeasures.Compute(new[] { a, untagged }, 2).Area, 9);
                Assert.Equal(8, SignMeasures.Compute(new[] { a, untagged }, 2).Length, 9);

                d.Add(a, b, c, alone, untagged);
                BlockReference description = Description(d, "NAME", "LENGTH", "AREA");
                BlockReference plain = Description(d, "NAME");
                d.Bind(a, b, description);
                d.Bind(untagged, Description(d, "LENGTH"));
                d.Bind(c, plain);
                using (Transaction tr = d.Start())
                {
                    MarkingSettings settings = MarkingSettings.Load(d.Db, tr);
                    var binder = new GroupSignBinder();
                    // b's group holds a, b and the description. A scale of 0.002 gives a divisor
                    // of 2, so LENGTH is (12 + 8) / 2 = 10.0 and AREA is 20 × 0.15 / 2 = 1.50.
                    Assert.True(SignMeasures.Update(tr, b.ObjectId, binder, settings));
                    // Nothing is written for a line in no group, for an untagged line, or when the
                    // group's description has no measure field.
                    Assert.False(SignMeasures.Update(tr, alone.ObjectId, binder, settings));
                    Assert.False(SignMeasures.Update(tr, untagged.ObjectId, binder, settings));
                    Assert.False(SignMeasures.Update(tr, c.ObjectId, binder, settings));
                    tr.Commit();
                }
                Assert.Equal("NAME=? LENGTH=10.0 AREA=1.50", Values(d, description));
                Assert.Equal("NAME=?", Values(d, plain));
            }
        }

        [Fact]
        public void OverruleRefreshesMeasuresAfterEachCommand()
        {
            using (var d = new Drawing())
            {
                // Initialize registers the overrule that refreshes measures when commands end.
                new MarkingApplication().Initialize();
                Polyline line = Line(0, 10, 0, 0.5), alone = Line(0, 10, 5, 0.5);
                d.Add(line, alone);
                BlockReference description = Description(d, "LENGTH", "AREA");
                d.Bind(line, description);

                // The stretch made before UNDO is not refreshed. The later GRIP_STRETCH only
                // touched the ungrouped line, so the description still shows '?'.
                Stretch(d, line, 20);
                d.Doc.OnCommandEnded("UNDO");
                Stretch(d, alone, 30);
                d.Doc.OnCommandEnded("GRIP_STRETCH");
                Assert.Equal("LENGTH=? AREA=?", Values(d, description));

                Stretch(d, line, 40);
                d.Doc.OnCommandEnded("GRIP_STRETCH");
                // With no defaults file the divisor is 1: a length of 40 and an area of 40 × 0.5 =
                // 20.
                Assert.Equal("LENGTH=40.0 AREA=20.00", Values(d, description));

                new MarkingApplication().Terminate();
                ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.Add("");
            }
        }

        private static void Stretch(Drawing d, Polyline pl, double x)
        {
            // Moves the second vertex to x, keeping its Y, and commits so the change is stored in
            // the database.
            using (Transaction tr = d.Start())
            {
                ((Polyline)tr.GetObject(pl.ObjectId, OpenMode.ForWrite)).SetPointAt(1, new Point2d(x, pl.GetPoint3dAt(1).Y));
                tr.Commit();
            }
        }
    }
}
