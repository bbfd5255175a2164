using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Utilities.Net;

namespace Valvoto.Launcher.Initializer.Handler
{
    /// <summary>
    /// Loads the launcher's external INI into the configuration, with the user's saved settings,
    /// then reports this machine's id. Events are raised on the caller's context.
    /// </summary>
    public sealed class ExternalConfigHandler
    {
        /// <summary>
        /// What the launcher cannot start without: the names in the title and tray, and the
        /// language the tray menu falls back to.
        /// </summary>
        private static readonly string[] RequiredKeys = { "Config.Launcher.Name", "Config.Launcher.AppName", "Workspace.Language.Default" };

        /// <summary>
        /// The settings the settings panel saves under the launcher's registry path.
        /// </summary>
        private static readonly string[] SavedSettings = { "Lang", "DisplaySystrayMode", "PlayTimeHide", "ActiveProgramCloseOption", "IsLauncherCloseProgram" };

        private readonly string _titleName;
        private readonly string _externalIniUrl;

        public event Action<ReturnMessage>? CallAndStartUpFailed;

        public event Action<ReturnMessage>? CallAndConfigFailed;

        public event Action<ReturnMessage>? CallAndMIDFailed;

        public event Action<bool>? CallAndConfigCompleted;

        /// <summary>
        /// The values that other classes read are kept in the configuration under "COM." keys:
        /// the updater's file name, the patch folder and the launcher's download address.
        /// </summary>
        public ExternalConfigHandler(string updaterFile, string settingFile, string patchDirectory, string titleName, string logSection, string logFile, string launcherUrl, string externalIniUrl, string serviceTermsUrl)
        {
            _titleName = titleName;
            _externalIniUrl = externalIniUrl;

            ConfigManager.Set("COM.FileName.Updater", updaterFile);
            ConfigManager.Set("COM.FileName.PatchDirectory", patchDirectory);
            ConfigManager.Set("COM.URL.Launcher", launcherUrl);
        }

        /// <summary>
        /// 1. downloads the INI; when it cannot be had the network check starts and
        /// CallAndStartUpFailed is raised; 2. keeps "[Section] key=value" as "Section.key" (a key
        /// before any section as itself), then the saved settings, and raises CallAndConfigFailed
        /// when a required key is missing; 3. raises CallAndConfigCompleted; 4. reports the MID to
        /// Config.Report.Url with the token Config.Report.Token and raises CallAndMIDFailed on
        /// any answer other than "True".
        /// </summary>
        public async Task CallExternalAndConfig(string[] args)
        {
            string ini;
            try
            {
                using var client = new HttpClient();
                ini = await client.GetStringAsync(_externalIniUrl);
            }
            catch (Exception)
            {
                NetworkHealthCheck.Start(_externalIniUrl);
                CallAndStartUpFailed?.Invoke(new ReturnMessage { Result = false, ErrorCode = "ERS_CONFIG_DOWNLOAD" });
                return;
            }

            LoadIni(ini);

            string registryPath = ProductCompanyConfig.PathRegistrySubKey + _titleName;
            ConfigManager.Set("ProgramDataPath", registryPath);
            foreach (string name in SavedSettings)
            {
                object? saved = RegistryHelper.GetRegistryValue(registryPath, name);
                if (saved != null)
                {
                    ConfigManager.Set(name, saved.ToString());
                }
            }

            ConfigManager.Set("Workspace.Language.CountryClient", ConfigManager.Get<string>(UIConfigKeys.LauncherLocalLanguage));
            ConfigManager.Set("ConfigHandler_ConfigCompleted_APPNAME", ConfigManager.Get<string>("Config.Launcher.AppName"));
            ConfigManager.Set("ConfigHandler_ConfigCompleted_COM_TITLENAME_LAUNCHER", ConfigManager.Get<string>("Config.Launcher.Name"));

            string? missing = RequiredKeys.FirstOrDefault(key => string.IsNullOrWhiteSpace(ConfigManager.Get<string>(key)));
            if (missing != null)
            {
                CallAndConfigFailed?.Invoke(new ReturnMessage { Result = false, ErrorCode = "ERS_CONFIG_MISSING", ComplexCode = missing });
                return;
            }

            CallAndConfigCompleted?.Invoke(true);

            string answer = await Valvoto.Launcher.Reporter.Main.ReportMID(ConfigManager.Get<string>("Config.Report.Token"),
                                                                         ConfigManager.Get<string>("Config.Report.Url"),
                                                                         ConfigManager.Get<string>(ConstMessageHelper.StartProcFileName));
            if (answer != "True")
            {
                CallAndMIDFailed?.Invoke(new ReturnMessage { Result = false, ErrorCode = "ERS_MID_REPORT", ComplexCode = answer });
            }
        }

        private static void LoadIni(string text)
        {
            string section = string.Empty;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }

                if (line[0] == '[' && line[^1] == ']')
                {
                    section = line[1..^1].Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    string key = line[..equals].Trim();
                    ConfigManager.Set(section.Length == 0 ? key : section + "." + key, line[(equals + 1)..].Trim());
                }
            }
        }
    }
}
