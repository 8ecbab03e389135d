using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
	public partial class DataSeries
	{
		/// <summary>
		/// Draws the line through _points, which TransformDataPoints has put in pixels, in the
		/// dashes of StrokePattern and filled with Fill, and the symbol at each point.
		/// </summary>
		private void RenderVisualForCrossSection(Chart chart)
		{
			using (DrawingContext dc = _visual.RenderOpen())
			{
				if (_points.Count == 0)
					return;

				Pen pen = _strokePen.Clone();
				pen.DashStyle = DashStyleOf(StrokePattern);
				pen.Freeze();
				PathFigure figure = new PathFigure(_points[0], new[] { new PolyLineSegment(_points.Skip(1).Select(p => p.Point), true) }, false);
				dc.DrawGeometry(Fill, pen, new PathGeometry(new[] { figure }));

				if (Symbol == SymbolType.None)
					return;

				Geometry symbolGeometry = _symbol.RenderItem(false);
				foreach (PointWithData point in _points)
				{
					dc.PushTransform(new TranslateTransform(point.X, point.Y));
					dc.DrawGeometry(_symbol.Fill, _symbolStrokePen, symbolGeometry);
					dc.Pop();
				}
			}
		}

		/// <summary>
		/// Draws each segment in green where its first point is visible, in red where it is not,
		/// and transparent where the point carries no visibility.
		/// </summary>
		private void RenderVisualForLineOfSight(Chart chart)
		{
			using (DrawingContext dc = _visual.RenderOpen())
			{
				for (int i = 0; i < _points.Count - 1; i++)
				{
					bool? isVisible = _points[i].IsVisible;
					Pen pen = isVisible == null ? transparentpen : (isVisible.Value ? greenpen : redpen);
					dc.DrawGeometry(null, pen, GetSingleSegmentGeometry(i));
				}
			}
		}

		private static DashStyle DashStyleOf(LinePattern pattern)
		{
			switch (pattern)
			{
				case LinePattern.Dash:
					return DashStyles.Dash;
				case LinePattern.Dot:
					return DashStyles.Dot;
				case LinePattern.DashDot:
					return DashStyles.DashDot;
				default:
					return DashStyles.Solid;
			}
		}
	}
}
