/*
 * Command whose run step only prints an exit notice to the console; it ignores the request and
 * does not stop the process itself.
 */
using System;

using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Quit : BaseCmd, ICmd
    {
        public Quit(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        override internal BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        override internal void _run(dynamic request)
        {
            Console.WriteLine("Exiting...");
        }

        override internal SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
