using System;
using System.Net.Http;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Models;

namespace Valvoto.Launcher.Game.Handler
{
    /// <summary>
    /// Asks the platform server (Config.Weplat.Url) for a client's start configuration and keeps
    /// its JSON properties as "GameConfig." + name: Directory, Executable, Arguments, Version,
    /// PatchUrl.
    /// </summary>
    public sealed class GameConfigHandler
    {
        /// <summary>
        /// Raised with the client's index once its configuration is loaded, and awaited.
        /// </summary>
        public event Func<bool, int, Task>? CallAndConfigCompleted;

        public event Action<ReturnMessage>? CallAndConfigFailed;

        public Task CallWeplatAndConfig(int clientIndex)
        {
            return CallWeplatAndConfig(null, clientIndex);
        }

        /// <summary>
        /// The start-up file, when given, is named to the server with the client's index.
        /// </summary>
        public async Task CallWeplatAndConfig(string? startUpFile, int clientIndex)
        {
            string url = ConfigManager.Get<string>("Config.Weplat.Url") + "?client=" + clientIndex
                         + (startUpFile == null ? string.Empty : "&file=" + Uri.EscapeDataString(startUpFile));
            try
            {
                using var client = new HttpClient();
                ConfigManager.SetJson("GameConfig.", await client.GetStringAsync(url));
            }
            catch (Exception)
            {
                CallAndConfigFailed?.Invoke(new ReturnMessage { Result = false, ErrorCode = "ERS_GAME_CONFIG", ComplexCode = clientIndex.ToString() });
                return;
            }

            if (CallAndConfigCompleted != null)
            {
                await CallAndConfigCompleted(true, clientIndex);
            }
        }
    }
}
