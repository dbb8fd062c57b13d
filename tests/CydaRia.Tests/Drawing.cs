using System;
using System.IO;
using System.Linq;
using CydaRia.Base;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CydaRia.Tests
{
    /// <summary>
    /// A new active drawing and a scratch CydaRia folder, the prompts answered by typed lines and
    /// the command line kept in <see cref="Output"/>.
    /// </summary>
    public sealed class Drawing : IDisposable
    {
        private readonly TextWriter _console = Console.Out;

        public Drawing(params string[] answers)
        {
            CydaRia_App.Path = Directory.CreateDirectory(
                Path.Combine(Path.GetTempPath(), "cydaria-" + Guid.NewGuid().ToString("N"))).FullName;
            Doc = Application.DocumentManager.Add("");
            Answer(answers);
            Console.SetOut(Output);
        }

        public Document Doc { get; }
        public Database Db { get { return Doc.Database; } }
        public StringWriter Output { get; } = new StringWriter();

        public void Answer(params string[] lines)
        {
            Editor.Input = new StringReader(string.Join("\n", lines) + "\n");
        }

        /// <summary>Writes a file under the CydaRia folder and gives its path.</summary>
        public static string File(string relativePath, params string[] lines)
        {
            string path = Path.Combine(CydaRia_App.Path, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>Saves a template drawing whose model space holds the entities.</summary>
        public static string Template(string relativePath, params Entity[] entities)
        {
            string path = File(relativePath);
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
            return path;
        }

        public static AttributeDefinition Field(string tag, string text = "")
        {
            return new AttributeDefinition { Tag = tag, TextString = text };
        }

        /// <summary>Adds entities to the model space in a transaction of their own.</summary>
        public ObjectId Add(params Entity[] entities)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(Db.CurrentSpaceId, OpenMode.ForWrite);
                foreach (Entity entity in entities) space.AppendEntity(entity);
                tr.Commit();
            }
            return entities[0].ObjectId;
        }

        /// <summary>Binds the entities into one sign, as part 1 does, and gives its group.</summary>
        public Group Bind(params Entity[] members)
        {
            using (Transaction tr = Start())
            {
                new CydaRia.Marking.Signs.GroupSignBinder().Bind(tr, Db, members.Select(m => m.ObjectId));
                tr.Commit();
                return (Group)tr.GetObject(members[0].GetPersistentReactorIds()[0], OpenMode.ForRead);
            }
        }

        public Transaction Start()
        {
            return Db.TransactionManager.StartTransaction();
        }

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }
}
