using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using StandIns;
using Xunit;

/// <summary>
/// The service's real Startup self-hosted on loopback, with the AgentHost stand-in on the
/// address the service calls and the vendor images stand-in on the one the service's App.config names.
/// A copy of a built-in module in the custom modules folder stands for a custom module.
/// The service is started as the README starts it, in a process of its own, on its ServiceUrl: Web API
/// scans the loaded assemblies for controllers, and under Mono (no WPF) that scan would fail on the
/// installer's exe that the part 001 tests load into this process.
/// </summary>
public sealed class ChatApiFixture : IDisposable
{
    private readonly Process _service;
    private readonly IDisposable _vendor;
    private IDisposable _agentHost;

    public ChatApiFixture()
    {
        var modules = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules");
        Directory.CreateDirectory(Path.Combine(modules, "custom"));
        File.Copy(Path.Combine(modules, "Gemini.dll"), Path.Combine(modules, "custom", "MyGemini.dll"), true);

        StartAgentHost();
        _vendor = new StubServer("http://127.0.0.1:30507/", VendorImagesStandIn.HandleAsync);

        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyneRex.AI.Chat.Api.exe");
        _service = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\"") { UseShellExecute = false, RedirectStandardOutput = true });
        _service.StandardOutput.ReadLine(); // "AI chat API listening on …"
        var url = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings["ServiceUrl"].Value;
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
        _service.Kill();
        _service.WaitForExit();
        _agentHost.Dispose();
        _vendor.Dispose();
    }
}

[CollectionDefinition("Part002")]
public class ChatApiCollection : ICollectionFixture<ChatApiFixture>
{
}
