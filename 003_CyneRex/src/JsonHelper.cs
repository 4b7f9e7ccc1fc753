using Newtonsoft.Json;



internal static class JsonHelper

{

    public static string Serialize(object value)

    {

        string value2 = JsonConvert.SerializeObject(value);

        return value2;

    }

}
