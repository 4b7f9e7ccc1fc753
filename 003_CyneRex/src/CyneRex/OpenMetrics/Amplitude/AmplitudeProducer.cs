using System;
using System.Collections.Generic;

namespace CyneRex.OpenMetrics.Amplitude;

/// <summary>
/// Queues each event, stamped with the time it was sent, for SyncHostedService to post.
/// </summary>
internal sealed class AmplitudeProducer : IAmplitudeProducer
{
    private readonly ItemSource itemSource;

    public AmplitudeProducer(ItemSource itemSource)
    {
        this.itemSource = itemSource;
    }

    public void SendMessage(string eventType, IReadOnlyDictionary<string, object> eventProperties)
    {
        itemSource.Add(new EventPayload(eventType, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), eventProperties));
    }
}

internal sealed class EventPayload : IEventPayload
{
    private readonly string eventType;

    private readonly long timestamp;

    private IReadOnlyDictionary<string, object> properties;

    public EventPayload(string eventType, long timestamp, IReadOnlyDictionary<string, object> properties)
    {
        this.eventType = eventType;
        this.timestamp = timestamp;
        this.properties = properties;
    }

    public string GetEventType()
    {
        return eventType;
    }

    public long GetTimestamp()
    {
        return timestamp;
    }

    public IReadOnlyDictionary<string, object> GetProperties()
    {
        return properties;
    }

    public void SetProperties(IReadOnlyDictionary<string, object> properties)
    {
        this.properties = properties;
    }
}
