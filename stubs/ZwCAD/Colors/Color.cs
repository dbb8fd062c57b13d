// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: colours and transparency.
using System;

namespace ZwSoft.ZwCAD.Colors
{
    [Serializable]
    public class Color
    {
        private Color(string name, byte red, byte green, byte blue)
        {
            ColorNameForDisplay = name;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public static Color ByLayer { get; } = new Color("BYLAYER", 0, 0, 0);
        public string ColorNameForDisplay { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(red + "," + green + "," + blue, red, green, blue);
        }

        public override string ToString() { return ColorNameForDisplay; }
    }

    [Serializable]
    public struct Transparency
    {
        public Transparency(byte alpha) { Alpha = alpha; }
        public byte Alpha { get; }
    }
}
