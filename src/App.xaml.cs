using System.Windows;

namespace ControlPro
{
    /// <summary>
    /// Starts MainWindow (StartupUri in App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
