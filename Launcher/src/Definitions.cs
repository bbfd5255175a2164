namespace Valvoto.Launcher
{
    /// <summary>
    /// Names shared by the language and server settings screen.
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        /// The name label inside a language button's template.
        /// </summary>
        public const string RESOURCE_NAME_TEXT = "languageButtonName";

        /// <summary>
        /// The configuration key that holds the launcher's registry path.
        /// </summary>
        public const string REGISTRY_KEY = "ProgramDataPath";

        public const string REGISTRY_SERVER_KEY_DELIM = "_";

        public const string REGISTRY_SERVER_KEY_SPACE = " ";

        /// <summary>
        /// Prefix of a server button's name; the rest of the name is the server.
        /// </summary>
        public const string RESOURCE_NAME_RADIO = "serverRadio";

        public const string RESOURCE_NAME_SERVER_GROUP = "serverGroup";
    }
}
