using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Windows.Threading;
using System.Linq;
using System.Collections.Generic;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  internal class DataPanel: ChartPanel {
    public DataPanel() {
    }

    /// <summary>
    /// Loaded can fire more than once. isLoaded makes the setup run once per load, and OnUnLoaded
    /// resets it.
    /// </summary>
    protected override void OnLoaded() {
      // only create visual child...
      // need to do this so we have the 'parent chart' which may only be available on load.
      if (isLoaded)
        return;

      base.OnLoaded();
      this.Chart.MouseLeftButtonDown += OnChartMouseLeftButtonDown;

      visual = new DrawingVisual();
      if (Chart.UseBitmapCache()) {
        visual.CacheMode = new BitmapCache() {
          SnapsToDevicePixels = true,
          EnableClearType = true,
          RenderAtScale = 1
        };
      }

      foreach (DataSeries dataSeries in this.Chart.DataCollection.Where(series => !(series is NullDataSeries))) {
        // A visual can have only one parent, so a series visual is detached from any previous
        // container before it is added here.
        if (dataSeries.Visual.Parent == null || !dataSeries.Visual.Parent.Equals(visual)) {
          ((ContainerVisual) dataSeries.Visual.Parent)?.Children.Remove(dataSeries.Visual);
          visual.Children.Add(dataSeries.Visual);
        }
      }

      Visuals.Add(visual);
      OffsetPanel();

      // Property changes only set flags. This timer applies them, at most every 30 ms.
      timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(30) };
      timer.Tick += (o, e) => InvalidateItems();
      timer.Start();

      isLoaded = true;
    }

    protected override void OnUnLoaded() {
      if (timer != null) {
        timer.Stop();
        // OnLoaded attaches the handler again on the next load, so each click is seen once.
        this.Chart.MouseLeftButtonDown -= OnChartMouseLeftButtonDown;
        isLoaded = false;
      }
    }

    private void OnChartMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      OnMouseLeftButtonDown(e);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
      // to test selection do a hit test...
      if (this.Chart == null || !this.Chart.AllowSelection)
        return;
      Point htp = e.GetPosition(this);

      HitTestResult test = NearbyPointsHitTestResult(htp);
      if (test != null) {
        HitTestCallback(test);
      }
    }

    /// <summary>
    /// Hit test has to be wider than the point being hittested as the points are drawn as lines
    /// and in the case of gaps in data, there may not be a line there to hit test
    /// </summary>
    /// <param name="point">The original hit test input point.</param>
    /// <returns>Hit test result</returns>
    private HitTestResult NearbyPointsHitTestResult(Point point) {
      Stack<Point> nearbyPoints = new Stack<Point>();
      HitTestResult foundResult = null;

      // The click point is pushed first, so the stack pops it last. The 24 neighbours of the 5x5
      // square are tried from (X+2, Y+2) backwards, and the first hit on a series wins. A hit on
      // the container's own background does not stop the search.
      nearbyPoints.Push(point);
      nearbyPoints.Push(new Point(point.X - 2, point.Y - 2));
      nearbyPoints.Push(new Point(point.X - 1, point.Y - 2));
      nearbyPoints.Push(new Point(point.X, point.Y - 2));
      nearbyPoints.Push(new Point(point.X + 1, point.Y - 2));
      nearbyPoints.Push(new Point(point.X + 2, point.Y - 2));

      nearbyPoints.Push(new Point(point.X - 2, point.Y - 1));
      nearbyPoints.Push(new Point(point.X - 1, point.Y - 1));
      nearbyPoints.Push(new Point(point.X, point.Y - 1));
      nearbyPoints.Push(new Point(point.X + 1, point.Y - 1));
      nearbyPoints.Push(new Point(point.X + 2, point.Y - 1));

      nearbyPoints.Push(new Point(point.X - 2, point.Y));
      nearbyPoints.Push(new Point(point.X - 1, point.Y));
      nearbyPoints.Push(new Point(point.X + 1, point.Y));
      nearbyPoints.Push(new Point(point.X + 2, point.Y));

      nearbyPoints.Push(new Point(point.X - 2, point.Y + 1));
      nearbyPoints.Push(new Point(point.X - 1, point.Y + 1));
      nearbyPoints.Push(new Point(point.X, point.Y + 1));
      nearbyPoints.Push(new Point(point.X + 1, point.Y + 1));
      nearbyPoints.Push(new Point(point.X + 2, point.Y + 1));

      nearbyPoints.Push(new Point(point.X - 2, point.Y + 2));
      nearbyPoints.Push(new Point(point.X - 1, point.Y + 2));
      nearbyPoints.Push(new Point(point.X, point.Y + 2));
      nearbyPoints.Push(new Point(point.X + 1, point.Y + 2));
      nearbyPoints.Push(new Point(point.X + 2, point.Y + 2));

      for (int n = nearbyPoints.Count; n > 0; n--) {
        foundResult = VisualTreeHelper.HitTest(this, nearbyPoints.Pop());
        if (foundResult != null && foundResult.VisualHit != visual)
          break;
      }
      
      return foundResult;
    }

    public HitTestResultBehavior HitTestCallback(HitTestResult result) {
      // Only exact DrawingVisual hits count. A hit on the panel's own visual matches no series, so
      // nothing toggles.
      if (result.VisualHit.GetType() == typeof(DrawingVisual)) {
        foreach (DataSeries dataSeries in this.Chart.DataCollection.Where(series => !(series is NullDataSeries)).Where(series => series.Visual.Equals(result.VisualHit))) {
          // reset any other that was shown as selected
          // - by toggling it's state
          if (!dataSeries.IsSelected && this.Chart.SelectedDataSeries != null) {
            // Selecting a new series first clears the current selection. Clicking the selected
            // series toggles it off.
            this.Chart.SelectedDataSeries.IsSelected = false;
          }

          dataSeries.IsSelected = !dataSeries.IsSelected;
          break;
        }
      }

      return HitTestResultBehavior.Stop;
    }

    public override void Invalidate(string propertyName) {
      if (this.Chart == null)
        return;

      // A null name means every property changed. Offset alone only moves the panel.
      if ((propertyName == null) || (propertyName == "Scale") || (propertyName == "Zoom")
          || (propertyName == "DataCollection"))
        isDirty = true;

      if (propertyName == "Offset")
        isOffset = true;
    }

    private void OffsetPanel() {
      double offsetX = -this.Chart.Offset.X;
      double offsetY = this.Chart.ChartPanelHeight + this.Chart.Offset.Y;

      // The panel is just shifted until it has moved more than 256 pixels from where it was last
      // redrawn. E.g. going from X 0 to -300 forces a redraw and sets a new reference point.
      if (Math.Abs(offsetX - offsetInvalidateThreshold.X) > 256 || Math.Abs(offsetY - offsetInvalidateThreshold.Y) > 256) {
        offsetInvalidateThreshold = new Point(offsetX, offsetY);
        isDirty = true;
      }

      visual.Offset = new Vector(offsetX, offsetY);
    }

    private void InvalidateItems() {
      bool somethingChanged = false;
      bool visualDirty = false;

      if (isDirty) {
        isDirty = false;
        visualDirty = true;
        somethingChanged = true;

        // Clearing detaches the series visuals from the old container so they can be added to the
        // new one.
        visual.Children.Clear();
        visual = new DrawingVisual();

        if (this.Chart.UseBitmapCache()) {
          visual.CacheMode = new BitmapCache() {
            SnapsToDevicePixels = true,
            EnableClearType = true,
            RenderAtScale = 1
          };
        }

        using (DrawingContext dc = visual.RenderOpen()) {
          // A Transparent brush is hit-testable where a null brush is not, so the whole panel area
          // answers hit tests.
          dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Transparent, 0),
            new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        // A new visual starts at Offset (0,0), where the series, whose Y is negated, lie above
        // the panel, so it takes the panel's offset at once.
        OffsetPanel();
      }

      // After a rebuild every series is re-rendered into the new visual, not just the dirty ones.
      foreach (DataSeries dataSeries in this.Chart.DataCollection.Where(series => !(series is NullDataSeries) && (series.IsDirty | visualDirty))) {
        if (!somethingChanged)
          somethingChanged = true;
        // Loaded priority runs below Render. InvalidateSeries reads the visual field when it runs,
        // not when it is queued.
        Dispatcher.BeginInvoke(new Action<DataSeries>(InvalidateSeries), DispatcherPriority.Loaded, dataSeries);
      }

      if (somethingChanged)
        Dispatcher.BeginInvoke(new Action(() => {
          Visuals.Clear();
          Visuals.Add(visual);
        }), DispatcherPriority.Loaded);

      if (isOffset)
        Dispatcher.BeginInvoke(new Action(OffsetPanel), DispatcherPriority.Loaded);
    }

    private void InvalidateSeries(DataSeries series) {
      // remove the old data series visual
      if (visual != null) {
        visual.Children.Remove(series.Visual);
      }

      series.MakeTidy(this.Chart);

      // add the new data series visual
      if (visual != null) {
        visual.Children.Add(series.Visual);
      }
    }

    private bool isDirty;
    private bool isLoaded;
    private bool isOffset;
    private DrawingVisual visual;
    private Point offsetInvalidateThreshold = new Point(0, 0);
    private DispatcherTimer timer;
  }
}
