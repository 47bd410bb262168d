/*
 * Count asks the hxSvc service how many documents in a container match a filter and prints the
 * formatted JSON answer; only _run is implemented, and the get and search paths throw
 * NotSupportedException.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System;

namespace RalsaFen.Cli
{
    public class Count : BaseCmd, ICmd
    {
        public Count(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }
        internal override void _run(dynamic request)
        {
            // The container is turned into text with ToString, while the filter is passed as the
            // search document exactly as it arrived on the dynamic request.
            Console.WriteLine(JsonHelper.FormatJson(hxSvc.Count(new SearchRequest(container: request.container.ToString(), document: request.filter))));
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
