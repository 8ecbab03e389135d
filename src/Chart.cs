using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using C = TeltaTro.RasterEngine.UI.ChartControl.Commands;
using resx = TeltaTro.RasterEngine.UI.Resources.Strings;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// Chart control built from template parts. The mouse and zoom code dereferences PART_DataPanel
    /// without null checks, so the template must supply it; the root and the thumb are optional.
    /// </summary>
    [TemplatePart(Name = "PART_ChartTemplateRoot", Type = typeof(Border))]
    [TemplatePart(Name = "PART_PanningThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_GridLinesPanel", Type = typeof(GridLinesPanel))]
    [TemplatePart(Name = "PART_DataPanel", Type = typeof(Border))]
    [TemplatePart(Name = "PART_MouseMarkerPanelBorder", Type = typeof(Border))]
    public class Chart : Control, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// A series with more than this many points switches the chart into NoDrawMode. A series of
        /// exactly 7500 points is still drawn.
        /// </summary>
        public const int PointLimit = 7500;
        /// <summary>
        /// Each step multiplies or divides Zoom by 2^0.2, about 1.1487, so five steps in one
        /// direction double or halve it. From 1, five zoom-in steps give 2 and ten give 4.
        /// </summary>
        private static readonly double ZoomFactor = Math.Pow(2, 0.2);

        private Border partChartTemplateRoot;
        private Thumb partPanningThumb;
        private Border partDataPanel;
        /// <summary>
        /// Becomes true once OnChartTemplateLoaded has computed the initial Scale and Offset. Size
        /// changes are ignored before that, and the loaded handler does nothing after it.
        /// </summary>
        private bool loadingComplete;

        /// <summary>
        /// Offset captured when a panning drag starts.
        /// </summary>
        private double dragX;
        private double dragY;

        internal const int DesiredTicksCountX = 20;
        internal const int DesiredTicksCountY = 20;

        private System.Windows.Point mousePoint = new System.Windows.Point();
        private System.Windows.Point? markerPoint = null;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Initialised with an empty delegate, so the event is never null and can be raised without
        /// a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion Public Events

        #region Public Constructors

        static Chart()
        {
            ShowOuterFrameProperty = DependencyProperty.Register("ShowOuterFrame", typeof(ChartOuterFrame), typeof(Chart), new FrameworkPropertyMetadata(ChartOuterFrame.Left | ChartOuterFrame.Bottom, OnShowOuterFrameChanged));
            OuterFrameBrushProperty = DependencyProperty.Register("OuterFrameBrush", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Black, OnOuterFrameBrushChanged));
            ShowXAxisProperty = DependencyProperty.Register("ShowXAxis", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false, OnShowXAxisChanged));
            ShowYAxisProperty = DependencyProperty.Register("ShowYAxis", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false, OnShowYAxisChanged));
            AxisBrushProperty = DependencyProperty.Register("AxisBrush", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Black, OnAxisBrushChanged));
            XAxisLabelProperty = DependencyProperty.Register("XAxisLabel", typeof(string), typeof(Chart), new PropertyMetadata("X", OnXAxisLabelChanged));
            YAxisLabelProperty = DependencyProperty.Register("YAxisLabel", typeof(string), typeof(Chart), new PropertyMetadata("Y", OnYAxisLabelChanged));
            ShowHorizontalGridLinesProperty = DependencyProperty.Register("ShowHorizontalGridLines", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(true, OnShowHorizontalGridLinesChanged));
            ShowVerticalGridLinesProperty = DependencyProperty.Register("ShowVerticalGridLines", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(true, OnShowVerticalGridLinesChanged));
            MajorGridLineBrushProperty = DependencyProperty.Register("MajorGridLineBrush", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Silver, OnMajorGridLineBrushChanged));
            MinorGridLineBrushProperty = DependencyProperty.Register("MinorGridLineBrush", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Silver, OnMinorGridLineBrushChanged));
            SmoothLinesProperty = DependencyProperty.Register("SmoothLines", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false, OnSmoothLinesChanged));
            AllowPanningProperty = DependencyProperty.Register("AllowPanning", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(true, OnAllowPanningChanged));
            AllowSelectionProperty = DependencyProperty.Register("AllowSelection", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(true));
            UseBlurredBackgroundForTextProperty = DependencyProperty.Register("UseBlurredBackgroundForText", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false));
            ChartTypeProperty = DependencyProperty.Register("ChartType", typeof(ChartType), typeof(Chart), new PropertyMetadata(ChartType.LineChart));
            DoubleClickModeProperty = DependencyProperty.Register("DoubleClickMode", typeof(ChartClickModes), typeof(Chart), new PropertyMetadata(ChartClickModes.ZoomToPoint));
            MarkerProperty = DependencyProperty.Register("Marker", typeof(Marker), typeof(Chart), new PropertyMetadata(Marker.None));
            IsMarkingEnabledPropertyKey = DependencyProperty.RegisterReadOnly("IsMarkingEnabled", typeof(bool), typeof(Chart), new PropertyMetadata(false));
            // A read-only property's public DependencyProperty is taken from its key, so the key
            // must be registered first.
            IsMarkingEnabledProperty = IsMarkingEnabledPropertyKey.DependencyProperty;
            MarkerStyleProperty = DependencyProperty.Register("MarkerStyle", typeof(MarkerStyle), typeof(Chart), new PropertyMetadata(MarkerStyle.CrossHair));
            MarkerLineBrushProperty = DependencyProperty.Register("MarkerLineBrush", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Red));
            MarkerForegroundProperty = DependencyProperty.Register("MarkerForeground", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.Black));
            MarkerBackgroundProperty = DependencyProperty.Register("MarkerBackground", typeof(Brush), typeof(Chart), new FrameworkPropertyMetadata(Brushes.White));
            // MinX and MinY bind two-way by default, so the range recomputed from the data flows
            // back to bound sources. Every change re-runs ZoomForAxisChange.
            MinXProperty = DependencyProperty.Register("MinX", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAxisValueChanged));
            MinYProperty = DependencyProperty.Register("MinY", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAxisValueChanged));
            OffsetProperty = DependencyProperty.Register("Offset", typeof(Point), typeof(Chart), new PropertyMetadata(new Point(0.0, 0.0)));
            DesiredAspectRatioProperty = DependencyProperty.Register("DesiredAspectRatio", typeof(Point?), typeof(Chart), new FrameworkPropertyMetadata(null, OnDesiredAspectRatioChanged));
            // Scale is data units per pixel. Only the chart can set it, and every value passes
            // through OnCoerceScaleValue.
            ScalePropertyKey = DependencyProperty.RegisterReadOnly("Scale", typeof(Point), typeof(Chart), new FrameworkPropertyMetadata(new Point(1, 1), OnScaleValueChanged, OnCoerceScaleValue));
            ScaleProperty = ScalePropertyKey.DependencyProperty;
            ZoomProperty = DependencyProperty.Register("Zoom", typeof(Point), typeof(Chart), new FrameworkPropertyMetadata(new Point(1, 1), null, CoerceZoomValueCallback));
            DisableVerticalZoomProperty = DependencyProperty.Register("DisableVerticalZoom", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false));
            DisableHorizontalZoomProperty = DependencyProperty.Register("DisableHorizontalZoom", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(false, OnDisableHorizontalZoomChanged));
            IsMouseWheelZoomEnabledProperty = DependencyProperty.Register("IsMouseWheelZoomEnabled", typeof(bool), typeof(Chart), new FrameworkPropertyMetadata(true, OnIsMouseWheelZoomEnabledChanged));
            ChartItemCollectionProperty = DependencyProperty.Register("ChartItemCollection", typeof(ObservableCollection<ChartItem>), typeof(Chart), new PropertyMetadata(new ObservableCollection<ChartItem>(), OnChartItemCollectionChanged, OnCoerceChartItemCollection));
            DataCollectionProperty = DependencyProperty.Register("DataCollection", typeof(ObservableCollection<DataSeries>), typeof(Chart), new PropertyMetadata(new ObservableCollection<DataSeries>(), OnDataCollectionChanged));
            SelectedDataSeriesProperty = DependencyProperty.Register("SelectedDataSeries", typeof(DataSeries), typeof(Chart), new FrameworkPropertyMetadata(null, OnSelectedDataSeriesChanged, CoerceSelectedDataSeries));
            MouseInteractionModeProperty = DependencyProperty.Register("MouseInteractionMode", typeof(MouseInteractionMode), typeof(Chart), new PropertyMetadata(MouseInteractionMode.Select, OnMouseInteractionModeChanged));
            ResetChartCommandPropertyKey = DependencyProperty.RegisterReadOnly("ResetChartCommand", typeof(ICommand), typeof(Chart), new PropertyMetadata(null));
            ResetChartCommandProperty = ResetChartCommandPropertyKey.DependencyProperty;
            SelectDataSeriesCommandPropertyKey = DependencyProperty.RegisterReadOnly("SelectDataSeriesCommand", typeof(ICommand), typeof(Chart), new PropertyMetadata(null));
            SelectDataSeriesCommandProperty = SelectDataSeriesCommandPropertyKey.DependencyProperty;
            XMaxLimitProperty = DependencyProperty.Register("XMaxLimit", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnXMaxLimitChanged));
            YMaxLimitProperty = DependencyProperty.Register("YMaxLimit", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnYMaxLimitChanged));
            SpacingXProperty = DependencyProperty.Register("SpacingX", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSpacingChanged));
            SpacingYProperty = DependencyProperty.Register("SpacingY", typeof(double), typeof(Chart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSpacingChanged));
            ChartCommandsProperty = DependencyProperty.Register("ChartCommands", typeof(IList<Commands.ChartCommand>), typeof(Chart), new PropertyMetadata(null));
            ShowContextMenuProperty = DependencyProperty.Register("ShowContextMenu", typeof(bool), typeof(Chart), new PropertyMetadata(true));
            NoDrawModeProperty = DependencyProperty.Register("NoDrawMode", typeof(bool), typeof(Chart), new PropertyMetadata(false));

            // Lets the default style keyed by the Chart type supply the template with its PART_
            // elements.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }

        public Chart()
        {
            // A collection given as a metadata default is one instance shared by every Chart, so
            // each instance gets its own collections here. Setting DataCollection also runs
            // OnDataCollectionChanged, which subscribes to the new collection.
            SetValue(ChartItemCollectionProperty, new ObservableCollection<ChartItem>());
            SetValue(DataCollectionProperty, new ObservableCollection<DataSeries>());

            ResetChartCommand = new TeltaTro.RasterEngine.UI.Common.Commands.RelayCommand(ResetChartCommandHandler);
            SelectDataSeriesCommand = new TeltaTro.RasterEngine.UI.Common.Commands.RelayCommand(SelectDataSeriesCommandHandler);

            // One MouseInteractionModeCommand per interaction mode. ResourceManager.GetString
            // returns null for a missing key, which leaves DisplayName null.
            var chartCommands = new List<TeltaTro.RasterEngine.UI.ChartControl.Commands.ChartCommand>()
                                        {
                                            new C.MouseInteractionModeCommand(this, MouseInteractionMode.Select){DisplayName = resx.ResourceManager.GetString("ContextMenuSelect"),ImageUri="Resource\\selection_16x16.png"},
                                            new C.MouseInteractionModeCommand(this, MouseInteractionMode.Panning){DisplayName = resx.ResourceManager.GetString("ContextMenuPan"),ImageUri="Resource\\grabber_16x16.png"},
                                            new C.MouseInteractionModeCommand(this, MouseInteractionMode.ZoomIn){DisplayName = resx.ResourceManager.GetString("ContextMenuZoomIn"),ImageUri="Resource\\zoom_in_16x16.png"},
                                            new C.MouseInteractionModeCommand(this, MouseInteractionMode.ZoomOut){DisplayName = resx.ResourceManager.GetString("ContextMenuZoomOut"),ImageUri="Resource\\zoom_out_16x16.png"},
                                            new C.MouseInteractionModeCommand(this, MouseInteractionMode.ZoomToSelection){DisplayName = resx.ResourceManager.GetString("ContextMenuZoomToSelection"),ImageUri="Resource\\zoom_to_selection_16x16.png"}
                                        };
            SetValue(ChartCommandsProperty, chartCommands);

            // The resource indexer used by OnMouseInteractionModeChanged also searches merged
            // dictionaries, so cursor resources from this dictionary are found there.
            Resources.MergedDictionaries.Add(TeltaTro.RasterEngine.UI.Common.SharedDictionaryManager.SharedDictionary("/TeltaTro.RasterEngine.UI.ChartControl;component/Themes/Chart.xaml"));
        }

        #endregion Public Constructors

        #region internal MaxX, MaxY, MarkerPoint, MousePoint properties

        private double maxX = 1000;

        /// <summary>
        /// The range maximum is kept in a field. Writing it also writes XMaxLimit, which re-runs
        /// ZoomForAxisChange when the value differs. A NaN value is never stored, because the
        /// change test is false for NaN.
        /// </summary>
        internal double MaxX
        {
            get { return maxX; }
            set
            {
                if (Math.Abs(maxX - value) > 0)
                {
                    maxX = value;
                    XMaxLimit = maxX;
                    PropertyChanged.RaiseEvent(this, "MaxX");
                }
            }
        }

        private double maxY = 1000;

        internal double MaxY
        {
            get { return maxY; }
            set
            {
                // Math.Abs(a - b) > 0 is false when either value is NaN, so a NaN maximum is never
                // stored.
                if (Math.Abs(maxY - value) > 0)
                {
                    maxY = value;
                    // A flat range, where MinY equals the new maximum, is widened down to zero:
                    // points all at y = 5 give a range of 0 to 5. Writing MinY re-runs
                    // ZoomForAxisChange.
                    if (MinY == maxY)
                    {
                        MinY = 0;
                    }
                    // If both ends are then zero, as with points all at y = 0, the maximum becomes
                    // 1, so the range never has zero height.
                    if (MinY == maxY && maxY == 0)
                    {
                        maxY = 1;
                    }
                    YMaxLimit = maxY;
                    PropertyChanged.RaiseEvent(this, "MaxY");
                }
            }
        }

        public System.Windows.Point? MarkerPoint
        {
            get { return markerPoint; }
            set
            {
                if (markerPoint != value)
                {
                    markerPoint = value;
                    PropertyChanged.RaiseEvent(this, "MarkerPoint");
                }
            }
        }

        public Point MousePoint
        {
            get { return mousePoint; }
            set
            {
                if (mousePoint != value)
                {
                    mousePoint = value;
                    PropertyChanged.RaiseEvent(this, "MousePoint");
                }
            }
        }

        #endregion internal MaxX, MaxY, MarkerPoint, MousePoint properties

        #region ChartPanelHeight, ChartPanelWidth dependency property

        /// <summary>
        /// Zero until the template supplies PART_DataPanel.
        /// </summary>
        public double ChartPanelHeight
        {
            get { if (partDataPanel != null) {
                    return partDataPanel.ActualHeight;
                                             }
                return 0; }
        }

        public double ChartPanelWidth
        {
            get { if (partDataPanel != null) {
                    return partDataPanel.ActualWidth;
                                             }
                return 0; }
        }

        #endregion ChartPanelHeight, ChartPanelWidth dependency property

        #region Overriden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            partChartTemplateRoot = GetTemplateChild("PART_ChartTemplateRoot") as Border;
            partPanningThumb = GetTemplateChild("PART_PanningThumb") as Thumb;
            partDataPanel = GetTemplateChild("PART_DataPanel") as Border;
            // Detached first, so a template applied again zooms once per double click or wheel
            // step.
            this.MouseDoubleClick -= DoubleClickZoom;
            this.MouseDoubleClick += DoubleClickZoom;
            this.MouseWheel -= MouseWheelZoom;
            this.MouseWheel += MouseWheelZoom;

            // Any mouse button press gives the chart keyboard focus.
            this.MouseDown += (o, e) => { Focus(); };

            if (partChartTemplateRoot != null)
            {
                // Loaded computes the initial Scale and Offset; SizeChanged keeps the view
                // anchored to the centre on resize.
                partChartTemplateRoot.Loaded += OnChartTemplateLoaded;
                partChartTemplateRoot.SizeChanged += OnChartTemplateSizeChanged;
                partChartTemplateRoot.MouseMove += OnMouseMove;
                partChartTemplateRoot.MouseLeave += OnMouseLeave;
            }
            if (partPanningThumb != null)
            {
                partPanningThumb.DragStarted += OnPanningThumbDragStarted;
                partPanningThumb.DragDelta += OnPanningThumbDragDelta;
            }
        }

        /// <summary>
        /// Leaving the template root stops point tracking.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            IsMarkingEnabled = false;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Focus();
            }
            // Nothing is mapped until the data panel has a height.
            if (partDataPanel.ActualHeight > 0)
            {
                var point = e.GetPosition(partDataPanel);
                // Maps the pointer from panel pixels to data coordinates. Offset is added and y is
                // flipped, because panel y grows downward while data y grows upward. With height
                // 400, point.Y 100, Offset.Y 0, Scale.Y 1 and Zoom.Y 1, dy is 300.
                var dy = (ChartPanelHeight - point.Y + Offset.Y) * Scale.Y / Zoom.Y;
                var dx = (point.X + Offset.X) * Scale.X / Zoom.X;
                MousePoint = new System.Windows.Point(dx, dy);
                // A NullDataSeries counts as no selection, so the free mouse marker is used
                // instead.
                if (SelectedDataSeries != null && !(SelectedDataSeries is NullDataSeries))
                {
                    SelectPointOnDataSeries(dx, dy);
                }
                else
                {
                    if (Marker == Marker.MouseMarker)
                    {
                        IsMarkingEnabled = true;
                        MarkerPoint = e.GetPosition(partDataPanel);
                    }
                    else
                    {
                        MarkerPoint = null;
                    }
                }
            }
        }

        /// <summary>
        /// Snaps the marker to a point of the selected series. Only the two point markers track a
        /// series; any other Marker turns marking off again.
        /// </summary>
        private void SelectPointOnDataSeries(double mx, double my)
        {
            IsMarkingEnabled = true;
            if (Marker == Marker.PointToPointMarker)
            {
                // The point-to-point marker uses NearestPoint and the nearest-point marker uses
                // NearestPoint2D. In both branches SelectedPoint and MarkerPoint refer to the same
                // data point.
                var npoint = SelectedDataSeries.NearestPoint(new System.Windows.Point(mx, my));
                // This is the inverse of the mapping in OnMouseMove, turning the chosen data point
                // back into panel pixels. With height 400, Scale 1, Zoom 1 and zero Offset, data y
                // 300 gives py 100.
                var px = npoint.X * Zoom.X / Scale.X - Offset.X;
                var py = ChartPanelHeight - npoint.Y * Zoom.Y / Scale.Y + Offset.Y;
                SelectedDataSeries.SelectedPoint = npoint;
                MarkerPoint = new System.Windows.Point(px, py);
            }
            else if (Marker == Marker.NearestPointMarker)
            {
                var npoint = SelectedDataSeries.NearestPoint2D(new System.Windows.Point(mx, my));
                var px = npoint.X * Zoom.X / Scale.X - Offset.X;
                var py = ChartPanelHeight - npoint.Y * Zoom.Y / Scale.Y + Offset.Y;
                MarkerPoint = new System.Windows.Point(px, py);
                SelectedDataSeries.SelectedPoint = npoint;
            }
            else
            {
                IsMarkingEnabled = false;
            }
        }

        #endregion Overriden Methods

        #region Part event handlers

        /// <summary>
        /// Centre of the chart area in pixels. It stays (0, 0) until the template has loaded and is
        /// the target for Center and ZoomPointToCenter.
        /// </summary>
        private System.Windows.Point centerPoint = new System.Windows.Point(0, 0);

        private void OnChartTemplateSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes reported before OnChartTemplateLoaded has set the initial Scale and Offset are
            // ignored, so the first layout passes do not shift the view.
            if (!loadingComplete)
            {
                return;
            }

            centerPoint = new System.Windows.Point(e.NewSize.Width / 2, e.NewSize.Height / 2);
            var previousCenterPoint = new System.Windows.Point(e.PreviousSize.Width / 2, e.PreviousSize.Height / 2);
            // Offset is kept relative to the centre and scaled with the size. Width going from 400
            // to 800 with Offset.X 300 gives delta 100 and ratio 0.5, so delta becomes 200 and the
            // new Offset.X is 400 + 200 = 600.
            var delta = new System.Windows.Point(Offset.X - previousCenterPoint.X, Offset.Y - previousCenterPoint.Y);
            var deltaWidthRatio = e.PreviousSize.Width / e.NewSize.Width;
            var deltaHeightRatio = e.PreviousSize.Height / e.NewSize.Height;
            delta = new System.Windows.Point(delta.X / deltaWidthRatio, delta.Y / deltaHeightRatio);
            var dx = delta.X + centerPoint.X;
            var dy = delta.Y + centerPoint.Y;

            Offset = new System.Windows.Point(dx, dy);

            // Scale is recomputed as data units per pixel over the whole control, using the
            // XMaxLimit/YMaxLimit range, so the same range maps onto the new size.
            Scale = new System.Windows.Point((XMaxLimit - MinX) / this.ActualWidth, (YMaxLimit - MinY) / this.ActualHeight);

            // ChartPanelWidth and ChartPanelHeight are plain getters, so listeners learn of
            // changes only through these events. Each event is raised only when that dimension
            // actually changed.
            if (Math.Abs(deltaWidthRatio - 1) > 0)
            {
                PropertyChanged.RaiseEvent(this, () => ChartPanelWidth);
            }

            if (Math.Abs(deltaHeightRatio - 1) > 0)
            {
                PropertyChanged.RaiseEvent(this, () => ChartPanelHeight);
            }
        }

        /// <summary>
        /// Handed to the zoom-to-selection adorner as a delegate, so the adorner can read the
        /// current panel size rather than a copy.
        /// </summary>
        private System.Windows.Size ChartBounds()
        {
            return new Size(ChartPanelWidth, ChartPanelHeight);
        }

        /// <summary>
        /// Sets the initial Scale and Offset once. It uses the panel size if the panel is laid out,
        /// otherwise the control size. A zero-width range falls back to the pixel size, which gives
        /// Scale 1 on that axis.
        /// </summary>
        private void OnChartTemplateLoaded(object sender, RoutedEventArgs e)
        {
            if (loadingComplete)
            {
                return;
            }
            centerPoint = new System.Windows.Point(partDataPanel.ActualWidth / 2, partDataPanel.ActualHeight / 2);
            var actualWidth = ChartPanelWidth > 0 ? ChartPanelWidth : this.ActualWidth;
            var actualHeight = ChartPanelHeight > 0 ? ChartPanelHeight : this.ActualHeight;
            // MinX 0, maxX 1000 and a width of 500 give Scale.X = 2 data units per pixel.
            var xDelta = maxX - MinX == 0 ? actualWidth : maxX - MinX;
            var yDelta = maxY - MinY == 0 ? actualHeight : maxY - MinY;
            Scale = new Point(xDelta / actualWidth, yDelta / actualHeight);
            // Offset is moved by the pixel position of (MinX, MinY), added to the current Offset.
            Point offset = DataPointToPixelPoint(this, MinX, MinY);
            OffsetChartBy(offset);
            // Set last, so OnChartTemplateSizeChanged ignores sizes reported before the initial
            // values exist.
            loadingComplete = true;
        }

        private void OnPanningThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            dragX = Offset.X;
            dragY = Offset.Y;
        }

        private void OnPanningThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // With panning off, the drag still runs but Offset is left unchanged.
            if (!AllowPanning)
            {
                return;
            }

            double horizontalChange = e.HorizontalChange;
            double verticalChange = e.VerticalChange;

            // The change is treated as measured from the drag start, which is why it is applied to
            // dragX and dragY rather than to the current Offset. The content follows the mouse:
            // it moves right as Offset.X falls and down as Offset.Y grows.
            var newX = dragX - horizontalChange;
            var newY = dragY + verticalChange;

            Offset = new Point(newX, newY);
        }

        #endregion Part event handlers

        #region public methods

        /// <summary>
        /// Converts a data point to a point on the chart panel. If Offset is originally (0,0)
        /// then this function will convert a data point to a point in the panel's coordinate system, i.e.
        /// The top left corner of the panel is the origin.
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="dataPointX"></param>
        /// <param name="dataPointY"></param>
        /// <returns></returns>
        public static Point DataPointToPixelPoint(Chart chart, double dataPointX, double dataPointY)
        {
            if (chart == null)
            {
                throw new ArgumentNullException("chart");
            }
            // pixel = data × Zoom ÷ Scale. Data x 100 with Scale.X 2 gives 50 at Zoom.X 1 and 100
            // at Zoom.X 2. Offset is not applied and y is not flipped.
            return new Point(dataPointX * chart.Zoom.X / chart.Scale.X, dataPointY * chart.Zoom.Y / chart.Scale.Y);
        }

        public static Point DataPointToPixelPoint(Chart chart, Point dataPoint)
        {
            return DataPointToPixelPoint(chart, dataPoint.X, dataPoint.Y);
        }

        /// <summary>
        /// Converts a coordinate in the panel coordinate system to one in chart data coordinate system
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="pixelPointX"></param>
        /// <param name="pixelPointY"></param>
        /// <returns></returns>
        public static Point PixelPointToDataPoint(Chart chart, double pixelPointX, double pixelPointY)
        {
            if (chart == null)
            {
                throw new ArgumentNullException("chart");
            }
            // Inverse of DataPointToPixelPoint: pixel 50 with Scale.X 2 and Zoom.X 1 gives data
            // 100.
            return new Point(pixelPointX * chart.Scale.X / chart.Zoom.X, pixelPointY * chart.Scale.Y / chart.Zoom.Y);
        }

        public static Point PixelPointToDataPoint(Chart chart, Point pixelPoint)
        {
            return PixelPointToDataPoint(chart, pixelPoint.X, pixelPoint.Y);
        }

        /// <summary>
        /// Moves the chart by offsetting Offset relatively by deltaX, deltaY
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void OffsetChartBy(double deltaX, double deltaY)
        {
            Offset = new Point(Offset.X + deltaX, Offset.Y + deltaY);
        }

        /// <summary>
        /// Moves the chart by offsetting Offset relatively by deltaX, deltaY
        /// </summary>
        /// <param name="delta"></param>
        public void OffsetChartBy(System.Windows.Point delta)
        {
            OffsetChartBy(delta.X, delta.Y);
        }

        /// <summary>
        /// Forces a refresh of Data
        /// </summary>
        public void Invalidate()
        {
            // Raises a change for DataCollection without replacing it, so listeners re-read the
            // data.
            PropertyChanged.RaiseEvent(this, () => DataCollection);
        }

        /// <summary>
        /// Zooms to show the default chart view
        /// </summary>
        public void ResetChart()
        {
            // Zoom goes back to 1 and Offset to the pixel position of (MinX, MinY); this is the
            // state IsFitToWindow tests for.
            Zoom = new Point(1, 1);
            Offset = DataPointToPixelPoint(this, MinX, MinY);
            // OnChartTemplateLoaded returns at once when loadingComplete is set, so after the
            // first load only the two assignments above take effect.
            OnChartTemplateLoaded(null, new RoutedEventArgs());
        }

        private void ResetChartCommandHandler(object obj)
        {
            ResetChart();
        }

        /// <summary>
        /// Checks if the chart is zoomed and scrolled to be able to see all data
        /// </summary>
        /// <returns></returns>
        public bool IsFitToWindow()
        {
            // Fit means Zoom is exactly (1, 1) and Offset is exactly at the pixel position of
            // (MinX, MinY). The comparisons are exact, so any rounding drift reports false.
            bool isFit = !(Math.Abs(Zoom.X - 1) > 0);
            if (Math.Abs(Zoom.Y - 1) > 0)
            {
                isFit = false;
            }

            var panelTopLeftPoint = DataPointToPixelPoint(this, MinX, MinY);
            if (Math.Abs(Offset.X - panelTopLeftPoint.X) > 0)
            {
                isFit = false;
            }
            if (Math.Abs(Offset.Y - panelTopLeftPoint.Y) > 0)
            {
                isFit = false;
            }
            return isFit;
        }

        public static bool HasMinimalDifference(double value1, double value2, int units)
        {
            // Compares doubles by their distance in units in the last place. The raw bit patterns
            // of two same-signed doubles differ by the number of representable values between
            // them. 1.0 and the next larger double differ by 1, so units = 1 accepts them and
            // units = 0 accepts only equal values.
            long lValue1 = BitConverter.DoubleToInt64Bits(value1);
            long lValue2 = BitConverter.DoubleToInt64Bits(value2);

            // If the signs are different, return false except for +0 and -0.
            if ((lValue1 >> 63) != (lValue2 >> 63))
            {
                // Across signs, only +0 and -0 are accepted, since they compare equal. Any other
                // pair with different signs is rejected, however close the values are.
                if (value1 == value2)
                {
                    return true;
                }
                return false;
            }

            // With equal sign bits the subtraction cannot overflow a long. A negative units value
            // rejects every pair.
            long diff = Math.Abs(lValue1 - lValue2);
            if (diff <= units)
            {
                return true;
            }

            return false;
        }

        #region internal useBitmap properties

        private bool useBitmapCache = true;

        public void UseBitmapCache(bool useCache)
        {
            useBitmapCache = useCache;
        }

        internal bool UseBitmapCache()
        {
            return useBitmapCache;
        }

        #endregion internal useBitmap properties

        private void SelectDataSeriesCommandHandler(object commandParameter)
        {
            if (commandParameter != null && !string.IsNullOrWhiteSpace(commandParameter.ToString()))
            {
                bool isSelected;
                // bool.TryParse leaves false for text that is not a boolean, so such a parameter
                // deselects every series. A null or blank parameter changes nothing.
                bool.TryParse(commandParameter.ToString(), out isSelected);
                IsMarkingEnabled = isSelected;

                foreach (DataSeries dataSeries in DataCollection)
                {
                    dataSeries.IsSelected = isSelected;
                }
            }
        }

        #endregion public methods

        #region public ShowOuterFrame dependency property

        private static void OnShowOuterFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ShowOuterFrameChanged();
        }

        private void ShowOuterFrameChanged()
        {
            PropertyChanged.RaiseEvent(this, () => ShowOuterFrame);
        }

        /// <summary>
        /// Sets whether chart shows an outer frame stretching from axis (0,0).
        /// Can be any combination of 4 sides.
        /// </summary>
        public ChartOuterFrame ShowOuterFrame
        {
            get { return (ChartOuterFrame)GetValue(ShowOuterFrameProperty); }
            set { SetValue(ShowOuterFrameProperty, value); }
        }

        /// <summary>
        /// Defines whether chart shows an outer frame stretching from axis (0,0).
        /// Can be any combination of 4 sides.
        /// </summary>
        public static readonly DependencyProperty ShowOuterFrameProperty;

        #endregion public ShowOuterFrame dependency property

        #region public OuterFrameBrush dependency property

        private static void OnOuterFrameBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).OnOuterFrameBrushChanged();
        }

        private void OnOuterFrameBrushChanged()
        {
            PropertyChanged.RaiseEvent(this, () => OuterFrameBrush);
        }

        /// <summary>
        /// Brush for the outer frame. Should be frozen.
        /// </summary>
        public Brush OuterFrameBrush
        {
            get { return (Brush)GetValue(OuterFrameBrushProperty); }
            set
            {
                // Freeze throws for a null value and for a brush that cannot be frozen, and the
                // caller's own brush becomes unmodifiable. Bindings, styles and XAML write through
                // SetValue and skip this setter, so brushes set that way are not frozen here.
                value.Freeze();
                SetValue(OuterFrameBrushProperty, value);
            }
        }

        /// <summary>
        /// Brush for the outer frame. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty OuterFrameBrushProperty;

        #endregion public OuterFrameBrush dependency property

        #region public ShowXAxis dependency property

        private static void OnShowXAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ShowXAxisChanged();
        }

        private void ShowXAxisChanged()
        {
            PropertyChanged.RaiseEvent(this, () => ShowXAxis);
        }
        /// <summary>
        /// Defines if x axis should be shown
        /// </summary>
        public bool ShowXAxis
        {
            get { return (bool)GetValue(ShowXAxisProperty); }
            set { SetValue(ShowXAxisProperty, value); }
        }
        /// <summary>
        /// Defines if x axis should be shown
        /// </summary>
        public static readonly DependencyProperty ShowXAxisProperty;

        #endregion public ShowXAxis dependency property

        #region public ShowYAxis dependency property

        private static void OnShowYAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ShowYAxisChanged();
        }

        private void ShowYAxisChanged()
        {
            PropertyChanged.RaiseEvent(this, () => ShowYAxis);
        }

        /// <summary>
        /// Defines if y axis should be shown
        /// </summary>

        public bool ShowYAxis
        {
            get { return (bool)GetValue(ShowYAxisProperty); }
            set
            {
                SetValue(ShowYAxisProperty, value);
                PropertyChanged.RaiseEvent(this, "ShowYAxis");
            }
        }

        /// <summary>
        /// Defines if y axis should be shown
        /// </summary>
        public static readonly DependencyProperty ShowYAxisProperty;

        #endregion public ShowYAxis dependency property

        #region public AxisBrush dependency property

        private static void OnAxisBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).OnAxisBrushChanged();
        }

        private void OnAxisBrushChanged()
        {
            PropertyChanged.RaiseEvent(this, "OnAxisBrushChanged");
        }

        /// <summary>
        /// Brush to use for the axis. Should be frozen.
        /// </summary>
        public Brush AxisBrush
        {
            get { return (Brush)GetValue(AxisBrushProperty); }
            set
            {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(AxisBrushProperty, value);
            }
        }

        /// <summary>
        /// Brush to use for the axis. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty AxisBrushProperty;

        #endregion public AxisBrush dependency property

        #region public XAxisLabel dependency property

        private static void OnXAxisLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).XAxisLabelChanged();
        }

        private void XAxisLabelChanged()
        {
            PropertyChanged.RaiseEvent(this, "XAxisLabelChanged");
        }

        /// <summary>
        /// Label for the X axis
        /// </summary>
        public string XAxisLabel
        {
            get { return (string)GetValue(XAxisLabelProperty); }
            set { SetValue(XAxisLabelProperty, value); }
        }

        /// <summary>
        /// Label for the X axis
        /// </summary>
        public static readonly DependencyProperty XAxisLabelProperty;

        #endregion public XAxisLabel dependency property

        #region public YAxisLabel dependency property

        private static void OnYAxisLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).YAxisLabelChanged();
        }

        private void YAxisLabelChanged()
        {
            PropertyChanged.RaiseEvent(this, "YAxisLabelChanged");
        }

        /// <summary>
        /// Label for the Y axis
        /// </summary>
        public string YAxisLabel
        {
            get { return (string)GetValue(YAxisLabelProperty); }
            set { SetValue(YAxisLabelProperty, value); }
        }

        /// <summary>
        /// Label for the Y axis
        /// </summary>
        public static readonly DependencyProperty YAxisLabelProperty;

        #endregion public YAxisLabel dependency property

        #region public ShowHorizontalGridLines property

        private static void OnShowHorizontalGridLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ShowHorizontalGridLinesChanged();
        }

        private void ShowHorizontalGridLinesChanged()
        {
            PropertyChanged.RaiseEvent(this, () => ShowHorizontalGridLines);
        }

        /// <summary>
        /// Defines whether we should show horizontal grid lines. Horizontal lines are at
        /// regular intervals (in relation to the y axis values) on the y axis.
        /// </summary>
        public bool ShowHorizontalGridLines
        {
            get { return (bool)GetValue(ShowHorizontalGridLinesProperty); }
            set { SetValue(ShowHorizontalGridLinesProperty, value); }
        }

        /// <summary>
        /// Defines whether we should show horizontal grid lines. Horizontal lines are at
        /// regular intervals (in relation to the y axis values) on the y axis.
        /// </summary>
        public static readonly DependencyProperty ShowHorizontalGridLinesProperty;

        #endregion public ShowHorizontalGridLines property

        #region public ShowVerticalGridLines property

        private static void OnShowVerticalGridLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ShowVerticalGridLinesChanged();
        }

        private void ShowVerticalGridLinesChanged()
        {
            PropertyChanged.RaiseEvent(this, () => ShowVerticalGridLines);
        }

        /// <summary>
        /// Defines whether we should show vertical grid lines. Vertical lines are at
        /// regular intervals (in relation to the x axis values) on the x axis.
        /// </summary>
        public bool ShowVerticalGridLines
        {
            get { return (bool)GetValue(ShowVerticalGridLinesProperty); }
            set { SetValue(ShowVerticalGridLinesProperty, value); }
        }

        /// <summary>
        /// Defines whether we should show vertical grid lines. Vertical lines are at
        /// regular intervals (in relation to the x axis values) on the x axis.
        /// </summary>
        public static readonly DependencyProperty ShowVerticalGridLinesProperty;

        #endregion public ShowVerticalGridLines property

        #region public MajorGridLineBrush dependency property

        private static void OnMajorGridLineBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).MajorGridLineBrushChanged();
        }

        private void MajorGridLineBrushChanged()
        {
            PropertyChanged.RaiseEvent(this, () => MajorGridLineBrush);
        }

        /// <summary>
        /// Brush to use for the major gridlines, applied in step size defined by
        /// SpacingX and SpacingY. Should be frozen.
        /// </summary>
        public Brush MajorGridLineBrush
        {
            get { return (Brush)GetValue(MajorGridLineBrushProperty); }
            set
            {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(MajorGridLineBrushProperty, value);
            }
        }

        /// <summary>
        /// Brush to use for the major gridlines, applied in step size defined by
        /// SpacingX and SpacingY. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty MajorGridLineBrushProperty;

        #endregion public MajorGridLineBrush dependency property

        #region public MinorGridLineBrush dependency property

        private static void OnMinorGridLineBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).MinorGridLineBrushChanged();
        }

        private void MinorGridLineBrushChanged()
        {
            PropertyChanged.RaiseEvent(this, () => MinorGridLineBrush);
        }

        /// <summary>
        /// Brush to use for minor gridlines. Should be frozen.
        /// </summary>
        public Brush MinorGridLineBrush
        {
            get { return (Brush)GetValue(MinorGridLineBrushProperty); }
            set {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(MinorGridLineBrushProperty, value); }
        }

        /// <summary>
        /// Brush to use for minor gridlines. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty MinorGridLineBrushProperty;

        #endregion public MinorGridLineBrush dependency property

        #region public SmoothLines dependency property

        private static void OnSmoothLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).SmoothLinesChanged((bool)(e.NewValue));
        }

        private void SmoothLinesChanged(bool isSmooth)
        {
            if (partChartTemplateRoot != null)
            {
                // EdgeMode is set on the template root and inherits to the drawing inside it;
                // Aliased gives crisp, unsmoothed edges. The value is applied only if the root
                // already exists when the property changes.
                partChartTemplateRoot.SetValue(RenderOptions.EdgeModeProperty, isSmooth ? EdgeMode.Unspecified : EdgeMode.Aliased);
            }
            PropertyChanged.RaiseEvent(this, "SmoothLinesChanged");
        }

        /// <summary>
        /// Gets or sets if Chart should smooth displayed drawings. If we want crisp,
        /// jaggy lines, this should be false. Otherwise set this to true.
        /// </summary>
        public bool SmoothLines
        {
            get { return (bool)GetValue(SmoothLinesProperty); }
            set { SetValue(SmoothLinesProperty, value); }
        }

        /// <summary>
        /// Defines whether Chart should smooth displayed drawings. False by default.
        /// </summary>
        public static readonly DependencyProperty SmoothLinesProperty;

        #endregion public SmoothLines dependency property

        #region public AllowPanning property

        private static void OnAllowPanningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).OnAllowPanningChanged();
        }

        private void OnAllowPanningChanged()
        {
            PropertyChanged.RaiseEvent(this, "OnAllowPanningChanged");
        }

        /// <summary>
        /// Specifies whether a user should be allowed to pan the Chart via the UI
        /// </summary>
        public bool AllowPanning
        {
            get { return (bool)GetValue(AllowPanningProperty); }
            set { SetValue(AllowPanningProperty, value); }
        }
        /// <summary>
        /// Defines whether a user should be allowed to pan the Chart via the UI
        /// </summary>
        public static readonly DependencyProperty AllowPanningProperty;

        #endregion public AllowPanning property

        #region public AllowSelection property

        /// <summary>
        /// Specifies whether a user should be allowed to select datapoints via the UI
        /// </summary>
        public bool AllowSelection
        {
            get { return (bool)GetValue(AllowSelectionProperty); }
            set { SetValue(AllowSelectionProperty, value); PropertyChanged.RaiseEvent(this, "AllowSelection"); }
        }

        /// <summary>
        /// Defines whether a user should be allowed to select datapoints via the UI
        /// </summary>
        public static readonly DependencyProperty AllowSelectionProperty;

        #endregion public AllowSelection property

        #region public UseBlurredBackgroundForText property

        /// <summary>
        /// Defines whether a blurred background should be used for text on
        /// the axes labels in attempt to improve their readability over lines.
        /// Note that text with a background is blurred only.
        /// </summary>
        public bool UseBlurredBackgroundForText
        {
            get { return (bool)GetValue(UseBlurredBackgroundForTextProperty); }
            set { SetValue(UseBlurredBackgroundForTextProperty, value); PropertyChanged.RaiseEvent(this, "UseBlurredBackgroundForText"); }
        }

        /// <summary>
        /// Defines whether a blurred background should be used for text on
        /// the axes labels in attempt to improve their readability over lines.
        /// Note that text with a background is blurred only.
        /// </summary>
        public static readonly DependencyProperty UseBlurredBackgroundForTextProperty;

        #endregion public UseBlurredBackgroundForText property

        #region public ChartType property

        /// <summary>
        /// The way how individual subsequent points should be connected. Currently only line chart.
        /// </summary>
        public ChartType ChartType
        {
            get { return (ChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); PropertyChanged.RaiseEvent(this, "ChartType"); }
        }

        /// <summary>
        /// The way how individual subsequent points should be connected. Currently only line chart.
        /// </summary>
        public static readonly DependencyProperty ChartTypeProperty;

        #endregion public ChartType property

        #region public DoubleClickMode property

        /// <summary>
        /// Defines what action should a chart perform on double click. No action, zoom to the click point,
        /// Center to the click point or ZoomIn to the click point
        /// </summary>
        public ChartClickModes DoubleClickMode
        {
            get { return (ChartClickModes)GetValue(DoubleClickModeProperty); }
            set { SetValue(DoubleClickModeProperty, value); PropertyChanged.RaiseEvent(this, "DoubleClickMode"); }
        }

        /// <summary>
        /// Defines what action should a chart perform on double click. No action, zoom to the click point,
        /// Center to the click point or ZoomIn to the click point
        /// </summary>
        public static readonly DependencyProperty DoubleClickModeProperty;

        #endregion public DoubleClickMode property

        #region public Marker property

        /// <summary>
        /// Defines how the marker should behave, Mouse moves to the cursor position
        /// or nearest, selected data point
        /// </summary>
        public Marker Marker
        {
            get { return (Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); PropertyChanged.RaiseEvent(this, "Marker"); }
        }

        /// <summary>
        /// Defines how the marker should behave, Mouse moves to the cursor position
        /// or nearest, selected data point
        /// </summary>
        public static readonly DependencyProperty MarkerProperty;

        /// <summary>
        /// Defines whether marking should be enabled. Marking allows tracking of the containig
        /// Datapoints.
        /// </summary>
        public bool IsMarkingEnabled
        {
            get { return (bool)GetValue(IsMarkingEnabledProperty); }
            private set { SetValue(IsMarkingEnabledPropertyKey, value); }
        }

        /// <summary>
        /// Read only dependency property also used for binding.
        /// Defines whether marking should be enabled. Marking allows tracking of the containig
        /// Datapoints.
        /// </summary>
        public static readonly DependencyPropertyKey IsMarkingEnabledPropertyKey;

        /// <summary>
        /// Read only Marker dependency property used for data bindings.
        /// Defines whether marking should be enabled. Marking allows tracking of the containig
        /// Datapoints.
        /// </summary>
        public static readonly DependencyProperty IsMarkingEnabledProperty;

        #endregion public IsMarkingEnabled property

        #region public MarkerStyle property

        /// <summary>
        /// Defines how the marker should behave, Mouse moves to the cursor position
        /// or nearest, selected data point
        /// </summary>
        public MarkerStyle MarkerStyle
        {
            get { return (MarkerStyle)GetValue(MarkerStyleProperty); }
            set { SetValue(MarkerStyleProperty, value); PropertyChanged.RaiseEvent(this, "MarkerStyle"); }
        }

        /// <summary>
        /// Defines how the marker should behave, Mouse moves to the cursor position
        /// or nearest, selected data point
        /// </summary>
        public static readonly DependencyProperty MarkerStyleProperty;

        #endregion public MarkerStyle property

        #region public MarkerLineBrush dependency property

        /// <summary>
        /// Brush to use to draw the marker. Should be frozen.
        /// </summary>
        public Brush MarkerLineBrush
        {
            get { return (Brush)GetValue(MarkerLineBrushProperty); }
            set {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(MarkerLineBrushProperty, value); PropertyChanged.RaiseEvent(this, "MarkerLineBrush"); }
        }

        /// <summary>
        /// Brush to use to draw the marker. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty MarkerLineBrushProperty;

        #endregion public MarkerLineBrush dependency property

        #region public MarkerForeground dependency property

        /// <summary>
        /// Brush for marker text. Should be frozen.
        /// </summary>
        public Brush MarkerForeground
        {
            get { return (Brush)GetValue(MarkerForegroundProperty); }
            set {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(MarkerForegroundProperty, value); PropertyChanged.RaiseEvent(this, "MarkerForeground"); }
        }

        /// <summary>
        /// Brush for marker text. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty MarkerForegroundProperty;

        #endregion public MarkerForeground dependency property

        #region public MarkerBackground dependency property

        /// <summary>
        /// Brush for marker text background. Should be frozen.
        /// </summary>
        public Brush MarkerBackground
        {
            get { return (Brush)GetValue(MarkerBackgroundProperty); }
            set {
                // Same freezing rule as OuterFrameBrush.
                value.Freeze();
                SetValue(MarkerBackgroundProperty, value); PropertyChanged.RaiseEvent(this, "MarkerBackground"); }
        }

        /// <summary>
        /// Brush for marker text background. Should be frozen.
        /// </summary>
        public static readonly DependencyProperty MarkerBackgroundProperty;

        #endregion public MarkerBackground dependency property

        #region public MinX dependency property

        /// <summary>
        /// Minimal data point X in the visible part of the chart
        /// </summary>
        public double MinX
        {
            get { return (double)GetValue(MinXProperty); }
            set
            {
                SetValue(MinXProperty, value);
            }
        }

        /// <summary>
        /// Minimal data point X in the visible part of the chart
        /// </summary>
        public static readonly DependencyProperty MinXProperty;

        private static void OnAxisValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).ZoomForAxisChange();
        }

        /// <summary>
        /// Refits Zoom and Offset to the range MinX..XMaxLimit by MinY..YMaxLimit. It does nothing
        /// until the control is loaded.
        /// </summary>
        private void ZoomForAxisChange()
        {
            if (!IsLoaded)
            {
                return;
            }

            var topLeft = DataPointToPixelPoint(this, new System.Windows.Point(MinX, YMaxLimit));
            var bottomRight = DataPointToPixelPoint(this, new System.Windows.Point(XMaxLimit, MinY));
            // Rect normalises its corners, so Width and Height are positive even though topLeft
            // has the larger y. A range 250 pixels wide at the current zoom, on a 500-pixel-wide
            // control at Zoom.X 1, gives a new Zoom.X of 2.
            Rect zoomRectangle = new Rect(topLeft, bottomRight);
            System.Windows.Point rectangleCenter = new System.Windows.Point(zoomRectangle.Left + zoomRectangle.Width / 2, zoomRectangle.Top + zoomRectangle.Height / 2);
            var newZoomX = Zoom.X * ActualWidth / zoomRectangle.Width;
            var newZoomY = Zoom.Y * ActualHeight / zoomRectangle.Height;
            var oldZoom = Zoom;
            Zoom = new System.Windows.Point(newZoomX, newZoomY);
            // Moves the view so the range centre, scaled by the zoom change, lands on centerPoint,
            // as ZoomPointToCenter does. Zoom is read after assignment so the coerced value is
            // used.
            var dx = rectangleCenter.X * Zoom.X / oldZoom.X - (centerPoint.X + Offset.X);
            var dy = rectangleCenter.Y * Zoom.Y / oldZoom.Y - (centerPoint.Y + Offset.Y);
            OffsetChartBy(dx, dy);
        }

        /// <summary>
        /// Minimal data point Y in the visible part of the chart
        /// </summary>
        public double MinY
        {
            get { return (double)GetValue(MinYProperty); }
            set
            {
                SetValue(MinYProperty, value);
            }
        }

        /// <summary>
        /// Minimal data point Y in the visible part of the chart
        /// </summary>
        public static readonly DependencyProperty MinYProperty;

        #endregion public MinY dependency property

        #region public Offset dependency property

        /// <summary>
        ///  Current offset of the Chart from axis (0,0) in pixels.
        ///  Can be bound using binding mode TwoWay. This way another
        ///  component can use Offset to adjust its rendering.
        /// </summary>
        public System.Windows.Point Offset
        {
            get { return (System.Windows.Point)this.GetValue(OffsetProperty); }
            // Offset is in pixels and has no change callback. This setter raises PropertyChanged;
            // writes through bindings or SetValue do not.
            set { this.SetValue(OffsetProperty, value); PropertyChanged.RaiseEvent(this, "Offset"); }
        }

        /// <summary>
        ///  Current offset of the Chart from axis (0,0) in pixels.
        ///  Can be bound using binding mode TwoWay. This way another
        ///  component can use Offset to adjust its rendering.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty;

        #endregion public Offset dependency property

        #region public DesiredAspectRatio dependency property

        private static void OnDesiredAspectRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart c = d as Chart;
            if (c != null)
            {
                c.DesiredAspectRatioChanged();
            }
        }

        private void DesiredAspectRatioChanged()
        {
            // Re-coercing makes the current Scale take the new ratio at once, not at its next
            // assignment.
            CoerceValue(ScaleProperty);
            PropertyChanged.RaiseEvent(this, () => DesiredAspectRatio);
        }

        /// <summary>
        /// Ratio for Chart, currently constrains scale at runtime
        /// </summary>
        public Point? DesiredAspectRatio
        {
            get { return (Point?)GetValue(DesiredAspectRatioProperty); }
            set { SetValue(DesiredAspectRatioProperty, value); PropertyChanged.RaiseEvent(this, "DesiredAspectRatio"); }
        }

        /// <summary>
        /// Ratio for Chart, currently constrains scale at runtime
        /// </summary>
        public static readonly DependencyProperty DesiredAspectRatioProperty;

        #endregion public DesiredAspectRatio dependency property

        #region public Scale dependency property

        /// <summary>
        /// Keeps Scale at the ratio given by DesiredAspectRatio. Without a ratio, or for a
        /// non-Point value, the base value passes through unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject d, object baseValue)
        {
            if (baseValue is Point)
            {
                var result = (Point)baseValue;

                if (d is Chart)
                {
                    var chart = d as Chart;

                    if (chart.DesiredAspectRatio.HasValue)
                    {
                        var dx = 1.0d;
                        var dy = 1.0d;

                        // dx:dy is the desired ratio with its smaller side set to 1: (2, 1) gives
                        // dx 2, dy 1, and (1, 3) gives dx 1, dy 3. Both ratio components must be
                        // non-zero.
                        if (chart.DesiredAspectRatio.Value.X > chart.DesiredAspectRatio.Value.Y)
                        {
                            dx = chart.DesiredAspectRatio.Value.X / chart.DesiredAspectRatio.Value.Y;
                        }
                        else
                        {
                            dy = chart.DesiredAspectRatio.Value.Y / chart.DesiredAspectRatio.Value.X;
                        }

                        // The larger incoming component is kept and the other is derived from it.
                        // With ratio (2, 1), Scale (4, 3) becomes (4, 2) and Scale (1, 3) becomes
                        // (6, 3); both results have X:Y = 2.
                        if (result.X > result.Y)
                        {
                            result.Y = (result.X * dy) / dx;
                        }
                        else
                        {
                            result.X = (result.Y * dx) / dy;
                        }
                    }
                }

                return result;
            }
            return baseValue;
        }

        private static void OnScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart c = d as Chart;
            if (c != null)
            {
                c.ScaleChanged();
            }
        }

        private void ScaleChanged()
        {
            PropertyChanged.RaiseEvent(this, () => Scale);
        }

        /// <summary>
        /// Scale to use for the chart (1, 1) by default
        /// </summary>
        public Point Scale
        {
            get { return (Point)GetValue(ScaleProperty); }
            private set { SetValue(ScalePropertyKey, value); PropertyChanged.RaiseEvent(this, "Scale"); }
        }

        /// <summary>
        /// Scale to use for the chart (1, 1) by default
        /// </summary>
        public static readonly DependencyProperty ScaleProperty;

        /// <summary>
        /// Scale to use for the chart (1, 1) by default
        /// </summary>
        public static readonly DependencyPropertyKey ScalePropertyKey;

        #endregion public Scale dependency property

        #region public Zoom dependency property

        private static object CoerceZoomValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            if (baseValue is Point)
            {
                var baseZoom = (Point)baseValue;
                double x = baseZoom.X;
                double y = baseZoom.Y;
                // Zoom is floored at 1/128 on each axis, which is 35 zoom-out steps of ZoomFactor
                // from 1. There is no upper bound.
                if (x < 0.0078125)
                {
                    x = 0.0078125;
                }
                if (y < 0.0078125)
                {
                    y = 0.0078125;
                }
                return new Point(x, y);
            }
            return baseValue;
        }

        /// <summary>
        /// Zoom to use for the chart (1, 1) by default
        /// </summary>
        public Point Zoom
        {
            get { return (Point)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); PropertyChanged.RaiseEvent(this, "Zoom"); }
        }

        /// <summary>
        /// Zoom to use for the chart (1, 1) by default
        /// </summary>
        public static readonly DependencyProperty ZoomProperty;

        #endregion public Zoom dependency property

        #region public DisableVerticalZoom dependency property

        /// <summary>
        /// Defines whether vertical zoom is disabled (false by default)
        /// </summary>
        public bool DisableVerticalZoom
        {
            get { return (bool)GetValue(DisableVerticalZoomProperty); }
            set { SetValue(DisableVerticalZoomProperty, value); PropertyChanged.RaiseEvent(this, "DisableVerticalZoom"); }
        }

        /// <summary>
        /// Defines whether vertical zoom is disabled (false by default)
        /// </summary>
        public static readonly DependencyProperty DisableVerticalZoomProperty;

        #endregion public DisableVerticalZoom dependency property

        #region public DisableHorizontalZoom dependency property

        private static void OnDisableHorizontalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Chart)
            {
                (d as Chart).DisableHorizontalZoomChanged((bool)(e.NewValue));
            }
        }

        private void DisableHorizontalZoomChanged(bool isDisabled)
        {
        }

        /// <summary>
        /// Defines whether horizontal zoom is disabled (false by default)
        /// </summary>
        public bool DisableHorizontalZoom
        {
            get { return (bool)GetValue(DisableHorizontalZoomProperty); }
            set { SetValue(DisableHorizontalZoomProperty, value); PropertyChanged.RaiseEvent(this, "DisableHorizontalZoom"); }
        }

        /// <summary>
        /// Defines whether horizontal zoom is disabled (false by default)
        /// </summary>
        public static readonly DependencyProperty DisableHorizontalZoomProperty;

        #endregion public DisableHorizontalZoom dependency property

        #region public IsMouseWheelZoomEnabled dependency property

        private static void OnIsMouseWheelZoomEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Chart)
            {
                (d as Chart).IsMouseWheelZoomEnabledChanged((bool)(e.NewValue));
            }
        }

        private void IsMouseWheelZoomEnabledChanged(bool isEnabled)
        {
        }

        /// <summary>
        /// Defines whether mouse wheel zoom is enabled
        /// </summary>
        public bool IsMouseWheelZoomEnabled
        {
            get { return (bool)GetValue(IsMouseWheelZoomEnabledProperty); }
            set { SetValue(IsMouseWheelZoomEnabledProperty, value); PropertyChanged.RaiseEvent(this, "IsMouseWheelZoomEnabled"); }
        }

        /// <summary>
        /// Defines whether mouse wheel zoom is enabled
        /// </summary>
        public static readonly DependencyProperty IsMouseWheelZoomEnabledProperty;

        #endregion public IsMouseWheelZoomEnabled dependency property

        #region public ChartItemCollection property

        private static object OnCoerceChartItemCollection(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        private static void OnChartItemCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Collection of items to display on the Chart. Points here can use any coordinate system
        /// supported by Chart.Scale and Chart.Offset.
        /// </summary>
        public ObservableCollection<ChartItem> ChartItemCollection
        {
            get { return (ObservableCollection<ChartItem>)GetValue(ChartItemCollectionProperty); }
            set { SetValue(ChartItemCollectionProperty, value); PropertyChanged.RaiseEvent(this, "ChartItemCollection"); }
        }

        /// <summary>
        /// Collection of items to display on the Chart. Points here can use any coordinate system
        /// supported by Chart.Scale and Chart.Offset.
        /// </summary>
        public static readonly DependencyProperty ChartItemCollectionProperty;

        #endregion public ChartItemCollection property

        #region public DataCollection property

        private static void OnDataCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Chart)
            {
                (d as Chart).DataCollectionChanged(e.OldValue as ObservableCollection<DataSeries>);
            }
        }

        /// <summary>
        /// Runs on every replacement of DataCollection, including the one in the constructor. The
        /// chart leaves the old collection and takes the range and selection of the new one.
        /// </summary>
        private void DataCollectionChanged(ObservableCollection<DataSeries> oldCollection)
        {
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= DataCollection_CollectionChanged;
            }
            DataCollection.CollectionChanged += DataCollection_CollectionChanged;
            DataCollection_CollectionChanged(DataCollection, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        private void DataCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // If any series exceeds PointLimit, the update stops here. The range, the selection
            // and the per-series handlers stay as they were until a change leaves every series at
            // or below the limit.
            NoDrawMode = DataCollection.Any(item => item.DataPoints.Count > PointLimit);
            if (NoDrawMode)
            {
                return;
            }

            if (DataCollection.Count > 0)
            {
                // The range is rebuilt from scratch only when some series is not a NullDataSeries.
                // An empty collection, or one holding only NullDataSeries, keeps the previous
                // range.
                if (DataCollection.Any(series => !(series is NullDataSeries)))
                {
                    // Bounds start at the opposite extremes so the first series sets every bound.
                    // maxX and maxY are written as fields, bypassing the MaxX/MaxY setters, their
                    // limit updates and the MaxY flat-range rule. MinX and MinY go through their
                    // properties, and each write re-runs ZoomForAxisChange.
                    MinX = double.MaxValue;
                    MinY = double.MaxValue;
                    maxX = double.MinValue;
                    maxY = double.MinValue;
                }
            }

            // Selection is rebuilt from the IsSelected flags; if several are set, the last one in
            // the collection wins.
            SelectedDataSeries = null;
            foreach (var dataSeries in DataCollection)
            {
                if(dataSeries.IsSelected)
                {
                    SelectedDataSeries = dataSeries;
                }
                // Removing before adding keeps exactly one subscription per series, however often
                // the collection changes. Removing a handler that is not attached does nothing.
                dataSeries.PropertyChanged -= DataSeriesOnPropertyChanged;
                dataSeries.PropertyChanged += DataSeriesOnPropertyChanged;
                // Each series is fed through as a DataPoints change so its bounds widen the range.
                DataSeriesOnPropertyChanged(dataSeries, new PropertyChangedEventArgs("DataPoints"));
            }
            PropertyChanged.RaiseEvent(this, () => DataCollection);
        }

        /// <summary>
        /// Bounds only ever widen here. They shrink only through the reset in
        /// DataCollection_CollectionChanged.
        /// </summary>
        private void DataSeriesOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
             // A series that has left DataCollection no longer changes the range or selection.
             if (sender is DataSeries && DataCollection.Contains(sender as DataSeries))
             {
                DataSeries ds = sender as DataSeries;
                 if (args.PropertyName.Equals("DataPoints"))
                 {
                     bool minMaxChanged = false;

                     if (ds.MinX < MinX)
                     {
                         MinX = ds.MinX;
                         minMaxChanged = true;
                     }

                     // MaxX and MaxY are set through their setters, so XMaxLimit and YMaxLimit
                     // follow and the MaxY flat-range rule applies.
                     if (ds.MaxX > MaxX)
                     {
                         MaxX = ds.MaxX;
                         minMaxChanged = true;
                     }

                     if (ds.MinY < MinY)
                     {
                         MinY = ds.MinY;
                         minMaxChanged = true;
                     }

                     if (ds.MaxY > MaxY)
                     {
                         MaxY = ds.MaxY;
                         minMaxChanged = true;
                     }

                     if(minMaxChanged)
                     {
                         // Scale is recomputed, as data units per pixel over the control's full
                         // size, only when a bound actually moved.
                         Scale = new Point((maxX - MinX) / this.ActualWidth, (maxY - MinY) / this.ActualHeight);
                     }
                 }
                // Keeps SelectedDataSeries in step with IsSelected. When
                // OnSelectedDataSeriesChanged clears the old series, that series is no longer
                // SelectedDataSeries, so nothing is reset here. Setting the property to its
                // current value raises no further callback, which ends the round trip.
                if (args.PropertyName.Equals("IsSelected"))
                {
                    if (ds.IsSelected)
                    {
                        SelectedDataSeries = ds;
                    }
                    else
                    {
                        if (SelectedDataSeries != null && SelectedDataSeries.Equals(ds))
                        {
                            SelectedDataSeries = null;
                        }
                    }
                }
             }
        }

        /// <summary>
        /// Collection of DataSeries to display on the Chart. Each DataPoint inside the DataSeries
        /// is in the Chart.Scale and Chart.Offset coordinate system.
        /// </summary>
        public ObservableCollection<DataSeries> DataCollection
        {
            get { return (ObservableCollection<DataSeries>)GetValue(DataCollectionProperty); }
            set { SetValue(DataCollectionProperty, value);
                PropertyChanged.RaiseEvent(this, "DataCollection"); }
        }

        /// <summary>
        /// Collection of DataSeries to display on the Chart. Each DataPoint inside the DataSeries
        /// is in the Chart.Scale and Chart.Offset coordinate system.
        /// </summary>
        public static readonly DependencyProperty DataCollectionProperty;

        #endregion public DataCollection property

        #region public SelectedDataSeries property

        private static object CoerceSelectedDataSeries(DependencyObject d, object baseValue)
        {
            // A series outside DataCollection cannot be selected and is coerced to null. A
            // NullDataSeries that is in the collection is accepted.
            if (baseValue is DataSeries && !((Chart)d).DataCollection.Contains(baseValue as DataSeries))
            {
                return null;
            }
            return baseValue;
        }

        private static void OnSelectedDataSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Writes IsSelected on the new and the old series; these writes come back through
            // DataSeriesOnPropertyChanged.
            if (e.NewValue != null)
            {
                ((DataSeries)e.NewValue).IsSelected = true;
            }
            if (e.OldValue != null)
            {
                ((DataSeries)e.OldValue).IsSelected = false;
            }
        }

        /// <summary>
        /// Contains the DataSeries that is currently selected in the DataCollection
        /// </summary>
        public DataSeries SelectedDataSeries
        {
            get { return (DataSeries)GetValue(SelectedDataSeriesProperty); }
            set { SetValue(SelectedDataSeriesProperty, value); PropertyChanged.RaiseEvent(this, "SelectedDataSeries"); }
        }

        /// <summary>
        /// Contains the DataSeries that is currently selected in the DataCollection
        /// </summary>
        public static readonly DependencyProperty SelectedDataSeriesProperty;

        #endregion public SelectedDataSeries property

        #region public MouseInteractionMode property

        private static void OnMouseInteractionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d).OnMouseInteractionModeChanged((MouseInteractionMode)e.NewValue);
        }

        /// <summary>
        /// Rebuilds mouse handling for the new mode. The default Select value raises no change
        /// callback, so on a new chart none of this runs and the styled cursor stays until the mode
        /// first changes.
        /// </summary>
        private void OnMouseInteractionModeChanged(MouseInteractionMode mouseInteractionMode)
        {
            // Every mode starts from selection off, panning on and no zoom handlers; each case
            // then adds only what it needs. Removing the handlers first prevents duplicates when
            // modes are switched repeatedly.
            AllowSelection = false;
            AllowPanning = true;

            if (zoomAdornerLayer != null)
            {
                zoomAdornerLayer.Remove(zoomToSelectionAdorner);
            }

            this.MouseLeftButtonDown -= ZoomAdornerEvent;
            this.MouseLeftButtonUp -= ZoomAdornerEvent;
            this.PreviewMouseLeftButtonUp -= ZoomEvent;
            this.MouseMove -= ZoomAdornerEvent;
            this.MouseEnter -= ZoomAdornerEvent;
            this.MouseLeave -= ZoomAdornerEvent;
            switch (mouseInteractionMode)
            {
                case MouseInteractionMode.Select:
                    AllowSelection = true;
                    // Cursors are read from resources as TextBlock instances that carry a Cursor.
                    // A key that is missing, or a resource of another type, throws here.
                    this.Cursor = ((TextBlock)(this.Resources["SelectionCursor"])).Cursor;
                    break;

                case MouseInteractionMode.Panning:
                    AllowPanning = true;
                    this.Cursor = ((TextBlock)(this.Resources["GrabberCursor"])).Cursor;
                    break;

                case MouseInteractionMode.ZoomIn:
                    this.PreviewMouseLeftButtonUp += ZoomEvent;
                    this.Cursor = ((TextBlock)(this.Resources["ZoomInCursor"])).Cursor;
                    break;

                case MouseInteractionMode.ZoomOut:
                    this.PreviewMouseLeftButtonUp += ZoomEvent;
                    this.Cursor = ((TextBlock)(this.Resources["ZoomOutCursor"])).Cursor;
                    break;

                case MouseInteractionMode.ZoomToSelection:
                    this.Cursor = ((TextBlock)(this.Resources["ZoomToSelection"])).Cursor;
                    // AdornerLayer.GetAdornerLayer returns null when no adorner decorator is above
                    // the chart, so this mode needs one in the visual tree. The layer and the
                    // adorner are created once and reused on later switches.
                    if (zoomAdornerLayer == null)
                    {
                        zoomAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                    }
                    if (zoomToSelectionAdorner == null)
                    {
                        zoomToSelectionAdorner = new ZoomToSelectionAdorner(this, ZoomToRectangle, ChartBounds);
                    }
                    // With panning off, left-button drags on the thumb leave Offset alone, and
                    // those mouse events go to the adorner.
                    AllowPanning = false;
                    zoomAdornerLayer.Add(zoomToSelectionAdorner);
                    // Left-button and move events are forwarded to the adorner, which was given
                    // ZoomToRectangle and ChartBounds when it was created.
                    this.MouseLeftButtonDown += ZoomAdornerEvent;
                    this.MouseLeftButtonUp += ZoomAdornerEvent;
                    this.MouseMove += ZoomAdornerEvent;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Current interaction mode of the Chart
        /// </summary>
        public MouseInteractionMode MouseInteractionMode
        {
            get { return (MouseInteractionMode)GetValue(MouseInteractionModeProperty); }
            set { SetValue(MouseInteractionModeProperty, value); }
        }

        /// <summary>
        /// Current interaction mode of the Chart
        /// </summary>
        public static readonly DependencyProperty MouseInteractionModeProperty;

        #endregion public MouseInteractionMode property

        #region public ResetChartCommand property

        public ICommand ResetChartCommand
        {
            get { return (ICommand)GetValue(ResetChartCommandProperty); }
            private set { SetValue(ResetChartCommandPropertyKey, value); }
        }

        /// <summary>
        /// Command that resets the chart to its default zoom level and axis
        /// </summary>
        public static readonly DependencyProperty ResetChartCommandProperty;

        public static readonly DependencyPropertyKey ResetChartCommandPropertyKey;

        #endregion public ResetChartCommand property

        #region public SelectDataSeriesCommand property

        public ICommand SelectDataSeriesCommand
        {
            get { return (ICommand)GetValue(SelectDataSeriesCommandProperty); }
            private set { SetValue(SelectDataSeriesCommandPropertyKey, value); }
        }

        /// <summary>
        /// Command that selects or deselects all data series
        /// </summary>
        public static readonly DependencyProperty SelectDataSeriesCommandProperty;

        public static readonly DependencyPropertyKey SelectDataSeriesCommandPropertyKey;

        #endregion public SelectDataSeriesCommand property

        #region public XMaxLimit property

        /// <summary>
        /// Maximal data point X of all the visible data
        /// </summary>
        public double XMaxLimit
        {
            get { return (double)GetValue(XMaxLimitProperty); }
            set
            {
                SetValue(XMaxLimitProperty, value);
            }
        }

        /// <summary>
        /// Maximal data point X of all the visible data
        /// </summary>
        public static readonly DependencyProperty XMaxLimitProperty;

        private static void OnXMaxLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            // The callback runs on every actual change. Together with the MaxX setter, this refits
            // the view whenever the range maximum moves.
            if (Math.Abs((double)e.NewValue - (double)e.OldValue) > 0)
            {
                chart.OnXMaxLimitChanged();
            }
        }

        private void OnXMaxLimitChanged()
        {
            ZoomForAxisChange();
        }

        #endregion public XMaxLimit property

        #region public YMaxLimit property

        /// <summary>
        /// Maximal data point Y of all the visible data
        /// </summary>
        public double YMaxLimit
        {
            get { return (double)GetValue(YMaxLimitProperty); }
            set
            {
                SetValue(YMaxLimitProperty, value);
            }
        }

        /// <summary>
        /// Maximal data point Y of all the visible data
        /// </summary>
        public static readonly DependencyProperty YMaxLimitProperty;

        private static void OnYMaxLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            if (Math.Abs((double)e.NewValue - (double)e.OldValue) > 0)
            {
                chart.OnYMaxLimitChanged();
            }
        }

        private void OnYMaxLimitChanged()
        {
            ZoomForAxisChange();
        }

        #endregion public YMaxLimit property

        #region public SpacingX property

        /// <summary>
        /// X spacing between the tick mark labels on x axis.
        /// </summary>
        public double SpacingX
        {
            get { return (double)this.GetValue(SpacingXProperty); }
            set { SetValue(SpacingXProperty, value); }
        }

        /// <summary>
        /// Defines the x spacing between the tick mark labels on x axis.
        /// </summary>
        public static readonly DependencyProperty SpacingXProperty;

        #endregion public SpacingX property

        #region public SpacingY property

        /// <summary>
        /// Y spacing between the tick mark labels on y axis.
        /// </summary>
        public double SpacingY
        {
            get { return (double)this.GetValue(SpacingYProperty); }
            set { SetValue(SpacingYProperty, value); }
        }

        /// <summary>
        /// Defines the Y spacing between the tick mark labels on Y axis.
        /// </summary>
        public static readonly DependencyProperty SpacingYProperty;

        #endregion public SpacingY property

        #region SpacingX and SpacingY change callback

        /// <summary>
        /// Changing either spacing goes through Invalidate, so listeners re-read the data.
        /// </summary>
        private static void OnSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Chart).Invalidate();
        }

        #endregion SpacingX and SpacingY change callback

        #region public ChartCommands property

        /// <summary>
        /// Defines list of commands for the chart toolbar.
        /// </summary>
        public IList<Commands.ChartCommand> ChartCommands
        {
            get { return (IList<Commands.ChartCommand>)GetValue(ChartCommandsProperty); }
            set { SetValue(ChartCommandsProperty, value); }
        }

        /// <summary>
        /// Defines list of commands for the chart toolbar.
        /// </summary>
        public static readonly DependencyProperty ChartCommandsProperty;

        #endregion public ChartCommands property

        #region public ShowContextMenu property

        /// <summary>
        /// Defines whether the chart toolbar should be visible or not.
        /// </summary>
        public bool ShowContextMenu
        {
            get { return (bool)GetValue(ShowContextMenuProperty); }
            set { SetValue(ShowContextMenuProperty, value); }
        }

        /// <summary>
        /// Defines whether the chart toolbar should be visible or not.
        /// </summary>
        public static readonly DependencyProperty ShowContextMenuProperty;

        #endregion public ShowContextMenu property

        #region public NoDrawMode property

        /// <summary>
        /// Defines whether drawing of the chart contents is suppressed. Turned on
        /// when a data series holds more than PointLimit points.
        /// </summary>
        public bool NoDrawMode
        {
            get { return (bool)GetValue(NoDrawModeProperty); }
            set { SetValue(NoDrawModeProperty, value); }
        }

        /// <summary>
        /// Defines whether drawing of the chart contents is suppressed. Turned on
        /// when a data series holds more than PointLimit points.
        /// </summary>
        public static readonly DependencyProperty NoDrawModeProperty;

        #endregion public NoDrawMode property

        #region Mouse input

        /// <summary>
        /// Focus is taken before the enabled check. Wheel zoom always keeps the point under the
        /// cursor fixed, whatever DoubleClickMode says, and Delta &gt; 0 zooms in. Handled stops
        /// the wheel event from bubbling to an outer scroll container.
        /// </summary>
        private void MouseWheelZoom(object sender, MouseWheelEventArgs e)
        {
            Focus();
            if (!IsMouseWheelZoomEnabled)
            {
                return;
            }

            AutoZoomChart(e.GetPosition(partDataPanel), e.Delta > 0, ChartClickModes.ZoomToPoint);
            e.Handled = true;
        }

        private void DoubleClickZoom(object sender, MouseButtonEventArgs e)
        {
            Focus();
            if (DoubleClickMode == ChartClickModes.None)
            {
                return;
            }

            System.Windows.Point position = e.GetPosition(partDataPanel);

            // In ZoomIn and ZoomOut modes the mode fixes the direction. Otherwise a double click
            // with the left button zooms in and with any other button zooms out.
            if (MouseInteractionMode == MouseInteractionMode.ZoomIn || MouseInteractionMode == MouseInteractionMode.ZoomOut)
            {
                AutoZoomChart(position, MouseInteractionMode == MouseInteractionMode.ZoomIn, DoubleClickMode);
            }
            else
            {
                AutoZoomChart(position, e.LeftButton == MouseButtonState.Pressed, DoubleClickMode);
            }
        }

        /// <summary>
        /// Sets Chart.Zoom on x and y
        /// </summary>
        /// <param name="point"></param>
        /// <param name="zoomX"></param>
        /// <param name="zoomY"></param>
        /// <param name="clickMode"></param>
        public void ZoomChart(System.Windows.Point point,
                              double zoomX,
                              double zoomY,
                              ChartClickModes clickMode)
        {
            // Unlike AutoZoomChart, the zoom is set directly, and DisableHorizontalZoom and
            // DisableVerticalZoom are not consulted.
            var height = partDataPanel.ActualHeight;
            // pointOnChart is in offset-shifted panel coordinates, with y flipped to grow upward
            // from the panel bottom.
            System.Windows.Point pointOnChart = new System.Windows.Point(point.X + Offset.X, height - point.Y + Offset.Y);

            //keep the old zoom lock on the pointOnChart
            System.Windows.Point oldZoom = Zoom;

            // Center only pans: the clicked point moves to centerPoint and Zoom stays unchanged.
            // Offset cancels out, so dx equals point.X - centerPoint.X.
            if (clickMode == ChartClickModes.Center)
            {
                var dx = pointOnChart.X - (centerPoint.X + Offset.X);
                var dy = pointOnChart.Y - (centerPoint.Y + Offset.Y);
                OffsetChartBy(dx, dy);
                return;
            }

            Zoom = new System.Windows.Point(zoomX, zoomY);

            if (clickMode == ChartClickModes.ZoomToPoint)
            {
                // Keeps the point under the cursor fixed. Content at pointOnChart.X 200 moves to
                // 400 when zoom goes from 1 to 2, so Offset grows by 200 to compensate. Zoom is
                // read back after the assignment, so the coerced value is used.
                var dx = pointOnChart.X * (Zoom.X - oldZoom.X) / oldZoom.X;
                var dy = pointOnChart.Y * (Zoom.Y - oldZoom.Y) / oldZoom.Y;
                OffsetChartBy(dx, dy);
            }
            if (clickMode == ChartClickModes.ZoomPointToCenter)
            {
                // After zooming, this moves the scaled point onto centerPoint. With pointOnChart.X
                // 300, zoom 1 to 2, centerPoint.X 250 and Offset.X 0, Offset.X grows by 600 - 250
                // = 350.
                var dx = pointOnChart.X * Zoom.X / oldZoom.X - (centerPoint.X + Offset.X);
                var dy = pointOnChart.Y * Zoom.Y / oldZoom.Y - (centerPoint.Y + Offset.Y);
                OffsetChartBy(dx, dy);
            }
        }

        /// <summary>
        /// Increments Chart.Zoom on x and y with ZoomFactor
        /// </summary>
        /// <param name="point"></param>
        /// <param name="incrementZoom"></param>
        /// <param name="clickMode"></param>
        public void AutoZoomChart(System.Windows.Point point,
                              bool incrementZoom,
                              ChartClickModes clickMode)
        {
            // Same placement rules as ZoomChart, but the zoom changes by one ZoomFactor step
            // through MouseZoom.
            var height = partDataPanel.ActualHeight;
            System.Windows.Point pointOnChart = new System.Windows.Point(point.X + Offset.X, height - point.Y + Offset.Y);

            //keep the old zoom lock on the pointOnChart
            System.Windows.Point oldZoom = Zoom;

            if (clickMode == ChartClickModes.Center)
            {
                var dx = pointOnChart.X - (centerPoint.X + Offset.X);
                var dy = pointOnChart.Y - (centerPoint.Y + Offset.Y);
                OffsetChartBy(dx, dy);
                return;
            }

            MouseZoom(incrementZoom);
            if (clickMode == ChartClickModes.ZoomToPoint)
            {
                var dx = pointOnChart.X * (Zoom.X - oldZoom.X) / oldZoom.X;
                var dy = pointOnChart.Y * (Zoom.Y - oldZoom.Y) / oldZoom.Y;
                OffsetChartBy(dx, dy);
            }
            if (clickMode == ChartClickModes.ZoomPointToCenter)
            {
                var dx = pointOnChart.X * Zoom.X / oldZoom.X - (centerPoint.X + Offset.X);
                var dy = pointOnChart.Y * Zoom.Y / oldZoom.Y - (centerPoint.Y + Offset.Y);
                OffsetChartBy(dx, dy);
            }
        }

        /// <summary>
        /// Steps each enabled axis by ZoomFactor; a disabled axis keeps its current zoom.
        /// </summary>
        private void MouseZoom(bool incrementZoom)
        {
            double newX = Zoom.X;
            double newY = Zoom.Y;
            if (incrementZoom)
            {
                if (!DisableHorizontalZoom)
                {
                    newX = IncrementZoomValue(Zoom.X);
                }
                if (!DisableVerticalZoom)
                {
                    newY = IncrementZoomValue(Zoom.Y);
                }
            }
            else
            {
                if (!DisableHorizontalZoom)
                {
                    newX = DecrementZoomValue(Zoom.X);
                }
                if (!DisableVerticalZoom)
                {
                    newY = DecrementZoomValue(Zoom.Y);
                }
            }
            Zoom = new Point(newX, newY);
        }

        /// <summary>
        /// Multiplies by ZoomFactor, so 1 becomes about 1.1487 and 2 about 2.2974. A result within
        /// 1e-9 of a whole number is rounded to it, so five steps from 1 give exactly 2.
        /// </summary>
        private double IncrementZoomValue(double oldZoomValue)
        {
            var newZoomValue = oldZoomValue * ZoomFactor;
            if (Math.Abs(Math.Round(newZoomValue) - newZoomValue) < 1e-9)
            {
                return Math.Round(newZoomValue);
            }
            else
            {
                return newZoomValue;
            }
        }

        /// <summary>
        /// Divides by ZoomFactor, so 1 becomes about 0.8706.
        /// </summary>
        private double DecrementZoomValue(double oldZoomValue)
        {
            var newZoomValue = oldZoomValue / ZoomFactor;
            if (Math.Abs(Math.Round(newZoomValue) - newZoomValue) < 1e-9)
            {
                return Math.Round(newZoomValue);
            }
            else
            {
                return newZoomValue;
            }
        }

        /// <summary>
        /// Attached only in ZoomIn and ZoomOut modes, on the tunnelling left-button-up, so each
        /// click steps the zoom about the click point.
        /// </summary>
        private void ZoomEvent(object sender, MouseButtonEventArgs e)
        {
            if (MouseInteractionMode == MouseInteractionMode.ZoomIn)
            {
                AutoZoomChart(e.GetPosition(partDataPanel), true, ChartClickModes.ZoomToPoint);
            }
            else if (MouseInteractionMode == MouseInteractionMode.ZoomOut)
            {
                AutoZoomChart(e.GetPosition(partDataPanel), false, ChartClickModes.ZoomToPoint);
            }
        }

        /// <summary>
        /// Zooms so the rectangle fills the control, then moves its centre to centerPoint. A
        /// 100-pixel-wide rectangle on a 500-pixel-wide control at Zoom.X 1 gives Zoom.X 5.
        /// </summary>
        private void ZoomToRectangle(Rect rectangle)
        {
            System.Windows.Point rectangleCenter = new System.Windows.Point(rectangle.Left + rectangle.Width / 2, rectangle.Top + rectangle.Height / 2);
            var newZoomX = Zoom.X * ActualWidth / rectangle.Width;
            var newZoomY = Zoom.Y * ActualHeight / rectangle.Height;
            this.ZoomChart(rectangleCenter, newZoomX, newZoomY, ChartClickModes.ZoomPointToCenter);
        }

        #endregion private Mouse input

        #region private AdornerLayers

        private AdornerLayer zoomAdornerLayer;
        private Adorner zoomToSelectionAdorner;

        #endregion private AdornerLayers

        /// <summary>
        /// Forwards the routed event by raising it on the adorner. It is subscribed only in
        /// ZoomToSelection mode, where the adorner exists.
        /// </summary>
        private void ZoomAdornerEvent(object sender, RoutedEventArgs e)
        {
            zoomToSelectionAdorner.RaiseEvent(e);
        }
    }
}
