// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: what a jig draws is
// recorded, not rendered.
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.GraphicsInterface
{
    [Serializable]
    public class Drawable : Runtime.RXObject
    {
    }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        /// <summary>Copies of what was drawn, in order: entities and point lists.</summary>
        public List<object> Drawn { get; } = new List<object>();

        public bool Draw(Drawable value)
        {
            Drawn.Add(value is DatabaseServices.DBObject obj ? obj.Clone() : value);
            return true;
        }

        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker)
        {
            var copy = new List<Point3d>();
            foreach (Point3d point in points)
            {
                copy.Add(point);
            }
            Drawn.Add(copy);
            return true;
        }
    }
}
