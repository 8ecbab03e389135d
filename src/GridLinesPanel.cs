using System;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// Works out the ticks of both axes from the chart's Scale, Zoom and Offset, and draws the
    /// grid lines and the axes. FramePanel and MarkerPanel draw with the same ticks.
    /// </summary>
    internal class GridLinesPanel : ChartPanel
    {
        #region Fields

        protected Point _currentScale = new Point(1, 1);
        protected Point _currentZoom = new Point(1, 1);
        protected Point _currentOffset = new Point(0, 0);
        /// <summary>
        /// Data units between two ticks; every fourth tick is labelled.
        /// </summary>
        protected Point _currentSpacing = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Data value of the first tick at or below the left and bottom edges of the panel.
        /// </summary>
        protected Point _startPoint = new Point(0, 0);

        private DrawingVisual _gridVisual = new DrawingVisual();

        #endregion

        public override void Invalidate(string propertyName)
        {
            _currentScale = Chart.Scale;
            _currentZoom = Chart.Zoom;
            _currentOffset = Chart.Offset;

            // Pixels from the left = X * Zoom / Scale - Offset.X, so the panel spans the data
            // from Offset.X * Scale / Zoom over ActualWidth * Scale / Zoom; likewise up from the
            // bottom for Y.
            _currentSpacing = new Point(
                TickSpacing(Chart.SpacingX, ActualWidth * _currentScale.X / _currentZoom.X, Chart.DesiredTicksCountX),
                TickSpacing(Chart.SpacingY, ActualHeight * _currentScale.Y / _currentZoom.Y, Chart.DesiredTicksCountY));
            _startPoint = new Point(
                Math.Floor(_currentOffset.X * _currentScale.X / _currentZoom.X / _currentSpacing.X) * _currentSpacing.X,
                Math.Floor(_currentOffset.Y * _currentScale.Y / _currentZoom.Y / _currentSpacing.Y) * _currentSpacing.Y);

            base.Invalidate(propertyName);
        }

        /// <summary>
        /// A spacing set on the chart is the distance between labels, so the tick step is a
        /// quarter of it. Otherwise the step is 1, 2 or 5 times a power of ten that puts about
        /// desiredTicks ticks across the range: 1000 units and 20 ticks give 50.
        /// </summary>
        private static double TickSpacing(double labelSpacing, double range, int desiredTicks)
        {
            if (labelSpacing > 0)
            {
                return labelSpacing / 4;
            }

            double rawStep = range / desiredTicks;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
            double fraction = rawStep / magnitude;
            double step = fraction < 1.5 ? 1 : (fraction < 3.5 ? 2 : (fraction < 7.5 ? 5 : 10));
            return step * magnitude;
        }

        protected override void RenderVisuals()
        {
            if (Visuals.Count == 0)
            {
                Visuals.Add(_gridVisual);
            }

            using (DrawingContext dc = _gridVisual.RenderOpen())
            {
                // Pixels between two ticks. There are none to draw before the panel has a size
                // and the chart a range: the step is then 0, infinite or NaN.
                double stepX = _currentSpacing.X * _currentZoom.X / _currentScale.X;
                double stepY = _currentSpacing.Y * _currentZoom.Y / _currentScale.Y;
                if (!(stepX > 0) || !(stepY > 0) || double.IsInfinity(stepX) || double.IsInfinity(stepY))
                {
                    return;
                }

                double width = ActualWidth;
                double height = ActualHeight;
                Pen majorPen = new Pen(Chart.MajorGridLineBrush, 1);
                Pen minorPen = new Pen(Chart.MinorGridLineBrush, 1);
                majorPen.Freeze();
                minorPen.Freeze();

                dc.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));

                // Ticks are counted from data value 0, so the multiples of four steps, which
                // FramePanel labels, get the major brush.
                if (Chart.ShowVerticalGridLines)
                {
                    for (long tick = (long)Math.Round(_startPoint.X / _currentSpacing.X); ; tick++)
                    {
                        double x = tick * stepX - _currentOffset.X;
                        if (x > width)
                        {
                            break;
                        }
                        dc.DrawLine(tick % 4 == 0 ? majorPen : minorPen, new Point(x, 0), new Point(x, height));
                    }
                }

                if (Chart.ShowHorizontalGridLines)
                {
                    for (long tick = (long)Math.Round(_startPoint.Y / _currentSpacing.Y); ; tick++)
                    {
                        double y = height - (tick * stepY - _currentOffset.Y);
                        if (y < 0)
                        {
                            break;
                        }
                        dc.DrawLine(tick % 4 == 0 ? majorPen : minorPen, new Point(0, y), new Point(width, y));
                    }
                }

                Pen axisPen = new Pen(Chart.AxisBrush, 1);
                axisPen.Freeze();

                // The X axis is the line of data y = 0, and the Y axis the line of data x = 0.
                if (Chart.ShowXAxis)
                {
                    dc.DrawLine(axisPen, new Point(0, height + _currentOffset.Y), new Point(width, height + _currentOffset.Y));
                }

                if (Chart.ShowYAxis)
                {
                    dc.DrawLine(axisPen, new Point(-_currentOffset.X, 0), new Point(-_currentOffset.X, height));
                }

                dc.Pop();
            }
        }
    }
}
