/// <summary>
/// A client's credentials at the identity provider. Equal when client id, secret and scope are
/// equal, so credentials can serve as cache keys.
/// </summary>
internal class ApiCredentials
{
    private string clientId;

    private string clientSecret;

    private string scope;

    public string GetClientId()
    {
        return clientId;
    }

    public void SetClientId(string value)
    {
        clientId = value;
    }

    public string GetClientSecret()
    {
        return clientSecret;
    }

    public void SetClientSecret(string value)
    {
        clientSecret = value;
    }

    public string GetScope()
    {
        return scope;
    }

    public void SetScope(string value)
    {
        scope = value;
    }

    public override bool Equals(object obj)
    {
        ApiCredentials other = obj as ApiCredentials;
        return other != null && clientId == other.clientId && clientSecret == other.clientSecret && scope == other.scope;
    }

    public override int GetHashCode()
    {
        return HashCombiner.Combine(new object[3] { clientId, clientSecret, scope });
    }
}

/// <summary>
/// Credentials of the client alone, without a user.
/// </summary>
internal sealed class PasswordCredentials : ApiCredentials
{
}
