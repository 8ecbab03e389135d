using System;
using TeltaTro.RasterEngine.UI.Common.Commands;

namespace TeltaTro.RasterEngine.UI.ChartControl.Commands
{
    /// <summary>
    /// A command of the chart's context menu, with the text and the image that show it.
    /// </summary>
    public abstract class ChartCommand : RelayCommand
    {
        protected ChartCommand(Action<object> execute)
            : base(execute)
        {
        }

        public string DisplayName { get; set; }

        public string ImageUri { get; set; }
    }

    /// <summary>
    /// Switches a chart to one mouse interaction mode.
    /// </summary>
    public class MouseInteractionModeCommand : ChartCommand
    {
        public MouseInteractionModeCommand(Chart chart, MouseInteractionMode mouseInteractionMode)
            : base(parameter => chart.MouseInteractionMode = mouseInteractionMode)
        {
        }
    }
}
