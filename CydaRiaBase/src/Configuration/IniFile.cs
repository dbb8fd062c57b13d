using System;
using System.Collections.Generic;
using System.IO;

namespace CydaRia.Base.Configuration
{
    /// <summary>
    /// An ini file: [SECTION] headers, each followed by its "key=value" lines. Lines are read
    /// as by <see cref="KeyValueFile"/>: blank and comment lines are skipped and a line is split
    /// at its first '='. Values before the first header belong to no section and are dropped.
    /// </summary>
    public class IniFile
    {
        private IniFile(List<IniSection> sections)
        {
            Sections = sections;
        }

        /// <summary>The sections in file order.</summary>
        public IList<IniSection> Sections { get; }

        public static IniFile Load(string path)
        {
            var sections = new List<IniSection>();
            IniSection current = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    current = new IniSection(text.Substring(1, text.Length - 2).Trim());
                    sections.Add(current);
                    continue;
                }

                string key;
                string value;
                if (current != null && KeyValueFile.TrySplit(text, out key, out value))
                {
                    current.Values[key] = value;
                }
            }
            return new IniFile(sections);
        }

        /// <summary>The first section of that name, without regard to case; null when there is
        /// none.</summary>
        public IniSection Get(string section)
        {
            foreach (IniSection s in Sections)
            {
                if (string.Equals(s.Name, section, StringComparison.OrdinalIgnoreCase)) return s;
            }
            return null;
        }
    }
}
