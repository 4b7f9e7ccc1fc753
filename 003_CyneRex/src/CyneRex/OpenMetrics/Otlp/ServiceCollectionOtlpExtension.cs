/*
 * Sets up OpenTelemetry metrics that export over HTTP with protobuf to a caller-supplied endpoint.
 * The exporter collects the hardware and software diagnostic meters, and the caller's configure
 * delegate can then add to the same builder.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using OpenMetrics.Meters;
using OpenTelemetry;
using OpenTelemetry.Metrics;

namespace CyneRex.OpenMetrics.Otlp;

public static class ServiceCollectionOtlpExtension
{
    public static IServiceCollection AddOtlpMetrics(this IServiceCollection services, Func<string> url, Action<MeterProviderBuilder> configure)
    {
        services.AddOpenTelemetry()
            .WithMetrics((builder) =>
            {
                builder
                    .AddOtlpExporter((options, readerOptions) =>
                    {
                        options.Protocol = OpenTelemetry.Exporter.OtlpExportProtocol.HttpProtobuf;
                        // The endpoint comes from the url delegate rather than a fixed string, so
                        // the caller decides the destination.
                        options.Endpoint = new Uri(url?.Invoke());
                    })
                    .AddDiagnosticsHardwareInfoMetrics()
                    .AddDiagnosticsSoftwareMetrics();
                // This runs after the exporter and both meters are added, so caller settings are
                // layered on top of these defaults.
                configure(builder);
            });

        return services;
    }
}
