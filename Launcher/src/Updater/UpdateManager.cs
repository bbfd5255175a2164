using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Utilities.ErrorHandler;

namespace Valvoto.Launcher.Updater
{
    /// <summary>
    /// Updates the launcher from the CDN configuration and the game from its start configuration.
    /// A failed update is reported and the current files are used.
    /// </summary>
    public sealed class UpdateManager
    {
        private const string GameVersionFile = "version.txt";

        public static UpdateManager Instance { get; } = new UpdateManager();

        /// <summary>
        /// True when the running launcher is the one the CDN names (Config.CDN.LauncherVersion).
        /// Otherwise downloads the new launcher from launcherUrl (COM.URL.Launcher when null) into
        /// the patch folder and answers false; with restart, the updater is started with
        /// "/m_pid" and this process id, and the launcher is asked to close so that the updater
        /// can put the new one in place.
        /// </summary>
        public async Task<bool> CheckLauncherUpdate(string? launcherUrl, bool restart)
        {
            try
            {
                var latest = Version.Parse(ConfigManager.Get<string>("Config.CDN.LauncherVersion"));
                if (latest <= typeof(UpdateManager).Assembly.GetName().Version)
                {
                    return true;
                }

                string url = launcherUrl ?? ConfigManager.Get<string>("COM.URL.Launcher");
                string folder = Path.Combine(AppContext.BaseDirectory, ConfigManager.Get<string>("COM.FileName.PatchDirectory"));
                Directory.CreateDirectory(folder);
                string downloaded = Path.Combine(folder, Path.GetFileName(new Uri(url).AbsolutePath));
                using (var client = new HttpClient())
                {
                    await File.WriteAllBytesAsync(downloaded, await client.GetByteArrayAsync(url));
                }

                if (restart)
                {
                    var updater = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, ConfigManager.Get<string>("COM.FileName.Updater")))
                    {
                        UseShellExecute = false,
                    };
                    updater.ArgumentList.Add("/m_pid" + Environment.ProcessId);
                    updater.ArgumentList.Add(downloaded);
                    updater.ArgumentList.Add(Environment.ProcessPath!);
                    Process.Start(updater);
                    Process.GetCurrentProcess().CloseMainWindow();
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ERS_LAUNCHER_UPDATE", string.Empty);
                return true;
            }
        }

        /// <summary>
        /// When the version recorded in the game folder (GameConfig.Directory) differs from the
        /// configured one (GameConfig.Version), extracts the patch (GameConfig.PatchUrl, a zip)
        /// into the game folder and records the configured version. The version is recorded per
        /// game folder, whichever start-up file the caller names.
        /// </summary>
        public async Task CheckGameUpdate(string? startUpFile = null)
        {
            string version = ConfigManager.Get<string>("GameConfig.Version");
            try
            {
                string directory = ConfigManager.Get<string>("GameConfig.Directory");
                string record = Path.Combine(directory, GameVersionFile);
                if (string.IsNullOrEmpty(version) || (File.Exists(record) && File.ReadAllText(record).Trim() == version))
                {
                    return;
                }

                string patch = Path.GetTempFileName();
                using (var client = new HttpClient())
                {
                    await File.WriteAllBytesAsync(patch, await client.GetByteArrayAsync(ConfigManager.Get<string>("GameConfig.PatchUrl")));
                }

                ZipFile.ExtractToDirectory(patch, directory, true);
                File.Delete(patch);
                File.WriteAllText(record, version);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ERS_GAME_UPDATE", version);
            }
        }
    }
}
