/*
 * Base request shape shared by the derived request classes: target container, account key, storage
 * type name and a dynamic document payload.
 */
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    public class BasicRequest
    {
        public string container { get; set; }
        public string accountkey { get; set; }
        public string storageType { get; set; }
        public dynamic document { get; set; }
    }
}
