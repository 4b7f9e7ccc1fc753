using System;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.AI.Chat.Api.Orchestration.Models;

namespace CyneRex.AI.Chat.Api.Orchestration.Abstractions
{
    /// <summary>
    /// Runtime of the assistant mode on AgentHost.
    /// </summary>
    public interface IAssistantRuntime
    {
        Task<string> ExecuteAsync(AiContext context, string prompt, CancellationToken cancellationToken);

        Task StreamAsync(AiContext context, string prompt, Func<string, Task> onLine, CancellationToken cancellationToken);
    }
}
