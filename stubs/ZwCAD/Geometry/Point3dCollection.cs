using System.Collections;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>An ordered, growable list of points.</summary>
    public class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> _points = new List<Point3d>();

        public int Count
        {
            get { return _points.Count; }
        }

        public Point3d this[int index]
        {
            get { return _points[index]; }
            set { _points[index] = value; }
        }

        /// <summary>Appends the point and returns its index.</summary>
        public int Add(Point3d value)
        {
            _points.Add(value);
            return _points.Count - 1;
        }

        public IEnumerator<Point3d> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
