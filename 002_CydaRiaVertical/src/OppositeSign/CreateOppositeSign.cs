using Library;
using kosztorysowanie;
using ZWLibrary;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace CydaRia.Vertical.OppositeSign
{
    class CreateOppositeSign
    {
        /// <summary>
        /// Replaces the selected side view with its opposite-direction version, which is looked up
        /// in both directions of the Alteregos.ini pairs.
        /// </summary>
        internal static void Create(PromptEntityResult per, ITextProvider texts)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Group newGroup;
            VerticalSign znak = new SignFactory().createSign(per.ObjectId, texts, null, out newGroup);
            OppositeSign alteregos = new OppositeSign();
            alteregos.InitiateList();
            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
            {
                BlockReference SV = (BlockReference)t.GetObject(per.ObjectId, OpenMode.ForWrite);
                // The first letter of the block name selects the template subfolder; a name
                // starting with any other letter yields null and a path without that folder.
                string folder = typZnaku(SV.Name, texts);
                if (alteregos.original.Contains(SV.Name))
                {
                    for (int i = 0; i < alteregos.original.Count; i++)
                    {
                        if (alteregos.original[i] == SV.Name)
                        {
                            // The pair at the same index gives the new name, and the replacement
                            // is loaded from the folder as a drawing named after it.
                            alterSideView(CydaRia.Base.CydaRia_App.TemplatesPath + "\\Vertical traffic signs\\" + folder + "\\" + alteregos.alter[i] + ".dwg", SV, znak, newGroup, SV.Name, alteregos.alter[i], t);
                            t.Commit();
                            return;
                        }
                    }
                }
                else if (alteregos.alter.Contains(SV.Name))
                {
                    for (int i = 0; i < alteregos.alter.Count; i++)
                    {
                        if (alteregos.alter[i] == SV.Name)
                        {
                            alterSideView(CydaRia.Base.CydaRia_App.TemplatesPath + "\\Vertical traffic signs\\" + folder + "\\" + alteregos.original[i] + ".dwg", SV, znak, newGroup, SV.Name, alteregos.original[i], t);
                            t.Commit();
                            return;
                        }
                    }
                }
                else
                    ed.WriteMessage("\n" + texts.get(@"IDS_OppositeSign_InvalidOppositeSign"));
            }
        }
        private static void alterSideView(string path, BlockReference SV, VerticalSign znak, Group grupaZnaku, string name, string newName, Transaction tr)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            ObjectId newBTR;

            new BlockImporter().Import(
                path, doc.Database, tr,
                out newBTR);

            BlockReference newSV = new BlockReference(SV.Position, newBTR);
            // Scale, rotation, transparency and extended data are copied so the new side view
            // keeps the placement and link data of the old one.
            newSV.ScaleFactors = SV.ScaleFactors;
            newSV.Rotation = SV.Rotation;
            newSV.Transparency = SV.Transparency;
            newSV.XData = SV.XData;
            ZWDrawer.Add(newSV, tr);
            synchronizeAttributes(SV, newSV, tr);
            // The old side view is erased and the new one appended to the sign's group, so the
            // group stays complete.
            SV.Erase();
            ((Group)tr.GetObject(grupaZnaku.Id, OpenMode.ForWrite)).Append(newSV.Id);
            // Only the first description whose Symbol attribute holds the old name is renamed; the
            // rest keep their text.
            foreach (BlockReference br in znak.Descriptions)
            {
                AttributeReference att = br.GetAttribute(@"Symbol", tr);
                if (att.TextString == name)
                {
                    ((AttributeReference)tr.GetObject(att.Id, OpenMode.ForWrite)).TextString = newName;
                    return;
                }
            }
        }
        /// <summary>
        /// Maps the sign letter to its localized template folder; an empty name throws on the first
        /// character.
        /// </summary>
        private static string typZnaku(string name, ITextProvider texts)
        {
            switch (name[0])
            {
                case 'B':
                    return texts.get(@"IDS_OppositeSign_B");
                case 'C':
                    return texts.get(@"IDS_OppositeSign_C");
                case 'D':
                    return texts.get(@"IDS_OppositeSign_D");
                case 'T':
                    return texts.get(@"IDS_OppositeSign_T");
                default:
                    return null;
            }
        }
        private static void synchronizeAttributes(BlockReference OldBR, BlockReference NewBR, Transaction tr)
        {
            // Copies of the old block's attribute references are appended to the new reference, so
            // their values move across without being re-entered.
            AttributeCollection atts = OldBR.AttributeCollection;
            for (int i = 0; i < atts.Count; i++)
            {
                AttributeReference att = (AttributeReference)tr.GetObject(atts[i], OpenMode.ForWrite).Clone();
                ((BlockReference)tr.GetObject(NewBR.Id, OpenMode.ForWrite)).AttributeCollection.AppendAttribute(att);
                tr.AddNewlyCreatedDBObject(att, true);
            }
        }
    }
}
