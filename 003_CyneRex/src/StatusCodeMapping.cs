/*
 * Maps auth error codes to HTTP statuses through a fixed five-entry table, with a fallback the
 * caller chooses.
 */
using System.Collections.Generic;
using System.Net;

internal static class StatusCodeMapping
{
	private static readonly IReadOnlyDictionary<AuthErrorCode, HttpStatusCode> StatusCodes = new Dictionary<AuthErrorCode, HttpStatusCode>
	{
		{ AuthErrorCode.InvalidRequest, HttpStatusCode.BadRequest },
		{ AuthErrorCode.Unknown, HttpStatusCode.InternalServerError },
		{ AuthErrorCode.NotFound, HttpStatusCode.NotFound },
		{ AuthErrorCode.AccessDenied, HttpStatusCode.Forbidden },
		{ AuthErrorCode.Unauthorized, HttpStatusCode.Unauthorized }
	};

	/// <summary>
	/// A code missing from the table returns defaultStatus. For example, AccessDenied gives 403
	/// Forbidden, and Unknown gives 500 InternalServerError rather than the default.
	/// </summary>
	public static HttpStatusCode ToHttpStatus(this AuthErrorCode errorCode, HttpStatusCode defaultStatus)
	{
		return StatusCodes.TryGetValue(errorCode, out var statusCode) ? statusCode : defaultStatus;
	}
}
