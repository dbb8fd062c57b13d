/*
 * Reads the key-value pairs of VTexts.ini from the configs folder once, when constructed, and
 * serves them through ITextProvider.
 */
using System.Collections.Generic;
using System.IO;
using CydaRia.Base;
using CydaRia.Base.Configuration;
using Library;

namespace CydaRia.Vertical
{
    /// <summary>The part's texts, from Configs/VTexts.ini; an unknown id gives the id itself.</summary>
    public class VTexts : ITextProvider
    {
        private readonly Dictionary<string, string> _texts;

        public VTexts()
        {
            string path = Path.Combine(CydaRia_App.ConfigsPath, "VTexts.ini");
            // Without the file the table stays empty and nothing is thrown, so every id comes back
            // unchanged.
            _texts = File.Exists(path) ? KeyValueFile.Load(path) : new Dictionary<string, string>();
        }

        public string get(string id)
        {
            return _texts.TryGetValue(id, out string text) ? text : id;
        }
    }
}
