// A plain stand-in for the ZwCAD program's command line, not the CAD program: it loads the
// plug-ins, starts them, runs the commands named on standard input (their prompts read the
// following lines), then lists the model space and saves the drawing when asked.
//   mono ZwcadHost.exe [--open drawing] [--save drawing] plugin.dll... < answers
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace ZwcadHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string open = null, save = null;
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--open") open = args[++i];
                else if (args[i] == "--save") save = args[++i];
                else Load(args[i], commands);
            }

            Document doc = open == null
                ? Application.DocumentManager.Add("")
                : Application.DocumentManager.Open(open, false);
            Console.WriteLine("Drawing: " + doc.Name);
            ZwSoft.ZwCAD.ApplicationServices.Core.Application.OnIdle();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("Command: " + line);
                // The whole trimmed line must equal a command's global name, ignoring case. The
                // CAD command line also accepts prefixed forms such as an underscore before the
                // name; here those give "Unknown command".
                if (!commands.TryGetValue(line, out MethodInfo command))
                {
                    Console.WriteLine("Unknown command \"" + line + "\".");
                    continue;
                }
                doc = Application.DocumentManager.MdiActiveDocument;
                try
                {
                    // A fresh instance of the declaring class is made for every run of an instance
                    // command, so fields set in one run are lost by the next. The CAD program
                    // instead keeps one instance per document and reuses it.
                    command.Invoke(command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType), null);
                    Console.WriteLine();
                    doc.OnCommandEnded(line.ToUpperInvariant());
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("\n" + e.InnerException.Message);
                    doc.OnCommandCancelled(line.ToUpperInvariant());
                }
            }

            doc = Application.DocumentManager.MdiActiveDocument;
            List(doc.Database);
            if (save != null)
            {
                doc.Database.SaveAs(save, DwgVersion.Current);
                Console.WriteLine("Saved " + save);
            }
            return 0;
        }

        /// <summary>Loads a plug-in: starts its extension applications and takes its commands.</summary>
        private static void Load(string path, Dictionary<string, MethodInfo> commands)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    ((IExtensionApplication)Activator.CreateInstance(type)).Initialize();
                }
                foreach (MethodInfo method in type.GetMethods())
                {
                    var attribute = method.GetCustomAttribute<CommandMethodAttribute>();
                    if (attribute != null) commands[attribute.GlobalName] = method;
                }
            }
            Console.WriteLine("Loaded " + assembly.GetName().Name);
        }

        private static string Text(double value)
        {
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        private static string Text(ZwSoft.ZwCAD.Geometry.Point3d p)
        {
            return "(" + Text(p.X) + "," + Text(p.Y) + "," + Text(p.Z) + ")";
        }

        /// <summary>Lists the model space: handle, type, layer, where it is, attributes, tags, group.</summary>
        private static void List(Database db)
        {
            Console.WriteLine("Model space:");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(
                    ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    string where = "";
                    switch (entity)
                    {
                        case BlockReference br:
                            where = br.Name + " at " + Text(br.Position) + " rotation " + Text(br.Rotation)
                                + " scale " + Text(br.ScaleFactors.X);
                            foreach (ObjectId a in br.AttributeCollection)
                            {
                                var attribute = (AttributeReference)tr.GetObject(a, OpenMode.ForRead, true);
                                if (!attribute.IsErased && attribute.OwnerId == id)
                                    where += " " + attribute.Tag + "=" + attribute.TextString;
                            }
                            break;
                        case Polyline pl:
                            where = "width " + Text(pl.GetStartWidthAt(0)) + " vertices " + string.Join(" ",
                                Enumerable.Range(0, pl.NumberOfVertices).Select(i => Text(pl.GetPoint3dAt(i))));
                            break;
                        case MLeader leader:
                            for (int l = 0; l < leader.LeaderLineCount; l++)
                                where += "vertices " + string.Join(" ", Enumerable.Range(0, leader.VerticesCount(l))
                                    .Select(i => Text(leader.GetVertex(l, i))));
                            break;
                    }
                    string tags = string.Join(" ", (entity.GetXDataForApplication("CYDARIA")?.AsArray()
                        ?? new TypedValue[0]).Skip(1).Select(v => v.Value as string).Where(v => v != "CYDARIA_SIGN"));
                    string groups = string.Join(" ", entity.GetPersistentReactorIds().Cast<ObjectId>()
                        .Select(r => tr.GetObject(r, OpenMode.ForRead) as Group).Where(g => g != null).Select(g => g.Name));
                    Console.WriteLine("  " + id.Handle + " " + id.ObjectClass.DxfName + " layer " + entity.Layer + " " + where
                        + (tags.Length > 0 ? " tags " + tags : "") + (groups.Length > 0 ? " group " + groups : ""));
                }
                tr.Commit();
            }
        }
    }
}
