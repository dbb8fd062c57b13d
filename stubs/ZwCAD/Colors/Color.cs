// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: colours and transparency.
using System;

namespace ZwSoft.ZwCAD.Colors
{
    [Serializable]
    public class Color
    {
        private Color(string name)
        {
            ColorNameForDisplay = name;
        }

        public static Color ByLayer { get; } = new Color("BYLAYER");
        public string ColorNameForDisplay { get; }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(red + "," + green + "," + blue);
        }

        public override string ToString() { return ColorNameForDisplay; }
    }

    [Serializable]
    public struct Transparency
    {
    }
}
