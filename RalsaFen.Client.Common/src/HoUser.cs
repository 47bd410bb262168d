/*
 * Manages users through the "Wi" service. Adding, updating and deleting each first require user,
 * pwd and profile members, while listing sends the document unchecked. These calls omit the
 * trailing true argument that the profile and search classes pass.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace RalsaFen.Client.Common {
    public class HoUser : _base, IHoUser {
        public HoUser(IFactory fac) : base(fac) { }
        public HoUser(IFactory fac, StorageType storage) : base(fac, storage) { }
        /// <summary>
        /// A null value in any one of the three members throws a plain Exception, so even Delete
        /// needs the password and profile, not just the user.
        /// </summary>
        private void IsValid(dynamic request) {
            if (request.user == null || request.pwd == null || request.profile == null) {
                throw new Exception("Invalid user or pwd");
            }
        }
        public BasicResponse Add(dynamic document) {
            IsValid(document);
            return svc.BasicCall("Wi", "NewUser", new InsertRequest() { document = document });
        }
        public BasicResponse Update(dynamic document) {
            IsValid(document);
            return svc.BasicCall("Wi", "UpdateUser", new UpdateRequest { document = document });
        }
        public BasicResponse Delete(dynamic document) {
            IsValid(document);
            return svc.BasicCall("Wi", "DeleteUser", new SearchRequest { document = document });
        }
        public SearchResult List(dynamic document) {
            return svc.SearchCall("Wi", "ListUsers", new SearchRequest() { document = document });
        }
    }
}
