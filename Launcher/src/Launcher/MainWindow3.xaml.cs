using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using CefSharp;
using Newtonsoft.Json;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Initializer.Handler;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Utilities.ErrorHandler;

namespace Launcher
{
    /// <summary>
    /// The launcher's main window: hosts the page, the screens and the tray icon, and wires what
    /// they raise.
    /// </summary>
    public sealed partial class MainWindow3 : Window
    {
        private readonly TrayIcon _trayIcon;

        public MainWindow3()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;

            Browser.LifeSpanHandler = new ExternalPopupLifeSpanHandler();
            Browser.JavascriptObjectRepository.Register("linkReceiver", new LinkReceiver(this));
            Browser.Address = ConfigManager.Get<string>("Config.Web.Url");

            MainPanel.SettingBtnClicked += (_, _) => SettingsPanel.Visibility = Visibility.Visible;
            MainPanel.RefreshBtnClicked += (_, _) => Browser.Reload();
            MainPanel.NotifyButtonClick += (_, _) =>
            {
                NotificationPanel.RefreshBanner();
                NotificationPanel.Visibility = Visibility.Visible;
            };
            MainPanel.CloseBtnClicked += (_, _) => CloseLauncher();
            NotificationPanel.ClosedBtnClicked += (_, _) => NotificationPanel.Visibility = Visibility.Hidden;
            ShutdownPromptPanel.RequestShutdown += () => Application.Current.Shutdown();
            LaunchPanel.showOSAlert += (_, _) =>
                MessageBox.Show(LocalizationResource.GetLocalizedTextWithCode("ERS_OS_VERSION"), Title);
            LaunchPanel.ApplyCompactLayout();

            _trayIcon = new TrayIcon();
            _trayIcon.OpenBtnClicked += (_, _) => ShowFromTray();
            _trayIcon.SettingsBtnClicked += (_, _) => ShowFromTray();
            _trayIcon.CloseBtnClicked += (_, _) => Application.Current.Shutdown();
            // The tray menu is in the launcher's language, so it is rebuilt when that changes.
            SettingsPanel.LanguageButtonClick += (_, _) =>
            {
                ConfigManager.Set("Workspace.Language.CountryClient", ConfigManager.Get<string>(UIConfigKeys.LauncherLocalLanguage));
                _trayIcon.Restart();
            };
            Closed += (_, _) => _trayIcon.DisposeTrayIcon();
        }

        /// <summary>
        /// Opens a link the page hands over in the default browser, when it is an absolute http or
        /// https link.
        /// </summary>
        public void OpenUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Once the window shows, the splash closes, the tray menu gets the CDN's items, and the
        /// notices are read.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            App.Languages.CenteredWindow.GetInstance().CloseWindow();

            await new LauncherConfigHandler().CallCDNAndConfig();
            _trayIcon.Restart();

            await LoadNoticesAsync();
        }

        /// <summary>
        /// Reads the notice list (Config.Notice.Url): each notice goes to the panel, a withdrawn
        /// one is removed with its toast, and the notices still to come are scheduled as toasts.
        /// </summary>
        private async Task LoadNoticesAsync()
        {
            try
            {
                using var client = new HttpClient();
                var records = JsonConvert.DeserializeObject<List<DispatchRecord>>(await client.GetStringAsync(ConfigManager.Get<string>("Config.Notice.Url")))!;
                string environment = ConfigManager.Get<string>(StringTable.hp(798865359));
                string language = LocalizationManager.Instance.GetMessage("@Localization.UI_MAINPAGE_TIP");

                foreach (var record in records)
                {
                    string id = record.Id.ToString();
                    if (record.Status == "withdrawn")
                    {
                        NotificationPanel.RemoveNotification(id);
                        ToastScheduler.GetInstance().CancelScheduledByTag(id);
                        continue;
                    }

                    var content = record.Contents.FirstOrDefault(x => x.Language == language)
                                  ?? record.Contents.FirstOrDefault(x => x.Language == ScheduledNotificationItem.defaultLanguage)
                                  ?? record.Contents.First();
                    NotificationPanel.AddNotification(id, "notice", content.Title, content.Message, record.DispatchAt, environment, record.Contents);
                }

                await NotificationPanel.ScheduleNotificationsAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ERS_NOTICE", string.Empty);
            }
        }

        /// <summary>
        /// With tray residence on (the default) the window hides to the tray; otherwise a running
        /// client first asks through the shutdown prompt.
        /// </summary>
        private void CloseLauncher()
        {
            if (ConfigManager.Get<bool?>("DisplaySystrayMode") ?? true)
            {
                Hide();
            }
            else if (LaunchPanel.IsGameRunning())
            {
                ShutdownPromptPanel.Visibility = Visibility.Visible;
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private void ShowFromTray()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }
    }
}
