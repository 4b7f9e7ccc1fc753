/*
 * Declares internal contracts: a typed and untyped enumeration pair, token fetching by key or
 * password credentials, URI lookup per credentials, health-report and string transforms, a clock,
 * and sources of event payloads and properties.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;

internal interface ITypedEnumerable<T> : IUntypedEnumerable
{
	/// <summary>
	/// Implementers expose both this typed enumerator and the untyped one inherited from
	/// IUntypedEnumerable.
	/// </summary>
	ITypedEnumerator<T> GetEnumerator();
}

internal interface IPrincipalProcessor
{
	PrincipalInfo Process(ClaimsPrincipal principal);
}

/// <summary>
/// Declares Dispose without extending IDisposable, so a using statement cannot take a value typed
/// only as ICursorDisposable.
/// </summary>
internal interface ICursorDisposable
{
	void Dispose();
}

internal interface IUntypedEnumerable
{
	IUntypedEnumerator GetUntypedEnumerator();
}

internal interface ITokenFetcher
{
	Task<JwtSecurityToken> RequestToken(CompositeKey key, CancellationToken cancellationToken);

	Task<JwtSecurityToken> RequestToken(PasswordCredentials credentials, CancellationToken cancellationToken);

	/// <summary>
	/// This overload adds audience, scope and resource to the password credentials.
	/// </summary>
	Task<JwtSecurityToken> RequestToken(PasswordCredentials credentials, string audience, string scope, string resource, CancellationToken cancellationToken);
}

internal interface IUriProvider
{
	Uri GetUri(ApiCredentials credentials);
}

internal interface IHealthReportTransformer
{
	HealthReport Transform(HealthReport report);
}

/// <summary>
/// Lets callers read time through an interface; UtcClock supplies the system's UTC time.
/// </summary>
internal interface IClock
{
	DateTimeOffset GetUtcNow();
}

internal interface IEventPayload
{
	string GetEventType();

	long GetTimestamp();

	IReadOnlyDictionary<string, object> GetProperties();

	void SetProperties(IReadOnlyDictionary<string, object> properties);
}

internal interface IPairSource
{
	(string, string) GetPair();
}

internal interface IUntypedEnumerator
{
	bool MoveNext();

	object GetCurrent();

	void Reset();
}

internal interface IStringNormalizer
{
	string Normalize(string value);
}

internal interface ITypedEnumerator<T> : IUntypedEnumerator, ICursorDisposable
{
	/// <summary>
	/// The new modifier hides the base GetCurrent: a call through this interface returns T, while a
	/// call through IUntypedEnumerator returns object.
	/// </summary>
	new T GetCurrent();
}

internal interface IStringMapSource
{
	IReadOnlyDictionary<string, string> GetStringProperties();
}
