// A small replacement for the maker's ZWLibrary, which can't be had: block import, insertion,
// definition and the attribute lookup, written from what CydaRia calls.
using System;
using System.IO;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZWLibrary
{
    public class BlockImporter
    {
        /// <summary>The drawing file becomes a block named after the file; one the drawing has is reused.</summary>
        public void Import(string path, Database db, Transaction tr, out ObjectId btrId)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            if (table.Has(name))
            {
                btrId = table[name];
                return;
            }
            using (var source = new Database(false, true))
            {
                source.ReadDwgFile(path, FileShare.Read, true, "");
                source.CloseInput(true);
                btrId = db.Insert(name, source, true);
            }
        }
    }

    public static class ZWDrawer
    {
        /// <summary>Appends the entity to the current space of the active drawing.</summary>
        public static ObjectId Add(Entity entity, Transaction tr)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            return entity.ObjectId;
        }
    }

    public class BlockInserter
    {
        private readonly BlockReference _reference;
        private readonly ObjectId _spaceId;
        private readonly Transaction _tr;

        public BlockInserter(BlockReference br, ObjectId spaceId, Transaction tr)
        {
            _reference = br;
            _spaceId = spaceId;
            _tr = tr;
        }

        /// <summary>Appends the reference to the space, with an attribute for each definition of its block.</summary>
        public ObjectId Insert()
        {
            var space = (BlockTableRecord)_tr.GetObject(_spaceId, OpenMode.ForWrite);
            space.AppendEntity(_reference);
            _tr.AddNewlyCreatedDBObject(_reference, true);
            var block = (BlockTableRecord)_tr.GetObject(_reference.BlockTableRecord, OpenMode.ForRead);
            foreach (ObjectId id in block)
            {
                var definition = _tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                if (definition == null || definition.Constant) continue;
                var attribute = new AttributeReference();
                attribute.SetAttributeFromBlock(definition, _reference.BlockTransform);
                _reference.AttributeCollection.AppendAttribute(attribute);
                _tr.AddNewlyCreatedDBObject(attribute, true);
            }
            return _reference.ObjectId;
        }
    }

    public static class BlockFactory
    {
        /// <summary>A new block of the active drawing, its name built on name and not yet used.</summary>
        public static BlockTableRecord CreatePseudoAnonymous(string name, Transaction tr)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            string unique = name;
            for (int i = 1; table.Has(unique); i++)
            {
                unique = name + "_" + i;
            }
            var record = new BlockTableRecord { Name = unique };
            table.Add(record);
            tr.AddNewlyCreatedDBObject(record, true);
            return record;
        }
    }

    public class BlockDef
    {
        private readonly ObjectId _btrId;

        public BlockDef(ObjectId btrId)
        {
            _btrId = btrId;
        }

        /// <summary>Moves the entities into the block; they keep their ids.</summary>
        public void Insert(ObjectIdCollection ids, Transaction tr)
        {
            ((BlockTableRecord)tr.GetObject(_btrId, OpenMode.ForWrite)).AssumeOwnershipOf(ids);
        }
    }

    public static class BlockReferenceExtensions
    {
        /// <summary>The reference's attribute with the tag, null when it has none.</summary>
        public static AttributeReference GetAttribute(this BlockReference br, string tag, Transaction tr)
        {
            foreach (ObjectId id in br.AttributeCollection)
            {
                var attribute = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                if (string.Equals(attribute.Tag, tag, StringComparison.OrdinalIgnoreCase)) return attribute;
            }
            return null;
        }
    }
}
