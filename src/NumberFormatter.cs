using System.Globalization;

namespace TeltaTro.RasterEngine.UI.ChartControl.Helpers
{
    internal static class NumberFormatter
    {
        /// <summary>
        /// Rounds a number written in the current culture to two decimals, so 123.456789 shows as
        /// 123.46. Text that is not a number is returned as it is.
        /// </summary>
        public static string ForDisplay(string number)
        {
            double value;
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                return number;
            }
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }
}
