namespace Valvoto.Launcher.Models
{
    /// <summary>
    /// The outcome a handler reports: on failure ErrorCode names the localized message and
    /// ComplexCode carries the detail that goes with it.
    /// </summary>
    public sealed class ReturnMessage
    {
        public bool Result { get; set; }

        public string ErrorCode { get; set; } = string.Empty;

        public string ComplexCode { get; set; } = string.Empty;
    }
}
