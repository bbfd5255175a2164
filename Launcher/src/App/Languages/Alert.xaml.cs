/*
 * Shows one window centred on the primary screen. GetInstance hands it out as a lazily created
 * static instance, guarded by a lock, so callers share one window until CloseWindow clears the
 * slot and a later call builds a new one.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace App.Languages
{
    /// <summary>
    /// Alert.xaml에 대한 상호 작용 논리
    /// </summary>
    public sealed partial class CenteredWindow : Window
    {
        private static CenteredWindow _instance;
        private static readonly object _lock = new object();
        
        public CenteredWindow()
        {
            InitializeComponent();
            this.Topmost = true;
            // Topmost is switched on and straight back off, so the window ends up not topmost.
            this.Topmost = false;

            CenterAlertToScreen();
        }

        public static CenteredWindow GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new CenteredWindow();
                }
                return _instance;
            }
        }

        public void CloseWindow()
        {
            lock (_lock)
            {
                _instance = null;
            }
            this.Close();
        }

        private void CenterAlertToScreen()
        {
            var activeScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            var activeScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            var alertWindowWidth = Width;
            var alertWindowHeight = this.Height;
            // Uses the primary screen and the window's set size: a 400x200 window on a 1920x1080
            // screen gets Left 760 and Top 440.
            Left = (activeScreenWidth / 2) - (alertWindowWidth / 2);
            Top = (activeScreenHeight / 2) - (alertWindowHeight / 2);
        }
    }
}
