using System.Windows;
using Xunit;

namespace TeltaTro.RasterEngine.UI.ChartControl.Tests
{
    public class PointWithDataTests
    {
        [Fact]
        public void OnlyPointsGivenAVisibilityCarryOne()
        {
            // A series whose first point carries a visibility is drawn as a line of sight.
            ReadOnlyPointCollection points = new ReadOnlyPointCollection(new[] { new Point(0, 1), new Point(2, 3) });

            Assert.All(points, point => Assert.Null(point.IsVisible));
            Assert.Null(new PointWithData(new Point(1, 2), "data").IsVisible);
            Assert.False(new PointWithData(1, 2, null, false).IsVisible);
        }
    }
}
