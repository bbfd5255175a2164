namespace Valvoto.Launcher.Models.ReturnCDN
{
    /// <summary>
    /// One language's entry of a tray menu item in the CDN configuration.
    /// </summary>
    public sealed class MenuLocalization
    {
        public string title { get; set; }

        public string url { get; set; }
    }
}
