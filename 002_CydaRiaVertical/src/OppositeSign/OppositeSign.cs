using System;
using System.Collections.Generic;
using System.IO;
using CydaRia.Base;

namespace CydaRia.Vertical.OppositeSign
{
    /// <summary>
    /// Holds the sign-name pairs from Alteregos.ini; entries at the same index in both lists are
    /// opposites of each other.
    /// </summary>
    class OppositeSign
    {
        internal List<string> original;
        internal List<string> alter;

        public void InitiateList()
        {
            original = new List<string>();
            alter = new List<string>();

            foreach (string line in wczytajPlik())
            {
                // Each line must hold at least two comma-separated names, or the indexer throws
                // and the command fails.
                string[] tab = line.Split(',');
                original.Add(tab[0]);
                alter.Add(tab[1]);
            }
        }

        private string[] wczytajPlik()
        {
            return System.IO.File.ReadAllLines(CydaRia_App.ConfigsPath + "\\Alteregos.ini");

        }

    }
}
