/*
 * When run, stores its request as a string in the configuration handed to the base command, under
 * the HoxDbApiSecret key.
 */
using System;

using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class LoginWeb : BaseCmd, ICmd
    {
        public LoginWeb(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        override internal BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

       
        override internal void _run(dynamic request)
        {
            // A null request leaves the current value untouched; a non-string request fails the
            // cast.
            if(request!=null)
                _config["HoxDbApiSecret"] = (string)request;
        }

        override internal SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }       
    }
}
