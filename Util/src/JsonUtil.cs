using Newtonsoft.Json;

/// <summary>
/// JSON text of objects and back, through Newtonsoft.Json.
/// </summary>
public static class JsonUtil
{
    public static string ToJson<T>(T value)
    {
        return JsonConvert.SerializeObject(value);
    }

    public static T FromJson<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }
}
