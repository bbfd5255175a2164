/*
 * Code-behind for the launcher's main panel. It binds to the shared main models from the AppState
 * instance and turns button clicks into public events, so the host decides what the close,
 * settings, refresh and notice buttons do. Only minimizing is handled here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public sealed partial class MainPanel : UserControl
    {
        public event EventHandler CloseBtnClicked;
        public event EventHandler SettingBtnClicked;
        public event EventHandler RefreshBtnClicked;

        public MainPanel()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;
        }

        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingBtnClicked?.Invoke(this, EventArgs.Empty);
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            RefreshBtnClicked?.Invoke(this, EventArgs.Empty);
        }

        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the panel sits in a Window, because GetWindow returns null otherwise.
            var window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }

        public void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            CloseBtnClicked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler NotifyButtonClick;
        private void NewsNotice_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other events, this one passes on the original sender and routed event
            // args.
            NotifyButtonClick?.Invoke(sender, e);
        }
    }
}
