/*
 * Draws a chart marker whose shape comes from a Symbol object picked by the Symbol property.
 * Stroke, Fill, StrokeThickness and Size are dependency properties whose changed callbacks copy
 * each new value into that object and mark the item dirty. Changing Symbol replaces the object and
 * copies all four values across. RenderVisual draws the object's geometry and centres it on
 * Position by offsetting half the size.
 */
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  public class ChartSymbol: ChartItem {
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(SymbolType),
      typeof(ChartSymbol), new PropertyMetadata(SymbolType.None, OnSymbolChanged));

    public SymbolType Symbol {
      get { return (SymbolType) GetValue(SymbolProperty); }
      set {
        SetValue(SymbolProperty, value);
        IsDirty = true;
      }
    }

    /// <summary>
    /// The static callbacks forward to the instance only when the object is a ChartSymbol; WPF
    /// calls them only when the value actually changes.
    /// </summary>
    private static void OnSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      if (d is ChartSymbol)
        ((ChartSymbol) d).SymbolChanged((SymbolType) e.OldValue, (SymbolType) e.NewValue);
    }

    private void SymbolChanged(SymbolType oldSymbol, SymbolType newSymbol) {
      // The new symbol takes the item's current Stroke, Fill, StrokeThickness and Size, which may
      // have been set before the Symbol, as XAML does in attribute order.
      _symbol = Symbols.FromSymbolType(newSymbol);
      _symbol.Stroke = Stroke;
      _symbol.Fill = Fill;
      _symbol.StrokeThickness = StrokeThickness;
      _symbol.Size = Size;
      IsDirty = true;
    }

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush),
      typeof(ChartSymbol), new FrameworkPropertyMetadata(Brushes.Black, OnStrokeBrushChanged));

    public Brush Stroke {
      get { return (Brush) GetValue(StrokeProperty); }
      set {
        // Freeze makes the brush read-only; the value must be non-null and freezable, or this line
        // throws before anything is stored.
        value.Freeze();
        SetValue(StrokeProperty, value);
      }
    }

    private static void OnStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      if (d is ChartSymbol)
        ((ChartSymbol) d).StrokeChanged((Brush) e.NewValue);
    }

    private void StrokeChanged(Brush strokeBrush) {
      _symbol.Stroke = strokeBrush;
      IsDirty = true;
    }

    public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush),
      typeof(ChartSymbol), new FrameworkPropertyMetadata(Brushes.Transparent, OnFillBrushChanged));

    public virtual Brush Fill {
      get { return (Brush) GetValue(FillProperty); }
      set {
        value.Freeze();
        SetValue(FillProperty, value);
        IsDirty = true;
      }
    }

    private static void OnFillBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      if (d is ChartSymbol)
        ((ChartSymbol) d).FillBrushChanged((Brush) e.NewValue);
    }

    private void FillBrushChanged(Brush fillBrush) {
      _symbol.Fill = fillBrush;
      IsDirty = true;
    }

    public static readonly DependencyProperty StrokeThicknessProperty =
      DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ChartSymbol),
        new FrameworkPropertyMetadata(1.0, OnStrokeThicknessChanged));

    /// <summary>
    /// This setter, like the one for Size, does not touch IsDirty itself; the changed callback does
    /// it.
    /// </summary>
    public double StrokeThickness {
      get { return (double) GetValue(StrokeThicknessProperty); }
      set { SetValue(StrokeThicknessProperty, value); }
    }

    private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      if (d is ChartSymbol)
        ((ChartSymbol) d).StrokeThicknessChanged((double) e.NewValue);
    }

    private void StrokeThicknessChanged(double thickness) {
      _symbol.StrokeThickness = thickness;
      IsDirty = true;
    }

    public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(ChartSymbol),
      new FrameworkPropertyMetadata(5.0, OnSizeChanged));

    public double Size {
      get { return (double) GetValue(SizeProperty); }
      set { SetValue(SizeProperty, value); }
    }

    private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      if (d is ChartSymbol)
        ((ChartSymbol) d).SizeChanged((double) e.NewValue);
    }

    private void SizeChanged(double size) {
      _symbol.Size = size;
      IsDirty = true;
    }

    public ChartSymbol() {
    }

    /// <summary>
    /// Values set before any Symbol is chosen are written into this initial object and copied again
    /// when a symbol is picked; since Symbol defaults to None, setting None raises no change and
    /// leaves this object in place.
    /// </summary>
    private Symbol _symbol = Symbols.None;

    protected override void RenderVisual(Chart chart) {
      DrawingVisual visual = Visual;
      if (visual == null)
        return;

      using (DrawingContext dc = visual.RenderOpen()) {
        // One geometry is filled with the symbol's Fill and outlined with a pen of its Stroke and
        // StrokeThickness.
        dc.DrawGeometry(_symbol.Fill, new Pen(_symbol.Stroke, _symbol.StrokeThickness), RenderItem());
      }

      OffsetVisual(chart, 0);
    }

    public override void OffsetVisual(Chart chart, double size = 0) {
      // The size argument is ignored in favour of the symbol's own Size: with Size 5 the visual
      // moves 2.5 left and 2.5 up, centring a shape that spans 0 to Size on Position.
      base.OffsetVisual(chart, _symbol.Size);
    }

    protected override Geometry RenderItem() {
      return _symbol.RenderItem(true);
    }
  }
}
