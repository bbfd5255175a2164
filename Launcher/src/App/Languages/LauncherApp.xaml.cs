/*
 * Starts the launcher application. It picks an early UI language from the OS culture and points
 * the working directory at the executable's folder. It then builds an ExternalConfigHandler,
 * attaches four outcome callbacks and starts the asynchronous config load. Every callback marshals
 * onto the UI thread with Dispatcher.Invoke. The failure callbacks report the error and shut the
 * app down, and the startup-failure path also opens a fallback website. Completion runs Guard,
 * which applies the configured language, checks for a duplicate launch and only then shows
 * MainWindow; OnExit shuts CEF down if it was initialized and releases the PolicyManager mutex.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Embeded;
using Valvoto.Launcher.Game;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Updater;
using Valvoto.Launcher.Utilities;
using Valvoto.Launcher.Utilities.ErrorHandler;
using CefSharp.Wpf;
using CefSharp;

namespace App.Languages
{
    /// <summary>
    /// クライアント起動画面
    /// </summary>
    public sealed partial class LauncherApp : Application
    {
        /// <summary>
        /// Assigned in OnStartup; its events decide whether the app continues to the main window or
        /// shuts down.
        /// </summary>
        private Valvoto.Launcher.Initializer.Handler.ExternalConfigHandler config;

        protected override void OnExit(ExitEventArgs e)
        {
            // CEF may never have been initialized when startup ends on a failure path, so Shutdown
            // is only called when it was.
            if (Cef.IsInitialized)
            {
                Cef.Shutdown();
            }
            PolicyManager.ReleaseMutex();
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            // Example: "en-US" gives region "US" and stays "EN"; "en-AU" gives "AU" and becomes
            // "EN_INT"; a bare "en" splits to "en" and also becomes "EN_INT"; "ja-JP" gives "JA".
            string langCode = cultureInfo.TwoLetterISOLanguageName.ToUpper();
            if (langCode == "EN")
            {
                var region = cultureInfo.Name.Split('-').LastOrDefault();
                langCode = (region == "GB" || region == "US") ? "EN" : "EN_INT";
            }
            // An interim language so messages shown while config loads are localized; SetLanguage
            // later replaces it with the configured LanguageCode.
            LocalizationManager.Instance.ChangeLanguage(langCode);

            // Makes relative paths resolve against the executable's folder however the process was
            // launched.
            Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            string uri = "https://api.launcher.example/";
            string scope = "offline_access openid";
            string responsetype =
                "token id_token";
            string clientid = "YOUR_CLIENT_ID";

            config = new Valvoto.Launcher.Initializer.Handler.ExternalConfigHandler(uri, scope, responsetype, "YOUR_CLIENT_SECRET", clientid);

            // On startup failure: show the localized error if there is a code, make sure
            // DefaultWebsiteUrl has a value, replace it with a fallback URL, open that in the
            // browser and exit.
            config.CallAndStartUpFailed += (error) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrWhiteSpace(error.ErrorCode))
                    {
                        var message = LocalizationResource.GetLocalizedText(error.ErrorCode);
                        MessageBox.Show(message);
                    }

                    string url = ConfigManager.Get<string>("DefaultWebsiteUrl");
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        ConfigManager.Set("DefaultWebsiteUrl", "https://login.launcher.example/403_LAUNCHER_NOTLOGIN/ja/");
                    }

                    // Fallback URLs are keyed by the executable name without extension, e.g.
                    // "Launcher.exe" looks up "Launcher".
                    string urlSheet = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
                    var fallbackUrls = EmbededManager.Instance.LoadEmbeddedResources(EnumEmbededType.FallBackURL, null, ConfigManager.Get<string>("DefaultWebsiteUrl"));

                    if (fallbackUrls.ContainsKey(urlSheet))
                    {
                        ConfigManager.Set("DefaultWebsiteUrl", fallbackUrls[urlSheet]);
                    }
                    else
                    {
                        // Relies on the fallback table having a "default" entry; the dictionary
                        // indexer throws if the key is absent.
                        ConfigManager.Set("DefaultWebsiteUrl", fallbackUrls["default"]);
                    }

                    // UseShellExecute lets the OS open the URL in the default browser instead of
                    // treating it as a program to run.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(ConfigManager.Get<string>("DefaultWebsiteUrl")) { UseShellExecute = true });
                    System.Windows.Application.Current.Shutdown();
                });
            };

            config.CallAndConfigCompleted += success =>
            {
                // Guard opens windows, so it runs on the UI thread whatever thread raised the event.
                Dispatcher.Invoke(() => Guard());
            };

            config.CallAndConfigFailed += error =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrWhiteSpace(error.ErrorCode))
                    {
                        var message = LocalizationResource.GetLocalizedText(error.ErrorCode);
                        if (!string.IsNullOrWhiteSpace(error.ComplexCode))
                        {
                            // ComplexCode fills a format placeholder such as {0} in the localized
                            // text.
                            message = string.Format(message, error.ComplexCode);
                        }
                        MessageBox.Show(message + System.Environment.NewLine + ConfigManager.Get<string>("SupporLink") + System.Environment.NewLine + System.Environment.NewLine + " 終了するにはOKをクリックしてください", ConfigManager.Get<string>("AppTitle"));
                    }
                    // Shutdown happens even when there is no ErrorCode and so no message box.
                    Application.Current.Shutdown();
                });
            };

            config.CallAndMIDFailed += MIDerror =>
            {

                this.Dispatcher.Invoke(() =>
                {
                    // MID failures go through ExceptionHandler at ERROR level instead of a message
                    // box built here.
                    ExceptionHandler.HandleException(new AppException(MIDerror.ErrorCode, EnumLogLevels.ERROR, MIDerror.Message));
                    Application.Current.Shutdown();
                });
            };

            // LoadConfig is async void, so OnStartup returns before loading finishes; the handlers
            // above must be attached first because loading can raise them.
            LoadConfig(e.Args);

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // Catches unhandled exceptions from any thread; an exception object that is not an
                // Exception reaches the handler as null through the as-cast.
                ExceptionHandler.HandleException(args.ExceptionObject as Exception, default);
            };
        }

        /// <summary>
        /// 外部設定を読み込みます
        /// </summary>
        private async void LoadConfig(string[] args)
        {
            // Nothing awaits this method, so its result only reaches the app through the config
            // events.
            await config.CallExternalAndConfig(args);
        }

        /// <summary> アプリケーションの管理
        /// 
        /// </summary>
        private void Guard()
        {
            // Runs first so the duplicate-launch message below appears in the configured language.
            SetLanguage();
            if (SetProcessDuplicate())
            {
                ExecuteLauncher();
            }
        }

        /// <summary>
        /// アプリケーションメイン処理
        /// </summary>
        private void ExecuteLauncher()
        {
            // Reached only after the duplicate check passes, so a second instance never opens a
            // main window.
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        }

        /// <summary>
        /// 言語設定を適用します
        /// </summary>
        private void SetLanguage()
        {
            var langCode = ConfigManager.Get<string>("LanguageCode");
            LocalizationManager.Instance.ChangeLanguage(langCode);
        }

        /// <summary>
        /// 二重起動防止処理
        /// </summary>
        private bool SetProcessDuplicate()
        {
            // Shutdown only queues the exit, so false tells Guard not to open the launcher.
            if (!PolicyManager.CheckLaunchDuplicate())
            {
                MessageBox.Show(LocalizationResource.GetLocalizedText(EnumResourceKey.MSG_APP_INIT_002));
                Application.Current.Shutdown();
                return false;
            }
            return true;
        }

        /// <summary> 
        /// スプラッシュ処理
        /// </summary>
        private void StartupSplashView(object sender, StartupEventArgs e)
        {
            // Has the StartupEventArgs signature, so it can serve as an application Startup
            // handler; it shows the shared CenteredWindow instance.
            CenteredWindow.GetInstance().Show();
        }
    }
}
