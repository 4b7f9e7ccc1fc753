/*
 * Checks the service's read-only discovery routes through the shared Part002 fixture: the module
 * list, the models of a named module, the not-found answer for an unknown module, the agent mode
 * names, the MCP server list and the version. Each test makes one GET, plus one POST for the
 * unknown module, and compares the JSON it gets back against fixed expectations.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

[Collection("Part002")]
public class DiscoveryTests
{
    private readonly ChatApiFixture _api;

    public DiscoveryTests(ChatApiFixture api) => _api = api;

    [Fact]
    public async Task ServicesListTheBuiltInModulesAndMarkTheCustomOne()
    {
        var (status, json) = await _api.GetAsync("services");

        Assert.Equal(HttpStatusCode.OK, status);
        // Maps each entry's name to its isCustom flag. ToDictionary throws if a name appears
        // twice, so duplicate module names also fail the test.
        var services = json.EnumerateArray().ToDictionary(s => s.GetProperty("name").GetString(), s => s.GetProperty("isCustom").GetBoolean());
        foreach (var builtIn in new[] { "OpenAI", "Claude", "DeepSeek", "Gemini", "PerplexitySonar" })
            Assert.False(services[builtIn]);
        // MyGemini exists only because the fixture copies Gemini.dll into modules/custom.
        Assert.True(services["MyGemini"]);
    }

    [Fact]
    public async Task ModelsComeFromTheNamedModule()
    {
        var (status, json) = await _api.GetAsync("services/OpenAI/models");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("dall-e-3", json.EnumerateArray().Select(m => m.GetString()));
    }

    [Fact]
    public async Task AnUnknownServiceAnswersAnErrorJson()
    {
        var (status, json) = await _api.GetAsync("services/Nope/models");
        Assert.Equal(HttpStatusCode.NotFound, status);
        // The error names the unknown module. A chat POST to the same name also answers 404, so an
        // unknown module gives the same status on both routes.
        Assert.Contains("Nope", json.GetProperty("error").GetString());

        (status, json) = await _api.PostAsync("sync", new { serviceName = "Nope", message = "hi" });
        Assert.Equal(HttpStatusCode.NotFound, status);
    }

    [Fact]
    public async Task AgentModesAreNamedFromTheResources()
    {
        var (status, json) = await _api.GetAsync("agent/modes");

        Assert.Equal(HttpStatusCode.OK, status);
        // Keys are the mode identifiers, and values are the display names read from the service's
        // resources.
        var names = json.EnumerateArray().ToDictionary(m => m.GetProperty("mode").GetString(), m => m.GetProperty("name").GetString());
        Assert.Equal("АГЕНТ", names["Agent"]);
        Assert.Equal("АССИСТЕНТ", names["Assistant"]);
    }

    [Fact]
    public async Task McpServersAreTheOnesGivenToTheRuntimes()
    {
        var (_, json) = await _api.GetAsync("agent/mcp");

        // Assert.Equal on sequences compares item by item, so the order of the two servers matters
        // too.
        Assert.Equal(new[] { "http://localhost:6108/", "http://localhost:6107/" }, json.EnumerateArray().Select(e => e.GetString()));
    }

    [Fact]
    public async Task VersionIsTheServiceAssemblys()
    {
        var (_, json) = await _api.GetAsync("version");

        // The test project references the service assembly, so typeof(Startup) gives the version
        // that the separate service process should report.
        Assert.Equal(typeof(CyneRex.AI.Chat.Api.Startup).Assembly.GetName().Version.ToString(), json.GetProperty("version").GetString());
    }
}
