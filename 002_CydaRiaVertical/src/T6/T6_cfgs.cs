using System;
using System.IO;
using CydaRia.Base;

namespace CydaRia.Vertical.T6
{
    public struct T6_cfg
    {
        public double szerokosc;
        public double zaokraglenie;
        public double odsuniecie;
    }

    class T6_cfgs
    {
        /// <summary>
        /// Returns the values from the first line of T-6.ini whose first field equals the group,
        /// such as [MainRoad]; when no line matches, all three values are zero, so the line has no
        /// width and no fillet or offset is done.
        /// </summary>
        public static T6_cfg Get(string group)
        {
            foreach (string line in wczytajPlik())
            {
                string[] tab = line.Split(',');
                if (tab[0] == group)
                    return new T6_cfg { szerokosc = double.Parse(tab[1]), zaokraglenie = double.Parse(tab[2]), odsuniecie = double.Parse(tab[3]) };
            }
            return new T6_cfg();
        }

        private static string[] wczytajPlik()
        {
           return System.IO.File.ReadAllLines(CydaRia_App.ConfigsPath + "\\T-6.ini");

        }
    }
}
