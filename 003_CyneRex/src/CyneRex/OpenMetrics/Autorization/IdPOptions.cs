/*
 * Holds two option types: credential overrides, named by SectionName, and the identity-provider
 * base URI with its HTTP handler lifetime.
 */
using System;

namespace CyneRex.OpenMetrics.Autorization;

public class CredentialsOptions
{
	private string login;

	private string passwordHash;

	public static string SectionName { get; } = "Credentials";


	public string? LoginOverride
	{
		get
		{
			return login;
		}
		set
		{
			login = value;
		}
	}

	public string? PasswordHashOverride
	{
		get
		{
			return passwordHash;
		}
		set
		{
			passwordHash = value;
		}
	}
}
public class IdPOptions
{
	private Uri _uri;

	/// <summary>
	/// Defaults to two minutes, and AddIdPTokenGetter passes it to SetHandlerLifetime.
	/// </summary>
	internal TimeSpan HandlerLifetime = TimeSpan.FromMinutes(2.0);

	public Uri Uri => _uri;

	/// <summary>
	/// This is internal, so only this assembly sets the URI, and Uri stays null until it is called.
	/// </summary>
	internal void SetUri(Uri uri)
	{
		_uri = uri;
	}
}
