/*
 * Serializes an event batch to indented JSON without null members, posts it with the JSON:API
 * media type through the injected HttpClient, and returns the response body as text.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Text;
using System;

internal sealed class RemoteApiClient
{
    private readonly HttpClient httpClient;

    public RemoteApiClient(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    public async Task<string> PostJsonAsync(EventBatch batch, CancellationToken ct)
    {
        // The request message is disposed when the method returns, after the awaited send has
        // completed.
        using var message = new HttpRequestMessage();
        message.Method = HttpMethod.Post;

        var content = JsonConvert.SerializeObject(batch, Formatting.Indented, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

        message.Content = new StringContent(content, Encoding.UTF8, "application/vnd.api+json");

        return await this.SendRequestAsync(message, ct);
    }

    private async Task<string> SendRequestAsync(HttpRequestMessage message, CancellationToken ct)
    {
        using var response = await this.httpClient.SendAsync(message, ct);
        // Any non-success status throws HttpRequestException here, so callers only get a body back
        // for successful responses.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }
}
