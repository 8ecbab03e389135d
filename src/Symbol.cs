using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  /// <summary>
  /// A shape drawn at a point: ChartSymbol draws one, and a DataSeries one at each of its points.
  /// </summary>
  public abstract class Symbol {
    public Brush Fill { get; set; }

    public Brush Stroke { get; set; }

    public double StrokeThickness { get; set; }

    public double Size { get; set; }

    /// <summary>
    /// With fromOrigin the shape lies in the square from (0,0) to (Size,Size); otherwise it is
    /// centred on (0,0).
    /// </summary>
    public abstract Geometry RenderItem(bool fromOrigin);
  }

  /// <summary>
  /// The symbol of SymbolType.None: it draws nothing.
  /// </summary>
  public class NullSymbol: Symbol {
    public override Geometry RenderItem(bool fromOrigin) {
      return Geometry.Empty;
    }
  }

  internal class ShapeSymbol: Symbol {
    private readonly SymbolType _symbolType;

    public ShapeSymbol(SymbolType symbolType) {
      _symbolType = symbolType;
    }

    public override Geometry RenderItem(bool fromOrigin) {
      double s = Size;
      Geometry geometry;
      switch (_symbolType) {
        case SymbolType.Circle:
          geometry = new EllipseGeometry(new Rect(0, 0, s, s));
          break;
        case SymbolType.Square:
          geometry = new RectangleGeometry(new Rect(0, 0, s, s));
          break;
        case SymbolType.Diamond:
          geometry = Polygon(new Point(s / 2, 0), new Point(s, s / 2), new Point(s / 2, s), new Point(0, s / 2));
          break;
        default:
          geometry = Polygon(new Point(s / 2, 0), new Point(s, s), new Point(0, s));
          break;
      }

      if (!fromOrigin) {
        geometry.Transform = new TranslateTransform(-s / 2, -s / 2);
      }
      geometry.Freeze();
      return geometry;
    }

    private static Geometry Polygon(params Point[] corners) {
      PathFigure figure = new PathFigure(corners[0], new[] { new PolyLineSegment(corners.Skip(1), true) }, true);
      return new PathGeometry(new[] { figure });
    }
  }

  /// <summary>
  /// Makes a new symbol on every call, since callers set their own Fill, Stroke and Size on it.
  /// </summary>
  public static class Symbols {
    public static Symbol None {
      get { return new NullSymbol(); }
    }

    public static Symbol FromSymbolType(SymbolType symbolType) {
      return symbolType == SymbolType.None ? None : new ShapeSymbol(symbolType);
    }
  }
}
