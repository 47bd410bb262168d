/*
 * Search request against a container with paging, ordering, projection, grouping and nested
 * include requests; the constructors differ in how they fill an absent document and limit.
 */
#region

using System;
using System.Linq.Expressions;
using Newtonsoft.Json;

#endregion

namespace RalsaFen.Client.Common
{
    public class SearchRequest : BasicRequest
    {
        public SearchRequest()
        {
        }

        /// <summary>
        /// Only this constructor sets SerializeBeforePost and defaults limit to 10000; a null
        /// document, or one printing as {} such as an empty JObject, becomes an empty anonymous
        /// object.
        /// </summary>
        public SearchRequest(string container, object document, bool? serializeBeforePost = false,
            int limit = 10000, string orderby = null)
        {
            this.container = container;

            if (document != null && document.ToString() != "{}")
                this.document =
                    document;
            else
                this.document = new { };
            this.limit = limit;
            this.orderby = orderby;
            SerializeBeforePost = serializeBeforePost;
        }

        /// <summary>
        /// Keeps document as given, even null, and leaves limit and skip null.
        /// </summary>
        public SearchRequest(string container, string secretkey, object document, string orderby = null)
        {
            this.container = container;
            this.document = document;
            this.orderby = orderby;
            this.secretkey = secretkey;
        }

        public SearchRequest(string container, string secretkey, object document, int limit, string orderby = null)
        {
            this.container = container;
            // A null document becomes an empty JObject parsed from {}.
            if (document != null)
                this.document = document;
            else
                this.document =
                    JsonConvert.DeserializeObject("{}");
            this.limit = limit;
            this.orderby = orderby;
            this.secretkey = secretkey;
        }

        /// <summary>
        /// Uses an empty JObject as document with the given limit.
        /// </summary>
        public SearchRequest(string container, string secretkey, int limit, string orderby = null)
        {
            this.container = container;
            document = JsonConvert.DeserializeObject("{}");
            this.limit = limit;
            this.orderby = orderby;
            this.secretkey = secretkey;
        }

        /// <summary>
        /// Empty JObject document, with limit left null.
        /// </summary>
        public SearchRequest(string container, string secretkey)
        {
            this.container = container;
            document = JsonConvert.DeserializeObject("{}");
            this.secretkey = secretkey;
        }

        /// <summary>
        /// Stays null when built by the constructors that take no limit, unless a caller sets it.
        /// </summary>
        public int? limit { get; set; }

        public int? skip { get; set; }
        public string orderby { get; set; }
        public string projection { get; set; }
        public string group { get; set; }
        public bool isaction { get; set; }
        public SearchRequest[] include { get; set; }

        public Expression<Func<object, bool>> predicate { get; set; }
        public bool? SerializeBeforePost { get; set; }
        public string header { get; set; }
        public bool pre { get; set; }
    }
}
