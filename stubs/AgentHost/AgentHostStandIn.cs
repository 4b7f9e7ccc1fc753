// STAND-IN for AgentHost, the AI orchestrator host that part 002's AgentRuntime and AssistantRuntime call
// (an outside program). It calls no AI vendor: it computes the reply from the request, one line for what it
// was asked (mode, model, session, server endpoint, whether a token came, MCP servers, settings), then one
// line per word of the message (at most maxTokens words when given), each after LineDelay.
//   POST agent/chat, assistant/chat            -> {"success","reply","errorMessage"}; success=false for an
//                                                 empty message or a session cancelled meanwhile
//   POST agent/chat/stream, assistant/chat/stream -> the reply's lines as text, flushed one by one
//   POST cancel {"sessionId"}                  -> ends the session's running chats and streams
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public static class AgentHostStandIn
    {
        public static TimeSpan LineDelay = TimeSpan.FromMilliseconds(100);

        private static readonly ConcurrentDictionary<string, CancellationTokenSource> _sessions =
            new ConcurrentDictionary<string, CancellationTokenSource>();

        public static async Task HandleAsync(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = await reader.ReadToEndAsync().ConfigureAwait(false);
            var request = body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
            var sessionId = Text(request, "sessionId") ?? "";
            Console.WriteLine($"AgentHost: POST {path} session '{sessionId}' model '{Text(request, "modelId")}'");

            switch (path)
            {
                case "agent/chat":
                case "assistant/chat":
                    await ChatAsync(context, request, sessionId, path.Split('/')[0]).ConfigureAwait(false);
                    break;
                case "agent/chat/stream":
                case "assistant/chat/stream":
                    await StreamAsync(context, request, sessionId, path.Split('/')[0]).ConfigureAwait(false);
                    break;
                case "cancel":
                    var cancelled = _sessions.TryRemove(sessionId, out var session);
                    session?.Cancel();
                    await WriteAsync(context, "application/json", JsonSerializer.Serialize(new { success = true, cancelled })).ConfigureAwait(false);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        private static async Task ChatAsync(HttpListenerContext context, JsonElement request, string sessionId, string mode)
        {
            var lines = ReplyLines(request, mode);
            var reply = new StringBuilder();
            string error = lines == null ? "The message is empty."
                : await ProduceAsync(sessionId, lines, line => { reply.AppendLine(line); return Task.CompletedTask; }).ConfigureAwait(false)
                    ? null : $"The session '{sessionId}' was cancelled.";

            var answer = new { success = error == null, reply = error == null ? reply.ToString().TrimEnd() : null, errorMessage = error };
            await WriteAsync(context, "application/json", JsonSerializer.Serialize(answer)).ConfigureAwait(false);
        }

        private static async Task StreamAsync(HttpListenerContext context, JsonElement request, string sessionId, string mode)
        {
            var lines = ReplyLines(request, mode);
            if (lines == null)
            {
                context.Response.StatusCode = 400;
                await WriteAsync(context, "text/plain", "The message is empty.").ConfigureAwait(false);
                return;
            }

            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.SendChunked = true;
            var output = context.Response.OutputStream;
            await ProduceAsync(sessionId, lines, async line =>
            {
                var bytes = Encoding.UTF8.GetBytes(line + "\n");
                await output.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                await output.FlushAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>Emits the lines one by one; false when the session was cancelled meanwhile.</summary>
        private static async Task<bool> ProduceAsync(string sessionId, List<string> lines, Func<string, Task> emit)
        {
            var cancellation = _sessions.GetOrAdd(sessionId, _ => new CancellationTokenSource()).Token;
            try
            {
                foreach (var line in lines)
                {
                    await Task.Delay(LineDelay, cancellation).ConfigureAwait(false);
                    await emit(line).ConfigureAwait(false);
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>The reply's lines, computed from the request; null for an empty message.</summary>
        private static List<string> ReplyLines(JsonElement request, string mode)
        {
            var words = (Text(request, "userMessage") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;

            var settings = new StringBuilder();
            if (request.TryGetProperty("maxTokens", out var maxTokens))
            {
                settings.Append($", maxTokens {maxTokens.GetInt32()}");
                if (maxTokens.GetInt32() > 0)
                    words = words.Take(maxTokens.GetInt32()).ToArray();
            }
            if (request.TryGetProperty("temperature", out var temperature))
                settings.Append($", temperature {temperature.GetDouble().ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            var mcpServers = request.TryGetProperty("mcpEndpoints", out var mcp) ? mcp.GetArrayLength() : 0;

            var lines = new List<string>
            {
                $"{mode} {Text(request, "modelId")} for session {Text(request, "sessionId")} via {Text(request, "serverEndpoint")}, " +
                $"token {(string.IsNullOrEmpty(Text(request, "token")) ? "none" : "given")}, {mcpServers} MCP servers{settings}"
            };
            lines.AddRange(words.Select((word, i) => $"{i + 1}/{words.Length} {word}"));
            return lines;
        }

        private static string Text(JsonElement element, string name) =>
            element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() : null;

        internal static async Task WriteAsync(HttpListenerContext context, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }
    }
}
