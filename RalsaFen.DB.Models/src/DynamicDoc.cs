using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    /// <summary>
    /// I use this to handle HTML Json, key value pair forms in Asp.Net Core MVC
    /// </summary>
    public class DynamicDoc
    {
        public dynamic document { get; set; }
        /// <summary>
        /// converts a list of key value pairs into json document
        /// </summary>
        /// <param name="form"></param>
        public DynamicDoc(List<KeyValuePair<string, string>> form)
        {
            // Starts from an empty JObject so keys can be set by indexer on a dynamic value.
            document = JsonConvert.DeserializeObject("{}");
            foreach(var x in form)
            {
                // Checkbox values "on" and "off" become the strings "true" and "false", not JSON
                // booleans.
                if (x.Value != null && x.Value.Equals("on"))
                {
                    document[x.Key] = "true";
                }
                else if(x.Value!=null && x.Value.Equals("off"))
                {
                    document[x.Key] = "false";
                }
                else
                {
                    // Null values are stored as JSON null; a repeated key keeps only its last
                    // value.
                    document[x.Key] = x.Value;
                }
            }
            // The document ends up as a JSON string, not an object, so consumers receive
            // serialized text, e.g. {"a":"true"}.
            document = JsonConvert.SerializeObject(document);
        }
    }
}
