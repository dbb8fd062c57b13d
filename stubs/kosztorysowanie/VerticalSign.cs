// A small replacement for the maker's kosztorysowanie library, which can't be had: a vertical
// sign read from the drawing, written from what CydaRia calls.
using System.Collections.Generic;
using System.Linq;
using CydaRia.Marking.Signs;
using Library;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace kosztorysowanie
{
    /// <summary>The block references of a vertical sign, by the part each one is.</summary>
    public class VerticalSign
    {
        public List<BlockReference> SideViews { get; } = new List<BlockReference>();
        public List<BlockReference> Descriptions { get; } = new List<BlockReference>();
        public List<BlockReference> States { get; } = new List<BlockReference>();
        public List<BlockReference> TopViews { get; } = new List<BlockReference>();
    }

    public class SignFactory
    {
        /// <summary>The tag that names a sign's part, in the sign XData of its block references.</summary>
        public const string PartPrefix = "SIGN_PART=";

        /// <summary>
        /// The sign an entity belongs to: the members of its first group, sorted by their part
        /// tag; group is null when the entity is in no group. A null tr uses a transaction of its own.
        /// </summary>
        public VerticalSign createSign(ObjectId id, ITextProvider texts, Transaction tr, out Group group)
        {
            if (tr == null)
            {
                using (Transaction own = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    VerticalSign sign = createSign(id, texts, own, out group);
                    own.Commit();
                    return sign;
                }
            }
            var result = new VerticalSign();
            group = tr.GetObject(id, OpenMode.ForRead).GetPersistentReactorIds().Cast<ObjectId>()
                .Where(r => !r.IsErased)
                .Select(r => tr.GetObject(r, OpenMode.ForRead) as Group)
                .FirstOrDefault(g => g != null);
            if (group == null) return result;
            foreach (ObjectId member in group.GetAllEntityIds())
            {
                if (member.IsErased || !(tr.GetObject(member, OpenMode.ForRead) is BlockReference reference)) continue;
                switch (SignXData.Value(SignXData.ReadTags(reference), PartPrefix))
                {
                    case "SideView": result.SideViews.Add(reference); break;
                    case "Description": result.Descriptions.Add(reference); break;
                    case "State": result.States.Add(reference); break;
                    case "TopView": result.TopViews.Add(reference); break;
                }
            }
            return result;
        }
    }
}
