using System.Collections.Concurrent;
using System.Collections.Generic;

/// <summary>
/// The queue of events waiting for the next sync. Once closed (vw), it drops what it holds and
/// what comes after.
/// </summary>
internal sealed class ItemSource
{
    private readonly ConcurrentQueue<IEventPayload> queue = new ConcurrentQueue<IEventPayload>();

    private volatile bool closed;

    public void Add(IEventPayload item)
    {
        if (!closed)
        {
            queue.Enqueue(item);
        }
    }

    /// <summary>True when nothing waits.</summary>
    public bool vr()
    {
        return queue.IsEmpty;
    }

    /// <summary>Takes every waiting event out of the queue.</summary>
    public IEnumerable<IEventPayload> vu()
    {
        List<IEventPayload> items = new List<IEventPayload>();
        while (queue.TryDequeue(out IEventPayload item))
        {
            items.Add(item);
        }
        return items;
    }

    /// <summary>Drops every waiting event and refuses new ones.</summary>
    public void vw()
    {
        closed = true;
        vu();
    }
}
