/*
 * Obtains JWTs by posting form-encoded requests to an endpoint the URI provider picks for each
 * credential set. The two shorter RequestToken overloads use CreateRequest to add a client
 * id/secret Authorization header. The seven-field overload puts client id and secret in the form
 * instead. All three pass the message to SendTokenRequest, which maps HTTP status to ApiException,
 * reads one string property from the JSON reply and wraps it in a JwtSecurityToken. Callers
 * dispose each message only after SendTokenRequest has read the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json.Linq;

/// <summary>
/// Провайдер для аутентификации, работающий через прямой HTTP-запрос к API.
/// </summary>
internal sealed class JwtTokenClient : ITokenFetcher
{
    /// <summary>
    /// Shared by every call and not disposed here, so whoever passed it in keeps its lifetime.
    /// </summary>
    private readonly HttpClient httpClient;
    private readonly IUriProvider uriProvider;

    public JwtTokenClient(HttpClient httpClient, IUriProvider uriProvider)
    {
        this.httpClient = httpClient;
        this.uriProvider = uriProvider;
    }

    /// <inheritdoc />
    public async Task<JwtSecurityToken> RequestToken(CompositeKey credentials, CancellationToken cancellationToken = default(CancellationToken))
    {
        HttpRequestMessage request = CreateRequest(credentials);
        try
        {
            // The same cached string is the first field's value, the third field's key and the
            // operation label used in error messages.
            request.Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[4]
            {
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883212), ResourceStringCache.GetString(-1857883227)),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883180), credentials.GetLogin()),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883227), credentials.GetPasswordHash()),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883173), credentials.GetScope())
            });
            return await SendTokenRequest(request, credentials.GetClientId(), ResourceStringCache.GetString(-1857883227), cancellationToken);
        }
        finally
        {
            // Disposing the message also disposes its form content; this runs only after the
            // awaited send and body read have finished.
            if (request != null)
            {
                request.Dispose();
            }
        }
    }

    /// <inheritdoc />
    public async Task<JwtSecurityToken> RequestToken(PasswordCredentials credentials, CancellationToken cancellationToken = default(CancellationToken))
    {
        HttpRequestMessage request = CreateRequest(credentials);
        try
        {
            // Only two fields, with no login or password hash; the client identity travels only in
            // the Authorization header from CreateRequest.
            request.Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[2]
            {
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883212), ResourceStringCache.GetString(-1857883185)),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883173), credentials.GetScope())
            });
            return await SendTokenRequest(request, credentials.GetClientId(), ResourceStringCache.GetString(-1857883185), cancellationToken);
        }
        finally
        {
            if (request != null)
            {
                request.Dispose();
            }
        }
    }

    /// <summary>
    /// Создает HttpRequestMessage с заголовком авторизации.
    /// </summary>
    /// <param name="auth">Параметры аутентификации.</param>
    /// <returns>Сообщение для отправки.</returns>
    private HttpRequestMessage CreateRequest(ApiCredentials auth)
    {
        // The value is Base64 of the ASCII bytes of client id, a cached separator and secret.
        // Encoding.ASCII turns non-ASCII characters into '?' first. For example, id "ab", secret
        // "cd" and a one-character separator give 5 bytes, which is an 8-character Base64 string.
        return new HttpRequestMessage(HttpMethod.Post, uriProvider.GetUri(auth))
        {
            Headers = 
            {
                Authorization = new AuthenticationHeaderValue(ResourceStringCache.GetString(-1857883956), Convert.ToBase64String(Encoding.ASCII.GetBytes(auth.GetClientId() + ResourceStringCache.GetString(-1857883920) + auth.GetClientSecret())))
            }
        };
    }

    /// <summary>
    /// Выполняет запрос и парсит ответ.
    /// </summary>
    /// <param name="request">Сообщение для отправки.</param>
    /// <param name="clientId">ID клиента (для логов).</param>
    /// <param name="operationType">Тип аутентификации (для логов).</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <returns>Распарсенный JWT токен.</returns>
    private async Task<JwtSecurityToken> SendTokenRequest(HttpRequestMessage request, string clientId, string operationType, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken);
        // Checks run in order: 401 and 403 get their own codes. Any status other than exactly 200,
        // including other 2xx such as 204, becomes Unknown.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new ApiException(AuthErrorCode.Unauthorized, ResourceStringCache.GetString(-1857883465) + clientId + ResourceStringCache.GetString(-1857883446) + operationType + ResourceStringCache.GetString(-1857883423));
        }
        if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            throw new ApiException(AuthErrorCode.Forbidden, string.Format(ResourceStringCache.GetString(-1857883414), response.StatusCode, clientId, operationType));
        }
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            throw new ApiException(AuthErrorCode.Unknown, string.Format(ResourceStringCache.GetString(-1857883414), response.StatusCode, clientId, operationType));
        }
        // A body that is not a JSON object makes JObject.Parse throw before any ApiException. A
        // missing property yields null, which the next check treats like an empty string.
        string value = JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>(ResourceStringCache.GetString(-1857883557));
        if (string.IsNullOrEmpty(value))
        {
            throw new ApiException(AuthErrorCode.Unknown, ResourceStringCache.GetString(-1857883530) + clientId + ResourceStringCache.GetString(-1857883446) + operationType + ResourceStringCache.GetString(-1857883423));
        }
        // The constructor throws if the string is not a well-formed compact JWT. The using
        // disposes the response once this returns.
        return new JwtSecurityToken(value);
    }

    /// <inheritdoc />
    public async Task<JwtSecurityToken> RequestToken(PasswordCredentials credentials, string audience, string scope, string resource, CancellationToken cancellationToken = default(CancellationToken))
    {
        // No Authorization header here. The Where drops every pair whose value is null, so null
        // audience, scope, resource, client id or secret are left out rather than sent empty. For
        // example, with scope and resource null, five of the seven pairs are posted.
        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uriProvider.GetUri(credentials))
        {
            Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[7]
            {
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883212), ResourceStringCache.GetString(-1857883168)),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883330), audience),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883350), credentials.GetClientId()),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883302), credentials.GetClientSecret()),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883274), scope),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857883291), resource),
                new KeyValuePair<string, string>(ResourceStringCache.GetString(-1857884003), ResourceStringCache.GetString(-1857883984))
            }.Where((KeyValuePair<string, string> field) => field.Value != null))
        })
        {
            return await SendTokenRequest(request, credentials.GetClientId(), ResourceStringCache.GetString(-1857883168), cancellationToken);
        }
    }
}
