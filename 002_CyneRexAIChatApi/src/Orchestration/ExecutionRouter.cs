/*
 * Chooses which runtime handles a chat request from the context's Mode: Assistant goes to the
 * assistant runtime and Agent to the agent runtime. This holds both for one-shot execution and for
 * line-by-line streaming. Any other mode value throws NotSupportedException synchronously, before
 * a task is returned. Cancellation does not depend on the mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.AI.Abstracts.Enums;
using CyneRex.AI.Chat.Api.Orchestration.Abstractions;
using CyneRex.AI.Chat.Api.Orchestration.Models;

namespace CyneRex.AI.Chat.Api.Orchestration
{
    /// <summary>
    /// Маршрутизирует выполнение между ассистентом и агентом
    /// в зависимости от <see cref="ChatModeKind"/>.
    /// </summary>
    public sealed class ExecutionRouter
    {
        private readonly IAssistantRuntime _assistant;
        private readonly IAgentRuntime _agent;

        public ExecutionRouter(
            IAssistantRuntime assistant,
            IAgentRuntime agent)
        {
            // Both runtimes are required up front, so the switch expressions never dispatch to
            // null.
            _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
        }

        public Task<string> ExecuteAsync(
            AiContext context,
            string prompt,
            CancellationToken cancellationToken)
        {
            // context must be non-null; a null context throws NullReferenceException when Mode is
            // read.
            return context.Mode switch
            {
                ChatModeKind.Assistant => _assistant.ExecuteAsync(context, prompt, cancellationToken),
                ChatModeKind.Agent => _agent.ExecuteAsync(context, prompt, cancellationToken),
                _ => throw new NotSupportedException($"Mode '{context.Mode}' is not supported.")
            };
        }

        public Task StreamAsync(
            AiContext context,
            string prompt,
            Func<string, Task> onLine,
            CancellationToken cancellationToken)
        {
            // onLine is handed to the chosen runtime unchanged, and an unsupported mode throws
            // before any request is sent.
            return context.Mode switch
            {
                ChatModeKind.Agent => _agent.StreamAsync(context, prompt, onLine, cancellationToken),
                ChatModeKind.Assistant => _assistant.StreamAsync(context, prompt, onLine, cancellationToken),
                _ => throw new NotSupportedException($"Mode '{context.Mode}' is not supported.")
            };
        }

        /// <summary>
        /// The session id is forwarded only to the agent runtime, whatever mode the session used.
        /// </summary>
        public Task CancelAsync(string sessionId, CancellationToken cancellationToken)
        {
            return _agent.CancelAsync(sessionId, cancellationToken);
        }
    }
}
