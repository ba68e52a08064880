using System.Windows;

namespace kinectApp
{
    /// <summary>
    /// Interaction logic for App.xaml: opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
