/*
 * Hides itself when dismissed; only the cancel action also raises SetSystemTrayOff.
 */
using System.Windows;

namespace Launcher
{
    public sealed partial class SystemTrayPrompt
    {
        public SystemTrayPrompt()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;
        }

        #region 定义事件
        public event System.Action SetSystemTrayOff;
        #endregion

        #region OperateCancel
        /// <summary>
        /// Hides first and then notifies subscribers, unlike HideMessage, which only hides.
        /// </summary>
        private void OperateCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            SetSystemTrayOff?.Invoke();
        }
        #endregion

        #region HideMessage
        private void HideMessage(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
