using System.Collections.Generic;
using System.Windows;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// An immutable point of the KdTree, with comparers by X and by Y for its split axes.
    /// </summary>
    public class Point2D
    {
        public static readonly IComparer<Point2D> X_ORDER = Comparer<Point2D>.Create((a, b) => a.X.CompareTo(b.X));

        public static readonly IComparer<Point2D> Y_ORDER = Comparer<Point2D>.Create((a, b) => a.Y.CompareTo(b.Y));

        public Point2D(Point point)
        {
            X = point.X;
            Y = point.Y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double DistanceSquaredTo(Point2D that)
        {
            double dx = X - that.X;
            double dy = Y - that.Y;
            return dx * dx + dy * dy;
        }
    }

    /// <summary>
    /// An immutable rectangle whose edges are parallel to the axes; its edges belong to it.
    /// </summary>
    public class AxisAlignedRect
    {
        public AxisAlignedRect(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; private set; }

        public double YMin { get; private set; }

        public double XMax { get; private set; }

        public double YMax { get; private set; }

        public bool Contains(Point2D p)
        {
            return p.X >= XMin && p.X <= XMax && p.Y >= YMin && p.Y <= YMax;
        }

        /// <summary>
        /// Squared distance from the point to the nearest point of the rectangle, 0 inside it.
        /// </summary>
        public double DistanceSquaredTo(Point2D p)
        {
            double dx = p.X < XMin ? XMin - p.X : (p.X > XMax ? p.X - XMax : 0.0);
            double dy = p.Y < YMin ? YMin - p.Y : (p.Y > YMax ? p.Y - YMax : 0.0);
            return dx * dx + dy * dy;
        }
    }
}
