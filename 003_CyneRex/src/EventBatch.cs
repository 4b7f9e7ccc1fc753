using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The body of a POST to Amplitude's HTTP API v2: the API key and the events.
/// </summary>
internal sealed class EventBatch
{
    [JsonProperty("api_key")]
    public string ApiKey { get; set; }

    [JsonProperty("events")]
    public List<AnalyticsEvent> Events { get; set; }
}

/// <summary>
/// One event as Amplitude's HTTP API v2 names its fields.
/// </summary>
internal sealed class AnalyticsEvent
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("device_id")]
    public string DeviceId { get; set; }

    [JsonProperty("event_type")]
    public string EventType { get; set; }

    [JsonProperty("time")]
    public long Time { get; set; }

    [JsonProperty("event_properties")]
    public IReadOnlyDictionary<string, object> EventProperties { get; set; }

    [JsonProperty("user_properties")]
    public Dictionary<string, object> UserProperties { get; set; }

    [JsonProperty("app_version")]
    public string AppVersion { get; set; }

    [JsonProperty("platform")]
    public string Platform { get; set; }

    [JsonProperty("os_name")]
    public string OsName { get; set; }

    [JsonProperty("os_version")]
    public string OsVersion { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    [JsonProperty("ip")]
    public string Ip { get; set; }

    [JsonProperty("session_id")]
    public long SessionId { get; set; }

    [JsonProperty("insert_id")]
    public string InsertId { get; set; }
}
