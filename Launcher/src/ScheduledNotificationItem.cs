/// <summary>
/// Settings of the scheduled notices.
/// </summary>
public static class ScheduledNotificationItem
{
    /// <summary>
    /// The payload language used when none matches the launcher's: the launcher's own fallback
    /// language, KO, in the form notice payloads carry it.
    /// </summary>
    public const string defaultLanguage = "ko";
}
