// STAND-IN for the identity provider's token endpoint (not the real service). It checks the Basic
// client credentials and the password grant's fields, and issues a signed JWT for the user with an
// expiry. The field names come through the same ResourceStringCache stand-in the client uses, so
// both sides agree without any real name being known. 401: unknown client or wrong client secret;
// 403: unknown user or wrong password hash; 400: any other grant or a missing field.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace CyneRexStandIns;

public sealed class IdentityProviderStandIn
{
    private readonly TextWriter log;

    private readonly Dictionary<string, string> clients = new Dictionary<string, string> { { "cynerex-metrics", "cynerex-metrics" } };

    private readonly Dictionary<string, (string PasswordHash, string UserId)> users = new Dictionary<string, (string, string)>();

    private readonly SymmetricSecurityKey signingKey;

    public IdentityProviderStandIn(TextWriter log)
    {
        this.log = log;
        byte[] key = new byte[32];
        using (var random = RandomNumberGenerator.Create())
        {
            random.GetBytes(key);
        }
        signingKey = new SymmetricSecurityKey(key);
    }

    /// <summary>How long an issued token lives.</summary>
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>How many tokens were issued.</summary>
    public int Issued { get; private set; }

    public void AddClient(string clientId, string secret)
    {
        clients[clientId] = secret;
    }

    public void AddUser(string login, string passwordHash, string userId)
    {
        users[login] = (passwordHash, userId);
    }

    internal void Handle(HttpListenerContext context)
    {
        string client = CheckClient(context.Request.Headers["Authorization"]);
        if (client == null)
        {
            log.WriteLine("[idp] 401: unknown client or wrong secret");
            StandInServer.Answer(context, 401, "text/plain", new byte[0]);
            return;
        }
        NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(StandInServer.ReadBody(context.Request)));
        string password = ResourceStringCache.GetString(-1857883227);
        string login = form[ResourceStringCache.GetString(-1857883180)];
        string passwordHash = form[password];
        if (form[ResourceStringCache.GetString(-1857883212)] != password || string.IsNullOrEmpty(login) || passwordHash == null || form[ResourceStringCache.GetString(-1857883173)] == null)
        {
            log.WriteLine("[idp] 400: not a password grant with user, password and scope");
            StandInServer.Answer(context, 400, "text/plain", new byte[0]);
            return;
        }
        if (!users.TryGetValue(login, out var user) || user.PasswordHash != passwordHash)
        {
            log.WriteLine("[idp] 403: user {0} refused", login);
            StandInServer.Answer(context, 403, "text/plain", new byte[0]);
            return;
        }
        var token = new JwtSecurityToken(
            issuer: "idp-stand-in",
            audience: client,
            claims: new[] { new Claim("sub", user.UserId), new Claim("name", login) },
            notBefore: DateTime.UtcNow.AddMinutes(-1),
            expires: DateTime.UtcNow.Add(TokenLifetime),
            signingCredentials: new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
        Issued++;
        log.WriteLine("[idp] token for {0} (user id {1}) until {2:u}", login, user.UserId, token.ValidTo);
        var answer = new JObject { [ResourceStringCache.GetString(-1857883557)] = new JwtSecurityTokenHandler().WriteToken(token) };
        StandInServer.Answer(context, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString()));
    }

    /// <summary>The client id when the Basic credentials name a known client with its secret.</summary>
    private string CheckClient(string authorization)
    {
        string scheme = ResourceStringCache.GetString(-1857883956) + " ";
        if (authorization == null || !authorization.StartsWith(scheme, StringComparison.Ordinal))
        {
            return null;
        }
        string pair = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length)));
        string separator = ResourceStringCache.GetString(-1857883920);
        int at = pair.IndexOf(separator, StringComparison.Ordinal);
        if (at < 0)
        {
            return null;
        }
        string clientId = pair.Substring(0, at);
        return clients.TryGetValue(clientId, out string secret) && secret == pair.Substring(at + separator.Length) ? clientId : null;
    }
}
