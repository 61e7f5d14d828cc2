using System.Windows;

namespace HiProMonitor.HiProTrayApp
{
    /// <summary>
    /// Interaction logic for App.xaml: the start, which opens HiProTrayApp.
    /// </summary>
    public partial class App : Application
    {
    }
}
