/*
 * Adds the hardware and software meters to a metrics provider by name, returning the builder for
 * chaining.
 */
using OpenTelemetry;
using OpenTelemetry.Metrics;

namespace OpenMetrics.Meters;

public static class MeterProviderBuilderExtension
{
	public static MeterProviderBuilder AddDiagnosticsHardwareInfoMetrics(this MeterProviderBuilder @this)
	{
		// Reading Meter.Name initializes the static class, creating its meter and counter first.
		return @this.AddMeter(DiagnosticsHardwareMetrics.Meter.Name);
	}
	public static MeterProviderBuilder AddDiagnosticsSoftwareMetrics(this MeterProviderBuilder @this)
	{
		return @this.AddMeter(DiagnosticsSoftwareMetrics.Meter.Name);
	}
}
