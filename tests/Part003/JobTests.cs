using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.OpenMetrics.Amplitude;
using CyneRex.OpenMetrics.Autorization;
using CyneRex.OpenMetrics.Otlp;
using CyneRexStandIns;
using InstGlobal;
using InstGlobal.UserAuth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OpenMetrics.Meters;
using OpenTelemetry.Metrics;
using Xunit;

/// <summary>Part 003's jobs, wired as a caller wires them, against the stand-ins on a free loopback port.</summary>
public class JobTests : IDisposable
{
    private readonly StandInServer standIns;

    public JobTests()
    {
        // Port 0 lets the OS choose a free port. The probe is stopped right away so StandInServer
        // can bind to that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        standIns = new StandInServer(port, TextWriter.Null);
        // The login, hash and id match the user stored in the registry below, so the tokens issued
        // later have subject "7".
        standIns.Identity.AddUser("user@test", "hash", "7");
        standIns.Start();
        UserAuthInfo.StoreAuthInfoToRegistry("TestMaker", "en", "Product", new User { Login = "user@test", PasswordHash = "hash", UserId = "7" });
    }

    public void Dispose()
    {
        standIns.Dispose();
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\TestMaker", false);
        Registry.CurrentUser.DeleteSubKeyTree(UserAuthInfo.CommonKey, false);
        // Removes the quota file, so a count such as the 999 set by the quota test does not carry
        // over to other tests.
        File.Delete(DailyQuota.DefaultPath);
    }

    /// <summary>
    /// Fixed static info. User id "7" and platform "Windows" are the values the batch test expects
    /// in the events.
    /// </summary>
    private sealed class StaticInfo : IAmplitudeStaticInfo
    {
        public string UserId => "7";
        public string ProductId => "p1";
        public string ProductName => "Product";
        public string ProductLocale => "en";
        public string AppVersion => "1.2";
        public string Platform => "Windows";
        public string OsName => "os";
        public string OsVersion => "10";
        public string Language => "en";
    }

    private async Task<IAmplitudeProducer> StartAmplitude()
    {
        var services = new ServiceCollection().AddLogging().AddSingleton<IAmplitudeStaticInfo, StaticInfo>().UseAmplitudeMetricsServices();
        services.AddHttpClient<RemoteApiClient>(client => client.BaseAddress = new Uri(standIns.BaseAddress + "2/"));
        // Period and delay are both 1, so the job runs often enough for the short waits in these
        // tests.
        services.Configure<ScheduleOptions>(o => { o.SetPeriod(1); o.SetDelay(1); });
        var provider = services.BuildServiceProvider();
        // Single() also fails if more than one hosted service is registered. No host runs here, so
        // the service is started by hand.
        await provider.GetServices<IHostedService>().Single().StartAsync(CancellationToken.None);
        return provider.GetRequiredService<IAmplitudeProducer>();
    }

    private static void Send(IAmplitudeProducer producer, params string[] types)
    {
        foreach (string type in types)
        {
            // The event type is also stored under property "k", which the batch test reads back
            // from event_properties.
            producer.SendMessage(type, new Dictionary<string, object> { { "k", type } });
        }
    }

