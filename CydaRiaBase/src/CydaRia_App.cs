namespace CydaRia.Base
{
    /// <summary>
    /// The folders the CydaRia plug-ins read their files from.
    /// </summary>
    public static class CydaRia_App
    {
        /// <summary>
        /// The installation folder; by default the folder of the CydaRia.Base assembly.
        /// </summary>
        public static string Path { get; set; } =
            System.IO.Path.GetDirectoryName(typeof(CydaRia_App).Assembly.Location);

        /// <summary>The configuration files: Path\Configs.</summary>
        public static string ConfigsPath
        {
            get { return System.IO.Path.Combine(Path, "Configs"); }
        }

        /// <summary>The template drawings: Path\Templates.</summary>
        public static string TemplatesPath
        {
            get { return System.IO.Path.Combine(Path, "Templates"); }
        }
    }
}
