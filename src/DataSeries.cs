/*
 * Holds one chart series as WPF dependency properties and turns its points into a drawing.
 * Assigning DataPoints first runs coercion, which can sort the points by X and always sets MinX,
 * MaxX, MinY and MaxY for a non-empty collection. The change callback then rebuilds the k-d tree
 * that NearestPoint2D searches. Style and selection changes replace pens and set IsDirty. MakeTidy
 * then stores the chart, turns the points into thinned screen coordinates, clears IsDirty and
 * renders; the renderer is chosen by whether the points carry visibility. PointWithData is ordered
 * by X only, which NearestPoint's binary search relies on.
 */
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using TeltaTro.RasterEngine.UI.Resources;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
	/// <summary>
	/// Placeholder series with zeroed bounds instead of the NaN a new DataSeries starts with, a
	/// null Visual, and empty offset and render overrides, so MakeTidy only runs the point
	/// transform on it.
	/// </summary>
	public class NullDataSeries : DataSeries
	{
		public NullDataSeries()
		{
			// ResourceManager.GetString returns null when the key is missing, so the label can be
			// null.
			SeriesLabel = Strings.ResourceManager.GetString("CrossSection_DataSerise_Label");
			HasError = false;
			MinX = 0.0;
			MaxX = 0.0;
			MinY = 0.0;
			MaxY = 0.0;
			Visual = null;
		}

		/// <summary>
		/// Overridden as a no-op because the base version reads _chart and writes an offset onto
		/// Visual, which is null here.
		/// </summary>
		public override void OffsetVisual()
		{
			
		}

		protected override void RenderVisual(Chart chart)
		{
			
		}
	}

	public partial class DataSeries : DependencyObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Starting with an empty handler means the event always has at least one subscriber.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public static readonly DependencyProperty SeriesLabelProperty =
			DependencyProperty.Register("SeriesLabel", typeof(string), typeof(DataSeries), new PropertyMetadata("Series", OnSeriesLabelChanged));
		public static readonly DependencyProperty SeriesMessageProperty =
			DependencyProperty.Register("SeriesMessage", typeof(SeriesMessage), typeof(DataSeries), new PropertyMetadata(null, OnSeriesMessageChanged));

		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.Register("HasError", typeof(bool), typeof(DataSeries), new PropertyMetadata(false, OnHasErrorChanged));

		public static readonly DependencyProperty SymbolProperty =
			DependencyProperty.Register("Symbol", typeof(SymbolType), typeof(DataSeries), new PropertyMetadata(SymbolType.None, OnSymbolChanged));

		public static readonly DependencyProperty SymbolFillProperty = DependencyProperty.Register("SymbolFill", typeof(Brush), typeof(DataSeries),
			new FrameworkPropertyMetadata(Brushes.Transparent, OnSymbolFillBrushChanged));

		public static readonly DependencyProperty SymbolStrokeProperty = DependencyProperty.Register("SymbolStroke", typeof(Brush), typeof(DataSeries),
			new FrameworkPropertyMetadata(Brushes.Black, OnSymbolStrokeBrushChanged));

		public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(DataSeries),
			new FrameworkPropertyMetadata(Brushes.Transparent, OnFillBrushChanged));

		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(DataSeries),
			new FrameworkPropertyMetadata(Brushes.Black, OnStrokeBrushChanged));

		public static readonly DependencyProperty StrokeThicknessProperty =
			DependencyProperty.Register("StrokeThickness", typeof(double), typeof(DataSeries), new FrameworkPropertyMetadata(1.0,
				OnStrokeThicknessChanged, CoerceStrokeThickness));

		public static readonly DependencyProperty StrokePatternProperty = DependencyProperty.Register("StrokePattern", typeof(LinePattern), typeof(DataSeries),
			new PropertyMetadata(LinePattern.Solid, OnStrokePatternChanged));

		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DataSeries),
			new PropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty IsPresortedProperty = DependencyProperty.Register("IsPresorted", typeof(bool), typeof(DataSeries),
            new PropertyMetadata(true, OnIsPresortedChanged));

		/// <summary>
		/// Each write runs OnCoerceDataPoints before OnDataPointsChanged, so the k-d tree is built
		/// with bounds that are already updated.
		/// </summary>
		public static readonly DependencyProperty DataPointsProperty = DependencyProperty.Register("DataPoints", typeof(ReadOnlyPointCollection), typeof(DataSeries),
			new PropertyMetadata(new ReadOnlyPointCollection(), OnDataPointsChanged, OnCoerceDataPoints));

		public static readonly DependencyProperty SelectedPointProperty = DependencyProperty.Register("SelectedPoint", typeof(PointWithData), typeof(DataSeries),
			new PropertyMetadata(null, OnSelectedPointChanged));

		/// <summary>
		/// Null until MakeTidy stores the chart, so TransformDataPoints returns early and
		/// OffsetVisual cannot run before that.
		/// </summary>
		private Chart _chart;

		private DrawingVisual _visual = new DrawingVisual();

		/// <summary>
		/// Screen-space, thinned copy of DataPoints, rebuilt by TransformDataPoints and read by
		/// RenderVisual and GetSingleSegmentGeometry.
		/// </summary>
		private List<PointWithData> _points = new List<PointWithData>();

		/// <summary>
		/// Pens are replaced, never edited, when a brush, the thickness or the selection changes.
		/// </summary>
		private Pen _strokePen;
		private Pen _symbolStrokePen;
		private Pen redpen;
		private Pen greenpen;
		private Pen transparentpen;

		/// <summary>
		/// NaN until the first non-empty point set is coerced; an empty set leaves them unchanged.
		/// </summary>
		private double _minX = double.NaN;
		private double _maxX = double.NaN;
		private double _minY = double.NaN;
		private double _maxY = double.NaN;

		private Symbol _symbol = new NullSymbol();

		/// <summary>
		/// Replaced for each new point set in DataPointsChanged and queried by NearestPoint2D.
		/// </summary>
		private KdTree _kdTree = new KdTree();

		/// <summary>
		/// Bindings, styles and direct SetValue calls write the dependency property without these
		/// CLR setters, so their IsDirty and PropertyChanged work is skipped; only the static
		/// change callbacks run on every write.
		/// </summary>
		public string SeriesLabel
		{
			get { return (string)GetValue(SeriesLabelProperty); }
			set
			{
				SetValue(SeriesLabelProperty, value);
				PropertyChanged.RaiseEvent(this, "SeriesLabel");
			}
		}

		private static void OnSeriesLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SeriesLabelChanged(e.NewValue as string);
		}

		private void SeriesLabelChanged(string newLabel)
		{
			
		}

		public SeriesMessage SeriesMessage
		{
			get { return (SeriesMessage)GetValue(SeriesMessageProperty); }
			set
			{
				SetValue(SeriesMessageProperty, value);
				PropertyChanged.RaiseEvent(this, "SeriesMessage");
			}
		}

		private static void OnSeriesMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SeriesMessageChanged(e.NewValue as SeriesMessage);
		}

		private void SeriesMessageChanged(SeriesMessage newMessage)
		{

		}

		public bool HasError
		{
			get { return (bool)GetValue(HasErrorProperty); }
			set
			{
				SetValue(HasErrorProperty, value);
				PropertyChanged.RaiseEvent(this, "HasError");
			}
		}

		private static void OnHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).HasErrorChanged((bool)e.NewValue);
		}

		private void HasErrorChanged(bool hasError)
		{

		}

		public SymbolType Symbol
		{
			get { return (SymbolType)GetValue(SymbolProperty); }
			set
			{
				SetValue(SymbolProperty, value);
				IsDirty = true;
				PropertyChanged.RaiseEvent(this, "Symbol");
			}
		}

		private static void OnSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SymbolChanged((SymbolType)e.OldValue, (SymbolType)e.NewValue);
		}

		private void SymbolChanged(SymbolType oldSymbol, SymbolType newSymbol)
		{
			IsDirty = true;
			// A new symbol object replaces the old one, so fill and stroke are copied onto it
			// again. Its size and stroke width are fixed at 3 and 1, and its outline is drawn 2
			// wide while the series is selected.
			_symbol = Symbols.FromSymbolType(newSymbol);
			_symbol.Fill = this.SymbolFill;
			_symbol.Stroke = this.SymbolStroke;
			_symbol.StrokeThickness = 1.0;
			_symbolStrokePen = new Pen(_symbol.Stroke, IsSelected ? 2.0 : _symbol.StrokeThickness);
			_symbolStrokePen.Freeze();
			_symbol.Size = 3;
		}

		public virtual Brush SymbolFill
		{
			get { return (Brush)GetValue(SymbolFillProperty); }
			set
			{
				// Freezing makes the brush unchangeable from then on; a brush that cannot be
				// frozen makes Freeze throw.
				value.Freeze();
				SetValue(SymbolFillProperty, value);
				IsDirty = true;
			}
		}

		private static void OnSymbolFillBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SymbolFillBrushChanged((Brush)e.NewValue);
		}

		/// <summary>
		/// Only the current symbol gets the new brush; SymbolChanged copies SymbolFill again onto
		/// each new symbol.
		/// </summary>
		private void SymbolFillBrushChanged(Brush brush)
		{
			_symbol.Fill = brush;
			IsDirty = true;
		}

		public Brush SymbolStroke
		{
			get { return (Brush)GetValue(SymbolStrokeProperty); }
			set
			{
				value.Freeze();
				SetValue(SymbolStrokeProperty, value);
				IsDirty = true;
			}
		}

		private static void OnSymbolStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SymbolStrokeBrushChanged((Brush)e.NewValue);
		}

		private void SymbolStrokeBrushChanged(Brush brush)
		{
			_symbol.Stroke = brush;
			// Width is 2 while selected, otherwise the symbol's own StrokeThickness, which
			// SymbolChanged sets to 1.
			_symbolStrokePen = new Pen(_symbol.Stroke, IsSelected ? 2.0 : _symbol.StrokeThickness);
			IsDirty = true;
		}

		public virtual Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set
			{
				value.Freeze();
				SetValue(FillProperty, value);
				IsDirty = true;
			}
		}

		/// <summary>
		/// No instance method runs here, so a Fill change made through a binding does not set
		/// IsDirty; only the CLR setter does.
		/// </summary>
		private static void OnFillBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			
		}

		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set
			{
				SetValue(StrokeProperty, value);
				IsDirty = true;
			}
		}

		private static void OnStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).StrokeBrushChanged((Brush)e.NewValue);
		}

		private void StrokeBrushChanged(Brush brush)
		{
			// A null brush keeps the previous pen, which is frozen again. Otherwise the brush is
			// frozen and the width is doubled while selected: thickness 1.5, selected, gives a 3.0
			// pen.
			if (brush != null)
			{
				brush.Freeze();
				double strokeThickness = (IsSelected ? StrokeThickness * 2.0 : StrokeThickness);
				_strokePen = new Pen(brush, strokeThickness);
			}
			_strokePen.Freeze();
			IsDirty = true;
		}


		/// <summary>
		/// Clamps thickness to the range above 0 up to 10: -3 or 0 becomes 1.0, 12 becomes 10.0,
		/// 0.5 is kept. NaN passes both tests and is kept.
		/// </summary>
		private static object CoerceStrokeThickness(DependencyObject d, object baseValue)
		{
			if (baseValue is double)
			{
				if ((double)baseValue <= 0)
					return 1.0;
				if ((double)baseValue > 10)
					return 10.0;
			}
			
			return baseValue;
		}

		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set
			{
				SetValue(StrokeThicknessProperty, value);
				IsDirty = true;
			}
		}

		private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).StrokeThicknessChanged((double)e.NewValue);
		}

		private void StrokeThicknessChanged(double thickness)
		{
			// A selected series keeps twice the stroke thickness.
			_strokePen = new Pen(Stroke, IsSelected ? thickness * 2.0 : thickness);
			_strokePen.Freeze();
			// The red and green pens take the coerced StrokeThickness without the doubling used
			// for selection.
			redpen = new Pen(redbrush, StrokeThickness);
			redpen.Freeze();
			greenpen = new Pen(greenbrush, StrokeThickness);
			greenpen.Freeze();
		}

		/// <summary>
		/// Fixed brushes (red, lime and fully transparent) that the constructor colours and uses
		/// for redpen, greenpen and transparentpen.
		/// </summary>
		SolidColorBrush redbrush = new SolidColorBrush();
		SolidColorBrush greenbrush = new SolidColorBrush();
		SolidColorBrush transparentbrush = new SolidColorBrush();

		/// <summary>
		/// Field initializers have already made the visual, the k-d tree, the symbol and the
		/// brushes. Setting DataPoints here runs coercion and DataPointsChanged on an empty
		/// collection, so the bounds stay NaN and the tree gets no points.
		/// </summary>
		public DataSeries()
		{

			IsDirty = true;

			// Gives each series its own empty collection rather than the single default instance
			// shared through the property metadata.
			this.SetValue(DataSeries.DataPointsProperty, new ReadOnlyPointCollection());
			// The metadata default for SeriesMessage is null, so every series starts with an empty
			// message instead.
			this.SetValue(DataSeries.SeriesMessageProperty, new SeriesMessage());

			// Built from the defaults, black at 1.0, so a stroke pen exists before any stroke
			// property is set.
			_strokePen = new Pen(Stroke, StrokeThickness);
			_strokePen.Freeze();

			SetValue(DataSeries.HasErrorProperty, false);

			redbrush.Color = Colors.Red;
			greenbrush.Color = Colors.Lime;
			transparentbrush.Color = Color.FromArgb(0, 0, 0, 0);

			redpen = new Pen(redbrush, StrokeThickness);
			redbrush.Freeze();

			greenpen = new Pen(greenbrush, StrokeThickness);
			greenbrush.Freeze();

			transparentpen = new Pen(transparentbrush, StrokeThickness);
			transparentpen.Freeze();
		}

		public LinePattern StrokePattern
		{
			get { return (LinePattern)GetValue(StrokePatternProperty); }
			set
			{
				SetValue(StrokePatternProperty, value);
				IsDirty = true;
				PropertyChanged.RaiseEvent(this, "StrokePattern");
			}
		}

		private static void OnStrokePatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).StrokePatternChanged((LinePattern)e.OldValue, (LinePattern)e.NewValue);
		}

		private void StrokePatternChanged(LinePattern oldPattern, LinePattern newPattern)
		{
			IsDirty = true;
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set
			{
				SetValue(IsSelectedProperty, value);
				IsDirty = true;
				PropertyChanged.RaiseEvent(this, "IsSelected");
			}
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).IsSelectedChanged((bool)e.NewValue);
		}

		/// <summary>
		/// Selection doubles the line width and draws the symbol outline 2 wide, or 1 when
		/// deselected. For example, StrokeThickness 2 gives a 4.0 pen while selected.
		/// </summary>
		private void IsSelectedChanged(bool isSelected)
		{
			IsDirty = true;
			double strokeThickness = (isSelected ? StrokeThickness * 2.0 : StrokeThickness);
			_strokePen = new Pen(Stroke, strokeThickness);
			_strokePen.Freeze();
			_symbolStrokePen = new Pen(SymbolStroke, isSelected ? 2.0 : 1.0);
			_symbolStrokePen.Freeze();
			_symbol.Size = 3;
		}

        /// <summary>
        /// Means the caller supplies points in ascending X order. A change affects only DataPoints
        /// set later; the current points are not sorted again.
        /// </summary>
        public bool IsPresorted
        {
            get { return (bool)GetValue(IsPresortedProperty); }
            set
            {
                SetValue(IsPresortedProperty, value);
                IsDirty = true;
                PropertyChanged.RaiseEvent(this, "IsPresorted");
            }
        }

        private static void OnIsPresortedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DataSeries)
                (d as DataSeries).IsPresortedChanged((bool)e.NewValue);
        }

        private void IsPresortedChanged(bool isPresorted)
        {

        }

		/// <summary>
		/// Example with IsPresorted false: (3,1), (1,5), (2,-2) are sorted to X 1, 2, 3, giving
		/// MinX 1, MaxX 3, MinY -2 and MaxY 5.
		/// </summary>
		private static object OnCoerceDataPoints(DependencyObject d, object baseValue)
		{
			if (baseValue is ReadOnlyPointCollection)
			{
				// An empty collection is returned as it is and leaves the previous bounds in
				// place.
				if ((baseValue as ReadOnlyPointCollection).Count <= 0)
					return baseValue;
				if (d is DataSeries)
				{
					DataSeries ds = d as DataSeries;
					ReadOnlyPointCollection points = baseValue as ReadOnlyPointCollection;
                    // OrderBy is a stable sort into a new list, so the caller's collection keeps
                    // its order and points with equal X keep their relative order.
                    if (!ds.IsPresorted)
                        points = new ReadOnlyPointCollection((baseValue as ReadOnlyPointCollection).OrderBy(p => p.X).ToList());
                    // MinX and MaxX come from the two ends, which holds only if the collection is
                    // in X order. When IsPresorted is true, that order is taken on trust.
                    ds.MinX = points[0].X;
                    ds.MaxX = points[(points.Count - 1)].X;
                    double minY = double.PositiveInfinity, maxY = double.NegativeInfinity;
                    foreach (Point point in points) {
                        if (point.Y < minY)
                            minY = point.Y;
                        if (point.Y > maxY)
                            maxY = point.Y;
                    }
                    ds.MinY = minY;
                    ds.MaxY = maxY;
					return points;
				}
			}
			return baseValue;
		}

		private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).DataPointsChanged(e.NewValue as ReadOnlyPointCollection);
		}

		private void DataPointsChanged(ReadOnlyPointCollection points)
		{
            // The k-d tree is made anew for every data set, but filled only for up to
            // Chart.PointLimit points. Above that it stays empty, and NearestPoint2D searches by
            // X alone.
            IsDirty = true;
            _kdTree = new KdTree();
            if (points.Count <= Chart.PointLimit) {
                // The tree's bounding rectangle extends 1 unit beyond the data bounds on every
                // side, so points on the edges lie strictly inside it.
                _kdTree.BoundingRect = new AxisAlignedRect(MinX - 1, MinY - 1, MaxX + 1, MaxY + 1);
                foreach (PointWithData p in points) {
                    _kdTree.Insert(new Point2D(p));
                }
            }
			// The chart widens its range to the new points.
			PropertyChanged.RaiseEvent(this, "DataPoints");
		}

		public ReadOnlyPointCollection DataPoints
		{
			get { return (ReadOnlyPointCollection)GetValue(DataPointsProperty); }
			set
			{
				SetValue(DataPointsProperty, value);
				IsDirty = true;
			}
		}

		public PointWithData SelectedPoint
		{
			get { return (PointWithData)GetValue(SelectedPointProperty); }
			set
			{
				SetValue(SelectedPointProperty, value);
				IsDirty = true;
			}
		}

		private static void OnSelectedPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataSeries)
				(d as DataSeries).SelectedPointChanged(e.NewValue as PointWithData);
		}

		/// <summary>
		/// The notification is named SelectedPointChanged rather than SelectedPoint, so listeners
		/// must match that string.
		/// </summary>
		private void SelectedPointChanged(PointWithData selectedPoint)
		{
			IsDirty = true;
			PropertyChanged.RaiseEvent(this, "SelectedPointChanged");
		}

		/// <summary>
		/// Set true by most property changes and cleared here only by MakeTidy, between
		/// transforming and rendering.
		/// </summary>
		public bool IsDirty { get; protected set; }

		public DrawingVisual Visual
		{
			get { return _visual; }
			internal set { _visual = value; }
		}

		/// <summary>
		/// Written by OnCoerceDataPoints. Setting them directly moves the visual in OffsetVisual
		/// and changes the bounds of the next k-d tree.
		/// </summary>
		public double MinX
		{
			get { return _minX; }
			set { _minX = value; }
		}
		public double MinY
		{
			get { return _minY; }
			set { _minY = value; }
		}
		public double MaxX
		{
			get { return _maxX; }
			set { _maxX = value; }
		}
		public double MaxY
		{
			get { return _maxY; }
			set { _maxY = value; }
		}

		/// <summary>
		/// The chart must be stored first because TransformDataPoints reads it; IsDirty is cleared
		/// before rendering runs.
		/// </summary>
		public void MakeTidy(Chart chart)
		{
			_chart = chart;
			TransformDataPoints();
			IsDirty = false;
			RenderVisual(chart);
		}

		private void TransformDataPoints()
		{
			if (_chart == null)
				return;
			double offsetX = 0.0;
			double offsetY = 0.0;
			// Pixels per data unit. Zoom.X 2 and Scale.X 0.5 give 4, so data X 3 maps to 12.
			double scaleX = _chart.Zoom.X / _chart.Scale.X;
			double scaleY = _chart.Zoom.Y / _chart.Scale.Y;
			
			Point? lastPoint = null;
            // The visibility of the last kept point, from the first point on.
            bool? lastIsVisible = null;
			_points.Clear();
			foreach (PointWithData p in this.DataPoints)
			{
				double x = p.X * scaleX + offsetX;
				// Y is negated so larger data values lie higher on screen. With scaleY 4, data Y 3
				// becomes -12.
				double y = (-p.Y * scaleY) + offsetY;
				PointWithData pwd = new PointWithData(x, y, p.Data, p.IsVisible);
				if (lastPoint == null)
				{
					lastPoint = pwd;
					lastIsVisible = pwd.IsVisible;
				} else {
					// A point is dropped when it is less than 1 pixel right of the last kept point
					// (or anywhere left of it), within 1 pixel vertically, and its visibility is
					// null or equals that point's. Example: last kept (100, 50, true); (100.4,
					// 50.7, true) is dropped, but (100.4, 50.7, false) is kept, so a change in
					// visibility survives thinning.
					if ((pwd.X - lastPoint.Value.X) < 1.0) {
						if (Math.Abs(pwd.Y - lastPoint.Value.Y) < 1.0) {
                            if ( pwd.IsVisible == null || pwd.IsVisible == lastIsVisible) {
								continue;
							}
						}
                    }
					lastPoint = pwd;
					lastIsVisible = pwd.IsVisible;
				}
				_points.Add(pwd);
			}
		}

		public virtual void OffsetVisual()
		{
			// Uses the same scale as TransformDataPoints. Example: MinX 5, Zoom.X 2, Scale.X 1 and
			// Offset.X 3 give left 7; top is measured down from ChartPanelHeight.
			double left = MinX * _chart.Zoom.X / _chart.Scale.X - _chart.Offset.X;
			double top = _chart.ChartPanelHeight - MinY * _chart.Zoom.Y / _chart.Scale.Y + _chart.Offset.Y;
			_visual.Offset = new Vector(left, top);
		}

		/// <summary>
		/// Finds the point nearest in X alone by binary search, which needs DataPoints in ascending
		/// X order. Example: X 0, 10 and 20 with query 12 give insertion index 2; 12-10 = 2 is less
		/// than 20-12 = 8, so the point at 10 is returned. A tie goes to the higher neighbour.
		/// </summary>
		public PointWithData NearestPoint(Point point)
		{
			int lowerIndex = 0;
			// The collection is copied to a list on every call, so each search also costs a pass
			// over all points.
			List<PointWithData> list = this.DataPoints.ToList();
			int index = list.BinarySearch(new PointWithData(point));
			if (index < 0)
				index = ~index;
			// An exact match yields its own index, so both the match and its left neighbour are
			// compared.
			if (index > 0)
				lowerIndex = index - 1;

			PointWithData result;
			if (index >= list.Count)
				result = list[list.Count - 1];
			else if (index == 0)
				result = list[0];
			else
			{
				PointWithData plus = list[index];
				PointWithData minus = list[lowerIndex];
				result = plus;
				if ((point.X - minus.X) < (plus.X - point.X))
					result = minus;
			}
			return result;
		}

		public PointWithData NearestPoint2D(Point point)
		{
			// The result carries only coordinates. Data and IsVisible are null.
			Point2D result = _kdTree.Nearest(new Point2D(point));
			// A null result (for example when the tree holds no points) falls back to the X-only
			// search over DataPoints.
			if (result == null)
				return NearestPoint(point);
			return new PointWithData(result.X, result.Y);
		}

		/// <summary>
		/// The first point is never thinned out, so its IsVisible matches the first data point.
		/// Null visibility or no points at all selects the cross-section drawing.
		/// </summary>
		protected virtual void RenderVisual(Chart chart)
		{
			if (_points.Count > 0) {
				if (_points.First().IsVisible != null) {
					RenderVisualForLineOfSight(chart);
					return;
				}
			}
			RenderVisualForCrossSection(chart);
		}

		/// <summary>
		/// Builds an open, stroked line from point index to index+1 of _points, so index+1 must be
		/// less than _points.Count.
		/// </summary>
		private PathGeometry GetSingleSegmentGeometry(int index)
		{
			LineSegment lineSegment = new LineSegment(_points[index + 1], true);
			PathFigure pathFigure = new PathFigure(_points[index], new List<PathSegment> { lineSegment }, false);
			return new PathGeometry(new List<PathFigure> { pathFigure });
		}
	}

	/// <summary>
	/// Ordering uses X alone, so points with equal X and different Y compare as equal.
	/// </summary>
	public class PointWithData : IComparable, IComparable<PointWithData>
	{
		private Point _point;

		private object _additionalData;

		public Point Point
		{
			get { return _point; }
			set { _point = value; }
		}

		public object Data
		{
			get { return _additionalData; }
			set { _additionalData = value; }
		}

		public double X
		{
			get { return _point.X; }
		}

		public double Y
		{
			get { return _point.Y; }
		}

        public bool? IsVisible { get; set; }

        /// <summary>
        /// Left empty so that chained constructors have a common starting point.
        /// </summary>
        public PointWithData()
		{
            // IsVisible stays null, which marks a point that carries no visibility. Only the
            // four-argument constructor can set it.
		}

		public PointWithData(Point point)
			: this()
		{
			_point = point;
		}

		public PointWithData(Point point, object data)
			: this(point)
		{
			_additionalData = data;
		}

		public PointWithData(double x, double y) : this(new Point(x,y))
		{
		}


        /// <summary>
        /// The only constructor that sets IsVisible, which decides both thinning and the choice of
        /// renderer.
        /// </summary>
        public PointWithData(double x, double y, object data, bool? isVisible = null)
			: this(x, y)
		{
			_additionalData = data;
            IsVisible = isVisible;
		}

		public static implicit operator Point(PointWithData p)
		{
			return p.Point;
		}

		/// <summary>
		/// Example: (1,5) and (1,9) give 0; (1,5) against (2,0) gives -1.
		/// </summary>
		public int CompareTo(PointWithData other)
		{
			return this.X.CompareTo(other.X);
		}

		public int CompareTo(object obj)
		{
			if (obj is PointWithData)
			{
				return this.CompareTo(obj as PointWithData);
			}
			// Any other object, including null, makes this point sort first.
			return -1;
		}

	}

	/// <summary>
	/// Read-only view of PointWithData values that DataPoints holds.
	/// </summary>
	public class ReadOnlyPointCollection : ReadOnlyCollection<PointWithData>
	{
		public ReadOnlyPointCollection()
			: base(new List<PointWithData>())
		{
		}

		/// <summary>
		/// ReadOnlyCollection wraps the given list without copying it, so later changes to that
		/// list show through.
		/// </summary>
		public ReadOnlyPointCollection(List<PointWithData> list)
			: base(list)
		{
		}

		public ReadOnlyPointCollection(IEnumerable<Point> list)
			: base(new List<PointWithData>())
		{
			foreach (Point point in list)
			{
				// Points made this way carry no visibility: IsVisible is null.
				this.Items.Add(new PointWithData(point));
			}
		}
	}

	[ValueConversion(typeof(PointCollection), typeof(ReadOnlyPointCollection))]
	public class PointCollectionToDataPointsConverter : MarkupExtension, IValueConverter
	{
		// lazy instantiated value converter
		private PointCollectionToDataPointsConverter converter;

		// return the same instance if it has been instantiated already, 
		// instantiate it otherwise
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (converter == null)
				converter = new PointCollectionToDataPointsConverter();
			return converter;
		}

		// the comversion happens here
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The point collection is copied into PointWithData values whose IsVisible is null;
			// any other value, including an existing ReadOnlyPointCollection, passes through
			// unchanged.
			if (value is PointCollection)
				return new ReadOnlyPointCollection((value as PointCollection).ToList<Point>());
			return value;
		}

		// back conversion not needed
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws for every call, so the converter works only in one-way bindings.
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Text and colour that go with a series; by default the text is empty and the brush is black.
	/// </summary>
	public class SeriesMessage
    {
        string _messagetext = string.Empty;
        SolidColorBrush _messageColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        public SeriesMessage() { }

        public SeriesMessage(string msg, SolidColorBrush messageColor)
        {
            _messagetext = msg;
            _messageColor = messageColor;
        }

        public string MessageText
        {
            set { _messagetext = value; }
            get { return _messagetext; }
        }

        public SolidColorBrush MessageColor
        {
            set { _messageColor = value; }
            get { return _messageColor; }
        }

    }
}
