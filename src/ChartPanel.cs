/*
 * Base element for chart layers: it hosts its own visuals, finds the enclosing Chart when loaded
 * and turns each of that chart's property-change notices into an Invalidate call carrying the
 * property name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TeltaTro.RasterEngine.UI.ChartControl {
  internal abstract class ChartPanel: FrameworkElement, INotifyPropertyChanged {
    protected VisualCollection Visuals { get; set; }
    protected Chart Chart { get; set; }
    protected Effect BlurrEffect { get; set; }
    /// <summary>
    /// The event starts with an empty handler so raising it needs no null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

    protected ChartPanel() {
      Visuals = new VisualCollection(this);
      BlurrEffect = new BlurEffect() {Radius = 5, KernelType = KernelType.Gaussian};
      Loaded += (o, e) => OnLoaded();
      Unloaded += (o, e) => OnUnLoaded();
    }

    /// <summary>
    /// Together with VisualChildrenCount this exposes Visuals to WPF rendering and hit testing.
    /// </summary>
    protected override Visual GetVisualChild(int index) {
      return Visuals[index];
    }

    protected override int VisualChildrenCount {
      get {
        return Visuals.Count;
      }
    }

    protected virtual void OnLoaded() {
      this.Chart = FindVisualParent<Chart>(this);
      if (this.Chart == null) {
        throw new System.InvalidOperationException("Must have TeltaTro.RasterEngine.UI.ChartControl.Chart as Parent");
      }
      // Detached first, so a panel that is loaded again still invalidates once per change.
      this.Chart.PropertyChanged -= OnChartPropertyChanged;
      this.Chart.PropertyChanged += OnChartPropertyChanged;
      // A null name stands for no single property and asks for a full first render.
      Invalidate(null);
    }

    protected virtual void OnUnLoaded() {
    }

    private void OnChartPropertyChanged(object sender, PropertyChangedEventArgs e) {
      Invalidate(e.PropertyName);
    }

    public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject {
      // The search starts at the element itself, so an element that is already a T is returned as
      // is.
      for (DependencyObject parent = element; parent != null; parent = VisualTreeHelper.GetParent(parent)) {
        T correctlyTyped = parent as T;
        if (correctlyTyped != null) {
          return correctlyTyped;
        }
      }
      return null;
    }

    protected virtual void RenderVisuals() {
    }

    public virtual void Invalidate(string propertyName) {
      RenderVisuals();
    }
  }
}
