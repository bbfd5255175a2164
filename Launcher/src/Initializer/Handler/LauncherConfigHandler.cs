using System;
using System.Net.Http;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Models;

namespace Valvoto.Launcher.Initializer.Handler
{
    /// <summary>
    /// Downloads the CDN configuration (Config.CDN.Url) and keeps its JSON properties as
    /// "Config.CDN." + name: the tray menu (Menu) and the current launcher version
    /// (LauncherVersion).
    /// </summary>
    public sealed class LauncherConfigHandler
    {
        public event Action<ReturnMessage>? CallCDNAndConfigCompleted;

        public async Task CallCDNAndConfig()
        {
            var message = new ReturnMessage { Result = true };
            try
            {
                using var client = new HttpClient();
                ConfigManager.SetJson("Config.CDN.", await client.GetStringAsync(ConfigManager.Get<string>("Config.CDN.Url")));
            }
            catch (Exception)
            {
                message = new ReturnMessage { Result = false, ErrorCode = "ERS_CDN_CONFIG" };
            }

            CallCDNAndConfigCompleted?.Invoke(message);
        }
    }
}
