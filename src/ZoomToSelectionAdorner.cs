using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// Draws the rectangle that the user drags in ZoomToSelection mode and hands it over on
    /// release. The chart forwards its left button and move events here with RaiseEvent.
    /// </summary>
    internal class ZoomToSelectionAdorner : Adorner
    {
        private static readonly Brush selectionFill = new SolidColorBrush(Color.FromArgb(48, 0, 120, 215));
        private static readonly Pen selectionPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 120, 215)), 1);

        private readonly Action<Rect> zoomToRectangle;
        private readonly Func<Size> chartBounds;
        private Point? startPoint;
        private Rect selection = Rect.Empty;

        static ZoomToSelectionAdorner()
        {
            selectionFill.Freeze();
            selectionPen.Freeze();
        }

        public ZoomToSelectionAdorner(Chart chart, Action<Rect> zoomToRectangle, Func<Size> chartBounds)
            : base(chart)
        {
            this.zoomToRectangle = zoomToRectangle;
            this.chartBounds = chartBounds;
            // The chart, not the adorner, takes the mouse; it hands the events on.
            IsHitTestVisible = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            startPoint = PointWithinChart(e);
            selection = Rect.Empty;
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (startPoint.HasValue && e.LeftButton == MouseButtonState.Pressed)
            {
                selection = new Rect(startPoint.Value, PointWithinChart(e));
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!startPoint.HasValue)
            {
                return;
            }

            Rect rectangle = new Rect(startPoint.Value, PointWithinChart(e));
            startPoint = null;
            selection = Rect.Empty;
            InvalidateVisual();

            // A click without a drag has no area to zoom to.
            if (rectangle.Width > 0 && rectangle.Height > 0)
            {
                zoomToRectangle(rectangle);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!selection.IsEmpty)
            {
                drawingContext.DrawRectangle(selectionFill, selectionPen, selection);
            }
        }

        /// <summary>
        /// The mouse position over the chart's data panel, kept within its size.
        /// </summary>
        private Point PointWithinChart(MouseEventArgs e)
        {
            Point point = e.GetPosition(AdornedElement);
            Size bounds = chartBounds();
            return new Point(Math.Max(0, Math.Min(point.X, bounds.Width)), Math.Max(0, Math.Min(point.Y, bounds.Height)));
        }
    }
}
