using System;
using System.Collections.Generic;
using System.IO;
using CydaRia.Base.Linetypes;
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Linetypes
{
    /// <summary>
    /// Loads linetypes from a .lin file into a drawing and reads their dash structure.
    /// </summary>
    public class LinetypeService
    {
        public LinetypeService(string linFilePath)
        {
            LinFilePath = linFilePath;
        }

        public string LinFilePath { get; }

        /// <summary>Ensure the linetype is loaded into <paramref name="db"/>; returns its id.</summary>
        public ObjectId Ensure(Database db, Transaction tr, string name)
        {
            // An empty name and "Continuous" (in any case) both map to the drawing's continuous
            // linetype without reading the file.
            if (string.IsNullOrEmpty(name))
            {
                return db.ContinuousLinetype;
            }
            if (string.Equals(name, "Continuous", StringComparison.OrdinalIgnoreCase))
            {
                return db.ContinuousLinetype;
            }
            LinetypeTable tbl = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
            // The file is read only when the name is not yet defined, so a definition already in
            // the drawing is kept.
            if (!tbl.Has(name) && File.Exists(LinFilePath))
            {
                try
                {
                    db.LoadLineTypeFile(name, LinFilePath);
                }
                catch
                {
                    // name missing from the .lin file: fall through to the empty id below
                }
            }
            // ObjectId.Null means the linetype was not found or could not be loaded, and
            // ReadPattern treats it as continuous.
            return tbl.Has(name) ? tbl[name] : ObjectId.Null;
        }

        /// <summary>Read dash/gap structure (and whether TEXT/shape elements exist) off a loaded linetype.</summary>
        public static LinePattern ReadPattern(Transaction tr, ObjectId linetypeId)
        {
            if (linetypeId.IsNull)
            {
                return LinePattern.Continuous;
            }
            LinetypeTableRecord rec = (LinetypeTableRecord)tr.GetObject(linetypeId, OpenMode.ForRead);
            List<double> dashes = new List<double>();
            bool hasText = false;
            for (int i = 0; i < rec.NumDashes; i++)
            {
                dashes.Add(rec.DashLengthAt(i));
                // A dash counts as text/shape when it references a shape style or carries a
                // non-empty string.
                if (!rec.ShapeStyleAt(i).IsNull || !string.IsNullOrEmpty(rec.TextAt(i)))
                {
                    hasText = true;
                }
            }
            return new LinePattern(dashes, hasText);
        }
    }
}
