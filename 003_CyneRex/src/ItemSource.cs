using System.Collections.Concurrent;
using System.Collections.Generic;

/// <summary>
/// The queue of events waiting for the next sync. Once closed by Close, it drops what it holds and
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
    public bool IsEmpty()
    {
        return queue.IsEmpty;
    }

    /// <summary>Takes every waiting event out of the queue.</summary>
    public IEnumerable<IEventPayload> TakeAll()
    {
        List<IEventPayload> items = new List<IEventPayload>();
        while (queue.TryDequeue(out IEventPayload item))
        {
            items.Add(item);
        }
        return items;
    }

    /// <summary>Drops every waiting event and refuses new ones.</summary>
    public void Close()
    {
        closed = true;
        TakeAll();
    }
}
