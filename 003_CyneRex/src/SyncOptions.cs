/// <summary>
/// Settings of the sync with Amplitude: the project's API key.
/// </summary>
internal sealed class SyncOptions
{
    private string apiKey;

    public void UseApiKey(string key)
    {
        apiKey = key;
    }

    /// <summary>The API key set by UseApiKey.</summary>
    public string GetApiKey()
    {
        return apiKey;
    }
}

/// <summary>
/// When the sync runs. The setters take seconds.
/// </summary>
internal sealed class ScheduleOptions
{
    /// <summary>Wait between attempts after a failed send.</summary>
    public System.TimeSpan Delay { get; private set; } = System.TimeSpan.FromSeconds(30);

    /// <summary>Wait between two regular sends.</summary>
    public System.TimeSpan Period { get; private set; } = System.TimeSpan.FromSeconds(120);

    /// <summary>How long one send may take.</summary>
    public System.TimeSpan Timeout { get; private set; } = System.TimeSpan.FromSeconds(30);

    public void SetDelay(int seconds)
    {
        Delay = System.TimeSpan.FromSeconds(seconds);
    }

    public void SetPeriod(int seconds)
    {
        Period = System.TimeSpan.FromSeconds(seconds);
    }

    public void SetTimeout(int seconds)
    {
        Timeout = System.TimeSpan.FromSeconds(seconds);
    }
}
