using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace CyneRex.OpenMetrics.Autorization;

/// <summary>
/// Gets a token for the user: from the CredentialsOptions overrides, or else from the auth info
/// stored by the installer. A token is kept in the cache until it expires.
/// </summary>
internal sealed class TokenGenerator : ITokenGenerator
{
    internal const string ClientId = "cynerex-metrics";

    internal const string ClientSecret = "cynerex-metrics";

    internal const string Scope = "metrics";

    private readonly IServiceScopeFactory scopeFactory;

    private readonly IMemoryCache cache;

    private readonly CredentialsOptions options;

    public TokenGenerator(IServiceScopeFactory scopeFactory, IMemoryCache cache, IOptions<CredentialsOptions> options)
    {
        this.scopeFactory = scopeFactory;
        this.cache = cache;
        this.options = options.Value;
    }

    public async Task<string> GetToken()
    {
        CompositeKey key = CreateKey();
        if (cache.TryGetValue(key, out string token))
        {
            return token;
        }
        using (IServiceScope scope = scopeFactory.CreateScope())
        {
            JwtSecurityToken jwt = await scope.ServiceProvider.GetRequiredService<ITokenFetcher>().RequestToken(key, CancellationToken.None);
            if (jwt.ValidTo > DateTime.UtcNow)
            {
                cache.Set(key, jwt.RawData, new DateTimeOffset(jwt.ValidTo, TimeSpan.Zero));
            }
            return jwt.RawData;
        }
    }

    private CompositeKey CreateKey()
    {
        CompositeKey key = new CompositeKey();
        key.SetClientId(ClientId);
        key.SetClientSecret(ClientSecret);
        key.SetScope(Scope);
        key.SetLogin(options.LoginOverride ?? Stored("Login"));
        key.SetPasswordHash(options.PasswordHashOverride ?? Stored("PasswordHash"));
        return key;
    }

    private static string Stored(string name)
    {
        return InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry(name, out string value, out string _) ? value : null;
    }
}
