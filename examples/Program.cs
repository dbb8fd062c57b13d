// The one example of the library parts: writes the templates it needs into the CydaRia folder
// (this program's own), draws a horizontal sign with part 1, stretches one of its lines so that
// the overrule refreshes the description, draws a vertical sign with part 2's SignDrawer, and
// saves the drawing there as example.dwg for the host to open.
using System;
using System.Collections.Generic;
using System.IO;
using CydaRia.Base;
using CydaRia.Marking;
using CydaRia.Marking.Descriptions;
using CydaRia.Marking.Settings;
using CydaRia.Marking.Signs;
using CydaRia.Vertical;
using CydaRia.Vertical.Services;
using kosztorysowanie;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

public static class Program
{
    public static void Main()
    {
        // Templates sit under this folder: B-21 and B-22 in its Prohibitory signs subfolder,
        // Description and Post directly in it. The part loop below rebuilds this same layout when
        // it imports them.
        string signs = Path.Combine(CydaRia_App.TemplatesPath, "Vertical traffic signs");
        // The description template defines NAME with the default text P-1, and LENGTH and AREA
        // left empty; the values read back after the stretch come from a reference to this block.
        Template(Path.Combine(MarkingPaths.Descriptions, "P-1.dwg"), Field("NAME", "P-1"), Field("LENGTH"), Field("AREA"));
        Template(Path.Combine(signs, "Prohibitory signs", "B-21.dwg"), new Circle(Point3d.Origin, Vector3d.ZAxis, 0.4));
        Template(Path.Combine(signs, "Prohibitory signs", "B-22.dwg"), new Circle(Point3d.Origin, Vector3d.ZAxis, 0.4));
        Template(Path.Combine(signs, "Description.dwg"), Field("SYMBOL"));
        Template(Path.Combine(signs, "Post.dwg"), new Circle(Point3d.Origin, Vector3d.ZAxis, 0.1));

        // Add ignores its template name, so the drawing starts empty; the new document also
        // becomes the active one.
        Document doc = Application.DocumentManager.Add("");
        Database db = doc.Database;
        new MarkingApplication().Initialize();

        // A horizontal sign: two tagged lines and a description placed with a leader, as typed.
        Editor.Input = new StringReader("5,3\n5,6\n\n\n");
        var line = new Polyline();
        ObjectId description;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Settings are loaded from this drawing inside the transaction; their DescriptionSize
            // and LeaderStyle drive the preview, the insert and the leader below.
            MarkingSettings settings = MarkingSettings.Load(db, tr);
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            SignXData.EnsureRegApp(db, tr);
            var members = new List<ObjectId>();
            // members.Count sets each line's y, so the first polyline, kept as line, runs from
            // (0,0) to (10,0) and the second from (0,1) to (10,1); both carry the same P-1 tags.
            foreach (Polyline pl in new[] { line, new Polyline() })
            {
                pl.AddVertexAt(0, new Point2d(0, members.Count), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(10, members.Count), 0, 0, 0);
                SignXData.Write(pl, SignXData.HorizontalLineTags("P-1", 0.12, false));
                members.Add(space.AppendEntity(pl));
                // Once the polyline is added, line.ObjectId is no longer null, which the measure
                // update and the stretch below depend on.
                tr.AddNewlyCreatedDBObject(pl, true);
            }
            ObjectId block = new DescriptionBlocks(MarkingPaths.Descriptions).Ensure(db, tr, "P-1");
            DescriptionPlacement placement = new DescriptionPlacer(doc.Editor,
                new DescriptionPreview(tr, block, settings.DescriptionSize, null), p => 0).Place();
            ObjectId style = LeaderStyles.Ensure(db, tr, settings.LeaderStyle, MarkingPaths.LeaderStyles);
            // The leader and the description join the member list, so the binder groups them with
            // both lines.
            members.Add(DescriptionPlacer.CreateLeader(tr, space, placement.LeaderPoints, style, "0").ObjectId);
            description = DescriptionBlocks.Insert(tr, space, block, placement.Position, placement.Rotation,
                settings.DescriptionSize, "0", null).ObjectId;
            members.Add(description);
            new GroupSignBinder().Bind(tr, db, members);
            SignMeasures.Update(tr, line.ObjectId, SignUpdateOverrule.Binder, settings);
            // Committing the outermost transaction runs the registered overrules over every object
            // created or changed in it.
            tr.Commit();
        }

