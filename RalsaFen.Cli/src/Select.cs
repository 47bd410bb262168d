using System;


using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Select : BaseCmd, ICmd
    {
        public Select(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        override internal BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }
        override internal void _run(dynamic request)
        {
            // Sends the raw command text through Ho's SQL call, so the request must have a command
            // member and a null command throws.
            var result = ((Ho)hxSvc).Select(request.command.ToString());
            Console.WriteLine(JsonHelper.FormatJson(result));
        }

        override internal SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }

    }
}
