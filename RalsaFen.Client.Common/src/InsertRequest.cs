/*
 * Insert request for one document into a container, with an optional lazy flag; the constructors
 * differ in whether a secret key is set and whether the document comes as an object or as form
 * pairs.
 */
using System.Collections.Generic;

namespace RalsaFen.Client.Common
{
    public class InsertRequest : BasicRequest
    {
        public InsertRequest()
        {
        }

        public InsertRequest(string container, object document, bool lazy = false)
        {
            this.container = container;
            this.document = document;
            this.lazy = lazy;
        }

        public InsertRequest(string container, object document, string secretkey,
            bool lazy = false)
        {
            this.container = container;
            this.secretkey = secretkey;
            this.document = document;
            this.lazy = lazy;
        }

        public InsertRequest(string container, List<KeyValuePair<string, string>> form, bool lazy = false)
        {
            this.container = container;
            // Here document is DynamicDoc's JSON string, not an object.
            document = new DynamicDoc(form).document;
            this.lazy = lazy;
        }

        public bool lazy { get; set; }
    }
}
