/*
 * Searches through the base command's service and prints the result as formatted JSON.
 */
using System;


using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Search : BaseCmd, ICmd
    {
        public Search(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        override internal BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }      

        override internal void _run(dynamic request)
        {           
            // The request must carry container and filter members; container is cast to string,
            // filter passes unchanged, and the third argument is always true.
            var result = hxSvc.Search(new SearchRequest((string)request.container, request.filter,true));
            Console.WriteLine(JsonHelper.FormatJson(result));
        }

        override internal SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }

    }
}
