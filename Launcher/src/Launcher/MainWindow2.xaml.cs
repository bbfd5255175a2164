using System.Windows;

namespace Launcher
{
    /// <summary>
    /// The main window of the "MainWindow2" layout; LauncherApp makes it the main window without
    /// showing it.
    /// </summary>
    public sealed partial class MainWindow2 : Window
    {
        public MainWindow2()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;
        }
    }
}
