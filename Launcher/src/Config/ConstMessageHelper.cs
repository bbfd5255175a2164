namespace Valvoto.Launcher.Config
{
    public static class ConstMessageHelper
    {
        /// <summary>
        /// The configuration key of the game's process name, without ".exe".
        /// </summary>
        public const string StartProcFileName = "LauncherConfiguration.StartProcFileName";
    }
}
