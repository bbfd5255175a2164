/*
 * A panel bound to the shared main models that passes its close button on to whatever registered
 * through AddActivatedHandler; ShowLogo hides the panel itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Drawing2D;
using Valvoto.Launcher.Updater;
using Valvoto.Launcher.Models;

namespace App.Languages
{
    public sealed partial class ActionPanel : UserControl
    {
        /// <summary>
        /// A multicast delegate: every added handler runs on close, each removal takes off one
        /// registration, and with none registered the invoke is skipped.
        /// </summary>
        private Action _closeAction;
        public ActionPanel()
        {
            InitializeComponent();
            this.DataContext = AppState.GetInstance().MainModels;
        }

        public void AddActivatedHandler(Action action)
        {
            _closeAction += action;
        }

        public void RemoveActivatedHandler(Action action)
        {
            _closeAction -= action;
        }

        private void CloseMainScreen(object sender, RoutedEventArgs e)
        {
            _closeAction?.Invoke();
        }

        private void ShowLogo(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
