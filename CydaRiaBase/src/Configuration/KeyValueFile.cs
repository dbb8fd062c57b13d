using System;
using System.Collections.Generic;
using System.IO;

namespace CydaRia.Base.Configuration
{
    /// <summary>
    /// "key=value" lines, from a file or from a drawing's XData.
    /// </summary>
    public static class KeyValueFile
    {
        public static Dictionary<string, string> Load(string path)
        {
            return Parse(File.ReadAllLines(path));
        }

        /// <summary>
        /// The values of "key=value" lines, keys without regard to case. A line is split at its
        /// first '=' and both sides are trimmed, so "A = x=y" gives A = "x=y". Blank lines,
        /// comment lines (starting with ';' or '#') and lines without '=' are skipped. Where a
        /// key comes twice, the later line wins.
        /// </summary>
        public static Dictionary<string, string> Parse(IEnumerable<string> lines)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines)
            {
                string key;
                string value;
                if (TrySplit(line, out key, out value))
                {
                    values[key] = value;
                }
            }
            return values;
        }

        /// <summary>
        /// True when the line carries a value, with its trimmed key and value.
        /// </summary>
        internal static bool TrySplit(string line, out string key, out string value)
        {
            key = null;
            value = null;
            string text = line.Trim();
            if (IsBlankOrComment(text)) return false;

            int equals = text.IndexOf('=');
            if (equals < 0) return false;
            key = text.Substring(0, equals).Trim();
            value = text.Substring(equals + 1).Trim();
            return key.Length > 0;
        }

        /// <summary>True for an empty (trimmed) line or one starting with ';' or '#'.</summary>
        internal static bool IsBlankOrComment(string text)
        {
            return text.Length == 0 || text[0] == ';' || text[0] == '#';
        }
    }
}
