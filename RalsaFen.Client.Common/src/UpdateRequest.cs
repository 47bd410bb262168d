/*
 * A request carrying a container, a document and a lazy flag, with an optional secret key. The
 * constructors only assign these fields, and lazy stays false unless it is passed.
 */
namespace RalsaFen.Client.Common
{
    public class UpdateRequest : BasicRequest
    {
        public UpdateRequest()
        {
        }

        public UpdateRequest(string container, object document, bool lazy = false)
        {
            this.container = container;
            this.document = document;
            this.lazy = lazy;
        }

        public UpdateRequest(string container, object document, string secretkey, bool lazy = false)
        {
            this.container = container;
            this.secretkey = secretkey;
            this.document = document;
            this.lazy = lazy;
        }

        public bool lazy { get; set; }
    }
}
