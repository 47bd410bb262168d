/*
 * Runs a search through the injected service with default search options, taking the query text
 * from the request, and writes the service's result to the console as formatted JSON.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
namespace RalsaFen.Cli
{
    public class List : BaseCmd, ICmd
    {
        public List(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {

        }

        internal override BasicResponse _get(object request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            // Reads request[1], so the dynamic request must be indexable with at least two
            // elements; its ToString() becomes the search text.
            Console.WriteLine(JsonHelper.FormatJson(hxSvc.Search(new SearchRequest(request[1].ToString(), new SearchOptions()))));
        }

        internal override SearchResult _search(object request)
        {
            throw new NotImplementedException();
        }
    }
}
