// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: prompt options and
// results, keywords, jigs and selection sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    public enum PromptStatus { OK, None, Cancel, Error }

    public enum SamplerStatus { OK, NoChange, Cancel }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 2,
        Accept3dCoordinates = 128,
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status, null)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null)
        {
            Value = value;
        }

        public SelectionSet Value { get; }
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName, string displayName)
        {
            GlobalName = globalName;
            LocalName = localName;
            DisplayName = displayName;
        }

        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName { get; }
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> _keywords = new List<Keyword>();

        public string Default { get; set; }
        public int Count { get { return _keywords.Count; } }

        public void Add(string globalName, string localName, string displayName)
        {
            _keywords.Add(new Keyword(globalName, localName, displayName));
        }

        /// <summary>The global name of the keyword typed as its global, local or display name.</summary>
        internal string Find(string typed)
        {
            return _keywords.FirstOrDefault(k => new[] { k.GlobalName, k.LocalName, k.DisplayName }
                .Any(n => string.Equals(n, typed, StringComparison.OrdinalIgnoreCase)))?.GlobalName;
        }

        public IEnumerator<Keyword> GetEnumerator() { return _keywords.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }

        public string Message { get; set; }
        public bool AllowNone { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
    }

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions(string message) : base(message) { }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    /// <summary>What a jig's sampler asks; each call reads one answer.</summary>
    public class JigPrompts
    {
        private readonly Editor _editor;

        internal JigPrompts(Editor editor) { _editor = editor; }

        internal PromptStatus LastStatus { get; private set; } = PromptStatus.OK;

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            // Only the message and the NullResponseAccepted flag reach the editor here. The base
            // point, UseBasePoint, the keywords and the other input controls are ignored, whereas
            // the real API uses them while the user drags.
            PromptPointResult result = _editor.AcquirePoint(options.Message,
                (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0);
            LastStatus = result.Status;
            return result;
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
        protected internal abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);
    }

    public abstract class DrawJig : Jig
    {
    }

    public class SelectionFilter
    {
        private readonly TypedValue[] _values;

        public SelectionFilter(TypedValue[] value) { _values = value; }

        /// <summary>Entity type (0) by DXF name and application (1001) by its XData.</summary>
        internal bool Accepts(DBObject obj)
        {
            // Only type codes 0 and 1001 are checked here, and any other code is skipped. A code-0
            // value must equal the DXF name exactly, ignoring case. The real selection filter also
            // takes wildcards, comma-separated name lists, layer codes and the -4 grouping
            // operators.
            foreach (TypedValue value in _values)
            {
                if (value.TypeCode == 0 && !string.Equals(obj.ObjectId.ObjectClass.DxfName, (string)value.Value,
                    StringComparison.OrdinalIgnoreCase)) return false;
                if (value.TypeCode == 1001 && obj.GetXDataForApplication((string)value.Value) == null) return false;
            }
            return true;
        }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;

        private SelectionSet(ObjectId[] ids) { _ids = ids; }

        public static SelectionSet FromObjectIds(ObjectId[] ids) { return new SelectionSet(ids.ToArray()); }
        public ObjectId[] GetObjectIds() { return _ids.ToArray(); }
    }
}
