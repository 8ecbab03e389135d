using System.Collections.Generic;
using System.Windows;
using TeltaTro.RasterEngine.UI.ChartControl;

namespace ChartExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // A line of sight over the terrain: visible up to 400, hidden after it.
            List<PointWithData> lineOfSight = new List<PointWithData>();
            for (int x = 0; x <= 1000; x += 50)
            {
                lineOfSight.Add(new PointWithData(x, 230 - x / 20.0, null, x < 400));
            }
            chart.DataCollection.Add(new DataSeries { SeriesLabel = "Line of sight", DataPoints = new ReadOnlyPointCollection(lineOfSight) });
        }
    }
}