        // Stretching a line: the overrule refreshes the description when the command ends.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            ((Polyline)tr.GetObject(line.ObjectId, OpenMode.ForWrite)).SetPointAt(1, new Point2d(15, 0));
            // The second vertex of the first line has moved from (10,0) to (15,0), so its length
            // goes from 10 to 15.
            tr.Commit();
        }
        // Raises CommandEnded by hand with the grip-stretch name, as no real command ran; only
        // handlers already attached to this document see it.
        doc.OnCommandEnded("GRIP_STRETCH");
        // This transaction is never committed; leaving the using block aborts it, which undoes
        // nothing because it only reads.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (var value in DescriptionBlocks.GetValues(tr, (BlockReference)tr.GetObject(description, OpenMode.ForRead)))
                Console.WriteLine(value.Key + "=" + value.Value);
        }

        // A vertical sign: its parts, tagged and grouped, drawn anew with SignDrawer.
        var parts = new ObjectIdCollection();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            SignXData.EnsureRegApp(db, tr);
            // Each entry is name:view:y. For example, Post:TopView:-1 imports Post.dwg, tags the
            // reference with PartPrefix plus TopView and places it at (30,-1).
            foreach (var part in new[] { "B-21:SideView:0", "Description:Description:1", "Post:TopView:-1" })
            {
                string[] p = part.Split(':');
                // For Description and Post the empty folder name leaves the path as the signs
                // folder plus the file name.
                string path = Path.Combine(signs, p[0] == "B-21" ? "Prohibitory signs" : "", p[0] + ".dwg");
                new ZWLibrary.BlockImporter().Import(path, db, tr, out ObjectId block);
                var br = new BlockReference(new Point3d(30, double.Parse(p[2]), 0), block);
                SignXData.Write(br, new[] { SignFactory.PartPrefix + p[1] });
                // parts keeps insertion order, so parts[0] is the B-21 reference that createSign
                // starts from.
                parts.Add(new ZWLibrary.BlockInserter(br, db.CurrentSpaceId, tr).Insert());
                // Only the Description part gets a SYMBOL value, set after Insert once the
                // reference is in the drawing.
                if (p[1] == "Description") ZWLibrary.BlockReferenceExtensions.GetAttribute(br, "SYMBOL", tr).TextString = "B-21";
            }
            var group = new Group("", true);
            ((DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite)).SetAt("*", group);
            tr.AddNewlyCreatedDBObject(group, true);
            // All three parts become one group, which is filled only after it has been added to
            // the database.
            group.Append(parts);
            tr.Commit();
        }
        // The answers for SignDrawer's prompts are read in order: four points.
        Editor.Input = new StringReader("40,20\n40,30\n35,15\n35,10\n");
        // Each VTexts instance loads VTexts.ini on its own; the out value of createSign is
        // discarded.
        new SignDrawer().Rysuj(new SignFactory().createSign(parts[0], new VTexts(), null, out _), new VTexts());

        doc.Database.SaveAs(Path.Combine(CydaRia_App.Path, "example.dwg"), DwgVersion.Current);
        Console.WriteLine("\nSaved " + Path.Combine(CydaRia_App.Path, "example.dwg"));
    }

    private static AttributeDefinition Field(string tag, string text = "")
    {
        // Text defaults to empty, so only NAME in the P-1 template gets a default value.
        return new AttributeDefinition { Tag = tag, TextString = text };
    }

    /// <summary>Saves a template drawing whose model space holds the entities.</summary>
    private static void Template(string path, params Entity[] entities)
    {
        // Creates nested folders such as Vertical traffic signs/Prohibitory signs before the save
        // needs them; folders that already exist are left as they are.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The entities are appended without AddNewlyCreatedDBObject, and the using block disposes
        // the database once it is saved.
        using (var db = new Database(true, true))
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                foreach (Entity entity in entities) space.AppendEntity(entity);
                tr.Commit();
            }
            db.SaveAs(path, DwgVersion.Current);
        }
    }
}
