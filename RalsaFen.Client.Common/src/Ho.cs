/*
 * Exposes operations under the "Ho" exchange by forwarding every call to the inherited svc object.
 * The add, update, delete, lookup, count and search methods pass "Ho" with the operation name as
 * queue and both check flags on. Exec and Select send a raw command string instead. The generic
 * call methods route through Run<T>, which hands the call to svc unchanged.
 */
using RalsaFen;

namespace RalsaFen.Client.Common
{
    public class Ho : _base, IHo, IHoCrud
    {
        /// <summary>
        /// Both constructors fill this from the factory's config, but callers can overwrite it
        /// afterwards.
        /// </summary>
        public string SecretKey {get; set; }

        public Ho(IFactory fac) : base(fac)
        {
            SecretKey = fac.config.HoxDbApiSecret;
        }

        public Ho(IFactory fac, StorageType storage) : base(fac, storage) 
        {
            SecretKey = fac.config.HoxDbApiSecret;
        }

        /// <summary>
        /// Write operations here, and Delete, return BasicResponse, while the lookups below return
        /// SearchResult.
        /// </summary>
        public BasicResponse Add(InsertRequest request) 
        { 
            return svc.BasicCall("Ho", "Add", request, true, true); 
        }
        
        public BasicResponse Update(UpdateRequest request) 
        {
            return svc.BasicCall("Ho", "Update", request, true, true);
        }

        public BasicResponse Delete(SearchRequest request) 
        {
            return svc.BasicCall("Ho", "Delete", request, true, true);
        }
        
        public SearchResult GetById(SearchRequest request) 
        {
            return svc.SearchCall("Ho", "GetById", request, true, true);
        }

        public SearchResult Count(SearchRequest request) 
        {
            return svc.SearchCall("Ho", "Count", request, true, true);
        }
        
        public SearchResult Search(SearchRequest request) 
        {
            return svc.SearchCall("Ho", "Search", request, true, true);
        }

        /// <summary>
        /// The command travels as the SearchRequest document, with no other fields set.
        /// </summary>
        public BasicResponse Exec(string cmd)
        {
            return svc.BasicCall("Ho", "AdvProc", new SearchRequest() { document = new value<string>(cmd) }, true, true);
        }

        /// <summary>
        /// This sends the same "AdvProc" request as Exec and differs only in expecting a
        /// SearchResult.
        /// </summary>
        public SearchResult Select(string cmd)
        {
            return svc.SearchCall("Ho", "AdvProc", new SearchRequest() { document = new value<string>(cmd) }, true, true);
        }

        /// <summary>
        /// The CRUD methods above call svc's BasicCall and SearchCall directly, not these wrappers.
        /// </summary>
        public BasicResponse BasicCall(string exchange, string queue, object request, bool checkStorage=true, bool checkSecret=true) 
        {
            return Run<BasicResponse>(exchange, queue, request, checkStorage, checkSecret);
        }

        public SearchResult SearchCall(string exchange, string queue, object request, bool checkStorage=true, bool checkSecret=true)
        {
            return Run<SearchResult>(exchange, queue, request, checkStorage, checkSecret);
        }

        public AuthResponse AuthCall(string exchange, string queue, object request, bool checkStorage=true, bool checkSecret=true)
        {
            return Run<AuthResponse>(exchange, queue, request, checkStorage, checkSecret);
        }

        /// <summary>
        /// T selects the response type; all arguments pass through unchanged.
        /// </summary>
        public T Run<T>(string exchange, string queue, object request, bool checkStorage=true, bool checkSecret=true)
        {
            return svc.Run<T>(exchange, queue, request, checkStorage, checkSecret);
        }
    }
}
