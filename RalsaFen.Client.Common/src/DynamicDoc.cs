/*
 * Turns form key/value pairs into a JSON string held in document, mapping checkbox-style values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalsaFen.Client.Common
{
    public class DynamicDoc
    {
        public dynamic document { get; set; }

        public DynamicDoc(List<KeyValuePair<string, string>> form)
        {
            document = JsonConvert.DeserializeObject("{}");

            foreach (var kv in form)
            {
                // Matching is exact and case-sensitive: pairs (a, on), (b, off), (c, x) end as the
                // string {"a":"true","b":"false","c":"x"}, with the booleans kept as strings.
                if (kv.Value != null && kv.Value.Equals("on"))
                    document[kv.Key] = "true";
                else if (kv.Value != null && kv.Value.Equals("off"))
                    document[kv.Key] = "false";
                else
                    document[kv.Key] = kv.Value;
            }

            document = JsonConvert.SerializeObject(document);
        }
    }
}
