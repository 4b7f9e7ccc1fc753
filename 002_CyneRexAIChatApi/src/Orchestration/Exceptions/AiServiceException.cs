/*
 * Exception that pairs a failure message with an HTTP status code, exposed read-only through
 * StatusCode.
 */
using System;
using System.Net;

namespace CyneRex.AI.Chat.Api.Orchestration.Exceptions
{
    public sealed class AiServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public AiServiceException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
