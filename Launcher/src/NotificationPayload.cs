/*
 * Holds one notification's language, title, message, link and image address, with the JSON names
 * that Newtonsoft.Json uses when reading and writing it.
 */
using Newtonsoft.Json;

public sealed class NotificationPayload
{
    [JsonProperty("lang")]
    public string Language { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("link_url")]
    public string LinkUrl { get; set; }

    [JsonProperty("image_url")]
    public string ImageUrl { get; set; }

    public NotificationPayload()
    {

    }
}
