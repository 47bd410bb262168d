/*
 * Creates and lists profiles through the "Wi" service, passing the caller's dynamic document
 * straight into the request. Only creation is checked locally.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace RalsaFen.Client.Common {
    public class HoProfile : _base, IHoProfile {
        public HoProfile(IFactory fac) : base(fac) { }
        public HoProfile(IFactory fac, StorageType storage) : base(fac, storage) { }
        /// <summary>
        /// Throws before any service call when the document's name member is null, so Add never
        /// sends a nameless profile.
        /// </summary>
        private void IsValid(dynamic document) {
            if (document.name == null) {
                throw new Exception("Invalid profile name");
            }
        }
        public BasicResponse Add(dynamic document) {
            IsValid(document);
            return svc.BasicCall("Wi", "NewProfile", new InsertRequest { document = document }, true);
        }
        public SearchResult List(dynamic document) {
            return svc.SearchCall("Wi", "ListProfiles", new SearchRequest { document = document }, true);
        }
    }
}
