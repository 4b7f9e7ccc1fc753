/*
 * Wires up token acquisition: a URI provider, an error handler on the identity-provider client, a
 * memory cache and a singleton token generator. AddOtlpAuth separately attaches an auth handler to
 * the exporter's named client.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.OpenMetrics.Autorization;

public static class ServiceCollectionAuthExtension
{
	public static IServiceCollection AddOAuth(this IServiceCollection services, Func<string> url)
	{
		services.AddSingleton<IUriProvider, UriProvider>();
		services.AddTransient<ServerErrorHandler>();
		var idPOptions = new IdPOptions();
		// The url delegate is called once, here at registration, so later changes to what it
		// returns are not seen.
		idPOptions.SetUri(new Uri(url?.Invoke()));
		services.AddIdPTokenGetter(idPOptions, (IHttpClientBuilder clientBuilder) => clientBuilder.AddHttpMessageHandler<ServerErrorHandler>());
		services.AddMemoryCache();
		services.AddSingleton<ITokenGenerator, TokenGenerator>();
		return services;
	}

	public static IServiceCollection AddOtlpAuth(this IServiceCollection services)
	{
		// OtlpMetricExporter is the client name the OpenTelemetry metric exporter asks
		// IHttpClientFactory for, so OtlpAuthHandler runs on its requests.
		return services.AddTransient<OtlpAuthHandler>().AddHttpClient("OtlpMetricExporter").AddHttpMessageHandler<OtlpAuthHandler>()
			.Services;
	}
}
