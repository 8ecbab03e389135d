using System.Linq;
using System.Windows;
using Xunit;

namespace TeltaTro.RasterEngine.UI.ChartControl.Tests
{
    public class KdTreeTests
    {
        private static Point2D P(double x, double y)
        {
            return new Point2D(new Point(x, y));
        }

        private static KdTree TreeOf(params Point2D[] points)
        {
            // The bounds cover every generated point and query, which stay within ±60.
            KdTree tree = new KdTree { BoundingRect = new AxisAlignedRect(-1000, -1000, 1000, 1000) };
            foreach (Point2D point in points)
            {
                tree.Insert(point);
            }
            return tree;
        }

        [Fact]
        public void NearestIsTheClosestOfAllThePoints()
        {
            // (5,0) ties with (5,5) on the root's split axis; (6,0) lies on the other side of it.
            Point2D nearest = TreeOf(P(5, 5), P(4, 100), P(6, 0)).Nearest(P(5, 0));
            Assert.Equal(6, nearest.X);
            Assert.Equal(0, nearest.Y);

            // Coordinates span -50..50 and -48..48; pairs repeat only every 9797 indices, so all
            // 200 points differ.
            Point2D[] points = Enumerable.Range(0, 200)
                .Select(i => P((i * 37) % 101 - 50, (i * 53) % 97 - 48))
                .ToArray();
            KdTree tree = TreeOf(points);

            // The query grid reaches past the points so some queries fall outside them.
            for (int x = -60; x <= 60; x += 7)
            {
                for (int y = -60; y <= 60; y += 5)
                {
                    Point2D query = P(x, y);
                    double best = points.Min(p => p.DistanceSquaredTo(query));

                    // Distances are compared, not points, because equally close points may tie.
                    Assert.Equal(best, tree.Nearest(query).DistanceSquaredTo(query));
                }
            }
        }

        [Fact]
        public void ContainsOnlyWhenBothCoordinatesMatch()
        {
            KdTree tree = TreeOf(P(5, 5), P(5, 7), P(2, 9));

            Assert.True(tree.Contains(P(5, 7)));
            Assert.True(tree.Contains(P(2, 9)));
            // (5,6) shares x with stored points, and (9,5) shares y with (5,5).
            Assert.False(tree.Contains(P(5, 6)));
            Assert.False(tree.Contains(P(9, 5)));
        }

        [Fact]
        public void RangeReturnsThePointsInTheRectangleWithItsEdges()
        {
            // (11,5) and (5,-1) lie just outside the rectangle, and the rest lie on its corners or
            // inside.
            KdTree tree = TreeOf(P(0, 0), P(10, 10), P(5, 5), P(11, 5), P(5, -1));

            // Sorting makes the check independent of the order Range returns points in.
            Point2D[] found = tree.Range(new AxisAlignedRect(0, 0, 10, 10)).OrderBy(p => p.X).ToArray();

            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, found.Select(p => p.X));
            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, found.Select(p => p.Y));
        }

        [Fact]
        public void CountSkipsADuplicateButNotAPointThatSharesOneCoordinate()
        {
            KdTree tree = TreeOf(P(1, 1), P(1, 2), P(1, 1), P(3, 1));

            Assert.Equal(3, tree.Count);
            Assert.False(tree.IsEmpty);
        }

        [Fact]
        public void AnEmptyTreeHasNoNearestPointAndFindsNothing()
        {
            KdTree tree = TreeOf();

            Assert.True(tree.IsEmpty);
            Assert.Equal(0, tree.Count);
            Assert.Null(tree.Nearest(P(0, 0)));
            Assert.False(tree.Contains(P(0, 0)));
            Assert.Empty(tree.Range(new AxisAlignedRect(-10, -10, 10, 10)));
        }
    }
}
