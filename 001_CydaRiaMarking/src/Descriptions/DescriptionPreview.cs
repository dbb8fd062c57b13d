/*
 * Renders a block reference and its attribute texts as transient jig graphics without adding
 * anything to the drawing. The constructor builds one in-memory BlockReference and collects the
 * visible, non-constant attribute definitions once. Each Draw call moves and rotates that same
 * reference, then creates short-lived attribute references from those definitions and fills their
 * texts from the values map by tag.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace CydaRia.Marking.Descriptions
{
    /// <summary>
    /// Podgląd opisu poziomego na potrzeby Jigów: blok wraz z widocznymi,
    /// niestałymi atrybutami wypełnionymi podanymi wartościami (nic nie jest zapisywane).
    /// </summary>
    public class DescriptionPreview : IDisposable
    {
        /// <summary>
        /// Never appended to a database; Draw changes it on every frame, and Dispose releases it.
        /// </summary>
        private readonly BlockReference _block;
        private readonly IDictionary<string, string> _values;
        private readonly List<AttributeDefinition> _definitions = new List<AttributeDefinition>();

        public DescriptionPreview(Transaction tr, ObjectId blockId, double scale, IDictionary<string, string> values)
        {
            _block = new BlockReference(Point3d.Origin, blockId)
            {
                ScaleFactors = new Scale3d(scale)
            };
            // A null map means every attribute shows the default text from its definition.
            _values = values ?? new Dictionary<string, string>();

            // Definitions are opened through tr and read again on every Draw, so the transaction
            // must stay open while the preview is drawn.
            var record = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
            foreach (ObjectId id in record)
            {
                var def = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                if (def != null && !def.Constant && !def.Invisible)
                {
                    _definitions.Add(def);
                }
            }
        }

        public void Draw(WorldDraw draw, Point3d position, double rotation)
        {
            _block.Position = position;
            _block.Rotation = rotation;
            draw.Geometry.Draw(_block);

            foreach (AttributeDefinition def in _definitions)
            {
                using (var attribute = new AttributeReference())
                {
                    // Position, rotation and scale follow the reference's current transform. A tag
                    // missing from the values keeps the definition's default text, and a null
                    // value shows as empty.
                    attribute.SetAttributeFromBlock(def, _block.BlockTransform);
                    string value;
                    if (_values.TryGetValue(def.Tag, out value))
                    {
                        attribute.TextString = value ?? string.Empty;
                    }
                    draw.Geometry.Draw(attribute);
                }
            }
        }

        public void Dispose()
        {
            _block.Dispose();
        }
    }
}
