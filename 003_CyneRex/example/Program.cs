// The library's example: wires each public extension method of part 003 the way a caller would,
// against the stand-ins of stubs/CyneRexStandIns (started beforehand, see README), and prints what
// came back.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.OpenMetrics.Amplitude;
using CyneRex.OpenMetrics.Autorization;
using CyneRex.OpenMetrics.Metrics;
using CyneRex.OpenMetrics.Otlp;
using InstGlobal;
using InstGlobal.UserAuth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using OpenMetrics.Meters;
using OpenMetrics.Metrics;
using OpenTelemetry.Metrics;

namespace CyneRex.Example;

internal static class Program
{
    private static readonly HttpClient Control = new HttpClient();

    /// <summary>Usage: CyneRex.Example.exe [stand-ins address, default http://127.0.0.1:5100/]</summary>
    private static async Task Main(string[] args)
    {
        string standIns = args.Length > 0 ? args[0] : "http://127.0.0.1:5100/";

        // Metrics static info: the user id the installer stored, or null.
        Console.WriteLine("metrics static info before sign-in: UserId = " + (StaticInfoUserId() ?? "null"));
        UserAuthInfo.StoreAuthInfoToRegistry("ExampleMaker", "en", "ExampleProduct", new User { Login = "user@example.com", Password = "secret", PasswordHash = "hash-1", UserId = "1001" });
        Console.WriteLine("metrics static info after sign-in:  UserId = " + StaticInfoUserId());

        // OAuth: a token for the stored user, then the same token from the cache.
        ITokenGenerator tokens = new ServiceCollection().AddOAuth(() => standIns).BuildServiceProvider().GetRequiredService<ITokenGenerator>();
        var jwt = new JwtSecurityToken(await tokens.GetToken());
        Console.WriteLine("token for user id {0} ({1}), valid until {2:u}", jwt.Subject, jwt.Claims.First(c => c.Type == "name").Value, jwt.ValidTo);
        Console.WriteLine("second call served from the cache: " + (jwt.RawData == await tokens.GetToken()));
        await Try("token with a wrong password hash", () => TokenWith(standIns, "user@example.com", "wrong").GetToken());
        await Fail(standIns, "/connect/token", 1);
        await Try("token while the identity provider answers 503", () => TokenWith(standIns, "user@example.com", "hash-1").GetToken());

        // OTLP metrics, exported with the user's bearer token.
        var otlp = new ServiceCollection().AddOAuth(() => standIns).AddOtlpAuth()
            .AddOtlpMetrics(() => standIns + "v1/metrics", builder => builder.AddMeter("CyneRex.Example"))
            .BuildServiceProvider();
        MeterProvider meters = otlp.GetRequiredService<MeterProvider>();
        DiagnosticsHardwareMetrics.HardwareInfo.Add(1);
        DiagnosticsSoftwareMetrics.SelectAction.Add(3);
        DiagnosticsSoftwareMetrics.ExecuteAction.Add(2);
        Console.WriteLine("metrics exported to the collector: " + meters.ForceFlush(10000));

        // Amplitude events, posted in batches by SyncHostedService.
        var printer = new PrintingHandler();
        var amplitudeServices = new ServiceCollection()
            .AddLogging(logging => logging.AddSimpleConsole(o => o.SingleLine = true).AddFilter("System.Net.Http", LogLevel.Warning))
            .AddMetricsStaticInfo()
            .AddSingleton<IAmplitudeStaticInfo, ExampleStaticInfo>()
            .UseAmplitudeMetricsServices();
        amplitudeServices.AddHttpClient<RemoteApiClient>(client => client.BaseAddress = new Uri(standIns + "2/")).AddHttpMessageHandler(() => printer);
        amplitudeServices.Configure<ScheduleOptions>(options => { options.SetPeriod(1); options.SetDelay(1); });
        var amplitude = amplitudeServices.BuildServiceProvider();
        foreach (IHostedService service in amplitude.GetServices<IHostedService>())
        {
            await service.StartAsync(CancellationToken.None);
        }
        IAmplitudeProducer producer = amplitude.GetRequiredService<IAmplitudeProducer>();
        producer.SendMessage("OpenProject", new Dictionary<string, object> { { "project", "demo" } });
        producer.SendMessage("OpenTool", new Dictionary<string, object> { { "tool", "browser" } });
        producer.SendMessage("ExecuteAction", new Dictionary<string, object> { { "action", "click" }, { "ms", 120 } });
        await Task.Delay(2500);
        Console.WriteLine("sending 1000 more quota-limited events and one exempt HealthCheck (daily limit 1000)");
        for (int i = 0; i < 1000; i++)
        {
            producer.SendMessage("OpenTool", new Dictionary<string, object> { { "n", i } });
        }
        producer.SendMessage("HealthCheck", new Dictionary<string, object>());
        await Task.Delay(2500);
        Console.WriteLine("Amplitude told to fail; one event every 1.5 seconds, five times");
        await Fail(standIns, "/2/", 10);
        int before = printer.Requests;
        for (int i = 0; i < 5; i++)
        {
            producer.SendMessage("HealthCheck", new Dictionary<string, object> { { "n", i } });
            await Task.Delay(1500);
        }
        Console.WriteLine("requests to Amplitude after it began to fail: {0} (the service gives up after 3 failures)", printer.Requests - before);
        await Fail(standIns, "/2/", 0);
    }

    private static string StaticInfoUserId()
    {
        return new ServiceCollection().AddMetricsStaticInfo().BuildServiceProvider().GetRequiredService<IMetricsStaticInfo>().UserId;
    }

    private static ITokenGenerator TokenWith(string standIns, string login, string passwordHash)
    {
        return new ServiceCollection().AddOAuth(() => standIns)
            .Configure<CredentialsOptions>(o => { o.LoginOverride = login; o.PasswordHashOverride = passwordHash; })
            .BuildServiceProvider().GetRequiredService<ITokenGenerator>();
    }

    private static async Task Try(string what, Func<Task<string>> call)
    {
        try
        {
            await call();
            Console.WriteLine(what + ": got a token");
        }
        catch (ApiException ex)
        {
            Console.WriteLine("{0}: ApiException {1}", what, ex.GetErrorCode());
        }
        catch (HttpRequestException ex)
        {
            Console.WriteLine("{0}: HttpRequestException from ServerErrorHandler ({1})", what, ex.Message);
        }
    }

    private static async Task Fail(string standIns, string path, int count)
    {
        (await Control.PostAsync(standIns + "control/fail?path=" + path + "&count=" + count, null)).EnsureSuccessStatusCode();
    }

    private sealed class PrintingHandler : DelegatingHandler
    {
        public int Requests;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            Interlocked.Increment(ref Requests);
            Console.WriteLine("Amplitude answered {0}: {1}", (int)response.StatusCode, await response.Content.ReadAsStringAsync());
            return response;
        }
    }

    private sealed class ExampleStaticInfo : IAmplitudeStaticInfo
    {
        private readonly IMetricsStaticInfo metrics;

        public ExampleStaticInfo(IMetricsStaticInfo metrics)
        {
            this.metrics = metrics;
        }

        public string UserId => metrics.UserId;

        public string ProductId => "example-product";

        public string ProductName => "ExampleProduct";

        public string ProductLocale => "en";

        public string AppVersion => "1.0.0";

        public string Platform => "Windows";

        public string OsName => Environment.OSVersion.Platform.ToString();

        public string OsVersion => Environment.OSVersion.Version.ToString();

        public string Language => System.Globalization.CultureInfo.CurrentCulture.Name;
    }
}
