using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CyneRex.AI.Chat.Api;
using Microsoft.Owin.Hosting;
using StandIns;
using Xunit;

/// <summary>
/// The service's real Startup self-hosted on a free loopback port, with the AgentHost stand-in on the
/// address the service calls and the vendor images stand-in on the one tests/App.config names.
/// A copy of a built-in module in the custom modules folder stands for a custom module.
/// </summary>
public sealed class ChatApiFixture : IDisposable
{
    private readonly IDisposable _service;
    private readonly IDisposable _vendor;
    private IDisposable _agentHost;

    public ChatApiFixture()
    {
        var modules = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules");
        Directory.CreateDirectory(Path.Combine(modules, "custom"));
        File.Copy(Path.Combine(modules, "Gemini.dll"), Path.Combine(modules, "custom", "MyGemini.dll"), true);

        StartAgentHost();
        _vendor = new StubServer("http://127.0.0.1:30507/", VendorImagesStandIn.HandleAsync);

        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        _service = WebApp.Start<Startup>(url);
        Client = new HttpClient { BaseAddress = new Uri(url + "api/ai/") };
    }

    public HttpClient Client { get; }

    public void StartAgentHost() => _agentHost = new StubServer("http://localhost:30506/", AgentHostStandIn.HandleAsync);

    public void StopAgentHost() => _agentHost.Dispose();

    public async Task<(HttpStatusCode Status, JsonElement Json)> GetAsync(string path) =>
        await ReadAsync(await Client.GetAsync(path));

    public async Task<(HttpStatusCode Status, JsonElement Json)> PostAsync(string path, object body = null) =>
        await ReadAsync(await Client.PostAsync(path, new StringContent(body == null ? "" : JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")));

    private static async Task<(HttpStatusCode, JsonElement)> ReadAsync(HttpResponseMessage response) =>
        (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);

    public void Dispose()
    {
        _service.Dispose();
        _agentHost.Dispose();
        _vendor.Dispose();
    }
}

[CollectionDefinition("Part002")]
public class ChatApiCollection : ICollectionFixture<ChatApiFixture>
{
}
