// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: the command line. Answers
// are typed lines: "x,y[,z]" a point, an empty line Enter, ESC cancel, a handle an entity, any
// other word a keyword; the end of the input cancels. Prompts and answers are echoed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    public class Editor
    {
        internal Editor(Document document) { Document = document; }

        /// <summary>Where the answers come from: standard input unless set.</summary>
        public static TextReader Input { get; set; } = Console.In;

        public Document Document { get; }

        public void WriteMessage(string message)
        {
            Console.Out.Write(message);
        }

        /// <summary>Writes the prompt and reads an answer; null at the end of the input.</summary>
        private string Ask(string message)
        {
            WriteMessage(message);
            string answer = Input.ReadLine();
            Console.Out.WriteLine(answer ?? "*Cancel*");
            return answer?.Trim();
        }

        private static bool TryPoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            var values = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return false;
            }
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }

        /// <summary>Reads a point: OK, None on Enter where allowed, Cancel on ESC or the end.</summary>
        internal PromptPointResult AcquirePoint(string message, bool allowNone)
        {
            while (true)
            {
                string answer = Ask(message);
                if (answer == null || answer.Equals("ESC", StringComparison.OrdinalIgnoreCase))
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (answer.Length == 0)
                {
                    if (allowNone) return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                    continue;
                }
                if (TryPoint(answer, out Point3d point)) return new PromptPointResult(PromptStatus.OK, point);
                WriteMessage("\nPoint required.");
            }
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            // Of the options, only Message and AllowNone are used here; keywords, a base point and
            // the other settings are ignored, unlike the real GetPoint, which honours them.
            return AcquirePoint(options.Message, options.AllowNone);
        }

        /// <summary>Reads the handle of an entity of the drawing.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Message);
                if (answer == null || answer.Equals("ESC", StringComparison.OrdinalIgnoreCase))
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                if (long.TryParse(answer, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle))
                {
                    try
                    {
                        ObjectId id = Document.Database.GetObjectId(false, new Handle(handle), 0);
                        if (!id.IsErased && id.Object is Entity) return new PromptEntityResult(PromptStatus.OK, id);
                    }
                    catch (Runtime.Exception)
                    {
                    }
                }
                WriteMessage("\n*Invalid selection*");
            }
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string message = options.Message;
            if (options.Keywords.Count > 0)
            {
                message += " [" + string.Join("/", options.Keywords.Select(k => k.DisplayName)) + "]"
                    + (options.Keywords.Default == null ? "" : " <" + options.Keywords
                        .First(k => k.GlobalName == options.Keywords.Default).DisplayName + ">")
                    + ": ";
            }
            while (true)
            {
                string answer = Ask(message);
                if (answer == null || answer.Equals("ESC", StringComparison.OrdinalIgnoreCase))
                    return new PromptResult(PromptStatus.Cancel, null);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, null);
                    continue;
                }
                string keyword = options.Keywords.Find(answer);
                if (keyword != null) return new PromptResult(PromptStatus.OK, keyword);
                WriteMessage("\nInvalid option keyword.");
            }
        }

        /// <summary>Each answer goes through the jig's sampler, then the jig draws.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            // The real Editor.Drag calls the jig's Sampler and WorldDraw again and again while the
            // cursor moves, until the user picks or cancels; this stub calls Sampler once, for a
            // single typed answer, and draws once.
            SamplerStatus status = jig.Sampler(prompts);
            if (status == SamplerStatus.Cancel)
            {
                return new PromptResult(prompts.LastStatus == PromptStatus.OK ? PromptStatus.Cancel : prompts.LastStatus, null);
            }
            jig.WorldDraw(new GraphicsInterface.WorldDraw());
            return new PromptResult(PromptStatus.OK, null);
        }

        /// <summary>The entities of the current space that the filter's type (0) and application (1001) let through.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var ids = new List<ObjectId>();
            using (Transaction tr = Document.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(Document.Database.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    if (filter == null || filter.Accepts(id.Object)) ids.Add(id);
                }
                tr.Commit();
            }
            return new PromptSelectionResult(ids.Count == 0 ? PromptStatus.Error : PromptStatus.OK,
                ids.Count == 0 ? null : SelectionSet.FromObjectIds(ids.ToArray()));
        }

        /// <summary>The CAD program's own commands are not rebuilt: the command line is written out.</summary>
        public void Command(params object[] parameter)
        {
            var words = new List<string>();
            // The real Editor.Command takes strings, points and other values directly as its
            // arguments; this stub casts each argument to a ResultBuffer, so any other type throws
            // InvalidCastException.
            foreach (ResultBuffer buffer in parameter)
            {
                foreach (TypedValue value in buffer.AsArray())
                {
                    words.Add(Word(value.Value));
                }
            }
            WriteMessage("\nCommand: " + string.Join(" ", words) + "\n");
        }

        private static string Word(object value)
        {
            switch (value)
            {
                case SelectionSet set:
                    return "<" + string.Join(",", set.GetObjectIds().Select(i => i.Handle.ToString())) + ">";
                case Point2d p:
                    return p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture);
                default:
                    return (string)value == "" ? "<Enter>" : (string)value;
            }
        }
    }
}
