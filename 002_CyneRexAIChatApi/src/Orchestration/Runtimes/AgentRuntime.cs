/*
 * Sends agent-mode chat requests to an orchestrator host over HTTP. ExecuteAsync and StreamAsync
 * build the same JSON payload: the context's session, model, token, server endpoint, token limit
 * and temperature plus the configured MCP endpoint list. ExecuteAsync posts it and unwraps a
 * single reply, while StreamAsync reads the response body line by line and hands each non-blank
 * line to a callback. CancelAsync posts only the session id to the host's cancel path. Endpoint
 * URIs are fixed at construction, and one HTTP client is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.AI.Abstracts.Dtos;
using CyneRex.AI.Chat.Api.Orchestration.Abstractions;
using CyneRex.AI.Chat.Api.Orchestration.Models;

namespace CyneRex.AI.Chat.Api.Orchestration.Runtimes
{
    /// <summary>
    /// Runtime агентского режима: отправляет запрос на хост оркестратора.
    /// </summary>
    public sealed class AgentRuntime : IAgentRuntime
    {
        /// <summary>
        /// One static client serves all instances and reuses connections. A call running longer
        /// than five minutes is cancelled by the client with a TaskCanceledException.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromMinutes(5)
        };

        /// <summary>
        /// CamelCase naming also governs deserialization, so a reply field named success binds to
        /// OrchestratorResponse.Success. Without it, System.Text.Json's default case-sensitive
        /// matching would leave that property unset.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        private const int MaxRetries = 3;

        private readonly Uri _agentChatEndpoint;
        private readonly Uri _agentChatStreamEndpoint;
        private readonly Uri _agentCancelEndpoint;
        private readonly string[] _mcpEndpoints;

        public IReadOnlyList<string> McpEndpoints => _mcpEndpoints;

        public AgentRuntime(Uri agentHostBaseUrl, params Uri[] mcpEndpoints)
        {
            if (agentHostBaseUrl == null) throw new ArgumentNullException(nameof(agentHostBaseUrl));
            // Construction fails unless at least one MCP endpoint is given, so the payload's
            // mcpEndpoints list is never empty.
            if (mcpEndpoints == null || mcpEndpoints.Length == 0)
                throw new ArgumentException("At least one MCP endpoint is required.", nameof(mcpEndpoints));

            // Relative resolution follows URI rules. A base path /x/ gives /x/agent/chat, while /x
            // without the trailing slash has its last segment replaced, giving /agent/chat.
            _agentChatEndpoint = new Uri(agentHostBaseUrl, "agent/chat");
            _agentChatStreamEndpoint = new Uri(agentHostBaseUrl, "agent/chat/stream");
            _agentCancelEndpoint = new Uri(agentHostBaseUrl, "cancel");
            // Stored as strings so they serialize as plain JSON strings in the payload.
            _mcpEndpoints = mcpEndpoints.Select(e => e.ToString()).ToArray();
        }

        public Task<string> ExecuteAsync(
            AiContext context,
            string prompt,
            CancellationToken cancellationToken)
        {
            return HandleAsync(
                sessionId: context.SessionId,
                userMessage: prompt,
                modelId: context.Model,
                token: context.Token,
                serverEndpoint: context.ServerEndpoint,
                maxTokens: context.MaxTokens,
                temperature: context.Temperature,
                ct: cancellationToken);
        }

        public async Task CancelAsync(string sessionId, CancellationToken cancellationToken)
        {
            var json = JsonSerializer.Serialize(
                new { sessionId },
                _jsonOptions);

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                // The body is {"sessionId": ...}. The response status is not inspected, so only
                // transport errors or cancellation surface to the caller.
                await _http.PostAsync(_agentCancelEndpoint, content, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public async Task StreamAsync(
            AiContext context,
            string prompt,
            Func<string, Task> onLine,
            CancellationToken cancellationToken)
        {
            var payload = BuildPayload(
                sessionId: context.SessionId,
                userMessage: prompt,
                modelId: context.Model,
                token: context.Token,
                serverEndpoint: context.ServerEndpoint,
                maxTokens: context.MaxTokens,
                temperature: context.Temperature);

            var json = JsonSerializer.Serialize(payload, _jsonOptions);

            using (var request = new HttpRequestMessage(HttpMethod.Post, _agentChatStreamEndpoint))
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                // ResponseHeadersRead returns once headers arrive, so lines are processed while
                // the body is still streaming instead of after it is fully buffered.
                using (var response = await _http
                    .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                    .ConfigureAwait(false))
                {
                    // A non-success status throws HttpRequestException before any line reaches
                    // onLine.
                    response.EnsureSuccessStatusCode();

                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                        {
                            // Blank and whitespace-only lines are dropped. Each other line is
                            // awaited in onLine before the next is read, so a slow callback slows
                            // reading.
                            if (string.IsNullOrWhiteSpace(line)) continue;

                            await onLine(line).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        private async Task<string> HandleAsync(
            string sessionId,
            string userMessage,
            string modelId,
            string token,
            string serverEndpoint,
            int maxTokens,
            double temperature,
            CancellationToken ct)
        {
            var payload = BuildPayload(
                sessionId,
                userMessage,
                modelId,
                token,
                serverEndpoint,
                maxTokens,
                temperature);

            var json = JsonSerializer.Serialize(payload, _jsonOptions);

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await _http.PostAsync(_agentChatEndpoint, content, ct).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body of JSON null deserializes to null and is treated the same as Success =
                // false.
                var result = JsonSerializer.Deserialize<OrchestratorResponse>(responseJson, _jsonOptions);

                // The failure message uses the host's ErrorMessage when present, otherwise a fixed
                // text.
                if (result == null || !result.Success)
                    throw new InvalidOperationException(result?.ErrorMessage ?? "AgentHost returned a failure response.");

                // A successful response with no Reply yields an empty string rather than null.
                return result.Reply ?? string.Empty;
            }
        }

        private object BuildPayload(
            string sessionId,
            string userMessage,
            string modelId,
            string token,
            string serverEndpoint,
            int maxTokens,
            double temperature)
        {
            // The anonymous-type property names become the JSON keys, camel-cased by the
            // serializer options.
            return new
            {
                sessionId,
                userMessage,
                modelId,
                token,
                serverEndpoint = serverEndpoint,
                mcpEndpoints = _mcpEndpoints,
                maxTokens,
                temperature
            };
        }
    }
}
