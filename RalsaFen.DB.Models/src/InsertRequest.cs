using RalsaFen.DB.Models;
using System.Collections.Generic;
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    /// <summary>
    /// RalsaFen message to insert data in HoxDb
    /// </summary>
    public class InsertRequest : BasicRequest
    {

        /// <summary>
        /// RalsaFen Db SecretKey this is to ensure RalsaFen authorized to insert data in HoxDb
        /// </summary>
        public string secretkey { get; set; }

        /// <summary>
        /// Passed through to the service unchanged; defaults to false.
        /// </summary>
        public bool lazy { get; set; }

        /// <summary>
        /// create record using the given document
        /// </summary>
        /// <param name="container"></param>
        /// <param name="document"></param>
        /// <param name="lazy"></param>
        public InsertRequest(string container,object document,bool lazy=false)
        {
            this.container = container;
            this.document = document;
            this.lazy = lazy;
        }
        /// <summary>
        /// Same as the overload above, but also sets the secret key the service checks.
        /// </summary>
        public InsertRequest(string container, object document, string secretkey ,bool lazy = false)
        {
            this.container = container;
            this.secretkey = secretkey;
            this.document = document;
            this.lazy = lazy;
        }

        /// <summary>
        /// converts a list of key value pairs to JSON doc
        /// </summary>
        /// <param name="container"></param>
        /// <param name="form"></param>
        /// <param name="lazy"></param>
        public InsertRequest(string container, List<KeyValuePair<string,string>> form, bool lazy = false)
        {
            this.container = container;
            // The form goes through DynamicDoc, so document becomes a JSON string with "on" and
            // "off" changed to "true" and "false".
            this.document = new DynamicDoc(form).document;
            this.lazy = lazy;
        }
        /// <summary>
        /// Parameterless constructor for deserialization and object initializers.
        /// </summary>
        public InsertRequest() { }
        

    }
}
