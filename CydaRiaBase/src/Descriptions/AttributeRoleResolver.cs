using System;
using System.Collections.Generic;

namespace CydaRia.Base.Descriptions
{
    /// <summary>
    /// Tells the role of a description attribute by its tag, without regard to case.
    /// </summary>
    public class AttributeRoleResolver
    {
        private readonly Dictionary<string, AttributeRole> _roles;

        private AttributeRoleResolver(Dictionary<string, AttributeRole> roles)
        {
            _roles = roles;
        }

        /// <summary>
        /// The roles of the horizontal description: tags NAME, STATE, LENGTH, AREA and AREA_RM,
        /// each replaced by the value of its settings key (AHorizontalName, AHorizontalState,
        /// AHorizontalLength, AHorizontalArea, AHorizontalAreaRunMeter) where
        /// <paramref name="overrides"/> has it. A replaced tag no longer has the role.
        /// </summary>
        public static AttributeRoleResolver Horizontal(IDictionary<string, string> overrides)
        {
            var roles = new Dictionary<string, AttributeRole>(StringComparer.OrdinalIgnoreCase);
            Add(roles, overrides, "AHorizontalName", "NAME", AttributeRole.Name);
            Add(roles, overrides, "AHorizontalState", "STATE", AttributeRole.State);
            Add(roles, overrides, "AHorizontalLength", "LENGTH", AttributeRole.Length);
            Add(roles, overrides, "AHorizontalArea", "AREA", AttributeRole.Area);
            Add(roles, overrides, "AHorizontalAreaRunMeter", "AREA_RM", AttributeRole.AreaRunMeter);
            return new AttributeRoleResolver(roles);
        }

        /// <summary>The role of the field's tag; None for a tag with no role.</summary>
        public AttributeRole Resolve(DescriptionField field)
        {
            AttributeRole role;
            return _roles.TryGetValue(field.Tag, out role) ? role : AttributeRole.None;
        }

        private static void Add(Dictionary<string, AttributeRole> roles, IDictionary<string, string> overrides,
            string key, string defaultTag, AttributeRole role)
        {
            string tag;
            roles[overrides.TryGetValue(key, out tag) ? tag : defaultTag] = role;
        }
    }
}
