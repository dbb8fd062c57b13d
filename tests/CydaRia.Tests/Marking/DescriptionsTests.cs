/*
 * Exercises the description side of marking against a test drawing. Block templates are listed
 * from a folder of DWG files, brought into the drawing, inserted with values and refilled. The
 * placer asks for leader points and a rotation, and the preview draws a block with its visible
 * fields. Multileaders are built with a style copied from a template drawing, and a small store
 * keeps one text per key in the drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CydaRia.Marking.Descriptions;
using CydaRia.Marking.Settings;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace CydaRia.Tests.Marking
{
    public class DescriptionsTests
    {
        [Fact]
        public void TemplatesAreListedBroughtInPlacedAndFilled()
        {
            using (var d = new Drawing())
            {
                // Templates are looked up as .dwg files in MarkingPaths.Descriptions; none exist
                // yet, so nothing is listed.
                var blocks = new DescriptionBlocks(MarkingPaths.Descriptions);
                Assert.Empty(blocks.Available());
                // Writes 8001.dwg holding NAME with default P-1, an empty LENGTH and a constant
                // FRAME; the listing shows the file name without its extension.
                Drawing.Template(@"Templates/Description/8001.dwg", Drawing.Field("NAME", "P-1"), Drawing.Field("LENGTH"),
                    new AttributeDefinition { Tag = "FRAME", Constant = true });
                Assert.Equal(new[] { "8001" }, blocks.Available());

                using (Transaction tr = d.Start())
                {
                    // A name with no template file yields ObjectId.Null rather than a definition.
                    Assert.True(blocks.Ensure(d.Db, tr, "8002").IsNull);
                    ObjectId id = blocks.Ensure(d.Db, tr, "8001");
                    // With the file deleted, Ensure still returns the same id, so a definition
                    // already in the drawing is reused and the file is no longer needed.
                    File.Delete(Path.Combine(MarkingPaths.Descriptions, "8001.dwg"));
                    Assert.Equal(id, blocks.Ensure(d.Db, tr, "8001"));
                    // The constant FRAME is left out of the template's attributes; the remaining
                    // fields keep their definition order.
                    Assert.Equal(new[] { "NAME", "LENGTH" },
                        DescriptionBlocks.ReadTemplate(tr, id, "8001").Attributes.Select(f => f.Tag));

                    var space = (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite);
                    // Only LENGTH gets a value; NAME keeps its definition default P-1, and values
                    // come back in attribute order.
                    BlockReference br = DescriptionBlocks.Insert(tr, space, id, new Point3d(5, 5, 0), 0, 2, "Opisy",
                        new Dictionary<string, string> { { "LENGTH", "12" } });
                    Assert.Equal("Opisy", br.Layer);
                    Assert.Equal(new[] { "P-1", "12" }, DescriptionBlocks.GetValues(tr, br).Values);

                    // Only attributes whose text changes are opened for write. NAME already holds
                    // P-1 and stays read-only, while LENGTH goes from 12 to 13.
                    DescriptionBlocks.SetValues(tr, br, new Dictionary<string, string> { { "NAME", "P-1" }, { "LENGTH", "13" } });
                    Assert.Equal(new[] { false, true }, br.AttributeCollection.Cast<ObjectId>()
                        .Select(a => tr.GetObject(a, OpenMode.ForRead).IsWriteEnabled));
                    // Value lookup ignores case: 'length' finds LENGTH.
                    Assert.Equal("13", DescriptionBlocks.GetValues(tr, br)["length"]);
                }
            }
        }

        [Fact]
        public void PlacingTakesLeaderPointsThenRotation()
        {
            // The queued answers yield leader points (0,0) and (10,0) and a block placed at the
            // last of them. The rotation π/2 is the direction from (10,0) towards (10,5).
            using (var d = new Drawing("0,0", "10,0", "10,0", "", "10,5"))
            using (Transaction tr = d.Start())
            {
                var block = new BlockTableRecord { Name = "Opis" };
                ((BlockTable)tr.GetObject(d.Db.BlockTableId, OpenMode.ForWrite)).Add(block);
                // The last argument supplies the rotation used when the rotation prompt is left
                // empty, which the second placement shows as 0.3.
                var placer = new DescriptionPlacer(d.Doc.Editor, new DescriptionPreview(tr, block.ObjectId, 1, null), p => 0.3);

                DescriptionPlacement placement = placer.Place();
                Assert.Equal(new[] { Point3d.Origin, new Point3d(10, 0, 0) }, placement.LeaderPoints);
                Assert.Equal(new Point3d(10, 0, 0), placement.Position);
                Assert.Equal(Math.PI / 2, placement.Rotation, 9);

                // One point followed by two empty answers gives a placement with no leader and the
                // default rotation.
                d.Answer("0,0", "", "");
                placement = placer.Place();
                Assert.False(placement.HasLeader);
                Assert.Equal(0.3, placement.Rotation);

                // ESC at the last prompt cancels the whole placement, so Place returns null rather
                // than a partial result.
                d.Answer("0,0", "", "ESC");
                Assert.Null(placer.Place());
            }
        }

        [Fact]
        public void PreviewDrawsTheBlockAndOnlyItsVisibleFields()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                var block = new BlockTableRecord { Name = "Opis" };
                ((BlockTable)tr.GetObject(d.Db.BlockTableId, OpenMode.ForWrite)).Add(block);
                // The block has one visible field, one invisible field and one constant; only the
                // visible field is drawn.
                block.AppendEntity(Drawing.Field("NAME", "P-1"));
                block.AppendEntity(new AttributeDefinition { Tag = "HIDDEN", Invisible = true });
                block.AppendEntity(new AttributeDefinition { Tag = "FRAME", Constant = true });
                var draw = new WorldDraw();
                // Values passed to the preview replace the definition default, so NAME shows P-7
                // instead of P-1.
                new DescriptionPreview(tr, block.ObjectId, 2, new Dictionary<string, string> { { "NAME", "P-7" } })
                    .Draw(draw, new Point3d(5, 0, 0), 0);

                // Two drawables are produced: the block reference at the given point, then an
                // attribute reference for NAME alone.
                Assert.Equal(2, draw.Geometry.Drawn.Count);
                Assert.Equal(new Point3d(5, 0, 0), ((BlockReference)draw.Geometry.Drawn[0]).Position);
                var name = (AttributeReference)draw.Geometry.Drawn[1];
                Assert.Equal(new[] { "NAME", "P-7" }, new[] { name.Tag, name.TextString });
            }
        }

        [Theory]
        [InlineData(270, 90)]
        [InlineData(90, 90)]
        [InlineData(-60, 300)]
        public void ReadableFoldsTheUpsideDownHalf(double degrees, double expected)
        {
            // Angles are in radians. 270° is turned half a turn to 90°, 90° stays as it is, and
            // −60° is only wrapped to 300°.
            Assert.Equal(expected, DescriptionPlacer.Readable(degrees * Math.PI / 180) * 180 / Math.PI, 6);
        }

        [Fact]
        public void LeaderRunsThroughThePointsWithStyleAndLayer()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                var space = (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite);
                var points = new[] { Point3d.Origin, new Point3d(3, 4, 0) };
                // The leader gets one line whose vertices are the given points, takes the given
                // style and layer, and has no content.
                MLeader leader = DescriptionPlacer.CreateLeader(tr, space, points, d.Db.MLeaderstyle, "Odn");
                Assert.Equal(1, leader.LeaderLineCount);
                Assert.Equal(points, new[] { leader.GetVertex(0, 0), leader.GetVertex(0, 1) });
                Assert.Equal(d.Db.MLeaderstyle, leader.MLeaderStyle);
                Assert.Equal("Odn", leader.Layer);
                Assert.Equal(ContentType.NoneContent, leader.ContentType);
            }
        }

        [Fact]
        public void SettingsStoreKeepsOneTextPerKey()
        {
            using (var d = new Drawing())
            using (Transaction tr = d.Start())
            {
                // Unknown keys read as null. Setting a key again replaces its text, and a null
                // value reads back as an empty string.
                Assert.Null(DrawingSettingsStore.Get(d.Db, tr, "Block"));
                DrawingSettingsStore.Set(d.Db, tr, "Block", "8001");
                DrawingSettingsStore.Set(d.Db, tr, "Block", "8002");
                DrawingSettingsStore.Set(d.Db, tr, "Empty", null);
                Assert.Equal("8002", DrawingSettingsStore.Get(d.Db, tr, "Block"));
                Assert.Equal("", DrawingSettingsStore.Get(d.Db, tr, "Empty"));
                Assert.Null(DrawingSettingsStore.Get(d.Db, tr, "Other"));
            }
        }

        [Fact]
        public void LeaderStyleComesFromDrawingThenTemplateThenCurrent()
        {
            using (var d = new Drawing())
            {
                // Writes a template drawing, then adds a Poziome style to it and saves. The
                // template now holds a style the drawing lacks.
                string template = Drawing.Template("Templates/LeadersStyles/CydaRia.dwg");
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(template, FileShare.Read, true, "");
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        ((DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForWrite))
                            .SetAt("Poziome", new MLeaderStyle { Name = "Poziome" });
                        tr.Commit();
                    }
                    db.SaveAs(template, DwgVersion.Current);
                }

                using (Transaction tr = d.Start())
                {
                    // A style found neither in the drawing nor in the template falls back to the
                    // drawing's current style.
                    Assert.Equal(d.Db.MLeaderstyle, LeaderStyles.Ensure(d.Db, tr, "Inne", template));
                    // Poziome is copied from the template. Asked for again with no template, it is
                    // found in the drawing under the same id.
                    ObjectId copied = LeaderStyles.Ensure(d.Db, tr, "Poziome", template);
                    Assert.Equal("Poziome", ((MLeaderStyle)tr.GetObject(copied, OpenMode.ForRead)).Name);
                    Assert.Equal(copied, LeaderStyles.Ensure(d.Db, tr, "Poziome", null));
                    Assert.Equal(d.Db.MLeaderstyle, LeaderStyles.Ensure(d.Db, tr, "Standard", null));
                }
            }
        }
    }
}
