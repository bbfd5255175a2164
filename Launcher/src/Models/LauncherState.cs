namespace Valvoto.Launcher.Models
{
    public sealed class LauncherState
    {
        public static LauncherState Instance { get; } = new LauncherState();

        /// <summary>
        /// Game clients started or being started by this launcher.
        /// </summary>
        public int RunningClientCount { get; set; }
    }
}
