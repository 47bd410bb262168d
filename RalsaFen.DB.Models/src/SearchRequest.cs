using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    /// <summary>
    /// RalsaFen message to search data in HoxDb
    /// </summary>
    public class SearchRequest:BasicRequest
    {
        /// <summary>
        /// RalsaFen Db SecretKey this is to ensure RalsaFen authorized to do execute script in HoxDb
        /// </summary>
        public string secretkey { get; set; }

        /// <summary>
        /// Nullable so that when no limit is set, the field can be left out of the request.
        /// </summary>
        public int? limit { get; set; }

        public int? skip { get; set; }

        public string orderby { get; set; }

        /// <summary>
        /// projection on resulting documents e.g `{"xx":1,"yy":0}`
        /// </summary>
        public string projection { get; set; }

        /// <summary>
        /// group results (similar to SQL GROUP BY) @see(https://docs.mongodb.com/manual/reference/operator/aggregation/group/)
        /// </summary>
        public string group { get; set; }

        /// <summary>
        /// provides an platform agnostic way to send request
        /// </summary>
        public bool isaction { get; set; }

        /// <summary>
        /// defines children relationship
        /// </summary>
        public SearchRequest[] include { get; set; }

        /// <summary>
        /// predicate method, e.g `rec=>rec.name=="ali"`
        /// </summary>
        public Expression<Func<object, bool>> predicate { get; set; }

        /// <summary>
        /// Check if serialized before even transported via getHttpContent call
        /// </summary>
        public bool? SerializeBeforePost { get; set; }


        /// <summary>
        /// data header, for checksum, whatever, user does not insert/edit this field manually
        /// </summary>
        public string header { get; set; }

        /// <summary>
        /// default false
        /// </summary>
        public bool pre { get; set; }

        public SearchRequest() { }

        /// <summary>
        /// A null document, or one whose text is "{}", is replaced by an anonymous empty object;
        /// limit defaults to 10000.
        /// </summary>
        public SearchRequest(string container, dynamic document, bool? serializeBeforePost = false,int limit=10000,string orderby=null)
        {
            this.container = container;
            // The ToString comparison compares text, so any document whose text is exactly "{}" is
            // treated as empty.
            if (document != null && document.ToString() != "{}")
                this.document = document;
            else
                this.document = new { };
            this.limit = limit;
            this.orderby = orderby;
            this.SerializeBeforePost = serializeBeforePost;
        }

        /// <summary>
        /// The document is stored as given, including null, and limit stays null.
        /// </summary>
        public SearchRequest(string container, string secretkey, object document, string orderby = null)
        {
            this.container = container;
            this.document = document;
            this.orderby = orderby;
            this.secretkey = secretkey;
        }

        public SearchRequest(string container,string secretkey,dynamic document,int limit, string orderby = null)
        {
            this.container = container;
            // A null document becomes an empty JObject, not an anonymous object as in the first
            // constructor.
            if (document != null)
                this.document = document;
            else
                this.document = JsonConvert.DeserializeObject("{}");
            this.limit = limit;
            this.orderby = orderby;
            this.secretkey = secretkey;
        }

        /// <summary>
        /// Searches the whole container with an empty filter, up to the given limit.
        /// </summary>
        public SearchRequest(string container, string secretkey, int limit, string orderby = null)
        {
            this.container = container;
            this.document = JsonConvert.DeserializeObject("{}");
            this.limit = limit;
            this.orderby = orderby;
            this.secretkey = secretkey;

        }

        /// <summary>
        /// limit and orderby keep their defaults: null.
        /// </summary>
        public SearchRequest(string container, string secretkey)
        {
            
                this.container = container;
            this.document = JsonConvert.DeserializeObject("{}");
            this.secretkey = secretkey;
        }
    }

    /// <summary>
    /// Public fields rather than properties; Results holds one entry per matched record.
    /// </summary>
    public class SearchResult
    {
        public string Header;
        public bool Success;
        public string Error;
        public string Message;
        public Object[] Results;
    }
}
