using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using CydaRia.Marking.Geometry;

namespace CydaRia.Marking.Signs
{
    /// <summary>The reusable association between the lines and descriptions
    /// which together form one sign, kept as a persisted group.</summary>
    public class GroupSignBinder : ISignBinder
    {
        // An unnamed group: it stays reachable per member through its
        // reactor, which is how Members finds the sign's parts.
        public void Bind(Transaction tr, Database db, IEnumerable<ObjectId> members)
        {
            // Null ids are dropped, and no group is created when none remain.
            ObjectId[] ids = members
                .Where(i => !i.IsNull)
                .ToArray();
            if (ids.Length == 0) return;

            var groups = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
            var group  = new Group("*", true);
            // The key "*" makes the dictionary assign a unique anonymous name, so repeated binds
            // never collide.
            groups.SetAt("*", group);
            tr.AddNewlyCreatedDBObject(group, true);
            // The group is in the dictionary and the transaction before members are appended;
            // Members later finds it through each member's persistent reactors.
            group.Append(new ObjectIdCollection(ids));
        }

        public IList<ObjectId> Members(Transaction tr, ObjectId member)
        {
            var result = new List<ObjectId>();
            ObjectIdCollection reactors = tr.GetObject(member, OpenMode.ForRead)
                .GetPersistentReactorIds();
            if (reactors != null)
                foreach (ObjectId rid in reactors)
                {
                    if (rid.IsNull || rid.IsErased) continue;
                    if (tr.GetObject(rid, OpenMode.ForRead) is Group g)
                    {
                        result.AddRange(g.GetAllEntityIds().Where(i => !i.IsErased));
                        // Only the first live group among the reactors is used; any other group
                        // holding the member is ignored.
                        break;
                    }
                }

            // The queried member is always included, even when it belongs to no group.
            if (!result.Contains(member)) result.Add(member);
            return result;
        }
    }
}
