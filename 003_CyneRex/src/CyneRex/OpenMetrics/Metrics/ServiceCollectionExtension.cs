/*
 * Registers MetricsStaticInfo as a singleton IMetricsStaticInfo, so its registry lookup runs at
 * most once per container.
 */
using Microsoft.Extensions.DependencyInjection;
using OpenMetrics.Metrics;

namespace CyneRex.OpenMetrics.Metrics;

public static class ServiceCollectionExtension
{
	public static IServiceCollection AddMetricsStaticInfo(this IServiceCollection services)
	{
		return services.AddSingleton<IMetricsStaticInfo, MetricsStaticInfo>();
	}
}
