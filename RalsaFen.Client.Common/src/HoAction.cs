using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace RalsaFen.Client.Common
{
    /// <summary>
    /// HoAction Class - RabbitMQ
    /// </summary>
    public class HoAction:_base, IHoAction
    {
        public HoAction(IFactory fac) : base(fac) { }
        public HoAction(IFactory fac, StorageType storage) : base(fac, storage) { }
        /// <summary>
        /// Adds the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        public BasicResponse Add(string publickey, string endpoint,object document)
        {
            // The key travels as the command and the endpoint as the instance. The payload does
            // not name the operation, so Add, Update and Delete send the same shape.
            return svc.BasicCall("Wi", "Dyn", new
            {
                command = publickey,
                instance= endpoint,
                body= document
            });
        }
        /// <summary>
        /// Updates the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        public BasicResponse Update(string publickey, string endpoint, object document)
        {
            // This is the same payload shape as Add. Nothing in it marks this call as an update.
            return svc.BasicCall("Wi", "Dyn", new
            {
                command = publickey,
                instance = endpoint,
                body = document
            });
        }
        /// <summary>
        /// Deletes the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        public BasicResponse Delete(string publickey, string endpoint, object document)
        {
            // This is the same payload shape as Add. Nothing in it marks this call as a delete.
            return svc.BasicCall("Wi", "Dyn", new
            {
                command = publickey,
                instance = endpoint,
                body = document
            });
        }
        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public BasicResponse GetById(string publickey, string endpoint, string id)
        {
            // The id is wrapped in an object with an Id property, so the body is an object rather
            // than a bare string.
            return svc.BasicCall("Wi", "Dyn", new
            {
                command = publickey,
                instance = endpoint,
                body = new { Id = id }
            });
        }
        /// <summary>
        /// Searches this instance.
        /// </summary>
        public SearchResult Search(string publickey, string endpoint)
        {
            // An empty anonymous object is sent as the body, so the service gets an empty object
            // with no criteria rather than a null body.
            return svc.SearchCall("Wi", "Dyn", new
            {
                command = publickey,
                instance = endpoint,
                body = new { }
            });
        }
        /// <summary>
        /// Searches the by criteria.
        /// </summary>
        /// <param name="document">The criteria.</param>
        public SearchResult Search(string publickey, string endpoint, object document)
        {
            // The criteria are passed through unchanged as the body. Unlike the parameterless
            // overload, a null document is not replaced with an empty object here.
            return svc.SearchCall("Wi", "Dyn", new
            {
                command = publickey,
                instance = endpoint,
                body = document
            });
        }
    }
}
