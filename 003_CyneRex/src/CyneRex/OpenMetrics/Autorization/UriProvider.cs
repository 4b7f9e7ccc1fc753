using System;

namespace CyneRex.OpenMetrics.Autorization;

/// <summary>
/// Where token requests go: the token endpoint, relative to the identity provider's address that
/// AddOAuth gives the client.
/// </summary>
internal sealed class UriProvider : IUriProvider
{
    private static readonly Uri TokenEndpoint = new Uri("connect/token", UriKind.Relative);

    public Uri GetUri(ApiCredentials credentials)
    {
        return TokenEndpoint;
    }
}
