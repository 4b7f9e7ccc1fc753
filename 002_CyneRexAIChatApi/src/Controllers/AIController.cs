/*
 * Serves the AI chat API over Web API. Each action finds the named module through
 * IAIServiceManager, then hands chats to ExecutionRouter, images to the module itself and
 * background work to AiJobStore. Every action except streaming runs through Answer or AnswerAsync,
 * which serialise the result with JsonHelper and turn any exception into an error reply through
 * Error and StatusOf. Async jobs follow a start, wait and result sequence, keyed by the id that
 * the start call returns. Streaming holds back the HTTP answer until the first line arrives or the
 * stream fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

using CyneRex.AI.Abstracts.Dtos;
using CyneRex.AI.Abstracts.Enums;
using CyneRex.AI.Abstracts.Interfaces;
using CyneRex.AI.Application;
using CyneRex.AI.Chat.Api.Helpers;
using CyneRex.AI.Chat.Api.Orchestration;
using CyneRex.AI.Chat.Api.Orchestration.Abstractions;
using CyneRex.AI.Chat.Api.Orchestration.Exceptions;
using CyneRex.AI.Chat.Api.Orchestration.Models;
using CyneRex.AI.Chat.Api.Properties;

namespace CyneRex.AI.Chat.Api.Controllers
{
    /// <summary>
    /// The AI chat API: the modules, chats through AgentHost (sync, streamed, async), cancel and images.
    /// Answers are camelCase JSON; errors are {"error": …} with the status of their AiServiceException.
    /// </summary>
    public class AIController : ApiController
    {
        /// <summary>
        /// One CompleteAsyncWait call blocks for at most this long. After 30 seconds it answers
        /// Running, and the job keeps going.
        /// </summary>
        private static readonly TimeSpan AsyncWaitLimit = TimeSpan.FromSeconds(30);

        private readonly IAIServiceManager _services;
        private readonly ExecutionRouter _router;
        private readonly IAgentRuntime _agent;
        private readonly AiJobStore _jobs;

        public AIController(IAIServiceManager services, ExecutionRouter router, IAgentRuntime agent, AiJobStore jobs)
        {
            _services = services;
            _router = router;
            _agent = agent;
            _jobs = jobs;
        }

        public Task<IHttpActionResult> CompleteSync(AiChatRequest request, CancellationToken cancellationToken) =>
            AnswerAsync(() => Chat(CreateContext(request, null), request.Message, cancellationToken));

        public IHttpActionResult CompleteAsyncStart(AiChatRequest request) =>
            Answer(() =>
            {
                // The context is built before the job starts, so an unknown service or a refused
                // agent mode is answered at once as an error instead of failing inside the job.
                var context = CreateContext(request, null);
                // The job runs on its own cancellation token, not on the HTTP request's token. So
                // it outlives this request and stops only through CancelSession.
                return new { id = _jobs.Start(context.SessionId, ct => Chat(context, request.Message, ct)) };
            });

        /// <summary>Waits until the job ends, at most AsyncWaitLimit, and answers its state.</summary>
        public Task<IHttpActionResult> CompleteAsyncWait(string id) =>
            AnswerAsync(async () =>
            {
                var job = FindJob(id);
                // WhenAny does not throw for a faulted or cancelled job, so the state string
                // reports the outcome instead.
                await Task.WhenAny(job.Work, Task.Delay(AsyncWaitLimit));
                return new { id, state = job.State };
            });

        public IHttpActionResult CompleteAsyncResult(string id) =>
            Answer(() =>
            {
                var job = FindJob(id);
                // Asking before the job ends gives 409 instead of blocking.
                if (!job.Work.IsCompleted)
                    throw new AiServiceException($"The job '{id}' is still running.", HttpStatusCode.Conflict);
                // For a finished job, GetResult returns the answer object or rethrows the job's
                // own exception, which Answer then turns into the error reply. A cancelled job
                // throws OperationCanceledException, which becomes 409.
                return job.Work.GetAwaiter().GetResult();
            });

        public Task<IHttpActionResult> ImageGenSync(AiChatRequest request, CancellationToken cancellationToken) =>
            AnswerAsync(() => Image(FindModule(request), request, cancellationToken));

        public IHttpActionResult ImageAsyncStart(AiChatRequest request) =>
            Answer(() =>
            {
                var module = FindModule(request);
                // The request's SessionId is stored unchecked, so only CancelSession with that
                // same id reaches this job.
                return new { id = _jobs.Start(request.SessionId, ct => Image(module, request, ct)) };
            });

        public IHttpActionResult GetAvailableServices() =>
            Answer(() => _services.GetModuleNamesWithoutExtension()
                .Select(name => new { name, isCustom = _services.IsCustomModule(name) }).ToList());

        public IHttpActionResult GetModelsByServiceName(string serviceName) =>
            Answer(() => FindModule(serviceName).Models);

        public Task<IHttpActionResult> AgentChat(AiChatRequest request, CancellationToken cancellationToken) =>
            AnswerAsync(() => Chat(CreateContext(request, ChatModeKind.Agent), request.Message, cancellationToken));

        public Task<IHttpActionResult> AssistantChat(AiChatRequest request, CancellationToken cancellationToken) =>
            AnswerAsync(() => Chat(CreateContext(request, ChatModeKind.Assistant), request.Message, cancellationToken));

        /// <summary>Writes each line to the response as AgentHost sends it, in the request's mode.</summary>
        public async Task<IHttpActionResult> CompleteStreamChat(AiChatRequest request, CancellationToken cancellationToken)
        {
            // The response stream exists only once Web API runs the PushStreamContent callback, so
            // the line writer waits on this source until then.
            var output = new TaskCompletionSource<Stream>();
            // This is set by the first line. It separates a stream that fails before any output,
            // which still gets an error status, from one that is already under way.
            var firstLine = new TaskCompletionSource<bool>();
            Task streaming;
            try
            {
                // Streaming starts before the response exists. Each line callback awaits
                // output.Task, so a line that comes early waits until the body is open.
                streaming = _router.StreamAsync(CreateContext(request, null), request.Message, async line =>
                {
                    firstLine.TrySetResult(true);
                    var stream = await output.Task.ConfigureAwait(false);
                    // Each line is sent with a newline and flushed at once, so the client sees it
                    // as soon as it arrives.
                    var bytes = Encoding.UTF8.GetBytes(line + "\n");
                    await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    await stream.FlushAsync().ConfigureAwait(false);
                }, cancellationToken);

                // Until the first line comes, a failure is still answered as an error.
                if (await Task.WhenAny(streaming, firstLine.Task) == streaming)
                    await streaming;
            }
            catch (Exception ex)
            {
                // This is reached when building the context fails, or when the stream throws
                // before its first line. At that point no 200 has been sent.
                return Error(ex);
            }

            // If the stream ends without any line, the await above simply returns, and an empty
            // 200 body follows.
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new PushStreamContent(async (stream, content, transport) =>
            {
                // Setting the stream releases every line callback that is waiting on output.
                output.SetResult(stream);
                try
                {
                    // This keeps the body open until the router's stream ends. A failure after the
                    // first line surfaces here, after the 200 header has already gone out.
                    await streaming;
                }
                finally
                {
                    // Closing the stream ends the body for the client, even when the stream
                    // failed.
                    stream.Close();
                }
            }, new MediaTypeHeaderValue("text/plain") { CharSet = "utf-8" });
            return ResponseMessage(response);
        }

        /// <summary>Cancels the session on AgentHost and this service's running jobs of the session.</summary>
        public Task<IHttpActionResult> CancelAllAiProcessesBySessionId(string cancelId, CancellationToken cancellationToken) =>
            AnswerAsync(async () =>
            {
                // Local jobs are cancelled and counted first, and then AgentHost is asked to
                // cancel. If that call throws, the local cancellations stay, but the reply is an
                // error.
                var cancelledJobs = _jobs.CancelSession(cancelId);
                await _router.CancelAsync(cancelId, cancellationToken);
                return new { sessionId = cancelId, cancelledJobs };
            });

        /// <summary>
        /// Lists every ChatModeKind value with a display name. Any value other than Agent gets the
        /// assistant's name.
        /// </summary>
        public IHttpActionResult GetAgentModes() =>
            Answer(() => Enum.GetValues(typeof(ChatModeKind)).Cast<ChatModeKind>()
                .Select(mode => new
                {
                    mode = mode.ToString(),
                    name = mode == ChatModeKind.Agent ? CyneRex_AIChatApiStringResources.агент : CyneRex_AIChatApiStringResources.ассистент
                }).ToList());

        public IHttpActionResult GetMcpServers() => Answer(() => _agent.McpEndpoints);

        public IHttpActionResult GetVersion() =>
            Answer(() => new { version = typeof(AIController).Assembly.GetName().Version.ToString() });

        /// <summary>
        /// Wraps the router's reply as {reply}. The sync, agent, assistant and async-job paths all
        /// use it.
        /// </summary>
        private async Task<object> Chat(AiContext context, string message, CancellationToken cancellationToken) =>
            new { reply = await _router.ExecuteAsync(context, message, cancellationToken) };

        private static async Task<object> Image(IAIService module, AiChatRequest request, CancellationToken cancellationToken) =>
            new { image = await module.GenerateImageAsync(request.Model, request.Message, request.Token, cancellationToken) };

        /// <summary>The context of a chat; mode null takes the request's own.</summary>
        private AiContext CreateContext(AiChatRequest request, ChatModeKind? mode)
        {
            // The module is looked up first, so an unknown service gives 404 even when the mode
            // would also be refused.
            var module = FindModule(request);
            var kind = mode ?? request.Mode;
            // Agent mode is refused with 400 for modules from the custom folder, whether the route
            // or the request chose it.
            if (kind == ChatModeKind.Agent && _services.IsCustomModule(request.ServiceName))
                throw new AiServiceException(CyneRex_AIChatApiStringResources.режим_агент_не_поддерживается, HttpStatusCode.BadRequest);

            // The server endpoint comes from the module's setting, not from the request.
            return new AiContext
            {
                AiModule = module,
                ServiceName = request.ServiceName,
                SessionId = request.SessionId,
                Model = request.Model,
                Mode = kind,
                Temperature = request.Temperature,
                MaxTokens = request.MaxTokens,
                Token = request.Token,
                ServerEndpoint = module.ServerEndpoint
            };
        }

        /// <summary>
        /// A null body or a missing service name gives 400 before any lookup.
        /// </summary>
        private IAIService FindModule(AiChatRequest request) =>
            FindModule(request?.ServiceName ?? throw new AiServiceException("A JSON request naming the service is required.", HttpStatusCode.BadRequest));

        /// <summary>
        /// FindModuleByName gives null for a null or unknown name, and both become 404.
        /// </summary>
        private IAIService FindModule(string serviceName) =>
            _services.FindModuleByName(serviceName)
            ?? throw new AiServiceException($"The AI service '{serviceName}' was not found.", HttpStatusCode.NotFound);

        private AiJob FindJob(string id) =>
            _jobs.Find(id) ?? throw new AiServiceException($"The job '{id}' was not found.", HttpStatusCode.NotFound);

        private IHttpActionResult Answer(Func<object> action)
        {
            try
            {
                // action runs inside the try, so anything it throws becomes an error reply,
                // including the helpers' AiServiceExceptions.
                return JsonHelper.ToJsonResponse(Request, action());
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        private async Task<IHttpActionResult> AnswerAsync(Func<Task<object>> action)
        {
            try
            {
                // Awaiting inside the try catches a fault of the returned task as well as anything
                // thrown before the task exists.
                return JsonHelper.ToJsonResponse(Request, await action());
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>The error answer: an AiServiceException keeps its status; AgentHost's and the vendor's failures are 502.</summary>
        private IHttpActionResult Error(Exception ex)
        {
            // Other exceptions keep their message and get a status from StatusOf. For example, an
            // HttpRequestException from the vendor becomes 502 with its own text.
            var error = ex as AiServiceException ?? new AiServiceException(ex.Message, StatusOf(ex));
            return JsonHelper.ToErrorResponse(Request, error.Message, error.StatusCode);
        }

        private static HttpStatusCode StatusOf(Exception ex)
        {
            // Subclasses match their base cases. A TaskCanceledException from the HttpClient
            // timeout is an OperationCanceledException, so it gives 409. An
            // ObjectDisposedException is an InvalidOperationException, so it gives 502. A
            // KeyNotFoundException from a missing JSON property falls to 500.
            switch (ex)
            {
                case NotSupportedException _:       // a mode or an image the module cannot do
                    return HttpStatusCode.BadRequest;
                case InvalidOperationException _:   // AgentHost answered success=false
                case HttpRequestException _:        // AgentHost or the vendor is down or answered an error status
                    return HttpStatusCode.BadGateway;
                case OperationCanceledException _:  // cancelled, or the runtime's timeout
                    return HttpStatusCode.Conflict;
                default:
                    return HttpStatusCode.InternalServerError;
            }
        }
    }
}
