/*
 * HTTP pipeline handler that turns server errors into exceptions: a status of 500 or above, such
 * as 503, throws HttpRequestException, while 4xx and other codes return to the caller unchanged.
 */
using System;

using System.Net;

using System.Net.Http;

using System.Threading;

using System.Threading.Tasks;

internal sealed class ServerErrorHandler : DelegatingHandler

{

    /// <inheritdoc />

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)

    {

        HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

        try

        {

            EnsureSuccessStatusCode(response.StatusCode);

        }

        catch

        {

            // The response is disposed before rethrowing because the caller never receives it.
            response.Dispose();

            throw;

        }

        return response;

    }

    private static void EnsureSuccessStatusCode(HttpStatusCode statusCode)

    {

        if (statusCode >= HttpStatusCode.InternalServerError)

        {

            throw new HttpRequestException(string.Format(ResourceStringCache.GetString(-1857882751), statusCode));

        }

    }

}
