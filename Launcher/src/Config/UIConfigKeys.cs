namespace Valvoto.Launcher.Config
{
    public static class UIConfigKeys
    {
        /// <summary>
        /// The key the launcher's language is kept under, in the configuration and the registry.
        /// </summary>
        public const string LauncherLocalLanguage = "Lang";
    }
}
