using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.AI.Chat.Api.Orchestration.Models;

namespace CyneRex.AI.Chat.Api.Orchestration.Abstractions
{
    /// <summary>
    /// Runtime of the agent mode on AgentHost; it also cancels a session's work there.
    /// </summary>
    public interface IAgentRuntime
    {
        /// <summary>The MCP servers' endpoints handed on to AgentHost.</summary>
        IReadOnlyList<string> McpEndpoints { get; }

        Task<string> ExecuteAsync(AiContext context, string prompt, CancellationToken cancellationToken);

        Task StreamAsync(AiContext context, string prompt, Func<string, Task> onLine, CancellationToken cancellationToken);

        Task CancelAsync(string sessionId, CancellationToken cancellationToken);
    }
}
