using System;
using System.Collections.Generic;

namespace CydaRia.Base.Configuration
{
    /// <summary>
    /// One [SECTION] of an ini file: its name and its values, keys without regard to case.
    /// </summary>
    public class IniSection
    {
        public IniSection(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The values of the section, for the readers in this library.</summary>
        internal Dictionary<string, string> Values { get; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The value of the key, or <paramref name="defaultValue"/> when the section
        /// does not have it.</summary>
        public string Get(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
