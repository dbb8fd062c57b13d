using System.IO;
using CydaRia.Base;

namespace CydaRia.Marking.Settings
{
    /// <summary>
    /// Every path is rebuilt from CydaRia_App on each access, so it follows any change there.
    /// </summary>
    public static class MarkingPaths
    {
        public static string Root => CydaRia_App.Path;
        public static string Configuration => CydaRia_App.ConfigsPath;
        /// <summary>The templates folder, the source of the description
        /// blocks, linetype previews and leader styles.</summary>
        public static string Templates => CydaRia_App.TemplatesPath;
        /// <summary>The linetype file, kept at the root.</summary>
        public static string LinFile => System.IO.Path.Combine(Root, "CydaRia.lin");
        /// <summary>
        /// The folder the description blocks are read from.
        /// </summary>
        public static string Descriptions => System.IO.Path.Combine(Templates, "Description");
        /// <summary>The folder of the linetype previews.</summary>
        public static string LinetypePreviews => System.IO.Path.Combine(Templates, "Linetypes");
        /// <summary>The drawing that holds the leader styles.</summary>
        public static string LeaderStyles => System.IO.Path.Combine(Templates, "LeadersStyles", "CydaRia.dwg");

        /// <summary>
        /// Path.Combine returns a rooted name unchanged, so an absolute path bypasses the
        /// configuration folder.
        /// </summary>
        public static string ConfigFile(string name) => System.IO.Path.Combine(Configuration, name);
    }
}
