// STAND-IN for the package Microsoft.AspNet.WebApi.Versioning, which is not served here: only the
// members that AIWebApiStartup calls (AddApiVersioning, ApiVersion, the three options). Every action
// has one version, the default: a request that names no version ("api-version" in the query string)
// gets it when AssumeDefaultVersionWhenUnspecified is set, else 400; another version answers 400;
// ReportApiVersions adds the header "api-supported-versions" to responses.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Web.Http;
using Microsoft.Web.Http.Versioning;

namespace Microsoft.Web.Http
{
    public sealed class ApiVersion
    {
        public ApiVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; }

        public int MinorVersion { get; }

        public override string ToString() => $"{MajorVersion}.{MinorVersion}";
    }
}

namespace Microsoft.Web.Http.Versioning
{
    public class ApiVersioningOptions
    {
        public ApiVersion DefaultApiVersion { get; set; } = new ApiVersion(1, 0);

        public bool AssumeDefaultVersionWhenUnspecified { get; set; }

        public bool ReportApiVersions { get; set; }
    }

    internal sealed class ApiVersioningHandler : DelegatingHandler
    {
        private readonly ApiVersioningOptions _options;

        public ApiVersioningHandler(ApiVersioningOptions options)
        {
            _options = options;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The stub only ever supports the default version, unlike the real package, which also
            // takes the versions that controllers declare with ApiVersion attributes.
            var supported = _options.DefaultApiVersion.ToString();
            var requested = request.GetQueryNameValuePairs().Where(p => p.Key == "api-version").Select(p => p.Value).FirstOrDefault();
            // A bare major number such as 2 becomes 2.0 here and is then compared as text with the
            // default, while the real package parses and compares version values.
            if (requested != null && !requested.Contains("."))
                requested += ".0";

            HttpResponseMessage response;
            if (requested == null && !_options.AssumeDefaultVersionWhenUnspecified)
                response = request.CreateErrorResponse(HttpStatusCode.BadRequest, "An API version is required, but was not specified.");
            else if (requested != null && requested != supported)
                response = request.CreateErrorResponse(HttpStatusCode.BadRequest, $"The API version '{requested}' is not supported.");
            else
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (_options.ReportApiVersions)
                response.Headers.Add("api-supported-versions", supported);
            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class ApiVersioningConfigurationExtensions
    {
        public static void AddApiVersioning(this HttpConfiguration configuration, Action<ApiVersioningOptions> setupAction)
        {
            var options = new ApiVersioningOptions();
            setupAction(options);
            configuration.MessageHandlers.Add(new ApiVersioningHandler(options));
        }
    }
}
