using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Models;
using Valvoto.Launcher.Policy;

namespace Valvoto.Launcher.Starter
{
    /// <summary>
    /// Starts a game client with the start configuration the game config handler loaded
    /// (GameConfig.Directory, GameConfig.Executable, GameConfig.Arguments).
    /// </summary>
    public sealed class GameStart
    {
        public event Action<ReturnMessage>? ProcessCompleted;

        /// <summary>
        /// Raised with the client's index when its process ends.
        /// </summary>
        public event Action<int>? ProcessExited;

        /// <summary>
        /// Returns once the client has started, and records its slot (index + 1) with the policy.
        /// A client that cannot start raises ProcessCompleted with Result false and the index as
        /// ComplexCode.
        /// </summary>
        public Task LaunchGameAsync(int clientIndex)
        {
            try
            {
                string directory = ConfigManager.Get<string>("GameConfig.Directory");
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(Path.Combine(directory, ConfigManager.Get<string>("GameConfig.Executable")),
                                                     ConfigManager.Get("GameConfig.Arguments", string.Empty))
                    {
                        WorkingDirectory = directory,
                        UseShellExecute = false,
                    },
                    EnableRaisingEvents = true,
                };
                process.Exited += (_, _) => ProcessExited?.Invoke(clientIndex);
                process.Start();
                PolicyManager.OccupySlot(clientIndex + 1, process);
            }
            catch (Exception)
            {
                ProcessCompleted?.Invoke(new ReturnMessage { Result = false, ErrorCode = "ERS_GAME_START", ComplexCode = clientIndex.ToString() });
                return Task.CompletedTask;
            }

            ProcessCompleted?.Invoke(new ReturnMessage { Result = true });
            return Task.CompletedTask;
        }
    }
}
