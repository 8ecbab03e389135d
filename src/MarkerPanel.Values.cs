using TeltaTro.RasterEngine.UI.ChartControl.Helpers;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    partial class MarkerPanel
    {
        /// <summary>
        /// The text that the popup marker shows for the Y value, which it gets as written by
        /// double.ToString().
        /// </summary>
        private string FormatYValue(string yValue)
        {
            return NumberFormatter.ForDisplay(yValue);
        }
    }
}
