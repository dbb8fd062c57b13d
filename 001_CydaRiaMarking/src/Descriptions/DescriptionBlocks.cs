using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using CydaRia.Base;

namespace CydaRia.Marking.Descriptions
{
    /// <summary>
    /// The DWG templates in a folder. Each file name is the block's name, so
    /// "8001.dwg" becomes block "8001" carrying its own attributes.
    /// Placing one brings its attributes along, so the values stay in the
    /// drawing.
    /// </summary>
    public class DescriptionBlocks
    {
        public DescriptionBlocks(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        /// <summary>The templates in the folder, as block names.</summary>
        public IList<string> Available()
        {
            // A missing folder gives an empty list rather than an exception.
            if (!Directory.Exists(Folder)) return new List<string>();
            return Directory.GetFiles(Folder, "*.dwg")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Make a block available in the drawing. Inserting the template's own
        /// file brings its attribute definitions with it, so the fields come
        /// through rather than just the geometry.
        /// </summary>
        public ObjectId Ensure(Database db, Transaction tr, string blockName)
        {
            var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            // A block already defined in the drawing is reused as it stands. The template file is
            // not read again, so later edits to the file do not reach drawings that already hold
            // the block.
            if (table.Has(blockName)) return table[blockName];

            var path = Path.Combine(Folder, blockName + ".dwg");
            // With no template file this returns ObjectId.Null, and callers have to check for it.
            // ReadTemplate accepts a null id and gives a template with no fields.
            if (!File.Exists(path)) return ObjectId.Null;

            // An empty database with no document behind it, which ReadDwgFile then fills.
            using (var template = new Database(false, true))
            {
                template.ReadDwgFile(path, FileShare.Read, true, "");
                // This reads the whole file into memory, so the file is released before the insert
                // and before the database is disposed.
                template.CloseInput(true);
                // The whole template drawing becomes one block definition named blockName, and its
                // attribute definitions come with it.
                return db.Insert(blockName, template, true);
            }
        }

        /// <summary>The template a block was placed from: its fields and what they say.</summary>
        public static IDescriptionTemplate ReadTemplate(Transaction tr, ObjectId blockId, string blockName)
        {
            var fields = new List<DescriptionField>();
            if (!blockId.IsNull)
            {
                var bt = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
                foreach (ObjectId id in bt)
                {
                    // Constant attributes sit in every insert - the template's
                    // own frame and header. They are part of the block, not
                    // fields to be filled in.
                    var def = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    if (def == null || def.Constant) continue;
                    fields.Add(new DescriptionField(
                        def.Tag, def.Prompt ?? string.Empty, def.TextString ?? string.Empty));
                }
            }
            return new DescriptionTemplate(blockName, fields);
        }

        /// <summary>
        /// Place a block reference on the given layer and give it its
        /// attributes.
        /// </summary>
        public static BlockReference Insert(
            Transaction tr, BlockTableRecord space, ObjectId blockId,
            Point3d position, double rotation, double scale, string layer,
            IDictionary<string, string> values)
        {
            var br = new BlockReference(position, blockId)
            {
                Rotation = rotation,
                ScaleFactors = new Scale3d(scale),
            };
            // The layer is set before the attributes are added, because AddAttributes copies the
            // reference's layer onto each attribute.
            br.Layer = layer;
            // The reference is put in the space and the transaction first, because attributes can
            // only be appended to a reference that is already in the database.
            space.AppendEntity(br);
            tr.AddNewlyCreatedDBObject(br, true);

            AddAttributes(tr, br, blockId, values);
            return br;
        }

        /// <summary>
        /// Give a reference an attribute for each non-constant definition of
        /// its block, filled from the values where a tag is given.
        /// </summary>
        public static void AddAttributes(Transaction tr, BlockReference br, ObjectId blockId, IDictionary<string, string> values)
        {
            var bt = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
            foreach (ObjectId id in bt)
            {
                var def = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                if (def == null || def.Constant) continue;

                var reference = new AttributeReference();
                // This takes position from the block transform and the definition's default text.
                // The default is overridden only where the tag is found in values, using that
                // dictionary's own key comparison.
                reference.SetAttributeFromBlock(def, br.BlockTransform);
                reference.Layer = br.Layer;
                if (values != null && values.TryGetValue(def.Tag, out var value))
                {
                    // A null value is stored as empty text.
                    reference.TextString = value ?? string.Empty;
                }
                br.AttributeCollection.AppendAttribute(reference);
                tr.AddNewlyCreatedDBObject(reference, true);

                // A multi-line attribute is stored as MText and its on-screen
                // appearance is built on demand, so build it now.
                // A single-line attribute just needs its alignment resolved.
                if (reference.IsMTextAttribute)
                {
                    reference.UpdateMTextAttribute();
                }
                else if (reference.Justify != AttachmentPoint.BaseLeft)
                {
                    reference.AdjustAlignment(br.Database);
                }
            }
        }

        /// <summary>
        /// Set attribute values from a dictionary, touching only those whose
        /// text differs.
        /// </summary>
        public static void SetValues(Transaction tr, BlockReference br, IDictionary<string, string> values)
        {
            // Unlike AddAttributes, values must not be null here.
            foreach (ObjectId id in br.AttributeCollection)
            {
                var a = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                if (values.TryGetValue(a.Tag, out var v) && a.TextString != v)
                {
                    // Attributes are opened for write only when their text changes, so unchanged
                    // ones are not marked modified.
                    a.UpgradeOpen();
                    a.TextString = v ?? string.Empty;

                    // Multi-line text is held as MText and the text on screen is
                    // built from that - changing only TextString leaves the old
                    // content there. Regenerate it, and when the insertion point
                    // is not where the attribute starts, settle the alignment.
                    if (a.IsMTextAttribute)
                    {
                        a.UpdateMTextAttribute();
                    }
                    else if (a.Justify != AttachmentPoint.BaseLeft)
                    {
                        a.AdjustAlignment(br.Database);
                    }
                }
            }
        }

        public static Dictionary<string, string> GetValues(Transaction tr, BlockReference br)
        {
            // Tags are matched without regard to case. Where two attributes share a tag, the last
            // one read wins.
            var values = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (ObjectId id in br.AttributeCollection)
            {
                var a = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                values[a.Tag] = a.TextString;
            }
            return values;
        }
    }
}
