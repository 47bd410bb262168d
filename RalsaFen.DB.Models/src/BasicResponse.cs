/*
 * BasicResponse carries a success flag and text fields. ContentResponse extends it with content
 * metadata and a JSON string, and BasicJson is the shape that string is parsed into: success and
 * error messages plus a CSS alert class.
 */
using System;
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    public class BasicResponse
    {
        public bool Success { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
    }
    public class ContentResponse:BasicResponse
    {
        public string Tag { get; set; }
        public int Sequence { get; set; }
        public string CountryCode { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string JsonData { get; set; }
        public BasicJson Body
        {
            get
            {
                // Parses JsonData on every read, so each access returns a new object. Null or
                // empty JsonData yields an empty BasicJson with all fields null.
                if (!string.IsNullOrEmpty(JsonData))
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<BasicJson>(JsonData);
                else
                    return new BasicJson();
            }
        }
    }
    public class BasicJson
    {
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string CssAlertClass { get; set; }
    }
}
