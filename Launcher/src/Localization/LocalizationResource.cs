namespace Valvoto.Launcher.Localization
{
    /// <summary>
    /// Texts of the current language.
    /// </summary>
    public static class LocalizationResource
    {
        public static string GetLocalizedText(string key)
        {
            return LocalizationManager.Instance.GetMessage(key);
        }

        /// <summary>
        /// The message for an error code followed by the codes, for example "… [ERS_GAME_START-1]".
        /// </summary>
        public static string GetLocalizedTextWithCode(string code, string complexCode = "")
        {
            string codes = string.IsNullOrEmpty(complexCode) ? code : code + "-" + complexCode;
            return GetLocalizedText(code) + " [" + codes + "]";
        }
    }
}
