// A plain stand-in for the ZwCAD .NET API, not the CAD program's code. A drawing is saved in a
// form of this stand-in's own (the .NET binary serialization of its objects), not as DWG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ZwSoft.ZwCAD.Runtime;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum DwgVersion { Current }

    public enum DuplicateRecordCloning { Ignore }

    public class IdMapping { }

    [Serializable]
    public class Database : IDisposable
    {
        private Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 1;
        [NonSerialized]
        private TransactionManager _transactionManager;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // The default drawing holds only model space, layer 0, three linetypes, the ACAD
            // application and these dictionaries; the real default drawing also has paper space, a
            // text style table and other tables.
            if (!buildDefaultDrawing) return;
            BlockTableId = AddTable(new BlockTable());
            LayerTableId = AddTable(new LayerTable());
            LinetypeTableId = AddTable(new LinetypeTable());
            RegAppTableId = AddTable(new RegAppTable());
            NamedObjectsDictionaryId = AddTable(new DBDictionary());
            var named = (DBDictionary)NamedObjectsDictionaryId.Object;
            GroupDictionaryId = named.SetAt("ACAD_GROUP", new DBDictionary());
            MLeaderStyleDictionaryId = named.SetAt("ACAD_MLEADERSTYLE", new DBDictionary());
            MLeaderstyle = ((DBDictionary)MLeaderStyleDictionaryId.Object)
                .SetAt("Standard", new MLeaderStyle { Name = "Standard" });
            var blocks = (BlockTable)BlockTableId.Object;
            CurrentSpaceId = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Clayer = ((LayerTable)LayerTableId.Object).Add(new LayerTableRecord { Name = "0" });
            var linetypes = (LinetypeTable)LinetypeTableId.Object;
            linetypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            linetypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            ContinuousLinetype = linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
            ((RegAppTable)RegAppTableId.Object).Add(new RegAppTableRecord { Name = "ACAD" });
        }

        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public ObjectId GroupDictionaryId { get; private set; }
        public ObjectId MLeaderStyleDictionaryId { get; private set; }
        public ObjectId MLeaderstyle { get; set; }
        public ObjectId CurrentSpaceId { get; private set; }
        public ObjectId ContinuousLinetype { get; private set; }
        public ObjectId Clayer { get; set; }

        internal string ClayerName { get { return (Clayer.Object as LayerTableRecord)?.Name ?? "0"; } }

        public TransactionManager TransactionManager
        {
            get { return _transactionManager ?? (_transactionManager = new TransactionManager(this)); }
        }

        private ObjectId AddTable(DBObject table)
        {
            table.AddToDatabase(this, null);
            return table.ObjectId;
        }

        internal void Register(DBObject obj)
        {
            obj.HandleValue = _nextHandle++;
            _objects[obj.HandleValue] = obj;
        }

        internal void Unregister(DBObject obj)
        {
            _objects.Remove(obj.HandleValue);
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, so an unknown handle always throws; the
            // real call with createIfNotFound true gives a new id instead.
            if (_objects.TryGetValue(objHandle.Value, out DBObject obj)) return obj.ObjectId;
            throw new Runtime.Exception(ErrorStatus.UnknownHandle);
        }

        /// <summary>Loads the named linetype from a .lin file into the linetype table.</summary>
        public void LoadLineTypeFile(string ltName, string filename)
        {
            LinetypeTableRecord record = LinetypeTableRecord.FromLinFile(ltName, filename);
            if (record == null) throw new Runtime.Exception(ErrorStatus.UndefinedLineType);
            var table = (LinetypeTable)LinetypeTableId.Object;
            table.Add(record);
            record.ResolveShapes(this);
        }

        /// <summary>Makes a block named blockName of the model space of another drawing.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var table = (BlockTable)BlockTableId.Object;
            var record = new BlockTableRecord { Name = blockName };
            ObjectId id = table.Add(record);
            var source = (BlockTableRecord)dataBase.CurrentSpaceId.Object;
            // Only entities, and the blocks that their references use, are copied here; layers,
            // linetypes and other records of the source are not brought over, and
            // preserveSourceDatabase has no effect.
            foreach (ObjectId entityId in source)
            {
                if (entityId.IsErased) continue;
                record.AppendEntity(CopyEntity((Entity)entityId.Object));
            }
            return id;
        }

        /// <summary>A copy of an entity of another drawing, with the blocks it refers to.</summary>
        private Entity CopyEntity(Entity entity)
        {
            var copy = (Entity)entity.Clone();
            if (entity is BlockReference reference && reference.Database != this)
            {
                var sourceBlock = (BlockTableRecord)reference.BlockTableRecord.Object;
                var table = (BlockTable)BlockTableId.Object;
                ObjectId block = table.Has(sourceBlock.Name)
                    ? table[sourceBlock.Name]
                    : ImportBlock(sourceBlock);
                ((BlockReference)copy).SetBlock(block, reference.CopyAttributes());
            }
            return copy;
        }

        private ObjectId ImportBlock(BlockTableRecord source)
        {
            var table = (BlockTable)BlockTableId.Object;
            var record = new BlockTableRecord { Name = source.Name, Origin = source.Origin };
            ObjectId id = table.Add(record);
            foreach (ObjectId entityId in source)
            {
                record.AppendEntity(CopyEntity((Entity)entityId.Object));
            }
            return id;
        }

        /// <summary>Copies entries of this drawing's dictionaries into a dictionary of another drawing.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping,
            DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // mapping and deferTranslation are never used, so the IdMapping stays empty, whereas
            // the real call fills it with each source id and its clone.
            var dictionary = (DBDictionary)id.Object;
            foreach (ObjectId sourceId in identifiers)
            {
                DBObject source = sourceId.Object;
                string key = ((DBDictionary)source.OwnerId.Object).KeyOf(sourceId);
                if (dictionary.Contains(key) && cloning == DuplicateRecordCloning.Ignore) continue;
                dictionary.SetAt(key, (DBObject)source.Clone());
            }
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            using (var stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, this);
            }
        }

        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            Database saved;
            using (var stream = File.OpenRead(fileName))
            {
                saved = (Database)new BinaryFormatter().Deserialize(stream);
            }
            foreach (var field in typeof(Database).GetFields(System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (field.Name != nameof(_transactionManager)) field.SetValue(this, field.GetValue(saved));
            }
            foreach (DBObject obj in _objects.Values)
            {
                obj._database = this;
            }
        }

        /// <summary>
        /// Empty because ReadDwgFile has already read the whole file and closed it.
        /// </summary>
        public void CloseInput(bool closeFile) { }

        public void Dispose() { }
    }
}
