using System.Windows;

namespace ChartExample
{
    public partial class App : Application
    {
    }
}
