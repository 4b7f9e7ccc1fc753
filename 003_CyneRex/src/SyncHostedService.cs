/*
 * A timer drains pending event payloads, trims them to a daily quota, builds a batch and posts it
 * to the remote API. A flag claimed by the timer callback and cleared when a cycle ends keeps
 * cycles from overlapping. A failed post moves the timer to the retry interval and a success
 * restores it; the third failure in a row closes the source and stops the timer. Exempt event
 * types always pass, while the rest count against a per-UTC-day total kept in DailyQuota.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading;

using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;

using Microsoft.Extensions.Logging;

internal sealed class SyncHostedService : IHostedService, IDisposable

{

    private readonly ItemSource itemSource;



    private readonly RemoteApiClient apiClient;



    private readonly EventBuilder eventBuilder;



    private readonly ILogger<SyncHostedService> logger;



    private readonly int maxFailures;



    private readonly TimeSpan sendInterval;



    private readonly TimeSpan retryInterval;



    private readonly int dailyLimit;



    private readonly DailyQuota dailyQuota;



    private Timer timer;



    private int failureCount;



    private int sentToday;



    /// <summary>
    /// Starts at DateTime.MinValue, so the first cycle always reloads the count from DailyQuota.
    /// </summary>
    private DateTime currentDay;



    /// <summary>
    /// 0 when idle, 1 while a cycle runs; set by CompareExchange in the timer callback and cleared
    /// by Exchange in RunCycleAsync.
    /// </summary>
    private int isRunning;



    private List<string> unlimitedEventTypes;



    public SyncHostedService(ItemSource itemSource, RemoteApiClient apiClient, EventBuilder eventBuilder, ILogger<SyncHostedService> logger, Microsoft.Extensions.Options.IOptions<ScheduleOptions> options)

    {

        this.itemSource = itemSource;

        this.apiClient = apiClient;

        this.eventBuilder = eventBuilder;

        this.logger = logger;

        sendInterval = options.Value.Period;

        retryInterval = options.Value.Delay;

        // Fixed values: three consecutive failed posts stop the service, and 1000 quota-limited
        // events may be sent per UTC day.
        maxFailures = 3;

        dailyLimit = 1000;

        dailyQuota = new DailyQuota(DailyQuota.DefaultPath, new UtcClock());

        // nameof yields the bare member names, which must equal the payloads' event type strings
        // for those events to count as exempt.
        unlimitedEventTypes = new List<string>

        {

            nameof(Diagnostic.DataCollectors.MetricEvent.HardwareInfo),

            nameof(Diagnostic.DataCollectors.MetricEvent.DeviceInfo),

            nameof(Diagnostic.DataCollectors.MetricEvent.HealthCheck)

        };

    }



    private async Task RunCycleAsync()

    {

        try

        {

            if (itemSource.IsEmpty())

            {

                return;

            }



            IEventPayload[] events = itemSource.TakeAll().ToArray();

            if (events.Length == 0)

            {

                return;

            }



            UpdateDay();



            IEnumerable<IEventPayload> toSend = FilterByQuota(events);

            if (!toSend.Any())

            {

                return;

            }



            EventBatch batch = eventBuilder.BuildBatch(toSend);

            if (!batch.Events.Any())

            {

                return;

            }



            try

            {

                await apiClient.PostJsonAsync(batch, CancellationToken.None);

                if (failureCount > 0)

                {

                    // Only after a failure streak, so an ordinary success does not reset the
                    // timer's phase.
                    timer?.Change(sendInterval, sendInterval);

                }

                failureCount = 0;

            }

            catch (Exception ex)

            {

                if (failureCount == 0)

                {

                    // Only on the first failure of a streak, so repeated failures do not keep
                    // pushing the next retry further back.
                    timer?.Change(retryInterval, retryInterval);

                }

                failureCount++;

                if (failureCount >= maxFailures)

                {

                    itemSource.Close();

                    logger.LogError(ex, ResourceStringCache.GetString(-1857882333));

                    await StopAsync(CancellationToken.None);

                }

            }

        }

        finally

        {

            Interlocked.Exchange(ref isRunning, 0);

        }

    }



    private void UpdateDay()

    {

        if (currentDay != DateTime.UtcNow.Date)

        {

            currentDay = DateTime.UtcNow.Date;

            dailyQuota.StartDay();

            sentToday = dailyQuota.GetCount();

        }

    }



    private IEnumerable<IEventPayload> FilterByQuota(IEnumerable<IEventPayload> events)

    {

        IEnumerable<IEventPayload> exempt = events.Where(IsExempt);

        if (sentToday >= dailyLimit)

        {

            return exempt;

        }



        try

        {

            sentToday = dailyQuota.GetCount();

            if (sentToday >= dailyLimit)

            {

                return exempt;

            }



            // Example: limit 1000, 990 already sent, 25 limited events: only the first 10 are
            // taken and the count becomes 1000. The count is stored here, before the batch is
            // posted.
            IEventPayload[] limited = events.Where(IsQuotaLimited).Take(dailyLimit - sentToday).ToArray();

            if (limited.Length > 0)

            {

                sentToday += limited.Length;

                dailyQuota.SetCount(sentToday);

                if (sentToday >= dailyLimit)

                {

                    logger.LogError(ResourceStringCache.GetString(-1857882246));

                }

                return exempt.Concat(limited);

            }

        }

        catch (Exception ex)

        {

            // If reading or writing the quota fails, only exempt events are sent.
            logger.LogError(ex.Message);

        }

        return exempt;

    }



    public Task StartAsync(CancellationToken cancellationToken)

    {

        TimerCallback timerCallback = delegate

        {

            // CompareExchange returns the old value: 0 means this call claimed the flag and starts
            // a cycle; 1 means a cycle is still running, so this tick is skipped.
            if (Interlocked.CompareExchange(ref isRunning, 1, 0) != 1)

            {

                _ = RunCycleAsync();

            }

        };

        // Due time zero runs the first cycle right away on a thread-pool thread, then every
        // sendInterval.
        timer = new Timer(timerCallback, null, TimeSpan.Zero, sendInterval);

        logger.LogInformation(ResourceStringCache.GetString(-1857882995));

        return Task.CompletedTask;

    }



    public Task StopAsync(CancellationToken cancellationToken)

    {

        // An infinite due time halts further ticks without disposing the timer; Dispose releases
        // it.
        timer?.Change(Timeout.Infinite, 0);

        return Task.CompletedTask;

    }



    public void Dispose()

    {

        timer?.Dispose();

    }



    private bool IsExempt(IEventPayload e)

    {

        return unlimitedEventTypes.Contains(e.GetEventType());

    }



    private bool IsQuotaLimited(IEventPayload e)

    {

        return !unlimitedEventTypes.Contains(e.GetEventType());

    }

}
