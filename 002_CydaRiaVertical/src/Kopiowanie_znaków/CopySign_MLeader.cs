using System.Collections.Generic;
using CydaRia.Marking.Descriptions;
using Library;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Vertical.Kopiowanie_znaków
{
    /// <summary>The leader from a sign's top view back to the sign.</summary>
    public static class CopySign_MLeader
    {
        /// <summary>
        /// Asks for the top view's point and draws a leader from it to start in the open
        /// transaction; a null layer is the current one. Null on Enter or cancel.
        /// </summary>
        public static MLeader Draw(Point3d start, ITextProvider txts, string layer)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            var options = new PromptPointOptions("\n" + txts.get("IDS_CopySign_TopView_prompt"))
            {
                BasePoint = start,
                UseBasePoint = true,
            };
            PromptPointResult result = doc.Editor.GetPoint(options);
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            if (layer == null)
            {
                layer = ((LayerTableRecord)tr.GetObject(db.Clayer, OpenMode.ForRead)).Name;
            }
            return DescriptionPlacer.CreateLeader(tr, space, new List<Point3d> { result.Value, start }, ObjectId.Null, layer);
        }
    }
}
