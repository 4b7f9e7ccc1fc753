/*
 * Turns event payloads into an EventBatch for posting: each payload becomes an AnalyticsEvent that
 * pairs its own type, time and properties with static device and product details, and the batch
 * carries the configured API key. One session id is fixed when the builder is constructed and
 * stamped on every event it builds, while each event gets a fresh GUID as its insert id.
 */
using System.Collections.Generic;

using System.Linq;

using Microsoft.Extensions.Options;



internal sealed class EventBuilder

{

    private readonly CyneRex.OpenMetrics.Amplitude.IAmplitudeStaticInfo staticInfo;



    private readonly string apiKey;



    private readonly long sessionId;



    public EventBuilder(CyneRex.OpenMetrics.Amplitude.IAmplitudeStaticInfo staticInfo, IOptions<SyncOptions> options)

    {

        this.staticInfo = staticInfo;

        apiKey = options.Value.GetApiKey();

        // Milliseconds since the Unix epoch; all events from this instance share it until a new
        // builder is created.
        sessionId = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    }



    public EventBatch BuildBatch(IEnumerable<IEventPayload> events)

    {

        // ToList runs CreateEvent once per payload right away; an empty input yields a batch with
        // an empty Events list.
        List<AnalyticsEvent> analyticsEvents = events.Select((IEventPayload e) => CreateEvent(e)).ToList();

        EventBatch result = new EventBatch();

        result.ApiKey = apiKey;

        result.Events = analyticsEvents;

        return result;

    }



    private AnalyticsEvent CreateEvent(IEventPayload e)

    {

        AnalyticsEvent analyticsEvent = new AnalyticsEvent

        {

            EventType = e.GetEventType(),

            Time = e.GetTimestamp(),

            EventProperties = e.GetProperties(),

            UserProperties = new Dictionary<string, object>

            {

                {

                    ResourceStringCache.GetString(-1857882137),

                    staticInfo.ProductId

                },

                {

                    ResourceStringCache.GetString(-1857882347),

                    staticInfo.ProductName

                },

                {

                    ResourceStringCache.GetString(-1857882368),

                    staticInfo.ProductLocale

                }

            },

            Platform = staticInfo.Platform,

            OsName = staticInfo.OsName,

            OsVersion = staticInfo.OsVersion,

            Language = staticInfo.Language,

            UserId = staticInfo.UserId,

            AppVersion = staticInfo.AppVersion,

            Ip = ResourceStringCache.GetString(-1857882307)

        };



        analyticsEvent.SessionId = sessionId;

        analyticsEvent.InsertId = System.Guid.NewGuid().ToString();

        return analyticsEvent;

    }

}
