/*
 * Registers the event-sending pipeline with dependency injection. It adds singleton item source,
 * producer and event builder services, a typed HTTP client aimed at the remote event API, and a
 * hosted sync service with its schedule.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.OpenMetrics.Amplitude;

public static class ServiceCollectionAmplitudeExtension
{
	public static IServiceCollection UseAmplitudeMetricsServices(this IServiceCollection services)
	{
		var uri = new Uri("https://api2.amplitude.com/2/");
		var apiKey = "httpapi";
		services.AddSingleton<ItemSource>();
		services.AddSingleton<IAmplitudeProducer, AmplitudeProducer>();
		// The base address ends in a slash, so relative request paths resolve under "/2/".
		services.AddHttpClient<RemoteApiClient>((client) =>
		{
	        client.BaseAddress = uri;
		});
		services.AddSingleton<EventBuilder>().Configure<SyncOptions>(options =>
		{
			options.UseApiKey(apiKey);
		});
		services.AddHostedService<SyncHostedService>().Configure<ScheduleOptions>(options =>
		{
			// Delay, period and timeout are passed as bare integers, and ScheduleOptions decides
			// their unit.
			options.SetDelay(30);
			options.SetPeriod(120);
			options.SetTimeout(30);
		});
		return services;
	}
}
