// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: symbol tables,
// dictionaries, groups and linetypes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    [Serializable]
    public class SymbolTable : DBObject
    {
        internal List<ObjectId> _records = new List<ObjectId>();

        public bool Has(string key)
        {
            return !Find(key).IsNull;
        }

        public ObjectId this[string key]
        {
            get
            {
                ObjectId id = Find(key);
                if (id.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
                return id;
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            // Names are not checked, so a second record with an existing name is added next to the
            // first one; the real table throws for a duplicate name.
            Modifying();
            value.AddToDatabase(Database, this);
            _records.Add(value.ObjectId);
            return value.ObjectId;
        }

        private ObjectId Find(string key)
        {
            return _records.FirstOrDefault(id => !id.IsErased
                && string.Equals(((SymbolTableRecord)id.Object).Name, key, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable] public class BlockTable : SymbolTable { }
    [Serializable] public class LayerTable : SymbolTable { }
    [Serializable] public class LinetypeTable : SymbolTable { }
    [Serializable] public class RegAppTable : SymbolTable { }

    [Serializable]
    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    [Serializable] public class LayerTableRecord : SymbolTableRecord { }
    [Serializable] public class RegAppTableRecord : SymbolTableRecord { }
    [Serializable] public class TextStyleTableRecord : SymbolTableRecord { }

    [Serializable]
    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";

        internal List<ObjectId> _entities = new List<ObjectId>();
        private Point3d _origin;

        public Point3d Origin
        {
            get { return _origin; }
            set { Modifying(); _origin = value; }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            Modifying();
            entity.AddToDatabase(Database, this);
            _entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        /// <summary>Moves entities of other owners into this block; they keep their ids.</summary>
        public void AssumeOwnershipOf(ObjectIdCollection entitiesToMove)
        {
            Modifying();
            foreach (ObjectId id in entitiesToMove)
            {
                var owner = id.Object.OwnerId.Object as BlockTableRecord;
                owner?.Modifying();
                owner?._entities.Remove(id);
                id.Object.Modifying();
                id.Object._owner = ObjectId;
                _entities.Add(id);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _entities.Where(id => !id.IsErased).ToList().GetEnumerator();
        }
    }

    [Serializable]
    public class DBDictionary : DBObject
    {
        private List<KeyValuePair<string, ObjectId>> _entries = new List<KeyValuePair<string, ObjectId>>();
        private int _anonymous;

        public bool Contains(string entryName)
        {
            return !Find(entryName).IsNull;
        }

        public ObjectId GetAt(string entryName)
        {
            ObjectId id = Find(entryName);
            if (id.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
            return id;
        }

        /// <summary>Stores the object under the key; the key "*" becomes a new unique name.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            Modifying();
            if (searchKey == "*")
            {
                do
                {
                    searchKey = "*A" + ++_anonymous;
                }
                while (Contains(searchKey));
            }
            _entries.RemoveAll(e => string.Equals(e.Key, searchKey, StringComparison.OrdinalIgnoreCase));
            newValue.AddToDatabase(Database, this);
            _entries.Add(new KeyValuePair<string, ObjectId>(searchKey, newValue.ObjectId));
            if (newValue is Group group) group.Name = searchKey;
            return newValue.ObjectId;
        }

        internal string KeyOf(ObjectId id)
        {
            return _entries.FirstOrDefault(e => e.Value == id).Key;
        }

        private ObjectId Find(string key)
        {
            return _entries.FirstOrDefault(e => !e.Value.IsErased
                && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }

    [Serializable]
    public class Xrecord : DBObject
    {
        private TypedValue[] _data;

        public ResultBuffer Data
        {
            get { return _data == null ? null : new ResultBuffer(_data); }
            set { Modifying(); _data = value?.AsArray(); }
        }
    }

    [Serializable]
    public class MLeaderStyle : DBObject
    {
        public string Name { get; set; }
    }

    /// <summary>A group; it puts itself among its members' persistent reactors.</summary>
    [Serializable]
    public class Group : DBObject
    {
        private List<ObjectId> _members = new List<ObjectId>();

        /// <summary>
        /// description and selectable are dropped, unlike the real Group, which keeps them as its
        /// Description and Selectable.
        /// </summary>
        public Group(string description, bool selectable) { }

        /// <summary>The key of the group in the group dictionary.</summary>
        public string Name { get; internal set; }

        /// <summary>Every group here is named by its dictionary key, "*" making an anonymous one.</summary>
        public void SetAnonymous() { }

        public void Append(ObjectId id)
        {
            Modifying();
            _members.Add(id);
            id.Object.AddPersistentReactor(ObjectId);
        }

        public void Append(ObjectIdCollection ids)
        {
            foreach (ObjectId id in ids)
            {
                Append(id);
            }
        }

        public ObjectId[] GetAllEntityIds()
        {
            return _members.ToArray();
        }
    }

    /// <summary>A linetype: its dashes, with the text or shape a dash carries.</summary>
    [Serializable]
    public class LinetypeTableRecord : SymbolTableRecord
    {
        private List<double> _dashes = new List<double>();
        private List<string> _texts = new List<string>();
        // The text style or shape file a dash's text or shape uses, null for a plain dash.
        private List<string> _styles = new List<string>();
        private List<ObjectId> _styleIds = new List<ObjectId>();

        public int NumDashes { get { return _dashes.Count; } }
        public double DashLengthAt(int index) { return _dashes[index]; }
        public string TextAt(int index) { return _texts[index]; }
        public ObjectId ShapeStyleAt(int index) { return _styleIds.Count > index ? _styleIds[index] : ObjectId.Null; }

        /// <summary>
        /// Reads a linetype from a .lin file: a "*NAME,comments" line, then its "A,dash,..."
        /// pattern, where ["text",STYLE,...] is a text and [SHAPE,file.shx,...] a shape on the
        /// dash before it. Null when the file does not hold the name.
        /// </summary>
        internal static LinetypeTableRecord FromLinFile(string name, string file)
        {
            string[] lines = File.ReadAllLines(file).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith(";")).ToArray();
            for (int i = 0; i + 1 < lines.Length; i++)
            {
                if (!lines[i].StartsWith("*")) continue;
                int comma = lines[i].IndexOf(',');
                string lineName = comma < 0 ? lines[i].Substring(1) : lines[i].Substring(1, comma - 1);
                if (!string.Equals(lineName.Trim(), name, StringComparison.OrdinalIgnoreCase)) continue;
                var record = new LinetypeTableRecord { Name = lineName.Trim() };
                record.ParsePattern(lines[i + 1]);
                return record;
            }
            return null;
        }

        private void ParsePattern(string pattern)
        {
            // Split at the commas outside brackets; the first element is the alignment "A".
            var elements = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= pattern.Length; i++)
            {
                if (i == pattern.Length || (pattern[i] == ',' && depth == 0))
                {
                    elements.Add(pattern.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (pattern[i] == '[') depth++;
                else if (pattern[i] == ']') depth--;
            }
            foreach (string element in elements.Skip(1))
            {
                if (element.StartsWith("[") && _dashes.Count > 0)
                {
                    string[] parts = element.Trim('[', ']').Split(',');
                    string first = parts[0].Trim();
                    bool isText = first.StartsWith("\"");
                    _texts[_texts.Count - 1] = isText ? first.Trim('"') : "";
                    // Only the text and its style or shape file are kept; the shape name, scale,
                    // rotation and offsets inside the brackets are dropped, though the real record
                    // gives them for each dash.
                    _styles[_styles.Count - 1] = parts.Length > 1 ? parts[1].Trim() : first;
                }
                else
                {
                    _dashes.Add(double.Parse(element, CultureInfo.InvariantCulture));
                    _texts.Add("");
                    _styles.Add(null);
                }
            }
        }

        /// <summary>Gives each text or shape dash a text style record of its style or file.</summary>
        internal void ResolveShapes(Database db)
        {
            // The style records made here are owned by this linetype and are not added to any text
            // style table, so no lookup by name finds them; the real load puts them into the text
            // style table.
            _styleIds = _styles.Select(s =>
            {
                if (s == null) return ObjectId.Null;
                var style = new TextStyleTableRecord { Name = s };
                style.AddToDatabase(db, this);
                return style.ObjectId;
            }).ToList();
        }
    }
}
