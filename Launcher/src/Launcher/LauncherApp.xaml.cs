/*
 * Starts the launcher as a single instance per file version, picks the UI language, shows a splash
 * window and hands the command-line arguments to an ExternalConfigHandler whose events decide what
 * happens next. The language is chosen from the OS culture, then overridden by a valid value
 * stored in the registry, and written to ConfigManager under "Lang" where ChangeLanguage reads it.
 * The handler's event subscriptions are all made before HandleCommandLineArgs starts the external
 * configuration, and each one marshals onto the UI dispatcher. On success the main window and a
 * Start-menu shortcut are created. On any failure a message or fallback page is shown and the
 * application shuts down.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Embeded;
using Valvoto.Launcher.Initializer.Handler;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Policy;
using Valvoto.Launcher.Updater;
using Valvoto.Launcher.Utilities;
using Valvoto.Launcher.Utilities.ErrorHandler;
using Valvoto.Launcher.Utilities.Net;
using Application = System.Windows.Application;
using Newtonsoft.Json;
using Valvoto.Launcher.Initializer;
using System.Windows.Forms;
using System.Diagnostics;
using SplashWindow = App.Languages.CenteredWindow;

namespace Launcher
{
    /// <summary>
    /// 앱 시작 시 필요한 모듈들을 초기화하는 애플리케이션 클래스입니다.
    /// </summary>
    public sealed partial class LauncherApp : Application
    {
        /// <summary>
        /// Named auto-reset event shared between launcher processes of the same file version; the
        /// first process creates it and waits on it, and later ones signal it.
        /// </summary>
        private EventWaitHandle? _eventWaitHandle;

        /// <summary>
        /// Created in OnStartup and used by HandleCommandLineArgs, so it is null until OnStartup
        /// has passed that point.
        /// </summary>
        private ExternalConfigHandler _defaultExternalConfig;

        #region Common Variables
        /// <summary>
        /// The values in this region are passed, in this order, to the ExternalConfigHandler
        /// constructor; the title name is also used for the event name, the registry path, the
        /// shortcut and the style dictionary URI.
        /// </summary>
        private static string COM_FILENAME_LAUNCHER_UPDATER = "Hackshield_Updater.exe";

        private static string COM_FILENAME_LAUNCHER_SETTING = "setting.ini";

        private static string COM_FILENAME_PATCH_ZIP_DIRECTORY = "Launcher";

        private static string COM_FILENAME_TITLENAME_LAUNCHER = "Hackshield_Launcher";

        private static string COM_SECTIONNAME_LOG_SETTINGS = "LogSettings";

        private static string COM_VALUENAME_WEB_LOG_SETTINGS_FILENAME = "_CleanPatch.log";

        private static string COM_WEB_URL_LAUNCHER_FILENAME = "http://download.example/Hackshield_Launcher.exe";

        private static string COM_WEB_URL_EXTERNAL_FILENAME = "http://download.example/HackshieldConfig.exe";

        private static string COM_WEB_URL_EXTERNAL_INI_FILENAME = "http://download.example/a2c4d6b8" + "/Hackshield_Launcher.ini";

        private static string COM_WEB_URL_EXTERNAL_SERVICE_TERMS_FILENAME = "http://download.example/service_terms.html";

        #endregion Common Variables

        protected override void OnExit(ExitEventArgs e)
        {
            // Waiting on the health-check task only when it exists and is not yet complete keeps a
            // finished or absent task from blocking exit.
            PolicyManager.ReleaseMutex();
            
            if (CefSharp.Cef.IsInitialized == true)
            {
                CefSharp.Cef.Shutdown();
            }

            // 백그라운드에서 진행 중인 최종 네트워크 검사가 끝날 때까지 대기합니다.
            var cleanupTask = NetworkHealthCheck.HealthCheckTask;
            if (cleanupTask != null && !cleanupTask.IsCompleted)
            {
                try
                {
                    // A faulted task rethrows here as an exception, which the empty catch discards
                    // so the rest of OnExit still runs.
                    cleanupTask.Wait();
                }
                catch { /* 이미 종료 중이므로 무시 */ }
            }
            ExceptionHandler.FlushSentry();
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before anything else so that, when a process id is passed, this launcher waits
            // for that process to exit before doing any startup work.
            HandleChromePatch(e.Args);

            // This URL is the value that the start-up failure handler later copies into APPNAME
            // when APPNAME is empty.
            ConfigManager.Set<string>("COM.FileName.Execute", COM_WEB_URL_EXTERNAL_INI_FILENAME);
            PolicyManager.CheckStartUpArgs(e.Args);

            ShellShortcutHelper.ResetAppUserModelId(COM_FILENAME_TITLENAME_LAUNCHER, ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_APPNAME", null));

            string currentPath = Assembly.GetExecutingAssembly().Location;
            string currentDir = Path.GetDirectoryName(currentPath);
            // Makes relative paths used later resolve against the executable's own folder rather
            // than the folder it was started from.
            Directory.SetCurrentDirectory(currentDir);

            string entryPath = Assembly.GetEntryAssembly().Location;
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(entryPath);
            // Appending the file version means launchers of different versions get different event
            // names and don't treat each other as running instances.
            string eventWaitHandleName = COM_FILENAME_TITLENAME_LAUNCHER + versionInfo.FileVersion;
            if (EventWaitHandle.TryOpenExisting(eventWaitHandleName, out _eventWaitHandle))
            {
                // Signalling wakes the waiting loop in the running instance, which restores and
                // activates its main window; this process then exits without creating any UI.
                _eventWaitHandle.Set();
                Current.Shutdown();
                return;
            }
            else
            {
                _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventWaitHandleName);
                Task.Run(() =>
                {
                    // WaitOne blocks this pool thread until another launcher signals; the
                    // auto-reset mode lets each signal release exactly one pass of the loop.
                    while (_eventWaitHandle.WaitOne())
                    {
                        // Window properties may only be changed on the UI thread, so the restore
                        // is invoked through the dispatcher; if no main window exists yet the
                        // signal is ignored.
                        Current.Dispatcher.Invoke(() =>
                        {
                            if (Current.MainWindow is { } mainWindow)
                            {
                                mainWindow.Visibility = System.Windows.Visibility.Visible;
                                mainWindow.WindowState = WindowState.Normal;
                                mainWindow.Activate();
                            }
                        });
                    }
                });
            }

            base.OnStartup(e);

            System.Windows.Forms.Application.EnableVisualStyles();
            string loc = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            // Chinese is split by region: for "zh-TW" the part after the last dash is "TW", giving
            // "CNT"; "zh-CN" gives "CNS".
            if (loc.Equals("ZH"))
            {
                string? countryCode = CultureInfo.CurrentCulture.Name
                                                                .Split('-')
                                                                .LastOrDefault();
                if (countryCode == "HK" || countryCode == "TW")
                {
                    loc = "CNT";
                }
                else
                {
                    loc = "CNS";
                }
            }
            // If no localization resource has the chosen code, Korean is used instead, so an
            // unsupported culture such as "DE" ends up as "KO".
            if (!LocalizationManager.Instance.ListResources()
                 .Any(resource => resource.Code == loc))
            {
                loc = "KO";
            }

            string REGPATH = ProductCompanyConfig.PathRegistrySubKey + COM_FILENAME_TITLENAME_LAUNCHER;
            object? registryLang = RegistryHelper.GetRegistryValue(REGPATH, "Lang");
            // A stored language wins only if a resource with that code exists; an unknown or
            // absent stored value is overwritten with the detected code so the registry and
            // ConfigManager agree.
            if (registryLang != null)
            {
                if (LocalizationManager.Instance.ListResources()
                    .Any(resource => resource.Code == registryLang.ToString()))
                {
                    ConfigManager.Set<object>("Lang", registryLang);
                }
                else
                {
                    RegistryHelper.SetRegistryValue(REGPATH, "Lang", loc);
                    ConfigManager.Set<string>("Lang", loc);
                }
            }
            else
            {
                RegistryHelper.SetRegistryValue(REGPATH, "Lang", loc);
                ConfigManager.Set<string>("Lang", loc);
            }

            // Applies the language before the first localized text is read and before the splash
            // window is shown.
            ChangeLanguage();
            AppState.GetInstance().MainModels.LauncherTask = LocalizationResource.GetLocalizedText("Init_Handler_START_TASK");
            SplashWindow.GetInstance().Show();

            System.Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var dict = new ResourceDictionary { Source = new Uri(COM_FILENAME_TITLENAME_LAUNCHER + "/XAML/MainWindowStyle.xaml", UriKind.RelativeOrAbsolute) };
            // Inserted at index 0 so that any merged dictionary added after it takes precedence
            // over these styles for the same keys.
            this.Resources.MergedDictionaries.Insert(0, dict);

            _defaultExternalConfig = new ExternalConfigHandler(COM_FILENAME_LAUNCHER_UPDATER,
                                                              COM_FILENAME_LAUNCHER_SETTING,
                                                              COM_FILENAME_PATCH_ZIP_DIRECTORY,
                                                              COM_FILENAME_TITLENAME_LAUNCHER,
                                                              COM_SECTIONNAME_LOG_SETTINGS,
                                                              COM_VALUENAME_WEB_LOG_SETTINGS_FILENAME,
                                                              COM_WEB_URL_LAUNCHER_FILENAME,
                                                              COM_WEB_URL_EXTERNAL_INI_FILENAME,
                                                              COM_WEB_URL_EXTERNAL_SERVICE_TERMS_FILENAME);


            // Start-up failure ends the run by opening a fallback web page: the page is looked up
            // by this executable's name without extension, and the "default" entry is used when
            // that name has no entry.
            _defaultExternalConfig.CallAndStartUpFailed += new Action<ReturnMessage>((buffer) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (string.IsNullOrWhiteSpace(buffer.ErrorCode) == false)
                    {
                        // A null localized text becomes an empty string so the message box still
                        // shows with the title.
                        string errorMessage = LocalizationResource.GetLocalizedTextWithCode(buffer.ErrorCode, string.Empty) ?? string.Empty;
                        System.Windows.MessageBox.Show(errorMessage,
                                               ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", null)!);
                    }

                    string? appName = ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_APPNAME", null);
                    if (string.IsNullOrWhiteSpace(appName))
                    {
                        ConfigManager.Set<string>("ConfigHandler_ConfigCompleted_APPNAME",
                                                  ConfigManager.Get<string>("COM.FileName.Execute", null)!);
                    }

                    string fileName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);

                    // html 강제 업데이트 주소 설정
                    var localFallbackURL = EmbededManager.Instance.LoadEmbeddedResources(EnumEmbededType.FallBackURL, null, ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_APPNAME", null)!);

                    if (localFallbackURL.ContainsKey(fileName))
                    {
                        ConfigManager.Set<string>("ConfigHandler_ConfigCompleted_FALLBACKURL", localFallbackURL[fileName]);
                    }
                    else
                    {
                        ConfigManager.Set<string>("ConfigHandler_ConfigCompleted_FALLBACKURL", localFallbackURL["default"]);
                    }

                    // UseShellExecute lets the URL be opened by the system's default handler
                    // instead of being run as a program.
                    Process.Start(new ProcessStartInfo(ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_FALLBACKURL", null)!) { UseShellExecute = true });
                    Application.Current.Shutdown();
                });
            });

            // Like the failure handlers, this callback runs through the dispatcher, so the windows
            // are created on the UI thread whatever thread raises it.
            _defaultExternalConfig.CallAndConfigCompleted += new Action<bool>((buffer) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    AppState.GetInstance().MainModels.TitleName = ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", null);

                    ChangeLanguage();
                    // Execute requests shutdown on a duplicate launch; Shutdown only queues the
                    // exit, so no main window or shortcut is created then.
                    if (!Execute())
                    {
                        return;
                    }
                    ShowMainWindow();
                    ShellShortcutHelper.CreateStartMenuShortcut(ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", null), COM_FILENAME_TITLENAME_LAUNCHER, ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_APPNAME", null));
                });
            });

            // Configuration failure is handled by OnConfigFailed, which shows a message only when
            // an error code is present.
            _defaultExternalConfig.CallAndConfigFailed += new Action<ReturnMessage>(OnConfigFailed);

            // Unlike OnConfigFailed, this handler always shows a message, even when the error code
            // is empty, before shutting down.
            _defaultExternalConfig.CallAndMIDFailed += new Action<ReturnMessage>((buffer) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    string showMessage = LocalizationResource.GetLocalizedTextWithCode(buffer.ErrorCode, buffer.ComplexCode) ;
                    System.Windows.MessageBox.Show(showMessage + "\n" + ConfigManager.Get<string?>("COM.URL.ASK_Ticket", null) + "\nERS23705",
                                          ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", null));
                    // Shutdown runs on the UI thread after the user dismisses the message box.
                    System.Windows.Application.Current.Shutdown();
                });
            });

            // Runs synchronously before the external configuration is started, so any CleanPatch
            // file relocation happens first.
            InitialIACHandler();

            // Not awaited here, so OnStartup returns while configuration runs; its outcome reaches
            // the app only through the events subscribed above.
            HandleCommandLineArgs(e.Args);

            // Registered last, so exceptions thrown earlier in OnStartup are not routed through
            // this handler.
            AppDomain.CurrentDomain.UnhandledException += (s, exceptions) =>
            {
                ExceptionHandler.HandleException(exceptions.ExceptionObject as Exception, string.Empty, string.Empty);
            };
        }

        /// <summary>
        /// Chrome 패치 처리
        /// </summary>
        /// <param name="args"></param>
        private void HandleChromePatch(string[] args)
        {
            // Returns when args is null or has fewer than two entries; only the second argument is
            // examined.
            if (args is not { Length: >= 2 })
                return;

            try
            {
                var arg = args[1];
                const string mArg = "/m_pid";

                if (!arg.StartsWith(mArg))
                    return;

                // For "/m_pid1234" the remainder is "1234", which parses to process id 1234; text
                // that is not an integer makes the method return.
                string value = arg.Substring(mArg.Length);

                if (!int.TryParse(value, out int pid))
                    return;

                try
                {
                    Process proc = Process.GetProcessById(pid);
                    // Waits at most 10 seconds for that process to exit; a process that no longer
                    // exists raises an exception that is ignored, so startup continues at once.
                    proc.WaitForExit(10000);
                }
                catch (ArgumentException) { }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Declared async void so OnStartup can start the call without awaiting it.
        /// </summary>
        private async void HandleCommandLineArgs(string[] args)
        {
            await _defaultExternalConfig.CallExternalAndConfig(args);
        }

        private void OnConfigFailed(ReturnMessage buffer)
        {
            // Marshalled to the UI thread because the handler may raise this event from another
            // thread.
            this.Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrWhiteSpace(buffer.ErrorCode) == false)
                {
                    string showMessage = LocalizationResource.GetLocalizedTextWithCode(buffer.ErrorCode, buffer.ComplexCode);
                    System.Windows.MessageBox.Show(showMessage + "\n" + ConfigManager.Get<string?>("COM.URL.ASK_Ticket", null) + "\nERS23705",
                                          ConfigManager.Get<string>("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", null));
                }
                // Shuts down even when no error code was given, so a configuration failure always
                // ends the run.
                System.Windows.Application.Current.Shutdown();
            });
        }

        private void ShowMainWindow()
        {
            string windowType = ConfigManager.Get<string>("COM.UI.MainWindowType", null);
            // Only "MainWindow2" and "MainWindow3" are recognised; any other value, including
            // null, falls through to a MainWindow3.
            if (windowType == "MainWindow2")
            {
                Current.MainWindow = new MainWindow2();
                return;
            }
            if (windowType == "MainWindow3")
            {
                var mainWindow3 = new MainWindow3();
                mainWindow3.Show();
                Current.MainWindow = mainWindow3;
                return;
            }
            var defaultWindow = new MainWindow3();
            defaultWindow.Show();
            Current.MainWindow = defaultWindow;
        }

        private void ChangeLanguage()
        {
            string lang = ConfigManager.Get<string>("Lang", null);
            LocalizationManager.Instance.ChangeLanguage(lang);
        }

        private bool Execute()
        {
            // Dispatcher.Invoke runs synchronously when called on the UI thread, as it is from the
            // config-completed handler, so the message is dismissed before Shutdown is requested.
            if (!PolicyManager.CheckLaunchDuplicate())
            {
                this.Dispatcher.Invoke(() =>
                {
                    System.Windows.MessageBox.Show(LocalizationResource.GetLocalizedTextWithCode("ERS_DUPLICATE_LAUNCH", string.Empty), "Launcher");
                });
                Current.Shutdown();
                // False tells the caller to stop, so no main window or shortcut is created after
                // shutdown is requested.
                return false;
            }
            return true;
        }

        ///
        /// 이전 버전 런처와의 호환을 위해 상위 폴더에 CleanPatch 파일이 있으면 삭제하고,
        /// 레지스트리에 현재 폴더 기준의 CleanPatch 경로를 기록합니다.
        ///
        private void InitialIACHandler()
        {
            var currentPath = Assembly.GetExecutingAssembly().Location;
            var currentFilename = Path.GetFileName(currentPath);

            // For an executable named "Hackshield_Launcher.exe" this yields "CleanPatch.exe",
            // which is then looked for in the parent of the executable's folder.
            var currentName = currentFilename.Replace("Hackshield_Launcher", "CleanPatch");
            var currentDir = Path.GetDirectoryName(currentPath);
            var appDir = Path.GetDirectoryName(currentDir);
            var cleanPatchPath = Path.Combine(appDir, currentName);
            if (File.Exists(cleanPatchPath))
            {
                File.Delete(cleanPatchPath);
                // The key is HKLM\SOFTWARE\ plus the executable name without extension; if that
                // key does not exist, the file is still deleted but no path is recorded.
                var registryPath = "SOFTWARE\\" + Path.GetFileNameWithoutExtension(currentPath);
                var newName = Path.Combine(currentDir, currentName);
                using (var reg = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    if (reg != null)
                        reg.SetValue("CleanPatchPath", newName, RegistryValueKind.String);
                }
            }
        }
    }
}
