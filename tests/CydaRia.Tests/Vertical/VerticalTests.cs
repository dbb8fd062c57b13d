/*
 * Tests the vertical part through its commands. The T-6 road commands draw one wide polyline, then
 * echo fillet, offset and erase commands on it. The opposite-sign command swaps a sign's side view
 * for a block from another template and updates the group and description. The drawer moves a
 * sign's parts to picked points. WithConfigs copies the shipped Configs next to the drawing, and
 * Part makes block references tagged with SignFactory.PartPrefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CydaRia.Base;
using CydaRia.Marking.Signs;
using CydaRia.Vertical;
using CydaRia.Vertical.OppositeSign;
using CydaRia.Vertical.Services;
using CydaRia.Vertical.T6;
using kosztorysowanie;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Tests.Vertical
{
    public class VerticalTests
    {
        /// <summary>A drawing whose CydaRia folder has the part's shipped Configs.</summary>
        private static Drawing WithConfigs(params string[] answers)
        {
            var d = new Drawing(answers);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            // File.Copy does not overwrite, so this expects a configs folder without those files.
            Directory.CreateDirectory(CydaRia_App.ConfigsPath);
            foreach (string file in Directory.GetFiles(shipped))
                File.Copy(file, Path.Combine(CydaRia_App.ConfigsPath, Path.GetFileName(file)));
            return d;
        }

        private static List<Entity> ModelSpace(Drawing d)
        {
            using (Transaction tr = d.Start())
                return ((BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>()
                    .Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
        }

        /// <summary>
        /// Three points and an empty answer; the expected widths and the 4-decimal radius and
        /// offset depend on the shipped T-6 configs at a scale of 0.002.
        /// </summary>
        [Theory]
        [InlineData("DrawMainRoad", 0.02, "0.0400", "0.0100")]
        [InlineData("DrawMinorRoad", 0.01, "0.0400", "0.0050")]
        [InlineData("DrawTramTracks", 0.006, "0.0400", "0.0080")]
        public void RoadIsOnePolylineFilletedAndOffset(string command, double width, string radius, string offset)
        {
            using (Drawing d = WithConfigs("0,0", "100,0", "100,50", ""))
            {
                Drawing.File("Configs/CydaRiaDefaults.ini", "DWG_Scale=0.002");
                // The command methods are static and take no arguments, so each case can invoke
                // one by name.
                typeof(T6_cmd).GetMethod(command).Invoke(null, null);

                var road = (Polyline)ModelSpace(d).Single();
                Assert.Equal(3, road.NumberOfVertices);
                Assert.Equal(width, road.GetStartWidthAt(1), 9);
                string handle = road.ObjectId.Handle.ToString();
                // The echoed commands refer to the road by its handle; the offset copies are made
                // and the original polyline is erased.
                Assert.Contains("Command: _FILLET r " + radius + " _FILLET p <" + handle + ">", d.Output.ToString());
                Assert.Contains("Command: _OFFSET " + offset + " <" + handle + "> i -10,0 10,0 <Enter> <Enter> _ERASE <"
                    + handle + "> <Enter>", d.Output.ToString());
            }
        }

        [Fact]
        public void RoadNeedsTwoPointsAndItsGroup()
        {
            using (Drawing d = WithConfigs("0,0", ""))
            {
                // A single point before the empty answer draws nothing.
                T6_cmd.DrawMainRoad();
                Assert.Empty(ModelSpace(d));

                // A T-6.ini without a tram tracks group still draws the polyline, but with width 0
                // and no follow-up commands echoed.
                Drawing.File("Configs/T-6.ini", "[MainRoad],10,20,5");
                d.Answer("0,0", "5,0", "");
                T6_cmd.DrawTramTracks();
                Assert.Equal(0, ((Polyline)ModelSpace(d).Single()).GetStartWidthAt(0));
                Assert.DoesNotContain("Command:", d.Output.ToString());

                // With the configs folder deleted, the command reports IDS_Init_NoConfigs with the
                // path. The tram polyline stays the only entity, so nothing new is drawn.
                Directory.Delete(CydaRia_App.ConfigsPath, true);
                d.Answer("0,0", "5,0", "");
                T6_cmd.DrawMainRoad();
                Assert.Contains("IDS_Init_NoConfigs " + CydaRia_App.ConfigsPath, d.Output.ToString());
                Assert.Single(ModelSpace(d));
            }
        }

        /// <summary>A reference of a new block of that name, tagged as that part of a sign.</summary>
        private static BlockReference Part(Drawing d, string block, string part, Point3d at, params AttributeDefinition[] fields)
        {
            using (Transaction tr = d.Start())
            {
                var record = new BlockTableRecord { Name = block };
                ((BlockTable)tr.GetObject(d.Db.BlockTableId, OpenMode.ForWrite)).Add(record);
                foreach (AttributeDefinition field in fields) record.AppendEntity(field);
                // A rotation of 0.5 and a scale of 2 let tests check that copies keep the
                // original's placement.
                var br = new BlockReference(at, record.ObjectId) { Rotation = 0.5, ScaleFactors = new Scale3d(2) };
                SignXData.Write(br, new[] { SignFactory.PartPrefix + part });
                new ZWLibrary.BlockInserter(br, d.Db.CurrentSpaceId, tr).Insert();
                tr.Commit();
                return br;
            }
        }

        [Fact]
        public void OppositeSignReplacesTheSideView()
        {
            using (Drawing d = WithConfigs())
            {
                // The B-22 template is written before the command runs, so the B-21 side view can
                // be replaced from it.
                Drawing.Template("Templates/Vertical traffic signs/Prohibitory signs/B-22.dwg", new Circle(Point3d.Origin, Vector3d.ZAxis, 1));
                BlockReference side = Part(d, "B-21", "SideView", new Point3d(10, 10, 0), Drawing.Field("SIZE", "750"));
                BlockReference description = Part(d, "Opis", "Description", new Point3d(20, 10, 0), Drawing.Field("SYMBOL", "B-21"));
                BlockReference other = Part(d, "B-1", "SideView", new Point3d(0, 0, 0));
                var line = new Line(Point3d.Origin, new Point3d(1, 0, 0));
                d.Add(line);
                Group group = d.Bind(side, description, other);
                Drawing.Template("Templates/Vertical traffic signs/Mandatory signs/C-2.dwg", new Circle(Point3d.Origin, Vector3d.ZAxis, 1));
                BlockReference second = Part(d, "C-4", "SideView", new Point3d(30, 0, 0));
                Group secondGroup = d.Bind(second);

                d.Answer(side.ObjectId.Handle.ToString(), other.ObjectId.Handle.ToString(), line.ObjectId.Handle.ToString(), second.ObjectId.Handle.ToString());
                // One run per queued handle: B-21 is replaced, B-1 has no opposite, the line is
                // rejected, and C-4 is replaced from C-2.
                for (int i = 0; i < 4; i++) OppositeSign_cmd.OppositeSign();

                Assert.True(side.IsErased);
                BlockReference opposite = ModelSpace(d).OfType<BlockReference>().Single(b => b.Name == "B-22");
                // The new block keeps the old position, rotation and scale, its part tag, and its
                // place in the group.
                Assert.Equal(new object[] { side.Position, side.Rotation, side.ScaleFactors.X },
                    new object[] { opposite.Position, opposite.Rotation, opposite.ScaleFactors.X });
                Assert.Equal(new[] { SignFactory.PartPrefix + "SideView" }, SignXData.ReadTags(opposite));
                Assert.Contains(opposite.ObjectId, group.GetAllEntityIds());
                Assert.Contains(ModelSpace(d).OfType<BlockReference>().Single(b => b.Name == "C-2").ObjectId, secondGroup.GetAllEntityIds());
                using (Transaction tr = d.Start())
                {
                    // SIZE 750 is carried over. The description's SYMBOL becomes B-22 and is found
                    // by the tag 'Symbol' in another case.
                    Assert.Equal("750", ZWLibrary.BlockReferenceExtensions.GetAttribute(opposite, "SIZE", tr).TextString);
                    Assert.Equal("B-22", ZWLibrary.BlockReferenceExtensions.GetAttribute(description, "Symbol", tr).TextString);
                }
                Assert.Contains("This sign has no opposite sign.", d.Output.ToString());
                Assert.Contains("The selected object is not a vertical sign.", d.Output.ToString());
            }
        }

        [Fact]
        public void DrawnSignIsMovedRotatedAndGroupedWithItsTopView()
        {
            using (Drawing d = WithConfigs("ESC"))
            {
                BlockReference side = Part(d, "A-7", "SideView", new Point3d(10, 10, 0));
                BlockReference description = Part(d, "Opis", "Description", new Point3d(12, 10, 0), Drawing.Field("SYMBOL", "A-7"));
                BlockReference top = Part(d, "Top", "TopView", new Point3d(10, 5, 0));
                d.Bind(side, description, top);
                VerticalSign sign = new SignFactory().createSign(side.ObjectId, new VTexts(), null, out Group group);
                List<Entity> before = ModelSpace(d);

                // ESC at the first prompt leaves the model space as it was.
                new SignDrawer().Rysuj(sign, new VTexts());
                Assert.Equal(before, ModelSpace(d));

                d.Answer("50,50", "50,60", "40,40", "40,30");
                new SignDrawer().Rysuj(sign, new VTexts());
                List<Entity> drawn = ModelSpace(d).Except(before).ToList();
                var placed = drawn.OfType<BlockReference>().ToDictionary(b => b.Name);
                // The side view goes to (50,50). The description's offset (2,0) from the side
                // turns by π/2 to (0,2), giving (50,52), and its rotation of 0.5 gains π/2.
                Assert.Equal(new Point3d(50, 50, 0), placed["A-7"].Position);
                Assert.Equal(50, placed["Opis"].Position.X, 9);
                Assert.Equal(52, placed["Opis"].Position.Y, 9);
                Assert.Equal(Math.PI / 2 + 0.5, placed["Opis"].Rotation, 9);
                // The top view is placed at (40,40) and takes −π/2, the direction towards (40,30),
                // without keeping its old 0.5.
                Assert.Equal(new Point3d(40, 40, 0), placed["Top"].Position);
                Assert.Equal(-Math.PI / 2, placed["Top"].Rotation, 9);
                using (Transaction tr = d.Start())
                    Assert.Equal("A-7", ZWLibrary.BlockReferenceExtensions.GetAttribute(placed["Opis"], "SYMBOL", tr).TextString);
                var leader = drawn.OfType<MLeader>().Single();
                // The leader runs from the top view at (40,40) to the side view at (50,50).
                Assert.Equal(new[] { new Point3d(40, 40, 0), new Point3d(50, 50, 0) }, new[] { leader.GetVertex(0, 0), leader.GetVertex(0, 1) });
                // Every drawn entity carries the same single persistent reactor, so all of them
                // sit in one group.
                Assert.Single(drawn.Select(e => e.GetPersistentReactorIds().Cast<ObjectId>().Single()).Distinct());
            }
        }
    }
}
