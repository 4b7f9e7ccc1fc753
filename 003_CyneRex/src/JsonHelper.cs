/*
 * Serializes any object to a JSON string with Newtonsoft's default settings.
 */
using Newtonsoft.Json;



internal static class JsonHelper

{

    public static string Serialize(object value)

    {

        return JsonConvert.SerializeObject(value);

    }

}
