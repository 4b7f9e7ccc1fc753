/*
 * Key/value pair whose empty key is stored as null, so Newtonsoft omits Key from JSON; the value
 * is reachable only through GetValue.
 */
using Newtonsoft.Json;



internal sealed class SettingPair

{

    private readonly string key;



    private readonly string value;



    public SettingPair(string type, string errorString)

    {

        key = ((type != string.Empty) ? type : null);

        value = errorString;

    }



    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]

    public string Key => key;



    public string GetValue()

    {

        return value;

    }

}
