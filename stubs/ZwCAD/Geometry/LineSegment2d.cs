namespace ZwSoft.ZwCAD.Geometry
{
    /// <summary>A bounded straight segment in the plane.</summary>
    public class LineSegment2d
    {
        public LineSegment2d(Point2d startPoint, Point2d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point2d StartPoint { get; }

        public Point2d EndPoint { get; }

        public double Length
        {
            get
            {
                double dx = EndPoint.X - StartPoint.X;
                double dy = EndPoint.Y - StartPoint.Y;
                return System.Math.Sqrt(dx * dx + dy * dy);
            }
        }
    }
}
