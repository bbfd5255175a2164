/*
 * Sets up the game-launch buttons and runs each click through config, an update check, a policy
 * check and then the game launch. The configured client mode picks single or two-client layout,
 * and the buttons array it fills is the client index table used by every later handler. A click
 * disables its button, and gameConfigHandler raises success or failure with that index. The
 * success path ends in gameStart.LaunchGameAsync. Failures, or exit of the game process, re-enable
 * the button on the UI thread through Dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Game.Handler;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Starter;
using Valvoto.Launcher.Updater;

namespace Launcher
{
    public sealed partial class GameLaunchPanel : UserControl
    {
        private GameStart gameStart;
        private GameConfigHandler gameConfigHandler;
        /// <summary>
        /// Holds only the buttons visible in the current mode, so array position is the client
        /// index (0 for the single button, 0 and 1 in two-client mode).
        /// </summary>
        private Button[] buttons;
        private int clickCount = 0;

        public GameLaunchPanel()
        {
            InitializeComponent();

            // Mode 2 shows the two-client grid, and any other value falls back to the
            // single-button layout, the same as mode 1.
            int multiClientMode = ConfigManager.Get(StringTable.hp(798862230), 0);
            switch (multiClientMode)
            {
                case 1:
                    SingleGameGrid.Visibility = Visibility.Visible;
                    MultiGameGrid.Visibility = Visibility.Collapsed;
                    buttons = new Button[] { SingleGameButton };
                    break;

                case 2:
                    SingleGameGrid.Visibility = Visibility.Collapsed;
                    MultiGameGrid.Visibility = Visibility.Visible;
                    buttons = new Button[] { MultiGameButton1, MultiGameButton2 };
                    break;

                default:
                    SingleGameGrid.Visibility = Visibility.Visible;
                    MultiGameGrid.Visibility = Visibility.Collapsed;
                    buttons = new Button[] { SingleGameButton };
                    break;
            }

            this.DataContext = AppState.GetInstance().MainModels;
            gameStart = new GameStart();
            // Launch results may arrive off the UI thread, so button and message-box work is
            // marshalled through Dispatcher.Invoke.
            gameStart.ProcessCompleted += (msg) =>
            {
                if (!msg.Result)
                {
                    // A failed launch clears this registry value before the button is re-enabled.
                    RegistryHelper.SetRegistryValue(
                        ConfigManager.Get<string>(StringTable.hp(798857913)),
                        StringTable.hp(798863066),
                        string.Empty);

                    Dispatcher.Invoke(() =>
                    {
                        // ComplexCode is parsed as the client index, and SetButtonEnabled ignores
                        // an index outside the buttons array.
                        SetButtonEnabled(int.Parse(msg.ComplexCode), true);

                        MessageBox.Show(
                            LocalizationResource.GetLocalizedTextWithCode(msg.ErrorCode) +
                            StringTable.hp(798864922) +
                            ConfigManager.Get<string>(StringTable.hp(798864914)) +
                            StringTable.hp(798864956),
                            ConfigManager.Get<string>(StringTable.hp(798865340)));
                    });
                }
            };
            gameStart.ProcessExited += OnProcessExited;

            gameConfigHandler = new GameConfigHandler();
            gameConfigHandler.CallAndConfigCompleted += GameConfigHandler_CallAndConfigSuccess;
            gameConfigHandler.CallAndConfigFailed += (msg) =>
            {
                Dispatcher.Invoke(() =>
                {
                    // ComplexCode carries the client index, so the clicked button can be used again.
                    // Failures without an error code show nothing.
                    SetButtonEnabled(int.Parse(msg.ComplexCode), true);
                    if (!string.IsNullOrWhiteSpace(msg.ErrorCode))
                    {
                        string text = LocalizationResource.GetLocalizedTextWithCode(msg.ErrorCode, msg.ComplexCode);
                        MessageBox.Show(
                            text +
                            StringTable.hp(798864922) +
                            ConfigManager.Get<string>(StringTable.hp(798864914)) +
                            StringTable.hp(798864956),
                            ConfigManager.Get<string>(StringTable.hp(798865340)));
                    }
                });
            };
        }

        /// <summary>
        /// processIdx indexes buttons directly with no range check, so it must be a valid client
        /// index for the current mode.
        /// </summary>
        public void OnProcessExited(int processIdx)
        {
            Dispatcher.Invoke(() =>
            {
                buttons[processIdx].IsEnabled = true;
                Focus();
            });
        }

        /// <summary>
        /// Returns true while any client's button is off, that is, from its click until a failure
        /// or process exit re-enables it.
        /// </summary>
        public bool HasDisabledButton()
        {
            foreach (var button in buttons)
            {
                if (!button.IsEnabled)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetButtonEnabled(int clientIdx, bool enabled)
        {
            // For example, index 1 in single mode (length 1) is silently ignored.
            if (clientIdx < 0 || clientIdx >= buttons.Length) return;
            buttons[clientIdx].IsEnabled = enabled;
        }

        public void EnableAllButtons()
        {
            foreach (var button in buttons)
            {
                button.IsEnabled = true;
            }
        }

        private async void BtnSingleGameRun_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.IsEnabled = false;
            // The index is the button's position in the button array.
            int clientIdx = Array.IndexOf(buttons, button);

            // The app shuts down once this call returns, whatever its outcome.
            await gameConfigHandler.CallWeplatAndConfig(clientIdx);

            Application.Current.Shutdown();
        }

        private async void BtnGameRun_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.IsEnabled = false;
            // The index comes from the last character of the button name, so MultiGameButton2
            // gives '2' and client index 1. This works for single-digit suffixes only.
            int clientIdx = int.Parse(button.Name.Substring(button.Name.Length - 1)) - 1;

            Console.WriteLine(string.Format(StringTable.hp(798858839), clientIdx));

            await gameConfigHandler.CallWeplatAndConfig(clientIdx);
        }

        private async Task GameConfigHandler_CallAndConfigSuccess(bool result, int clientIdx)
        {
            // The steps run in order: update check, then the policy check for the current client
            // mode, then launch. Policy and launch run on the thread pool so the UI stays
            // responsive.
            await UpdateManager.Instance.CheckGameUpdate();

            // Keeps the button disabled until OnProcessExited or a failure handler turns it back
            // on.
            buttons[clientIdx].IsEnabled = false;

            await Task.Run(() => PolicyManager.CheckMultiClientPolicy(
                ConfigManager.Get<string>(StringTable.hp(798862222)),
                ConfigManager.Get<int>(StringTable.hp(798862230), 0)));

            await Task.Run(() => gameStart.LaunchGameAsync(clientIdx));
        }

        public void ApplyButtonColors(Color firstColor, Color secondColor)
        {
            // Recolours only the buttons in the current mode by setting two named GradientStops
            // found in each button's template.
            foreach (var button in buttons)
            {
                ((GradientStop)button.Template.FindName(StringTable.hp(798857924), button)).Color = firstColor;
                ((GradientStop)button.Template.FindName(StringTable.hp(798857964), button)).Color = secondColor;
            }
        }
    }
}
