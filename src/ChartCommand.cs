using System;
using System.Windows.Input;

namespace TeltaTro.RasterEngine.UI.ChartControl.Commands
{
    /// <summary>
    /// A command of the chart's context menu, with the text and the image that show it.
    /// </summary>
    public abstract class ChartCommand : ICommand
    {
        public string DisplayName { get; set; }

        public string ImageUri { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);
    }

    /// <summary>
    /// Switches a chart to one mouse interaction mode.
    /// </summary>
    public class MouseInteractionModeCommand : ChartCommand
    {
        private readonly Chart chart;
        private readonly MouseInteractionMode mouseInteractionMode;

        public MouseInteractionModeCommand(Chart chart, MouseInteractionMode mouseInteractionMode)
        {
            this.chart = chart;
            this.mouseInteractionMode = mouseInteractionMode;
        }

        public override void Execute(object parameter)
        {
            chart.MouseInteractionMode = mouseInteractionMode;
        }
    }
}
