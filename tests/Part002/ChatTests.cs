using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

[Collection("Part002")]
public class ChatTests
{
    private readonly ChatApiFixture _api;

    public ChatTests(ChatApiFixture api) => _api = api;

    [Fact]
    public async Task SyncChatRepliesThroughAgentHostInTheRequestedMode()
    {
        // The mode field picks the agent path on the plain sync route. "hello world" has two
        // words, so two numbered lines are expected.
        var (status, json) = await _api.PostAsync("sync", new { serviceName = "Claude", model = "claude-haiku-4-5", message = "hello world", sessionId = "sync", mode = "Agent" });

        Assert.Equal(HttpStatusCode.OK, status);
        var reply = json.GetProperty("reply").GetString().Split('\n');
        // StartsWith, because the header line goes on with further details; the agent/chat test
        // checks that header in full.
        Assert.StartsWith("agent claude-haiku-4-5 for session sync", reply[0]);
        // Skip(1) drops the header line. Each remaining line is "i/n word", with n = 2 here.
        Assert.Equal(new[] { "1/2 hello", "2/2 world" }, reply.Skip(1));
    }

    [Fact]
    public async Task AgentAndAssistantChatsPassOnTheModuleEndpointTokenAndSettings()
    {
        // maxTokens = 2 with a three-word message: the expected reply has only "1/2 one" and "2/2
        // two", so the count follows maxTokens, not the word count.
        var request = new { serviceName = "OpenAI", model = "gpt-4o", message = "one two three", sessionId = "chat", token = "key", temperature = 0.5, maxTokens = 2 };

        var (status, json) = await _api.PostAsync("agent/chat", request);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("agent gpt-4o for session chat via http://127.0.0.1:30507/openai/v1/, token given, 2 MCP servers, maxTokens 2, temperature 0.5\n1/2 one\n2/2 two",
            json.GetProperty("reply").GetString());

        (status, json) = await _api.PostAsync("assistant/chat", request);
        Assert.Equal(HttpStatusCode.OK, status);
        // The same request goes to the assistant route. The expected header ends right after the
        // MCP count, so this header carries no maxTokens or temperature.
        Assert.StartsWith("assistant gpt-4o for session chat via http://127.0.0.1:30507/openai/v1/, token given, 2 MCP servers\n", json.GetProperty("reply").GetString());
    }

    [Fact]
    public async Task AgentModeOnACustomModuleIsRefused()
    {
        // MyGemini is the copy of Gemini.dll that the fixture puts in modules/custom, which makes
        // it a custom module.
        var (status, json) = await _api.PostAsync("agent/chat", new { serviceName = "MyGemini", message = "hi", sessionId = "custom" });

        Assert.Equal(HttpStatusCode.BadRequest, status);
        // The error text is compared exactly, CRLF included, as it appears in the JSON "error"
        // property.
        Assert.Equal("AGENT\r\nдля установленной модели.", json.GetProperty("error").GetString());
        // The same custom module, with no session id, is accepted on the assistant route, so only
        // agent mode is refused.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("assistant/chat", new { serviceName = "MyGemini", message = "hi" })).Status);
    }

