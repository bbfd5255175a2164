/*
 * Hosts the launcher's start buttons and runs a launch as a chain of events. A click checks the
 * Windows version, blocks input and raises the running-client count, then the launcher config call
 * completes into LauncherConfigCompleted_Action, which checks for launcher updates and requests
 * game config for the chosen slot. Game config completion lands in GameStart_Action, which checks
 * for game updates, applies the multi-client policy, reserves a free slot and launches the game in
 * it. Slot reservations are static, so every panel shares them, and they are released when a
 * launch fails or a game process exits.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Game.Handler;
using Valvoto.Launcher.Initializer.Handler;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Starter;
using Valvoto.Launcher.Updater;
using System.Runtime.InteropServices;
using Valvoto.Launcher.Config;
using System.Windows.Media;
using Valvoto.Launcher.Localization;
using System.Collections.Generic;

namespace Launcher
{
    /// <summary>
    /// LaunchPanel.xaml에 대한 상호 작용 논리
    /// </summary>
    public sealed partial class LaunchPanel : UserControl
    {
        /// <summary>
        /// Holds 1-based slot numbers, while launch and exit callbacks use 0-based indexes, so
        /// removals add 1 first: an exit for index 0 frees slot 1.
        /// </summary>
        private static readonly HashSet<int> OccupiedClientIndices = new HashSet<int>();  // 현재 점유중인 클라이언트 인덱스
        /// <summary>
        /// Also guards changes to LauncherState.Instance.RunningClientCount made in the exit and
        /// failure paths, so they stay consistent with slot reservations.
        /// </summary>
        private static readonly object ClientIndexLock = new object();                    // 스레드 간 인덱스 동기화를 위한 락

        #region 필드 정의
        private GameStart gameStart;
        private GameConfigHandler gameconfigHandler;
        private LauncherConfigHandler launcherconfigHandler;

        /// <summary>
        /// One button in single-client mode and two in dual-client mode; SetSlotEnabled and
        /// GameStart_Action touch a button only when there is exactly one.
        /// </summary>
        private Button[] startButtons;
        /// <summary>
        /// Zero-based slot requested from game config. It is set only by StartProcess_Click, so the
        /// multi-start path reuses whatever value it last held.
        /// </summary>
        private int currentButtonIndex = 0;

        /// <summary>
        /// Raised by CheckWindowsVersion when the OS reports a major version below 10; the click
        /// that triggered the check is then dropped.
        /// </summary>
        public event EventHandler showOSAlert;
        #endregion

        #region 생성자
        public LaunchPanel()
        {
            InitializeComponent();

            // A configured count of 2 shows the dual panel. Every other value, including 0 or 3,
            // falls back to the single-button layout.
            switch (ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount"))
            {
                case 1:
                    SingleClientPanel.Visibility = Visibility.Visible;
                    MultiClientPanel.Visibility = Visibility.Collapsed;
                    startButtons = new Button[] { SingleStartButton };
                    break;
                case 2:
                    SingleClientPanel.Visibility = Visibility.Collapsed;
                    MultiClientPanel.Visibility = Visibility.Visible;
                    startButtons = new Button[] { FirstStartButton, SecondStartButton };
                    break;
                default:
                    SingleClientPanel.Visibility = Visibility.Visible;
                    MultiClientPanel.Visibility = Visibility.Collapsed;
                    startButtons = new Button[] { SingleStartButton };
                    break;
            }

            // Handlers are created after startButtons is filled, because their callbacks index
            // into that array.
            this.DataContext = AppState.GetInstance().MainModels;

            InitializeGameStart();
            InitializeGameConfigHandler();
            InitializeLauncherConfigHandler();
        }
        #endregion

        #region 이벤트 핸들러 (UI)
        public void ApplyCompactLayout()
        {
            // Only the engine type string "2" triggers the compact 300 by 64 size and alternate
            // button styles; any other value leaves the layout unchanged.
            if (ConfigManager.Get<string>("GameType.TargetEngineType") == "2")
            {
                Width = 300;
                Height = 64;
                SingleStartButton.Style = (Style)FindResource("StartButtonEnlargeMode");
                FirstStartButton.Style = (Style)FindResource("FirstStartButton");
                SecondStartButton.Style = (Style)FindResource("SecondStartButton");
                ExitButton.Style = (Style)FindResource("RightArrow");
                MinimizeButton.Style = (Style)FindResource("LeftArrow");
            }
        }
        /// <summary>
        /// Raised by GameStart with the 0-based slot of the exited game. Dispatcher.Invoke moves
        /// the work to the UI thread before buttons are touched.
        /// </summary>
        public void OnProcessExited(int index)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (startButtons.Length == 1)
                {
                    startButtons[0].IsEnabled = true;
                }
                lock (ClientIndexLock)
                {
                    OccupiedClientIndices.Remove(index + 1);
                    LauncherState.Instance.RunningClientCount--;
                }
                // 포커스 원래대로
                this.Focus();
            });
        }
        /// <summary>
        /// A code of -1 recounts running game processes by name. Any other value is stored as the
        /// count directly.
        /// </summary>
        public void SetRunningClientCount(int code)
        {
            if (code != -1)
            {
                LauncherState.Instance.RunningClientCount = code;
            }
            else
            {
                System.Diagnostics.Process[] runningProcesses =
                    System.Diagnostics.Process.GetProcessesByName(
                        ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName));

                // With 2 allowed, finding 3 processes leaves the stored count unchanged and hands
                // the excess to the multi-client policy check instead.
                if (runningProcesses.Length <= ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount"))
                {
                    LauncherState.Instance.RunningClientCount = runningProcesses.Length;
                }
                else
                {
                    PolicyManager.CheckMultiClientPolicy(
                        ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName),
                        ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount"));
                }
            }
        }
        /// <summary>
        /// True when at least one process with the configured start executable name exists, whether
        /// or not this launcher started it.
        /// </summary>
        public bool IsGameRunning()
        {
            System.Diagnostics.Process[] runningProcesses =
                    System.Diagnostics.Process.GetProcessesByName(
                        ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName));
            return runningProcesses.Length > 0;
        }

        /// <summary>
        /// Out-of-range indexes, including the -1 passed when a failure code does not parse, are
        /// ignored. In dual mode buttons are never toggled here.
        /// </summary>
        public void SetSlotEnabled(int index, bool isEnabled)
        {
            if (index < 0 || index >= startButtons.Length)
                return;

            if (startButtons.Length == 1)
            {
                startButtons[0].IsEnabled = isEnabled;
            }
        }
        /// <summary>
        /// Recounts processes first, so the count matches what is actually running before the
        /// single button is re-enabled.
        /// </summary>
        public void ResetSlots()
        {
            SetRunningClientCount(-1);

            if (startButtons.Length == 1)
            {
                startButtons[0].IsEnabled = true;
            }
        }
        private async void StartProcess_Click(object sender, RoutedEventArgs e)
        {
            if (!IsOSCompatible())
            {
                return;
            }

            // Input stays blocked until a completion or failure callback sets IsHitTestVisible
            // back to true.
            IsHitTestVisible = false;
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            // The count is raised before the launch starts; each failure path that follows lowers
            // it again.
            ++LauncherState.Instance.RunningClientCount;
            // Takes the last character of the button name: a trailing "2" gives slot 1, and a
            // non-digit ending gives slot 0.
            currentButtonIndex = int.TryParse(btn.Name.Substring(btn.Name.Length - 1), out int buttonNumber) ? buttonNumber - 1 : 0;

            // The result does not come back here. It arrives through CallCDNAndConfigCompleted in
            // LauncherConfigCompleted_Action.
            await launcherconfigHandler.CallCDNAndConfig();
            return;
        }
        /// <summary>
        /// Unlike the single start, this leaves the clicked button enabled and does not update
        /// currentButtonIndex.
        /// </summary>
        private async void MultiStartProcess_Click(object sender, RoutedEventArgs e)
        {
            if (!IsOSCompatible())
            {
                return;
            }

            IsHitTestVisible = false;
            ++LauncherState.Instance.RunningClientCount;

            await launcherconfigHandler.CallCDNAndConfig();
        }
        /// <summary>
        /// A failed result undoes the launch. It clears the stored registry value, releases the
        /// slot taken from ComplexCode, lowers the count, re-enables the button and reports the
        /// error.
        /// </summary>
        private void GameProcessCompleted_Action(ReturnMessage message)
        {
            if (!message.Result)
            {
                RegistryHelper.SetRegistryValue(ConfigManager.Get<string>("REGISTRY_PATH_KEY"), "REGISTRY_VALUE_NAME", string.Empty);
                Dispatcher.Invoke(() =>
                {
                    lock (ClientIndexLock)
                    {
                        // ComplexCode carries the 0-based slot as text, so "1" frees slot 2. A
                        // value that does not parse frees no slot, but the count is still lowered.
                        if (int.TryParse(message.ComplexCode, out int slot))
                        {
                            OccupiedClientIndices.Remove(slot + 1);
                        }
                        LauncherState.Instance.RunningClientCount--;
                    }
                    SetSlotEnabled(int.TryParse(message.ComplexCode, out int index) ? index : -1, true);
                    MessageBox.Show(LocalizationResource.GetLocalizedTextWithCode(message.ErrorCode, string.Empty) + "\n" + ConfigManager.Get<string>("PublisherConfiguration.PublisherName") + "님의 도움이 필요합니다.", ConfigManager.Get<string>("ApplicationConfiguration.ApplicationName"));
                    IsHitTestVisible = true;
                });
                return;
            }

            Dispatcher.Invoke(() =>
            {
                IsHitTestVisible = true;
            });
        }
        /// <summary>
        /// After the message is shown and input is restored, the whole application shuts down. A
        /// blank ErrorCode skips the message but still shuts down.
        /// </summary>
        private void GameStartFailed_Action(ReturnMessage message)
        {
            Dispatcher.Invoke(() =>
            {
                if (!string.IsNullOrWhiteSpace(message.ErrorCode))
                {
                    string msg = LocalizationResource.GetLocalizedTextWithCode(message.ErrorCode, message.ComplexCode);
                    MessageBox.Show(msg + "\n" + ConfigManager.Get<string>("PublisherConfiguration.PublisherName") + "님의 도움이 필요합니다.", ConfigManager.Get<string>("ApplicationConfiguration.ApplicationName"));
                }
                IsHitTestVisible = true;
            });

            Application.Current.Shutdown();
        }

        private async Task<bool> CallUpdateCheck()
        {
            return await UpdateManager.Instance.CheckLauncherUpdate(null, true);
        }
        /// <summary>
        /// Runs after game config succeeds. The code argument is used as a button index, so a
        /// single-button panel expects 0.
        /// </summary>
        private async Task GameStart_Action(bool result, int code)
        {
            await UpdateManager.Instance.CheckGameUpdate();

            if (startButtons.Length == 1)
            {
                startButtons[code].IsEnabled = false;
            }
            // The policy check runs on a worker thread, and it finishes before a slot is chosen so
            // its effect on running processes is seen.
            await Task.Run(() =>
            {
                PolicyManager.CheckMultiClientPolicy(
                    ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName),
                    ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount"));
            });

            int nextAvailableIndex = GetNextAvailableIndex();
            // When every slot is taken, the earlier count increase is undone and input is
            // unblocked, and no game is launched.
            if (nextAvailableIndex < 0)
            {
                Dispatcher.Invoke(() =>
                {
                    lock (ClientIndexLock)
                    {
                        LauncherState.Instance.RunningClientCount--;
                    }
                    IsHitTestVisible = true;
                });

                return;
            }

            // Task.Run unwraps the returned task, so this await waits for LaunchGameAsync itself
            // to finish, not only for it to start.
            await Task.Run(() => gameStart.LaunchGameAsync(nextAvailableIndex));
        }

        /// <summary>
        /// Scans slots 1 to the allowed count, skipping those the policy reports as in use and
        /// those already reserved here. It reserves the first free one and returns it as 0-based,
        /// or -1 if none is free. Example: with 2 allowed and slot 1 in use, slot 2 is reserved and
        /// 1 is returned.
        /// </summary>
        private int GetNextAvailableIndex()
        {
            int max = ConfigManager.Get<int>("LauncherConfiguration.AllowedMultiClientCount");
            string key = ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName);

            lock (ClientIndexLock)
            {
                var occupied = PolicyManager.GetOccupiedSlots(key);
                for (int i = 1; i <= max; i++)
                {
                    if (!occupied.Contains(i) && !OccupiedClientIndices.Contains(i))
                    {
                        OccupiedClientIndices.Add(i);   // 선점(미니멀 순방향)
                        return i - 1;                    // 반환 0-base
                    }
                }
                return -1;
            }
        }

        #endregion
        #region WIN-OS
        // WinOS 버전 API
        [DllImport("ntdll.dll", SetLastError = true)]
        static extern int RtlGetVersion(ref OsVersionInfo versionInfo);

        /// <summary>
        /// Sequential Unicode layout matching the OSVERSIONINFOEXW structure that RtlGetVersion
        /// fills, so CsdVersion marshals as 128 wide characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OsVersionInfo
        {
            public int Size;
            public int Major;
            public int Minor;
            public int Build;
            public int PlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;

            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }
        #endregion

        /// <summary>
        /// If RtlGetVersion fails, the version stays 0.0 and the check passes. Example: a reported
        /// 6.3 triggers the alert and returns false, while 10.0 returns true.
        /// </summary>
        private bool CheckWindowsVersion()
        {
            Version windowsVersion = new Version(0, 0);

            // ntdll.dll에 있는 RtlGetVersion 함수 사용
            var osVersionInfo = new OsVersionInfo { Size = Marshal.SizeOf(typeof(OsVersionInfo)) };

            // RtlGetVersion returns 0 on success, and it reads Size, which is set just above, to
            // know which structure it was given.
            if (RtlGetVersion(ref osVersionInfo) == 0)
            {
                windowsVersion = new Version(osVersionInfo.Major, osVersionInfo.Minor, osVersionInfo.Build);
            }

            // Windows 10 미만이면 알림창 표시
            if (windowsVersion.Major != 0 && windowsVersion.Major < 10) // 값이 존재 하고 10 보다 작으면
            {
                showOSAlert?.Invoke(this, EventArgs.Empty);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Each button's template must contain gradient stops named "first" and "second", and the
        /// template must already be applied, or FindName finds nothing.
        /// </summary>
        public void SetGradientColors(Color startColor, Color endColor)
        {
            foreach (var button in startButtons)
            {
                (button.Template.FindName("first", button) as GradientStop).Color = startColor;
                (button.Template.FindName("second", button) as GradientStop).Color = endColor;
            }
        }
        #region 초기화 메서드
        // GameStart 초기화 및 이벤트 연결
        private void InitializeGameStart()
        {
            gameStart = new GameStart();
            gameStart.ProcessCompleted += GameProcessCompleted_Action;
            // ProcessExited frees the slot and lowers the count, so it balances the reservation
            // made before LaunchGameAsync.
            gameStart.ProcessExited += OnProcessExited;

        }
        // GameConfig 초기화 및 이벤트 연결
        private void InitializeGameConfigHandler()
        {
            gameconfigHandler = new GameConfigHandler();
            // This success event is the only path from game config into GameStart_Action and the
            // actual launch.
            gameconfigHandler.CallAndConfigCompleted += GameStart_Action;
            gameconfigHandler.CallAndConfigFailed += GameStartFailed_Action;
        }
        // ClientConfig 초기화 및 이벤트 연결
        private void InitializeLauncherConfigHandler()
        {
            launcherconfigHandler = new LauncherConfigHandler();
            // Completion of the launcher config call continues the click sequence started in
            // StartProcess_Click or MultiStartProcess_Click.
            launcherconfigHandler.CallCDNAndConfigCompleted += LauncherConfigCompleted_Action;
        }
        private bool IsOSCompatible()
        {
            return CheckWindowsVersion();
        }

        #endregion

        /// <summary>
        /// Async void because it is an event handler. A failed result goes to
        /// GameStartFailed_Action, which ends the application.
        /// </summary>
        private async void LauncherConfigCompleted_Action(ReturnMessage message)
        {
            if (message.Result)
            {
                // A false update result stops here, without requesting game config.
                if (await CallUpdateCheck())
                {
                    if (startButtons.Length == 1)
                    {
                        startButtons[0].IsEnabled = false;
                    }
                    // Passes the slot chosen at click time, and its completion arrives later in
                    // GameStart_Action or GameStartFailed_Action.
                    await gameconfigHandler.CallWeplatAndConfig(currentButtonIndex);
                }
            }
            else
            {
                GameStartFailed_Action(message);
            }
        }
    }
}
