/*
 * Draws the chart's outer frame: short tick marks along the left and bottom edges, with a numeric
 * label on every fourth tick. RenderVisuals decides whether a frame is shown and which visuals
 * take part. It then queues RenderFrameTicks and a rebuild of Visuals on the dispatcher at Loaded
 * priority, in that order, so the visuals are filled before they are attached. Tick positions come
 * from the spacing, scale, zoom, offset and start point held by the GridLinesPanel base. When the
 * chart enables blurred text backgrounds, each label is also drawn onto a separate blurred visual
 * that lies under the sharp labels.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    class FramePanel : GridLinesPanel
    {
        #region Fields

        /// <summary>
        /// Frame pen for the ticks; the black default lasts only until OnLoaded replaces it with
        /// one built from the chart's frame brush.
        /// </summary>
        protected Pen _framePen = new Pen(Brushes.Black, 1);
        /// <summary>
        /// Holds the tick lines; RenderFrameTicks reopens it on each render, which replaces its
        /// previous content.
        /// </summary>
        private DrawingVisual _frameTicksVisual = new DrawingVisual();
        /// <summary>
        /// Holds the sharp labels drawn in the frame brush; it is added last, so it lies above the
        /// blurred layer.
        /// </summary>
        private DrawingVisual _frameLabelsVisual = new DrawingVisual();
        /// <summary>
        /// Holds the white label copies that get blurred; it is drawn into only when the chart
        /// enables blurred text backgrounds.
        /// </summary>
        private DrawingVisual _labelsBkVisual = new DrawingVisual();

        #endregion

        public FramePanel()
            : base()
        {
            // The blur is set once on the whole visual, so everything later drawn into it comes
            // out blurred.
            _labelsBkVisual.Effect = BlurrEffect;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Chart is read here, after the base has loaded, so the pen follows the chart's frame
            // brush.
            _framePen = new Pen(Chart.OuterFrameBrush, 1);
            _framePen.Freeze(); // immutablize the object
        }

        /// <summary>
        /// The concrete panel class implements this logic
        /// </summary>
        protected override void RenderVisuals()
        {
            // Without a Chart there is no frame to draw, so the chart settings below are only
            // read once it is there.
            if (!IsVisible || Chart == null || Chart.ShowOuterFrame == ChartOuterFrame.None)
            {
                // Dropping the visuals removes any frame drawn earlier, so a hidden frame leaves
                // nothing behind.
                Visuals.Clear(); // The frame is hidden
                return;
            }

            // The blurred background layer is only used when enabled on the chart
            DrawingVisual labelsBkVisual = null;
            if (Chart.UseBlurredBackgroundForText)
            {
                // Otherwise it stays null, and RenderFrameTicks then skips the blurred copies.
                labelsBkVisual = _labelsBkVisual;
            }

            // Both delegates go to the dispatcher at the same priority, so they run in the order
            // queued: the visuals are drawn first and only then put into Visuals.
            Dispatcher.BeginInvoke(new Action<DrawingVisual, DrawingVisual, DrawingVisual>(RenderFrameTicks),
                         System.Windows.Threading.DispatcherPriority.Loaded, _frameTicksVisual, _frameLabelsVisual, labelsBkVisual);

            Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
            {
                // Visuals is rebuilt from scratch on each render, and the add order sets the
                // stacking: ticks at the bottom, then the blurred copies, then the sharp labels on
                // top.
                Visuals.Clear();
                Visuals.Add(_frameTicksVisual);
                Visuals.Add(labelsBkVisual);
                Visuals.Add(_frameLabelsVisual);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void RenderFrameTicks(DrawingVisual ticksVisual, DrawingVisual labelsVisual, DrawingVisual labelsBkVisual)
        {

            // Declared outside the using blocks because it is opened only on demand, so it has to
            // be closed by hand on each exit path.
            DrawingContext labelsBkDrawingContext = null;
            using (DrawingContext ticksDrawingContext = ticksVisual.RenderOpen())
            using (DrawingContext labelsDrawingContext = labelsVisual.RenderOpen())
            {
                // Clip the drawing to the extent of the panel
                double localWidth = this.ActualWidth;
                double localHeight = this.ActualHeight;

                // Only the labels on the blurred background
                if (labelsBkVisual != null)
                {
                    labelsBkDrawingContext = labelsBkVisual.RenderOpen();
                    // Each context gets its own clip to the panel's current size, so ticks and
                    // labels past the edges are cut off.
                    labelsBkDrawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, localWidth, localHeight)));
                }

                // The lines and the labels that sit over the blurred background
                ticksDrawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, localWidth, localHeight)));
                labelsDrawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, localWidth, localHeight)));

                // Phase of the first tick in a cycle of four; a label is drawn where the counter
                // hits a multiple of four. E.g. start 20, spacing 10: 20 / 10 % 4 = 2, so ticks 0
                // and 1 are skipped and tick 2, value 40, is labelled, then 80.
                int labelPhase = (int)(Math.Abs(_startPoint.Y) / _currentSpacing.Y % 4);

                if (_startPoint.Y < 0.0)
                {
                    // For a negative start the phase counts back from four. E.g. start -20,
                    // spacing 10: 4 - 2 = 2, so tick 2, value 0, gets the first label, then 40.
                    labelPhase = (int)(4.0d - (Math.Abs(_startPoint.Y) / _currentSpacing.Y % 4));
                }

                // NaN marks that the first tick's screen position is yet to be computed; each
                // later tick only adds one step.
                double dblDataPos = double.NaN;

                // Spacing that is NaN, infinite, zero or negative would leave the loops below
                // without a usable step, so nothing is drawn. The using blocks dispose the two
                // main contexts, and the optional one is closed here.
                if (double.IsNaN(_currentSpacing.X) || double.IsNaN(_currentSpacing.Y) ||
                    double.IsInfinity(_currentSpacing.X) || double.IsInfinity(_currentSpacing.Y) ||
                    _currentSpacing.X < Double.Epsilon || _currentSpacing.Y < Double.Epsilon)
                {
                    if (null != labelsBkDrawingContext)
                    {
                        labelsBkDrawingContext.Close();
                    }
                    return;
                }

                // Y-axis
                if ((Chart.ShowOuterFrame & ChartOuterFrame.Left) == ChartOuterFrame.Left)
                {
                    // Walks in data units from 0 past the panel height converted to data (height *
                    // scale / zoom) plus one extra step, so the last partial interval still gets a
                    // tick.
                    for (double dblYPos = 0d; dblYPos <= localHeight * _currentScale.Y / _currentZoom.Y + _currentSpacing.Y; dblYPos += _currentSpacing.Y)
                    {
                        if (double.IsNaN(dblDataPos))
                        {
                            // First tick only: the data position and start point become a pixel
                            // distance from the bottom edge, with the panel offset taken off.
                            dblDataPos = ((dblYPos * _currentZoom.Y) - (_currentOffset.Y * _currentScale.Y)) / _currentScale.Y + _startPoint.Y * _currentZoom.Y / _currentScale.Y;
                        }
                        else
                        {
                            // Each later tick adds one step in pixels, spacing * zoom / scale;
                            // e.g. spacing 10, zoom 2, scale 1 gives 20 pixels.
                            dblDataPos += _currentSpacing.Y * _currentZoom.Y / _currentScale.Y;
                        }

                        // Screen y grows downward, so the distance is taken from localHeight; the
                        // tick is 4 pixels long from the left edge.
                        ticksDrawingContext.DrawLine(_framePen, new Point(4, localHeight - dblDataPos), new Point(0, localHeight - dblDataPos));

                        // The post-increment tests the current phase and then advances it, so one
                        // tick in each run of four gets a label.
                        if (labelPhase++ % 4 <= 0)
                        {
                            // The label shows the data value, the loop position plus the start
                            // point; it starts out white for the blurred copies.
                            FormattedText formattedText = new FormattedText((dblYPos + _startPoint.Y).ToString(),
                                                                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                                            System.Windows.FlowDirection.LeftToRight,
                                                                            new System.Windows.Media.Typeface("Verdana"),
                                                                            9,
                                                                            Brushes.White);

                            if (labelsBkDrawingContext != null)
                            {
                                int haloPasses = 5;

                                // Five copies of the white text are stacked at the label's spot on
                                // the blurred layer.
                                while (haloPasses-- > 0)
                                {
                                    labelsBkDrawingContext.DrawText(formattedText, new Point(5, localHeight - dblDataPos));
                                }
                            }

                            // The brush changes only after the blurred copies are drawn, so the
                            // halo stays white and the sharp label takes the frame brush.
                            formattedText.SetForegroundBrush(Chart.OuterFrameBrush);
                            labelsDrawingContext.DrawText(formattedText, new Point(5, localHeight - dblDataPos));
                        }
                    }
                }

                // X-Axis
                labelPhase = (int)(Math.Abs(_startPoint.X) / _currentSpacing.X % 4);

                // The X axis phase follows the same rule as the Y axis, using the X start point
                // and spacing.
                if (_startPoint.X < 0.0)
                {
                    labelPhase = (int)(4.0d - (Math.Abs(_startPoint.X) / _currentSpacing.X % 4));
                }

                // Reset so that the first X tick computes its position afresh instead of going on
                // from the Y sequence.
                dblDataPos = double.NaN;

                if ((Chart.ShowOuterFrame & ChartOuterFrame.Bottom) == ChartOuterFrame.Bottom)
                {
                    // Same walk as for the Y axis, over the panel width converted to data units.
                    for (double dblXPos = 0d; dblXPos <= localWidth * _currentScale.X / _currentZoom.X + _currentSpacing.X; dblXPos += _currentSpacing.X)
                    {
                        if (double.IsNaN(dblDataPos))
                        {
                            dblDataPos = ((dblXPos * _currentZoom.X) - (_currentOffset.X * _currentScale.X)) / _currentScale.X + _startPoint.X * _currentZoom.X / _currentScale.X;
                        }
                        else
                        {
                            dblDataPos += _currentSpacing.X * _currentZoom.X / _currentScale.X;
                        }

                        // X ticks need no flip, because dblDataPos is measured from the left edge;
                        // each tick rises 4 pixels from the bottom.
                        ticksDrawingContext.DrawLine(_framePen, new Point(dblDataPos, localHeight - 4), new Point(dblDataPos, localHeight));

                        if (labelPhase++ % 4 <= 0)
                        {
                            FormattedText formattedText = new FormattedText((dblXPos + _startPoint.X).ToString(),
                                                                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                                            System.Windows.FlowDirection.LeftToRight,
                                                                            new System.Windows.Media.Typeface("Verdana"),
                                                                            9,
                                                                            Brushes.White);
                            if (labelsBkDrawingContext != null)
                            {
                                int haloPasses = 5;

                                while (haloPasses-- > 0)
                                {
                                    // Labels sit 15 pixels above the bottom edge, just above the
                                    // ticks.
                                    labelsBkDrawingContext.DrawText(formattedText, new Point(dblDataPos, localHeight - 15));
                                }
                            }

                            formattedText.SetForegroundBrush(Chart.OuterFrameBrush);
                            labelsDrawingContext.DrawText(formattedText, new Point(dblDataPos, localHeight - 15));
                        }
                    }
                }

                // Close both rendering contextes off
                ticksDrawingContext.Pop();
                // Each Pop removes the clip pushed earlier on that context; the using blocks then
                // close the tick and label contexts.
                labelsDrawingContext.Pop();
                if (null != labelsBkDrawingContext)
                {
                    labelsBkDrawingContext.Pop();
                    labelsBkDrawingContext.Close();
                }
            }
        }
    }
}
