/*
 * Turns the button panel's clicks into callbacks for whichever window hosts it. Callers add and
 * remove handlers for close, settings and retry through method pairs that combine into private
 * delegates, rather than through events. Each click handler invokes the matching delegate with
 * this control as the sender. The minimize button is the exception: it acts on the host window
 * directly.
 */
using System;
using System.CodeDom.Compiler;

namespace App.Languages
{
    /// <summary>
    /// ButtonPanelView.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class ButtonPanelView : System.Windows.Controls.UserControl
    {
        public ButtonPanelView()
        {InitializeComponent();

            // Binds to the shared MainModels from AppState, which LoadingView also uses, so both
            // views read one state object.
            DataContext = AppState.GetInstance().MainModels;
        }

        /// <summary>
        /// 閉じるボタンを押した時に発生します。
        /// </summary>
        public void AddCloseRequested(EventHandler eventHandler)
        {
            // Delegate combination, so adding the same handler twice makes it run twice per click;
            // each removal takes off one instance.
            closeRequested += eventHandler;
        }

        /// <summary>
        /// 閉じるボタンを押した時に発生します。
        /// </summary>
        public void RemoveCloseRequested(EventHandler eventHandler)
        {
            closeRequested -= eventHandler;
        }

        /// <summary>
        /// 設定ボタンを押した時に発生します。
        /// </summary>
        public void AddSettingsRequested(EventHandler eventHandler)
        {
            settingsRequested += eventHandler;
        }

        /// <summary>
        /// 設定ボタンを押した時に発生します。
        /// </summary>
        public void RemoveSettingsRequested(EventHandler eventHandler)
        {
            settingsRequested -= eventHandler;
        }

        /// <summary>
        /// 再試行ボタンを押した時に発生します。
        /// </summary>
        public void AddRetryRequested(EventHandler eventHandler)
        {
            retryRequested += eventHandler;
        }

        /// <summary>
        /// 再試行ボタンを押した時に発生します。
        /// </summary>
        public void RemoveRetryRequested(EventHandler eventHandler)
        {
            retryRequested -= eventHandler;
        }

        /// <summary>
        /// 閉じるボタンを押した時に発生するハンドラ
        /// </summary>
        private EventHandler closeRequested;

        /// <summary>
        /// 設定ボタンを押した時に発生するハンドラ
        /// </summary>
        private EventHandler settingsRequested;

        /// <summary>
        /// 再試行ボタンを押した時に発生するハンドラ
        /// </summary>
        private EventHandler retryRequested;

        /// <summary>
        /// 設定ボタン押下時の処理
        /// </summary>
        private void Settings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscribers the null-conditional call makes the click do nothing.
            settingsRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 再試行ボタン押下時の処理
        /// </summary>
        private void Retry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            retryRequested.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 最小化ボタン押下時の処理
        /// </summary>
        private void Minimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Minimizing needs no subscriber: the control finds the window that contains it and
            // changes that window's state itself.
            System.Windows.Window window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Minimized;
        }

        public void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Public, unlike the other click handlers, but it raises closeRequested the same way.
            closeRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
