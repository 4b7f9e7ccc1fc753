/*
 * Registers a named HTTP client for the identity provider and a scoped ITokenFetcher that wraps
 * that client in a JwtTokenClient.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.OpenMetrics.Autorization;

public static class IdPTokenGetterExtension
{
	public static IServiceCollection AddIdPTokenGetter(this IServiceCollection services, IdPOptions options, Action<IHttpClientBuilder>? httpClientBuilderOptions = null)
	{
		var clientBuilder = services.AddHttpClient("IdPTokenServiceClient", delegate(HttpClient client)
		{
			// The lambda captures options, so Uri is read each time a client is created rather
			// than at registration.
			client.BaseAddress = options.Uri;
		});
		// This runs before the lifetime is set, so callers can add handlers; AddOAuth uses it to
		// attach ServerErrorHandler.
		httpClientBuilderOptions?.Invoke(clientBuilder);
		clientBuilder.SetHandlerLifetime(options.HandlerLifetime);
		services.AddScoped<ITokenFetcher>(delegate(IServiceProvider sp)
		{
			// This name must match the one registered above, or the factory returns a client
			// without that base address.
			HttpClient httpClient = sp.GetRequiredService<IHttpClientFactory>().CreateClient("IdPTokenServiceClient");
			return new JwtTokenClient(httpClient, sp.GetRequiredService<IUriProvider>());
		});
		return services;
	}
}
