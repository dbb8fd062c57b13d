using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Signs
{
    /// <summary>
    /// What relates a sign's members to each other, and how they are bound
    /// together.
    /// </summary>
    public interface ISignBinder
    {
        /// <summary>Bind the members together.</summary>
        void Bind(Transaction tr, Database db, IEnumerable<ObjectId> members);

        /// <summary>
        /// The members bound together with the given one.
        /// </summary>
        IList<ObjectId> Members(Transaction tr, ObjectId member);
    }
}
