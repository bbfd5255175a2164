using System;
using System.IO;

namespace Launcher.Tests
{
    /// <summary>
    /// A game client for the tests: this machine's sleep program under a name of its own, so
    /// that its processes are found by that name alone.
    /// </summary>
    public sealed class GameClient : IDisposable
    {
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "client" + Guid.NewGuid().ToString("N"));

        public string Name { get; } = "gc" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public GameClient()
        {
            System.IO.Directory.CreateDirectory(Directory);
            File.Copy("/bin/sleep", Path.Combine(Directory, Name));
        }

        public void Dispose()
        {
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(Name))
            {
                process.Kill();
            }
        }
    }
}
