/*
 * Prints a fixed "Invalid command" message to standard output. The request argument is ignored,
 * and the service, configuration and factory passed to the base constructor are not used in _run.
 */
using System;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Invalid : BaseCmd, ICmd
    {
        public Invalid(IHo hxsvc, IConfiguration config, IFactory fac): base(hxsvc, config, fac) { }
        internal override BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            Console.WriteLine("Invalid command");
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
