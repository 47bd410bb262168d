/*
 * Runs an insert command: it takes the container and filter from the dynamic request, wraps them
 * in an InsertRequest, sends that to the service's Add and prints the response as formatted JSON,
 * while the get and search paths throw NotSupportedException.
 */
using System;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
namespace RalsaFen.Cli
{
    public class Add : BaseCmd, ICmd
    {
        public Add(IHo hxsvc,IConfiguration config,IFactory fac) :base(hxsvc,config,fac)
        {
          
        }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }

        internal override void _run(dynamic request)
        {
            // ToString is called on container before any service call, so a request without a
            // usable container fails here.
            string folder = request.container.ToString();
            
            var insertRequest = new InsertRequest(folder, request.filter);
            var response = hxSvc.Add(insertRequest);           

            Console.WriteLine(JsonHelper.FormatJson(response));            
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