    [Fact]
    public async Task StreamSendsAgentHostsLinesInTheRequestedMode()
    {
        // No model is given, so the header shows an empty model between "agent" and "for". That is
        // why the expected prefix has two spaces.
        var body = JsonSerializer.Serialize(new { serviceName = "DeepSeek", message = "a b c", sessionId = "stream", mode = "Agent" });
        var request = new HttpRequestMessage(HttpMethod.Post, "stream/chat") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is read as a
        // stream and not buffered whole first.
        using (var response = await _api.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
        using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync()))
        {
            var lines = new List<string>();
            // Reads until ReadLineAsync returns null, which happens when the service ends the
            // response body.
            for (var line = await reader.ReadLineAsync(); line != null; line = await reader.ReadLineAsync())
                lines.Add(line);

            Assert.StartsWith("agent  for session stream", lines[0]);
            Assert.Equal(new[] { "1/3 a", "2/3 b", "3/3 c" }, lines.Skip(1));
        }
    }

    [Fact]
    public async Task AnAsyncJobIsWaitedForAndAnswersItsReply()
    {
        var (_, started) = await _api.PostAsync("async/start", new { serviceName = "Gemini", message = "x y", sessionId = "async" });
        var id = started.GetProperty("id").GetString();

        // With no body, PostAsync sends an empty string as application/json. The test expects wait
        // to report Completed before getresult is called.
        var (_, waited) = await _api.PostAsync("async/wait?id=" + id);
        Assert.Equal("Completed", waited.GetProperty("state").GetString());
        var (status, result) = await _api.PostAsync("async/getresult?id=" + id);
        Assert.Equal(HttpStatusCode.OK, status);
        // EndsWith, because the reply holds the header line before the numbered words.
        Assert.EndsWith("1/2 x\n2/2 y", result.GetProperty("reply").GetString());
    }

    [Fact]
    public async Task CancelEndsTheSessionsRunningJobs()
    {
        // A forty-word message gives the job forty lines to produce. After the 300 ms delay the
        // test relies on the job still running when cancel arrives.
        var (_, started) = await _api.PostAsync("async/start", new { serviceName = "Gemini", message = string.Join(" ", Enumerable.Range(1, 40)), sessionId = "cancel" });
        var id = started.GetProperty("id").GetString();
        await Task.Delay(300);

        // The cancel request has no body and names no session. The test expects exactly one job to
        // be cancelled: the one it started.
        var (status, cancelled) = await _api.PostAsync("cancel/cancel");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(1, cancelled.GetProperty("cancelledJobs").GetInt32());
        var (_, waited) = await _api.PostAsync("async/wait?id=" + id);
        Assert.Equal("Cancelled", waited.GetProperty("state").GetString());
    }

    [Fact]
    public async Task ImagesComeFromTheOpenAiModuleSyncAndAsync()
    {
        // dall-e-3 is one of the models that ModelsComeFromTheNamedModule expects the OpenAI
        // module to list.
        var request = new { serviceName = "OpenAI", model = "dall-e-3", message = "a red fox", token = "key", sessionId = "image" };
        var (status, json) = await _api.PostAsync("image/sync", request);
        Assert.Equal(HttpStatusCode.OK, status);
        var image = Convert.FromBase64String(json.GetProperty("image").GetString());
        // Only the first four decoded bytes are checked, against a fixed prefix.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, image.Take(4));

        var (_, started) = await _api.PostAsync("image/async", request);
        var id = started.GetProperty("id").GetString();
        Assert.Equal("Completed", (await _api.PostAsync("async/wait?id=" + id)).Json.GetProperty("state").GetString());
        // The async job's result must decode to exactly the bytes the sync call returned.
        Assert.Equal(image, Convert.FromBase64String((await _api.PostAsync("async/getresult?id=" + id)).Json.GetProperty("image").GetString()));
    }

    [Fact]
    public async Task AModuleThatDoesNotGenerateImagesAnswersAnErrorJson()
    {
        var (status, json) = await _api.PostAsync("image/sync", new { serviceName = "Claude", message = "a red fox", token = "key" });

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Claude does not generate images.", json.GetProperty("error").GetString());
    }

    [Fact]
    public async Task AgentHostFailingOrDownAnswersBadGateway()
    {
        // A message of a single space goes through the assistant route. The test expects 502 with
        // the downstream error text, not 400, so a failure on the AgentHost side is reported as a
        // bad gateway.
        var (status, json) = await _api.PostAsync("assistant/chat", new { serviceName = "Claude", message = " ", sessionId = "failing" });
        Assert.Equal(HttpStatusCode.BadGateway, status);
        Assert.Equal("The message is empty.", json.GetProperty("error").GetString());

        _api.StopAgentHost();
        try
        {
            (status, json) = await _api.PostAsync("agent/chat", new { serviceName = "Claude", message = "hi", sessionId = "down" });
            Assert.Equal(HttpStatusCode.BadGateway, status);
            // Only the presence of "error" is checked, not its text.
            Assert.True(json.TryGetProperty("error", out _));
        }
        finally
        {
            // The restart is in finally so the shared fixture still has an AgentHost for later
            // tests, even if an assertion above throws.
            _api.StartAgentHost();
        }
    }
}
