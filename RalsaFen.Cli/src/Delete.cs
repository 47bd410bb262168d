/*
 * Delete removes the documents that match a filter in one container through hxSvc and prints the
 * formatted JSON response; _get and _search both throw NotSupportedException.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System;

namespace RalsaFen.Cli
{
    public class Delete : BaseCmd, ICmd
    {
        public Delete(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }


        internal override void _run(dynamic request)
        {
            // Because request is dynamic, this cast is checked at run time and fails if container
            // is not already a string.
            string container = (string)request.container;
            Console.WriteLine(
            JsonHelper.FormatJson(hxSvc.Delete(new SearchRequest(container, request.filter, true))));
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
