// STAND-IN for Amplitude's HTTP API v2 (not the real service): takes a posted batch, checks that
// it has an API key and events, keeps and prints each event, and answers with the count it took.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneRexStandIns;

public sealed class AmplitudeStandIn
{
    private readonly TextWriter log;

    private readonly List<JObject> events = new List<JObject>();

    public AmplitudeStandIn(TextWriter log)
    {
        this.log = log;
    }

    /// <summary>Every event taken so far, in the order they came.</summary>
    public JObject[] Events
    {
        get { lock (events) { return events.ToArray(); } }
    }

    /// <summary>How many batches were taken.</summary>
    public int Batches { get; private set; }

    internal void Handle(HttpListenerContext context)
    {
        byte[] body = StandInServer.ReadBody(context.Request);
        JObject batch = JObject.Parse(Encoding.UTF8.GetString(body));
        string apiKey = (string)batch["api_key"];
        JArray posted = batch["events"] as JArray;
        if (string.IsNullOrEmpty(apiKey) || posted == null || posted.Count == 0)
        {
            log.WriteLine("[amplitude] refused a batch without api_key or events");
            Reply(context, 400, new JObject { ["code"] = 400, ["error"] = string.IsNullOrEmpty(apiKey) ? "missing api_key" : "missing events" });
            return;
        }
        lock (events)
        {
            Batches++;
            foreach (JObject e in posted)
            {
                events.Add(e);
                log.WriteLine("[amplitude] {0} user={1} platform={2} os={3} {4} props={5} user_props={6}", e["event_type"], e["user_id"], e["platform"], e["os_name"], e["os_version"], e["event_properties"]?.ToString(Formatting.None), e["user_properties"]?.ToString(Formatting.None));
            }
        }
        Reply(context, 200, new JObject
        {
            ["code"] = 200,
            ["events_ingested"] = posted.Count,
            ["payload_size_bytes"] = body.Length,
            ["server_upload_time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        });
    }

    private static void Reply(HttpListenerContext context, int status, JObject answer)
    {
        StandInServer.Answer(context, status, "application/json", Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
    }
}
