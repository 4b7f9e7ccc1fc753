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

    public async Task<string> PostJsonAsync(EventBatch r, CancellationToken ct)
    {
        using var message = new HttpRequestMessage();
        message.Method = HttpMethod.Post;

        var content = JsonConvert.SerializeObject(r, Formatting.Indented, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

        message.Content = new StringContent(content, Encoding.UTF8, "application/vnd.api+json");

        return await this.SendRequestAsync(message, ct);
    }

    private async Task<string> SendRequestAsync(HttpRequestMessage m, CancellationToken ct)
    {
        using var r = await this.httpClient.SendAsync(m, ct);
        r.EnsureSuccessStatusCode();

        return await r.Content.ReadAsStringAsync();
    }
}
