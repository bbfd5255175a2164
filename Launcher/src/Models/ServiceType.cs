namespace Valvoto.Launcher.Models
{
    /// <summary>
    /// The service a client belongs to: LINU runs one client, GDS two.
    /// </summary>
    public enum ServiceType
    {
        LINU = 1,
        GDS = 2,
    }
}
