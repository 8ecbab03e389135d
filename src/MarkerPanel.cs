/*
 * Draws a marker that follows the mouse over the chart: either dashed crosshair lines with the
 * data values at the cursor, or a popup box with both axis values, joined to the cursor by a line.
 * Once the panel has loaded, every preview mouse move on the chart calls MarkerVisuals. That
 * method checks visibility and the marking settings, creates the drawing visuals on demand, then
 * queues the chosen renderer and the attachment of the visuals on the dispatcher at Loaded
 * priority. markerVisualsInitialized is shared state that tells whether the visuals are already in
 * Visuals. RenderVisuals is empty here, so drawing happens only in answer to mouse moves.
 */
using TeltaTro.RasterEngine.UI.ChartControl.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    partial class MarkerPanel : GridLinesPanel
    {
        /// <summary>
        /// These visuals are created lazily on the first marker render and dropped again when
        /// marking or the marker style is disabled.
        /// </summary>
        private DrawingVisual markerShapeVisual;
        private DrawingVisual markerLabelsVisual;
        private DrawingVisual labelsBkVisual;
        /// <summary>
        /// True once the visuals have been added to Visuals; it is set only inside the queued
        /// delegate in MarkerVisuals and reset by CleanMarkerVisuals.
        /// </summary>
        private bool markerVisualsInitialized;

        /// <summary>
        /// Dashed pen for the crosshair lines; OnLoaded rebuilds it from the chart's marker brush.
        /// </summary>
        protected Pen _markerPen = new Pen(Brushes.Red, 1);
        /// <summary>
        /// Solid pen for the popup border and its leader line.
        /// </summary>
        protected Pen _markerPenSolid = new Pen(Brushes.Red, 1);

        public MarkerPanel()
            : base()
        {
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The pens are rebuilt once the chart is available, replacing the red defaults.
            _markerPen = new Pen(Chart.MarkerLineBrush, 1);
            _markerPen.DashStyle = new DashStyle();
            // Dash pattern in units of pen thickness: 4 on, 2 off.
            _markerPen.DashStyle.Dashes = new DoubleCollection() { 4, 2 };
            _markerPen.Freeze(); // immutablize the object

            _markerPenSolid = new Pen(Chart.MarkerLineBrush, 1);
            _markerPenSolid.Freeze(); // immutablize the object

            // The marker is redrawn on every mouse move over the chart. The handler is detached
            // first, so a panel that is loaded again draws once per move.
            Chart.PreviewMouseMove -= OnChartPreviewMouseMove;
            Chart.PreviewMouseMove += OnChartPreviewMouseMove;
        }

        private void OnChartPreviewMouseMove(object sender, MouseEventArgs args)
        {
            MarkerVisuals();
        }

        /// <summary>
        /// The concrete panel class implements this logic
        /// </summary>
        protected override void RenderVisuals()
        {

        }

        protected void MarkerVisuals()
        {

            // A marker is drawn only while the mouse is over the chart, this panel is visible and
            // marking is on.
            if (Chart.IsMouseOver && IsVisible && Chart.IsMarkingEnabled)
            {
                if (Chart.MarkerStyle == MarkerStyle.Disabled)
                {
                    // When the style is Disabled, the visuals are removed and made anew once
                    // another style is chosen.
                    CleanMarkerVisuals();
                    // Clearing Visuals removes the drawn marker at once; the flag reset by
                    // CleanMarkerVisuals makes a later style choice build new visuals.
                    Visuals.Clear();
                    return;
                }

                if (!markerVisualsInitialized)
                {
                    // New visuals are made while none are attached yet; the blurred layer is made
                    // only if the chart enables it.
                    CreateMarkerVisuals();
                }

                // The crosshair is used for every style except PopupMarker.
                Action markerRenderer = RenderCrossHairMarker;

                if (Chart.MarkerStyle == MarkerStyle.PopupMarker)
                {
                    markerRenderer = RenderPopupMarker;
                }

                // Renderer and attach step share a priority, so they run in the order queued: the
                // visuals already hold the drawing when they are first added.
                this.Dispatcher.BeginInvoke(markerRenderer, System.Windows.Threading.DispatcherPriority.Loaded);
                this.Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
                {
                    // Checked again inside the delegate, so the visuals are added once; later
                    // moves only redraw the visuals already attached.
                    if (!markerVisualsInitialized)
                    {
                        Visuals.Add(markerShapeVisual);

                        // The add order sets the stacking: shape at the bottom, blurred label
                        // copies in the middle, sharp labels on top.
                        Visuals.Add(labelsBkVisual);
                        Visuals.Add(markerLabelsVisual);

                        markerVisualsInitialized = true;
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            else
            {
                // When the mouse leaves or the panel is hidden while marking stays enabled,
                // nothing is removed, so the last marker stays drawn; only turning marking off
                // drops it.
                if (markerVisualsInitialized && !Chart.IsMarkingEnabled)
                {
                    CleanMarkerVisuals();
                    Visuals.Clear();
                }
            }
        }

        private void CreateMarkerVisuals()
        {
            markerShapeVisual = new DrawingVisual();
            markerLabelsVisual = new DrawingVisual();
            // Reset to null first, so a blurred layer from an earlier setting is not kept when the
            // chart has blurred backgrounds turned off.
            labelsBkVisual = null;
            if (Chart.UseBlurredBackgroundForText)
            {
                // The blur effect on the whole visual turns the text copies drawn into it into a
                // soft halo.
                labelsBkVisual = new DrawingVisual() { Effect = BlurrEffect };
            }
        }

        private void CleanMarkerVisuals()
        {
            // Dropping the references does not detach the visuals, so callers also clear Visuals.
            markerShapeVisual = null;
            markerLabelsVisual = null;
            labelsBkVisual = null;

            markerVisualsInitialized = false;
        }

        private void RenderPopupMarker()
        {
            // Without a marker point nothing is opened, so the visuals keep their last drawing.
            if (!Chart.MarkerPoint.HasValue)
            {
                return;
            }

            Point _position = Chart.MarkerPoint.Value;

            // RenderOpen replaces each visual's previous content, so every call redraws the whole
            // marker.
            DrawingContext shapeDrawingContext = markerShapeVisual.RenderOpen();
            DrawingContext labelsDrawingContext = markerLabelsVisual.RenderOpen();
            DrawingContext labelsBkDrawingContext = null;
            if (labelsBkVisual != null)
            {
                labelsBkDrawingContext = labelsBkVisual.RenderOpen();
            }

            // Screen y grows downward, so it is flipped against the panel height, shifted by the
            // offset and turned into data units by scale / zoom. E.g. height 400, y 100, offset 0,
            // scale 1, zoom 2: (400 - 100) * 1 / 2 = 150.
            double yValue = (Chart.ChartPanelHeight - _position.Y + _currentOffset.Y) * _currentScale.Y / _currentZoom.Y;
            // E.g. x 50, offset 10, scale 2, zoom 1: (50 + 10) * 2 / 1 = 120.
            double xValue = ((_position.X + _currentOffset.X) * _currentScale.X / _currentZoom.X);

            // create a FormattedText object
            FormattedText formattedText = new FormattedText(Chart.XAxisLabel + ": " + xValue +
                "\n" + Chart.YAxisLabel + ": " + FormatYValue(yValue.ToString()),

                                                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new System.Windows.Media.Typeface("Verdana"),
                                                            11,
                                                            Chart.MarkerBackground);

            // By default the box sits below and to the right of the cursor, and the leader line
            // starts at the box's top-left corner, the position plus 5.
            double x = _position.X;
            double y = _position.Y;

            double x1 = x + 5;
            double y1 = y + 5;

            // If there is room on the left, the box moves left of the cursor by the text width
            // plus 30, and the line starts at the box's right edge. E.g. width 80, x 200: x
            // becomes 90, the box spans 95 to 185, and the line runs from 185 to 200.
            if (x > (formattedText.Width + 30))
            {
                x -= (formattedText.Width + 30);
                x1 = _position.X - 15;
            }

            // The same choice is made vertically: the box goes above the cursor when the text
            // height plus 30 fits.
            if (y > (formattedText.Height + 30))
            {
                y -= (formattedText.Height + 30);
                y1 = _position.Y - 15;
            }

            // The halo copies are drawn in the background brush before the foreground brush is
            // set, so the sharp text stands out on them.
            if (labelsBkDrawingContext != null)
            {
                int haloPasses = 5;

                while (haloPasses-- > 0)
                {
                    labelsBkDrawingContext.DrawText(formattedText, new Point(x + 10, y + 10));
                }
            }

            formattedText.SetForegroundBrush(Chart.MarkerForeground);
            labelsDrawingContext.DrawText(formattedText, new Point(x + 10, y + 10));

            // Half opacity applies to both the box and the leader line, so the plot shows through
            // them.
            shapeDrawingContext.PushOpacity(0.5);
            // Just to distinguish from actual plot area
            shapeDrawingContext.DrawRoundedRectangle(Chart.MarkerBackground, _markerPenSolid, new Rect(x + 5, y + 5, formattedText.Width + 10, formattedText.Height + 10), 5, 5);

            // Draw the line
            shapeDrawingContext.DrawLine(_markerPenSolid, new Point(x1, y1), _position);

            //reset the opacity to avoid affecting annotation
            shapeDrawingContext.Pop();

            // The contexts are not in using blocks, so each one is closed here to commit its
            // drawing.
            shapeDrawingContext.Close();
            labelsDrawingContext.Close();
            if (labelsBkDrawingContext != null)
            {
                labelsBkDrawingContext.Close();
            }
        }

        private void RenderCrossHairMarker()
        {
            if (!Chart.MarkerPoint.HasValue)
            {
                return;
            }

            Point _position = Chart.MarkerPoint.Value;

            DrawingContext shapeDrawingContext = markerShapeVisual.RenderOpen();
            DrawingContext labelsDrawingContext = markerLabelsVisual.RenderOpen();
            DrawingContext labelsBkDrawingContext = null;
            if (labelsBkVisual != null)
            {
                labelsBkDrawingContext = labelsBkVisual.RenderOpen();
            }

            // The line lengths come from the chart's panel size.
            double panelWidth = Chart.ChartPanelWidth;
            double panelHeight = Chart.ChartPanelHeight;

            // Same conversion as in the popup marker: y is flipped, offset, then multiplied by
            // scale / zoom.
            double yValue = (panelHeight - _position.Y + _currentOffset.Y) * _currentScale.Y / _currentZoom.Y;

            // Horizontal dashed line across the full panel width at the cursor's height.
            shapeDrawingContext.DrawLine(_markerPen,
                                       new Point(0, _position.Y),
                                       new Point(panelWidth, _position.Y));

            FormattedText formattedText = new FormattedText(yValue.ToString(),
                                                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new System.Windows.Media.Typeface("Verdana"),
                                                            9,
                                                            Chart.MarkerBackground);

            // Right alignment places the text to the left of its origin, so the y label ends 5
            // pixels from the right edge.
            formattedText.TextAlignment = TextAlignment.Right;
            // create a description render

            if (labelsBkDrawingContext != null)
            {
                int haloPasses = 5;

                while (haloPasses-- > 0)
                {
                    labelsBkDrawingContext.DrawText(formattedText, new Point(panelWidth - 5, _position.Y + 5));
                }
            }

            formattedText.SetForegroundBrush(Chart.MarkerForeground);
            labelsDrawingContext.DrawText(formattedText, new Point(panelWidth - 5, _position.Y + 5));


            // The x value uses the same pixel-to-data conversion without a flip, since x grows
            // from left to right in both.
            double xValue = (_position.X + _currentOffset.X) * _currentScale.X / _currentZoom.X;

            // Vertical dashed line over the full panel height at the cursor's x position.
            shapeDrawingContext.DrawLine(_markerPen,
                                       new Point(_position.X, 0),
                                       new Point(_position.X, panelHeight));

            // create a FormattedText object
            formattedText = new FormattedText(xValue.ToString(),
                                                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new System.Windows.Media.Typeface("Verdana"),
                                                            9,
                                                            Chart.MarkerBackground);
            // create a description render
            if (labelsBkDrawingContext != null)
            {
                int haloPasses = 5;

                while (haloPasses-- > 0)
                {
                    labelsBkDrawingContext.DrawText(formattedText, new Point(_position.X + 5, 5));
                }
            }

            formattedText.SetForegroundBrush(Chart.MarkerForeground);
            // The x label sits at the top of the panel, 5 pixels right of the vertical line, with
            // its halo copies at the same spot.
            labelsDrawingContext.DrawText(formattedText, new Point(_position.X + 5, 5));

            shapeDrawingContext.Close();
            labelsDrawingContext.Close();
            if (labelsBkDrawingContext != null)
            {
                labelsBkDrawingContext.Close();
            }
        }
    }
}
