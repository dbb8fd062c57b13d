using System.Collections.Generic;

namespace CydaRia.Base
{
    /// <summary>
    /// A description block: its name and the attributes it asks to be filled in.
    /// </summary>
    public interface IDescriptionTemplate
    {
        string Name { get; }

        /// <summary>The attributes in the order the block defines them.</summary>
        IList<DescriptionField> Attributes { get; }
    }
}
