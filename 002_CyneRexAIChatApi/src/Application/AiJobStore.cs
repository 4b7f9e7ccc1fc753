using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneRex.AI.Application
{
    /// <summary>
    /// A background job of the API (an async chat or image), run for one session.
    /// </summary>
    public sealed class AiJob
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        internal AiJob(string sessionId, Func<CancellationToken, Task<object>> work)
        {
            Id = Guid.NewGuid().ToString("N");
            SessionId = sessionId;
            Work = Task.Run(() => work(_cancellation.Token), _cancellation.Token);
        }

        public string Id { get; }

        public string SessionId { get; }

        /// <summary>The job's run; its result is the answer of the job.</summary>
        public Task<object> Work { get; }

        /// <summary>Running, Completed, Failed or Cancelled.</summary>
        public string State =>
            Work.IsCanceled ? "Cancelled" : Work.IsFaulted ? "Failed" : Work.IsCompleted ? "Completed" : "Running";

        internal void Cancel() => _cancellation.Cancel();
    }

    /// <summary>
    /// The API's background jobs, by id.
    /// </summary>
    public sealed class AiJobStore
    {
        private readonly ConcurrentDictionary<string, AiJob> _jobs = new ConcurrentDictionary<string, AiJob>();

        /// <summary>Starts the work as a job of the session and answers the job's id.</summary>
        public string Start(string sessionId, Func<CancellationToken, Task<object>> work)
        {
            var job = new AiJob(sessionId, work);
            _jobs[job.Id] = job;
            return job.Id;
        }

        /// <summary>The job of that id, or null.</summary>
        public AiJob Find(string id) => id != null && _jobs.TryGetValue(id, out var job) ? job : null;

        /// <summary>Cancels the session's running jobs and answers how many there were.</summary>
        public int CancelSession(string sessionId)
        {
            var running = _jobs.Values.Where(j => j.SessionId == sessionId && !j.Work.IsCompleted).ToList();
            running.ForEach(j => j.Cancel());
            return running.Count;
        }
    }
}
