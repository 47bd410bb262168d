using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaFen.Cli
{
    public static class JsonHelper
    {
        /// <summary>
        /// Indents a reply for the console; JSON text is parsed first, other values serialized.
        /// </summary>
        public static string FormatJson(object value)
        {
            if (value is string text)
            {
                try { return JToken.Parse(text).ToString(Formatting.Indented); }
                catch (JsonException) { return text; }
            }
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }
    }
}
