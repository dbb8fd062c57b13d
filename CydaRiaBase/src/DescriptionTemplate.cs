using System.Collections.Generic;

namespace CydaRia.Base
{
    /// <summary>
    /// A description block read from its definition.
    /// </summary>
    public class DescriptionTemplate : IDescriptionTemplate
    {
        public DescriptionTemplate(string name, IEnumerable<DescriptionField> fields)
        {
            Name = name;
            // Copied, so later changes to the caller's list do not reach the template.
            Attributes = new List<DescriptionField>(fields);
        }

        public string Name { get; }
        public IList<DescriptionField> Attributes { get; }
    }
}
