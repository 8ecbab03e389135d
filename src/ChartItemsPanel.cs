using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  internal class ChartItemsPanel: ChartPanel {
    protected override void OnLoaded() {
      if (isLoaded)
        return;

      base.OnLoaded();
      timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(30) };
      timer.Tick += (o, e) => InvalidateItems();
      timer.Start();

      isLoaded = true;
    }

    protected override void OnUnLoaded() {
      // The next load starts a new timer.
      if (timer != null) {
        timer.Stop();
        isLoaded = false;
      }
    }

    public override void Invalidate(string propertyName) {
      // the chart item needs to know it's position but not be redrawn if scrolling, but just the position offset need to be updated...
      // we should do this here because we need to listen for the changes of offset
      if (propertyName == "Scale" || propertyName == "Zoom" || propertyName == "Offset") {
        foreach (ChartItem item in this.Chart.ChartItemCollection.Where(item => item != null)) {
          item.OffsetVisual(this.Chart);
        }
      }
    }

    private void InvalidateItems() {
      // Each dirty item is rendered in its own Loaded-priority callback.
      foreach (ChartItem item in this.Chart.ChartItemCollection.Where(chartItem => chartItem.IsDirty || isDirty)) {
        Dispatcher.BeginInvoke(new Action<ChartItem>(InvalidateItem), DispatcherPriority.Loaded, item);
      }

      isDirty = false;
    }

    private void InvalidateItem(ChartItem chartItem) {
      // Removing and re-adding puts the item last in Visuals, so it draws above the other items.
      Visuals.Remove(chartItem.Visual);
      chartItem.MakeTidy(this.Chart);
      Visuals.Add(chartItem.Visual);
    }

    private bool isDirty;
    private bool isLoaded;
    private DispatcherTimer timer;
  }
}
