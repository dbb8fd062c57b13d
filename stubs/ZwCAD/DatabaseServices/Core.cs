// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: the drawing database,
// its objects and transactions, as far as CydaRia and its replacement libraries use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Runtime;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    [Serializable]
    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() { return Value.ToString("X"); }
    }

    /// <summary>Identifies an object of a database; here it holds the object itself.</summary>
    [Serializable]
    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly DBObject _object;

        internal ObjectId(DBObject obj) { _object = obj; }

        public static ObjectId Null { get { return new ObjectId(null); } }
        internal DBObject Object { get { return _object; } }
        public bool IsNull { get { return _object == null; } }
        public bool IsErased { get { return _object != null && _object.IsErased; } }
        public bool IsValid { get { return _object != null && _object.Database != null; } }
        public Database Database { get { return _object?.Database; } }
        public Handle Handle { get { return new Handle(_object?.HandleValue ?? 0); } }
        public RXClass ObjectClass { get { return _object == null ? null : RXObject.GetClass(_object.GetType()); } }

        public bool Equals(ObjectId other) { return ReferenceEquals(_object, other._object); }
        public override bool Equals(object obj) { return obj is ObjectId id && Equals(id); }
        public override int GetHashCode() { return _object == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_object); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
    }

    [Serializable]
    public class ObjectIdCollection : IEnumerable
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { _ids.AddRange(ids); }

        public int Count { get { return _ids.Count; } }
        public ObjectId this[int index] { get { return _ids[index]; } }
        public int Add(ObjectId id) { _ids.Add(id); return _ids.Count - 1; }
        public IEnumerator GetEnumerator() { return _ids.GetEnumerator(); }
    }

    public class DBObjectCollection : IEnumerable
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public int Count { get { return _items.Count; } }
        public DBObject this[int index] { get { return _items[index]; } }
        public int Add(DBObject obj) { _items.Add(obj); return _items.Count - 1; }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    /// <summary>
    /// An object of a drawing. Its state lives in plain fields, which a transaction copies to undo
    /// what it changed and Clone copies to make a new object.
    /// </summary>
    [Serializable]
    public class DBObject : GraphicsInterface.Drawable, IDisposable
    {
        internal Database _database;
        internal long HandleValue;
        internal ObjectId _owner;
        internal bool _erased;
        // One array per application, its 1001 entry first; arrays are replaced, never changed.
        internal List<TypedValue[]> _xdata = new List<TypedValue[]>();
        internal List<ObjectId> _reactors = new List<ObjectId>();
        internal bool _writeEnabled;
        internal bool _newObject;

        public Database Database { get { return _database; } }
        public ObjectId ObjectId { get { return _database == null ? ObjectId.Null : new ObjectId(this); } }
        public ObjectId Id { get { return ObjectId; } }
        public ObjectId OwnerId { get { return _owner; } }
        public bool IsErased { get { return _erased; } }
        public bool IsWriteEnabled { get { return _writeEnabled; } }
        public bool IsNewObject { get { return _newObject; } }
        /// <summary>
        /// This is always false, so code that acts differently while ZwCAD is undoing never takes
        /// that branch here.
        /// </summary>
        public bool IsUndoing { get { return false; } }

        public ResultBuffer XData
        {
            get
            {
                if (_xdata.Count == 0) return null;
                return new ResultBuffer(_xdata.SelectMany(a => a).ToArray());
            }
            set
            {
                Modifying();
                if (value == null) return;
                // Each application named in the buffer has its entry replaced; the others stay.
                var entry = new List<TypedValue>();
                foreach (TypedValue tv in value.AsArray())
                {
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                    {
                        StoreXData(entry);
                        entry = new List<TypedValue>();
                    }
                    entry.Add(tv);
                }
                StoreXData(entry);
            }
        }

        private void StoreXData(List<TypedValue> entry)
        {
            if (entry.Count == 0 || entry[0].TypeCode != (int)DxfCode.ExtendedDataRegAppName) return;
            string app = (string)entry[0].Value;
            _xdata = _xdata.Where(a => !string.Equals((string)a[0].Value, app, StringComparison.OrdinalIgnoreCase)).ToList();
            if (entry.Count > 1) _xdata.Add(entry.ToArray());
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            TypedValue[] entry = _xdata.FirstOrDefault(
                a => string.Equals((string)a[0].Value, appName, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : new ResultBuffer(entry);
        }

        public ObjectIdCollection GetPersistentReactorIds()
        {
            return new ObjectIdCollection(_reactors.ToArray());
        }

        public void AddPersistentReactor(ObjectId id)
        {
            Modifying();
            if (!_reactors.Contains(id)) _reactors.Add(id);
        }

        public void UpgradeOpen()
        {
            _writeEnabled = true;
            Modifying();
        }

        public virtual void Erase()
        {
            Modifying();
            _erased = true;
        }

        /// <summary>A copy outside any database: collections are copied, ids and reactors dropped.</summary>
        public virtual object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            foreach (FieldInfo field in Fields(GetType()))
            {
                field.SetValue(copy, CopyValue(field.GetValue(this)));
            }
            copy._database = null;
            copy.HandleValue = 0;
            copy._owner = ObjectId.Null;
            copy._erased = false;
            copy._reactors = new List<ObjectId>();
            copy._writeEnabled = false;
            copy._newObject = false;
            return copy;
        }

        /// <summary>
        /// Disposing frees nothing in this stub, while in ZwCAD it releases an object that is not
        /// in a database.
        /// </summary>
        public void Dispose() { }

        /// <summary>Gives a new object its id in the database, owned by owner.</summary>
        internal void AddToDatabase(Database db, DBObject owner)
        {
            if (_database != null) return;
            _database = db;
            _owner = owner == null ? ObjectId.Null : owner.ObjectId;
            db.Register(this);
            db.TransactionManager.TopTransaction?.Created(this);
            OnAdded();
        }

        /// <summary>Lets a subclass bring its own sub-objects into the database.</summary>
        internal virtual void OnAdded() { }

        /// <summary>Called before a change, so an open transaction can undo it.</summary>
        internal void Modifying()
        {
            // The open mode is never checked: ZwCAD throws when an object opened only for read is
            // changed, but this stub lets the change through.
            _database?.TransactionManager.TopTransaction?.Track(this);
        }

        internal object[] Snapshot()
        {
            return Fields(GetType()).Select(f => CopyValue(f.GetValue(this))).ToArray();
        }

        internal void Restore(object[] state)
        {
            FieldInfo[] fields = Fields(GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].SetValue(this, CopyValue(state[i]));
            }
        }

        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            lock (_fields)
            {
                if (!_fields.TryGetValue(type, out FieldInfo[] result))
                {
                    var list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public
                            | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                    }
                    result = _fields[type] = list.ToArray();
                }
                return result;
            }
        }

        private static object CopyValue(object value)
        {
            if (value is Array array) return array.Clone();
            if (value is ICollection && value.GetType().IsGenericType)
            {
                return Activator.CreateInstance(value.GetType(), value);
            }
            return value;
        }
    }

    [Serializable]
    public class Entity : DBObject
    {
        internal string _layer = "0";

        public string Layer
        {
            get { return _layer; }
            set { Modifying(); _layer = value; }
        }

        public Colors.Color Color { get; set; }
        public Colors.Transparency Transparency { get; set; }

        public void SetDatabaseDefaults(Database db)
        {
            _layer = db.ClayerName;
            OnDatabaseDefaults(db);
        }

        internal virtual void OnDatabaseDefaults(Database db) { }

        public virtual void TransformBy(Matrix3d transform) { }
    }

    /// <summary>
    /// Only the codes used here are listed; ZwCAD's DxfCode has many more members.
    /// </summary>
    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
    }

    [Serializable]
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    [Serializable]
    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }

        public void Add(TypedValue value) { _values.Add(value); }
        public TypedValue[] AsArray() { return _values.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return _values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class TransactionManager
    {
        private readonly Database _database;
        internal readonly List<Transaction> Stack = new List<Transaction>();

        internal TransactionManager(Database database) { _database = database; }

        public Transaction TopTransaction { get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; } }

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this, _database);
            Stack.Add(tr);
            return tr;
        }
    }

    /// <summary>
    /// Nested transactions: each keeps what its objects were before it changed them, so a dispose
    /// without commit puts them back and drops the objects it created. The outermost commit
    /// closes the changed objects through the registered overrules.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private readonly Database _database;
        private readonly Dictionary<DBObject, object[]> _before = new Dictionary<DBObject, object[]>();
        private readonly List<DBObject> _changed = new List<DBObject>();
        private readonly List<DBObject> _created = new List<DBObject>();
        private bool _ended;

        internal Transaction(TransactionManager manager, Database database)
        {
            _manager = manager;
            _database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            DBObject obj = id.Object;
            if (obj == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) obj.UpgradeOpen();
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.Database == null) obj.AddToDatabase(_database, null);
        }

        internal void Track(DBObject obj)
        {
            if (_before.ContainsKey(obj) || _created.Contains(obj)) return;
            _before[obj] = obj.Snapshot();
            _changed.Add(obj);
        }

        internal void Created(DBObject obj)
        {
            obj._newObject = true;
            if (!_created.Contains(obj)) _created.Add(obj);
        }

        public void Commit()
        {
            if (_ended) return;
            _ended = true;
            _manager.Stack.Remove(this);
            Transaction parent = _manager.TopTransaction;
            if (parent != null)
            {
                foreach (DBObject obj in _changed)
                {
                    if (!parent._before.ContainsKey(obj) && !parent._created.Contains(obj))
                    {
                        parent._before[obj] = _before[obj];
                        parent._changed.Add(obj);
                    }
                }
                parent._created.AddRange(_created.Where(o => !parent._created.Contains(o)));
                return;
            }
            foreach (DBObject obj in _created.Concat(_changed).ToList())
            {
                obj._writeEnabled = true;
                Overrule.OnClose(obj);
                obj._writeEnabled = false;
                obj._newObject = false;
            }
        }

        public void Abort()
        {
            if (_ended) return;
            _ended = true;
            _manager.Stack.Remove(this);
            for (int i = _changed.Count - 1; i >= 0; i--)
            {
                _changed[i].Restore(_before[_changed[i]]);
                _changed[i]._writeEnabled = false;
            }
            foreach (DBObject obj in _created)
            {
                _database.Unregister(obj);
                obj._erased = true;
            }
        }

        public void Dispose()
        {
            Abort();
        }
    }
}
