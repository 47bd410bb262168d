/*
 * Command whose run step only prints a fixed label to the console; the run step ignores its
 * request and uses neither the service nor the configuration given to the constructor.
 */
using System;

using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Pk : BaseCmd, ICmd
    {
        public Pk(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        override internal BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        override internal void _run(dynamic request)
        {
            Console.WriteLine("Pk command");
        }

        override internal SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
