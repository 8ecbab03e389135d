/*
 * Base for chart items that draw into their own DrawingVisual. Setters raise IsDirty, and a caller
 * then runs MakeTidy, which clears the flag and lets the subclass redraw through RenderVisual.
 * OffsetVisual then moves the finished visual from chart coordinates to panel pixels.
 */
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  public abstract class ChartItem: DependencyObject {
    public Point Position {
      get { return (Point) GetValue(PositionProperty); }
      set {
        SetValue(PositionProperty, value);
        IsDirty = true;
      }
    }

    public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Point),
      typeof(ChartItem), new FrameworkPropertyMetadata(new Point(0, 0), OnPositionChanged));

    [System.ComponentModel.Bindable(false)]
    public bool IsDirty { get; protected set; }

    [System.ComponentModel.Bindable(false)]
    public DrawingVisual Visual {
      get { return _visual; }
      internal set { _visual = value; }
    }

    private DrawingVisual _visual = new DrawingVisual();
    private Point _position = new Point(0, 0);

    protected ChartItem() {
      _visual.CacheMode = new BitmapCache(2);
      IsDirty = true;
    }

    private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    }

    /// <summary>
    /// The flag is cleared before drawing, so a change made during RenderVisual leaves the item
    /// dirty for the next pass.
    /// </summary>
    public void MakeTidy(Chart chart) {
      IsDirty = false;
      RenderVisual(chart);
    }

    protected abstract void RenderVisual(Chart chart);

    public virtual void OffsetVisual(Chart chart, double size = 0) {
      // Y is flipped against ChartPanelHeight so chart values grow upward; for example X=10, Y=10,
      // Zoom 2, Scale 1, Offset 0, height 100 and size 5 give an offset of (17.5, 77.5).
      double offsetX = (this.Position.X * chart.Zoom.X / chart.Scale.X) - chart.Offset.X - size / 2;
      double offsetY = chart.ChartPanelHeight - (this.Position.Y * chart.Zoom.Y / chart.Scale.Y) + chart.Offset.Y - size / 2;

      this.Visual.Offset = new Vector(offsetX, offsetY);
    }

    protected abstract Geometry RenderItem();
  }
}
