// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: block references,
// attributes and multileaders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    /// <summary>
    /// Only BaseLeft exists in this stub, of the many attachment points ZwCAD defines.
    /// </summary>
    public enum AttachmentPoint { BaseLeft }

    public enum ContentType { NoneContent, MTextContent }

    [Serializable]
    public class BlockReference : Entity
    {
        private Point3d _position;
        private double _rotation;
        private Scale3d _scale = new Scale3d(1.0);
        private ObjectId _block;
        internal List<ObjectId> _attributes = new List<ObjectId>();
        // Attributes of a reference not yet in a database, added with it.
        private List<AttributeReference> _pending = new List<AttributeReference>();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            _block = blockTableRecord;
        }

        public Point3d Position
        {
            get { return _position; }
            set { Modifying(); _position = value; }
        }

        public double Rotation
        {
            get { return _rotation; }
            set { Modifying(); _rotation = value; }
        }

        public Scale3d ScaleFactors
        {
            get { return _scale; }
            set { Modifying(); _scale = value; }
        }

        public ObjectId BlockTableRecord { get { return _block; } }
        /// <summary>
        /// This stub returns the plain block, whereas in ZwCAD a reference to an anonymous dynamic
        /// block gives the dynamic block's own definition here.
        /// </summary>
        public ObjectId DynamicBlockTableRecord { get { return _block; } }
        public string Name { get { return ((BlockTableRecord)_block.Object).Name; } }
        public AttributeCollection AttributeCollection { get { return new AttributeCollection(this); } }

        /// <summary>Position, rotation about Z and scale, less the block's origin.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Point3d origin = ((BlockTableRecord)_block.Object).Origin;
                // Only the X scale is used, so non-uniform ScaleFactors are ignored, whereas
                // ZwCAD's block transform applies all three factors.
                return Matrix3d.Displacement(_position - Point3d.Origin)
                    * Matrix3d.Rotation(_rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Scaling(_scale.X, Point3d.Origin)
                    * Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            Vector3d x = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0).TransformBy(transform);
            _position = _position.TransformBy(transform);
            _rotation = Math.Atan2(x.Y, x.X);
            _scale = new Scale3d(_scale.X * x.Length, _scale.Y * x.Length, _scale.Z * x.Length);
            foreach (ObjectId id in _attributes.Where(a => !a.IsErased && a.Object.OwnerId == ObjectId))
            {
                ((Entity)id.Object).TransformBy(transform);
            }
            foreach (AttributeReference attribute in _pending)
            {
                attribute.TransformBy(transform);
            }
        }

        /// <summary>The block's entities, placed by this reference, as new objects outside the database.</summary>
        public void Explode(DBObjectCollection entitySet)
        {
            Matrix3d transform = BlockTransform;
            foreach (ObjectId id in (BlockTableRecord)_block.Object)
            {
                var copy = (Entity)id.Object.Clone();
                if (copy is BlockReference nested)
                {
                    nested._pending = ((BlockReference)id.Object).CopyAttributes();
                }
                copy.TransformBy(transform);
                entitySet.Add(copy);
            }
        }

        public override void Erase()
        {
            base.Erase();
            // A reference takes its own attributes along.
            foreach (ObjectId id in _attributes.Where(a => !a.IsErased && a.Object.OwnerId == ObjectId))
            {
                id.Object.Erase();
            }
        }

        public override object Clone()
        {
            var copy = (BlockReference)base.Clone();
            copy._attributes = new List<ObjectId>();
            copy._pending = new List<AttributeReference>();
            return copy;
        }

        /// <summary>Copies of this reference's own attributes, outside any database.</summary>
        internal List<AttributeReference> CopyAttributes()
        {
            return _attributes.Where(a => !a.IsErased && a.Object.OwnerId == ObjectId)
                .Select(a => (AttributeReference)a.Object.Clone())
                .Concat(_pending.Select(a => (AttributeReference)a.Clone()))
                .ToList();
        }

        internal void SetBlock(ObjectId block, List<AttributeReference> attributes)
        {
            _block = block;
            _pending = attributes;
        }

        internal override void OnAdded()
        {
            List<AttributeReference> pending = _pending;
            _pending = new List<AttributeReference>();
            foreach (AttributeReference attribute in pending)
            {
                AttributeCollection.AppendAttribute(attribute);
            }
        }
    }

    /// <summary>The attributes of a reference, in the order they were appended.</summary>
    public class AttributeCollection : IEnumerable
    {
        private readonly BlockReference _owner;

        internal AttributeCollection(BlockReference owner) { _owner = owner; }

        public int Count { get { return _owner._attributes.Count; } }
        public ObjectId this[int index] { get { return _owner._attributes[index]; } }

        /// <summary>Appends a new attribute; one already in a database is refused.</summary>
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (attribute.Database != null)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.AlreadyInDb);
            }
            _owner.Modifying();
            attribute.AddToDatabase(_owner.Database, _owner);
            _owner._attributes.Add(attribute.ObjectId);
            return attribute.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _owner._attributes.ToList().GetEnumerator();
        }
    }

    [Serializable]
    public class DBText : Entity
    {
        private Point3d _position;
        private string _text = "";

        public Point3d Position
        {
            get { return _position; }
            set { Modifying(); _position = value; }
        }

        public string TextString
        {
            get { return _text; }
            set { Modifying(); _text = value; }
        }

        public double Height { get; set; } = 1.0;
        public double Rotation { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;

        /// <summary>
        /// This does nothing in the stub; ZwCAD recomputes the alignment point of justified text
        /// here.
        /// </summary>
        public void AdjustAlignment(Database alignmentDb) { }

        public override void TransformBy(Matrix3d transform)
        {
            Modifying();
            Vector3d x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(transform);
            _position = _position.TransformBy(transform);
            Rotation = Math.Atan2(x.Y, x.X);
            Height *= x.Length;
        }
    }

    [Serializable]
    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; }
        public string Prompt { get; set; }
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
    }

    [Serializable]
    public class AttributeReference : DBText
    {
        public string Tag { get; set; }
        /// <summary>
        /// This is always false and UpdateMTextAttribute below is empty, so multiline attributes,
        /// which ZwCAD supports, are not modelled in this stub.
        /// </summary>
        public bool IsMTextAttribute { get { return false; } }

        public void UpdateMTextAttribute() { }

        /// <summary>Takes the definition's tag, text and style, placed by the block's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            Justify = attributeDefinition.Justify;
            Height = attributeDefinition.Height;
            Rotation = attributeDefinition.Rotation;
            Position = attributeDefinition.Position;
            TransformBy(blockTransform);
        }
    }

    /// <summary>A multileader: leaders of lines of vertices, and its style and content.</summary>
    [Serializable]
    public class MLeader : Entity
    {
        // One list of vertices per leader line.
        private List<List<Point3d>> _lines = new List<List<Point3d>>();
        private int _leaders;

        public ObjectId MLeaderStyle { get; set; }
        public ContentType ContentType { get; set; } = ContentType.MTextContent;
        public bool EnableLanding { get; set; } = true;
        public bool EnableDogleg { get; set; } = true;
        public int LeaderLineCount { get { return _lines.Count; } }

        public int AddLeader()
        {
            Modifying();
            return _leaders++;
        }

        /// <summary>
        /// leaderIndex is ignored, so a new line is not tied to any leader, unlike ZwCAD, where
        /// each leader line belongs to the leader it was added to.
        /// </summary>
        public int AddLeaderLine(int leaderIndex)
        {
            Modifying();
            _lines.Add(new List<Point3d>());
            return _lines.Count - 1;
        }

        public void AddLastVertex(int leaderLineIndex, Point3d point)
        {
            Modifying();
            _lines[leaderLineIndex] = new List<Point3d>(_lines[leaderLineIndex]) { point };
        }

        public int VerticesCount(int leaderLineIndex) { return _lines[leaderLineIndex].Count; }
        public Point3d GetVertex(int leaderLineIndex, int index) { return _lines[leaderLineIndex][index]; }
        public Point3d GetFirstVertex(int leaderLineIndex) { return _lines[leaderLineIndex][0]; }

        internal override void OnDatabaseDefaults(Database db)
        {
            MLeaderStyle = db.MLeaderstyle;
        }
    }
}