    /// <summary>
    /// Polls every 100 ms, at most 50 times (about 5 s), and returns without failing. The
    /// assertions that follow report a timeout.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 50 && !condition(); i++)
        {
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task AmplitudeEventsArePostedAsOneBatchWithTheStaticInfo()
    {
        IAmplitudeProducer producer = await StartAmplitude();
        Send(producer, "OpenProject", "OpenTool", "ExecuteAction");
        await Until(() => standIns.Amplitude.Events.Length == 3);

        // All three events were sent together and must arrive in one batch, in the order they were
        // sent.
        Assert.Equal(1, standIns.Amplitude.Batches);
        var events = standIns.Amplitude.Events;
        Assert.Equal(new[] { "OpenProject", "OpenTool", "ExecuteAction" }, events.Select(e => (string)e["event_type"]));
        Assert.All(events, e => Assert.Equal("7", (string)e["user_id"]));
        Assert.Equal("Windows", (string)events[0]["platform"]);
        Assert.Equal("OpenTool", (string)events[1]["event_properties"]["k"]);
        Assert.Contains("Product", ((JObject)events[0]["user_properties"]).PropertyValues().Select(v => (string)v));
    }

    [Fact]
    public async Task QuotaHoldsBackLimitedEventsPastTheDailyLimitButNotExemptOnes()
    {
        // Starting from 999: OpenTool is counted as the 1000th and is sent. OpenProject would be
        // over the limit and is held back. HealthCheck is exempt and is sent without being
        // counted. The final count is therefore 1000.
        new DailyQuota(DailyQuota.DefaultPath, new UtcClock()).SetCount(999);
        IAmplitudeProducer producer = await StartAmplitude();
        Send(producer, "OpenTool", "OpenProject", "HealthCheck");
        await Until(() => standIns.Amplitude.Events.Length == 2);
        // The extra 1.5 s gives the job time to post OpenProject if it were going to, so its
        // absence in the assertion means something.
        await Task.Delay(1500);

        // Sorted, because the order of the two events is not part of what is asserted.
        Assert.Equal(new[] { "HealthCheck", "OpenTool" }, standIns.Amplitude.Events.Select(e => (string)e["event_type"]).OrderBy(t => t));
        Assert.Equal(1000, new DailyQuota(DailyQuota.DefaultPath, new UtcClock()).GetCount());
    }

    [Fact]
    public async Task RepeatedFailuresMakeTheServiceGiveUp()
    {
        // The next three requests to the Amplitude path fail. The test then keeps sending for
        // several seconds and expects no event to arrive, even after the injected failures are
        // used up.
        standIns.FailNext("/2/", 3);
        IAmplitudeProducer producer = await StartAmplitude();
        for (int i = 0; i < 4; i++)
        {
            Send(producer, "HealthCheck");
            await Task.Delay(1200);
        }
        Send(producer, "HealthCheck");
        await Task.Delay(2500);

        Assert.Empty(standIns.Amplitude.Events);
    }

    [Fact]
    public async Task TokenIsIssuedForTheStoredUserAndThenServedFromTheCache()
    {
        ITokenGenerator tokens = new ServiceCollection().AddOAuth(() => standIns.BaseAddress).BuildServiceProvider().GetRequiredService<ITokenGenerator>();
        string token = await tokens.GetToken();

        Assert.Equal("7", new JwtSecurityToken(token).Subject);
        Assert.Equal(token, await tokens.GetToken());
        Assert.Equal(1, standIns.Identity.Issued);
    }

    [Fact]
    public async Task TokenErrorsMapToTheirCodes()
    {
        // Each call builds its own provider, so the three attempts share no cached token.
        // PasswordHashOverride replaces the hash read from the registry.
        Task<string> TokenWith(string passwordHash) => new ServiceCollection().AddOAuth(() => standIns.BaseAddress)
            .Configure<CredentialsOptions>(o => o.PasswordHashOverride = passwordHash)
            .BuildServiceProvider().GetRequiredService<ITokenGenerator>().GetToken();

        Assert.Equal(AuthErrorCode.Forbidden, (await Assert.ThrowsAsync<ApiException>(() => TokenWith("wrong"))).GetErrorCode());
        standIns.FailNext("/connect/token", 1);
        // An injected transport failure surfaces as HttpRequestException, not as ApiException.
        await Assert.ThrowsAsync<HttpRequestException>(() => TokenWith("hash"));
        standIns.Identity.AddClient(TokenGenerator.ClientId, "another secret");
        Assert.Equal(AuthErrorCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => TokenWith("hash"))).GetErrorCode());
    }

    private (string Name, double Value, string Authorization)[] ExportCounters(Func<IServiceCollection, IServiceCollection> auth)
    {
        var services = auth(new ServiceCollection()).AddOtlpMetrics(() => standIns.BaseAddress + "v1/metrics", builder => builder.AddMeter("Tests"));
        using (var provider = services.BuildServiceProvider())
        {
            MeterProvider meters = provider.GetRequiredService<MeterProvider>();
            // These counters are static and only ever increase, so values add up across tests;
            // that is why the assertions use >=.
            DiagnosticsHardwareMetrics.HardwareInfo.Add(2);
            DiagnosticsSoftwareMetrics.SelectAction.Add(5);
            // Forces an export before the provider is disposed. It returns false if the export
            // does not finish within 10 s.
            Assert.True(meters.ForceFlush(10000));
        }
        return standIns.Collector.Points;
    }

    [Fact]
    public void DiagnosticsCountersReachTheCollector()
    {
        var points = ExportCounters(services => services);

        Assert.Contains(points, p => p.Name == "hardware.info" && p.Value >= 2);
        Assert.Contains(points, p => p.Name == "action.select" && p.Value >= 5);
        // Without AddOtlpAuth, no export carries an Authorization header.
        Assert.All(points, p => Assert.Null(p.Authorization));
    }

    [Fact]
    public void OtlpExportsCarryTheUsersBearerToken()
    {
        var points = ExportCounters(services => services.AddOAuth(() => standIns.BaseAddress).AddOtlpAuth());

        Assert.NotEmpty(points);
        Assert.All(points, p => Assert.StartsWith("Bearer ", p.Authorization));
        // Substring(7) removes the "Bearer " prefix before the JWT is parsed.
        Assert.Equal("7", new JwtSecurityToken(points[0].Authorization.Substring(7)).Subject);
    }
}
