using Newtonsoft.Json;

namespace Utilities
{
    public static class JSonConverter
    {
        public static T ConvertJSonToObject<T>(string json)
        {
            // Json.NET's default settings ignore JSON members that have no matching property.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
