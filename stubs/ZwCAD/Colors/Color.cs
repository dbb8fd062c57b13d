// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: colours and transparency.
using System;

namespace ZwSoft.ZwCAD.Colors
{
    [Serializable]
    public class Color
    {
        private readonly byte _red, _green, _blue;

        private Color(byte red, byte green, byte blue)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(red, green, blue);
        }
    }

    [Serializable]
    public struct Transparency
    {
    }
}
