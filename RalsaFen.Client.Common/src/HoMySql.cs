/*
 * Sends a raw command string, wrapped as the request document, to the "Ho" service's "AdvProc"
 * operation. Exec returns a basic status response and Select returns a search result set.
 */
namespace RalsaFen.Client.Common {
    public class HoMySql : _base, IHoMySql {
        public HoMySql(IFactory fac) : base(fac) { }
        public HoMySql(IFactory fac, StorageType storage) : base(fac, storage) { }
        public BasicResponse Exec(string cmd) {
            return svc.BasicCall("Ho", "AdvProc", new SearchRequest { document = new value<string>(cmd) }, true);
        }
        public SearchResult Select(string cmd) {
            return svc.SearchCall("Ho", "AdvProc", new SearchRequest { document = new value<string>(cmd) }, true);
        }
    }
}
