using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The body of a POST to Amplitude's HTTP API v2: the API key and the events.
/// </summary>
internal sealed class EventBatch
{
    [JsonProperty("api_key")]
    public string xj { get; set; }

    [JsonProperty("events")]
    public List<AnalyticsEvent> xk { get; set; }
}

/// <summary>
/// One event as Amplitude's HTTP API v2 names its fields.
/// </summary>
internal sealed class AnalyticsEvent
{
    [JsonProperty("user_id")]
    public string xo { get; set; }

    [JsonProperty("device_id")]
    public string xp { get; set; }

    [JsonProperty("event_type")]
    public string xq { get; set; }

    [JsonProperty("time")]
    public long xr { get; set; }

    [JsonProperty("event_properties")]
    public IReadOnlyDictionary<string, object> xs { get; set; }

    [JsonProperty("user_properties")]
    public Dictionary<string, object> xt { get; set; }

    [JsonProperty("app_version")]
    public string xu { get; set; }

    [JsonProperty("platform")]
    public string xv { get; set; }

    [JsonProperty("os_name")]
    public string xw { get; set; }

    [JsonProperty("os_version")]
    public string xx { get; set; }

    [JsonProperty("language")]
    public string xy { get; set; }

    [JsonProperty("ip")]
    public string xz { get; set; }

    [JsonProperty("session_id")]
    public long ya { get; set; }

    [JsonProperty("insert_id")]
    public string yb { get; set; }
}
