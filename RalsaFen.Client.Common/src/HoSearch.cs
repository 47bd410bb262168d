/*
 * Runs searches against the "Ho" service's "Search" operation through three overloads that differ
 * only in how the request is built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaFen.Client.Common {
    public class HoSearch : _base, IHoSearch {
        public HoSearch(IFactory fac) : base(fac) { }
        public HoSearch(IFactory fac, StorageType storage) : base(fac, storage) { }
        /// <summary>
        /// Names only the container and sets a null document, so no search parameters are sent.
        /// </summary>
        public SearchResult Run(string container) {
            return svc.SearchCall("Ho", "Search", new SearchRequest(container: container, document: null), true);
        }
        public SearchResult Run(string container, dynamic parameters) {
            return svc.SearchCall("Ho", "Search", new SearchRequest(container: container, document: parameters), true);
        }
        public SearchResult Run(SearchRequest request) {
            return svc.SearchCall("Ho", "Search", request, true);
        }
    }
}
