/*
 * Modal panel that raises RequestShutdown when its exit button is clicked and hides itself when
 * its close button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher
{
    public sealed partial class ShutdownPromptPanel : UserControl
    {
        /// <summary>
        /// The panel does not shut anything down itself, and nothing happens if no handler is
        /// attached.
        /// </summary>
        public event Action RequestShutdown;

        public ShutdownPromptPanel()
        {
            InitializeComponent();
            this.DataContext = AppState.GetInstance().MainModels;
        }

        private void GameExitButton_Click(object sender, RoutedEventArgs e)
        {
            RequestShutdown?.Invoke();
        }

        private void closeModal_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
