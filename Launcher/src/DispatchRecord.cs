/*
 * Maps a JSON dispatch entry onto settable properties through Newtonsoft.Json names: an id, a
 * status, a list of payloads and a dispatch time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public sealed class DispatchRecord
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; } = null!;

    [JsonProperty("contents")]
    public List<NotificationPayload> Contents { get; set; } = null!;

    [JsonProperty("dispatch_at")]
    public DateTime DispatchAt { get; set; }
}
