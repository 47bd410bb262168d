/*
 * Fetches one item through the shared service and prints the reply as indented JSON. The request
 * is dynamic, so its container and filter members are resolved only at run time.
 */
using System;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class GetById: BaseCmd, ICmd
    {
        public GetById(IHo hxsvc, IConfiguration config, IFactory fac): base(hxsvc, config, fac) { }
        internal override BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            // The container is converted with ToString, while filter goes unchanged into the
            // document argument; the service's reply is reformatted as JSON before printing.
            Console.WriteLine(
                JsonHelper.FormatJson(hxSvc.GetById(new SearchRequest(
                    container: request.container.ToString(),
                    document: request.filter))));
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
