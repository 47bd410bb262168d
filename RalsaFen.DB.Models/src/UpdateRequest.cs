/*
 * Builds update requests by extending BasicRequest with a secretkey and a lazy flag. Constructors
 * fill the dynamic document from an id, from a form converted through DynamicDoc, or from a ready
 * object. Add then appends fields one at a time and returns the same request for chaining.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    /// <summary>
    /// RalsaFen message to update data in HoxDb
    /// </summary>
    public class UpdateRequest : BasicRequest
    {

        /// <summary>
        /// RalsaFen Db SecretKey this is to ensure RalsaFen authorized to update data in HoxDb
        /// </summary>
        public string secretkey { get; set; }

        public bool lazy { get; set; }

        public UpdateRequest(string container, string hid)
        {
            this.container = container;
            // ExpandoObject lets the dynamic assignment below create an _id member at run time.
            this.document = new ExpandoObject();
            this.document._id = hid;
        }

        public UpdateRequest(string container, List<KeyValuePair<string, string>> form)
        {
            this.container = container;
            this.document = new DynamicDoc(form).document;
        }

        public UpdateRequest(string container, string hid, List<KeyValuePair<string, string>> form)
        {
            this.container = container;
            // Appends to the caller's list itself, so the list passed in keeps the extra hid entry
            // afterward.
            form.Add(new KeyValuePair<string, string>("hid", hid));
            this.document = new DynamicDoc(form).document;
        }

        public UpdateRequest(string container, Object document, bool lazy = false)
        {
            this.container = container;
            this.document = document;
            this.lazy = lazy;
        }

        public UpdateRequest(string container, Object document, string secretkey, bool lazy = false)
        {
            this.container = container;
            this.secretkey = secretkey;
            this.document = document;
            this.lazy = lazy;
        }

        public UpdateRequest() { }

        /// <summary>
        /// When document is null, an ExpandoObject is created so keys can be added. Adding a Key
        /// that already exists throws.
        /// </summary>
        public UpdateRequest Add(string Key, Object Value)
        {
            if (document == null)
            {
                document = new ExpandoObject();
            }
            ((IDictionary<String, Object>)document).Add(Key, Value);
            return this;
        }
    }
}
