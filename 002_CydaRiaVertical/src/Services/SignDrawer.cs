using System;
using System.Linq;
using Library;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.GraphicsInterface;
using kosztorysowanie;

namespace CydaRia.Vertical.Services
{
    public class SignDrawer
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        /// <summary>
        /// Bundles the side views, descriptions and states into a temporary block, lets the user
        /// move and rotate it, explodes it back in place, then adds each top view on a leader and
        /// groups everything.
        /// </summary>
        public void Rysuj(VerticalSign znak, ITextProvider txts)
        {
            Point3d position = Point3d.Origin;
            ObjectIdCollection joinList = new ObjectIdCollection();

            BlockReference br = null;
            using (Transaction trr = doc.TransactionManager.StartTransaction())
            {
                ObjectIdCollection endsIds = new ObjectIdCollection();
                foreach (BlockReference b in znak.SideViews)
                {
                    endsIds.Add(b.ObjectId);
                }
                foreach (BlockReference b in znak.Descriptions)
                {
                    endsIds.Add(b.ObjectId);
                }
                foreach (BlockReference b in znak.States)
                {
                    endsIds.Add(b.ObjectId);
                }
                BlockTableRecord btrTemp;
                JoinAsBlock(endsIds, out btrTemp);

                // The base point is the position of the first side view, so at least one side view
                // must be present or the indexer throws.
                position = (trr.GetObject(endsIds[0], OpenMode.ForRead) as BlockReference).Position;

                btrTemp.Origin = position;
                // The reference is placed at the block origin, the first side view position, so
                // the bundle first shows up where it already was.
                br = new BlockReference(position, btrTemp.ObjectId);
                new ZWLibrary.BlockInserter(br, space, trr).Insert();

                if (!new ZWLibrary.JigMover(br).Evaluate())
                {
                    // A cancelled move or rotation disposes the transaction without a commit, so
                    // the temporary insert is rolled back.
                    trr.Dispose();
                    return;
                }
                if (!new ZWLibrary.JigRotator(br).Evaluate())
                {
                    trr.Dispose();
                    return;
                }

                DBObjectCollection explodedEntities = new DBObjectCollection();
                br.Explode(explodedEntities);

                for (int i = 0; i < explodedEntities.Count; i++)
                {
                    // Only block references are kept for the group; other exploded entities are
                    // still added to the drawing but are not grouped.
                    BlockReference ent = explodedEntities[i] as BlockReference;
                    ZWLibrary.ZWDrawer.Add(ent, trr);

                    if (ent != null)
                    {
                        joinList.Add(ent.Id);
                    }
                }
                // The position after the jig is where every leader for a top view starts.
                position = br.Position;
                br.Erase();
                trr.Commit();
            }
            foreach (BlockReference topView in znak.TopViews)
            {
                MLeader mleader;
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    // The leader is committed in its own transaction before its first vertex is
                    // read to place the top view.
                    mleader = Kopiowanie_znaków.CopySign_MLeader.Draw(position, txts, null);
                    tr.Commit();
                }

                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockReference copy = (BlockReference)topView.Clone();
                    copy.Position = mleader.GetFirstVertex(0);
                    joinList.Add(mleader.Id);
                    // The top view starts rotated by 180 degrees before the user sets its final
                    // rotation.
                    copy.Rotation = Math.PI;
                    if (!new ZWLibrary.JigRotator(copy).Evaluate())
                    {
                        // Cancelling here returns before the grouping step, so the parts already
                        // drawn stay in the drawing ungrouped.
                        tr.Dispose();
                        return;
                    }
                    ZWLibrary.ZWDrawer.Add(copy, tr);
                    joinList.Add(copy.ObjectId);
                    tr.Commit();
                }
            }
            JoinAsGroup(joinList);
        }

        private ErrorStatus JoinAsBlock(ObjectIdCollection KolekcjaObiektow, out BlockTableRecord btr)
        {
            using (Transaction tr = this.doc.TransactionManager.StartTransaction())
            {
                btr = ZWLibrary.BlockFactory.CreatePseudoAnonymous("TempBlock", tr);
                
                new ZWLibrary.BlockDef(btr.ObjectId).Insert(KolekcjaObiektow, tr);

                tr.Commit();
            }
            return ErrorStatus.OK;
        }
        private ErrorStatus JoinAsGroup(ObjectIdCollection KolekcjaObiektow)
        {
            using (Transaction tr = this.doc.TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = tr.GetObject(this.doc.Database.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                Group tempGroup = new Group("TempGroup", true);
                // The key "*" together with SetAnonymous gives the group a unique anonymous name,
                // so repeated calls do not clash.
                groupDict.SetAt("*", tempGroup);
                tempGroup.SetAnonymous();
                tr.AddNewlyCreatedDBObject(tempGroup, true);

                foreach (ObjectId id in KolekcjaObiektow)
                {
                    tempGroup.Append(id);
                }
                tr.Commit();
            }
            return ErrorStatus.OK;
        }
        protected ObjectId space
        {
            get
            {
                return Application.DocumentManager.MdiActiveDocument.Editor.Document.Database.CurrentSpaceId;
            }
        }
    }
}
