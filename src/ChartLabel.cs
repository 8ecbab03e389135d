/*
 * Draws a text label with padding, background and per-side borders at a chart position. Its
 * setters mark the label dirty. RenderVisual then redraws two child visuals, a blurred copy of the
 * text behind and the sharp text in front, and places them through OffsetVisual. When the chart
 * asks for blurred backgrounds, the blurred copy takes the place of the filled box.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  public class ChartLabel: ChartItem {
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ChartLabel),
      new FrameworkPropertyMetadata(""));

    public string Text {
      get { return (string) GetValue(TextProperty); }
      set {
        SetValue(TextProperty, value);
        IsDirty = true;
      }
    }

    /// <summary>
    /// These are plain properties, unlike Text, so they hold no bindings or styles; each setter
    /// marks the label dirty so the next render picks the change up.
    /// </summary>
    public Thickness Padding {
      get { return _padding; }
      set {
        _padding = value;
        IsDirty = true;
      }
    }

    public Brush Foreground {
      get { return _foreground; }
      set {
        _foreground = value;
        IsDirty = true;
      }
    }

    public Brush Background {
      get { return _background; }
      set {
        _background = value;
        IsDirty = true;
      }
    }

    public Brush BorderBrush {
      get { return _borderBrush; }
      set {
        _borderBrush = value;
        IsDirty = true;
      }
    }

    public Thickness BorderThickness {
      get { return _borderThickness; }
      set {
        _borderThickness = value;
        IsDirty = true;
      }
    }

    public FontFamily FontFamily {
      get { return _fontFamily; }
      set {
        _fontFamily = value;
        IsDirty = true;
      }
    }

    public double FontSize {
      get { return _fontSize; }
      set {
        _fontSize = value;
        IsDirty = true;
      }
    }

    public FontStretch FontStretch {
      get { return _fontStretch; }
      set {
        _fontStretch = value;
        IsDirty = true;
      }
    }

    public FontStyle FontStyle {
      get { return _fontStyle; }
      set {
        _fontStyle = value;
        IsDirty = true;
      }
    }

    public FontWeight FontWeight {
      get { return _fontWeight; }
      set {
        _fontWeight = value;
        IsDirty = true;
      }
    }

    public double Opacity {
      get { return _opacity; }
      set {
        _opacity = value;
        IsDirty = true;
      }
    }

    public ChartLabel() {
      // The blurred visual is added first so the sharp text is drawn over it.
      _textBackgroundVisual.Effect = new BlurEffect() {Radius = 5};
      Visual.Children.Add(_textBackgroundVisual);
      Visual.Children.Add(_textVisual);
    }

    private Brush _foreground = Brushes.Black;
    private Brush _background = Brushes.Transparent;
    private Brush _borderBrush = Brushes.Transparent;
    private double _opacity = 1;
    private FontWeight _fontWeight = FontWeights.Normal;
    private FontStyle _fontStyle = FontStyles.Normal;
    private FontStretch _fontStretch = FontStretches.Normal;
    private double _fontSize = 12;
    private FontFamily _fontFamily = new FontFamily("Arial");
    private Thickness _borderThickness = new Thickness(0);
    private Thickness _padding = new Thickness(5);
    private DrawingVisual _textVisual = new DrawingVisual();
    private DrawingVisual _textBackgroundVisual = new DrawingVisual();

    protected override void RenderVisual(Chart chart) {
      DrawingContext dcBackground = null;
      // dcBackground stays null unless blur is on, and that null selects the boxed branch below.
      if (chart.UseBlurredBackgroundForText) {
        dcBackground = _textBackgroundVisual.RenderOpen();
      } else {
        // An empty drawing clears the blurred text of an earlier render.
        _textBackgroundVisual.RenderOpen().Close();
      }

      using (DrawingContext dc = _textVisual.RenderOpen()) {
        // The text is built with the Background brush, so the blurred copy drawn with it forms a
        // halo in that colour before SetForegroundBrush recolours it for the sharp copy.
        FormattedText formatted = new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
          new Typeface(FontFamily, FontStyle, FontWeight, FontStretch, new FontFamily("Arial")), FontSize, Background);

        dc.PushOpacity(Opacity);

        if (dcBackground == null) {
          // no vignette so put a background
          double left = 0;
          // Y grows downward, so the box runs from y=0 up to a negative bottom, putting the
          // label's lower-left corner on its position; text 40x14 with padding 5 gives a box from
          // (0,-24) to (50,0).
          double bottom = -formatted.Height - Padding.Top - Padding.Bottom;
          double top = 0;
          double right = formatted.Width + Padding.Left + Padding.Right;
          dc.DrawRectangle(Background, new Pen(BorderBrush, 0), new Rect(left, bottom, right - left, top - bottom));
          if (BorderThickness.Left > 0) {
            dc.DrawLine(new Pen(BorderBrush, BorderThickness.Left), new Point(left, top), new Point(left, bottom));
          }
          if (BorderThickness.Top > 0) {
            // The variable bottom is the upper edge on screen, so the Top border is drawn there
            // and the Bottom border along y=0.
            dc.DrawLine(new Pen(BorderBrush, BorderThickness.Top), new Point(left, bottom), new Point(right, bottom));
          }
          if (BorderThickness.Right > 0) {
            dc.DrawLine(new Pen(BorderBrush, BorderThickness.Right), new Point(right, top), new Point(right, bottom));
          }
          if (BorderThickness.Bottom > 0) {
            dc.DrawLine(new Pen(BorderBrush, BorderThickness.Bottom), new Point(left, top), new Point(right, top));
          }
        } else {
          dcBackground.PushOpacity(Opacity);
          dcBackground.DrawText(formatted, new Point(Padding.Left, -formatted.Height - Padding.Bottom));
          dcBackground.Pop();
          dcBackground.Close();
        }

        formatted.SetForegroundBrush(Foreground);
        // The text's top lies Height plus Padding.Bottom above the origin, so its bottom sits
        // Padding.Bottom above it; in the example above it spans y=-19 to -5.
        dc.DrawText(formatted, new Point(Padding.Left, -formatted.Height - Padding.Bottom));
        dc.Pop();
      }

      OffsetVisual(chart, 0);
    }

    /// <summary>
    /// Labels draw only through RenderVisual and have no single geometry.
    /// </summary>
    protected override Geometry RenderItem() {
      throw new NotSupportedException();
    }
  }
}
