/*
 * Defines the OpenAI module. It offers three models, takes its server endpoint from AiModuleBase
 * and overrides image generation. GenerateImageAsync posts one JSON request with the caller's
 * bearer token and reads back the first image, which comes encoded as base64.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.CommonAILibrary;

namespace CyneRex.OpenAi
{
    /// <summary>
    /// The OpenAI AI module. Its chats run through AgentHost; it generates images through the
    /// vendor's images endpoint, "images/generations" under its server endpoint.
    /// </summary>
    public class OpenAI : AiModuleBase
    {
        /// <summary>
        /// One client is shared by every instance and every call. A send that takes longer than
        /// five minutes is cancelled with an exception.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        public OpenAI()
            : base("gpt-4o", "gpt-4o-mini", "dall-e-3")
        {
        }

        public override async Task<byte[]> GenerateImageAsync(string model, string prompt, string token, CancellationToken cancellationToken)
        {
            // The request asks for one image, returned inline as base64 instead of as a link, so
            // no second download is needed.
            var json = JsonSerializer.Serialize(new { model, prompt, n = 1, response_format = "b64_json" });

            // ServerEndpoint must be an absolute URI. If it does not end with a slash, the
            // relative path replaces its last segment instead of being added under it.
            using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(ServerEndpoint), "images/generations")))
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using (var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // A status that is not a success throws HttpRequestException, which the
                    // controller answers as 502.
                    response.EnsureSuccessStatusCode();

                    // Only data[0].b64_json is read. A reply without it throws
                    // KeyNotFoundException from GetProperty.
                    using (var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)))
                        return Convert.FromBase64String(answer.RootElement.GetProperty("data")[0].GetProperty("b64_json").GetString());
                }
            }
        }
    }
}
