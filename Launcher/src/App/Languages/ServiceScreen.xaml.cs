/*
 * Drives the game start page, where the configured service type decides whether one or two start
 * buttons are shown. Each button's position in the buttons array is the server index used by every
 * later step. A click disables the button and starts the config handler's call for that index. On
 * success, the page checks for updates, runs the multi-client policy check and launches the game
 * on the thread pool. Launch failure and process exit re-enable the matching button, and errors
 * from either handler appear as localized message boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valvoto.Launcher.Starter;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Game.Handler;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Updater;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Policy;
using System.Threading.Tasks;

namespace App.Languages
{
    public sealed partial class GameStartPage : UserControl
    {
        private GameStart _launchHandler;
        private GameConfigHandler _configHandler;

        /// <summary>
        /// Set once in the constructor; every handler indexes into it, so its order defines the
        /// server indices.
        /// </summary>
        Button[] buttons;
        public GameStartPage()
        {
            InitializeComponent();

            // The stored int is cast to ServiceType with 0 as the default; values that match
            // neither case fall back to the single-button layout.
            ServiceType serviceType = (ServiceType)ConfigManager.Get<int>("GameConfig:ServiceEnvType", 0);
            switch (serviceType)
            {
                case ServiceType.LINU:
                    {
                        singleClientGrid.Visibility = Visibility.Visible;
                        multiClientGrid.Visibility = Visibility.Collapsed;
                        buttons = new Button[] { singleClientButton };
                        break;
                    }
                case ServiceType.GDS:
                    {
                        singleClientGrid.Visibility = Visibility.Collapsed;
                        multiClientGrid.Visibility = Visibility.Visible;
                        buttons = new Button[] { firstMultiButton, secondMultiButton };
                        break;
                    }
                default:
                    {
                        singleClientGrid.Visibility = Visibility.Visible;
                        multiClientGrid.Visibility = Visibility.Collapsed;
                        buttons = new Button[] { singleClientButton };
                        break;
                    }
            }

            this.DataContext = AppState.GetInstance().MainModels;

            _launchHandler = new GameStart();
            // Only a failed launch is handled here. The GamePath value under the uninstall key is
            // cleared, and ComplexCode is parsed as the button index (int.Parse throws on
            // non-numeric text). That button is re-enabled on the UI thread, then the localized
            // error is shown with the product name as caption.
            _launchHandler.ProcessCompleted += (result) =>
            {
                if (!result.Result)
                {
                    RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("RegistryUninstallPath"), "GamePath", string.Empty);
                    Dispatcher.Invoke(() => SetButtonEnabled(int.Parse(result.ComplexCode), true));
                    MessageBox.Show(LocalizationResource.GetLocalizedText(result.ErrorCode) + "\n\n" + ConfigManager.Get<string>("ReceptionMail") + " / ", ConfigManager.Get<string>("ProductName"));
                }

            };
            _launchHandler.ProcessExited += OnProcessExited;

            _configHandler = new GameConfigHandler();
            _configHandler.CallAndConfigCompleted += ConfigCallCompleted;
            _configHandler.CallAndConfigFailed += ConfigCallFailed;
        }

        /// <summary>
        /// When ProcessExited event is called, this method is executed.
        /// </summary>
        public void OnProcessExited(int buttonIndex)
        {
            // Re-enables the button on the UI thread through Dispatcher.Invoke and returns focus
            // to the page.
            Dispatcher.Invoke(() =>
            {
                buttons[buttonIndex].IsEnabled = true;
                Focus();
            });
        }

        /// <summary>
        /// Returns true as soon as one button is disabled. The click handlers and
        /// ConfigCallCompleted disable buttons; exit or a failed launch re-enables them.
        /// </summary>
        public bool HasDisabledButton()
        {
            foreach (Button button in buttons)
            {
                // 버튼이 비활성화되어 있다면 true 반환
                if (!button.IsEnabled)
                {
                    return true;
                }
            }
            // 모든 버튼이 활성화되어 있다면 false 반환
            return false;
        }
        public void SetButtonEnabled(int buttonIndex, bool enable)
        {
            // Indices out of range are ignored, including -1 or a parsed ComplexCode beyond the
            // array.
            if (buttonIndex < 0 || buttonIndex >= buttons.Length)
            {
                return;
            }

            buttons[buttonIndex].IsEnabled = enable;
        }

        public void EnableAllButtons()
        {
            foreach (Button button in buttons)
            {
                button.IsEnabled = true;
            }
        }

        private async void ServerInfo_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Disabling before the await stops another click on the same button from starting a
            // second call.
            btn.IsEnabled = false;
            // The server index is the button's position in the button array.
            int serverIndex = Array.IndexOf(buttons, btn);
            Console.WriteLine($"{serverIndex}");
            await _configHandler.CallWeplatAndConfig("StartUp.pgf", serverIndex);
        }

        private async void CallingLicenseServer(object sender, RoutedEventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            var serverIndex = Array.IndexOf(buttons, (Button)sender);
            await _configHandler.CallWeplatAndConfig("StartUp.pgf", serverIndex);
            // Unlike ServerInfo_Click, this shuts the application down once the config call has
            // returned.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Show alert if the game failed to launch
        /// </summary>
        private void ConfigCallFailed(ReturnMessage result)
        {
            Dispatcher.Invoke(() =>
            {
                // A blank ErrorCode shows nothing; otherwise a non-blank ComplexCode fills the {0}
                // slot of the localized text.
                if (!string.IsNullOrWhiteSpace(result.ErrorCode))
                {
                    var errorMessage = LocalizationResource.GetLocalizedText(result.ErrorCode);

                    if (!string.IsNullOrWhiteSpace(result.ComplexCode))
                    {
                        errorMessage = string.Format(errorMessage, result.ComplexCode);
                    }

                    MessageBox.Show($"{errorMessage}\n\n" +
                                    $"{ConfigManager.Get<string>("ReceptionMail")} / ",
                                    $"{ConfigManager.Get<string>("ProductName")}");
                }
            });

        }

        private async Task ConfigCallCompleted(bool result, int serverIndex)
        {
            // The update check is awaited first, so the policy check and the launch run only after
            // it finishes.
            await UpdateManager.Instance.CheckGameUpdate("StartUp.pgf");

            // Keeps this server's button disabled until ProcessExited or a failed ProcessCompleted
            // re-enables it.
            buttons[serverIndex].IsEnabled = false;

            await Task.Run(() =>
            {
                // Runs on the thread pool with the base directory and the raw service type number
                // from config.
                PolicyManager.CheckMultiClientPolicy(ConfigManager.Get<string>("GameConfig:BaseDirectory"), ConfigManager.Get<int>("GameConfig:ServiceEnvType", 0));
            });

            await Task.Run(() => { _launchHandler.LaunchGameAsync(serverIndex); });
        }

        /// <summary>
        /// Each button's template must be applied and must contain both named stops; otherwise
        /// FindName yields null and setting Color throws.
        /// </summary>
        public void SetButtonGradient(Color colorLinearGradientBrushStart, Color colorLinearGradientBrushEnd)
        {
            // Change gradient colors of buttons in normal state
            foreach (Button btn in buttons)
            {
                // Set Border in normal state
                GradientStop gradientStop01 = (GradientStop)btn.Template.FindName("GradientStop_Color_Normal_01", btn);
                gradientStop01.Color = colorLinearGradientBrushStart;

                GradientStop gradientStop02 = (GradientStop)btn.Template.FindName("GradientStop_Color_Normal_02", btn);
                gradientStop02.Color = colorLinearGradientBrushEnd;
            }
        }
    }
}
