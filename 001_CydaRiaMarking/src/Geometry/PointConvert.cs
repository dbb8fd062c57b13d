/*
 * Extension methods copy X, Y and Z between ZwCAD's Point3d and the Library Point type, in both
 * directions.
 */
using Library;
using ZwSoft.ZwCAD.Geometry;

namespace CydaRia.Marking.Geometry
{
    public static class PointConvert
    {
        public static Point ToLib(this Point3d p)
        {
            return new Point(p.X, p.Y, p.Z);
        }

        public static Point3d ToCad(this Point p)
        {
            return new Point3d(p.X, p.Y, p.Z);
        }
    }
}
